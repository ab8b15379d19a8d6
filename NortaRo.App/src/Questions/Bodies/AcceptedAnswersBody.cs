/*
 * Builds the form body for a fill-in-the-blank question: a case sensitivity checkbox, an editable
 * grid over the accepted answer strings and a caption, with a Text Entry field picker inserted
 * above them when one applies. Each edit goes through the context as a command: Execute for the
 * checkbox, and Run with a Synced command for the field link. The body keeps no per-question
 * state, because the question and slide come from the context passed to Build, so the shared
 * Instance can be reused.
 */
using System.Collections.Generic;
using System.Linq;
using NortaRo.App.Views;
using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;

namespace NortaRo.App.Questions.Bodies;

/// <summary>Fill-in-the-blank kind: the case sensitivity switch, the editable accepted answers
/// grid and, on a slide, the Text Entry field the learner types in.</summary>
public sealed class AcceptedAnswersBody : IQuestionFormBody
{
    public static AcceptedAnswersBody Instance { get; } = new();

    public string Heading(QuizQuestionObject question)
    {
        return "Enter acceptable answers";
    }

    public QuestionFormCapabilities Capabilities(QuizQuestionObject question)
    {
        return QuestionFormCapabilities.Basic;
    }

    public System.Windows.FrameworkElement Build(QuestionFormContext ctx)
    {
        QuizQuestionObject q = ctx.Question;
        // The checkbox writes CaseSensitive through a SetPropertyCommand labelled "Case
        // sensitive". The grid edits the AcceptedAnswers strings, and each of its edits is
        // labelled "Edit acceptable answer".
        var panel = BodyParts.Stack(
            FormControls.Check("Case sensitive", q.CaseSensitive,
                v => ctx.Execute(SetPropertyCommand.Create(q, nameof(QuizQuestionObject.CaseSensitive), v, "Case sensitive"))),
            BodyParts.Grid(ctx, GridSources.Strings(q.AcceptedAnswers, "Edit acceptable answer"),
                new EntryGridOptions(new[] { "Acceptable answers" }, Placeholder: "Click to enter a choice")),
            FormControls.Caption("Any of these answers is correct. Leading and trailing spaces are ignored.", wrap: true));
        var field = FieldPicker(ctx);
        if (field is not null)
        {
            // Index 0 puts the field picker above the checkbox, so it becomes the first row of the
            // body.
            panel.Children.Insert(0, field);
        }

        return panel;
    }

    /// <summary>The picker for the Text Entry field a fill-in-the-blank question's learner
    /// types in. Null for other types, off a slide, or when the slide has no such field and
    /// none is linked.</summary>
    static System.Windows.UIElement? FieldPicker(QuestionFormContext ctx)
    {
        QuizQuestionObject q = ctx.Question;
        // Only fill-in questions on a slide get a picker. The "is { } slide" pattern both tests
        // the slide for null and binds it.
        if (q.QuestionType != QuestionType.FillIn || ctx.Slide is not { } slide)
        {
            return null;
        }

        IReadOnlyList<TextEntryObject> fields = FreeformParts.TextEntryFields(slide);
        // A question that is already linked still gets the picker when the slide has no fields, so
        // the link stays visible and can be reset to the own entry box.
        if (fields.Count == 0 && q.InputObjectId is null)
        {
            return null;
        }

        // The first option has a null value. Choosing it makes FirstOrDefault match no field, so
        // SetTextEntryField receives null.
        var options = new List<DragDropObjectRows.ObjectOption> { new("(the question's own entry box)", null, null, null) };
        options.AddRange(DragDropObjectRows.Options(ctx, fields));
        // The combo and the pick-on-slide button both link through SetTextEntryField wrapped in
        // Synced. The pick button offers the same fields and yields null for any click that is not
        // a TextEntryObject.
        return FormControls.Wrap(
            FormControls.Field("Learner types in",
                DragDropObjectRows.ObjectCombo(options, q.InputObjectId, v => ctx.Run(ctx.Synced(FreeformParts.SetTextEntryField(q, fields.FirstOrDefault(f => f.Id == v as string))), null), 220, "Text entry field")),
            DragDropObjectRows.PickButton(ctx, "Pick the text entry field on the slide",
                "Click the Text Entry field the learner types in",
                o => o is TextEntryObject field ? ctx.Synced(FreeformParts.SetTextEntryField(q, field)) : null, fields.ToArray()));
    }
}
