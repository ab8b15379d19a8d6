using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Player;

/// <summary>A question bank's Bank.&lt;key&gt;.* variables in a course published to the web folder and played in headless
/// Chromium: scored over the questions drawn from that bank only, in a text and in a trigger's condition.</summary>
public sealed class BankVariablePlayerTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("nortaro-bankvars-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    [Fact]
    public void Bank_variables_score_the_questions_drawn_from_their_bank_in_text_and_conditions()
    {
        var project = Project.CreateNew("Bank scores");
        project.Variables.Add(new Variable { Name = "verdict", Type = VariableType.Text, DefaultValue = VarValue.FromText("none") });
        // This question sits outside the bank. It counts toward the quiz score but never toward
        // the Bank.WorldCapitals values.
        var (own, ownQuestion, command) = QuestionSlideGenerator.CreateQuestionSlide(project.Scenes[0], QuestionType.MultipleChoice, -1, project);
        command.Execute();
        var (bank, create) = QuestionBankCommands.CreateBank(project, "World Capitals");
        create.Execute();
        foreach (var name in new[] { "Q one", "Q two", "Q three" })
        {
            var (question, add) = QuestionSlideGenerator.CreateBankQuestion(bank, QuestionType.MultipleChoice);
            question.Prompt = name;
            add.Execute();
        }
        // The draw slide picks 2 of the bank's 3 questions, so the bank is scored over two
        // questions.
        var (draw, insert) = QuestionBankCommands.CreateDrawSlide(project.Scenes[0], bank, 2);
        insert.Execute();
        var results = Slide.CreateFixed("Results");
        // The bank name "World Capitals" is addressed by the key WorldCapitals. The % after the
        // ScorePercent placeholder stays as a literal percent sign.
        results.BaseLayer.Objects.Add(new TextBoxObject { Name = "Score", X = 80, Y = 80, Width = 900, Height = 80,
            Text = RichText.FromPlain("%Bank.WorldCapitals.ScorePercent%% %Bank.WorldCapitals.QuestionsCorrect%/%Bank.WorldCapitals.QuestionsAnswered% of %Bank.WorldCapitals.ScoreMax% points %Bank.WorldCapitals.ScorePoints%", 28) });
        // The trigger fires only when the bank's percent is exactly 50, which proves the bank
        // variables can be read in conditions.
        results.BaseLayer.Triggers.Add(Trigger.Create(
            new AdjustVariableAction { VariableName = "verdict", Operation = VariableOperation.Assign, Value = ValueOperand.Literal(VarValue.FromText("half")) },
            new TimelineStartsEvent(),
            new VariableCondition { VariableName = "Bank.WorldCapitals.ScorePercent", Operator = CompareOperator.Equal, Value = ValueOperand.Literal(VarValue.FromNumber(50)) }));
        project.Scenes[0].Slides.Add(results);

        var log = PlayerBrowser.Run(PlayerBrowser.Publish(project, _dir), QuizPlayerTests.Helpers + $$"""
            var answer = function (right) {
              var c = quiz().choices.filter(function (c) { return c.correct === right; })[0];
              d().querySelector('.cf-answer input[value="' + c.id + '"]').click();
              submit();
            };
            go('{{own.Id}}');
            return after(300, function () {
              pick('{{ownQuestion.Choices.First(c => c.IsCorrect).ObjectId}}');
              submit();
              var drawn = P().story.slides.filter(function (s) { return s.drawOf === '{{draw.Id}}'; });
              go(drawn[0].id); answer(true);
              go(drawn[1].id); answer(false);
              go('{{results.Id}}');
            }).then(function () { return after(300, function () {
              log('results: ' + d().querySelector('.cf-slide').textContent.trim() + ', quiz ' + w().NortaRoPlayer.score().correct + ' correct, verdict ' + w().NortaRoPlayer.getVar('verdict'));
            }); });
            """, budgetMs: 20_000);

        // One of the two drawn questions is right, so 1/2 gives 50% and 10 of 20 points. The quiz
        // counts 2 correct because the own question is included.
        Assert.Contains("results: 50% 1/2 of 20 points 10, quiz 2 correct, verdict half", log);
    }
}
