/*
 * Builds the form body for choice questions: a choice grid whose correct-answer marker follows the
 * question type and survey state, a usage caption, and then either a panel linking choices to
 * slide objects or a note about native choice objects. Capabilities turns shuffle off for
 * true/false and turns off the score and correct columns for surveys. The linking panel is rebuilt
 * from the question and slide on each Build. Its combo and pick edits run as Synced commands,
 * while the Add Selected states button runs its command unsynced.
 */
using System.Collections.Generic;
using System.Linq;
using NortaRo.App.Views;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;

namespace NortaRo.App.Questions.Bodies;

/// <summary>Choice kinds: the choices grid with its correct markers, and the slide object
/// picker for choices that are slide objects.</summary>
public sealed class ChoiceBody : IQuestionFormBody
{
    public static ChoiceBody Instance { get; } = new();

    public string Heading(QuizQuestionObject question)
    {
        return "Enter the choices";
    }

    public QuestionFormCapabilities Capabilities(QuizQuestionObject question)
    {
        // graded is false for effective surveys, which turns off both per-choice scores and the
        // correct column; per-choice feedback stays on for every type.
        bool graded = !question.IsEffectiveSurvey;
        return new QuestionFormCapabilities
        {
            SupportsShuffle = question.QuestionType != QuestionType.TrueFalse,
            SupportsFeedbackByChoice = true,
            SupportsScoreByChoice = graded,
            HasCorrectColumn = graded,
        };
    }

    public System.Windows.FrameworkElement Build(QuestionFormContext ctx)
    {
        QuizQuestionObject q = ctx.Question;
        // Surveys get no marker, multiple response gets a checkbox per row so several can be
        // correct, and every other type gets a radio so only one is correct.
        CorrectMarker marker = q.IsEffectiveSurvey ? CorrectMarker.None
            : q.QuestionType == QuestionType.MultipleResponse ? CorrectMarker.Check
            : CorrectMarker.Radio;
        // Survey grids use the plain choice source over q.Choices, while graded grids use
        // GradedChoices, which takes the whole question.
        ListGridSource<QuizChoice> choices = marker == CorrectMarker.None ? GridSources.Choices(q.Choices, ctx.Project, q) : GridSources.GradedChoices(q, ctx.Project);
        // True/false passes FixedRows to the grid and gets its own caption telling the user only
        // to mark the correct answer.
        bool fixedChoices = q.QuestionType == QuestionType.TrueFalse;
        var panel = BodyParts.Stack(
            BodyParts.Grid(ctx, choices, new EntryGridOptions(new[] { "Choice" }, Marker: marker,
                FixedRows: fixedChoices, Placeholder: "Click to enter a choice")),
            FormControls.Caption(fixedChoices ? "True / false has two fixed answers; mark the correct one."
                : "Type in the empty row to add a choice. Ctrl+Up / Ctrl+Down or drag the handle to reorder; Ctrl+Delete or right-click to remove.",
                wrap: true));
        var picker = ObjectPicker(ctx);
        // The object picker and the native-choice note exclude each other. With neither, because
        // there is no slide or the choices are unlinked and not native, only the grid and caption
        // are shown.
        if (picker is not null)
        {
            panel.Children.Add(picker);
        }
        else if (ChoiceObjects.IsNative(q) && ctx.Slide is not null)
        {
            panel.Children.Add(FormControls.Caption((ChoiceObjects.IsMulti(q.QuestionType) ? "Each choice is a checkbox" : "Each choice is a radio button") +
                " on the slide: select it there to move, resize or format it, edit its label in place, or change its looks in the States panel.", wrap: true));
        }

        return panel;
    }

    /// <summary>
    /// Gives a pick button a gap on its right and centres it vertically against the text and combo
    /// in its row.
    /// </summary>
    static System.Windows.Controls.Button Centered(System.Windows.Controls.Button button)
    {
        button.Margin = new System.Windows.Thickness(0, 0, 6, 0);
        button.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        return button;
    }

    /// <summary>The canvas picker for a question whose choices are linked to slide objects:
    /// a combo to pick each choice's object, a pick-on-slide button, and an Add choice from
    /// object row. Null when there is no slide, the choices are native choice objects, no
    /// choice is linked to an object, or the question type has no such choices.</summary>
    static System.Windows.UIElement? ObjectPicker(QuestionFormContext ctx)
    {
        var q = ctx.Question;
        var slide = ctx.Slide;
        // The picker needs all four conditions: a slide, choices that are not native choice
        // objects, at least one choice already linked to an object, and one of the four listed
        // types. The trailing "or" patterns apply only to QuestionType.
        bool attached = slide is not null && !q.ChoiceObjects
            && q.Choices.Any(c => c.ObjectId is not null)
            && q.QuestionType is QuestionType.MultipleChoice or QuestionType.MultipleResponse
                or QuestionType.PickOneSurvey or QuestionType.PickManySurvey;
        if (!attached)
        {
            return null;
        }

        // When attached is true the slide is known to be non-null, which is why slide! is used
        // from here on.
        var objects = FreeformParts.Candidates(slide!, q);
        List<DragDropObjectRows.ObjectOption> options = DragDropObjectRows.Options(ctx, objects);
        // The placeholder option has a null value. Picking it changes nothing, because the combo
        // callback acts only on a string id found among the candidates.
        var choiceOptions = new List<DragDropObjectRows.ObjectOption> { new("(pick an object)", null, null, null) };
        choiceOptions.AddRange(options);

        var panel = new System.Windows.Controls.StackPanel { Margin = new System.Windows.Thickness(0, 6, 0, 0) };
        panel.Children.Add(BodyParts.SubHeading("Slide object of each choice"));
        // Each choice gets one row: its letter, its text, a combo preselected on its ObjectId and
        // a pick-on-slide button, both linking through SetChoiceObject. The lambdas capture the
        // loop-local choice, so each row edits only its own choice.
        for (int i = 0; i < q.Choices.Count; i++)
        {
            QuizChoice choice = q.Choices[i];
            string letter = ChoiceLetters.For(i);
            System.Windows.Controls.ComboBox combo = DragDropObjectRows.ObjectCombo(choiceOptions, choice.ObjectId,
                v => { if (v is string id && objects.FirstOrDefault(o => o.Id == id) is { } candidate) { ctx.Run(ctx.Synced(FreeformParts.SetChoiceObject(slide!, choice, candidate)), null); } },
                170, "Slide object of choice " + letter);
            panel.Children.Add(FormControls.Wrap(
                new System.Windows.Controls.TextBlock { Text = letter, FontWeight = System.Windows.FontWeights.SemiBold,
                    Width = 24, VerticalAlignment = System.Windows.VerticalAlignment.Center },
                new System.Windows.Controls.TextBlock { Text = choice.Text, MinWidth = 140,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center, Margin = new System.Windows.Thickness(0, 0, 6, 0) },
                combo,
                Centered(DragDropObjectRows.PickButton(ctx, "Pick choice " + letter + " on the slide",
                    "Click the object that is choice " + letter, o => ctx.Synced(FreeformParts.SetChoiceObject(slide!, choice, o)), objects))));
        }

        // A new choice from a slide object that no choice uses yet.
        var unused = objects.Where(o => !q.Choices.Any(c => c.ObjectId == o.Id)).ToList();
        // unused holds candidates that no choice links to yet. unusedOptions keeps only their
        // combo entries, and the combo preselects the first unused object, or nothing when none is
        // left.
        List<DragDropObjectRows.ObjectOption> unusedOptions = options.Where(o => unused.Any(u => u.Id == o.Value)).ToList();
        var addPick = DragDropObjectRows.ObjectCombo(unusedOptions, unused.FirstOrDefault()?.Id, _ => { }, 200, "Object for a new choice");
        var add = FormControls.SmallButton("Add choice", () =>
        {
            // The combo's own callback is empty, so the handler reads the current selection at
            // click time. It does nothing unless that selection is an unused candidate and
            // AddChoiceFromObject returns a command.
            if (addPick.SelectedItem is DragDropObjectRows.ObjectOption { Value: { } id } && unused.FirstOrDefault(o => o.Id == id) is { } candidate
                && FreeformParts.AddChoiceFromObject(q, candidate) is { } command)
            {
                ctx.Run(ctx.Synced(command), null);
            }
        }, tooltip: "Add a choice from the chosen slide object");
        // Once every candidate is linked, both add controls are disabled.
        add.IsEnabled = unused.Count > 0;
        var addBrowse = Centered(DragDropObjectRows.PickButton(ctx, "Pick a new choice on the slide",
            "Click the object to add as a choice",
            o => FreeformParts.AddChoiceFromObject(q, o) is { } command ? ctx.Synced(command) : null, unused));
        addBrowse.IsEnabled = unused.Count > 0;
        panel.Children.Add(FormControls.Wrap(new System.Windows.Controls.TextBlock { Text = "Add choice from object: ", VerticalAlignment = System.Windows.VerticalAlignment.Center },
            addPick, new System.Windows.Controls.Border { Width = 6 }, add, addBrowse));
        // The reminder shows while at least one choice has no linked object.
        if (q.Choices.Any(c => c.ObjectId is null))
        {
            panel.Children.Add(FormControls.Caption(
                "Pick a slide object for every choice: the learner clicks the objects on the slide.", wrap: true));
        }

        // The states an object takes while the learner has it selected: a Selected state is
        // added to every choice object that lacks one in one go.
        int missing = FreeformParts.MissingSelectedStates(slide!, q).Count;
        // missing is counted once at build time, so the count, the caption and the button's
        // enabled state all reflect the slide as it was when the body was built.
        var addSelected = DragDropObjectRows.IconButton("Icon.States", "Add Selected states",
            () => { if (FreeformParts.AddSelectedStates(slide!, q) is { } command) { ctx.Run(command, null); } },
            "Add a Selected state to every choice object that has none (the look the object takes while the learner has picked it)");
        addSelected.IsEnabled = missing > 0;
        panel.Children.Add(FormControls.Wrap(addSelected, FormControls.Caption(missing > 0
            ? $"{missing} choice object(s) have no Selected state: the player outlines them while picked. Add one and change its look in the States panel."
            : "Every choice object has a Selected state (edit it in the States panel).", wrap: true)));
        return panel;
    }
}
