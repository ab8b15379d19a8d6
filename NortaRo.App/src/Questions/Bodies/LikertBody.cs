/*
 * Builds the Likert editing form: one single-column grid for the statements, held in the spec's
 * Items, and another for the scale labels, held in Scale, under a "lowest to highest" heading. If
 * the question has no spec, it returns the MissingSpec note instead.
 */
using System.Windows;
using NortaRo.Core.Model;

namespace NortaRo.App.Questions.Bodies;

/// <summary>Likert: the statements and the scale, a grid each.</summary>
public sealed class LikertBody : IQuestionFormBody
{
    /// <summary>
    /// Shared stateless instance; all state comes from the context passed to each call.
    /// </summary>
    public static LikertBody Instance { get; } = new();

    public string Heading(QuizQuestionObject question) => "Enter the statements";

    public QuestionFormCapabilities Capabilities(QuizQuestionObject question) => QuestionFormCapabilities.Basic;

    public FrameworkElement Build(QuestionFormContext ctx)
    {
        var s = ctx.Question.Spec;
        // A question without a spec gets the note in place of the form.
        if (s == null)
        {
            return MissingSpec.Note();
        }

        var statements = new EntryGridOptions(new[] { "Statement" }, Placeholder: "Click to enter a statement");
        var scale = new EntryGridOptions(new[] { "Scale label" }, Placeholder: "Click to enter a scale label");
        return BodyParts.Stack(
            BodyParts.Grid(ctx, GridSources.Choices(s.Items), statements),
            BodyParts.SubHeading("Scale (lowest to highest)"),
            BodyParts.Grid(ctx, GridSources.Choices(s.Scale), scale));
    }
}
