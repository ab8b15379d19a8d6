using NortaRo.Core.Model;

namespace NortaRo.Core.Integrity;

/// <summary>
/// A single referrer of a target id.
/// </summary>
public sealed record Referrer
{
    /// <summary>The id being referred to.</summary>
    public required IdRef Target { get; init; }

    /// <summary>What kind of referrer this is.</summary>
    public required ReferrerKind Kind { get; init; }

    /// <summary>The property holding the reference.</summary>
    public required string Property { get; init; }

    /// <summary>The object holding the reference.</summary>
    public required object Holder { get; init; }

    /// <summary>
    /// Optional; stays null unless the creator sets it.
    /// </summary>
    public Slide? Slide { get; init; }

    public Layer? Layer { get; init; }

    public TriggerPart? Part { get; init; }

    /// <summary>
    /// Defaults to 0 when not set, so 0 alone does not show that a position was given.
    /// </summary>
    public int Index { get; init; }
}
