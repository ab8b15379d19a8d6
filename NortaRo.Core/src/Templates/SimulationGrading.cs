/*
 * Reads and switches scoring for the Try me and Test me slides of one simulation group. State
 * inspects each mode's slides for the objects that grading adds. The two setters walk the same
 * slides, skip any already in the requested state, and call a grade or ungrade routine that sends
 * model commands through the caller's run delegate. Grading builds its pieces with
 * SimulationBuilder inside Replay, which takes the direct additions back out and re-issues them
 * through run. Ungrading deletes those pieces and puts back a plain trigger that moves to the next
 * slide.
 */
using NortaRo.Core.Commands;
using NortaRo.Core.Integrity;
using NortaRo.Core.Model;

namespace NortaRo.Core.Templates;

/// <summary>
/// Turns scoring on and off for the Try me and Test me slides of a
/// step-by-step simulation group.
/// </summary>
public static class SimulationGrading
{
    public static SimulationScoring State(Project project, string group)
    {
        var tryMe = SimulationSteps.ModeSlides(project, group, SimulationMode.TryMe);
        var testMe = SimulationSteps.ModeSlides(project, group, SimulationMode.TestMe);
        // Points come from the first quiz question found, Try me slides before Test me slides, and
        // default to 10. For example, a group with no questions yet reports 10.
        var points =
            tryMe.Concat(testMe)
                .SelectMany(s => s.BaseLayer.Objects.OfType<QuizQuestionObject>())
                .Select(q => (double?)q.Points)
                .FirstOrDefault() ?? 10;
        // A mode counts as graded only when it has slides and every one of them is graded, so an
        // empty mode reads as absent and ungraded.
        return new SimulationScoring(
            tryMe.Count > 0, tryMe.Count > 0 && tryMe.All(IsTryMeGraded),
            testMe.Count > 0, testMe.Count > 0 && testMe.All(IsTestMeGraded),
            points);
    }

    /// <summary>
    /// A Try me slide is treated as graded exactly when its base layer holds a text entry named
    /// "First Try".
    /// </summary>
    public static bool IsTryMeGraded(Slide slide) => FirstTryField(slide) is not null;

    /// <summary>
    /// On Test me slides any quiz question on the base layer counts as grading.
    /// </summary>
    public static bool IsTestMeGraded(Slide slide) =>
        slide.BaseLayer.Objects.OfType<QuizQuestionObject>().Any();

    public static int SetTryMeGraded(Project project, string group, bool on, double points, Action<IModelCommand> run)
    {
        // Try me questions are built with Graded false and GradeTryMe true; the Test me setter
        // uses the opposite pair.
        var options = new SimulationOptions(56, 4, "Not quite. Try again:",
            Graded: false, Points: points, GradeTryMe: true);
        var slides = SimulationSteps.ModeSlides(project, group, SimulationMode.TryMe);
        var changed = 0;
        for (var i = 0; i < slides.Count; i++)
        {
            var slide = slides[i];
            // Slides already in the requested state are skipped, so repeating a call changes
            // nothing and returns 0.
            if (IsTryMeGraded(slide) == on)
                continue;
            // The question number is the slide's position among all mode slides, skipped ones
            // included, so numbering stays stable. Slides the routine cannot handle return false
            // and are left out of the count.
            if (on
                    ? GradeTryMe(project, slide, options, i + 1, run)
                    : UngradeTryMe(project, slide, run))
                changed++;
        }
        return changed;
    }

    public static int SetTestMeGraded(Project project, string group, bool on, double points, Action<IModelCommand> run)
    {
        var options = new SimulationOptions(56, 4, "Not quite. Try again:",
            Graded: true, Points: points, GradeTryMe: false);
        var slides = SimulationSteps.ModeSlides(project, group, SimulationMode.TestMe);
        var changed = 0;
        for (var i = 0; i < slides.Count; i++)
        {
            var slide = slides[i];
            if (IsTestMeGraded(slide) == on)
                continue;
            if (on
                    ? GradeTestMe(project, slide, options, i + 1, run)
                    : UngradeTestMe(project, slide, run))
                changed++;
        }
        return changed;
    }

    private static TextEntryObject? FirstTryField(Slide slide) =>
        slide.BaseLayer.Objects.OfType<TextEntryObject>().FirstOrDefault(t => t.Name == "First Try");

    /// <summary>
    /// Adds a first-try question to a click step (over its click box) or to a
    /// typing step (over its text box, checked against the typed text).
    /// </summary>
    private static bool GradeTryMe(Project project, Slide slide, SimulationOptions o, int number, Action<IModelCommand> run)
    {
        var caption = SimulationSteps.CaptionOf(slide);
        // Names of the variables already declared, compared ordinally, are handed to the builder.
        var names = new HashSet<string>(project.Variables.Select(v => v.Name), StringComparer.Ordinal);
        var objects = slide.BaseLayer.Objects;
        // The click box is checked first, so a slide holding both a click box and a text entry is
        // graded as a click step.
        if (objects.OfType<HotspotObject>().FirstOrDefault(h
                => h.Name == "Click Box") is { } hot)
        {
            // A click on the box is the right answer and a click anywhere outside it is the wrong
            // one; neither needs extra conditions.
            Replay(project, slide, run, () => SimulationBuilder.AddFirstTryQuestion(
                slide, o, Rect(hot), caption, names, number,
                () => new ClickEvent { ObjectId = hot.Id },
                Array.Empty<TriggerCondition>(),
                () => new ClickOutsideEvent { ObjectIds = [hot.Id] },
                Array.Empty<TriggerCondition>()));
            return true;
        }
        // A typing step needs a text entry that has a variable and a typed text on the slide;
        // without either, the method returns false.
        if (objects.OfType<TextEntryObject>().FirstOrDefault(t
                => t.Name == "Text Entry") is { VariableName: { } entryVar } entry
            && slide.Simulation?.TypedText is { } text)
        {
            // Compares the entry's variable with the expected typed text: Equal marks the right
            // answer, NotEqual the wrong one.
            TriggerCondition Condition(CompareOperator op) => new VariableCondition
            {
                VariableName = entryVar,
                Operator = op,
                Value = ValueOperand.Literal(VarValue.FromText(text)),
            };
            // The right answer is checked on each input after a 300 ms pause, while the wrong
            // answer is judged only when the text changes.
            Replay(project, slide, run, () => SimulationBuilder.AddFirstTryQuestion(
                slide, o, Rect(entry), caption, names, number,
                () => new TextEnteredEvent { ObjectId = entry.Id, Timing = TextEntryTiming.OnInput, DebounceMs = 300 },
                new[] { Condition(CompareOperator.Equal) },
                () => new TextEnteredEvent { ObjectId = entry.Id, Timing = TextEntryTiming.OnChange },
                new[] { Condition(CompareOperator.NotEqual) }));
            return true;
        }
        return false;
    }

    /// <summary>
    /// Takes back what the grading added, and nothing else.
    /// </summary>
    private static bool UngradeTryMe(Project project, Slide slide, Action<IModelCommand> run)
    {
        if (FirstTryField(slide) is not { } field)
            return false;
        // The first-try variable is deleted only when no other text entry anywhere in the project
        // still binds to it.
        if (field.VariableName is { } variableName
            && project.FindVariable(variableName) is { } variable
            && !project.AllSlides().SelectMany(s => s.AllObjects()).OfType<TextEntryObject>()
                .Any(t => t != field && t.VariableName == variableName))
        {
            run(IntegrityCommands.DeleteVariable(project, variable));
        }
        // ToList copies the matches first because each delete changes the object list being
        // searched.
        foreach (var question in slide.BaseLayer.Objects.OfType<QuizQuestionObject>()
                     .Where(q => q.InputObjectId == field.Id).ToList())
            run(IntegrityCommands.DeleteObject(project, slide, question));
        // The field goes last, after the questions that name it as their input.
        run(IntegrityCommands.DeleteObject(project, slide, field));
        return true;
    }

    /// <summary>
    /// Grades a click step with a graded click question over the screenshot, or
    /// a typing step by making its text box the input of a fill-in question that
    /// is submitted when the text changes; the slide advances once it is submitted.
    /// </summary>
    private static bool GradeTestMe(Project project, Slide slide, SimulationOptions o, int number, Action<IModelCommand> run)
    {
        var caption = SimulationSteps.CaptionOf(slide);
        var layer = slide.BaseLayer;
        if (layer.Objects.OfType<HotspotObject>().FirstOrDefault(h
                => h.Name == "Click Box") is { } hot)
        {
            var box = Rect(hot);
            // Without a screenshot, the whole slide becomes the picture area for the click
            // question.
            var pic = layer.Objects.OfType<ImageObject>().FirstOrDefault(i => i.Name == "Screenshot") is { } shot
                ? Rect(shot)
                : new AlbumRect(0, 0, project.SlideWidth, project.SlideHeight);
            // The old click box is deleted by its own command before Replay, so Replay only picks
            // up what the builder adds.
            run(IntegrityCommands.DeleteObject(project, slide, hot));
            Replay(project, slide, run, () => SimulationBuilder.AddGradedClickStep(slide, o, pic, box, caption, number));
            return true;
        }
        if (layer.Objects.OfType<TextEntryObject>().FirstOrDefault(t
                => t.Name == "Text Entry") is { } entry
            && slide.Simulation?.TypedText is { } text)
        {
            // The text box's own triggers give way to the question's.
            foreach (var trigger in layer.Triggers.Where(t
                         => t.Event is TextEnteredEvent e && e.ObjectId == entry.Id).ToList())
                run(ModelCommands.RemoveTrigger(layer, trigger));
            Replay(project, slide, run, () =>
            {
                var question = SimulationBuilder.GradedQuestion(QuestionType.FillIn, caption, o, number);
                SimulationBuilder.Place(question, Rect(entry));
                // The question starts hidden, while the text entry stays on the slide and acts as
                // its input.
                question.InitialState = "Hidden";
                question.AcceptedAnswers.Clear();
                question.AcceptedAnswers.Add(text);
                question.InputObjectId = entry.Id;
                // Inserting at the entry's index puts the question directly before the entry in
                // the object list.
                layer.Objects.Insert(layer.Objects.IndexOf(entry), question);
                // A change of text submits the question, and the submission moves to the next
                // slide.
                layer.Triggers.Add(new Trigger
                {
                    Event = new TextEnteredEvent { ObjectId = entry.Id, Timing = TextEntryTiming.OnChange },
                    Action = new SubmitInteractionAction { ObjectId = question.Id },
                });
                layer.Triggers.Add(new Trigger
                {
                    Event = new InteractionSubmittedEvent { ObjectId = question.Id },
                    Action = new NextSlideAction(),
                });
            });
            return true;
        }
        return false;
    }

    private static bool UngradeTestMe(Project project, Slide slide, Action<IModelCommand> run)
    {
        var layer = slide.BaseLayer;
        // Only the first quiz question on the base layer is undone.
        if (layer.Objects.OfType<QuizQuestionObject>().FirstOrDefault() is not { } question)
            return false;
        var caption = SimulationSteps.CaptionOf(slide);
        // A slide whose question lacks a linked entry with a variable, or whose typed text is
        // missing, falls through to the click-step path.
        if (question.InputObjectId is { } inputId
            && layer.Objects.OfType<TextEntryObject>().FirstOrDefault(t => t.Id == inputId) is { VariableName: { } variableName } entry
            && slide.Simulation?.TypedText is { } text)
        {
            // Back to a typing step: the right text moves on to the next slide.
            run(IntegrityCommands.DeleteObject(project, slide, question));
            // The restored trigger advances on input after a 300 ms pause once the variable equals
            // the expected text; the text entry itself stays.
            run(ModelCommands.AddTrigger(layer, new Trigger
            {
                Event = new TextEnteredEvent { ObjectId = entry.Id, Timing = TextEntryTiming.OnInput, DebounceMs = 300 },
                Action = new NextSlideAction(),
                Conditions = [new VariableCondition
                {
                    VariableName = variableName, Operator = CompareOperator.Equal,
                    Value = ValueOperand.Literal(VarValue.FromText(text)),
                }],
            }));
            return true;
        }
        // Back to a click step: a click box over the right region, or over the whole question.
        var region = question.Spec?.Regions.FirstOrDefault(r => r.IsCorrect)
            ?? question.Spec?.Regions.FirstOrDefault();
        // Region values scale with the question's size. For example, question X 100 and Width 400
        // with region X 0.25 and Width 0.5 give a box at X 200 with width 200.
        var rect = region is null
            ? Rect(question)
            : new AlbumRect(question.X + region.X * question.Width, question.Y + region.Y * question.Height,
                region.Width * question.Width, region.Height * question.Height);
        // The index is taken before deletion; Min clamps it so the new box returns to roughly
        // where the question sat even if the list got shorter.
        var at = layer.Objects.IndexOf(question);
        run(IntegrityCommands.DeleteObject(project, slide, question));
        // Naming it "Click Box" lets GradeTestMe find it again when grading is switched back on.
        var hot = (HotspotObject)ObjectKinds.Create("hotspot", "Click Box");
        SimulationBuilder.Place(hot, rect);
        hot.Accessibility.AltText = caption;
        run(ModelCommands.AddObject(layer, hot, System.Math.Min(at, layer.Objects.Count)));
        run(ModelCommands.AddTrigger(layer, new Trigger
        {
            Event = new ClickEvent { ObjectId = hot.Id },
            Action = new NextSlideAction(),
        }));
        return true;
    }

    private static AlbumRect Rect(SlideObject o) => new(o.X, o.Y, o.Width, o.Height);

    /// <summary>
    /// Builds a slide's pieces with <see cref="SimulationBuilder"/> (which adds
    /// straight onto the model), then records the additions as one commanded,
    /// undoable change.
    /// </summary>
    private static void Replay(Project project, Slide slide, Action<IModelCommand> run, Action change)
    {
        var layer = slide.BaseLayer;
        // Snapshots hold references, so anything not in them after change() is new.
        var objectsBefore = layer.Objects.ToHashSet();
        var triggersBefore = layer.Triggers.ToHashSet();
        change();
        // Each new item keeps its index; indices rise along the list, so adding them back in order
        // restores the same positions.
        var objects = layer.Objects.Select((o, i) => (o, i)).Where(x => !objectsBefore.Contains(x.o)).ToList();
        var triggers = layer.Triggers.Select((t, i) => (t, i)).Where(x => !triggersBefore.Contains(x.t)).ToList();
        // The direct additions are taken out so that only the commands below put them back.
        foreach (var (o, _) in objects) layer.Objects.Remove(o);
        foreach (var (t, _) in triggers) layer.Triggers.Remove(t);

        // Variables bound by new text entries are declared before those objects are added; the
        // description depends on whether the name starts with "FirstTry".
        foreach (var name in objects.Select(x => x.o).OfType<TextEntryObject>()
                     .Select(t => t.VariableName).OfType<string>().Distinct(StringComparer.Ordinal))
        {
            if (project.FindVariable(name) is null)
            {
                var undeclared = Variable.Create(name, VariableType.Text);
                undeclared.Description = name.StartsWith("FirstTry", StringComparison.Ordinal)
                    ? "Set when a scored Try me step is done right on the first try"
                    : "Text typed in a step-by-step slide";
                run(ModelCommands.AddVariable(project, undeclared));
            }
        }
        // Objects are added before triggers, so triggers that name new objects are added after
        // those objects exist.
        foreach (var (o, i) in objects) run(ModelCommands.AddObject(layer, o, i));
        foreach (var (t, i) in triggers) run(ModelCommands.AddTrigger(layer, t, i));
    }
}
