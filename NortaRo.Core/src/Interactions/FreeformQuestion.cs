using System.Linq;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Interactions;

/// <summary>
/// An ad-hoc <see cref="QuizQuestionObject"/> built straight from finished slide parts: the author picks parts, one click turns them
/// into an answer-one, answer-many, drag-and-drop, hotspot or text-entry exercise. The question keeps pointing at those parts by id,
/// and <see cref="ForgetObjects"/> unlinks them when the parts are deleted.
/// </summary>
public static class FreeformQuestion
{
    /// <summary>Gap kept between the question, the picked parts and the slide's edges.</summary>
    private const double Margin = 20;

    /// <summary>The parts that can be picked: every part that is neither a question nor hidden.</summary>
    public static IReadOnlyList<SlideObject> Choosable(IEnumerable<SlideObject> objects) =>
        objects.Where(o => o is not QuizQuestionObject && !o.Hidden).ToList();

    /// <summary>
    /// Every part a whole-slide question should use. In a fixed-layout slide that is the base layer's parts with the question's plumbing
    /// taken away - the questions' prompt boxes, any box named "Question Text", and the parts whose click submits an interaction.
    /// In a responsive slide it is the slide's freeform candidates.
    /// </summary>
    public static IReadOnlyList<SlideObject> WholeSlide(Slide slide)
    {
        // Responsive slides use their own candidate rule, and the plumbing filter below is not
        // applied.
        if (slide.Mode == SlideLayoutMode.Responsive)
        {
            return FreeformParts.Candidates(slide);
        }

        // Plumbing is the prompt boxes of questions on the slide, plus the parts whose click event
        // triggers a submit action. Only click triggers name a part; other events contribute
        // nothing.
        var plumbing = slide.AllObjects().OfType<QuizQuestionObject>().Select(q => q.PromptBoxId).OfType<string>()
            .Concat(slide.AllLayers().SelectMany(l => l.Triggers)
                .Where(t => t.Action is SubmitInteractionAction)
                .Select(t => t.Event is ClickEvent click ? click.ObjectId : null).OfType<string>())
            .ToHashSet();
        // Only the base layer is searched. Parts on other layers are never offered for a
        // whole-slide question.
        return Choosable(slide.BaseLayer.Objects.Where(o => !plumbing.Contains(o.Id) && o.Name != "Question Text"));
    }

    /// <summary>True if <paramref name="q"/> is one of these - its choices are bound to finished parts and its answers follow what they say.</summary>
    public static bool IsFreeformPick(QuizQuestionObject q) =>
        q.Choices.Count > 0 && q.Choices.All(c => c.ObjectId != null)
        && (q.QuestionType is QuestionType.MultipleChoice or QuestionType.MultipleResponse
            || ChoiceObjects.IsNative(q));

    /// <summary>True if <paramref name="q"/> is a drag-and-drop built from finished parts - its items and targets are all bound to parts.</summary>
    public static bool IsObjectDragDrop(QuizQuestionObject q) => q is
    {
        QuestionType: QuestionType.FreeformDragDrop,
        Spec: { DragItems.Count: > 0, DropTargets.Count: > 0 } spec,
    } && spec.DragItems.All(d => d.ObjectId != null) && spec.DropTargets.All(t => t.ObjectId != null);

    /// <summary>True if <paramref name="q"/> is a hotspot laid over the slide rather than over an image.</summary>
    public static bool IsOverSlideHotspot(QuizQuestionObject q) => q is { QuestionType: QuestionType.Hotspot, Spec.OverSlide: true };

    /// <summary>True if <paramref name="q"/> is a hotspot whose areas are all bound to parts.</summary>
    public static bool IsObjectHotspot(QuizQuestionObject q) => q is
    {
        QuestionType: QuestionType.Hotspot,
        Spec.Regions: { Count: > 0 } regions,
    } && regions.All(r => r.ObjectId != null);

    /// <summary>True if <paramref name="q"/> completes when the answer is typed into a text entry built for it.</summary>
    public static bool IsTextEntry(QuizQuestionObject q) => q is { QuestionType: QuestionType.FillIn, InputObjectId: not null };

    /// <summary>
    /// A question counts as freeform if it matches any of the shapes this class builds.
    /// </summary>
    public static bool IsFreeform(QuizQuestionObject q) =>
        IsFreeformPick(q) || IsObjectDragDrop(q) || IsOverSlideHotspot(q) || IsObjectHotspot(q) || IsTextEntry(q);

    /// <summary>
    /// A question built from <paramref name="objects"/>: one choice per part, the first one marked right, the question placed under them.
    /// Null when there are fewer than two parts - there is nothing to pick from. Does not add it; the caller adds it.
    /// </summary>
    public static QuizQuestionObject? Create(IReadOnlyList<SlideObject> objects, bool many, double slideWidth, double slideHeight,
        Slide? slide = null)
    {
        var picks = Choosable(objects);
        // Fewer than two choosable parts, after hidden parts and questions are dropped, leave
        // nothing to choose between.
        if (picks.Count < 2)
        {
            return null;
        }

        var q = QuestionTypes.CreateDefault(many ? QuestionType.MultipleResponse : QuestionType.MultipleChoice)!;
        q.Name = many ? "Freeform pick many" : "Freeform pick one";
        q.Prompt = many ? "Select all the correct answers." : "Select the correct answer.";
        q.ShuffleChoices = false;
        q.Choices.Clear();
        for (var i = 0; i < picks.Count; i++)
        {
            // Choices follow the order of the picks, and the first pick is the right answer until
            // the author changes it.
            q.Choices.Add(new QuizChoice { Text = NameOf(picks[i], i), ObjectId = picks[i].Id, IsCorrect = i == 0 });
        }

        PlaceUnder(q, picks, height: 110, slideWidth, slideHeight, slide);
        return q;
    }

    /// <summary>
    /// A drag-and-drop question built from <paramref name="objects"/>: the bigger half of the picks become drop targets, the rest
    /// draggable items starting where they sit, each item belonging to the target at its own position in reading order (wrapping round).
    /// Null when there are fewer than two parts. Does not add it; the caller adds it.
    /// </summary>
    public static QuizQuestionObject? CreateDragDrop(IReadOnlyList<SlideObject> objects, double slideWidth, double slideHeight,
        Slide? slide = null)
    {
        var picks = Choosable(objects);
        if (picks.Count < 2)
        {
            return null;
        }

        // Parts are ranked by area so the largest ones become drop targets. In a responsive slide
        // the laid-out box is used, not the stored one.
        var byArea = picks.OrderByDescending(o => Bx(o, slide).Width * Bx(o, slide).Height).ToList();
        // Half the picks, rounded down, become targets. Five picks give 2 targets and 3 items; two
        // picks give 1 and 1.
        var targetCount = Math.Max(1, picks.Count / 2);
        var targets = ReadingOrder(byArea.Take(targetCount), slide);
        var items = ReadingOrder(byArea.Skip(targetCount), slide);

        var q = QuestionTypes.CreateDefault(QuestionType.FreeformDragDrop)!;
        q.Name = "Freeform drag and drop";
        q.Prompt = "Drag each item onto its target.";
        var spec = q.EnsureSpec();
        spec.DragItems.Clear();
        spec.DropTargets.Clear();

        foreach (var t in targets)
        {
            var b = Bx(t, slide);
            spec.DropTargets.Add(new DropTarget
            {
                Label = NameOf(t, spec.DropTargets.Count),
                ObjectId = t.Id,
                X = b.X,
                Y = b.Y,
                Width = b.Width,
                Height = b.Height,
            });
        }

        for (var i = 0; i < items.Count; i++)
        {
            var b = Bx(items[i], slide);
            var item = new DragItem { Text = NameOf(items[i], i), ObjectId = items[i].Id, X = b.X, Y = b.Y };
            // Items wrap round the targets by position. With 3 items and 2 targets, items 0 and 2
            // belong to target 0 and item 1 to target 1.
            item.TargetIds.Add(spec.DropTargets[i % spec.DropTargets.Count].Id);
            spec.DragItems.Add(item);
        }

        // Stacking is turned on only when some target has to take more than one item.
        spec.StackItems = items.Count > targets.Count;
        spec.ShuffleItems = false;

        PlaceUnder(q, picks, height: 150, slideWidth, slideHeight, slide);
        return q;
    }

    /// <summary>
    /// A hotspot laid over the slide across the finished parts: the question's area is the parts' bounding box, and its regions are the
    /// boxes of the parts that don't nearly fill it, rebased against it, the first one right. A prompt box goes above the area, or below
    /// it, or at the top of the slide. Null when there are no parts. Does not add it; the caller adds it together with its prompt.
    /// </summary>
    public static (QuizQuestionObject Question, TextBoxObject PromptBox)? CreateHotspot(
        IReadOnlyList<SlideObject> objects, double slideWidth, double slideHeight, Slide? slide = null)
    {
        var picks = Choosable(objects);
        // A single part is enough here. Its box becomes the area, and a default region is added.
        if (picks.Count == 0)
        {
            return null;
        }

        var boxes = picks.ToDictionary(o => o, o => Bx(o, slide));
        double F(double v) => Math.Round(v, 4);
        var left = boxes.Values.Min(b => b.X);
        var top = boxes.Values.Min(b => b.Y);
        var right = boxes.Values.Max(b => b.X + b.Width);
        var bottom = boxes.Values.Max(b => b.Y + b.Height);
        // The area is never smaller than Margin on either side. A flat or zero-size selection
        // therefore never divides by zero when regions are rebased below.
        var w = Math.Max(Margin, right - left);
        var h = Math.Max(Margin, bottom - top);

        var q = QuestionTypes.CreateDefault(QuestionType.Hotspot)!;
        q.Name = "Freeform hotspot";
        q.Prompt = "Click the correct area.";
        q.X = left;
        q.Y = top;
        q.Width = w;
        q.Height = h;
        q.HeightMode = SizeMode.Fixed;
        var spec = q.EnsureSpec();
        spec.OverSlide = true;
        spec.ImageAssetId = null;
        spec.Regions.Clear();
        // A single part, or parts that each nearly fill the area, leave nothing to tell apart, so a default region is added instead.
        var areas = picks.Count == 1
            ? []
            : picks.Where(o => boxes[o].Width * boxes[o].Height < 0.9 * w * h).ToList();
        if (areas.Count == 0)
        {
            // Values are fractions of the area, so this default is a centred box covering 40% of
            // each side.
            spec.Regions.Add(new HotspotRegion { Label = "Hotspot 1", X = 0.3, Y = 0.3, Width = 0.4, Height = 0.4, IsCorrect = true });
        }

        for (var i = 0; i < areas.Count; i++)
        {
            var b = boxes[areas[i]];
            spec.Regions.Add(new HotspotRegion
            {
                Label = NameOf(areas[i], i),
                X = F((b.X - left) / w),
                Y = F((b.Y - top) / h),
                Width = F(b.Width / w),
                Height = F(b.Height / h),
                IsCorrect = i == 0,
            });
        }

        // The 80-high prompt goes above the area when there are 100 units of room there. Otherwise
        // it goes below if it fits on the slide, and otherwise at the top margin.
        var promptY = top - 80 - Margin >= 0 ? top - 80 - Margin
            : bottom + Margin + 80 <= slideHeight ? bottom + Margin
            : Margin;
        // The prompt is at least 400 wide, or as wide as the area if that is larger, but never
        // wider than the slide.
        var promptWidth = Math.Min(slideWidth, Math.Max(w, 400));
        // Its X is pulled left so the box stays on the slide, and never goes below 0.
        var promptBox = PromptBox(q, Math.Max(0, Math.Min(left, slideWidth - promptWidth)), promptY, promptWidth);
        // The link lets WholeSlide treat this prompt box as question plumbing, not as a pickable
        // part.
        q.PromptBoxId = promptBox.Id;
        return (q, promptBox);
    }

    /// <summary>A hotspot whose areas are bound to <paramref name="objects"/>, one per part, the first one right. Null when there are no parts. Does not add it; the caller adds it.</summary>
    public static QuizQuestionObject? CreateObjectHotspot(IReadOnlyList<SlideObject> objects)
    {
        var picks = Choosable(objects);
        if (picks.Count == 0)
        {
            return null;
        }

        var q = QuestionTypes.CreateDefault(QuestionType.Hotspot)!;
        q.Name = "Freeform hotspot";
        q.Prompt = "Click the correct area.";
        // Only the height is set. This hotspot is not positioned, so the caller places it.
        q.Height = 110;
        var spec = q.EnsureSpec();
        spec.ImageAssetId = null;
        spec.Regions.Clear();
        for (var i = 0; i < picks.Count; i++)
        {
            spec.Regions.Add(new HotspotRegion
            {
                Label = NameOf(picks[i], i),
                ObjectId = picks[i].Id,
                X = 0, Y = 0, Width = 1, Height = 1,
                IsCorrect = i == 0,
            });
        }

        return q;
    }

    /// <summary>
    /// A fill-in question that completes when the learner types the answer into the first text entry among the parts, placed under
    /// that entry, with no accepted answers yet. Null when there is no text entry. Does not add it; the caller adds it.
    /// </summary>
    public static QuizQuestionObject? CreateTextEntry(IReadOnlyList<SlideObject> objects, double slideWidth, double slideHeight,
        Slide? slide = null)
    {
        // Only the first visible text entry is used. Any others among the parts are ignored.
        var entry = Choosable(objects).OfType<TextEntryObject>().FirstOrDefault();
        if (entry == null)
        {
            return null;
        }

        var q = QuestionTypes.CreateDefault(QuestionType.FillIn)!;
        q.Name = "Freeform text entry";
        q.Prompt = "Type your answer in the field.";
        q.AcceptedAnswers.Clear();
        q.InputObjectId = entry.Id;
        PlaceUnder(q, [entry], height: 110, slideWidth, slideHeight, slide);
        return q;
    }

    /// <summary>
    /// A command that takes <paramref name="ids"/> out of the freeform questions that point at them - multiple-choice/multi-select
    /// choices, drag-and-drop items and targets, hotspot areas and a linked text entry - before the parts go. Null when nothing points
    /// at any of them. Undoable.
    /// </summary>
    public static IModelCommand? ForgetObjects(Project project, Slide slide, IReadOnlySet<string> ids)
    {
        // Questions whose own ids are in the set are left out, because they are being deleted
        // along with the parts. A question is kept if it points at any of the ids directly or
        // through its answer objects.
        var questions = slide.AllObjects().OfType<QuizQuestionObject>()
            .Where(q => !ids.Contains(q.Id) && (Refers(q, ids) || AnswerObjects.Refers(slide, q, ids))).ToList();
        if (questions.Count == 0)
        {
            return null;
        }

        // Captured now, while the parts are still on the slide.
        var parts = AnswerObjects.PartsOf(slide, ids);
        // The edits are built the first time the command runs, not now, so they see the slide as
        // it stands at that moment.
        return new StepCommand("Remove freeform parts", () =>
        {
            var steps = new List<IModelCommand>();
            foreach (var q in questions)
            {
                // ToList takes a snapshot, so the list being filtered is not the one the queued
                // removals will later change.
                foreach (var choice in q.Choices.Where(c => c.ObjectId is string id && ids.Contains(id)).ToList())
                {
                    steps.Add(QuestionCommands.RemoveChoice(project, q.Choices, choice, withObject: false));
                }

                if (q.Spec is { } spec)
                {
                    foreach (var item in spec.DragItems.Where(d => d.ObjectId is string id && ids.Contains(id)).ToList())
                    {
                        steps.Add(new RemoveItemCommand<DragItem>(spec.DragItems, item, "Remove drag item"));
                    }

                    // A target's position in the list is only known once the earlier steps have run, so the edit is built then.
                    foreach (var target in spec.DropTargets.Where(t => t.ObjectId is string id && ids.Contains(id)).ToList())
                    {
                        // The target's index is read only when this step runs, after the drag-item
                        // removals queued above for the same question have run. Computing it while
                        // the list is being built could name the wrong slot once earlier steps
                        // have shifted the list.
                        steps.Add(new LateCommand(() => DragDropAreaEdit.Remove(
                            spec, new DragDropAreaEdit.Part(DragDropAreaEdit.PartKind.Target, spec.DropTargets.IndexOf(target)))));
                    }

                    foreach (var region in spec.Regions.Where(r => r.ObjectId is string id && ids.Contains(id)).ToList())
                    {
                        steps.Add(new RemoveItemCommand<HotspotRegion>(spec.Regions, region, "Remove hotspot area"));
                    }
                }

                if (q.InputObjectId is string input && ids.Contains(input))
                {
                    // The link is cleared through a command so that undo can restore it.
                    steps.Add(SetPropertyCommand.Create(q, nameof(QuizQuestionObject.InputObjectId), null, "Unlink text entry"));
                }

                steps.AddRange(AnswerObjects.Forget(slide, q, ids, parts));
            }

            return steps;
        });
    }

    /// <summary>True if <paramref name="q"/> points at one of <paramref name="ids"/>.</summary>
    private static bool Refers(QuizQuestionObject q, IReadOnlySet<string> ids) =>
        q.Choices.Any(c => c.ObjectId is string id && ids.Contains(id))
        || q.InputObjectId is string input && ids.Contains(input)
        || q.Spec is { } spec && (spec.DragItems.Any(d => d.ObjectId is string id && ids.Contains(id))
            || spec.DropTargets.Any(t => t.ObjectId is string id && ids.Contains(id))
            || spec.Regions.Any(r => r.ObjectId is string id && ids.Contains(id)));

    private static TextBoxObject PromptBox(QuizQuestionObject q, double x, double y, double width) => new()
    {
        Name = "Question Text", X = x, Y = y, Width = width, Height = 80,
        Text = RichText.FromPlain(q.Prompt, 28, bold: true),
    };

    /// <summary>
    /// Unnamed parts are numbered from 1 by their position in the list being built.
    /// </summary>
    private static string NameOf(SlideObject o, int index) => string.IsNullOrWhiteSpace(o.Name) ? $"Object {index + 1}" : o.Name;

    /// <summary>
    /// Y is bucketed into 40-unit rows before sorting by X. Tops at 30 and 45 give 0.75 and 1.125,
    /// which both round to row 1, so those two parts order left to right.
    /// </summary>
    private static List<SlideObject> ReadingOrder(IEnumerable<SlideObject> objects, Slide? slide) =>
        objects.OrderBy(o => Math.Round(Bx(o, slide).Y / 40)).ThenBy(o => Bx(o, slide).X).ToList();

    /// <summary>An object's edges - the laid-out box in a responsive slide, the plain stored box otherwise.</summary>
    private static FreeformParts.Box Bx(SlideObject o, Slide? slide) =>
        slide != null && slide.Mode == SlideLayoutMode.Responsive
            ? FreeformParts.Bounds(slide, o)
            : new FreeformParts.Box(o.X, o.Y, o.Width, o.Height);

    /// <summary>Below the picks if that fits on the slide, at the top of the slide otherwise, lined up with the leftmost pick.</summary>
    private static void PlaceUnder(QuizQuestionObject q, IReadOnlyList<SlideObject> picks, double height, double slideWidth, double slideHeight,
        Slide? slide)
    {
        // Both boxes use Bx, so responsive slides are measured by their laid-out boxes.
        var bottom = picks.Max(o => Bx(o, slide).Y + Bx(o, slide).Height);
        // The width is the slide minus both margins, kept between 200 and 600. A 1280-wide slide
        // gives 600; a 200-wide slide gives 200, even though that runs past the margins.
        q.Width = Math.Min(600, Math.Max(200, slideWidth - Margin * 2));
        q.Height = height;
        // The question lines up with the leftmost pick, but is pushed back so its right edge keeps
        // a margin.
        q.X = Math.Max(Margin, Math.Min(picks.Min(o => Bx(o, slide).X), slideWidth - q.Width - Margin));
        // When there is no room under the lowest pick, the question goes to the top margin, where
        // it may overlap the picks.
        q.Y = bottom + Margin + height <= slideHeight ? bottom + Margin : Margin;
    }

    /// <summary>
    /// A command that builds the commands it wraps when it's first run and runs them. For removing a freeform question's parts, where
    /// the right edits depend on state that doesn't settle until the rest of the removal has run.
    /// </summary>
    private sealed class StepCommand(string description, Func<List<IModelCommand>> build) : IModelCommand
    {
        public string Description => description;

        private List<IModelCommand>? _done;

        /// <summary>
        /// A redo replays the same command instances built on the first run. It does not rebuild
        /// them, so each undo is paired with the exact step that ran.
        /// </summary>
        public void Execute()
        {
            if (_done != null)
            {
                _done.ForEach(c => c.Execute());
                return;
            }

            _done = build();
            _done.ForEach(c => c.Execute());
        }

        public void Undo()
        {
            // If the command has never run, there is nothing to undo.
            if (_done == null)
            {
                return;
            }

            // Steps are undone in reverse, so each one sees the state its own Execute left behind.
            // For example, a target removal is undone before the item removals that ran ahead of
            // it.
            for (var i = _done.Count - 1; i >= 0; i--)
            {
                _done[i].Undo();
            }
        }
    }

    /// <summary>Like <see cref="StepCommand"/>, for one command whose edit only becomes right once an earlier step in the same batch has run.</summary>
    private sealed class LateCommand(Func<IModelCommand> make) : IModelCommand
    {
        /// <summary>
        /// Before the first run there is no inner command yet, so a generic label is shown.
        /// </summary>
        public string Description => _cmd?.Description ?? "Remove part";

        private IModelCommand? _cmd;
        private bool _made;

        public void Execute()
        {
            // The inner command is made once. Later redos reuse it, so its undo keeps matching the
            // edit it made.
            if (!_made)
            {
                _cmd = make();
                _made = true;
            }

            _cmd?.Execute();
        }

        public void Undo() => _cmd?.Undo();
    }
}
