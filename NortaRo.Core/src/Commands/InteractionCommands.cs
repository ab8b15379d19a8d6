/*
 * Builds undoable model commands for quiz question slides: switching a question's type, editing a
 * choice's named visual states, and generating or refreshing the prompt box, Submit button and
 * feedback layers around a question. QuestionTypeChange collects property and list changes into
 * one CompositeCommand and hands it to Synced with the slide and project. SyncQuestionSlideCommand
 * defers QuestionSlideGenerator.Regenerate until it executes, so regeneration sees the model as
 * earlier commands left it. Most builders read the current model when called and return null when
 * there is nothing to change, so callers must check for null before executing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Theming;
using static NortaRo.Core.Commands.QuestionCommands;
using static NortaRo.Core.Interactions.ChoiceObjects;

namespace NortaRo.Core.Commands;

/// <summary>
/// Wraps regeneration so the inner command is only computed on Execute; if Regenerate finds nothing
/// to change, _inner stays null and Undo does nothing.
/// </summary>
public sealed class SyncQuestionSlideCommand : IModelCommand
{
    private readonly Slide _slide;
    private readonly QuizQuestionObject _q;
    private readonly Project _project;
    /// <summary>
    /// Replaced on every Execute, so a redo recomputes against the model as it then stands rather
    /// than replaying the first result.
    /// </summary>
    private IModelCommand? _inner;

    public SyncQuestionSlideCommand(Slide slide, QuizQuestionObject q, Project project)
    {
        _slide = slide; _q = q; _project = project;
    }

    public string Description => "Update question slide";

    public void Execute()
    {
        // Regenerate returns null when the slide already matches the question, hence the
        // null-conditional call.
        _inner = QuestionSlideGenerator.Regenerate(_slide, _q, _project);
        _inner?.Execute();
    }

    public void Undo() => _inner?.Undo();
}

public static class QuestionTypeChange
{
    /// <summary>Build a smart type-switch command, or null when the type is unchanged.</summary>
    public static IModelCommand? Create(
        QuizQuestionObject q, QuestionType type, Slide? slide, Project? project)
    {
        // Compares only the QuestionType enum; variants of the same type, such as a survey form,
        // pass through to the info overload, which compares the full info.
        return q.QuestionType == type ? null : Create(q, QuestionTypes.Info(type), slide, project);
    }

    /// <summary>Build a smart type-switch command, or null when the type is unchanged</summary>
    public static IModelCommand? Create(
        QuizQuestionObject q, QuestionTypeInfo info, Slide? slide, Project? project)
    {
        QuestionType type = info.Type;
        // Returns null when the question already matches the requested info, so callers can skip
        // pushing an empty undo entry.
        if (QuestionTypes.InfoFor(q) == info) return null;
        // The fresh default question is never added to the model; it only supplies default values
        // for the properties copied below.
        QuizQuestionObject fresh = QuestionTypes.CreateDefault(info);

        // Same question type still determines objects and regions. For example, converting
        // multiple choice to either its normal form or "survey — no right answer" leaves
        // choices/Submit/feedback in place and only changes the properties
        // that determine scoring and feedback text.
        if (q.QuestionType == type)
        {
            var commands = new List<IModelCommand>
            {
                SetPropertyCommand.Create(q, nameof(q.IsSurvey), fresh.IsSurvey, "Change question type")
            };

            // Example: switching to the survey variant sets Points to 0; switching back while
            // Points is 0 restores the default points, while a nonzero score such as 5 is kept.
            if (fresh.IsSurvey) commands.Add(SetPropertyCommand.Create(q, nameof(q.Points), 0d));
            else if (q.Points == 0) commands.Add(SetPropertyCommand.Create(q, nameof(q.Points), fresh.Points));
            // Feedback texts are reset to the new variant's defaults, so scored and survey wording
            // never carry across the switch.
            commands.Add(SetPropertyCommand.Create(q, nameof(q.CorrectFeedback), fresh.CorrectFeedback));
            commands.Add(SetPropertyCommand.Create(q, nameof(q.IncorrectFeedback), fresh.IncorrectFeedback));
            return Synced(new CompositeCommand("Change question type to " + info.Name, commands), slide, q, project);
        }

        var all = new List<IModelCommand>();
        // Commands run in list order, so the answer-object preparation runs before the type
        // property changes and AfterTypeChange runs last, after every property has its new value.
        if (slide != null) all.AddRange(AnswerObjects.BeforeTypeChange(slide, q));
        // The replacement lists are copied with ToList so the commands keep their own item lists,
        // independent of the default question.
        all.AddRange(new List<IModelCommand>
        {
            SetPropertyCommand.Create(q, nameof(q.QuestionType), type, "Change question type"),
            Replace(q.Choices, fresh.Choices.ToList()),
            Replace(q.AcceptedAnswers, fresh.AcceptedAnswers.ToList()),
            SetPropertyCommand.Create(q, nameof(q.Spec), fresh.Spec),
            SetPropertyCommand.Create(q, nameof(q.PartialCredit), fresh.PartialCredit),
            SetPropertyCommand.Create(q, nameof(q.ScoreMode), ScoreMode.ByQuestion)
        });
        // Points are reset only when survey status actually flips; a scored question changing to
        // another scored type keeps its points.
        if (info.IsSurvey != q.IsEffectiveSurvey)
            all.Add(SetPropertyCommand.Create(q, nameof(q.Points), fresh.Points));
        // The survey flag and both feedback texts change together, and only when the flag differs
        // from the new default.
        if (fresh.IsSurvey != q.IsSurvey)
        {
            all.Add(SetPropertyCommand.Create(q, nameof(q.IsSurvey), fresh.IsSurvey));
            all.Add(SetPropertyCommand.Create(q, nameof(q.CorrectFeedback), fresh.CorrectFeedback));
            all.Add(SetPropertyCommand.Create(q, nameof(q.IncorrectFeedback), fresh.IncorrectFeedback));
        }
        // Per-choice feedback cannot apply to a type without choices, so it falls back to one
        // outcome per question.
        if (q.FeedbackMode == OutcomeMode.ByChoice && !QuestionTypes.UsesChoices(type))
            all.Add(SetPropertyCommand.Create(q, nameof(q.FeedbackMode), OutcomeMode.ByQuestion));
        // Slide object edits are added only when a slide is given; a banked question with no slide
        // only gets property changes.
        if (slide != null) all.AddRange(TypeChange(slide, q, type, fresh.Choices));
        if (slide != null) all.AddRange(AnswerObjects.AfterTypeChange(slide, q, type, project));
        string name = info.Name;
        return Synced(new CompositeCommand("Change question type to " + name, all), slide, q, project);
    }

    /// <summary>
    /// The undo snapshot is taken when the command is built, not when it executes, so undo restores
    /// the list as it was at build time; execute adds the same item instances found in value.
    /// </summary>
    private static IModelCommand Replace<T>(System.Collections.ObjectModel.ObservableCollection<T> list, List<T> value)
    {
        List<T> before = list.ToList();
        return new DelegateCommand("Replace items",
            () => { list.Clear(); foreach (T t in value) list.Add(t); },
            () => { list.Clear(); foreach (T t in before) list.Add(t); });
    }
}

/// <summary>Commands that edit the named visual states of a quiz choice</summary>
public static class ChoiceStateCommands
{
    /// <summary>
    /// Looks the state up by name; when it is missing, a new entry is appended (index -1) and the
    /// property set targets that new entry, all inside one composite so a single undo removes both.
    /// </summary>
    public static IModelCommand Set(QuizChoice choice, string state, string property, object? value)
    {
        ChoiceStateStyle? existing = ChoiceStates.Find(choice, state);
        ChoiceStateStyle item = existing ?? new ChoiceStateStyle { Name = state };
        List<IModelCommand> cmds = new();
        if (existing == null) cmds.Add(new InsertItemCommand<ChoiceStateStyle>(choice.States, item, -1));
        cmds.Add(SetPropertyCommand.Create(item, property, value));
        return new CompositeCommand(state + " state of choice", cmds);
    }

    public static IModelCommand? AddCustom(QuizChoice choice, string name)
    {
        // Names are trimmed before lookup and insertion, so "Hover " matches an existing "Hover";
        // blank or duplicate names return null and add nothing.
        if (string.IsNullOrWhiteSpace(name) || ChoiceStates.Find(choice, name.Trim()) != null) return null;
        return new InsertItemCommand<ChoiceStateStyle>(choice.States,
            new ChoiceStateStyle { Name = name.Trim() }, -1, "Add choice state");
    }

    /// <summary>
    /// Resetting removes the whole state entry rather than clearing single properties; null when
    /// the choice has no such state.
    /// </summary>
    public static IModelCommand? Reset(QuizChoice choice, string state)
    {
        ChoiceStateStyle? item = ChoiceStates.Find(choice, state);
        return item == null ? null
            : new RemoveItemCommand<ChoiceStateStyle>(choice.States, item, "Reset " + state + " state");
    }
}

/// <summary>Generates and maintains a question slide's prompt box, Submit button and feedback layers</summary>
public static class QuestionSlideGenerator
{
    public const string CorrectName = "Correct";
    public const string IncorrectName = "Incorrect";
    public const string TryAgainName = "Try Again";
    public const string TimeOutName = "Time Out";
    public const string DefaultTimeoutText = "Time is up.";
    /// <summary>
    /// Feedback locates an existing message box by this name; a box under another name is not
    /// found, so a new one is inserted beside it.
    /// </summary>
    public const string FeedbackTextName = "Feedback Text";
    public const string PromptBoxName = "Question Text";
    public const double PromptFontSize = 28.0;
    public const double PromptBoxHeight = 80.0;
    public const double PromptGap = 20.0;

    /// <summary>
    /// Margins and defaults used only by LayOutNewQuestion when no project slide width is available
    /// or to size a new question.
    /// </summary>
    const double SlideMargin = 140.0, TopMargin = 50.0, DefaultSlideWidth = 1280.0;
    const double DefaultQuestionWidth = 1000.0, DefaultQuestionHeight = 420.0;

    /// <summary>
    /// Gathers commands from the prompt box, choice and answer reconcilers, the Submit button and
    /// feedback layers into one list without executing any of them; returns null when the list
    /// stays empty.
    /// </summary>
    public static IModelCommand? Regenerate(Slide slide, QuizQuestionObject q, Project? project = null)
    {
        var cmds = new List<IModelCommand>();
        // Falls back to the base layer when no layer holds the question directly, such as a
        // question inside a responsive root.
        Layer qLayer = LayerOf(slide, q);
        PromptBox(slide, q, cmds);
        ChoiceObjects.Reconcile(slide, q, cmds);
        AnswerObjects.Reconcile(slide, q, cmds, project);
        // Any submit trigger on any layer that targets this question, or has no target at all,
        // counts as an existing Submit, so no second button is added.
        bool hasSubmit = slide.AllLayers().SelectMany(l => l.Triggers).Any(t =>
            t.Action is SubmitInteractionAction a && (a.ObjectId == q.Id || a.ObjectId == null));

        // Non-null only for responsive slides whose root directly contains the question; nested
        // responsive questions get no Submit or feedback here.
        ContainerObject? qRoot = slide.Mode == SlideLayoutMode.Responsive
            && slide.ResponsiveRoot is { } r && r.Children.Contains(q) ? r : null;
        if (!hasSubmit && !q.SubmitWithPlayer && (slide.Mode == SlideLayoutMode.Fixed || qRoot != null))
        {
            ButtonObject button;
            if (qRoot != null)
            {
                (ContainerObject row, button) = ResponsiveQuestionLayout.SubmitRow();
                // The Submit row is inserted directly after the question in the responsive root.
                cmds.Add(new InsertItemCommand<SlideObject>(qRoot.Children, row, qRoot.Children.IndexOf(q) + 1));
            }
            else
            {
                // Example: a question at Y 150 with height 420 puts the button at 586; with a
                // slide height of 600, 586 + 66 exceeds it, so the button moves up to 534.
                double sy = q.Y + q.Height + 16;
                if (project != null && sy + 66 > project.SlideHeight)
                    sy = Math.Max(0, project.SlideHeight - 66);
                // The button is right-aligned 200 units in from the question's right edge, clamped
                // at 0; a question at X 140 and width 1000 gives X 940.
                button = QuestionBankCommands.SubmitButton(Math.Max(0, q.X + q.Width - 200), sy);
                if (qLayer.Objects.Contains(q)) cmds.Add(new InsertItemCommand<SlideObject>(qLayer.Objects, button));
            }
            Trigger submit = Trigger.Create(
                new SubmitInteractionAction { ObjectId = q.Id },
                new ClickEvent { ObjectId = button.Id });
            // The submit trigger lives on the question's layer and fires on a click of the new
            // button's id.
            cmds.Add(new InsertItemCommand<Trigger>(qLayer.Triggers, submit));
        }

        // By-question feedback mode generates Correct/Incorrect (plus Try Again and Time Out)
        // feedback layers; surveys get none.
        if (q.FeedbackMode == OutcomeMode.ByQuestion && (slide.Mode == SlideLayoutMode.Fixed || qRoot != null)
            && !QuestionTypes.IsSurveyType(q.QuestionType) && !q.IsSurvey)
        {
            Feedback(slide, q, CorrectName, q.CorrectFeedback, "#DCFCE7", "#14532D",
                q.CorrectLayerId, id => q.CorrectLayerId = id, v => nameof(q.CorrectLayerId), cmds, project,
                LayoutRole.FeedbackCorrect);
            Feedback(slide, q, IncorrectName, q.IncorrectFeedback, "#FEE2E2", "#7F1D1D",
                q.IncorrectLayerId, id => q.IncorrectLayerId = id, v => nameof(q.IncorrectLayerId), cmds, project,
                LayoutRole.FeedbackIncorrect);
            // A separate Try Again layer is only made when more than one attempt is possible;
            // without custom text, "Not quite." becomes "Not quite. Try again."
            if (q.Attempts != 1)
                Feedback(slide, q, TryAgainName, q.TryAgainFeedback
                            ?? $"{q.IncorrectFeedback} Try again.", "#FEF9C3", "#713F12",
                    q.TryAgainLayerId, id => q.TryAgainLayerId = id, v => nameof(q.TryAgainLayerId), cmds, project,
                    LayoutRole.FeedbackTryAgain);
            // A Time Out layer exists only for a positive time limit and reuses the
            // incorrect-feedback layout role.
            if (q.TimeLimitSeconds > 0)
                Feedback(slide, q, TimeOutName, q.TimeoutFeedback
                            ?? DefaultTimeoutText, "#FFEDD5", "#7C2D12",
                    q.TimeoutLayerId, id => q.TimeoutLayerId = id, v => nameof(q.TimeoutLayerId), cmds, project,
                    LayoutRole.FeedbackIncorrect);
        }
        return cmds.Count > 0 ? new CompositeCommand("Regenerate question slide", cmds) : null;
    }

    /// <summary>
    /// First layer whose own objects contain the question, otherwise the base layer.
    /// </summary>
    static Layer LayerOf(Slide slide, QuizQuestionObject q)
        => slide.AllLayers().FirstOrDefault(l => l.Objects.Contains(q)) ?? slide.BaseLayer;

    static void PromptBox(Slide slide, QuizQuestionObject q, List<IModelCommand> cmds)
    {
        Layer qLayer = LayerOf(slide, q);
        string? id = q.PromptBoxId;
        // Questions without a linked prompt box are left to LinkPromptBox; nothing is done when
        // the question is neither on its layer nor in the responsive root.
        if (id == null || (!qLayer.Objects.Contains(q) && !(slide.ResponsiveRoot?.Children.Contains(q) ?? false))) return;
        ContainerObject? root = slide.ResponsiveRoot;
        // A linked box that still exists only has its text synced; a missing id or a non-text-box
        // target causes a new box to be created and relinked.
        SlideObject? target = slide.AllObjects().FirstOrDefault(o => o.Id == id);
        if (target is TextBoxObject box)
        {
            RichText? existing = box.Text;
            // Text is rewritten only when its plain text differs from the prompt; a box whose Text
            // is null is left untouched.
            if (existing != null && existing.PlainText != q.Prompt)
            {
                RichText before = existing, after = existing.WithPlainText(q.Prompt);
                cmds.Add(new DelegateCommand("Update question text", () => box.Text = after, () => box.Text = before));
            }
            return;
        }
        // Fixed placement sits above the question, 80 high plus a 20 gap: a question at Y 150 gets
        // its box at Y 50, and anything closer to the top clamps to 0.
        var fresh = NewPromptBox(q, q.X, Math.Max(0, q.Y - PromptBoxHeight - PromptGap), q.Width);
        string? old = q.PromptBoxId;
        if (root?.Children.Contains(q) == true)
        {
            ResponsiveQuestionLayout.FillAndHug(fresh);
            // Inserted at the answers' index so the prompt lands above the answer group, or above
            // the question when there is none.
            cmds.Add(new InsertItemCommand<SlideObject>(root.Children, fresh, AnswersTop(slide, root, q)));
        }
        else cmds.Add(new InsertItemCommand<SlideObject>(qLayer.Objects, fresh, qLayer.Objects.IndexOf(q)));
        // Undo restores the previous, now unresolved, id rather than null.
        cmds.Add(new DelegateCommand("Link question text", () => q.PromptBoxId = fresh.Id, () => q.PromptBoxId = old));
    }

    /// <summary>
    /// Prefers the answer-object group, then the choice group, and uses its index only when it sits
    /// directly in the root; otherwise the question's own index.
    /// </summary>
    static int AnswersTop(Slide slide, ContainerObject root, QuizQuestionObject q)
    {
        SlideObject? answers = AnswerObjects.GroupOf(slide, q) ?? ChoiceObjects.GroupOf(slide, q);
        return answers != null && root.Children.Contains(answers) ? root.Children.IndexOf(answers) : root.Children.IndexOf(q);
    }

    /// <summary>Add an editable prompt box for a question that predates them</summary>
    public static IModelCommand? LinkPromptBox(Slide slide, QuizQuestionObject q)
    {
        // Returns null when a box is already linked, so repeated calls add nothing.
        if (q.PromptBoxId != null) return null;
        if (slide.ResponsiveRoot is { } root && root.Children.Contains(q))
        {
            TextBoxObject rbox = NewPromptBox(q, 0, 0, q.Width);
            ResponsiveQuestionLayout.FillAndHug(rbox);
            return new CompositeCommand("Add question text box",
            [
                new InsertItemCommand<SlideObject>(root.Children, rbox, AnswersTop(slide, root, q)),
                new DelegateCommand("Link question text", () => q.PromptBoxId = rbox.Id,
                    () => q.PromptBoxId = null)
            ]);
        }
        // Fixed slides are handled only when the question sits on the base layer.
        if (!slide.BaseLayer.Objects.Contains(q)) return null;
        // Matches PromptBoxHeight plus PromptGap, making room for the box placed at the question's
        // old position.
        const double shift = 100;
        var box = NewPromptBox(q, q.X, q.Y, q.Width);
        double oldY = q.Y, oldHeight = q.Height;
        // In hug mode the renderer sizes a question from its prompt box, so growing
        // the height property would have no effect and its undo would be a lie
        double newHeight = q.HeightMode == SizeMode.Hug ? q.Height : Math.Max(PromptBoxHeight, q.Height - shift);
        // Example: a fixed question at Y 150, height 420 gets its box at 150 and moves to Y 250
        // with height 320; a height of 150 would shrink only to the 80 minimum.
        return new CompositeCommand("Add question text box",
        [
            new InsertItemCommand<SlideObject>(slide.BaseLayer.Objects, box, slide.BaseLayer.Objects.IndexOf(q)),
            new DelegateCommand("Link question text", () => { q.PromptBoxId = box.Id; q.Y = oldY + shift; q.Height = newHeight; },
                                                       () => { q.PromptBoxId = null; q.Y = oldY; q.Height = oldHeight; })
        ]);
    }

    /// <summary>
    /// New prompt boxes are bold, 28 px and 80 high, with the question's prompt as plain text.
    /// </summary>
    static TextBoxObject NewPromptBox(QuizQuestionObject q, double x, double y, double width) => new()
    {
        Name = PromptBoxName, X = x, Y = y, Width = width, Height = PromptBoxHeight,
        Text = RichText.FromPlain(q.Prompt, PromptFontSize, true)
    };

    /// <summary>
    /// Mutates the slide directly rather than through commands, so it is meant for slides not yet
    /// in the project; for a 1280 wide slide the margin is 128, width 1000 and X 140, and for 800
    /// wide the width is 640 and X 80.
    /// </summary>
    public static void LayOutNewQuestion(Slide slide, QuizQuestionObject q, Project? project)
    {
        double pw = project?.SlideWidth ?? DefaultSlideWidth;
        q.Width = Math.Min(DefaultQuestionWidth, pw - 2 * Math.Min(SlideMargin, pw / 10));
        q.X = Math.Round((pw - q.Width) / 2);
        q.Y = 150; q.Height = DefaultQuestionHeight;
        var box = NewPromptBox(q, q.X, TopMargin, q.Width);
        slide.BaseLayer.Objects.Add(box);               // Before the question so it draws underneath
        slide.BaseLayer.Objects.Add(q);
        q.PromptBoxId = box.Id;
    }

    /// <summary>
    /// Reuses the layer named by currentId or creates and links a new one, then ensures it holds a
    /// message text box whose text matches.
    /// </summary>
    static void Feedback(Slide slide, QuizQuestionObject q, string name, string text, string fill, string color,
        string? currentId, Action<string?> setId, Func<string, string> prop, List<IModelCommand> cmds,
        Project? project = null, LayoutRole role = LayoutRole.FeedbackCorrect)
    {
        // A stale id whose layer was deleted resolves to null, so a new layer is created and
        // linked, and undo restores the old id.
        Layer? layer = currentId == null ? null : slide.FindLayer(currentId);
        string? old = currentId;
        bool responsive = slide.Mode == SlideLayoutMode.Responsive;
        SlideLayout? bespoke = project == null ? null : FeedbackLayouts.Find(project, role);
        if (layer == null)
        {
            // The layer is configured here before its insert command runs, so the whole setup is
            // undone by removing it.
            layer = slide.CreateLayer(name);
            // Base-layer objects stay visible beneath the feedback.
            layer.HideBaseObjects = false;
            layer.LayoutId = bespoke?.Id;
            if (project != null) LayerInheritance.Apply(project, layer);
            // Responsive feedback layers present as dialogs.
            if (responsive && layer.Presentation != LayerPresentation.Dialog)
            {
                // When inherited defaults apply, Presentation is recorded as overridden so the
                // forced Dialog value is kept apart from the inherited one.
                if (project != null && LayerInheritance.DefaultsFor(project, layer) != null)
                    layer.OverriddenProps = new() { nameof(Layer.Presentation) };
                layer.Presentation = LayerPresentation.Dialog;
            }
            cmds.Add(new InsertItemCommand<Layer>(slide.Layers, layer));
            cmds.Add(new DelegateCommand("Link feedback layer", () => setId(layer.Id), () => setId(old)));
        }

        // An existing message is searched across all of the layer's objects by its fixed name.
        var message = layer.AllObjects().OfType<TextBoxObject>().FirstOrDefault(o => o.Name == FeedbackTextName);
        if (message == null && responsive)
        {
            var responsiveMessage = ResponsiveQuestionLayout.FeedbackText(text, fill, color);
            if (bespoke != null && project != null)
                FeedbackLayouts.ApplyLook(project, slide, bespoke, responsiveMessage);
            // Responsive messages go into the layer's responsive root when it has one, otherwise
            // into its plain object list.
            IList<SlideObject> rTarget = layer.ResponsiveRoot?.Children ?? (IList<SlideObject>)layer.Objects;
            cmds.Add(new InsertItemCommand<SlideObject>(rTarget, responsiveMessage));
        }
        else if (message == null)
        {
            // A bespoke layout with a message placeholder template supplies the message by cloning
            // that template.
            if (bespoke != null && project != null && FeedbackLayouts.MessageOf(bespoke) is { Template: { } template } placeholder)
            {
                var theme = ProjectThemes.ThemeFor(project, slide);
                // The template's text style is used when set, otherwise the theme's "feedback"
                // style.
                ResolvedTextStyle style = theme.TextStyles.Resolve(template.TextStyleId
                    ?? "feedback", theme.Fonts);
                var bespokeMessage = (TextBoxObject)IO.ModelCloner.CloneObject(template, true);
                bespokeMessage.Name = FeedbackTextName;
                bespokeMessage.PlaceholderIdx = placeholder.Idx;
                // Overrides and states copied from the template are cleared, while PlaceholderIdx
                // keeps the link to the layout placeholder.
                bespokeMessage.OverriddenProps = null;
                bespokeMessage.Overrides = new();
                bespokeMessage.States = new();
                // Weights of 600 and above are treated as bold.
                bespokeMessage.Text = RichText.FromPlain(text, style.SizePx,
                    style.Weight >= 600, style.Color,
                    fontFamily: style.Font);
                message = bespokeMessage;
            }
            else message = new TextBoxObject
            {
                Name = FeedbackTextName, X = q.X, Y = q.Y + q.Height + 70,
                Width = Math.Max(300, q.Width), Height = 64, Fill = fill, CornerRadius = 8,
                Text = RichText.FromPlain(text, 22, true, color)
            };
            cmds.Add(new InsertItemCommand<SlideObject>(layer.Objects, message));
        }
        else
        {
            // For an existing message only the text is synced; fill, colour and position are left
            // as the user set them.
            RichText? existing = message.Text;
            if (existing != null && existing.PlainText != text)
            {
                var target = message;
                RichText before = message.Text, after = existing.WithPlainText(text);
                cmds.Add(new DelegateCommand("Update feedback text", () => target.Text = after, () => target.Text = before));
            }
        }
    }

    /// <summary>Create a chooser-style question slide at index (-1 = append) plus its question</summary>
    public static (Slide slide, QuizQuestionObject question, IModelCommand command) CreateQuestionSlide(
        Scene scene, QuestionType type, int index = -1, Project? project = null, SlideLayoutMode? mode = null)
        => CreateQuestionSlide(scene, QuestionTypes.Info(type), index, project, mode);

    /// <summary>Create a chooser-style question slide at index (-1 = append) plus its question</summary>
    public static (Slide slide, QuizQuestionObject question, IModelCommand command) CreateQuestionSlide(
        Scene scene, QuestionTypeInfo info, int index = -1, Project? project = null,
        SlideLayoutMode? mode = null)
    {
        QuizQuestionObject question = QuestionTypes.CreateDefault(info);
        string name = info.Name;
        Slide slide;
        // An explicit mode wins; otherwise the project's quiz settings choose it, and a null
        // project is passed on as is.
        SlideLayoutMode slideMode = mode ?? QuizSettings.QuestionSlideModeFor(project);
        if (slideMode == SlideLayoutMode.Responsive)
            slide = ResponsiveQuestionLayout.CreateSlide(name, question, project);
        else
        {
            slide = Slide.CreateFixed(name);
            LayOutNewQuestion(slide, question, project);
            // Conversion and regeneration are executed at once, not recorded, because the slide is
            // not yet in the scene; undoing the returned insert removes the whole slide.
            ChoiceObjects.Convert(slide, question)?.Execute();
            AnswerObjects.Convert(slide, question, project)?.Execute();
        }
        Regenerate(slide, question, project)?.Execute();
        var insert = new InsertItemCommand<Slide>(scene.Slides, slide, index, "Insert question slide");
        return (slide, question, insert);
    }

    /// <summary>Create a new standalone question plus the command that banks it</summary>
    public static (QuizQuestionObject question, IModelCommand command) CreateBankQuestion(
        QuestionBank bank, QuestionType type)
        => CreateBankQuestion(bank, QuestionTypes.Info(type));

    /// <summary>Create a new standalone question plus the command that banks it</summary>
    public static (QuizQuestionObject question, IModelCommand command) CreateBankQuestion(
        QuestionBank bank, QuestionTypeInfo info)
    {
        // The question is created now but joins the bank only when the returned command executes.
        QuizQuestionObject question = QuestionTypes.CreateDefault(info);
        return (question, QuestionBankCommands.AddQuestion(bank, question));
    }
}
