namespace NortaRo.App.Questions;

/// <summary>Per-editor behavior is data: three shapes, one grid — headers, marker, row policy.</summary>
public sealed record EntryGridOptions(
    IReadOnlyList<string> Headers,
    CorrectMarker Marker = CorrectMarker.None,
    bool FixedRows = false,
    string Placeholder = EntryGridOptions.DefaultPlaceholder)
{
    /// <summary>The one placeholder every grid shows while empty, so the idiom stays uniform.</summary>
    public const string DefaultPlaceholder = "Click to enter a choice";

    /// <summary>The one height of a populated grid: every editor shows this many rows before it scrolls,
    /// whether or not it has them, so the page does not rearrange as a question gains rows.</summary>
    public const int MinimumRows = 6;

    /// <summary>How many rows a grid shows before it scrolls. The question editor is the scroll region,
    /// so a grid grows to here and then the page scrolls rather than the panel getting taller.</summary>
    public const int MaximumVisibleRows = 10;

    /// <summary>Whether each row carries a per-choice feedback string: matching per-pair,
    /// fill-in per-blank-entry, survey not at all. Off everywhere else, so those grids lose nothing.</summary>
    public bool ShowFeedback { get; init; }

    /// <summary>Whether each row carries points: matching only — sub-question
    /// scored when Sub-grading is scored, quick when informational. Off everywhere else.</summary>
    public bool ShowPoints { get; init; }

    /// <summary>Whether each row carries a per-choice pin and context: multiple-choice and the
    /// MC-likert variant only — not survey (never scored, nothing missable) or fill-in.</summary>
    public bool ShowPin { get; init; }

    /// <summary>The per-choice route option list. Null keeps the free-text cell.</summary>
    public IReadOnlyList<BranchOption>? BranchOptions { get; set; }

    /// <summary>Whether the grid's cells are spell-checked. Off by default.</summary>
    public bool SpellCheck { get; set; }
}
