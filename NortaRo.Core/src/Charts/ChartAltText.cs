using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Charts;

/// <summary>Chart alt text for accessibility (WCAG 1.1.1). Generated from the chart itself,
/// and regenerated while the author has not overwritten it.</summary>
public static class ChartAltText
{
    /// <summary>
    /// Title is trimmed; blank or null gives just the kind, e.g. "Pie chart".
    /// </summary>
    public static string For(ChartType type, string title)
    {
        var kind = ChartFormat.TypeName(type);
        return string.IsNullOrWhiteSpace(title) ? $"{kind} chart" : $"{kind} chart: {title.Trim()}";
    }

    /// <summary>A refresh command for every chart whose alt text still equals what it
    /// generated before the caller changed something. Run after chart editing (type
    /// switch, sample data, paste). Null when nothing applies.</summary>
    public static Func<IModelCommand?>? Begin(Slide? slide)
    {
        if (slide is null) return null;
        // Snapshot each chart's generated text now, before the caller's edit, so the returned
        // refresh can tell whether the stored alt text was still the untouched generated one.
        var charts = slide.AllObjects().OfType<ChartObject>().Select(c => (c, For(c.Type, c.Title))).ToList();
        if (charts.Count == 0) return null;

        return () =>
        {
            var commands = new List<IModelCommand>();
            foreach (var (chart, original) in charts)
            {
                var fresh = For(chart.Type, chart.Title);
                // Type and title unchanged, so the generated text is the same and nothing needs
                // refreshing.
                if (fresh == original) continue;
                // Ordinal equality with the earlier generated text is the only sign the author
                // never overwrote it; any edit, even whitespace, keeps their version.
                if (string.Equals(chart.Accessibility.AltText, original, StringComparison.Ordinal))
                    commands.Add(SetPropertyCommand.Create(chart.Accessibility, nameof(AccessibilityInfo.AltText), fresh, "Chart Alt Text"));
            }
            return commands.Count == 0 ? null : new CompositeCommand("Chart Alt Text", commands);
        };
    }
}
