using NortaRo.Core.Integrity;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;

namespace NortaRo.Core.Commands;

/// <summary>
/// The one set of commands for quiz questions. Every command goes through
/// the view model's undo stack.
///
/// Where a command touches a question, its slide and the project are named
/// separately, so a composite can follow it with the slide's
/// <see cref="SyncQuestionSlideCommand"/> and bring the question card along
/// with a change to the model.
/// </summary>
public static class QuestionCommands
{
    /// <summary>The most tries a question can be given.</summary>
    public const int MaxAttempts = 10;

    public const string QuestionAudioName = "Question Audio";
    public const string QuestionMediaName = "Question Media";
    public const string FeedbackAudioName = "Feedback Audio";

    /// <summary>
    /// Default size and margin for new question media in slide units; replaced media keeps the old
    /// size instead.
    /// </summary>
    private const double MediaWidth = 320;
    private const double MediaHeight = 180;
    private const double MediaMargin = 40;
    /// <summary>
    /// The audio icon is square, with the same margin from the top-left corner on both axes.
    /// </summary>
    private const double AudioIconSize = 48;
    private const double AudioIconMargin = 20;

    /// <summary>
    /// Appends <see cref="SyncQuestionSlideCommand"/> when the question is
    /// part of a slide. Without a slide the bare command is returned.
    /// </summary>
    public static IModelCommand Synced(IModelCommand command, Slide? slide, QuizQuestionObject q, Project project)
        => slide is null ? command : new CompositeCommand(command.Description, [command, new SyncQuestionSlideCommand(slide, q, project)]);

    /// <summary>A new prompt.</summary>
    public static IModelCommand SetPrompt(QuizQuestionObject q, string? text, Slide? slide, Project project)
        => Synced(SetPropertyCommand.Create(q, nameof(QuizQuestionObject.Prompt), text, "Edit question"), slide, q, project);

    /// <summary>The feedback type; the question's slide is redrawn to match it.</summary>
    public static IModelCommand SetFeedbackMode(QuizQuestionObject q, OutcomeMode mode, Slide? slide, Project project)
        => Synced(SetPropertyCommand.Create(q, nameof(QuizQuestionObject.FeedbackMode), mode, "Feedback type"), slide, q, project);

    /// <summary>Branching type: where each outcome goes.</summary>
    public static IModelCommand SetBranchMode(QuizQuestionObject q, OutcomeMode mode)
        => SetPropertyCommand.Create(q, nameof(QuizQuestionObject.BranchMode), mode, "Branching type");

    /// <summary>
    /// Submitting with the player (on) vs. the question's own submit (off).
    /// Turning it on removes every trigger that submits this question and,
    /// where no other trigger still uses it, the button each one starts on;
    /// a "Submit Row" holding nothing but that button goes with it.
    /// </summary>
    public static IModelCommand SetSubmitWithPlayer(QuizQuestionObject q, bool withPlayer, Slide? slide, Project project)
    {
        // The property change comes first; removals follow it in the same composite, and only when
        // turning the player submit on with a slide present. Turning it off adds no button back.
        var commands = new List<IModelCommand> { SetPropertyCommand.Create(q, nameof(QuizQuestionObject.SubmitWithPlayer), withPlayer, "Submit button") };
        if (withPlayer && slide is not null)
        {
            // Every trigger that submits this question, and the button each click starts on.
            foreach (var t in slide.BaseLayer.Triggers.Where(t => t.Action is SubmitInteractionAction a && a.ObjectId == q.Id).ToList())
            {
                commands.Add(new RemoveItemCommand<Trigger>(slide.BaseLayer.Triggers, t));
                if (t.Event is not ClickEvent { ObjectId: { } buttonId }) continue;
                var button = slide.BaseLayer.AllObjects().FirstOrDefault(o => o.Id == buttonId);
                // The button is kept when any other trigger on the slide, on any layer, still
                // clicks it, or when the object with that id is not a button.
                if (button is not ButtonObject || slide.AllTriggers().Any(o => o != t && o.Event is ClickEvent e && e.ObjectId == buttonId)) continue;
                var row = slide.BaseLayer.AllObjects().OfType<ContainerObject>().FirstOrDefault(r => r.Children.Contains(button));
                // The row is removed whole only when it is named "Submit Row", holds just this
                // button and has a container parent; a top-level row is never removed, and only
                // its button goes.
                if (row is { Name: "Submit Row", Children.Count: 1 } && slide.BaseLayer.AllObjects().OfType<ContainerObject>().FirstOrDefault(p => p.Children.Contains(row)) is { } parent)
                    commands.Add(new RemoveItemCommand<SlideObject>(parent.Children, row));
                else
                    commands.Add(new RemoveItemCommand<SlideObject>(row?.Children ?? slide.BaseLayer.Objects, button));
            }
        }
        return Synced(new CompositeCommand("Submit button", commands), slide, q, project);
    }

    /// <summary>Score type: where the earned score goes.</summary>
    public static IModelCommand SetScoreMode(QuizQuestionObject q, ScoreMode mode)
        => SetPropertyCommand.Create(q, nameof(QuizQuestionObject.ScoreMode), mode, "Score type");

    /// <summary>Tries per question, kept between 0 and <see cref="MaxAttempts"/>.</summary>
    public static IModelCommand SetAttempts(QuizQuestionObject q, int attempts, Slide? slide, Project project)
        => Synced(SetPropertyCommand.Create(q, nameof(QuizQuestionObject.Attempts), Math.Clamp(attempts, 0, MaxAttempts), "Attempts"), slide, q, project);

    /// <summary>
    /// Negative points are raised to 0; incorrect points below are left as given, so they may be
    /// negative.
    /// </summary>
    public static IModelCommand SetPoints(QuizQuestionObject q, double points)
        => SetPropertyCommand.Create(q, nameof(QuizQuestionObject.Points), Math.Max(0, points), "Edit points");

    public static IModelCommand SetIncorrectPoints(QuizQuestionObject q, double points)
        => SetPropertyCommand.Create(q, nameof(QuizQuestionObject.IncorrectPoints), points, "Edit incorrect points");

    public static IModelCommand SetHintPenalty(QuizQuestionObject q, double points)
        => SetPropertyCommand.Create(q, nameof(QuizQuestionObject.HintPenalty), Math.Max(0, points), "Edit hint penalty");

    /// <summary>
    /// Turns the hint on, keeping any text it already has. Turning it off
    /// takes the text and the penalty with it.
    /// </summary>
    public static IModelCommand SetHint(QuizQuestionObject q, bool on)
    {
        // Off clears the penalty to 0 as well, so a penalty never lingers without hint text.
        if (!on)
            return new CompositeCommand("Remove Hint",
            [
                SetPropertyCommand.Create(q, nameof(QuizQuestionObject.HintText), null),
                SetPropertyCommand.Create(q, nameof(QuizQuestionObject.HintPenalty), 0.0),
            ]);
        // Empty rather than null marks the hint as on, so an existing text survives switching it
        // on again.
        return SetPropertyCommand.Create(q, nameof(QuizQuestionObject.HintText), q.HintText ?? string.Empty, "Add Hint");
    }

    /// <summary>
    /// The one "Shuffle" switch: the choice list for a question with choices,
    /// and the item list of the question's spec otherwise.
    /// </summary>
    public static bool IsShuffled(QuizQuestionObject q)
        => QuestionTypes.UsesChoices(q.QuestionType) ? q.ShuffleChoices : (q.Spec?.ShuffleItems ?? false);

    /// <summary>
    /// A non-choice question with no spec falls back to ShuffleChoices, though IsShuffled reads
    /// false for it.
    /// </summary>
    public static IModelCommand SetShuffle(QuizQuestionObject q, bool on)
        => QuestionTypes.UsesChoices(q.QuestionType)
            ? SetPropertyCommand.Create(q, nameof(QuizQuestionObject.ShuffleChoices), on, "Shuffle")
            : q.Spec is { } spec
                ? SetPropertyCommand.Create(spec, nameof(QuestionSpec.ShuffleItems), on, "Shuffle")
                : SetPropertyCommand.Create(q, nameof(QuizQuestionObject.ShuffleChoices), on, "Shuffle");

    /// <summary>The slide the quiz's results page is.</summary>
    public static IModelCommand SetResultSlide(Project project, string? slideId)
        => SetPropertyCommand.Create(project.Quiz, nameof(QuizSettings.ResultSlideId), slideId, "Results slide");

    /// <summary>
    /// The text of one outcome's feedback. The outcome decides which model
    /// property moves.
    /// </summary>
    public static IModelCommand SetOutcomeFeedback(QuizQuestionObject q, QuestionOutcome outcome, string? text, Slide? slide, Project project)
        => Synced(SetPropertyCommand.Create(q, QuestionOutcomes.FeedbackProperty(outcome), QuestionOutcomes.FeedbackValue(outcome, text), "Edit feedback"), slide, q, project);

    /// <summary>
    /// Where one outcome goes: picking any target switches
    /// <see cref="QuizQuestionObject.BranchMode"/> to By Question.
    /// </summary>
    public static IModelCommand SetOutcomeGoTo(QuizQuestionObject q, QuestionOutcome outcome, string? goTo)
    {
        // Outcomes without a go-to property throw rather than return a command that does nothing.
        var property = QuestionOutcomes.GoToProperty(outcome) ?? throw new ArgumentException($"{outcome} has no go-to target.", nameof(outcome));
        var commands = new List<IModelCommand> { SetPropertyCommand.Create(q, property, goTo, "Branching") };
        // Choosing a target switches Type over to By Question, so the pair
        // can never disagree about where this question goes.
        if (goTo != null && q.BranchMode != OutcomeMode.ByQuestion)
            commands.Add(SetPropertyCommand.Create(q, nameof(QuizQuestionObject.BranchMode), OutcomeMode.ByQuestion));
        return new CompositeCommand("Branching", commands);
    }

    /// <summary>A new choice, as an ordinary insert. Its image is not part of it.</summary>
    public static IModelCommand AddChoice(QuizQuestionObject q, string? text, int index = -1)
        => new InsertItemCommand<QuizChoice>(q.Choices, new QuizChoice { Text = text }, index, "Add choice");

    /// <summary>
    /// Removes a choice and, unless it is told not to, its object with it.
    /// The cleanup of whatever refers to the choice comes from
    /// <c>IntegrityCommands.CleanupCommands</c>.
    /// </summary>
    public static IModelCommand RemoveChoice(Project project, IList<QuizChoice> choices, QuizChoice choice, bool withObject = true)
    {
        // The cleanup of references runs before the choice leaves the list, and undo restores them
        // in reverse order, with the choice back before anything points at it.
        var commands = NortaRo.Core.Integrity.IntegrityCommands.CleanupCommands(project, [new IdRef(RefKind.Choice, choice.Id)]).ToList();
        // The choice's object is only removed when one is found; a choice without one just loses
        // its row.
        if (withObject && ChoiceObjects.RemoveObjectOf(project, choice) is { } remove) commands.Add(remove);
        commands.Add(new RemoveItemCommand<QuizChoice>(choices, choice, "Delete row"));
        return new CompositeCommand("Delete row", commands);
    }

    /// <summary>
    /// Marks a choice correct. Single-response questions have exactly one, so
    /// switching to a new one also switches the old one off; multiple-response
    /// questions just toggle the one.
    /// </summary>
    public static IModelCommand SetCorrect(QuizQuestionObject q, QuizChoice choice, bool correct)
    {
        var multiple = q.QuestionType == QuestionType.MultipleResponse;
        var commands = new List<IModelCommand>();
        // Only single-response questions clear the other correct choices; any other type keeps
        // them.
        if (!multiple)
            foreach (var other in q.Choices.Where(o => o != choice && o.IsCorrect))
                commands.Add(SetPropertyCommand.Create(other, nameof(QuizChoice.IsCorrect), false));
        // A single-response question always ends with this choice marked correct, even when asked
        // to unmark it, so it is never left with no correct answer.
        commands.Add(SetPropertyCommand.Create(choice, nameof(QuizChoice.IsCorrect), correct || !multiple));
        return new CompositeCommand("Set correct answer", commands);
    }

    /// <summary>Puts the question's feedback layers on the layouts of a feedback master.</summary>
    public static IModelCommand SetFeedbackMaster(Slide slide, QuizQuestionObject q, Project project, SlideMaster master)
        => new FeedbackMasterCommand(slide, q, project, master);

    /// <summary>The feedback master the question's first feedback layer with a layout lays out on, if any.</summary>
    public static SlideMaster? FeedbackMasterOf(Slide slide, QuizQuestionObject q, Project project)
    {
        foreach (var outcome in new[] { QuestionOutcome.Correct, QuestionOutcome.Incorrect, QuestionOutcome.TryAgain, QuestionOutcome.TimeOut })
        {
            // Outcomes whose layer is missing, or has no layout, are skipped.
            if (QuestionOutcomes.LayerId(q, outcome) is not { } id
                || slide.FindLayer(id)?.LayoutId is not { } layoutId) continue;
            // Only the first outcome whose layer has a layout decides; if that layout is on no
            // feedback master the result is null, even when a later layer's layout is.
            return project.Masters.FirstOrDefault(m => m.Kind == MasterKind.Feedback && m.Layouts.Any(l => l.Id == layoutId));
        }
        return null;
    }

    /// <summary>An outcome's feedback audio, wherever its layer currently keeps it.</summary>
    public static AudioObject? FeedbackAudio(Slide slide, QuizQuestionObject q, QuestionOutcome outcome)
    {
        if (QuestionOutcomes.LayerId(q, outcome) is not { } id || slide.FindLayer(id) is not { } layer) return null;
        // Searches nested objects too, by name, so any audio named Feedback Audio on the layer
        // counts.
        return layer.AllObjects().OfType<AudioObject>().FirstOrDefault(a => a.Name == FeedbackAudioName);
    }

    /// <summary>
    /// Puts an outcome's feedback audio on (or takes it off, when
    /// <paramref name="asset"/> is null), replacing any that is already
    /// there. The audio plays on its own, without controls.
    /// </summary>
    public static IModelCommand? SetFeedbackAudio(Slide slide, QuizQuestionObject q, QuestionOutcome outcome, Asset? asset, Project project)
    {
        if (QuestionOutcomes.LayerId(q, outcome) is not { } id || slide.FindLayer(id) is not { } layer) return null;
        var commands = new List<IModelCommand>();
        var items = Items(layer);
        // The old audio is taken from whichever list holds it, and the new one goes where Items
        // puts new objects, so a replacement can move between row and page.
        if (FeedbackAudio(slide, q, outcome) is { } old) commands.Add(new RemoveItemCommand<SlideObject>(ListOf(layer, old) ?? items, old));
        if (asset is not null)
        {
            // The asset is added only when the project does not already have it, so the same asset
            // is never added twice.
            if (project.FindAsset(asset.Id) is null) commands.Add(ModelCommands.AddAsset(project, asset));
            commands.Add(new InsertItemCommand<SlideObject>(items, new AudioObject
            {
                Name = FeedbackAudioName, AssetId = asset.Id, AutoPlay = true, ShowControls = false,
                X = AudioIconMargin, Y = AudioIconMargin, Width = AudioIconSize, Height = AudioIconSize,
            }));
        }
        // Null when the layer is missing, or when there is nothing to remove and nothing to add.
        return commands.Count == 0 ? null : new CompositeCommand(asset is null ? "Remove feedback audio" : "Feedback audio", commands);
    }

    /// <summary>
    /// Puts the question's media (or takes it off, when <paramref name="asset"/>
    /// is null), replacing any that is already there. New media keeps the old
    /// media's place and size; otherwise it goes to the right-hand side of the
    /// slide, level with the question. On a responsive slide it goes into the
    /// row right after the question.
    /// </summary>
    public static IModelCommand? SetQuestionMedia(Slide slide, QuizQuestionObject q, Asset? asset, Project project)
    {
        var commands = new List<IModelCommand>();
        var current = Linked(slide, q.MediaObjectId);
        if (current != null) commands.Add(new RemoveItemCommand<SlideObject>(ListOf(slide.BaseLayer, current) ?? slide.BaseLayer.Objects, current));

        SlideObject? media = null;
        if (asset != null)
        {
            if (project.FindAsset(asset.Id) is null) commands.Add(ModelCommands.AddAsset(project, asset));
            // With no media to replace, it sits MediaMargin from the right edge; on a 1280-wide
            // slide that puts X at 1280 - 320 - 40 = 920, level with the question's Y.
            var x = current?.X ?? project.SlideWidth - MediaWidth - MediaMargin;
            var y = current?.Y ?? q.Y;
            media = (SlideObject)(asset.Kind == AssetKind.Video
                ? new VideoObject { AssetId = asset.Id, ShowControls = true }
                : new ImageObject { AssetId = asset.Id });
            media.Name = QuestionMediaName;
            media.X = x;
            media.Y = y;
            media.Width = current?.Width ?? MediaWidth;
            media.Height = current?.Height ?? MediaHeight;

            // The picture is a column of its own, so it lays out as a column rather than as a page: it
            // fills the width it's given and sits in the row's cell after the question.
            if (slide.ResponsiveRoot is { } root)
            {
                media.WidthMode = SizeMode.Fill;
                // With Fill width this 100 reads as a share of the cell, not pixels, and it
                // replaces the width copied from old media.
                media.Width = 100;
                var at = root.Children.IndexOf(q);
                if (at >= 0 && current is not null && root.Children.IndexOf(current) is var ci && ci >= 0 && ci < at) at--;
                // When the question is not a direct child of the root, the media is appended at
                // the end of the root.
                commands.Add(new InsertItemCommand<SlideObject>(root.Children, media, at < 0 ? -1 : at + 1));
            }
            else
                commands.Add(new InsertItemCommand<SlideObject>(slide.BaseLayer.Objects, media));
        }
        // Nothing to remove and no asset means no change at all, and MediaObjectId is left
        // untouched.
        if (commands.Count == 0) return null;
        // Set last, so after undo the id comes back only once the old object is back in place; it
        // becomes null when the media is removed.
        commands.Add(SetPropertyCommand.Create(q, nameof(QuizQuestionObject.MediaObjectId), media?.Id));
        return new CompositeCommand(asset == null ? "Remove question media" : "Question media", commands);
    }

    /// <summary>
    /// Puts the question's audio (or takes it off, when <paramref name="asset"/>
    /// is null), replacing any that is already there.
    /// </summary>
    public static IModelCommand? SetQuestionAudio(Slide slide, QuizQuestionObject q, Asset? asset, Project project)
    {
        var commands = new List<IModelCommand>();
        var current = Linked(slide, q.AudioObjectId);
        // The old audio keeps its place, but the new icon is always AudioIconSize square.
        if (current != null) commands.Add(new RemoveItemCommand<SlideObject>(ListOf(slide.BaseLayer, current) ?? slide.BaseLayer.Objects, current));

        AudioObject? audio = null;
        if (asset != null)
        {
            if (project.FindAsset(asset.Id) is null) commands.Add(ModelCommands.AddAsset(project, asset));
            audio = new AudioObject
            {
                Name = QuestionAudioName,
                AssetId = asset.Id,
                AutoPlay = true,
                ShowControls = true,
                X = current?.X ?? AudioIconMargin,
                Y = current?.Y ?? AudioIconMargin,
                Width = AudioIconSize,
                Height = AudioIconSize,
            };
            // Unlike question media, audio goes into the row's end rather than next to the
            // question.
            commands.Add(new InsertItemCommand<SlideObject>(Items(slide.BaseLayer), audio));
        }
        if (commands.Count == 0) return null;
        // As with media, the id is set after the objects change and becomes null on removal.
        commands.Add(SetPropertyCommand.Create(q, nameof(QuizQuestionObject.AudioObjectId), audio?.Id));
        return new CompositeCommand(asset == null ? "Remove question audio" : "Question audio", commands);
    }

    /// <summary>
    /// The image or audio a question specifically points at, wherever the
    /// slide has it. Null when nothing does.
    /// </summary>
    public static SlideObject? Linked(Slide slide, string? id)
        => id is null ? null : slide.BaseLayer.AllObjects().FirstOrDefault(o => o.Id == id);

    /// <summary>Where a new object should go: onto the page itself, or into the page's row when it has one.</summary>
    private static IList<SlideObject> Items(Layer layer) => layer.ResponsiveRoot?.Children ?? layer.Objects;

    /// <summary>
    /// Only looks one level down for the owning container; null when the object is in neither, and
    /// callers then fall back to the layer's own objects.
    /// </summary>
    private static IList<SlideObject>? ListOf(Layer layer, SlideObject o)
        => layer.Objects.Contains(o) ? layer.Objects : layer.AllObjects().OfType<ContainerObject>().FirstOrDefault(c => c.Children.Contains(o))?.Children;

    /// <summary>
    /// Puts each outcome's layer on a feedback master's layout (or off it,
    /// for <c>null</c>), and the Feedback Text boxes' placeholder on that
    /// layout's message.
    /// </summary>
    private sealed class FeedbackMasterCommand(Slide slide, QuizQuestionObject q, Project project, SlideMaster? master) : IModelCommand
    {
        private readonly List<Action> _undo = new();
        public string Description => "Feedback master";

        public void Execute()
        {
            // Each Execute records afresh what it found, so a redo after undo captures the state
            // as it is then, not as it was the first time.
            _undo.Clear();
            foreach (var (outcome, role) in new[]
            {
                (QuestionOutcome.Correct, LayoutRole.FeedbackCorrect),
                (QuestionOutcome.Incorrect, LayoutRole.FeedbackIncorrect),
                (QuestionOutcome.TryAgain, LayoutRole.FeedbackTryAgain),
                (QuestionOutcome.TimeOut, LayoutRole.FeedbackIncorrect),
            })
            {
                if (QuestionOutcomes.LayerId(q, outcome) is not { } id || slide.FindLayer(id) is not { } layer) continue;
                var layout = master?.Layouts.FirstOrDefault(l => l.Role == role);
                var oldLayout = layer.LayoutId;
                layer.LayoutId = layout?.Id;
                _undo.Add(() => layer.LayoutId = oldLayout);
                var message = layout is null ? null : FeedbackLayouts.MessageOf(layout);
                foreach (var box in layer.AllObjects().OfType<TextBoxObject>().Where(o => o.Name == "Feedback Text"))
                {
                    var oldIdx = box.PlaceholderIdx;
                    // What the overridable properties were based on, so undo can put them back.
                    var before = OverridableProperties.All.Where(p => p.AppliesTo(box)).Select(p => (prop: p, value: p.GetBase(box))).ToList();
                    var oldText = box.Text;
                    box.PlaceholderIdx = message?.Idx;
                    // Styled text is only applied on a responsive layer with a layout; when the
                    // master is null, the placeholder is cleared but the text stays as it is until
                    // undo.
                    if (layout is not null && layer.ResponsiveRoot is not null
                        && FeedbackLayouts.StyledText(project, slide, layout, box) is { } styled)
                        box.Text = styled;
                    _undo.Add(() =>
                    {
                        box.PlaceholderIdx = oldIdx;
                        box.Text = oldText;
                        foreach (var (prop, value) in before) prop.SetBase(box, value);
                    });
                }
            }
            // Runs after every layer is moved, so the layers are brought in line once with the
            // finished state.
            FeedbackLayouts.SyncLayers(project);
        }

        /// <summary>
        /// Reverses in the opposite order to Execute, so a box's text, placeholder and bases go
        /// back before its layer's layout does; the list is then cleared so a second Undo does
        /// nothing.
        /// </summary>
        public void Undo() { for (var i = _undo.Count - 1; i >= 0; i--) _undo[i](); _undo.Clear(); FeedbackLayouts.SyncLayers(project); }
    }
}
