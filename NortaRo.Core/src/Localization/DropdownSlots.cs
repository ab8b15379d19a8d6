using NortaRo.Core.Model;

namespace NortaRo.Core.Localization;

/// <summary>Translatable texts of dropdown objects: the prompt and, unless the dropdown serves as an
/// answer list, each of its items. An empty or blank item text is not written back.</summary>
internal sealed class DropdownSlots : ITextSlotProvider
{
    public IEnumerable<TextSlot> GetSlots(Project p)
    {
        // The slide number counts bank slides too, following AllSlidesAndBankSlides order, so the
        // "Where" text matches that sequence.
        int number = 0;
        foreach (var slide in p.AllSlidesAndBankSlides())
        {
            number++;
            foreach (var dd in slide.AllObjects().OfType<DropdownObject>())
            {
                var where = $"Slide {number} \"{slide.Name}\" > {dd.Name}";
                // A null prompt gets no slot, while an empty-string prompt still gets one.
                if (dd.Placeholder != null)
                    yield return TextSlot.Plain($"obj:{dd.Id}:ddprompt", TextSlotKind.Text, where + " (prompt)",
                        () => dd.Placeholder!, v => dd.Placeholder = v);
                // Items of an answer list are skipped; only its prompt stays translatable.
                if (TextSlots.IsAnswerList(slide, dd)) continue;
                for (int i = 0; i < dd.Items.Count; i++)
                {
                    // idx is copied so each closure keeps its own index instead of the loop
                    // variable.
                    int idx = i;
                    yield return TextSlot.Plain($"obj:{dd.Id}:dditem:{idx}", TextSlotKind.Text, where + " (item)",
                        () => dd.Items[idx], v => { if (!string.IsNullOrWhiteSpace(v)) dd.Items = [..dd.Items.Select((x, k) => k == idx ? v : x)]; });
                }
            }
        }
    }
}
