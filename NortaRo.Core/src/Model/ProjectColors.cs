/*
 * Counts the solid colors used in a project's slide backgrounds, object fills, strokes, effects,
 * list markers and text runs, expanding gradients into their stop colors, and returns the most
 * frequent distinct colors.
 */
namespace NortaRo.Core.Model;

/// <summary>
/// Finds the solid colors a project actually uses.
/// </summary>
public static class ProjectColors
{
    /// <summary>
    /// Solid colours used anywhere in the project, most common first.
    /// </summary>
    public static IReadOnlyList<string> Collect(Project project, int max = 64)
    {
        // Keys come from ColorValue.Format and are compared case-insensitively, so colors
        // differing only in letter case share one count.
        var counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        foreach (var slide in project.AllSlides())
        {
            Add(slide.Background, ref counts);
            foreach (var obj in slide.AllObjects())
            {
                Add(obj.Fill, ref counts);
                Add(obj.Stroke, ref counts);
                Add(obj.Effects.ShadowColor, ref counts);
                Add(obj.Effects.GlowColor, ref counts);
                if (obj.Text is null) continue;
                foreach (var paragraph in obj.Text.Paragraphs)
                {
                    Add(paragraph.ListColor, ref counts);
                    foreach (var run in paragraph.Runs)
                    {
                        Add(run.Color, ref counts);
                        Add(run.Highlight, ref counts);
                        Add(run.OutlineColor, ref counts);
                        Add(run.GlowColor, ref counts);
                    }
                }
            }
        }
        // Ties in count are broken by ordinal key order, which keeps the result stable; max caps
        // the length, and a max of zero or less gives an empty list.
        return counts.OrderByDescending(kv => kv.Value).ThenBy(kv => kv.Key, StringComparer.Ordinal)
            .Take(max).Select(kv => kv.Key).ToList();
    }

    private static void Add(string? color, ref Dictionary<string, int> counts)
    {
        // Blank values and theme references are skipped because they are not literal colors.
        if (string.IsNullOrWhiteSpace(color) || ColorValue.IsThemeRef(color)) return;
        // A gradient contributes its stop colours rather than itself.
        if (GradientPaint.TryParse(color, out var gradient))
        {
            foreach (var stop in gradient.Stops) Add(stop.Color, ref counts);
            return;
        }
        // Unparseable values and fully transparent colors (alpha 0) are left out of the counts.
        if (!ColorValue.TryParse(color, out var r, out var g, out var b, out var a) || a == 0) return;
        var key = ColorValue.Format(r, g, b, a);
        counts[key] = counts.GetValueOrDefault(key) + 1;
    }
}
