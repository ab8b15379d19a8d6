/*
 * Yields editable text slots for each object's tooltip, and for the label and information of each
 * hotspot marker on labeled-graphic quiz questions. Objects on slides come first, then questions
 * in banks. Each slot's getter and setter read and write the model object directly.
 */
using NortaRo.Core.Model;

namespace NortaRo.Core.Localization;

/// <summary>Authored interaction text: the per-object tooltip and a quiz
/// question's graphic-hotspot markers.</summary>
internal sealed class InteractionSlots : ITextSlotProvider {
    public IEnumerable<TextSlot> GetSlots(Project p) {
        // Slides are numbered from 1, in the order AllSlidesAndBankSlides returns them, for the
        // location label.
        int number = 0;
        foreach (var s in p.AllSlidesAndBankSlides()) {
            number++;
            foreach (var o in s.AllObjects())
                foreach (var slot in ForObject(o, $"Slide {number} \"{s.Name}\" > {o.Name}"))
                    yield return slot;
        }
        foreach (var bank in p.Banks)
            foreach (var q in bank.Questions)
                foreach (var slot in ForObject(q, $"Bank \"{bank.Name}\" > {q.Name}"))
                    yield return slot;
    }

    private static IEnumerable<TextSlot> ForObject(SlideObject o, string where) {
        // Only a tooltip with text gets a slot. The setter creates a TooltipSpec if none exists,
        // then replaces it with a copy that carries the new text.
        if (o.Tooltip is { HasText: true })
            yield return TextSlot.Plain("obj:" + o.Id + ":tooltip", TextSlotKind.Text, where + " (tooltip)",
                () => o.Tooltip?.Text, v => o.Tooltip = (o.Tooltip ?? new TooltipSpec()) with { Text = v });

        if (o is QuizQuestionObject q && q.Spec is { } spec && q.QuestionType == QuestionType.LabeledGraphic) {
            // Graphic-hotspot markers carry a label and popup information.
            foreach (var marker in spec.Markers) {
                var m = marker;
                // The label slot and the information slot share the marker id in their slot ids;
                // the information slot adds ":info".
                yield return TextSlot.Plain("obj:" + o.Id + ":marker:" + m.Id, TextSlotKind.QuizAnswer, where + " (marker label)",
                    () => m.Label, v => m.Label = v);
                yield return TextSlot.Plain("obj:" + o.Id + ":marker:" + m.Id + ":info", TextSlotKind.QuizAnswer, where + " (marker information)",
                    () => m.Info, v => m.Info = v);
            }
        }
    }
}
