namespace NortaRo.Core.Diagrams;

/// <summary>The plain-text "outline editor" language — one entry per line, indentation for depth —
/// and a small recursive-descent structure around it. Hierarchy chart + bulleted list both eat
/// this through the same tree.</summary>
/// <remarks><para>The grammar is deliberately line-based rather than fancier (YAML, JSON) because
/// the target editor is a single multiline textbox: per-character parsing is wrong there, and so
/// is anything that needs the user to think about quoting or braces. Indent unit is a tab or 2
/// spaces; mixing them is tolerated and the depth change is measured in whichever units appear.</para>
/// <para>Author intent over literal indentation: a child may be at most one level deeper than the
/// line above it. A deeper change still nests — it just travels one step at a time, matching how
/// designers usually think of org charts and bullet lists ("a new top-level item then its
/// children"), not in jagged leaps through 4 levels at once.</para></remarks>
public static class DiagramOutline
{
    /// <summary>Safety cap on the top-level items an outline keeps.</summary>
    public const int MaxItems = 24;

    /// <summary>The deepest indent level an outline keeps; deeper lines are clamped to it.</summary>
    public const int MaxLevel = 4;

    /// <summary>
    /// Two consecutive spaces count as one level; a single trailing space is ignored, so "   x"
    /// (three spaces) is level 1.
    /// </summary>
    private const int SpacesPerLevel = 2;

    /// <summary>Parses the outline text into a tree, dropping blank lines and leading bullet
    /// glyphs (`-`, `*`, `•`, `◦`, `▪`) that often survive a copy-paste from docx.</summary>
    public static IReadOnlyList<DiagramItem> Parse(string? text)
    {
        IReadOnlyList<(string Text, int Level)> flat = Flat(text);
        int index = 0;
        // Starting at level 0 with index 0 means every entry of a Flat result is consumed, since
        // its first line is always level 0.
        var tree = Build(flat, 0, ref index);
        // Build walks greedily, so MaxItems is enforced here once.
        return tree.Take(MaxItems).ToList();
    }

    /// <summary>Flat list of (text, effective-level) tuples — the layout, count check, and
    /// paragraph rebuild all want this, not the tree.</summary>
    public static IReadOnlyList<(string Text, int Level)> Flat(string? text)
    {
        var result = new List<(string, int)>();
        int previous = -1;

        foreach (string line in (text ?? string.Empty).Replace("\r\n", "\n").Split('\n'))
        {
            int tabs = 0;
            int index = 0;
            int spaceRun = 0;
            while (index < line.Length && (line[index] == '\t' || line[index] == ' '))
            {
                // A tab resets any half-counted space run, so " \t" counts as one level, not one
                // and a half.
                if (line[index] == '\t') { tabs++; spaceRun = 0; }
                else if (++spaceRun == SpacesPerLevel) { tabs++; spaceRun = 0; }
                index++;
            }

            // Bullet glyphs are stripped only after trimming, so "- - item" loses both dashes
            // while "-item" keeps its text.
            string content = line[index..].Trim().TrimStart('-', '*', '•', '◦', '▪').Trim();
            // Blank and bullet-only lines are skipped without updating previous, so they never
            // raise the allowed depth of the next line.
            if (content.Length == 0) { continue; }

            // Clamps to at most one level deeper than the previous kept line and never above
            // MaxLevel; e.g. a first line with three tabs becomes level 0, and after a level-1
            // line a four-tab line becomes level 2.
            int level = Math.Clamp(tabs, 0, Math.Min(MaxLevel, previous + 1));
            result.Add((content, level));
            previous = level;
        }

        return result;
    }

    /// <summary>Counts every item in the tree, children included.</summary>
    public static int CountAll(IReadOnlyList<DiagramItem> items)
        => items.Sum(i => 1 + CountAll(i.Children));

    /// <summary>Renders items back to the outline language, so a chart whose structure changed
    /// (resolve, demote...) keeps an outline the user can still read and edit.</summary>
    public static string ToText(IReadOnlyList<DiagramItem> items)
    {
        var lines = new List<string>();
        void Walk(IReadOnlyList<DiagramItem> level, int depth)
        {
            foreach (var item in level)
            {
                // Tabs are emitted so Parse reads the same depth back regardless of the user's
                // original spacing.
                lines.Add(new string('\t', depth) + item.Text);
                Walk(item.Children, depth + 1);
            }
        }
        Walk(items, 0);
        return string.Join("\n", lines);
    }

    /// <summary>
    /// Consumes flat entries from index onward while they belong at this level or below it; index
    /// is shared so each entry is taken exactly once across the recursion.
    /// </summary>
    private static List<DiagramItem> Build(IReadOnlyList<(string Text, int Level)> flat, int level, ref int index)
    {
        var result = new List<DiagramItem>();
        while (index < flat.Count && flat[index].Level >= level)
        {
            var (text, lineLevel) = flat[index];
            // Because Flat never lets a line jump more than one level, this only fires for input
            // not produced by Flat.
            if (lineLevel > level) { break; } // Hanging indent in the author's outline; stop the subtree cleanly instead of guessing.

            index++;
            // Recurse only when the next entry is deeper; an entry at the same or shallower level
            // ends this item's children.
            List<DiagramItem> children = index < flat.Count && flat[index].Level > level
                ? Build(flat, level + 1, ref index)
                : new List<DiagramItem>();

            result.Add(new DiagramItem(text, children));
        }

        return result;
    }
}
