/*
 * Pairs each built-in question type with the form body that edits it, yielded lazily, so each
 * enumeration rebuilds the sequence. Several types share one body instance rather than having one
 * each.
 */
using System.Collections.Generic;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.App.Questions.Bodies;

/// <summary>
/// Binds the built-in question types to their form bodies.
/// </summary>
internal static class BuiltInBodies
{
    /// <summary>Every (type, body) pair, in dispatch order.</summary>
    public static IEnumerable<(QuestionType Type, IQuestionFormBody Body)> All()
    {
        // The five choice-style types come first, in this array's order, and all map to the same
        // ChoiceBody instance.
        foreach (QuestionType type in new[] { QuestionType.MultipleChoice, QuestionType.MultipleResponse, QuestionType.TrueFalse, QuestionType.PickOneSurvey, QuestionType.PickManySurvey })
        {
            yield return (type, ChoiceBody.Instance);
        }
        yield return (QuestionType.FillIn, AcceptedAnswersBody.Instance);
        // Short answer and essay share the text response body.
        yield return (QuestionType.ShortAnswer, TextResponseBody.Instance);
        yield return (QuestionType.Essay, TextResponseBody.Instance);
        yield return (QuestionType.MatchingDragDrop, MatchingBody.Instance);
        yield return (QuestionType.MatchingDropDown, MatchingBody.Instance);
        // Ranking and both sequence types share one ordered-list body.
        yield return (QuestionType.Ranking, OrderedListBody.Instance);
        yield return (QuestionType.SequenceDragDrop, OrderedListBody.Instance);
        yield return (QuestionType.SequenceDropDown, OrderedListBody.Instance);
        // From here to the end, each type has its own body.
        yield return (QuestionType.Numeric, NumericBody.Instance);
        yield return (QuestionType.Hotspot, HotspotBody.Instance);
        yield return (QuestionType.WordBank, WordBankBody.Instance);
        yield return (QuestionType.FreeformDragDrop, DragDropBody.Instance);
        yield return (QuestionType.Likert, LikertBody.Instance);
        yield return (QuestionType.LabeledGraphic, LabeledGraphicBody.Instance);
        yield return (QuestionType.ShortcutKeys, ShortcutKeysBody.Instance);
    }
}
