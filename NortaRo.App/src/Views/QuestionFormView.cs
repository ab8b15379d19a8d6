/*
 * Shows a quiz question as an editable form and rebuilds the whole card from the model whenever
 * the question, the current slide or the spell-check setting changes. The form attaches to a
 * DocumentViewModel: it follows the document's current question, or, after Edit, stays pinned to
 * one question, slide and document. Every change goes through Execute, which raises _busy so that
 * a model change it causes does not rebuild the form under the field being typed in. Run executes
 * a command, then rebuilds, and can name a tagged field to focus afterwards. The field that has
 * keyboard focus is handed to the Editor as its text target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using NortaRo.App.Questions;
using NortaRo.App.ViewModels;
using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;
using NortaRo.Core.Validation;
using Brushes = System.Windows.Media.Brushes;
using UserControl = System.Windows.Controls.UserControl;

namespace NortaRo.App.Views;

/// <summary>
/// The question entry form at design time, shown in the editing surface in place of the slide. The
/// form draws the question text, its choices or cells or targets, and the feedback and branching
/// table. Enter the question, pick what a learner can do, say what happens, and Build publishes it
/// exactly as written. Everything is an ordinary edit, so Ctrl+Z works.
/// </summary>
public sealed class QuestionFormView : UserControl
{
    /// <summary>
    /// When the Editor changes, the change callback moves the PropertyChanged subscription from the
    /// old editor to the new one, so only the current editor's spell-check toggle rebuilds the
    /// form.
    /// </summary>
    public static readonly DependencyProperty EditorProperty = DependencyProperty.Register(nameof(Editor), typeof(QuestionEditorViewModel), typeof(QuestionFormView),
        new PropertyMetadata(null, static (d, e) => ((QuestionFormView)d).OnEditorChanged(e.OldValue as QuestionEditorViewModel, e.NewValue as QuestionEditorViewModel)));

    private const double CardMaxWidth = 900;
    private const double PromptMinHeight = 74;
    private const double OptionComboWidth = 130;

    /// <summary>
    /// The attached document, or null when detached; Rebuild then leaves an empty card.
    /// </summary>
    private DocumentViewModel? _doc;
    /// <summary>
    /// Set only by Edit. While it is non-null, the form ignores DataContext and current-slide
    /// changes and keeps editing this question.
    /// </summary>
    private QuizQuestionObject? _fixed;
    private Slide? _fixedSlide;
    private DocumentViewModel? _fixedDoc;
    /// <summary>
    /// True only while Execute runs, so OnModelChanged skips the rebuild that the edit itself would
    /// set off.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// The Tag of a field to focus, read and cleared by the next Rebuild.
    /// </summary>
    private string? _pendingFocus;
    /// <summary>
    /// Static, so whether More options is expanded is shared by every instance of the form and is
    /// kept across rebuilds.
    /// </summary>
    private static bool s_optionsOpen;
    /// <summary>
    /// The only long-lived child; each Rebuild swaps in a new card as its content.
    /// </summary>
    private readonly ScrollViewer _scroll = new()
    {
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        Focusable = false
    };

    public QuestionFormView()
    {
        Content = _scroll;
        _scroll.SetResourceReference(BackgroundProperty, "CanvasBackgroundBrush");
        DataContextChanged += (_, e) =>
        {
            // A pinned form keeps its own document, so DataContext is followed only in follow
            // mode.
            if (_fixed == null) Attach(e.NewValue as DocumentViewModel);
        };
        IsVisibleChanged += (_, _) =>
        {
            // Rebuild does nothing while the form is hidden in follow mode, so the form catches up
            // when it is shown.
            if (IsVisible) Rebuild();
        };
        // Detaching on Unloaded removes this form's handlers from the document's events.
        Unloaded += (_, _) => Detach();

        // A form whose document was set before it loaded still attaches to it once it loads.
        Loaded += (_, _) =>
        {
            // Re-attaches after an Unload/Load cycle, using the pinned document in fixed mode and
            // the DataContext otherwise.
            if (_doc == null && (_fixed != null ? _fixedDoc : DataContext as DocumentViewModel) is { } dv) Attach(dv);
        };

        // Track the field the cursor is in, so Cut, Copy and Paste from the shell reach it.
        AddHandler(Keyboard.GotKeyboardFocusEvent,
            new KeyboardFocusChangedEventHandler(OnFieldFocused), true);
    }

    public QuestionEditorViewModel? Editor
    {
        get => (QuestionEditorViewModel?)GetValue(EditorProperty);
        set => SetValue(EditorProperty, value);
    }

    /// <summary>
    /// Pins the form to one question and slide. Because _fixed is set before Attach, the Rebuild
    /// inside Attach already uses the pinned question.
    /// </summary>
    public void Edit(DocumentViewModel doc, QuizQuestionObject question, Slide slide)
    {
        _fixed = question;
        _fixedSlide = slide;
        _fixedDoc = doc;
        Attach(doc);
    }

    /// <summary>
    /// In fixed mode this is the pinned question even when the document's current question differs.
    /// </summary>
    private QuizQuestionObject? Question => _fixed ?? _doc?.CurrentQuestion;
    private Slide? SlideOf => _fixed != null ? _fixedSlide : _doc?.CurrentSlide;
    /// <summary>
    /// Without an Editor, spell checking defaults to on.
    /// </summary>
    private bool SpellCheckOn => Editor?.IsSpellCheckOn ?? true;

    private void Attach(DocumentViewModel? doc)
    {
        // Detaching first means that attaching to the same document twice still leaves one
        // subscription per event.
        Detach();
        _doc = doc;
        if (doc != null)
        {
            doc.ModelChanged += OnModelChanged;
            doc.PropertyChanged += OnDocProperty;
        }
        Rebuild();
    }

    private void Detach()
    {
        // A no-op when nothing is attached, so Unloaded and Attach can both call it freely.
        if (_doc == null) return;
        _doc.ModelChanged -= OnModelChanged;
        _doc.PropertyChanged -= OnDocProperty;
        _doc = null;
    }

    private void OnEditorChanged(QuestionEditorViewModel? old, QuestionEditorViewModel? editor)
    {
        if (old != null) old.PropertyChanged -= OnEditorProperty;
        if (editor != null) editor.PropertyChanged += OnEditorProperty;
    }

    private void OnEditorProperty(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(QuestionEditorViewModel.IsSpellCheckOn)) Rebuild();
    }

    private void OnModelChanged(object? s, EventArgs e)
    {
        // A change made through Execute is skipped here; Run rebuilds explicitly after it.
        if (!_busy) Rebuild();
    }

    private void OnDocProperty(object? s, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only follow mode reacts to slide selection or to the question form being shown; a pinned
        // form ignores these.
        if (_fixed == null && e.PropertyName is nameof(DocumentViewModel.CurrentSlide)
            or nameof(DocumentViewModel.SelectedSlide) or nameof(DocumentViewModel.ShowsQuestionForm))
            Rebuild();
    }

    /// <summary>
    /// Runs a question edit without rebuilding under its own feet. The form is handed the op
    /// that answered, and any edit that needs the form to change calls <see cref="Run"/>.
    /// </summary>
    private void Execute(IModelCommand cmd)
    {
        // Without an attached document the command is dropped.
        if (_doc == null) return;
        _busy = true;
        try
        {
            _doc.Execute(cmd);
        }
        finally
        {
            // The finally clears _busy even if the command throws, so later model changes still
            // rebuild.
            _busy = false;
        }
    }

    private void Run(IModelCommand cmd, string? focusTag = null)
    {
        Execute(cmd);
        // The focus tag is stored after the command, so the Rebuild that follows can focus the
        // named field in the new card.
        _pendingFocus = focusTag;
        Rebuild();
    }

    private void OnFieldFocused(object sender, KeyboardFocusChangedEventArgs e)
    {
        // Only text boxes replace the target. Focusing a combo box or button leaves the last text
        // field as the target for Cut, Copy and Paste.
        if (Editor != null && e.NewFocus is TextBoxBase box) Editor.TextTarget = new FieldTarget(box);
    }

    private void Rebuild()
    {
        // A pinned form builds even while hidden; a follow-mode form waits for IsVisibleChanged.
        if (!IsVisible && _fixed == null) return;
        string? focus = _pendingFocus;
        _pendingFocus = null;
        // The scroll offset is captured before the content is replaced, so a rebuild does not jump
        // back to the top.
        double keepScroll = _scroll.VerticalOffset;

        var panel = new StackPanel();
        var card = new Border
        {
            MaxWidth = CardMaxWidth,
            Margin = new Thickness(24, 20, 24, 40),
            Padding = new Thickness(28, 20, 28, 28),
            CornerRadius = new CornerRadius(8),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
            Child = panel,
            Effect = new DropShadowEffect { BlurRadius = 12, ShadowDepth = 1, Opacity = 0.18 }
        };
        card.SetResourceReference(Border.BackgroundProperty, "PaneBackgroundBrush");

        // The old card and its controls are dropped wholesale; the new card is built from the
        // model alone.
        _scroll.Content = card;
        AutomationProperties.SetName(_scroll, "Question form"); // an AT picks the form up by name

        // With no document the card stays empty; the question-based rows below all assume _doc is
        // set.
        if (_doc == null) return;
        QuizQuestionObject? q = Question;

        if (q == null)
        {
            panel.Children.Add(FormControls.Caption("This slide has no question. Use Insert " +
                "Question (Ctrl+Q) to add one.", secondary: true));
            return;
        }

        // The body for the choices, cells or targets is picked by question type and receives
        // Execute, Run and Rebuild, so it can edit quietly or ask for a rebuild.
        IQuestionFormBody body = QuestionFormBodies.For(q.QuestionType);
        var ctx = new QuestionFormContext(_doc, q, SlideOf, SpellCheckOn, Execute, Run, Rebuild);

        panel.Children.Add(TitleRow(q));
        if (ValidationStrip(q) is { } strip) panel.Children.Add(strip);
        // The options strip appears only when no Editor is set.
        if (Editor == null) panel.Children.Add(OptionsStrip(q));

        panel.Children.Add(Section("Enter the question"));
        panel.Children.Add(QuestionField(q));
        if (MediaRow(q) is { } media) panel.Children.Add(media);

        panel.Children.Add(Section(body.Heading(q)));
        panel.Children.Add(body.Build(ctx));
        // Shown only when the answers exist as objects on the slide, to point the author at the
        // slide for layout and looks.
        if (AnswerObjects.IsNative(q))
            panel.Children.Add(FormControls.Caption(
                $"{AnswerObjects.Note(q.QuestionType)}: select one there to move, resize or format it, edit its text in place, or change its looks in the States panel. The lists here stay the content.", secondary: true));
        if (AnswerModeRow(q) is { } mode) panel.Children.Add(mode);

        panel.Children.Add(Section("Set feedback and branching"));
        panel.Children.Add(new OutcomeTableView
        {
            DataContext = new OutcomeTableViewModel(_doc, q, SlideOf, Execute, vm =>
                OutcomeDialog.Show(Window.GetWindow(this), vm))
        });

        // The focus lookup is queued at Input priority, so it runs after the new card has gone
        // through layout; a tag that is not found focuses nothing.
        _scroll.ScrollToVerticalOffset(keepScroll);
        if (focus != null)
            Dispatcher.BeginInvoke(() => FindTag(card, focus)?.Focus(), System.Windows.Threading.DispatcherPriority.Input);
    }

    private UIElement? AnswerModeRow(QuizQuestionObject q)
    {
        // Without a slide or document there is no answer-mode switch.
        Slide? slide = SlideOf;
        if (slide == null || _doc == null) return null;
        // One button toggles between modes: native answers offer drawn answers, and otherwise
        // object answers are offered when the slide allows them. A null command from either call
        // leaves the model and form unchanged.
        if (AnswerMode.IsNative(q))
            return IconButton("Icon.DrawnAnswers", "Use Drawn Answers",
                "Delete the answer objects on the slide; the question box draws the answers again",
                () => { if (AnswerMode.UseDrawn(slide, q) is { } cmd) Run(cmd); });
        if (AnswerMode.CanUseObjects(slide, q))
            return IconButton("Icon.AnswerObjects", "Use Answer Objects",
                "Make the answers objects on the slide that you can move, resize, format and give states",
                () => { if (AnswerMode.UseObjects(slide, q, _doc.Project) is { } cmd) Run(cmd); });
        return null;
    }

    private static Button IconButton(string icon, string text, string tooltip, Action click)
    {
        var img = new System.Windows.Controls.Image { Width = 16, Height = 16, Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center };
        img.SetResourceReference(System.Windows.Controls.Image.SourceProperty, icon);
        var b = new Button
        {
            Content = FormControls.Row(img,
                new TextBlock { Text = text, VerticalAlignment = System.Windows.VerticalAlignment.Center }),
            Padding = new Thickness(8, 3, 10, 3),
            Margin = new Thickness(0, 8, 0, 0),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
            ToolTip = tooltip
        };
        // The automation name and help text copy the label and tooltip, so screen readers announce
        // the same thing the user sees.
        AutomationProperties.SetName(b, text);
        AutomationProperties.SetHelpText(b, tooltip);
        b.Click += (_, _) => click();
        return b;
    }

    private static TextBlock Section(string text)
    {
        var block = new TextBlock
        {
            Text = text,
            FontSize = 15,
            FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 20, 0, 6)
        };
        block.SetResourceReference(TextBlock.ForegroundProperty, "TextPrimaryBrush");
        return block;
    }

    private static FrameworkElement? FindTag(DependencyObject parent, string tag)
    {
        // A depth-first walk of the visual tree that returns the first element whose string Tag
        // matches, or null.
        for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
            if (child is FrameworkElement fe && fe.Tag is string t && t == tag) return fe;
            if (FindTag(child, tag) is { } found) return found;
        }
        return null;
    }

    /// <summary>The question type, and a switch to a fresh form of another one.</summary>
    private UIElement TitleRow(QuizQuestionObject q)
    {
        QuestionTypeInfo info = QuestionTypes.InfoFor(q);
        var icon = new System.Windows.Controls.Image { Width = 22, Height = 22, Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = System.Windows.VerticalAlignment.Center };
        icon.SetResourceReference(System.Windows.Controls.Image.SourceProperty, info.Icon);
        var name = new TextBlock { Text = info.Name, FontSize = 18, FontWeight = FontWeights.SemiBold, VerticalAlignment = System.Windows.VerticalAlignment.Center };
        name.SetResourceReference(TextBlock.ForegroundProperty, "TextPrimaryBrush");
        AutomationProperties.SetName(name, "Question type");
        var category = new TextBlock { Text = "  " + info.Category, VerticalAlignment = System.Windows.VerticalAlignment.Center };
        category.SetResourceReference(TextBlock.ForegroundProperty, "TextSecondaryBrush");

        // It sits beside the name, wrapping under it when the form is too narrow, so that many
        // types to choose from cannot push what the form holds out of view.
        var row = new DockPanel();
        StackPanel heading = FormControls.Row(icon, name, category);
        // The type switch exists only on a pinned form.
        if (_fixed != null)
        {
            // Each item reads "Category: Name" and carries its QuestionTypeInfo as the value the
            // callback casts back.
            var types = QuestionTypes.All.Select(i => (i.Category + ": " + i.Name, (object)i));
            ComboBox change = FormControls.Combo(types, info,
                v => { if (QuestionTypeChange.Create(q, (QuestionTypeInfo)v, SlideOf, _doc?.Project) is { } c) Run(c); },
                width: 240, name: "Change question type");
            change.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            DockPanel.SetDock(change, Dock.Right);
            row.Children.Add(change);

            // Laid out while the form is built, so switching on width is a read, not a reflow.
            row.SizeChanged += (_, _) => PlaceTypeSwitch(row, heading, change);
        }
        row.Children.Add(heading);
        return row;
    }

    /// <summary>
    /// Docks the type switch beside the name, or below it once the form is too narrow to hold
    /// both. Switching type rebuilds the form, so the rebuild re-fires the layout event; the
    /// change of dock lands in the same layout pass instead of calling it again.
    /// </summary>
    internal static void PlaceTypeSwitch(DockPanel row, FrameworkElement heading, FrameworkElement change)
    {
        // The heading is measured with unlimited space to get its natural width. For example, a
        // 300 wide heading and a switch with MinWidth 240 need 300 + 240 + 12 = 552, so a 500 wide
        // row moves the switch below.
        heading.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        // ActualWidth is 0 before the switch is laid out, so MinWidth stands in until then.
        double beside = heading.DesiredSize.Width + Math.Max(change.MinWidth, change.ActualWidth) + 12;
        // A row not yet laid out has ActualWidth 0 and keeps the switch beside the name.
        bool toNewLine = row.ActualWidth > 0 && row.ActualWidth < beside;

        Dock wanted = toNewLine ? Dock.Bottom : Dock.Right;
        // Returning when the dock is already right avoids changing layout inside a size change
        // that needs no change.
        if (DockPanel.GetDock(change) == wanted) return;
        DockPanel.SetDock(change, wanted);
        change.HorizontalAlignment = toNewLine ? System.Windows.HorizontalAlignment.Left : System.Windows.HorizontalAlignment.Stretch;
        change.Margin = toNewLine ? new Thickness(0, 6, 0, 0) : new Thickness(0);
    }

    /// <summary>
    /// Pairs each option's label with the option itself, the shape the combo helpers take.
    /// </summary>
    internal static IEnumerable<(string, object?)> OptionPairs(IEnumerable<OptionItem> o) => o.Select(i => (i.Label, (object?)i));

    /// <summary>Names what stops the project building, with the message to fix it by.</summary>
    private UIElement? ValidationStrip(QuizQuestionObject q)
    {
        // Rebuild only calls this after returning on a null _doc, so the document is present here.
        var issues = QuestionValidator.Check(q, _doc!.Project).ToList();
        // Per-choice feedback with a blank entry is added as a warning on top of the validator's
        // results.
        if (q.FeedbackMode == OutcomeMode.PerChoice && QuestionTypes.UsesChoices(q.QuestionType)
            && q.Choices.Any(c => string.IsNullOrWhiteSpace(c.Feedback)))
            issues.Add(new ValidationIssue(IssueSeverity.Warning, "Some choices have no feedback.", null));

        // A branch to a slide that is gone builds as a question with nowhere to go.
        foreach (QuestionOutcome o in QuestionOutcomes.Visible(q))
        {
            string? go = QuestionOutcomes.GoTo(q, o);
            // Keyword targets are not slides, so only named targets are looked up in the project.
            if (go != null && !GoToTargets.IsKeyword(go) && _doc!.Project.FindSlide(go) == null)
                issues.Add(new ValidationIssue(IssueSeverity.Warning,
                    $"{QuestionOutcomes.Label(q, o)} branches to a slide that no longer exists.", null));
        }
        if (issues.Count == 0) return null;

        var strip = new StackPanel { Margin = new Thickness(0, 10, 0, 0) };
        foreach (ValidationIssue issue in issues)
        {
            var line = new TextBlock
            {
                Text = (issue.Severity == IssueSeverity.Error ? "⛔ " : "⚠ ")
                    + issue.Message.Replace("Question '" + q.Name + "': ", ""),
                TextWrapping = TextWrapping.Wrap
            };
            line.SetResourceReference(TextBlock.ForegroundProperty,
                issue.Severity == IssueSeverity.Error ? "DangerBrush" : "WarningBrush");
            strip.Children.Add(line);
        }
        AutomationProperties.SetName(strip, "Question problems");
        return strip;
    }

    /// <summary>Shuffle, score, time limit, required: the shortcut above the lists.</summary>
    private UIElement OptionsStrip(QuizQuestionObject q)
    {
        // Every option change goes through Run, so the form rebuilds and the other combos' enabled
        // states follow.
        var vm = new QuestionOptionsViewModel(_doc!, q, SlideOf, c => Run(c));
        ComboBox shuffle = FormControls.Combo(OptionPairs(vm.ShuffleOptions), vm.Shuffle,
            v => vm.Shuffle = (OptionItem)v!, OptionComboWidth, name: "Shuffle");
        // Shuffle and score-by-choice are disabled rather than hidden when the view model says
        // they do not apply.
        shuffle.IsEnabled = vm.CanShuffle;
        ComboBox score = FormControls.Combo(OptionPairs(vm.ScoreOptions), vm.Score,
            v => vm.Score = (OptionItem)v!, OptionComboWidth, name: "Score");
        score.IsEnabled = vm.CanScoreByChoice;

        // What happens when the feedback is shown, how many tries the learner has, and whether
        // they must answer at all. One row, because a course layout asks for these together.
        WrapPanel responding = FormControls.Wrap(
            FormControls.Field("Feedback", FormControls.Combo(OptionPairs(vm.FeedbackOptions), vm.Feedback,
                v => vm.Feedback = (OptionItem)v!, OptionComboWidth, name: "Feedback")),
            FormControls.Field("Attempts", FormControls.Combo(OptionPairs(vm.AttemptOptions), vm.Attempts,
                v => vm.Attempts = (OptionItem)v!, OptionComboWidth, name: "Attempts")),
            FormControls.Field("Required", RequiredBox(vm)));

        var timing = FormControls.Wrap(
            FormControls.Field("Shuffle", shuffle),
            FormControls.Field("Score", score),
            FormControls.Field("Time limit", FormControls.Combo(OptionPairs(vm.TimeLimitOptions), vm.TimeLimit,
                v => vm.TimeLimit = (OptionItem)v!, OptionComboWidth, name: "Time limit")),
            FormControls.Field("On time out", TimeoutCombo(vm, OptionPairs(vm.TimeoutOptions))));

        // The section opens on its own whenever any of its settings differs from off, so a set
        // option is never hidden behind a collapsed section.
        bool open = s_optionsOpen || q.ShuffleChoices || q.ScoreMode == ScoreMode.ByChoice || q.TimeLimitSeconds > 0;
        return new StackPanel
        {
            Children =
            {
                responding,
                FormControls.MoreOptions(timing, open, v => s_optionsOpen = v,
                    "Shuffle, score by choice, time limit", "More options")
            }
        };
    }

    private static ComboBox TimeoutCombo(QuestionOptionsViewModel vm, IEnumerable<(string, object?)> items)
    {
        ComboBox box = FormControls.Combo(items, vm.Timeout,
            v => vm.Timeout = (OptionItem)v!, OptionComboWidth, name: "On time out");
        // The timeout choice only matters with a time limit, so it is disabled otherwise.
        box.IsEnabled = vm.HasTimeLimit;
        box.ToolTip = "When the time runs out: score the question as incorrect, or submit the learner's current answer";
        return box;
    }

    /// <summary>"Answer required", bound to the question.</summary>
    private static CheckBox RequiredBox(QuestionOptionsViewModel vm)
    {
        var box = new CheckBox
        {
            Content = "Answer required",
            IsChecked = vm.Required,
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            ToolTip = "The learner must answer before Next moves on"
        };
        AutomationProperties.SetName(box, "Answer required");
        // An indeterminate check state counts as not required.
        box.Click += (_, _) => vm.Required = box.IsChecked == true;
        return box;
    }

    /// <summary>The question text itself, which reads like a paragraph rather than a label.</summary>
    private UIElement QuestionField(QuizQuestionObject q)
    {
        // With a linked prompt text box on the slide, the form edits that box's rich text;
        // otherwise it falls back to the plain prompt.
        if (SlideOf is { } slide)
        {
            // The question's own text box, so its rich text carries through and stays on the
            // slide afterwards as real text.
            if (QuestionCommands.Linked(slide, q.PromptBoxId) is TextBoxObject { Text: { } rich } box)
            {
                var field = new RichField(rich, _doc!.Project, slide, "Question text", SpellCheckOn);
                field.Box.MinHeight = PromptMinHeight;
                field.Box.Tag = "prompt";
                // The text is committed only on losing focus. The plain text is compared first,
                // then full fragment equality, so an unchanged field adds no undo step.
                field.Box.LostKeyboardFocus += (_, _) =>
                {
                    RichText now = field.Read();
                    if (now.PlainText == box.Text?.PlainText && ProjectSerializerEquals(now, box.Text)) return;
                    // Execute rather than Run, so committing does not rebuild the form under the
                    // control that is taking focus.
                    Execute(SetPropertyCommand.Create(box, nameof(TextBoxObject.Text), now, "Edit question"));
                };
                return field.Box;
            }
        }

        // The plain field commits through SetPrompt with the current slide and project.
        TextBox fallback = FormControls.Text(q.Prompt, v => Execute(QuestionCommands.SetPrompt(q, v, SlideOf, _doc?.Project)),
            multiLine: true, automationName: "Question text");
        fallback.MinHeight = PromptMinHeight;
        // The same "prompt" tag as the rich field, so a pending focus finds the question text in
        // either form.
        fallback.Tag = "prompt";
        System.Windows.Controls.SpellCheck.SetIsEnabled(fallback, SpellCheckOn);
        return fallback;
    }

    private static bool ProjectSerializerEquals(RichText a, RichText? b)
        => b != null && NortaRo.Core.IO.ProjectSerializer.FragmentEquals(a, b);

    /// <summary>The picture and audio the form leans on, each with a remove.</summary>
    private UIElement? MediaRow(QuizQuestionObject q)
    {
        Slide? slide = SlideOf;
        // Without a slide there are no linked objects to show.
        if (slide == null) return null;
        var chips = new List<UIElement>();
        if (QuestionCommands.Linked(slide, q.MediaObjectId) is { } picture)
            chips.Add(Chip(picture is VideoObject ? "Icon.Video" : "Icon.Picture", AssetName(picture), "Remove the question media",
                () => { if (QuestionCommands.SetQuestionMedia(slide, q, null, _doc!.Project) is { } c) Run(c); }));
        if (QuestionCommands.Linked(slide, q.AudioObjectId) is { } audio)
            chips.Add(Chip("Icon.Audio", AssetName(audio), "Remove the question audio",
                () => { if (QuestionCommands.SetQuestionAudio(slide, q, null, _doc!.Project) is { } c) Run(c); }));
        // Returns null rather than an empty row, so Rebuild adds nothing when there is no media.
        return chips.Count > 0 ? FormControls.Wrap(chips.ToArray()) : null;
    }

    private string AssetName(SlideObject o)
    {
        // Images and media carry an asset id; the chip shows the asset's file name when the
        // project has it, and the object's name otherwise.
        string? assetId = o switch
        {
            ImageObject image => image.AssetId,
            MediaObject media => media.AssetId,
            _ => null
        };
        if (assetId != null && _doc!.Project.FindAsset(assetId) is { } a) return a.FileName;
        return o.Name;
    }

    private static UIElement Chip(string icon, string text, string removeTip, Action remove)
    {
        var img = new System.Windows.Controls.Image { Width = 16, Height = 16, Margin = new Thickness(0, 0, 6, 0) };
        img.SetResourceReference(System.Windows.Controls.Image.SourceProperty, icon);
        // Long names are cut with an ellipsis at 260 wide, so the chips stay in one wrap row.
        var label = new TextBlock { Text = text, VerticalAlignment = System.Windows.VerticalAlignment.Center, MaxWidth = 260, TextTrimming = TextTrimming.CharacterEllipsis };
        Button removed = FormControls.SmallButton("✕", remove, removeTip);
        removed.Margin = new Thickness(8, 0, 0, 0);
        removed.Padding = new Thickness(5, 0, 5, 0);
        var border = new Border
        {
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(8, 3, 4, 3),
            Margin = new Thickness(0, 6, 8, 0),
            BorderThickness = new Thickness(1),
            Child = FormControls.Row(img, label, removed)
        };
        border.SetResourceReference(Border.BorderBrushProperty, "PaneBorderBrush");
        return border;
    }

    /// <summary>The field the cursor is in, so the shell's Cut, Copy, Paste and formatting reach it.</summary>
    private sealed class FieldTarget : IQuestionTextTarget
    {
        private readonly TextBoxBase _box;

        public FieldTarget(TextBoxBase box) => _box = box;

        /// <summary>
        /// Plain TextBox fields cannot hold bold, italic or underline.
        /// </summary>
        public bool CanFormat => _box is RichTextBox;

        public void ToggleFormat(string format)
        {
            RoutedUICommand? command = format switch
            {
                "Bold" => EditingCommands.ToggleBold,
                "Italic" => EditingCommands.ToggleItalic,
                "Underline" => EditingCommands.ToggleUnderline,
                _ => null
            };
            // An unknown format name or a plain box makes the call a no-op.
            if (command == null || _box is not RichTextBox) return;
            command.Execute(null, _box);
            // Focus is restored after the shell command so the author can keep typing; Copy leaves
            // focus where it is.
            _box.Focus();
        }

        public void Cut()
        {
            _box.Cut();
            _box.Focus();
        }

        public void Copy() => _box.Copy();

        public void Paste()
        {
            _box.Paste();
            _box.Focus();
        }
    }
}
