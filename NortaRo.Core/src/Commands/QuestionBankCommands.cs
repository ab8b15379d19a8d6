using NortaRo.Core.Interactions;
using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Core.Commands;

/// <summary>
/// Question-bank editing (ch57). The bank's question set is the union of its
/// <see cref="QuestionBank.Slides"/> (view question + slide) and its plain
/// <see cref="QuestionBank.Questions"/>, so every edit here treats both the same.
/// Draw-from-bank slides wiring is in <see cref="CreateDrawSlide"/>.
/// </summary>
public static class QuestionBankCommands
{
    // ---- bank lifecycle -----------------------------------------------------

    public static (QuestionBank Bank, IModelCommand Command) CreateBank(Project project, string name)
    {
        // A blank or whitespace name falls back to a default, and other names are trimmed.
        var bank = new QuestionBank { Name = string.IsNullOrWhiteSpace(name) ? "Question bank" : name.Trim() };
        return (bank, new InsertItemCommand<QuestionBank>(project.Banks, bank, -1, "Create question bank"));
    }

    public static IModelCommand RemoveBank(Project project, QuestionBank bank) =>
        new RemoveItemCommand<QuestionBank>(project.Banks, bank, "Delete question bank");

    public static IModelCommand Rename(QuestionBank bank, string name) =>
        new SetPropertyCommand<string>(bank, nameof(QuestionBank.Name), () => bank.Name, v => bank.Name = v,
            name, "Rename question bank");

    // ---- adding questions ---------------------------------------------------

    /// <summary>Adds a plain question to the bank.</summary>
    public static IModelCommand AddQuestion(QuestionBank bank, QuizQuestionObject question) =>
        new InsertItemCommand<QuizQuestionObject>(bank.Questions, question, -1, "Add question to bank");

    // ---- remove / move ------------------------------------------------------

    /// <summary>Deletes the whole question-plus-slide item (one undo) and detaches
    /// it from every reference — draw-settings locks/excludes.</summary>
    public static IModelCommand RemoveQuestion(Project project, QuestionBank bank, QuizQuestionObject question)
    {
        var commands = new List<IModelCommand>();
        // A question shown on a slide lives in Slides, not Questions, so the slide is removed
        // instead. Removing it takes the question with it.
        if (bank.SlideOf(question) is { } slide)
            commands.Add(new RemoveItemCommand<Slide>(bank.Slides, slide, "Remove question from bank"));
        else
            commands.Add(new RemoveItemCommand<QuizQuestionObject>(bank.Questions, question, "Remove question from bank"));

        // detach from anywhere that referenced this bank's picks
        foreach (var draw in project.AllSlides().Select(s => s.Draw).Where(d => d is not null && d.BankId == bank.Id))
        {
            // Locked and excluded ids are checked separately because one id may sit in either list
            // or both. Every match gets its own undoable removal inside the single composite.
            if (draw!.LockedQuestionIds.Contains(question.Id))
                commands.Add(new RemoveItemCommand<string>(draw.LockedQuestionIds, question.Id));
            if (draw.ExcludedQuestionIds.Contains(question.Id))
                commands.Add(new RemoveItemCommand<string>(draw.ExcludedQuestionIds, question.Id));
        }

        // All the removals run as one composite, so a single undo restores the question and its
        // draw references together.
        return new CompositeCommand("Remove question from bank", commands);
    }

    /// <summary>Reorders a question within its own list. Indices are in the combined
    /// <see cref="QuestionBank.AllQuestions"/> order (plain questions first, then
    /// slides).</summary>
    public static IModelCommand MoveQuestion(QuestionBank bank, QuizQuestionObject question, int newIndex)
    {
        if (bank.SlideOf(question) is { } slide)
            return new MoveItemCommand<Slide>(bank.Slides, slide,
                Math.Clamp(newIndex - bank.Questions.Count, 0, bank.Slides.Count - 1), "Reorder bank question");
        // Plain questions come first in the combined order, so the index needs no offset. It is
        // only clamped to the plain list's bounds.
        return new MoveItemCommand<QuizQuestionObject>(bank.Questions, question,
            Math.Clamp(newIndex, 0, bank.Questions.Count - 1), "Reorder bank question");
    }

    // ---- slide-based questions ---------------------------------------------

    /// <summary>Builds the view slide for one question: layout, choice/input
    /// objects, then the generator pass.</summary>
    public static Slide BuildBankSlide(QuizQuestionObject q, Project project)
    {
        // An unnamed question takes its type's display name as the slide name.
        var name = string.IsNullOrWhiteSpace(q.Name) ? QuestionTypes.InfoFor(q).Name : q.Name;
        Slide slide;
        if (QuizSettings.QuestionSlideModeFor(project) == SlideLayoutMode.Responsive)
        {
            // Responsive: nested-container construction.
            slide = ResponsiveQuestionLayout.CreateSlide(name, q, project);
        }
        else
        {
            slide = Slide.CreateFixed(name);
            QuestionSlideGenerator.LayOutNewQuestion(slide, q, project);
            // Both conversions may return null when there is nothing to convert, so Execute runs
            // only when a command comes back.
            ChoiceObjects.Convert(slide, q)?.Execute();
            AnswerObjects.Convert(slide, q, project)?.Execute();
        }
        // Regeneration runs last in both layout modes, after the layout and objects are in place.
        QuestionSlideGenerator.Regenerate(slide, q, project)?.Execute();
        return slide;
    }

    /// <summary>Adds a new type-default question slide to a bank, one undo.</summary>
    public static (Slide Slide, QuizQuestionObject Question, IModelCommand Command) AddBankSlide(
        QuestionBank bank, QuestionTypeInfo info, Project project)
    {
        var q = QuestionTypes.CreateDefault(info);
        var slide = BuildBankSlide(q, project);
        // The slide is built before the command, so redo inserts the same instance again.
        return (slide, q, new InsertItemCommand<Slide>(bank.Slides, slide, -1, "Add question slide to bank"));
    }

    /// <summary>Plain → view-slide conversion (one undo). A clone of the plain
    /// question is kept so undo restores it in its original place.</summary>
    public static IModelCommand? ToBankSlide(Project project, QuestionBank bank, QuizQuestionObject q)
    {
        if (!bank.Questions.Contains(q))
            return null;
        var index = bank.Questions.IndexOf(q);
        // The clone is taken before any change, so undo restores the question exactly as it was,
        // even if later edits go through q on the slide.
        var plain = ModelCloner.CloneObject(q)!;
        Slide? slide = null;
        return new DelegateCommand("Make bank slide", () =>
        {
            // after an undo the bank holds the clone rather than the original
            var i = bank.Questions.IndexOf(plain);
            if (i >= 0) bank.Questions.RemoveAt(i);
            else bank.Questions.Remove(q);
            // The slide is built once and the same instance is reused on redo, so any references
            // to its objects stay valid across undo and redo.
            slide ??= BuildBankSlide(q, project);
            bank.Slides.Add(slide);
        }, () =>
        {
            if (slide is not null) bank.Slides.Remove(slide);
            // The index is clamped to the current count because the list may have shrunk since the
            // command was created.
            bank.Questions.Insert(Math.Min(index, bank.Questions.Count), plain);
        });
    }

    /// <summary>Slide → plain conversion (one undo): the slide's question becomes a
    /// plain question and the slide is removed; undo puts the slide back.</summary>
    public static IModelCommand? ToPlainQuestion(QuestionBank bank, Slide slide)
    {
        if (!bank.Slides.Contains(slide) || QuestionBank.QuestionOf(slide) is not { } q)
            return null;
        // The snapshot is taken up front, so the plain question reflects the slide's question as
        // it was when the command was built.
        var snapshot = ModelCloner.CloneObject(q)!;
        var index = bank.Slides.IndexOf(slide);
        QuizQuestionObject? plain = null;
        return new DelegateCommand("Make plain bank question", () =>
        {
            bank.Slides.Remove(slide);
            // The plain copy is created on the first run only and reused after that, so redo
            // re-adds the same instance that undo removed.
            plain ??= Plain(snapshot);
            bank.Questions.Add(plain);
        }, () =>
        {
            if (plain is not null)
                bank.Questions.Remove(plain);
            // Clamped for the same reason as the insert in ToBankSlide, since the slides list may
            // be shorter than it was.
            bank.Slides.Insert(Math.Min(index, bank.Slides.Count), slide);
        });
    }

    /// <summary>The plain, self-contained definition: slide object links and
    /// feedback layers dropped, hotspot regions detached from drawn objects,
    /// geometry frozen.</summary>
    private static QuizQuestionObject Plain(QuizQuestionObject q)
    {
        // Working on a clone leaves the snapshot passed in unchanged, so repeated calls stay
        // independent.
        var plain = ModelCloner.CloneObject(q)!;
        // slide-only chrome (meaningless to a plain question's renderers)
        plain.ChoiceObjects = false;
        plain.AnswerObjects = false;
        foreach (var choice in plain.Choices)
            choice.ObjectId = null;
        plain.InputObjectId = null;
        plain.PromptBoxId = null;
        plain.MediaObjectId = null;
        plain.AudioObjectId = null;
        // hotspot regions no longer point at drawn objects
        if (plain.Spec is { } spec)
            foreach (var region in spec.Regions)
                region.ObjectId = null;
        // freeze the geometry (Q5b2)
        plain.CorrectLayerId = plain.IncorrectLayerId =
            plain.TryAgainLayerId = plain.TimeoutLayerId = null;
        // Plain questions are placed at the origin at a fixed size, because they no longer sit in
        // a slide layout.
        plain.X = 0;
        plain.Y = 0;
        plain.WidthMode = SizeMode.Fixed;
        plain.HeightMode = SizeMode.Fixed;
        // Sizes under 200 are replaced with a default of 1000 by 420. Larger sizes are kept as
        // they are.
        if (plain.Width < 200) plain.Width = 1000;
        if (plain.Height < 200) plain.Height = 420;
        return plain;
    }

    // ---- import -------------------------------------------------------------

    /// <summary>Clones questions into a bank (standalone copies with new ids),
    /// optionally removing them from their source slide layers, as ONE undo step.</summary>
    public static (IReadOnlyList<QuizQuestionObject> Added, IModelCommand Command) ImportQuestions(
        Project project, QuestionBank bank, IEnumerable<QuizQuestionObject> questions, bool removeOriginals)
    {
        var added = new List<QuizQuestionObject>();
        var commands = new List<IModelCommand>();
        foreach (var q in questions)
        {
            // New ids keep the copy from clashing with the original, which may stay on its slide
            // when removeOriginals is false.
            var copy = ModelCloner.CloneObject(q, newIds: true)!;
            copy.X = 0;
            copy.Y = 0;
            added.Add(copy);
            commands.Add(new InsertItemCommand<QuizQuestionObject>(bank.Questions, copy));
            if (removeOriginals)
            {
                // The first layer in any slide that holds the original is the one it gets removed
                // from. An original found on no layer is simply copied.
                var source = project.AllSlides().SelectMany(s => s.AllLayers())
                    .FirstOrDefault(l => l.Objects.Contains(q));
                if (source is not null)
                    commands.Add(new RemoveItemCommand<SlideObject>(source.Objects, q));
            }
        }
        // The inserts and removals are built in input order and undone as a single step.
        return (added, new CompositeCommand("Import questions into bank", commands));
    }

    // ---- draw bookkeeping ---------------------------------------------------

    /// <summary>Every question object on the project's slides, paired with its
    /// slide, in slide order.</summary>
    public static IEnumerable<(Slide Slide, QuizQuestionObject Question)> SlideQuestions(Project project) =>
        project.AllSlides().SelectMany(s => s.AllObjects().OfType<QuizQuestionObject>().Select(q => (s, q)));

    public static IModelCommand SetDraw(Slide slide, DrawSettings? draw) =>
        new SetPropertyCommand<DrawSettings?>(slide, nameof(Slide.Draw), () => slide.Draw, v => slide.Draw = v,
            draw, "Draw from question bank");

    /// <summary>Creates a standalone draw-from-bank slide (Q5b2) with a title and a
    /// Submit button that submits the drawn question.</summary>
    public static (Slide Slide, IModelCommand Command) CreateDrawSlide(
        Scene scene, QuestionBank bank, int count, int index = -1,
        SlideLayoutMode mode = SlideLayoutMode.Fixed)
    {
        if (mode == SlideLayoutMode.Responsive)
        {
            // I21: the draw slide is responsive too. The title fills and hugs;
            // Submit sits in the standard submit row.
            var rs = Slide.CreateResponsive("Draw from " + bank.Name);
            // The draw settings go on the slide before it is inserted, so the insert command
            // carries them with it.
            rs.Draw = new DrawSettings { BankId = bank.Id, Count = count };
            var title = new TextBoxObject
            {
                Name = "Title",
                Text = RichText.FromPlain(bank.Name, 32, bold: true)
            };
            ResponsiveQuestionLayout.FillAndHug(title);
            var (row, submit) = ResponsiveQuestionLayout.SubmitRow();
            rs.ResponsiveRoot.Children.Add(title);
            rs.ResponsiveRoot.Children.Add(row);
            // The trigger links the button by its id, so the submit button must keep the id it was
            // created with.
            rs.BaseLayer.Triggers.Add(Trigger.Create(new SubmitInteractionAction(),
                new ClickEvent { ObjectId = submit.Id }));
            return (rs, new InsertItemCommand<Slide>(scene.Slides, rs, index, "Add draw slide"));
        }
        var slide = Slide.CreateFixed("Draw from " + bank.Name);
        slide.Draw = new DrawSettings { BankId = bank.Id, Count = count };
        slide.BaseLayer.Objects.Add(new TextBoxObject
        {
            Name = "Title", X = 80, Y = 30, Width = 1120, Height = 60,
            Text = RichText.FromPlain(bank.Name, 32, bold: true)
        });
        // Fixed coordinates put the button in the lower right. A width of 200 at x 980 ends at
        // 1180, lining up with the title, which spans 80 to 1200.
        var submitButton = SubmitButton(x: 980, y: 600);
        slide.BaseLayer.Objects.Add(submitButton);
        slide.BaseLayer.Triggers.Add(Trigger.Create(new SubmitInteractionAction(), new ClickEvent { ObjectId = submitButton.Id }));
        return (slide, new InsertItemCommand<Slide>(scene.Slides, slide, index, "Add draw slide"));
    }

    /// <summary>A submit button with Hover and Down states.</summary>
    public static ButtonObject SubmitButton(double x, double y)
    {
        var b = ObjectKinds.Create<ButtonObject>("Submit Button");
        b.X = x;
        b.Y = y;
        b.Width = 200;
        b.Text = RichText.FromPlain("Submit", 18, bold: true, color: "#FFFFFF",
            align: TextAlign.Center, verticalAlign: VerticalTextAlign.Middle);
        b.States.Add(new ObjectState { Name = "Hover", Props = { Opacity = 0.9 } });
        // Down state only changes the fill, and Hover only changes the opacity. Every other
        // property comes from the base button.
        b.States.Add(new ObjectState { Name = "Down", Props = { Fill = "#1E40AF" } });
        b.Accessibility.AltText = "Submit";
        return b;
    }
}
