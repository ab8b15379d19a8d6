using System.Text;

namespace NortaRo.Core.Versioning;

/// <summary>
/// One atomic change — a single row in a change list. Kept deliberately small and flat:
/// <paramref name="Name"/> is what to show, <paramref name="Detail"/> is the human description of
/// what became of it.
/// </summary>
public sealed record DiffEntry(ChangeKind Kind, ChangeTarget Target, string Name, string Detail = "")
{
    /// <summary>
    /// Renders as, for example, Added object "Title": moved; the enum name is lowercased, except
    /// LinkedObject, which gets a space.
    /// </summary>
    public override string ToString() =>
        $"{Kind} {(Target == ChangeTarget.LinkedObject ? "linked object" : Target.ToString().ToLowerInvariant())} \"{Name}\""
        + (Detail.Length > 0 ? ": " + Detail : string.Empty);
}

/// <summary>Everything that differs on one slide.</summary>
public sealed record SlideDiff(string SlideId, string SlideName, ChangeKind Kind, IReadOnlyList<DiffEntry> Entries);

/// <summary>
/// The whole comparison between two course versions. <see cref="Project"/> carries course-level
/// changes; <see cref="Slides"/> carries the slide-by-slide comparison.
/// </summary>
public sealed class ProjectDiff
{
    public required IReadOnlyList<DiffEntry> Project { get; init; }
    public required IReadOnlyList<SlideDiff> Slides { get; init; }

    /// <summary>
    /// A diff with course-level entries but no slide rows is not empty, and the reverse also holds.
    /// </summary>
    public bool IsEmpty => Project.Count == 0 && Slides.Count == 0;

    public int SlidesAdded => Slides.Count(s => s.Kind == ChangeKind.Added);
    public int SlidesRemoved => Slides.Count(s => s.Kind == ChangeKind.Removed);
    /// <summary>
    /// Moved slides count as changed, so added, removed and changed together cover every slide row.
    /// </summary>
    public int SlidesChanged => Slides.Count(s => s.Kind is ChangeKind.Changed or ChangeKind.Moved);

    public int ObjectsAdded => CountEntries(ChangeTarget.Object, ChangeKind.Added);
    public int ObjectsRemoved => CountEntries(ChangeTarget.Object, ChangeKind.Removed);
    /// <summary>
    /// Only Object entries are counted here; Text, Trigger and LinkedObject entries have their own
    /// totals or none.
    /// </summary>
    public int ObjectsChanged => CountEntries(ChangeTarget.Object, ChangeKind.Changed);

    /// <summary>
    /// Counts trigger entries of every kind, so one added and one removed trigger give 2.
    /// </summary>
    public int TriggersTouched => Slides.Sum(s => s.Entries.Count(e => e.Target == ChangeTarget.Trigger));
    public int TextEdits => Slides.Sum(s => s.Entries.Count(e => e.Target == ChangeTarget.Text));

    private int CountEntries(ChangeTarget target, ChangeKind kind) =>
        Slides.Sum(s => s.Entries.Count(e => e.Target == target && e.Kind == kind));

    /// <summary>
    /// Always lists all four slide and object lines, even when they are zero; the course-level line
    /// appears only when there is something to count.
    /// </summary>
    public string Summary()
    {
        if (IsEmpty)
        {
            return "No differences.";
        }

        // For example: "slides: 1 added, 0 removed, 2 changed; objects: 3 added, 0 removed, 1
        // changed; triggers: 2; text edits: 4".
        var parts = new List<string>
        {
            $"slides: {SlidesAdded} added, {SlidesRemoved} removed, {SlidesChanged} changed",
            $"objects: {ObjectsAdded} added, {ObjectsRemoved} removed, {ObjectsChanged} changed",
            $"triggers: {TriggersTouched}",
            $"text edits: {TextEdits}"
        };
        if (Project.Count > 0)
        {
            parts.Add($"course-level: {Project.Count}");
        }
        return string.Join("; ", parts);
    }

    /// <summary>Everything in the diff as a plain-text report, for a log, a clipboard, or a console.</summary>
    public string ToReport()
    {
        var builder = new StringBuilder();
        builder.AppendLine(Summary());
        // Course-level entries come first and are indented with no heading of their own, while
        // each slide gets a heading line.
        foreach (DiffEntry entry in Project)
        {
            builder.AppendLine("  " + entry);
        }
        foreach (SlideDiff slide in Slides)
        {
            builder.AppendLine($"{slide.Kind} slide \"{slide.SlideName}\"");
            foreach (DiffEntry entry in slide.Entries)
            {
                builder.AppendLine("  " + entry);
            }
        }
        return builder.ToString();
    }
}
