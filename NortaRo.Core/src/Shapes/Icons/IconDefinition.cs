namespace NortaRo.Core.Shapes.Icons;

/// <summary>
/// One catalogue glyph. Path data is in a 24×24 grid at a 2px design stroke — the Lucide geometry.
/// </summary>
public sealed record IconDefinition(string Id, string Name, string Category, IReadOnlyList<string> Tags, string PathData)
{
    /// <summary>The design grid the path data is authored on.</summary>
    public const double Grid = 24;
    /// <summary>The stroke weight that grid was drawn at.</summary>
    public const double DesignStroke = 2;

    /// <summary>True when every word of <paramref name="query"/> occurs, ignoring case, in the id, name, category or a tag.</summary>
    public bool Matches(string query)
    {
        // Splitting on spaces alone means tabs stay inside a word; a query of only spaces has no
        // words and so matches everything.
        var words = query.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        foreach (var word in words)
        {
            // Each word may match a different field, so "arrow left" finds an icon whose name
            // holds "arrow" and whose tag holds "left".
            if (!(Id.Contains(word, StringComparison.OrdinalIgnoreCase)
                  || Name.Contains(word, StringComparison.OrdinalIgnoreCase)
                  || Category.Contains(word, StringComparison.OrdinalIgnoreCase)
                  || Tags.Any(t => t.Contains(word, StringComparison.OrdinalIgnoreCase))))
                return false;
        }
        return true;
    }
}
