/*
 * Turns every chart on each slide and bank slide into text slots: the title, both axis titles, and
 * each category and series name that is not blank. GetSlots numbers the slides in walk order and
 * builds a location label, then hands each chart to ForChart, which yields its slots lazily. Each
 * slot reads and writes the chart through closures. Category and series keys carry the position in
 * their list, so reordering categories or series moves which text a stored translation lands on.
 */
using NortaRo.Core.Charts;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Localization;

/// <summary>
/// A chart's text as slots: the title, the two axis titles, and the category
/// and series names. Blank texts are skipped.
/// </summary>
internal sealed class ChartSlots : ITextSlotProvider
{
    public IEnumerable<TextSlot> GetSlots(Project p)
    {
        // The count runs across bank slides as well, in the order AllSlidesAndBankSlides returns
        // them.
        int number = 0;
        foreach (Slide slide in p.AllSlidesAndBankSlides())
        {
            number++;
            foreach (ChartObject c in slide.AllObjects().OfType<ChartObject>())
                foreach (TextSlot s in ForChart(c, $"Slide {number} \"{slide.Name}\" > {c.Name}"))
                    yield return s;
        }
    }

    private static IEnumerable<TextSlot> ForChart(ChartObject c, string where)
    {
        if (!string.IsNullOrWhiteSpace(c.Title))
            yield return TextSlot.Plain(
                "obj:" + c.Id + ":charttitle", TextSlotKind.Title,
                where + " (chart title)", () => c.Title, v => c.Title = v);
        if (!string.IsNullOrWhiteSpace(c.CategoryAxisTitle))
            yield return TextSlot.Plain(
                "obj:" + c.Id + ":chartcataxis", TextSlotKind.Text,
                where + " (category axis title)", () => c.CategoryAxisTitle,
                v => c.CategoryAxisTitle = v);
        if (!string.IsNullOrWhiteSpace(c.ValueAxisTitle))
            yield return TextSlot.Plain(
                "obj:" + c.Id + ":chartvalaxis", TextSlotKind.Text,
                where + " (value axis title)", () => c.ValueAxisTitle,
                v => c.ValueAxisTitle = v);
        for (int i = 0; i < c.Data.Categories.Count; i++)
        {
            // The copy is needed because the getter and setter run later; capturing the shared
            // loop variable would leave every closure seeing its final value, Count.
            int index = i;
            // A blank category gets no slot but keeps its index, so later categories keep their
            // position-based keys.
            if (string.IsNullOrWhiteSpace(c.Data.Categories[index]))
                continue;
            // The setter replaces Data with a copy whose list differs only at index, e.g.
            // categories [A, B, C], index 1, value "X" gives [A, X, C].
            yield return TextSlot.Plain(
                $"obj:{c.Id}:chartcat:{index}", TextSlotKind.Text,
                where + " (category)", () => c.Data.Categories[index],
                v => c.Data = c.Data with
                {
                    Categories = c.Data.Categories
                        .Select((x, k) => k == index ? v : x).ToList()
                });
        }
        for (int i = 0; i < c.Data.Series.Count; i++)
        {
            int index = i;
            if (string.IsNullOrWhiteSpace(c.Data.Series[index].Name))
                continue;
            yield return TextSlot.Plain(
                $"obj:{c.Id}:chartseries:{index}", TextSlotKind.Text,
                where + " (series name)",
                () => c.Data.Series[index].Name,
                v => c.Data = c.Data with
                {
                    // Only the Name of the series at index is replaced, via a with copy that keeps
                    // its other members.
                    Series = c.Data.Series
                        .Select((x, k) => k != index ? x : x with { Name = v }).ToList()
                });
        }
    }
}
