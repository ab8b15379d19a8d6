using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services.Media;
using NortaRo.Core.Media.Captions;
using NortaRo.Core.Media.Editing;
using Fluent;

namespace NortaRo.App.ViewModels.Media;

/// <summary>The editor for one video. This part sets the transition, and how long it lasts, at
/// a single cut.</summary>
public sealed partial class VideoEditorViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Sets or clears the length of the transition at one cut; null hands the cut back to the
    /// length for all cuts. Anything but a real cut between pieces is ignored.
    /// </summary>
    public void SetCutLength(int cut, double? seconds)
    {
        var pieces = Spec.Cuts.Pieces;
        if (!CanEdit || cut <= 0 || cut >= pieces.Count || !VideoEditArgs.IsCut(pieces, cut))
        {
            return;
        }

        // A length that is not a number counts as zero, and any length is held between 0 and 4
        // seconds, so 7.5 becomes 4.
        if (seconds is { } value)
        {
            seconds = Math.Clamp(double.IsFinite(value) ? value : 0, 0, 4);
        }

        // A cut is known by its source time and its order there, so its choice stays with it when
        // pieces before it change.
        var (time, order) = VideoEditArgs.CutKey(pieces, cut);
        // The cut's own transition is carried over, so changing the length alone keeps the kind
        // chosen.
        var kind = CutChoiceAt(cut);
        Change(s => s with { CutTransitions = WithChoice(s.CutTransitions, time, order, kind, seconds) }
            , null);

        var at = Spec.Cuts.FromSource(time, SnapDirection.Forward) ?? 0;
        Status = seconds is { } secs
            ? $"The transition at the cut at {at:0.0} s lasts {secs:0.##} s."
            : $"The cut at {at:0.0} s uses the At cuts length again ({Spec.CutFade:0.##} s).";
    }

    /// <summary>The list with one cut's choice in it: its old line taken out, and the new one added
    /// when there is something to say about it.</summary>
    private static List<CutTransitionAt> WithChoice(
        IReadOnlyList<CutTransitionAt> list, double t, int order, CutTransitionKind? kind, double? seconds)
    {
        // Source times are matched to within a microsecond, since doubles worked out again seldom
        // come back exactly equal.
        var withOut = list
            .Where(c => c.Order != order || !(Math.Abs(c.SourceTime - t) < 1e-6))
            .ToList();
        // A choice with neither a kind nor a length has nothing to say, so its line is only taken
        // out.
        if (kind is not null || seconds is not null)
        {
            withOut.Add(new CutTransitionAt(t, order, kind, seconds));
        }

        return withOut;
    }

    /// <summary>
    /// Gives one cut a transition of its own; null hands it back to the transition for all cuts.
    /// </summary>
    public void SetCutChoice(int cut, CutTransitionKind? kind)
    {
        var pieces = Spec.Cuts.Pieces;
        if (!CanEdit || cut <= 0 || cut >= pieces.Count || !VideoEditArgs.IsCut(pieces, cut))
        {
            return;
        }

        var (time, order) = VideoEditArgs.CutKey(pieces, cut);
        // The cut's own length, where it has one, is kept with the new kind.
        var list = WithChoice(Spec.CutTransitions, time, order, kind, CutLengthAt(cut));

        // A cut with a transition needs a length: when neither the whole video nor this cut has
        // one, the length for all cuts is set to a second. Switching back to a straight cut
        // leaves the length alone: other cuts may want it.
        var needsLength = kind is { } k and not CutTransitionKind.None && Spec.CutFade <= 0
            && CutLengthAt(cut) is null;
        Change(s => s with { CutTransitions = list, CutFade = needsLength ? 1 : s.CutFade },
            null);

        // Relies on CutChoices holding an entry for every kind, null included; First throws
        // otherwise.
        var label = CutChoices.First(c => c.Kind == kind).Label;
        var at = Spec.Cuts.FromSource(time, SnapDirection.Forward) ?? 0;
        Status = kind is null
            ? $"The cut at {at:0.0} s uses the transition for all cuts again."
            : $"The cut at {at:0.0} s has its own transition: {label}{(needsLength ? " (At cuts set to 1 s)" : string.Empty)}.";
    }
}
