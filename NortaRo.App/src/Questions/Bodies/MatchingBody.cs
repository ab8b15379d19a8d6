/*
 * Builds the Matching editing form: a two-column grid where each row is a correct choice and match
 * pair from the spec's Pairs, an explanatory caption, and a one-column grid of extra wrong matches
 * backed by Distractors. If the question has no spec, it returns the MissingSpec note.
 */
using NortaRo.App.Views;
using System.Windows;
using NortaRo.Core.Model;

namespace NortaRo.App.Questions.Bodies;

/// <summary>Matching: the pairs in a two-column grid and the extra wrong matches in a grid of their own.</summary>
public sealed class MatchingBody : IQuestionFormBody
{
    /// <summary>
    /// Shared stateless instance; every call reads from the context it is given.
    /// </summary>
    public static MatchingBody Instance { get; } = new();

    public string Heading(QuizQuestionObject question) => "Enter the choices";

    public QuestionFormCapabilities Capabilities(QuizQuestionObject question) => QuestionFormCapabilities.Basic;

    public FrameworkElement Build(QuestionFormContext ctx)
    {
        var s = ctx.Question.Spec;
        // A question without a spec gets the note in place of the form.
        if (s == null)
        {
            return MissingSpec.Note();
        }

        var grid = new EntryGridOptions(new[] { "Choice", "Match" }, Placeholder: "Click to enter a choice");
        var extra = new EntryGridOptions(new[] { "Extra match" }, Placeholder: "Click to enter a wrong match");
        return BodyParts.Stack(
            BodyParts.Grid(ctx, GridSources.Pairs(s.Pairs), grid),
            FormControls.Caption("Each row is a correct pair. Learners see the matches in random order.", wrap: true),
            BodyParts.SubHeading("Extra matches (wrong answers)"),
            BodyParts.Grid(ctx, GridSources.Choices(s.Distractors), extra));
    }
}
