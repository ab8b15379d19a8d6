/*
 * Builds the property-panel sections for quiz questions, markers and 3D models, and picks which of
 * these kind sections an object type gets. Each builder opens sections with Section and fills them
 * with editors that pair a reader, returning one value per selected object, with a writer that
 * goes through SetPlain, Run or RunAll as undoable commands. Quiz type changes run as one undo
 * transaction and then call QueueRebuild, because BuildQuiz adds different editors for short
 * answer than for the other types. The 3D model builder reads the model file to offer its
 * animation clips, and it shows the model info, clips and hotspots only when exactly one model is
 * selected.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App.ViewModels.Properties;

public sealed partial class PropertiesViewModel : ObservableObject
{
    /// <summary>
    /// Which special section a concrete object type brings with it. A type maps to the provider
    /// of its nearest base type listed here.
    /// </summary>
    public static IReadOnlyList<KindSectionProvider> KindSections => s_kindSections;

    // The concrete kinds that cannot claim a section because their only usable basis is an
    // abstract one. Each of them is covered by the publisher's kind inventory and shown as a
    // diagnostic row with a reason on the "Course" tab instead.
    public static IReadOnlyList<Type> KindsWithoutOwnSection { get; }

    // Each object claims exactly one section, chosen by its most specific kind with its own
    // provider.
    public static KindSectionProvider? KindSectionFor(Type type)
    {
        // A null type throws ArgumentNullException before the walk starts.
        System.ArgumentNullException.ThrowIfNull(type);
        // Walks from the type up its base chain and stops before SlideObject, so the most derived
        // type that has a provider wins. For example, if X derives from Y, Y derives from
        // SlideObject, and only Y is listed, X gets Y's provider. Within one type, the first
        // provider in list order wins.
        for (var t = type; t is not null && t != typeof(SlideObject); t = t.BaseType)
        {
            foreach (var provider in s_kindSections)
                if (provider.Kind == t) return provider;
        }
        // Returned when no type in the chain below SlideObject has a provider, including when
        // SlideObject itself is passed.
        return null;
    }

    /// <summary>
    /// Reads the named property by reflection on MediaObject, once per selected object, so the
    /// editor gets one value per object. Every object must be a MediaObject and the property a
    /// bool, or the cast throws.
    /// </summary>
    private BoolEditor MediaBool(IReadOnlyList<SlideObject> objs, string label, string prop)
    {
        return new BoolEditor(label,
            () => objs.Select(o => (bool)typeof(MediaObject).GetProperty(prop)!.GetValue(o)!).ToList(),
            v => SetPlain(objs, o => o, prop, v))
        { Text = label };
    }

    /// <summary>
    /// Reads the named SliderObject property by reflection as a double for each selected object.
    /// Writes are undoable and named "Change " plus the label.
    /// </summary>
    private NumberEditor SliderNum(IReadOnlyList<SlideObject> objs, string label, string prop)
    {
        return new NumberEditor(label,
            () => objs.Select(o => (double)typeof(SliderObject).GetProperty(prop)!.GetValue(o)!).ToList(),
            v =>
            {
                // The slider's Value goes through VariableCommands.SetSliderStart rather than a
                // plain property set. OfType passes only the SliderObject items of the selection
                // to it.
                if (prop == "Value")
                {
                    Run(VariableCommands.SetSliderStart(Project, objs.OfType<SliderObject>().ToList(), v, "Change " + label));
                    return;
                }
                SetPlain(objs, o => o, prop, v, "Change " + label);
            })
        { Unit = null };
    }

    private void BuildQuiz(QuizQuestionObject q)
    {
        // A one-element array, so the list-based SetPlain and Num helpers can edit this single
        // question.
        var one = new SlideObject[] { q };
        var kind = Section("Question", "quiz");
        // Any QuestionType not named in the switch, short answer included, is labelled "Fill in
        // the blank". Writes go through ChangeQuestionType so dependent choices are fixed up too.
        kind.Add(new ChoiceEditor("Type",
            ChoiceEditor.EnumOptions<QuestionType>(t => t switch
            {
                QuestionType.MultipleChoice => "Multiple choice",
                QuestionType.MultipleResponse => "Multiple response",
                QuestionType.TrueFalse => "True / false",
                _ => "Fill in the blank",
            }),
            () => new[] { (object)q.QuestionType },
            v => ChangeQuestionType(q, (QuestionType)v)));
        kind.Add(new TextEditor("Question",
            () => new[] { q.Prompt },
            v => Run(SetPropertyCommand.Create(q, nameof(QuizQuestionObject.Prompt), v, "Edit Question")))
        { MultiLine = true });

        // This branch is decided once, at build time, from the current type. That is why
        // ChangeQuestionType queues a rebuild.
        if (q.QuestionType == QuestionType.ShortAnswer)
        {
            // Shows the accepted answers one per line; SetAcceptedAnswers splits the text back
            // into a list.
            kind.Add(new TextEditor("Answers",
                () => new[] { string.Join("\n", q.AcceptedAnswers) },
                v => SetAcceptedAnswers(q, v))
            { MultiLine = true, Hint = "One accepted answer per line" });
            kind.Add(new BoolEditor("Case",
                () => new[] { q.CaseSensitive },
                v => SetPlain(one, o => o, nameof(QuizQuestionObject.CaseSensitive), v)) { Text = "Case sensitive" });
        }
        else
        {
            kind.Add(new ChoicesEditor(q, Run));
            // How many choices sit side by side. One responsive value per breakpoint, same as
            // every other per-breakpoint setting; only questions with answer columns get it.
            if (NortaRo.Core.Responsive.ViewText.UsesAnswerColumns(q))
            {
                // Limited to 1 to 4 columns in steps of 1. Only the hint text changes with
                // IsResponsive.
                kind.Add(Num(one, "Answer columns", nameof(QuizQuestionObject.AnswerColumns),
                    min: 1, max: 4, step: 1,
                    hint: IsResponsive
                        ? "Choices side by side, per breakpoint: for example 2 on Desktop and 1 on Mobile. Reset goes back to the breakpoint above."
                        : "Choices side by side in this many columns."));
            }
            kind.Add(new BoolEditor("Shuffle",
                () => new[] { q.ShuffleChoices },
                v => SetPlain(one, o => o, nameof(QuizQuestionObject.ShuffleChoices), v)) { Text = "Shuffle choices" });
        }

        // Blank or whitespace-only input is stored as null; anything else is trimmed, so "  q1 "
        // becomes "q1". Validate asks LrsRules.ReportingIdProblem about the raw text, with the
        // project and this question.
        kind.Add(new TextEditor("Reporting ID",
            () => new[] { q.ReportingId },
            v => SetPlain(one, o => o, nameof(QuizQuestionObject.ReportingId), string.IsNullOrWhiteSpace(v) ? null : v.Trim(), "Edit Reporting ID"))
        {
            Placeholder = AutoCursor,
            Hint = "Id of this question in LMS and LRS reports (letters, digits, - and _)",
            Validate = v => NortaRo.Core.Runtime.LrsRules.ReportingIdProblem(_doc.Project, q, v),
        });

        var score = Section("Scoring & feedback", "scoring");
        // Points cannot go below 0 and are shown with one decimal.
        score.Add(new NumberEditor("Points",
            () => new[] { q.Points },
            v => SetPlain(one, o => o, nameof(QuizQuestionObject.Points), v))
        { Minimum = 0, Decimals = 1 });
        score.Add(new BoolEditor("Partial credit",
            () => new[] { q.PartialCredit },
            v => SetPlain(one, o => o, nameof(QuizQuestionObject.PartialCredit), v))
        { Text = "Partial credit (multiple response)" });
        // A survey question is there for the learner's feedback, not to be marked.
        score.Add(new BoolEditor("Survey",
            () => new[] { q.IsSurvey },
            v => SetPlain(one, o => o, nameof(QuizQuestionObject.IsSurvey), v))
        { Text = "Survey question (not scored)" });
        // Negative input is raised to 0, then the cast to int truncates: 2.7 becomes 2 and -1
        // becomes 0. The hint reads 0 as unlimited.
        score.Add(new NumberEditor("Attempts",
            () => new[] { (double)q.Attempts },
            v => SetPlain(one, o => o, nameof(QuizQuestionObject.Attempts), (int)Math.Max(0, v)))
        { Minimum = 0, Decimals = 0, Hint = "0 = unlimited" });
        score.Add(new TextEditor("Correct",
            () => new[] { q.CorrectFeedback },
            v => SetPlain(one, o => o, nameof(QuizQuestionObject.CorrectFeedback), v, "Edit Feedback"))
        { MultiLine = true });
        score.Add(new TextEditor("Incorrect",
            () => new[] { q.IncorrectFeedback },
            v => SetPlain(one, o => o, nameof(QuizQuestionObject.IncorrectFeedback), v, "Edit Feedback"))
        { MultiLine = true });

        var bank = Section("Question bank", "qbank");
        // Tags pass through QuestionTags.Normalize before they are stored, so the stored string
        // can differ from what was typed.
        bank.Add(new TextEditor("Tags",
            () => new[] { q.Tags },
            v => SetPlain(one, o => o, nameof(QuizQuestionObject.Tags), QuestionTags.Normalize(v), "Edit Tags"))
        { Hint = "Comma separated, e.g. fire, safety" });
        // QuestionDifficulty.None is shown as "Not set"; the other values show their enum names.
        bank.Add(new ChoiceEditor("Difficulty",
            ChoiceEditor.EnumOptions<QuestionDifficulty>(d => d == QuestionDifficulty.None ? "Not set" : d.ToString()),
            () => new[] { (object)q.Difficulty },
            v => SetPlain(one, o => o, nameof(QuizQuestionObject.Difficulty), (QuestionDifficulty)v, "Change Difficulty")));
    }

    /// <summary>
    /// Changing the kind is undoable and keeps one meaningful answer: going to true/false
    /// restricts the choices to True/False, and going back to multiple choice leaves only one
    /// correct answer even when the question had several.
    /// </summary>
    private void ChangeQuestionType(QuizQuestionObject q, QuestionType type)
    {
        // When the type is unchanged, nothing happens: no transaction, no undo entry and no
        // rebuild.
        if (q.QuestionType == type) return;
        // All the steps below sit in one transaction, so a single undo restores the old type
        // together with the old choices or answers.
        using (_doc.Undo.BeginTransaction("Change Question Type"))
        {
            _doc.Execute(SetPropertyCommand.Create(q, nameof(QuizQuestionObject.QuestionType), type));
            if (type == QuestionType.TrueFalse)
            {
                // Iterates a snapshot (ToList) because each RemoveItemCommand changes q.Choices
                // while the loop runs. After this loop and the two inserts, the question has
                // exactly two choices: True, marked correct, and False.
                foreach (var c in q.Choices.ToList()) _doc.Execute(new RemoveItemCommand<QuizChoice>(q.Choices, c));
                _doc.Execute(new InsertItemCommand<QuizChoice>(q.Choices, new QuizChoice { Text = "True", IsCorrect = true }));
                _doc.Execute(new InsertItemCommand<QuizChoice>(q.Choices, new QuizChoice { Text = "False" }));
            }
            else if (type == QuestionType.MultipleChoice && q.Choices.Count(c => c.IsCorrect) > 1)
            {
                // The first correct choice in list order is kept. If choices 1 and 3 were correct,
                // only choice 3 is cleared.
                var keep = q.Choices.First(c => c.IsCorrect);
                foreach (var c in q.Choices.Where(c => c.IsCorrect && c != keep).ToList())
                    _doc.Execute(SetPropertyCommand.Create(c, nameof(QuizChoice.IsCorrect), false));
            }
            else if (type == QuestionType.ShortAnswer && q.AcceptedAnswers.Count == 0)
            {
                // A short-answer question with no accepted answers gets "answer" as a starting
                // entry.
                _doc.Execute(new InsertItemCommand<string>(q.AcceptedAnswers, "answer"));
            }
        }
        _doc.Undo.SealMerge();
        // Rebuilding lets the panel switch between the choice editors and the accepted-answer
        // editors for the new type.
        QueueRebuild();
    }

    private void SetAcceptedAnswers(QuizQuestionObject q, string text)
    {
        // Normalises CRLF to LF, splits on lines, trims each line and drops empty ones. For
        // example, "a\r\n  b \r\n\r\n" gives ["a", "b"].
        var next = text.Replace("\r\n", "\n").Split('\n').Select(a => a.Trim()).Where(a => a.Length > 0).ToList();
        var old = q.AcceptedAnswers.ToList();
        // An unchanged list adds no command, so the undo history gets no empty step.
        if (next.SequenceEqual(old)) return;
        // The do and undo actions refill the same collection in place from the captured next and
        // old snapshots.
        Run(new DelegateCommand("Edit Accepted Answers",
            () => { var c = q.AcceptedAnswers; c.Clear(); foreach (var a in next) c.Add(a); },
            () => { var c = q.AcceptedAnswers; c.Clear(); foreach (var a in old) c.Add(a); }));
    }

    /// <summary>
    /// Called with the current icon key and fill; it returns the chosen key, or null to cancel.
    /// While it is null, the "Choose icon…" button cannot execute.
    /// </summary>
    public static Func<string?, string, string?>? PickMarkerIcon { get; set; }

    internal static IReadOnlyList<ChoiceOption> OpenOnOptions { get; }

    private void BuildMarker(IReadOnlyList<SlideObject> objs)
    {
        // Cast requires every selected object to be a MarkerObject and throws InvalidCastException
        // otherwise.
        var markers = objs.Cast<MarkerObject>().ToList();
        var s = Section("Marker", "marker");

        // Shows the first marker's icon only; a chosen icon is applied to every selected marker.
        s.Add(new ActionEditor("Icon")
        {
            ReadInfo = () => markers.FirstOrDefault()?.Icon,
            Icon = "Icon.Marker",
            Buttons = [new("Choose icon…", new CommunityToolkit.Mvvm.Input.RelayCommand(
                () => ChooseMarkerIcon(markers), () => PickMarkerIcon is not null), "Icon.InsertIcons", true)],
            Hint = "Pick the button's icon from the gallery.",
        });
        s.Add(ColorProp(objs, "Icon color", nameof(SlideObject.Fill)));
        // The text, choice and pulse editors show the first marker's value but write to all
        // selected objects.
        s.Add(new TextEditor("Title", () => [markers.FirstOrDefault()?.Title ?? ""], v => SetPlain(objs, o => o, nameof(MarkerObject.Title), v))
        { Icon = "Icon.TextBox", Placeholder = "Click to add title", Hint = "Bold first line of the label; also the button's name for screen readers. Select the marker to edit the description on the canvas." });
        s.Add(new ChoiceEditor("Open", OpenOnOptions, () => [markers.FirstOrDefault()?.OpenOn ?? MarkerOpenOn.Click],
            v => SetPlain(objs, o => o, nameof(MarkerObject.OpenOn), (MarkerOpenOn)v)) { Icon = "Icon.Action", Hint = "When the label opens in the published course." });
        s.Add(new BoolEditor("Pulse", () => [markers.FirstOrDefault()?.Pulse ?? false],
            v => SetPlain(objs, o => o, nameof(MarkerObject.Pulse), v))
        { Text = "Pulse until opened", Icon = "Icon.AutoRotate", Hint = "A soft ring pulses around the button until the learner opens the label (never with reduced motion)." });

        var label = Section("Marker label", "markerlabel");
        label.Add(MarkerLook("Label fill", m => m.LabelFill, nameof(MarkerObject.LabelFill), "Icon.ShapeFill", "Background of the label (none = white)."));
        label.Add(MarkerLook("Label outline", m => m.LabelOutline, nameof(MarkerObject.LabelOutline), "Icon.ShapeOutline", "Outline of the label and its pointer."));
        // Outline width runs from 0 to 12 px in steps of 0.5. Label width and height below run
        // from 80 to 1200 px in steps of 10.
        label.Add(MarkerSize("Outline width", m => m.LabelOutlineWidth, nameof(MarkerObject.LabelOutlineWidth), 0, 12, "px", "Icon.LineWeight", 0.5));
        label.Add(new TextEditor("Title font", () => [markers.FirstOrDefault()?.TitleFont ?? ""], v => SetPlain(objs, o => o, nameof(MarkerObject.TitleFont), v))
        { Icon = "Icon.Fonts", Placeholder = "Theme heading font" });
        label.Add(MarkerSize("Title size", m => m.TitleSize, nameof(MarkerObject.TitleSize), 6, 96, "px", "Icon.FontSizeUp"));
        label.Add(MarkerLook("Title color", m => m.TitleColor, nameof(MarkerObject.TitleColor), "Icon.FontColor", "Colour of the title (none = theme text)."));
        label.Add(MarkerSize("Label width", m => m.LabelWidth, nameof(MarkerObject.LabelWidth), 80, 1200, "px", "Icon.SizePosition", 10));
        label.Add(MarkerSize("Label height", m => m.LabelHeight, nameof(MarkerObject.LabelHeight), 80, 1200, "px", "Icon.SizePosition", 10));
        // Where the label sits, given as what you can see: above, right, below or left of the
        // button. You can also drag the label on the canvas; these buttons put it back tidily.
        label.Add(new ActionEditor("Placement")
        {
            Icon = "Icon.Align",
            Buttons =
            [
                new("Above", new CommunityToolkit.Mvvm.Input.RelayCommand(() => PlaceLabels(markers, 0, -1)), "Icon.AlignTop"),
                new("Right", new CommunityToolkit.Mvvm.Input.RelayCommand(() => PlaceLabels(markers, 1, 0)), "Icon.AlignRight"),
                new("Below", new CommunityToolkit.Mvvm.Input.RelayCommand(() => PlaceLabels(markers, 0, 1)), "Icon.AlignBottom"),
                new("Left", new CommunityToolkit.Mvvm.Input.RelayCommand(() => PlaceLabels(markers, -1, 0)), "Icon.AlignLeft"),
            ],
            Hint = "Puts the label on one side of the button. You can also drag the label on the canvas.",
        });

        // These local helpers capture markers and objs. Their read delegate yields one value per
        // marker, unlike the first-marker editors above.
        ColorEditor MarkerLook(string text, Func<MarkerObject, string?> read, string prop, string icon, string hint)
        {
            return new ColorEditor(text, Project.Theme,
                () => markers.Select(read).ToList(),
                v => SetPlain(objs, o => o, prop, v))
            { Icon = icon, Hint = hint };
        }

        NumberEditor MarkerSize(string text, Func<MarkerObject, double> read, string prop, double min, double max, string unit, string icon, double step = 1)
        {
            return new NumberEditor(text,
                () => markers.Select(read).ToList(),
                v => SetPlain(objs, o => o, prop, v))
            { Unit = unit, Minimum = min, Maximum = max, Step = step, Icon = icon };
        }
    }

    private void ChooseMarkerIcon(IReadOnlyList<MarkerObject> markers)
    {
        // When there is no first marker or it has no fill, a fixed default colour string is passed
        // as the fill.
        var key = PickMarkerIcon?.Invoke(markers.FirstOrDefault()?.Icon, markers.FirstOrDefault()?.Fill ?? "#2B7DE9");
        if (key is null) return;
        // Only markers whose icon differs get a command, and all of them run as one "Marker Icon"
        // undo step.
        RunAll(markers.Where(m => m.Icon != key).Select(m =>
            SetPropertyCommand.Create(m, nameof(MarkerObject.Icon), key, "Marker Icon")), "Marker Icon");
    }

    /// <summary>Puts every selected label above, right, below or left of its button. Dragging places one marker; doing more here stays one undo step.</summary>
    private void PlaceLabels(IReadOnlyList<MarkerObject> markers, int dx, int dy)
    {
        var commands = new List<IModelCommand>();
        foreach (var m in markers)
        {
            // The button radius is half the smaller side, so a 40×30 marker gives 15. (dx, dy)
            // selects the side: (0, -1) is above, (1, 0) right, (0, 1) below and (-1, 0) left.
            var (x, y) = MarkerLayout.Place(m.LabelWidth, m.LabelHeight, Math.Min(m.Width, m.Height) / 2, dx, dy);
            commands.Add(SetPropertyCommand.Create(m, nameof(MarkerObject.LabelX), x));
            commands.Add(SetPropertyCommand.Create(m, nameof(MarkerObject.LabelY), y));
        }
        // LabelX and LabelY for every marker run together, so a single undo reverts the whole
        // placement.
        RunAll(commands, "Marker Label Placement");
    }

    private void BuildModel3D(IReadOnlyList<SlideObject> objs)
    {
        // Every selected object must be a Model3DObject, or Cast throws.
        var models = objs.Cast<Model3DObject>().ToList();
        var kind = Section("3D model", "model3d");
        // The model info row appears only for a single model. Describe gets null when there is no
        // asset id, the asset is not found or the scene cannot be peeked.
        if (models.Count == 1)
            if (models[0] is { } single)
                kind.Add(new ActionEditor("Model")
                {
                    ReadInfo = () => Services.Model3DService.Describe(single.AssetId is { } id && Project.FindAsset(id) is { } file ? Model3DVisuals.PeekScene(_doc.AssetPath(file))?.Info : null),
                    Icon = "Icon.Model3D",
                    Hint = "Change the model, the views and Pan & Zoom on the 3D Model tab. Drag the round handle in the middle of the model to turn it.",
                });
        // Rotations run from -180 to 180, using the helper's default ° unit and rotate icon.
        kind.Add(Model3DNum("X rotation", nameof(Model3DObject.RotationX), -180, 180));
        kind.Add(Model3DNum("Y rotation", nameof(Model3DObject.RotationY), -180, 180));
        kind.Add(Model3DNum("Z rotation", nameof(Model3DObject.RotationZ), -180, 180, "°", "Icon.RotateLeft"));
        kind.Add(Model3DNum("Field of view", nameof(Model3DObject.FieldOfView), 5, 90, "°", "Icon.FieldOfView", decimals: 0));
        // Zoom runs from 0.2× to 5× in steps of 0.05, shown with two decimals.
        kind.Add(Model3DNum("Zoom", nameof(Model3DObject.Zoom), 0.2, 5, "×", "Icon.ZoomIn", decimals: 2, step: 0.05));
        // Each preset is listed by its Name and stored in Lighting by its Kind.
        kind.Add(new ChoiceEditor("Lighting",
            Core.Models3D.ModelLightingPresets.All.Select(p => new ChoiceOption(p.Name, p.Kind)).ToList(),
            () => models.Select(m => (object)m.Lighting).ToList(),
            v => SetPlain(models, o => o, nameof(Model3DObject.Lighting), (string?)v)) { Icon = "Icon.Lighting3D" });
        kind.Add(new ColorEditor("Background", Project.Theme,
            () => models.Select(m => m.Fill).ToList(),
            v => SetPlain(models, o => o, nameof(Model3DObject.Fill), v)) { Icon = "Icon.Colors" });
        // Writes Fill, not a separate property. At 100 or more, Fill becomes null. Otherwise Fill
        // is white with alpha 255 - round(v × 2.55), clamped to 0 to 255: 40 gives 153, stored as
        // "#FFFFFF99", and 0 gives "#FFFFFFFF". Any colour chosen under Background is therefore
        // replaced by white.
        kind.Add(new NumberEditor("Background transparency",
            () => models.Select(m => BackgroundTransparency(m.Fill)).ToList(),
            v => SetPlain(models, o => o, nameof(Model3DObject.Fill), v >= 100 ? null : "#FFFFFF" + ((int)Math.Clamp(255 - Math.Round(v * 2.55), 0, 255)).ToString("X2")))
        { Unit = "%", Minimum = 0, Maximum = 100, Decimals = 0, EndGesture = _doc.Undo.SealMerge,
          Icon = "Icon.Opacity", Hint = "100% shows the slide behind the model (no background)." });
        // Both of these editors are labelled "Learner"; their Text tells them apart.
        kind.Add(new BoolEditor("Learner",
            () => models.Select(m => m.LearnerRotate).ToList(),
            v => SetPlain(models, o => o, nameof(Model3DObject.LearnerRotate), v))
        { Text = "Learner can rotate", Icon = "Icon.AutoRotate", Hint = "Drag or arrow keys in the course; Home resets." });
        kind.Add(new BoolEditor("Learner",
            () => models.Select(m => m.LearnerPanZoom).ToList(),
            v => SetPlain(models, o => o, nameof(Model3DObject.LearnerPanZoom), v))
        { Text = "Learner can pan & zoom", Icon = "Icon.PanZoom",
          Hint = "Wheel, pinch or + and - zoom; Shift+drag or Shift+arrow keys move. Home resets." });
        if (models.Count == 1)
        {
            // The model's clips need the file read.
            var guid = models[0].AssetId;
            if (guid is not null && Project.FindAsset(guid) is { } loaded)
            {
                // Reads the scene from the asset file on disk; the clip editors appear only when
                // the file yields at least one clip.
                var clips = NortaRo.Wpf.Rendering.Model3DVisuals.PeekScene(_doc.AssetPath(loaded))?.Info?.Clips;
                if (clips is { Count: > 0 })
                {
                    // "None" carries null, which clears AnimationClip. Clip labels show the
                    // duration with at most one decimal, so 2.0 s reads "Walk (2 s)".
                    var names = new List<ChoiceOption> { new("None", null) };
                    names.AddRange(clips.Select(c => new ChoiceOption($"{c.Name} ({c.Duration:0.#} s)", c.Name)));
                    kind.Add(new ChoiceEditor("Scene", names,
                        () => [(object?)models[0].AnimationClip],
                        v => SetPlain(models, o => o, nameof(Model3DObject.AnimationClip), (string?)v)) { Icon = "Icon.Play" });
                    kind.Add(new ChoiceEditor("Scene plays",
                        [new ChoiceOption("Once", ModelClipPlayback.Once), new ChoiceOption("Loop", ModelClipPlayback.Loop), new ChoiceOption("When clicked", ModelClipPlayback.OnRequest)],
                        () => [(object)models[0].ClipPlayback],
                        v => SetPlain(models, o => o, nameof(Model3DObject.ClipPlayback), (ModelClipPlayback)v)) { Icon = "Icon.Play" });
                }
            }
        }
        // Hotspot editors are built only for a single model; with several selected,
        // WatchModel3DHotspots is called with null instead.
        if (models.Count == 1)
        {
            BuildModel3DHotspots(models[0]);
        }
        else
        {
            WatchModel3DHotspots(null);
        }

        // Reads the named property by reflection as a double for each model; the property must be
        // a double, or the unboxing cast throws.
        NumberEditor Model3DNum(string label, string prop, double min, double max, string unit = "°", string icon = "Icon.Rotate", int decimals = 1, double step = 1)
        {
            return new NumberEditor(label,
                () => models.Select(m => (double)typeof(Model3DObject).GetProperty(prop)!.GetValue(m)!).ToList(),
                v => SetPlain(models, o => o, prop, v))
            { Unit = unit, Minimum = min, Maximum = max, Decimals = decimals, Step = step, Icon = icon };
        }
    }

    /// <summary>
    /// How transparent the model's background is, as a number people can read: 0% is a solid
    /// white background and 100% no background at all, so the slide shows behind the model.
    /// It is the alpha byte of <c>Background</c>, the same model property the colour picker
    /// sets, so both controls stay in agreement.
    /// </summary>
    public static double BackgroundTransparency(string? fill)
    {
        // Null and "transparent" both count as no background, which is 100%.
        if (fill is null || fill == "transparent") return 100;
        // Inverts the mapping in BuildModel3D: alpha 153 gives round(102 / 2.55) = 40. A string
        // ColorValue cannot parse counts as a solid background, 0%.
        return ColorValue.TryParse(fill, out _, out _, out _, out var a) ? Math.Round((255 - a) / 2.55) : 0;
    }
}
