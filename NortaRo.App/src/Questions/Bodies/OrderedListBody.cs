/*
 * Builds the editing form shared by ordered list and ranking questions: one single-column grid
 * over the spec's Items plus a caption. The question type only changes the heading, the column
 * title and the caption text. If the question has no spec, it returns the MissingSpec note.
 */
using NortaRo.App.Views;
using System.Windows;
using NortaRo.Core.Model;

namespace NortaRo.App.Questions.Bodies;

/// <summary>Ordered list and the ordering ranking: the items in the correct order, top to bottom.</summary>
public sealed class OrderedListBody : IQuestionFormBody
{
    public static OrderedListBody Instance { get; } = new();

    /// <summary>
    /// Only the Ranking type gets the ranking heading; every other type that uses this body gets
    /// the correct-order heading.
    /// </summary>
    public string Heading(QuizQuestionObject question) => question.QuestionType == QuestionType.Ranking
        ? "Enter the items to rank"
        : "Enter the items in the correct order";

    public QuestionFormCapabilities Capabilities(QuizQuestionObject question) => QuestionFormCapabilities.Basic;

    public FrameworkElement Build(QuestionFormContext ctx)
    {
        // A question without a spec gets the note in place of the form.
        var s = ctx.Question.Spec;
        if (s == null)
        {
            return MissingSpec.Note();
        }

        // For a ranking, the row order is only the order the items are listed in, as the caption
        // says nothing is scored. For an ordered list, the row order is the answer.
        var ranking = ctx.Question.QuestionType == QuestionType.Ranking;
        var grid = new EntryGridOptions(new[] { ranking ? "Item" : "Correct order" }, Placeholder: "Click to enter an item");
        return BodyParts.Stack(
            BodyParts.Grid(ctx, GridSources.Choices(s.Items), grid),
            FormControls.Caption(ranking
                ? "Learners put the items in their own order; nothing is scored."
                : "Enter the items top to bottom in the correct order; learners see them shuffled.", wrap: true));
    }
}
