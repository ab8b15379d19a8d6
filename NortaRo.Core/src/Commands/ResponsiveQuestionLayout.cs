/*
 * Builds and converts quiz question slides that lay out objects in flow containers instead of at
 * fixed positions. CreateSlide makes a new slide with a prompt text box linked to the question
 * through PromptBoxId, then the question itself, then hands off to the choice and answer helpers.
 * ConvertToResponsive clones a fixed question slide, reshapes the clone through Restructure and
 * returns an undoable command that swaps it into the scene. Columnize does similar work in place
 * and groups buttons into rows. Both read base objects top to bottom, then left to right, wrap
 * each layer's objects in its own root container, and can present layers as dialogs.
 */
using NortaRo.Core.Interactions;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NortaRo.Core.Commands;

public static class ResponsiveQuestionLayout
{
    public const string SubmitRowName = "Submit Row";
    /// <summary>
    /// AnswerGroupHintHeight becomes the question's initial Height in CreateSlide, even though its
    /// HeightMode is Hug.
    /// </summary>
    private const double FullWidth = 100, AnswerGroupHintHeight = 240, FeedbackPadding = 20;
    private const double SubmitButtonWidth = 200, SubmitButtonHeight = 48;

    /// <summary>
    /// Width fills at FullWidth and height follows the content. Most wrapped objects get this
    /// treatment.
    /// </summary>
    public static void FillAndHug(SlideObject o)
    {
        o.WidthMode = SizeMode.Fill;
        o.Width = FullWidth;
        o.HeightMode = SizeMode.Hug;
    }

    public static Slide CreateSlide(string name, QuizQuestionObject q, Project? project)
    {
        var slide = Slide.CreateResponsive(name);
        if (project is not null)
        {
            // The layout is optional. With no project or no matching layout, LayoutId stays as
            // CreateResponsive set it.
            var layout = FindQuizLayout(project);
            if (layout is not null) slide.LayoutId = layout.Id;
        }
        var root = slide.ResponsiveRoot;
        var prompt = new TextBoxObject
        {
            Name = "Question Text",
            Text = RichText.FromPlain(q.Prompt, 28),
        };
        FillAndHug(prompt);
        root.Children.Add(prompt);
        // This link is what lets QuestionTextLinks.Reconcile keep the prompt and this box's text
        // in step.
        q.PromptBoxId = prompt.Id;
        FillAndHug(q);
        q.Height = AnswerGroupHintHeight;
        root.Children.Add(q);
        // Either Convert may return null, in which case it runs nothing. Both are tried in turn.
        ChoiceObjects.Convert(slide, q)?.Execute();
        AnswerObjects.Convert(slide, q, project)?.Execute();
        return slide;
    }

    /// <summary>
    /// Returns the first responsive layout keyed "quiz" among content masters, searched in master
    /// then layout order. Returns null if there is none.
    /// </summary>
    public static SlideLayout? FindQuizLayout(Project project) => project.Masters.Where(m => m.Kind == MasterKind.Content).SelectMany(m => m.Layouts).FirstOrDefault(l => l.TypeKey == "quiz" && l.Mode == SlideLayoutMode.Responsive);

    // The submit button: fixed 200 wide, right-justified in a row that hugs its height.
    public static (ContainerObject Row, ButtonObject Button) SubmitRow()
    {
        var button = QuestionBankCommands.SubmitButton(0, 0);
        button.Width = SubmitButtonWidth;
        button.Height = SubmitButtonHeight;
        button.WidthMode = SizeMode.Fixed;
        button.HeightMode = SizeMode.Fixed;
        // On mobile the button fills the full width.
        button.Overrides.Mobile.WidthMode = SizeMode.Fill;
        button.Overrides.Mobile.Width = FullWidth;
        var row = new ContainerObject
        {
            Name = SubmitRowName,
            Mode = ContainerMode.Flow,
            Direction = LayoutDirection.Row,
            Justify = JustifyContent.End,
            AlignItems = AlignItems.Center,
            WidthMode = SizeMode.Fill,
            Width = FullWidth,
            HeightMode = SizeMode.Hug,
            Gap = 12,
            Children = { button },
        };
        return (row, button);
    }

    public static TextBoxObject FeedbackText(string text, string fill, string color)
    {
        var rich = RichText.FromPlain(text, 22, true, color);
        rich.Padding = Insets.Uniform(FeedbackPadding);
        var box = new TextBoxObject { Name = "Feedback Text", Fill = fill, Text = rich, CornerRadius = 8 };
        FillAndHug(box);
        return box;
    }

    public static IModelCommand? ConvertToResponsive(Project project, Slide slide)
    {
        // Returns null, and so no command, unless the slide is fixed, has a question on its base
        // layer and belongs to a scene.
        if (slide.Mode != SlideLayoutMode.Fixed) return null;
        if (!slide.BaseLayer.Objects.OfType<QuizQuestionObject>().Any()) return null;
        var scene = project.FindSceneOf(slide);
        if (scene is null) return null;
        // The original slide is left untouched so undo can put it back.
        var copy = ModelCloner.CloneSlide(slide, false);
        // Only this first question's layer ids decide which layers become dialogs. Restructure
        // still adopts containers for every question.
        var question = copy.BaseLayer.Objects.OfType<QuizQuestionObject>().First();
        Restructure(copy, question, project);
        // The index is taken now. Both do and undo assign to that position in the scene's slide
        // list.
        var index = scene.Slides.IndexOf(slide);
        return new DelegateCommand("Convert question slide to responsive",
            () => scene.Slides[index] = copy, () => scene.Slides[index] = slide);
    }

    public static void Columnize(Slide slide, Func<Layer, bool> dialog)
    {
        // Sorted by Y then X so the flow order follows reading order.
        var baseObjects = slide.BaseLayer.Objects.OrderBy(o => o.Y).ThenBy(o => o.X).ToList();
        slide.BaseLayer.Objects.Clear();
        slide.Mode = SlideLayoutMode.Responsive;
        var root = Slide.CreateRootContainer();
        FillButtonColumns(root, baseObjects);
        slide.BaseLayer.Objects.Add(root);
        foreach (var layer in slide.Layers)
        {
            var objects = layer.Objects.ToList();
            layer.Objects.Clear();
            var layerRoot = Slide.CreateRootContainer();
            foreach (var obj in objects)
            {
                FillAndHug(obj);
                layerRoot.Children.Add(obj);
            }
            layer.Objects.Add(layerRoot);
            // The caller's predicate alone decides which layers show as dialogs.
            if (dialog(layer)) layer.Presentation = LayerPresentation.Dialog;
        }
    }

    private static void Restructure(Slide slide, QuizQuestionObject q, Project? project = null)
    {
        var triggers = slide.BaseLayer.Triggers;
        var baseObjects = slide.BaseLayer.Objects.OrderBy(o => o.Y).ThenBy(o => o.X).ToList();
        // The submit button is the button clicked by the first submit-action trigger whose clicked
        // object is a button. It is null if there is none, and then no submit row is added.
        var submit = triggers.Where(t => t.Action is SubmitInteractionAction).Select(t => t.Event)
            .OfType<ClickEvent>().Select(e => baseObjects.FirstOrDefault(o => o.Id == e.ObjectId)).OfType<ButtonObject>().FirstOrDefault();

        slide.BaseLayer.Objects.Clear();
        slide.Mode = SlideLayoutMode.Responsive;
        var root = Slide.CreateRootContainer();
        var choiceContainers = new Dictionary<QuizQuestionObject, ContainerObject>();
        foreach (var question in baseObjects.OfType<QuizQuestionObject>().ToList())
        {
            // Choice objects are tried first. Answer objects are tried only when the choice helper
            // returns null.
            var choiceContainer = ChoiceObjects.AdoptResponsive(question, baseObjects)
                ?? AnswerObjects.AdoptResponsive(question, baseObjects, project);
            if (choiceContainer is not null) choiceContainers[question] = choiceContainer;
        }
        foreach (var obj in baseObjects.Where(o => o != submit))
        {
            // Each question's adopted container is placed just before the question itself.
            if (obj is QuizQuestionObject question && choiceContainers.TryGetValue(question, out var choiceContainer))
                root.Children.Add(choiceContainer);
            obj.WidthMode = SizeMode.Fill;
            obj.Width = FullWidth;
            // Text boxes and questions hug their content height; everything else fills.
            obj.HeightMode = obj is TextBoxObject or QuizQuestionObject ? SizeMode.Hug : SizeMode.Fill;
            root.Children.Add(obj);
        }
        if (submit is not null)
        {
            // Only the row's settings are reused. Its new button is dropped and the existing
            // submit button takes its place, keeping its own size, so the trigger's object id
            // still matches.
            var row = SubmitRow();
            row.Row.Children.Clear();
            submit.WidthMode = SizeMode.Fixed;
            submit.HeightMode = SizeMode.Fixed;
            submit.Overrides.Mobile.WidthMode = SizeMode.Fill;
            submit.Overrides.Mobile.Width = FullWidth;
            row.Row.Children.Add(submit);
            root.Children.Add(row.Row);
        }
        slide.BaseLayer.Objects.Add(root);
        foreach (var layer in slide.Layers)
        {
            var objects = layer.Objects.OrderBy(o => o.Y).ThenBy(o => o.X).ToList();
            layer.Objects.Clear();
            var layerRoot = Slide.CreateRootContainer();
            foreach (var obj in objects)
            {
                FillAndHug(obj);
                layerRoot.Children.Add(obj);
            }
            layer.Objects.Add(layerRoot);
            // The question's correct, incorrect, try-again and timeout layers open as dialogs.
            // Other layers keep their presentation.
            if (layer.Id == q.CorrectLayerId || layer.Id == q.IncorrectLayerId || layer.Id == q.TryAgainLayerId || layer.Id == q.TimeoutLayerId)
                layer.Presentation = LayerPresentation.Dialog;
        }
    }

    // Consecutive buttons on one source row (equal Y) are gathered into wrapping,
    // height-hugging "Buttons" containers; all other objects fill and hug.
    private static void FillButtonColumns(ContainerObject root, List<SlideObject> baseObjects)
    {
        // Example: buttons at Y 300, 300.5 and 302. The second joins the first row (0.5 from 300).
        // The third starts a new row, because it is 2 from the row's first Y.
        const double rowTolerance = 1.0;
        ContainerObject? row = null;
        var rowY = double.NaN;
        foreach (var obj in baseObjects)
        {
            if (obj is ButtonObject)
            {
                if (row is null || System.Math.Abs(obj.Y - rowY) > rowTolerance)
                {
                    row = new ContainerObject
                    {
                        Name = "Buttons", Mode = ContainerMode.Flow, Direction = LayoutDirection.Row,
                        WrapMode = WrapMode.Wrap, Gap = 12, WidthMode = SizeMode.Fill, Width = FullWidth,
                        HeightMode = SizeMode.Hug,
                    };
                    root.Children.Add(row);
                    rowY = obj.Y;
                }
                obj.WidthMode = SizeMode.Fixed;
                obj.HeightMode = SizeMode.Fixed;
                row.Children.Add(obj);
            }
            else
            {
                // Any non-button ends the current row, so a later button starts a new row even at
                // the same Y.
                row = null;
                FillAndHug(obj);
                root.Children.Add(obj);
            }
        }
    }
}
