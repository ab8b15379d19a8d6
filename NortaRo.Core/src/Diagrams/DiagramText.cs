using NortaRo.Core.Model;

namespace NortaRo.Core.Diagrams;

/// <summary>The plain-text &lt;-&gt; <see cref="RichText"/> bridge behind the content-form editor the user
/// always sees in the panel.
/// <para>Both directions reuse <see cref="DiagramOutline"/> — the same tab/2-space/4-level
/// rules — so one canonical "level of a line" exists, instead of a parallel indent formula
/// drifting out of step with the parser.</para></summary>
public static class DiagramText
{
    /// <summary>The text element's indent step per list level.</summary>
    public const double IndentPerLevel = 24;

    /// <summary>True when <see cref="OutlineFrom"/> has content to extract.</summary>
    public static bool CanConvert(RichText? text) => text != null && OutlineFrom(text).Length > 0;

    /// <summary>Converts a rich text into the outline the text pane should expose.</summary>
    /// <remarks>Blank or tab-only paragraphs carry no title, so they are dropped before the outline
    /// builder assigns hierarchy. The left indent of an unlisted paragraph is folded onto the same
    /// 24-point level step; list levels use <see cref="TextParagraph.ListLevel"/>.</remarks>
    public static string OutlineFrom(RichText text)
    {
        var raw = new List<string>();
        foreach (var p in text.Paragraphs)
        {
            // Tabs inside the text become spaces so they cannot be mistaken for indentation when
            // the line is re-parsed.
            string line = string.Concat(p.Runs.Select(r => r.Text)).Replace('\t', ' ').Trim();
            if (line.Length == 0) { continue; }
            // An explicit list level wins; only an unlisted paragraph uses its left indent, e.g.
            // IndentLeft 60 gives Floor(60 / 24) = level 2.
            int level = p.ListLevel > 0 ? p.ListLevel
                : p.List == ListStyle.None && p.IndentLeft >= IndentPerLevel
                    ? (int)Math.Floor(p.IndentLeft / IndentPerLevel)
                    : 0;
            // Clamped before parsing so an indent deeper than MaxLevel still yields a valid
            // prefix.
            raw.Add(new string('\t', Math.Clamp(level, 0, DiagramOutline.MaxLevel)) + line);
        }

        // Round-tripping through Parse and ToText applies the one-level-at-a-time rule and the
        // MaxItems cap, and normalises indentation to tabs.
        return DiagramOutline.ToText(DiagramOutline.Parse(string.Join("\n", raw)));
    }

    /// <summary>Converts outline text back into a rich text, one paragraph per line: top-level items
    /// (level 0) get a bullet marker; deeper items get a numbered marker, a deeper indent and a
    /// smaller font so the hierarchy reads at a glance.</summary>
    public static RichText TextFrom(string outline, double fontSize = 18)
    {
        var result = new List<TextParagraph>();

        foreach ((string text, int level) in DiagramOutline.Flat(outline))
        {
            // IndentLeft is one step more than the level so bullets on level 0 still have room;
            // e.g. level 2 gets 72 points and a 14-point font at the default 18.
            result.Add(new TextParagraph
            {
                List = level == 0 ? ListStyle.Bullet : ListStyle.Number,
                ListLevel = level,
                IndentLeft = IndentPerLevel * (level + 1),
                FirstLineIndent = -20,
                Runs = [new TextRun { Text = text, FontSize = Math.Max(8, fontSize - 2 * level) }]
            });
        }

        // Guarantees the result always holds at least one paragraph.
        if (result.Count == 0)
        {
            // An empty outline still yields one plain empty paragraph at the requested size.
            result.Add(new TextParagraph
            {
                Runs = [new TextRun { Text = string.Empty, FontSize = fontSize }]
            });
        }

        return new RichText { Paragraphs = result };
    }

    /// <summary>The first positive font size in <paramref name="text"/>, so the diagram's own labels
    /// can default to something that matches; 18 when there is none.</summary>
    public static double FontSizeOf(RichText? text)
        => text?.Paragraphs.SelectMany(p => p.Runs).Select(r => r.FontSize).FirstOrDefault(s => s > 0) is > 0 and var s
            ? s : 18;
}
