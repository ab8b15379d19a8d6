using System.Collections.Generic;

namespace NortaRo.Core.Model;

/// <summary>
/// How an object eases into one of its states.
/// </summary>
public enum StateTransitionKind
{
    None,
    Fade,
    Zoom,
    Wipe,
    Rise,
    Float = Rise,
    Slide = Rise,
    Pop = Zoom,
    Cut = None,
}

/// <summary>
/// A state's own entrance: which transition plays when the object lands on it, and for how long.
/// </summary>
public sealed record StateTransition(StateTransitionKind Kind, double Seconds)
{
    public const double DefaultSeconds = 0.4;
    public const double MinSeconds = 0.1;
    public const double MaxSeconds = 5.0;

    /// <summary>
    /// Non-finite input falls back to the default; otherwise clamped to 0.1–5 s and rounded to two
    /// places, e.g. 7.3 becomes 5 and 0.4999999 becomes 0.5.
    /// </summary>
    public static double ClampSeconds(double seconds) =>
        double.IsFinite(seconds) ? Math.Round(Math.Clamp(seconds, MinSeconds, MaxSeconds), 2) : DefaultSeconds;

    /// <summary>None is expressed as no transition at all, never a zero-length entrance.</summary>
    public static StateTransition? Create(StateTransitionKind kind, double seconds) =>
        kind == StateTransitionKind.None ? null : new StateTransition(kind, ClampSeconds(seconds));

    /// <summary>
    /// Any value beyond Wipe, including an undefined cast, is labelled Rise.
    /// </summary>
    public static string Label(StateTransitionKind kind) => kind switch
    {
        StateTransitionKind.None => "None",
        StateTransitionKind.Fade => "Fade",
        StateTransitionKind.Zoom => "Zoom",
        StateTransitionKind.Wipe => "Wipe",
        _ => "Rise",
    };

    /// <summary>
    /// Invariant culture keeps the decimal point a dot, e.g. 0.75 reads "0.75 s" and 1.0 reads "1
    /// s".
    /// </summary>
    public static string SecondsLabel(double seconds) =>
        ClampSeconds(seconds).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " s";

    /// <summary>Summary line — seconds are clamped and rounded, so a stray 0.4999999 still reads 0.5 s.</summary>
    public static string Describe(StateTransition? t) => t is null ? "None" : $"{Label(t.Kind)}, {SecondsLabel(t.Seconds)}";

    /// <summary>The enum name lowercased.</summary>
    public static string JsonName(StateTransitionKind kind) => kind.ToString().ToLowerInvariant();

    public static IReadOnlyList<StateTransitionKind> Kinds { get; } =
        [StateTransitionKind.None, StateTransitionKind.Fade, StateTransitionKind.Zoom, StateTransitionKind.Wipe, StateTransitionKind.Rise];

    /// <summary>Preset durations for a state's Enter dialog.</summary>
    public static IReadOnlyList<double> Presets { get; } = [0.2, 0.3, 0.4, 0.5, 0.75, 1.0, 1.5, 2.0];

    /// <summary>
    /// Which transition governs the hop from -> to: the destination state's own entrance when
    /// that state exists, otherwise the origin state's; none when both name the same state.
    /// </summary>
    public static StateTransition? For(SlideObject o, string from, string to)
    {
        const StringComparison c = StringComparison.OrdinalIgnoreCase;
        // A null state name counts as Normal, so null to Normal is no hop and has no transition.
        if (string.Equals(from ?? "Normal", to ?? "Normal", c))
        {
            return null;
        }

        // A destination whose transition is null still wins; the origin is consulted only when no
        // destination state is found.
        var destination = StateLook.Find(o, to);
        if (destination is not null)
        {
            return destination.Transition;
        }

        return StateLook.Find(o, from)?.Transition;
    }
}
