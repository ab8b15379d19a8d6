/*
 * Exercises quiz authoring from start to finish: generating question slides, rebuilding or moving
 * their answer and media objects, checking questions and banks for problems, scoring single
 * questions and whole quizzes, and renaming score tags. Most tests run their edits as commands
 * through a ProjectDocument, so a later Undo can confirm that each step can be taken back. The
 * async tests also save with SaveAsync and load the file again to compare what was stored.
 */
using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;
using NortaRo.Core.Validation;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Jobs 36-38: question slides, results and question banks.</summary>
public sealed class QuizJobTests : CoreTestFiles
{
    [Fact]
    public async Task QuestionSlideGeneratedScoredAndSaved()
    {
        using var doc = ProjectDocument.CreateNew();
        var scene = doc.Project.Scenes[0];
        // Index -1 is passed as the insert position, and after saving the question is read from
        // the scene's last slide, so the new slide ends up at the end.
        var (slide, q, command) = QuestionSlideGenerator.CreateQuestionSlide(scene, QuestionType.MultipleChoice, -1, doc.Project, SlideLayoutMode.Fixed);
        doc.Execute(command);
        Assert.Contains(slide, scene.Slides);
        Assert.Same(q, slide.AllObjects().OfType<QuizQuestionObject>().Single());
        Assert.Contains(slide.AllTriggers(), t => t.Action is SubmitInteractionAction);
        Assert.DoesNotContain(QuestionValidator.Check(q, doc.Project), i => i.Severity == IssueSeverity.Error);

        var right = q.Choices.First(c => c.IsCorrect);
        var wrong = q.Choices.First(c => !c.IsCorrect);
        Assert.True(Scoring.ScoreQuestion(q, [right.Id]).Correct);
        var miss = Scoring.ScoreQuestion(q, [wrong.Id]);
        // A wrong pick scores the question's IncorrectPoints rather than a fixed zero, so the
        // expected pair reads that value from the question itself.
        Assert.Equal((false, q.IncorrectPoints), (miss.Correct, miss.Points));

        var path = PathOf("quiz.cfproj");
        await doc.SaveAsync(path);
        var saved = ProjectFile.Load(path).Project.Scenes[0].Slides[^1].AllObjects().OfType<QuizQuestionObject>().Single();
        // Choices are compared in order as text and correctness pairs only, so ids play no part in
        // the comparison.
        Assert.Equal(q.Choices.Select(c => (c.Text, c.IsCorrect)), saved.Choices.Select(c => (c.Text, c.IsCorrect)));

        // One undo removes the whole generated slide, so the slide, the question and its submit
        // trigger were added as a single step.
        Assert.True(doc.Undo.Undo());
        Assert.DoesNotContain(slide, scene.Slides);
    }

    [Theory]
    [InlineData(SlideLayoutMode.Fixed)]
    [InlineData(SlideLayoutMode.Responsive)]
    public void RegeneratingPutsBackADeletedAnswerObject(SlideLayoutMode mode)
    {
        using var doc = ProjectDocument.CreateNew();
        var (slide, q, command) = QuestionSlideGenerator.CreateQuestionSlide(doc.Project.Scenes[0], QuestionType.MatchingDropDown, -1, doc.Project, mode);
        doc.Execute(command);
        var parts = AnswerObjects.Owned(slide, q).ToList();
        var dropdown = parts.OfType<DropdownObject>().Last();
        // FindList locates whichever object list holds the dropdown, so the same removal works for
        // both layout modes the theory runs.
        doc.Execute(new RemoveItemCommand<SlideObject>(ChoiceObjects.FindList(slide, dropdown)!, dropdown, "Delete"));

        // Regenerate must bring back as many answer objects as before, and the restored last
        // dropdown must be tied to the same item id as the deleted one.
        doc.Execute(QuestionSlideGenerator.Regenerate(slide, q, doc.Project)!);
        var again = AnswerObjects.Owned(slide, q).ToList();
        Assert.Equal(parts.Count, again.Count);
        Assert.Equal(dropdown.AnswerOf!.ItemId, again.OfType<DropdownObject>().Last().AnswerOf!.ItemId);
    }

    [Fact]
    public void ReplacingMediaThatSitsBeforeTheQuestionKeepsItsPlace()
    {
        using var doc = ProjectDocument.CreateNew();
        var (slide, q, command) = QuestionSlideGenerator.CreateQuestionSlide(doc.Project.Scenes[0], QuestionType.MultipleChoice, -1, doc.Project, SlideLayoutMode.Responsive);
        doc.Execute(command);
        var row = slide.ResponsiveRoot!.Children;
        doc.Execute(QuestionCommands.SetQuestionMedia(slide, q, new Asset { Id = "one", PixelWidth = 400, PixelHeight = 300 }, doc.Project)!);
        // The media object is found again by the id that the question records in MediaObjectId.
        var old = row.Single(o => o.Id == q.MediaObjectId);
        doc.Execute(new RemoveItemCommand<SlideObject>(row, old, "Move"));
        doc.Execute(new InsertItemCommand<SlideObject>(row, old, row.IndexOf(q)));

        // A second asset replaces the first; the media object is then looked up again through
        // MediaObjectId, because the question may now point to a different object.
        doc.Execute(QuestionCommands.SetQuestionMedia(slide, q, new Asset { Id = "two", PixelWidth = 400, PixelHeight = 300 }, doc.Project)!);

        Assert.Equal(row.IndexOf(q) + 1, row.IndexOf(row.Single(o => o.Id == q.MediaObjectId)));
    }

    [Fact]
    public void QuestionsWithoutACorrectAnswerAreReported()
    {
        var q = QuestionTypes.CreateDefault(QuestionTypes.Info(QuestionType.MultipleChoice));
        // With every IsCorrect flag cleared, no answer can be right. Check is called here without
        // a project.
        foreach (var c in q.Choices) c.IsCorrect = false;
        Assert.Contains(QuestionValidator.Check(q), i => i.Message.Contains("no correct answer"));
    }

    [Fact]
    public void PartialCreditCountsCorrectPicksLessMistakes()
    {
        var q = QuestionTypes.CreateDefault(QuestionTypes.Info(QuestionType.MultipleResponse));
        q.Points = 10;
        q.PartialCredit = true;
        q.Choices.Clear();
        foreach (var (text, correct) in new[] { ("A", true), ("B", true), ("C", false), ("D", false) })
            q.Choices.Add(new QuizChoice { Text = text, IsCorrect = correct });
        var ids = q.Choices.Select(c => c.Id).ToList();
        // There are 10 points and 2 correct choices out of 4, so each correct pick is worth 5 and
        // each wrong pick cancels one. One correct pick gives 5, one correct plus one wrong gives
        // 0, and both correct picks give the full 10.
        Assert.Equal(5, Scoring.ScoreQuestion(q, [ids[0]]).Points);
        Assert.Equal(0, Scoring.ScoreQuestion(q, [ids[0], ids[2]]).Points);
        Assert.Equal(10, Scoring.ScoreQuestion(q, [ids[0], ids[1]]).Points);
    }

    [Fact]
    public void ResultSlideLinksAndTheQuizPassesAtItsThreshold()
    {
        using var doc = ProjectDocument.CreateNew();
        var project = doc.Project;
        project.Quiz.PassingPercent = 75;
        var results = ResultSlideTemplate.AddTo(project, project.Scenes[0]);
        Assert.Equal(results.Id, project.Quiz.ResultSlideId);
        Assert.Contains(results.AllTriggers(), t => t.Action is RetryQuizAction);

        // Local helper: the id is built from the points, the question counts as correct when its
        // points reach the maximum, and viewed defaults to true.
        QuestionResult R(double points, double max, bool viewed = true) => new("q" + points, viewed, true, points >= max, points, max);
        var result = Scoring.ComputeResult([R(2, 2), R(1, 2)], project.Quiz);
        // 2 of 2 plus 1 of 2 gives 3 of 4 points, or 75 percent. That equals the PassingPercent
        // set above, so a score exactly at the threshold passes.
        Assert.Equal((3.0, 4.0, 75.0, true), (result.ScorePoints, result.MaxPoints, result.ScorePercent, result.Passed));

        // Only viewed questions count when the quiz says so; rounding up lifts 66.67 to 67.
        project.Quiz.OnlyScoreViewed = true;
        // The unviewed 0-of-2 question is dropped, leaving 2 of 2 for 100 percent instead of the 2
        // of 4 that would give 50.
        Assert.Equal(100, Scoring.ComputeResult([R(2, 2), R(0, 2, viewed: false)], project.Quiz).ScorePercent);
        // OnlyScoreViewed is reset first so that it cannot affect the rounding case.
        project.Quiz.OnlyScoreViewed = false;
        project.Quiz.RoundUp = true;
        Assert.Equal(67, Scoring.ComputeResult([R(2, 3)], project.Quiz).ScorePercent);
        Assert.True(Scoring.CanAttempt(1, 0));
        Assert.False(Scoring.CanAttempt(2, 2));
    }

    [Fact]
    public void RenamingATagRewritesTheRetryInAnElseIfBranch()
    {
        using var doc = ProjectDocument.CreateNew();
        // The retry sits only inside an else-if branch, so the rename has to reach past a
        // trigger's main actions to find it.
        var trigger = new Trigger { ElseIfs = [new ElseIfBranch { Actions = [new RetryQuizAction { Tag = "math" }] }] };
        doc.Project.Scenes[0].Slides[0].BaseLayer.Triggers.Add(trigger);

        // The rename goes through the document's command history, so a single undo must also put
        // the old tag back.
        doc.Execute(ScoreRowRenames.RenameTag(doc.Project, "math", "algebra")!);
        Assert.Equal("algebra", ((RetryQuizAction)trigger.ElseIfs[0].Actions[0]).Tag);
        Assert.True(doc.Undo.Undo());
        Assert.Equal("math", ((RetryQuizAction)trigger.ElseIfs[0].Actions[0]).Tag);
    }

    [Fact]
    public async Task BankWithADrawSlideSavesAndIsChecked()
    {
        using var doc = ProjectDocument.CreateNew();
        var project = doc.Project;
        var (bank, create) = QuestionBankCommands.CreateBank(project, "Safety");
        doc.Execute(create);
        // The draw slide asks for 2 questions from a bank that has none yet, and CheckBanks
        // reports that bank as empty.
        var (draw, drawCommand) = QuestionBankCommands.CreateDrawSlide(project.Scenes[0], bank, 2);
        doc.Execute(drawCommand);
        Assert.Contains(QuestionValidator.CheckBanks(project), i => i.Message.Contains("is empty"));

        // The question is added to the bank rather than to a scene, and once it is there the
        // empty-bank issue goes away.
        var (q, add) = QuestionSlideGenerator.CreateBankQuestion(bank, QuestionType.TrueFalse);
        doc.Execute(add);
        Assert.Contains(q, bank.AllQuestions());
        Assert.DoesNotContain(QuestionValidator.CheckBanks(project), i => i.Message.Contains("is empty"));

        var path = PathOf("bank.cfproj");
        await doc.SaveAsync(path);
        var saved = ProjectFile.Load(path).Project;
        var savedBank = Assert.Single(saved.Banks);
        Assert.Equal("Safety", savedBank.Name);
        Assert.Single(savedBank.AllQuestions());
        // The draw slide is read back as the scene's last slide and must keep both the bank id and
        // the count of 2.
        Assert.Equal((savedBank.Id, 2), (saved.Scenes[0].Slides[^1].Draw!.BankId, saved.Scenes[0].Slides[^1].Draw!.Count));

        // Only the most recent step, adding the question, is undone here.
        Assert.True(doc.Undo.Undo());
        Assert.Empty(bank.AllQuestions());
    }
}
