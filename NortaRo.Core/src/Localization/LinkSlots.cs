using NortaRo.Core.Model;
using NortaRo.Core.Text;

namespace NortaRo.Core.Localization;

/// <summary>The tooltips of LINKS a run carries.
///
/// A tooltip is invisible - it appears on hover - and because nothing shows it, it is the
/// easiest translatable string in the course to leave behind.</summary>
internal sealed class LinkSlots : ITextSlotProvider
{
    public IEnumerable<TextSlot> GetSlots(Project p)
    {
        // Numbering runs across slides and bank slides together and is only for the human-readable
        // location label.
        var number = 0;
        foreach (var slide in p.AllSlidesAndBankSlides())
        {
            var n = ++number;
            foreach (var obj in slide.AllObjects())
                foreach (var slot in ForObject(obj, $"Slide {n} \"{slide.Name}\" > {obj.Name}"))
                    yield return slot;
        }
    }

    private static IEnumerable<TextSlot> ForObject(SlideObject o, string where)
    {
        if (o.Text is null) yield break;
        // One slot per distinct tooltip, keyed by its position rather than by its text.
        var index = 0;
        // Duplicate tooltips share one slot, so translating it once rewrites every link that
        // carries that text.
        foreach (var current in RichTextLinks.Find(o.Text).Select(l => l.Spec.Tooltip)
                     .Where(t => !string.IsNullOrEmpty(t)).Distinct())
        {
            var position = index++;
            yield return TextSlot.Plain($"obj:{o.Id}:linktip:{position}", TextSlotKind.Text, where + " (link tooltip)",
                // Re-read by position, not from the captured text: the source is edited
                // in place, so a stale capture would be rewritten with its old value.
                () => Tooltips(o).ElementAtOrDefault(position) ?? current,
                v => Write(o, position, v));
        }
    }

    /// <summary>
    /// Must filter and deduplicate exactly as ForObject does, or positions would point at different
    /// tooltips.
    /// </summary>
    private static List<string> Tooltips(SlideObject o) => o.Text is null
        ? []
        : RichTextLinks.Find(o.Text).Select(l => l.Spec.Tooltip).Where(t => !string.IsNullOrEmpty(t)).Distinct().ToList();

    private static void Write(SlideObject o, int position, string value)
    {
        var distinct = Tooltips(o);
        // A position past the current list, after links were removed, writes nothing.
        if (o.Text is null || position >= distinct.Count) return;
        var from = distinct[position];
        // Replaces every occurrence of the old tooltip text; if mapping returns null the text is
        // kept.
        o.Text = RichTextLinks.MapTooltips(o.Text, t => t == from ? value : t) ?? o.Text;
    }
}
