using System.Collections.ObjectModel;
using NortaRo.Core.Model;

namespace NortaRo.Core.Templates;

/// <summary>
/// Step-by-step simulations: one captured screenshot per step. Show me plays each click with a highlight,
/// caption and automatic advance; Try me has the learner click or type it; in Test me (graded) each step
/// becomes a scored quiz question the learner answers by clicking the right place or typing the answer.
/// </summary>
public static class SimulationBuilder
{
    public const string Accent = "#F97316";        // orange for the highlight + caption border
    public const double CaptionWidth = 300;
    public const double CaptionHeight = 84;
    public const double CaptionGap = 28;           // between the box and its caption
    public const string TryAgainLayerName = "Try Again";
    public const string PointerName = "Pointer";
    public const string ClickSoundName = "Click Sound";
    public const double PointerStart = 0.3;        // latest start of the pointer's move, in seconds
    public const double PointerTravel = 1.0;       // longest the move takes, in seconds
    public const string TriesVariable = "StepTries";
    public const string MissedVariable = "StepsMissed";
    public const string EntryVariablePrefix = "TypedText1";
    public const string FirstTryVariablePrefix = "FirstTry1";
    public const string FirstTryDone = "done";
    public const string FirstTryFieldName = "First Try";

    /// <summary>
    /// The typing box grown from a <see cref="SimulationStep"/>: four box sizes wide and at least 24 high,
    /// centred on the capture, clamped to the picture so it can never draw past the slide. The single place
    /// the size is decided, so the builder and anything that needs to predict its geometry agree on it.
    /// </summary>
    public static AlbumRect EntryBox(SimulationStep step, SimulationOptions o, double slideWidth, double slideHeight)
    {
        // The same Picture fit is used as for the screenshot, so the box lines up with the image
        // it covers.
        var (pic, scale) = Picture(step, slideWidth, slideHeight);
        // Example: with BoxSize 40 and scale 0.5, the width is round(40 × 4 × 0.5) = 80 and the
        // height is max(24, round(15)) = 24, both capped at the picture's size.
        var w = Math.Min(Math.Round(o.BoxSize * 4 * scale), pic.Width);
        var h = Math.Min(Math.Max(24, Math.Round(o.BoxSize * 0.75 * scale)), pic.Height);
        var px = pic.X + step.ClickX * scale;
        var py = pic.Y + step.ClickY * scale;
        // Math.Clamp throws when its minimum is above its maximum. The Math.Max keeps the upper
        // bound at least pic.X, for a box as wide as the picture or wider.
        var x = Math.Clamp(Math.Round(px - w / 2), pic.X, Math.Max(pic.X, pic.X + pic.Width - w));
        var y = Math.Clamp(Math.Round(py - h / 2), pic.Y, Math.Max(pic.Y, pic.Y + pic.Height - h));
        return new AlbumRect(x, y, w, h);
    }

    /// <summary>
    /// The variables the built steps use that the project doesn't have yet, created fresh: the typing
    /// boxes' text variables and the wrong-try counters. Every step reuses the counter names, so the
    /// project gains them once, not once per step.
    /// </summary>
    public static IReadOnlyList<Variable> EntryVariables(IEnumerable<Slide> slides, Project project)
    {
        // The query below is lazy and runs in the final ToList, so FindVariable is checked when
        // the result is built, once per distinct name.
        var list = slides.ToList();
        var entries = list.SelectMany(s => s.AllObjects()).OfType<TextEntryObject>()
                          .Select(t => t.VariableName)
                          .OfType<string>()
                          .Distinct(StringComparer.Ordinal)
                          .Where(n => project.FindVariable(n) is null)
                          .Select(n =>
                          {
                              var variable = Variable.Create(n, VariableType.Text);
                              variable.Description = "Text typed in a step-by-step slide";
                              return variable;
                          });
        var used = list.SelectMany(s => s.AllTriggers()).Select(t => t.Action)
                       .OfType<AdjustVariableAction>().Select(a => a.VariableName)
                       .ToHashSet(StringComparer.Ordinal);
        var counters = new (string Name, string About)[]
        {
            (TriesVariable, "Wrong tries on the current step-by-step step"),
            (MissedVariable, "Step-by-step steps the learner ran out of tries on")
        };
        // A counter is created only if some built trigger adjusts it and the project lacks it.
        // With AttemptLimit 0 neither counter is referenced, so neither is added.
        var numbers = counters.Where(n => used.Contains(n.Name) && project.FindVariable(n.Name) is null)
                              .Select(n =>
                              {
                                  var variable = Variable.Create(n.Name, VariableType.Number, VarValue.FromNumber(0));
                                  variable.Description = n.About;
                                  return variable;
                              });
        return entries.Concat(numbers).ToList();
    }

    /// <summary>
    /// The clickable box sized from a <see cref="SimulationStep"/>: square, centred on the capture, and
    /// clamped to the picture. The hotspot, the grade's region and the caption are all placed from it, so
    /// what the learner has to hit in a Show or Try run is exactly what is graded.
    /// </summary>
    public static AlbumRect ClickBox(SimulationStep step, SimulationOptions o, double slideWidth, double slideHeight)
    {
        var (pic, scale) = Picture(step, slideWidth, slideHeight);
        // Example: with BoxSize 40 and scale 0.5, this gives a 20-point square.
        var s = Math.Round(o.BoxSize * scale);
        var px = pic.X + step.ClickX * scale;
        var py = pic.Y + step.ClickY * scale;
        // The same guard against an inverted Clamp range applies here. The size itself is capped
        // only after positioning, so a box larger than the picture is pinned to its top-left
        // corner.
        var x = Math.Clamp(Math.Round(px - s / 2), pic.X, Math.Max(pic.X, pic.X + pic.Width - s));
        var y = Math.Clamp(Math.Round(py - s / 2), pic.Y, Math.Max(pic.Y, pic.Y + pic.Height - s));
        return new AlbumRect(x, y, Math.Min(s, pic.Width), Math.Min(s, pic.Height));
    }

    /// <summary>The caption for a highlight box: beside it, else below, else above - always on the slide.</summary>
    public static AlbumRect CaptionFor(AlbumRect box, double slideWidth, double slideHeight)
    {
        // The caption tries the right side first, then the left. On a 960-wide slide, a box ending
        // at x 700 puts x at 728, and 728 + 300 > 960, so the caption flips to box.X − 328.
        var x = box.X + box.Width + CaptionGap;
        if (x + CaptionWidth > slideWidth) x = box.X - CaptionGap - CaptionWidth;
        var y = box.Y + box.Height + CaptionGap;
        if (y + CaptionHeight > slideHeight) y = box.Y - CaptionGap - CaptionHeight;
        // The final clamp keeps the caption on the slide even when neither side fits. The Math.Max
        // keeps the Clamp range valid on a slide narrower than the caption.
        return new AlbumRect(Math.Clamp(x, 0, Math.Max(0, slideWidth - CaptionWidth)),
            Math.Clamp(y, 0, Math.Max(0, slideHeight - CaptionHeight)),
            CaptionWidth, CaptionHeight);
    }

    /// <summary>
    /// The slides for <paramref name="steps"/> in <paramref name="mode"/>: one per capture, in order.
    /// <paramref name="variableNames"/> holds the names already taken, so the ones this builds are unique
    /// among themselves too - the typing boxes each need a fresh variable. <paramref name="clickSound"/> is
    /// the saved capture's sound, used when <see cref="SimulationOptions.ClickSound"/> is on and it has one.
    /// </summary>
    /// <param name="group">
    /// Shared by every step this run builds, so a rebuild can find the run's slides again. One run is
    /// one group, whichever mode it is.
    /// </param>
    public static IReadOnlyList<Slide> BuildSlides(IReadOnlyList<SimulationStep> steps, SimulationMode mode,
        SimulationOptions o, double slideWidth, double slideHeight, ISet<string>? variableNames = null,
        Asset? clickSound = null, string? group = null)
    {
        // The set passed in is added to as names are taken. A caller that shares it across runs
        // keeps the names unique between runs too.
        variableNames ??= new HashSet<string>(StringComparer.Ordinal);
        group ??= NewGroup();
        var slides = new List<Slide>();
        // The pointer starts where the last click landed and eases to the next one, so it doesn't pop
        // each step.
        var pointer = (slideWidth / 2, slideHeight / 2);
        for (var i = 0; i < steps.Count; i++)
        {
            var step = steps[i];
            // Captions are trimmed. A blank caption falls back to a numbered default, which
            // becomes the notes, the alt text and the question prompt.
            var caption = string.IsNullOrWhiteSpace(step.Caption) ? $"Step {i + 1}: click the highlighted area" : step.Caption.Trim();
            var slide = Slide.CreateFixed($"{ModeName(mode)} {i + 1}");
            slide.Notes = caption;
            slide.Simulation = new SimulationTag
            {
                Group = group, Step = (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture), Mode = mode,
                ClickX = step.ClickX, ClickY = step.ClickY,
                TypedText = step.IsTextEntry ? step.TypedText : null
            };

            // The screenshot, fitted to the slide, adorned per mode below.
            var objects = slide.BaseLayer.Objects;
            var pic = Picture(step, slideWidth, slideHeight).Rect;
            var image = (ImageObject)ObjectKinds.Create("image", "Screenshot");
            image.AssetId = step.Screenshot.Id;
            image.Stretch = ImageStretch.Uniform;
            Place(image, pic);
            image.Accessibility.AltText = $"Screenshot, step {i + 1} of {steps.Count}";
            objects.Add(image);
            var box = step.IsTextEntry ? EntryBox(step, o, slideWidth, slideHeight) : ClickBox(step, o, slideWidth, slideHeight);
            if (mode == SimulationMode.TestMe && o.Graded)
            {
                // The click has to *be* the answer, so the demonstration is dropped: no pointer, no
                // highlight or caption telling the learner where to go, and no advance - the next step
                // is unlocked by the grade.
                if (step.IsTextEntry) AddGradedTextStep(slide, step, o, box, caption, variableNames, i + 1);
                else AddGradedClickStep(slide, o, pic, box, caption, i + 1);
                slides.Add(slide);
                continue;
            }
            if (step.IsTextEntry)
            {
                AddTextEntryStep(slide, step, mode, o, box, caption, variableNames, slideWidth, slideHeight, i + 1);
                if (mode == SimulationMode.ShowMe && o.AnimatedPointer)
                {
                    AddPointer(slide, step, o, pointer, o.ClickSound ? clickSound : null, slideWidth, slideHeight);
                    pointer = ClickPoint(step, slideWidth, slideHeight);
                }
                slides.Add(slide);
                continue;
            }

            if (mode == SimulationMode.ShowMe)
            {
                var highlight = (ShapeObject)ObjectKinds.Create("shape", "Highlight Box");
                highlight.Shape = ShapeKind.RoundedRectangle;
                Place(highlight, box);
                highlight.Fill = "#F9731633"; highlight.Stroke = Accent; highlight.StrokeWidth = 3;
                highlight.Accessibility.HiddenFromScreenReaders = true;
                objects.Add(highlight);
                objects.Add(Caption(caption, box, slideWidth, slideHeight));
                slide.BaseLayer.Duration = o.StepSeconds;
                slide.Advance = SlideAdvance.Automatically;
                if (o.AnimatedPointer)
                {
                    AddPointer(slide, step, o, pointer, o.ClickSound ? clickSound : null, slideWidth, slideHeight);
                    pointer = ClickPoint(step, slideWidth, slideHeight);
                }
            }
            else
            {
                var hot = (HotspotObject)ObjectKinds.Create("hotspot", "Click Box");
                Place(hot, box);
                hot.Accessibility.AltText = caption;
                objects.Add(hot);
                // A click on the hotspot always moves on. The grading and attempt triggers below
                // are added or inserted around it.
                slide.BaseLayer.Triggers.Add(new Trigger { Event = new ClickEvent { ObjectId = hot.Id }, Action = new NextSlideAction() });
                slide.Advance = SlideAdvance.ByUser;
                if (mode == SimulationMode.TryMe)
                {
                    objects.Add(Caption(caption, box, slideWidth, slideHeight));
                    var wrong = slide.CreateLayer(TryAgainLayerName);
                    wrong.Objects.Add(Caption(o.TryAgainText + " " + caption, box, slideWidth, slideHeight,
                        "Try Again Caption", "#FEE2E2", "#B91C1C"));
                    slide.Layers.Add(wrong);
                    // In Try me, any click outside the box shows the Try Again layer. The same
                    // event also feeds the attempt counter added after this block.
                    slide.BaseLayer.Triggers.Add(new Trigger
                    {
                        Event = new ClickOutsideEvent { ObjectIds = new[] { hot.Id } },
                        Action = new ShowLayerAction { LayerId = wrong.Id }
                    });
                    // The grade for a Try Me walk, placed so it is read before the step moves on.
                    if (o.GradeTryMe)
                        AddFirstTryQuestion(slide, o, box, caption, variableNames, i + 1,
                            () => new ClickEvent { ObjectId = hot.Id }, Array.Empty<TriggerCondition>(),
                            () => new ClickOutsideEvent { ObjectIds = new[] { hot.Id } }, Array.Empty<TriggerCondition>());
                }
                // Both Try me and Test me without grading get the attempt limit on outside clicks.
                // Show me never reaches here.
                AddAttempts(slide, o, () => new ClickOutsideEvent { ObjectIds = new[] { hot.Id } }, null);
            }
            slides.Add(slide);
        }
        return slides;
    }

    /// <summary>The name of a Test Me step's question, which the rebuild step looks it up by.</summary>
    public static string GradedQuestionName(int step) => $"Step {step}";

    /// <summary>
    /// A click step graded in place: the picture is the question, and the right box is the one correct
    /// <see cref="QuestionType.Hotspot"/> region - the click submits the answer and moves the step on,
    /// without ever saying where the answer was.
    /// </summary>
    /// <remarks>
    /// The region is in <see cref="QuestionSpec.OverSlide"/> fractions of <paramref name="pic"/>, the
    /// picture as it sits on the slide.
    /// </remarks>
    internal static void AddGradedClickStep(Slide slide, SimulationOptions o, AlbumRect pic, AlbumRect box,
        string caption, int number)
    {
        // Fractions are rounded to four places, so the stored values stay short while keeping
        // sub-point accuracy on slides of ordinary size.
        double F(double v) => Math.Round(v, 4);
        var question = GradedQuestion(QuestionType.Hotspot, caption, o, number);
        Place(question, pic);
        question.HeightMode = SizeMode.Fixed;
        var spec = question.EnsureSpec();
        spec.OverSlide = true;
        // The region is the only correct answer, so a click anywhere on the picture submits, right
        // or wrong.
        spec.SubmitOnClick = true; // the click on the answer is all it takes - no Submit button to crowd the caption line
        spec.ImageAssetId = null;  // the step draws its own screenshot and nothing else
        spec.Regions.Clear();
        spec.Regions.Add(new HotspotRegion
        {
            Label = caption, IsCorrect = true,
            X = F((box.X - pic.X) / pic.Width), Y = F((box.Y - pic.Y) / pic.Height),
            Width = F(box.Width / pic.Width), Height = F(box.Height / pic.Height)
        });
        slide.BaseLayer.Objects.Add(question);
        slide.BaseLayer.Triggers.Add(new Trigger
        {
            Event = new InteractionSubmittedEvent { ObjectId = question.Id },
            Action = new NextSlideAction()
        });
        slide.Advance = SlideAdvance.ByUser;
    }

    /// <summary>
    /// A typed step graded in place: a text box and a hidden fill-in question answered by what the
    /// learner types. Every change submits the question, and the grade moves the step on
    /// (<see cref="InteractionSubmittedEvent"/>).
    /// </summary>
    private static void AddGradedTextStep(Slide slide, SimulationStep step, SimulationOptions o, AlbumRect box,
        string caption, ISet<string> variableNames, int number)
    {
        var name = Variable.MakeUniqueName(EntryVariablePrefix, variableNames);
        variableNames.Add(name);
        var entry = (TextEntryObject)ObjectKinds.Create("textEntry", "Text Entry");
        Place(entry, box);
        entry.Placeholder = string.Empty;
        entry.VariableName = name;
        entry.Stroke = Accent; entry.StrokeWidth = 2;
        entry.Accessibility.AltText = caption;
        var question = GradedQuestion(QuestionType.FillIn, caption, o, number);
        Place(question, box);
        question.InitialState = "Hidden"; // on show the boxes themselves are the blank answer line
        question.AcceptedAnswers.Clear(); question.AcceptedAnswers.Add(step.TypedText);
        question.InputObjectId = entry.Id;
        slide.BaseLayer.Objects.Add(question);
        slide.BaseLayer.Objects.Add(entry);
        slide.BaseLayer.Triggers.Add(new Trigger
        {
            Event = new TextEnteredEvent { ObjectId = entry.Id, Timing = TextEntryTiming.OnChange },
            Action = new SubmitInteractionAction { ObjectId = question.Id }
        });
        slide.BaseLayer.Triggers.Add(new Trigger
        {
            Event = new InteractionSubmittedEvent { ObjectId = question.Id },
            Action = new NextSlideAction()
        });
        slide.Advance = SlideAdvance.ByUser;
    }

    /// <summary>The step's quiz question, named so a rebuild can look it up.</summary>
    internal static QuizQuestionObject GradedQuestion(QuestionType type, string caption, SimulationOptions o, int number)
    {
        var q = QuestionTypes.CreateDefault(type);
        q.Name = GradedQuestionName(number);
        q.Prompt = caption;
        q.Points = o.StepPoints;
        // With one attempt, any submission finishes the question, and the step's
        // InteractionSubmittedEvent trigger then moves on whether the answer was right or wrong.
        q.Attempts = 1; // a wrong try advances
        q.FeedbackMode = OutcomeMode.None; // silence: no is-it-right line, and the caption stays the whole of it
        q.BranchMode = OutcomeMode.None;
        q.Accessibility.AltText = caption;
        return q;
    }

    /// <summary>
    /// The step's own grade in Try Me: a hidden <i>First Try</i> box that the right action fills with
    /// <see cref="FirstTryDone"/>, and a hidden fill-in question graded on it. The right action (when
    /// <paramref name="rightIf"/> holds) marks and grades it before the step moves on; the wrong action
    /// (when <paramref name="wrongIf"/> holds) grades it unmarked, so only a right first try scores.
    /// </summary>
    internal static void AddFirstTryQuestion(Slide slide, SimulationOptions o, AlbumRect box, string caption,
        ISet<string> variableNames, int number, Func<TriggerEvent> right, IReadOnlyList<TriggerCondition> rightIf,
        Func<TriggerEvent> wrong, IReadOnlyList<TriggerCondition> wrongIf)
    {
        var name = Variable.MakeUniqueName(FirstTryVariablePrefix, variableNames);
        variableNames.Add(name);
        var entry = (TextEntryObject)ObjectKinds.Create("textEntry", FirstTryFieldName);
        Place(entry, box);
        entry.Placeholder = string.Empty;
        entry.VariableName = name;
        entry.InitialState = "Hidden";
        entry.Accessibility.HiddenFromScreenReaders = true;
        var question = GradedQuestion(QuestionType.FillIn, caption, o, number);
        Place(question, box);
        question.InitialState = "Hidden";
        question.AcceptedAnswers.Clear(); question.AcceptedAnswers.Add(FirstTryDone);
        question.InputObjectId = entry.Id;
        slide.BaseLayer.Objects.Add(question);
        slide.BaseLayer.Objects.Add(entry);
        var triggers = slide.BaseLayer.Triggers;
        // Inserted before the step's own move-on for the same action, so the grade is read before the
        // slide changes.
        var probe = right();
        // The match is by event type and source object, so the grade lands ahead of this step's
        // move-on for the same click or typing box. With no such move-on it goes at the end of the
        // list.
        var before = triggers.FirstOrDefault(t => t.Action is NextSlideAction && t.Event.GetType() == probe.GetType() && t.Event.GetSourceObjectId() == probe.GetSourceObjectId());
        var at = before is null ? triggers.Count : triggers.IndexOf(before);
        triggers.Insert(at, new Trigger
        {
            Event = right(), Action = new GradeQuestionAction { ObjectId = question.Id },
            Conditions = new ObservableCollection<TriggerCondition>(rightIf)
        });
        // This is inserted at the same index as the grade above, so it sits in front of it: the
        // box is filled, then graded.
        triggers.Insert(at, new Trigger
        {
            Event = right(), Action = new AdjustVariableAction
            {
                VariableName = name, Operation = VariableOperation.Assign,
                Value = ValueOperand.Literal(VarValue.FromText(FirstTryDone))
            },
            Conditions = new ObservableCollection<TriggerCondition>(rightIf)
        });
        // The wrong action is appended rather than inserted. It grades the box while it is still
        // empty, so a miss on the first try scores nothing, and a later right try cannot earn the
        // points back because each question allows one attempt.
        triggers.Add(new Trigger
        {
            Event = wrong(), Action = new GradeQuestionAction { ObjectId = question.Id },
            Conditions = new ObservableCollection<TriggerCondition>(wrongIf)
        });
    }

    /// <summary>A typed step: the shown answer in Show me, else the typing box, the wrong-try counter and the Try-again layer.</summary>
    private static void AddTextEntryStep(Slide slide, SimulationStep step, SimulationMode mode,
        SimulationOptions o, AlbumRect box, string caption, ISet<string> variableNames,
        double slideWidth, double slideHeight, int number)
    {
        var text = step.TypedText;
        if (mode == SimulationMode.ShowMe)
        {
            // The typed answer, shown in an opaque box over the field.
            var typed = (ShapeObject)ObjectKinds.Create("shape", "Highlight Box");
            typed.Shape = ShapeKind.RoundedRectangle;
            Place(typed, box);
            typed.Fill = "#FFFFFFE6"; typed.Stroke = Accent; typed.StrokeWidth = 3;
            typed.Text = RichText.FromPlain(text, fontSize: 16, color: "#111827");
            slide.BaseLayer.Objects.Add(typed);
            slide.BaseLayer.Objects.Add(Caption(caption, box, slideWidth, slideHeight));
            slide.BaseLayer.Duration = o.StepSeconds;
            slide.Advance = SlideAdvance.Automatically;
            return;
        }

        var name = Variable.MakeUniqueName(EntryVariablePrefix, variableNames);
        variableNames.Add(name);
        var entry = (TextEntryObject)ObjectKinds.Create("textEntry", "Text Entry");
        Place(entry, box);
        entry.Placeholder = string.Empty;
        entry.VariableName = name;
        entry.Stroke = Accent; entry.StrokeWidth = 2;
        entry.Accessibility.AltText = caption;
        slide.BaseLayer.Objects.Add(entry);
        slide.BaseLayer.Triggers.Add(new Trigger
        {
            Event = new TextEnteredEvent { ObjectId = entry.Id, Timing = TextEntryTiming.OnInput, DebounceMs = 300 },
            Action = new NextSlideAction(),
            Conditions = new ObservableCollection<TriggerCondition> { new VariableCondition
                { VariableName = name, Operator = CompareOperator.Equal, Value = ValueOperand.Literal(VarValue.FromText(text)) } }
        });
        slide.Advance = SlideAdvance.ByUser;
        // Wrong tries are counted on change, not on input, so each keystroke of a partial answer
        // is not counted as a miss.
        AddAttempts(slide, o, () => new TextEnteredEvent { ObjectId = entry.Id, Timing = TextEntryTiming.OnChange },
            new VariableCondition { VariableName = name, Operator = CompareOperator.NotEqual,
                Value = ValueOperand.Literal(VarValue.FromText(text)) });
        // Test me without grading stops here, so it gets the attempt limit but no caption or Try
        // Again layer.
        if (mode != SimulationMode.TryMe) return;
        if (o.GradeTryMe)
            AddFirstTryQuestion(slide, o, box, caption, variableNames, number,
                () => new TextEnteredEvent { ObjectId = entry.Id, Timing = TextEntryTiming.OnInput, DebounceMs = 300 },
                new[] { new VariableCondition { VariableName = name, Operator = CompareOperator.Equal,
                    Value = ValueOperand.Literal(VarValue.FromText(text)) } },
                () => new TextEnteredEvent { ObjectId = entry.Id, Timing = TextEntryTiming.OnChange },
                new[] { new VariableCondition { VariableName = name, Operator = CompareOperator.NotEqual,
                    Value = ValueOperand.Literal(VarValue.FromText(text)) } });
        slide.BaseLayer.Objects.Add(Caption(caption, box, slideWidth, slideHeight));
        var wrong = slide.CreateLayer(TryAgainLayerName);
        wrong.Objects.Add(Caption(o.TryAgainText + " " + caption, box, slideWidth, slideHeight, "Try Again Caption", "#FEE2E2", "#B91C1C"));
        slide.Layers.Add(wrong);
        slide.BaseLayer.Triggers.Add(new Trigger
        {
            Event = new TextEnteredEvent { ObjectId = entry.Id, Timing = TextEntryTiming.OnChange },
            Action = new ShowLayerAction { LayerId = wrong.Id },
            Conditions = new ObservableCollection<TriggerCondition> { new VariableCondition
                { VariableName = name, Operator = CompareOperator.NotEqual, Value = ValueOperand.Literal(VarValue.FromText(text)) } }
        });
    }

    /// <summary>
    /// The wrong-try counter and the move-on after the allowed tries are used - shared by typed and
    /// picture steps.
    /// </summary>
    /// <remarks>
    /// The counter is reset when the timeline starts. Each wrong try adds one; once the count reaches
    /// <see cref="SimulationOptions.AttemptLimit"/> the step is counted as missed and moves on.
    /// </remarks>
    private static void AddAttempts(Slide slide, SimulationOptions o, Func<TriggerEvent> wrong, TriggerCondition? wrongIf)
    {
        static ValueOperand N(double n) => ValueOperand.Literal(VarValue.FromNumber(n));
        List<TriggerCondition> When(bool spent)
        {
            var conditions = new List<TriggerCondition>();
            if (wrongIf is not null) conditions.Add(wrongIf);
            if (spent) conditions.Add(new VariableCondition { VariableName = TriesVariable, Operator = CompareOperator.GreaterOrEqual, Value = N(o.AttemptLimit) });
            return conditions;
        }
        // A limit of 0 adds no counter and no forced move-on, so the learner can retry without end
        // and TriesVariable is never referenced by this slide.
        if (o.AttemptLimit == 0) return;
        var triggers = slide.BaseLayer.Triggers;
        // The reset goes at index 0 so it comes before anything else on the timeline start. Every
        // step shares the counter, and without the reset the tries from the previous step would
        // carry over.
        triggers.Insert(0, new Trigger
        {
            Event = new TimelineStartsEvent(),
            Action = new AdjustVariableAction { VariableName = TriesVariable, Operation = VariableOperation.Assign, Value = N(0) }
        });
        // The increment is added before the two spent checks, so the count already includes this
        // try when they compare it. With AttemptLimit 3, the third wrong try makes the count 3,
        // which meets GreaterOrEqual, so MissedVariable gains 1 and the slide moves on.
        triggers.Add(new Trigger { Event = wrong(), Action = new AdjustVariableAction
            { VariableName = TriesVariable, Operation = VariableOperation.Add, Value = N(1) }, Conditions = When(false) });
        // The missed count is added before the move-on, so it is recorded while the slide is still
        // current.
        triggers.Add(new Trigger { Event = wrong(), Action = new AdjustVariableAction
            { VariableName = MissedVariable, Operation = VariableOperation.Add, Value = N(1) }, Conditions = When(true) });
        triggers.Add(new Trigger { Event = wrong(), Action = new NextSlideAction(), Conditions = When(true) });
    }

    /// <summary>
    /// The caption for a click on a named element, named as the app does - <c>"Click the Open button"</c> -
    /// or <c>"Click here"</c> when the element has no name.
    /// </summary>
    public static string CaptionForClick(string? name, string? controlType)
    {
        name = name?.Trim().Replace("\r", " ").Replace("\n", " ");
        if (string.IsNullOrEmpty(name)) return "Click here";
        // Names longer than 60 characters are cut at 60 and end in "...". Line breaks were already
        // turned into spaces so the caption stays on one line.
        if (name.Length > 60) name = name[..60].TrimEnd() + "...";
        // An automation type such as "ControlType.Button" with the name "Open" gives "Click the
        // Open button". An unlisted type gives just "Click Open".
        var role = (controlType ?? string.Empty).Replace("ControlType.", string.Empty, StringComparison.Ordinal).Trim().ToLowerInvariant() switch
        {
            "button" or "splitbutton" => "button",
            "menuitem" => "menu",
            "tabitem" => "tab",
            "checkbox" => "check box",
            "radiobutton" => "option",
            "hyperlink" => "link",
            "edit" => "box",
            "combobox" => "list",
            "listitem" or "treeitem" or "dataitem" => "item",
            _ => null
        };
        return role is null ? $"Click {name}" : $"Click the {name} {role}";
    }

    /// <summary>
    /// The cursor drawn over a step to show where the click happens: a white, dark-outlined arrow that
    /// eases from where the previous step's click landed to this step's, arriving at
    /// <see cref="PointerArrival"/>. The slide's shapes show from that moment, and the click sound, if
    /// any, plays then.
    /// </summary>
    private static void AddPointer(Slide slide, SimulationStep step, SimulationOptions o, (double X, double Y) from,
        Asset? clickSound, double slideWidth, double slideHeight)
    {
        var objects = slide.BaseLayer.Objects;
        var arrive = PointerArrival(o);
        // The start is capped at a tenth of the step. With StepSeconds 2 the move starts at 0.2 s
        // instead of 0.3 s.
        var start = Math.Min(PointerStart, o.StepSeconds * 0.1); // a short step starts the move early
        // The highlight and caption appear once the pointer has landed.
        foreach (var stale in objects.Where(x => x is ShapeObject)) stale.Timeline.Spans = new[] { TimelineSpan.ToEnd(arrive) };
        var to = ClickPoint(step, slideWidth, slideHeight);
        var (_, scale) = Picture(step, slideWidth, slideHeight);
        // With scale 0.5, 32 × 0.5 = 16 is raised to 20. The width then becomes round(20 × 12 /
        // 19) = 13.
        var size = Math.Round(Math.Clamp(32 * scale, 20, 40)); // 32 at full size, kept between 20 and 40
        var pointer = (ShapeObject)ObjectKinds.Create("shape", PointerName);
        pointer.Shape = ShapeKind.Freeform; pointer.Freeform = PointerOutline;
        pointer.X = Math.Round(from.X, 2); pointer.Y = Math.Round(from.Y, 2);
        // The width follows the outline's 12:19 box, so the arrow is not stretched.
        pointer.Width = Math.Round(size * PointerOutline.Width / PointerOutline.Height); pointer.Height = size; // the art's own 12:19 shape
        pointer.Fill = "#FFFFFF"; pointer.Stroke = "#111827"; pointer.StrokeWidth = 1.5;
        pointer.Accessibility.HiddenFromScreenReaders = true;
        // The motion path is relative and measured in percent of the slide. On a 960-point-wide
        // slide, a move of 96 points is dx = 10.
        var dx = (to.X - from.X) / slideWidth * 100;
        var dy = (to.Y - from.Y) / slideHeight * 100;
        // A move of under a point in both directions gets no path. The pointer is simply placed on
        // the click, which avoids a zero-length animation.
        if (Math.Abs(to.X - from.X) < 1 && Math.Abs(to.Y - from.Y) < 1) { pointer.X = Math.Round(to.X, 2); pointer.Y = Math.Round(to.Y, 2); }
        else pointer.Timeline.Paths = new[]
        {
            new Animation.MotionPathSpec
            {
                Name = "Move to the click", Kind = Animation.MotionPathKind.Line, Relative = true,
                Nodes = new[] { new Animation.PathNode(0, 0), new Animation.PathNode(Math.Round(dx, 4), Math.Round(dy, 4)) },
                Start = start, Duration = Math.Round(arrive - start, 3), Easing = Animation.EasingKind.EaseInOut
            }
        };
        objects.Add(pointer);
        // The sound starts at the arrival time, the same moment the highlight appears.
        if (clickSound is null) return; // a capture with no sound has nothing to play
        var ping = (AudioObject)ObjectKinds.Create("audio", ClickSoundName);
        ping.AssetId = clickSound.Id; ping.AutoPlay = true; ping.ShowControls = false; ping.Volume = 0.8;
        ping.X = 0; ping.Y = 0; ping.Width = 32; ping.Height = 32;
        ping.Accessibility.HiddenFromScreenReaders = true;
        ping.Timeline.Spans = new[] { TimelineSpan.ToEnd(arrive) };
        objects.Add(ping);
    }

    /// <summary>
    /// The moment the pointer has landed on the click, in seconds from the step's start; 0 when there is
    /// no animated pointer.
    /// </summary>
    public static double PointerArrival(SimulationOptions o) =>
        o.AnimatedPointer ? Math.Round(Math.Min(PointerStart, o.StepSeconds * 0.1) + Math.Min(PointerTravel, o.StepSeconds * PointerStart), 3) : 0;

    /// <summary>Where the step's click landed, in slide points - the pointer's arrow sits with its tip over it.</summary>
    public static (double X, double Y) ClickPoint(SimulationStep step, double slideWidth, double slideHeight)
    {
        var (pic, scale) = Picture(step, slideWidth, slideHeight);
        return (Math.Clamp(pic.X + step.ClickX * scale, pic.X, pic.X + pic.Width),
            Math.Clamp(pic.Y + step.ClickY * scale, pic.Y, pic.Y + pic.Height));
    }

    /// <summary>A fresh group id - what ties a run's slides together for a rebuild to find them again.</summary>
    public static string NewGroup() => Guid.NewGuid().ToString("N");

    public static string ModeName(SimulationMode mode) => mode switch
    {
        SimulationMode.ShowMe => "Show me",
        SimulationMode.TryMe => "Try me",
        _ => "Test me"
    };

    /// <summary>
    /// <paramref name="step"/>'s screenshot as it sits on the slide, fitted with its aspect kept, together
    /// with the factor that scaled it, which every coordinate taken off the picture has to be multiplied
    /// by. A screenshot with no known size fills the slide at scale 1.
    /// </summary>
    private static (AlbumRect Rect, double Scale) Picture(SimulationStep step, double slideWidth, double slideHeight)
    {
        var whole = new AlbumRect(0, 0, slideWidth, slideHeight);
        var shot = step.Screenshot;
        // A missing pixel size would divide by zero below, so the slide itself is used at scale 1.
        if (shot.PixelWidth <= 0 || shot.PixelHeight <= 0) return (whole, 1);
        // Example: a 1920×1080 capture fitted to a 960×540 slide gives a scale of 960 / 1920 =
        // 0.5. Every ClickX and ClickY is multiplied by that.
        var rect = PhotoAlbum.Fit(whole, shot.PixelWidth, shot.PixelHeight);
        return (rect, rect.Width / shot.PixelWidth);
    }

    /// <summary>Sizes and positions <paramref name="o"/> as <paramref name="r"/>.</summary>
    internal static void Place(SlideObject o, AlbumRect r)
    {
        o.X = r.X; o.Y = r.Y; o.Width = r.Width; o.Height = r.Height;
    }

    private static ShapeObject Caption(string text, AlbumRect box, double slideWidth, double slideHeight,
        string name = "Caption", string fill = "#FFF7ED", string color = "#7C2D12")
    {
        var r = CaptionFor(box, slideWidth, slideHeight);
        var s = (ShapeObject)ObjectKinds.Create("shape", name);
        s.Shape = ShapeKind.CalloutRounded;
        Place(s, r);
        s.Fill = fill; s.Stroke = Accent; s.StrokeWidth = 2;
        // Point the tail (the callout's adjustable triangle) at the box whatever side the caption is on.
        var ax = (box.X + box.Width / 2 - r.X) / r.Width;
        var ay = (box.Y + box.Height / 2 - r.Y) / r.Height;
        s.Adjust = new[] { Math.Clamp(ax, -1, 2), Math.Clamp(ay, -1, 2.5) };
        s.Text = RichText.FromPlain(text, fontSize: 18, color: color);
        return s;
    }

    /// <summary>
    /// The mouse arrow the pointer is drawn from: a closed path on a 12 by 19 box, scaled to the size it
    /// is drawn at.
    /// </summary>
    public static readonly FreeformOutline PointerOutline = new("M 0 0 L 0 16 L 4 12.5 L 7 19 L 9.6 17.9 L 6.7 11.6 L 12 11.6 Z", 12, 19);
}
