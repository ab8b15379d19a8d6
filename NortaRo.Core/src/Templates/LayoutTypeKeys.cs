/*
 * Defines the string keys for slide layouts and a catalog that pairs each key with a display name,
 * a LayoutRole and a menu group. Find, IsKnown and FromName all search this catalog. Find and
 * IsKnown match by key, and FromName matches by display name, falling back to a few short aliases.
 * SuggestFor is a separate mapping from a key to its content hint tags.
 */
using NortaRo.Core.Model;

namespace NortaRo.Core.Templates;

// Canonical keys of presentation layouts.
public static class LayoutTypeKeys
{
    public sealed record Info(string Key, string Name, LayoutRole Role, string Group);

    public const string Custom = "cust";
    public const string Title = "title";
    public const string TitleContent = "titleContent";
    public const string Section = "section";
    public const string TwoContent = "twoContent";
    public const string Comparison = "comparison";
    public const string TitleOnly = "titleOnly";
    public const string Blank = "blank";
    public const string ContentCaption = "contentCaption";
    public const string PictureCaption = "pictureCaption";
    public const string Objectives = "objectives";
    public const string Quiz = "quiz";
    public const string Results = "results";
    public const string Scenario = "scenario";

    public const string Video = "video";
    public const string CardGrid = "cardGrid";
    public const string Timeline = "timeline";
    public const string Quote = "quote";
    public const string End = "end";

    /// <summary>
    /// Find returns the first match in this order. Custom has no entry here, so Find and IsKnown do
    /// not recognise "cust".
    /// </summary>
    public static IReadOnlyList<Info> All { get; } =
    [
        new(Title, "Title Slide", LayoutRole.Title, "Title and sections"),
        new(TitleContent, "Title and Content", LayoutRole.Content, "Content"),
        new(Section, "Section Header", LayoutRole.Section, "Title and sections"),
        new(TwoContent, "Two Content", LayoutRole.Standard, "Content"),
        new(Comparison, "Comparison", LayoutRole.Standard, "Content"),
        new(TitleOnly, "Title Only", LayoutRole.Standard, "Content"),
        new(Blank, "Blank", LayoutRole.Blank, "Content"),
        new(ContentCaption, "Content with Caption", LayoutRole.Standard, "Media"),
        new(PictureCaption, "Picture with Caption", LayoutRole.Standard, "Media"),
        new(Objectives, "Learning Objectives", LayoutRole.Content, "Learning"),
        new(Quiz, "Quiz Question", LayoutRole.Quiz, "Quiz and results"),
        new(Results, "Results", LayoutRole.Results, "Quiz and results"),
        new(Scenario, "Scenario", LayoutRole.Standard, "Learning"),
        new(Video, "Video", LayoutRole.Standard, "Media"),
        new(CardGrid, "Card Grid", LayoutRole.Standard, "Learning"),
        new(Timeline, "Timeline", LayoutRole.Standard, "Learning"),
        new(Quote, "Quote", LayoutRole.Standard, "Content"),
        new(End, "Summary", LayoutRole.Title, "Title and sections"),
    ];

    /// <summary>
    /// Matching is exact and case-sensitive, unlike Find. Each call builds a new list. Keys with no
    /// arm, such as Blank and Custom, give null.
    /// </summary>
    public static List<string> SuggestFor(string key) => key switch
    {
        Title => ["cover", "intro"],
        Section => ["divider", "heading-only"],
        TitleContent => ["text", "bullets"],
        TwoContent => ["two-blocks", "text+text"],
        Comparison => ["two-headed-blocks", "pros-cons"],
        PictureCaption => ["picture+text"],
        ContentCaption => ["text+caption"],
        Objectives => [Objectives, "checklist"],
        Quiz => ["question"],
        Results => ["score"],
        Scenario => ["picture+text+choices"],
        Video => [Video],
        CardGrid => ["3-parallel-items", "4-parallel-items", "short-items"],
        Timeline => ["steps", "process"],
        Quote => [Quote, "statement"],
        End => ["summary", "closing"],
        TitleOnly => ["heading-only"],
        _ => null,
    };

    /// <summary>
    /// The comparison is ordinal and case-insensitive, so "TITLE" finds the "title" entry. A null
    /// key matches no entry because every catalog key is non-null.
    /// </summary>
    public static Info? Find(string? key) => All.FirstOrDefault(
        i => string.Equals(i.Key, key, StringComparison.OrdinalIgnoreCase));

    public static bool IsKnown(string? key) => Find(key) is not null;

    // Maps a layout name to its key; canonical names match case-insensitively.
    public static string? FromName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name)) return null;
        var n = name.Trim();
        // Strips one "Copy of " prefix, which is eight characters. For example, "Copy of  Quote"
        // becomes " Quote" and then "Quote", which matches the Quote entry.
        if (n.StartsWith("Copy of ", StringComparison.OrdinalIgnoreCase)) n = n[8..].Trim();
        var direct = All.FirstOrDefault(
            i => string.Equals(i.Name, n, StringComparison.OrdinalIgnoreCase));
        if (direct is not null) return direct.Key;
        // Short aliases cover plain names that differ from the catalog names. "Title" is not
        // "Title Slide", so it only matches here; "Content" maps to titleContent. Anything else
        // gives null.
        return n.ToLowerInvariant() switch
        {
            "section" => Section,
            "title" => Title,
            "content" => TitleContent,
            "end" => End,
            _ => null,
        };
    }
}
