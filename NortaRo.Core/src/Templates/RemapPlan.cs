using NortaRo.Core.Model;

namespace NortaRo.Core.Templates;

/// <summary>
/// Knobs for the remap. Opt-in: legacy layouts are only carried over by choice.
/// Record rather than class, so two option sets with the same values compare equal.
/// </summary>
public sealed record RemapOptions
{
    /// <summary>
    /// False by default, which keeps legacy layouts out of the plan.
    /// </summary>
    public bool IncludeLegacy { get; init; }
}

/// <summary>
/// One slide object whose content has no place in the new layout: the slide it
/// sits on, its name, its placeholder kind and a short preview of its content.
/// </summary>
public sealed record UnmappedContent(
    string SlideName, string? SlideId, string ObjectName, PlaceholderKind? Kind, string? Preview);

/// <summary>
/// The remap as a *plan* rather than a commit: the new content master, the
/// layout mapping rows, the slides left alone, and the placeholders that have
/// nowhere to go.
/// </summary>
public sealed class RemapPlan
{
    /// <summary>Mapped slides: the new content master and its layout.</summary>
    public required SlideMaster NewContent { get; init; }

    /// <summary>
    /// Feedback twin. Null means there is nothing new to write for feedback slides.
    /// </summary>
    public SlideMaster? NewFeedback { get; init; }

    /// <summary>
    /// Defaults to a fresh options set with IncludeLegacy false, so legacy layouts stay out unless
    /// asked for.
    /// </summary>
    public RemapOptions Options { get; init; } = new();

    /// <summary>
    /// Get-only and created empty, so callers fill it in place rather than replace it.
    /// </summary>
    public List<LayoutMapping> Rows { get; } = new();

    /// <summary>Slides left exactly as they are.</summary>
    public List<Slide> Untouched { get; } = new();

    /// <summary>
    /// Unplaced orphans per remapped slide. Absent key, or empty list, means
    /// every object found a place.
    /// </summary>
    public Dictionary<Slide, List<SlideObject>> Orphans { get; } = new();

    /// <summary>Messages worth checking; informational only.</summary>
    public List<string> Warnings { get; } = new();

    /// <summary>Literal-hex overrides rewritten to theme-token form in the new masters. Populated at commit.</summary>
    public int LiteralColors { get; set; }

    /// <summary>
    /// Each tuple in Assignments is one change, so this is a count of tuples, not of distinct
    /// slides; a slide listed twice counts twice. Empty means zero.
    /// </summary>
    public int SlidesChanged => Assignments.Count;

    /// <summary>
    /// Totals objects across all per-slide lists; a slide with no key or an empty list adds
    /// nothing. For example, lists of 2 and 3 give 5.
    /// </summary>
    public int OrphanCount => Orphans.Values.Sum(l => l.Count);

    /// <summary>
    /// Per-slide layout reassignments; <see cref="SlidesChanged"/> counts them.
    /// </summary>
    public List<(Slide Slide, SlideLayout Layout)> Assignments { get; } = new();

    /// <summary>
    /// Content that has no home in the new layout, one entry per object.
    /// </summary>
    public List<UnmappedContent> UnmappedContent { get; } = new();
}
