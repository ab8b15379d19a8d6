using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Publish;
using Xunit;

namespace NortaRo.Tests.Player;

/// <summary>The course's own labels where the player shows them, in a SCORM course played in headless Chromium: the
/// quiz countdown, the printed results, the review of attempts and a retry with no attempts left.</summary>
public sealed class LabelPlayerTests : IDisposable
{
    /// <summary>
    /// Each test gets its own temporary folder for the published course, and Dispose removes it
    /// with everything inside.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("nortaro-labels-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>
    /// Unlike the shared helper in the lightbox tests, this one also adds a click trigger that runs
    /// the given action.
    /// </summary>
    private static ButtonObject Button(Layer layer, string name, double x, TriggerAction action)
    {
        var b = new ButtonObject { Name = name, X = x, Y = 400, Width = 100, Height = 40 };
        layer.Objects.Add(b);
        layer.Triggers.Add(Trigger.Create(action, new ClickEvent { ObjectId = b.Id }));
        return b;
    }

    [Fact]
    public void The_courses_labels_show_at_the_timer_the_printed_results_the_review_and_a_retry()
    {
        var project = Project.CreateNew("Labels");
        var start = project.Scenes[0].Slides[0];
        var (slide, q, command) = QuestionSlideGenerator.CreateQuestionSlide(project.Scenes[0], QuestionType.MultipleChoice, -1, project);
        // The generator returns a command, and the test executes it before it uses the question
        // slide.
        command.Execute();
        var results = Slide.CreateFixed("Results");
        project.Scenes[0].Slides.Add(results);
        project.Quiz.ResultSlideId = results.Id;
        project.Quiz.Attempts = 2;
        project.Quiz.TimerEnabled = true;
        project.Quiz.TimerStart = QuizTimerStart.CourseStart;
        var print = Button(start.BaseLayer, "Print", 40, new PrintResultsAction { IncludeQuestions = true });
        var review = Button(results.BaseLayer, "Review", 40, new ReviewQuizAction());
        var retry = Button(results.BaseLayer, "Retry", 200, new RetryQuizAction());
        // Most labels become their key in angle brackets, so each can be spotted where it shows.
        // The two review labels keep placeholders so the asserts can read the numbers filled in:
        // "Q{0}T{1}" becomes "Q1T1".
        foreach (var key in new[] { "noAttemptsLeft", "timeLeft", "resultsLearner", "resultsDate", "resultsPassMark", "resultsStatus",
                     "resultsQuestion", "resultsOutcome", "resultsInProgress", "reviewTry", "reviewQuizTry", "reviewNoAnswer" })
            project.Player.Labels[key] = key == "reviewTry" ? "T{0}" : key == "reviewQuizTry" ? "Q{0}T{1}" : "<" + key + ">";
        // A wrong answer keeps the score at 0 and leaves an attempt for the review to list.
        var wrong = q.Choices.First(c => !c.IsCorrect);
        // This is the SCORM 2004 API object. Every call succeeds, and GetValue answers only
        // cmi.learner_name, with Ada, which the printed results show.
        const string Lms = """
            window.API_1484_11 = { Initialize: function () { return 'true'; }, Commit: function () { return 'true'; }, Terminate: function () { return 'true'; },
              GetValue: function (k) { return k === 'cmi.learner_name' ? 'Ada' : ''; }, SetValue: function () { return 'true'; }, GetLastError: function () { return '0'; } };
            """;

        // With Attempts = 2, the first retry starts the second try and the second retry is refused
        // with the noAttemptsLeft notice.
        var log = PlayerBrowser.Run(PlayerBrowser.Publish(project, _dir, PublishTarget.Scorm2004), QuizPlayerTests.Helpers + $$"""
            var note = function () { return [].map.call(d().querySelectorAll('.cf-review p'), function (p) { return p.textContent; }).join(' | '); };
            log('timer: ' + w().getComputedStyle(d().querySelector('.cf-quiz-timer'), '::before').content);
            obj('{{print.Id}}').click();
            log('printed: ' + [].map.call(d().querySelectorAll('.cf-print p, .cf-print th'), function (p) { return p.textContent; }).join(' | '));
            go('{{slide.Id}}');
            return after(300, function () { pick('{{wrong.ObjectId}}'); submit(); go('{{results.Id}}'); obj('{{review.Id}}').click(); })
            .then(function () { return after(300, function () { log('first: ' + note()); go('{{results.Id}}'); obj('{{retry.Id}}').click(); go('{{results.Id}}'); obj('{{review.Id}}').click(); }); })
            .then(function () { return after(300, function () { log('second: ' + note()); go('{{results.Id}}'); obj('{{retry.Id}}').click(); log('retry: ' + d().querySelector('.cf-notice').textContent); }); });
            """, Lms, budgetMs: 20_000);

        Assert.Contains("timer: \"<timeLeft> \"", log);
        // The results are printed before the quiz is answered: score 0 of 10, pass mark 80% and
        // status in progress. "Score" and "Your answer" are not overridden, so they keep the
        // player's own wording.
        Assert.Matches(@"printed: <resultsLearner>: Ada \| <resultsDate>: .+ \| Score: 0 of 10 points \(0%\) \| <resultsPassMark>: 80% \| <resultsStatus>: <resultsInProgress> \| <resultsQuestion> \| Your answer \| <resultsOutcome>", log);
        // Log lines are joined by newlines, so this match spans the end of the first review and
        // the start of the second, where the new try is not yet answered.
        Assert.Contains($"| Your attempts | T1: {wrong.Text}\nsecond: Not answered | Your answer: <reviewNoAnswer> |", log);
        Assert.Contains($"| Your attempts | Q1T1: {wrong.Text}\nretry: <noAttemptsLeft>", log);
    }
}
