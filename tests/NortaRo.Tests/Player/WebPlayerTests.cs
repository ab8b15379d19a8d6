using NortaRo.Core.Model;
using NortaRo.Publish;
using NortaRo.Publish.Targets;
using Xunit;

namespace NortaRo.Tests.Player;

/// <summary>A published course opened in headless Chromium (Debian's chromium, which .ci/run installs).</summary>
public sealed class WebPlayerTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test publishes into its own temporary folder,
    /// removed with everything in it by Dispose.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("nortaro-player-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>Two slides: a text and a button whose trigger goes to the next slide, then a question.</summary>
    private static Project Course()
    {
        var project = Project.CreateNew("Player test");
        var first = project.Scenes[0].Slides[0];
        first.BaseLayer.Objects.Add(new TextBoxObject { Name = "Welcome", X = 80, Y = 80, Width = 800, Height = 80, Text = RichText.FromPlain("Welcome to the NortaRo course", 32) });
        var button = new ButtonObject { Name = "Continue", X = 80, Y = 300, Width = 220, Height = 60, Text = RichText.FromPlain("Continue", 20) };
        first.BaseLayer.Objects.Add(button);
        first.BaseLayer.Triggers.Add(Trigger.Create(new NextSlideAction(), new ClickEvent { ObjectId = button.Id }));
        var second = Slide.CreateFixed("Question");
        second.BaseLayer.Objects.Add(new QuizQuestionObject
        {
            Name = "Sum", X = 80, Y = 60, Width = 900, Height = 500, QuestionType = QuestionType.MultipleChoice, Prompt = "What is 2 + 2?",
            Choices = { new QuizChoice { Text = "3" }, new QuizChoice { Text = "4", IsCorrect = true } },
        });
        project.Scenes[0].Slides.Add(second);
        return project;
    }

    private string Publish(Project project, PublishTarget target) => PlayerBrowser.Publish(project, _dir, target);

    /// <summary>Clicks through the course in a frame and logs what it saw.</summary>
    private static string Play(string folder, bool withScormApi) => PlayerBrowser.Run(folder, """
          log('first: ' + d().querySelector('.cf-slide').getAttribute('aria-label'));
          d().querySelector('[data-kind="button"]').click();
          return after(500, function () {
            log('second: ' + d().querySelector('.cf-slide').getAttribute('aria-label'));
            var four = Array.prototype.find.call(d().querySelectorAll('.cf-answer'), function (l) { return l.textContent.trim() === '4'; });
            four.querySelector('input').click();
            d().querySelector('.cf-submit-answer').click();
          }).then(function () { return after(500, function () {
            log('outcome: ' + d().querySelector('.cf-question').getAttribute('data-outcome'));
            log('score: ' + w().NortaRoPlayer.score().percent);
            log('lms: ' + calls.join(' | '));
          }); });
        """, withScormApi ? ScormApi : "var calls = [];");

    private const string ScormApi = """
        var calls = [];
        window.API = {
          LMSInitialize: function () { calls.push('LMSInitialize'); return 'true'; },
          LMSGetValue: function () { return ''; },
          LMSSetValue: function (k, v) { calls.push(k + '=' + v); return 'true'; },
          LMSCommit: function () { return 'true'; }, LMSFinish: function () { return 'true'; },
          LMSGetLastError: function () { return '0'; }, LMSGetErrorString: function () { return ''; }, LMSGetDiagnostic: function () { return ''; }
        };
        """;

    [Fact]
    public void A_published_course_shows_its_first_slide()
    {
        var output = Publish(Course(), PublishTarget.Web);

        // Only the slide being shown is rendered, so the question on the second slide must not be
        // in the page yet.
        var dom = PlayerBrowser.DumpDom(Path.Combine(output, "index.html"));

        Assert.Contains("Welcome to the NortaRo course", dom);
        Assert.Contains("class=\"cf-slide\"", dom);
        Assert.DoesNotContain("What is 2 + 2?", dom);
    }

    [Fact]
    public void The_button_goes_to_the_question_which_is_scored()
    {
        var output = Publish(Course(), PublishTarget.Web);

        // Play clicks the button, waits 500 ms, picks the choice "4" and submits, then waits
        // another 500 ms before logging the slide labels, outcome, score and LMS calls.
        var dom = Play(output, withScormApi: false);

        // The first slide was never named, so its label is the name the new project gave it.
        Assert.Contains("first: Slide 1", dom);
        Assert.Contains("second: Question", dom);
        Assert.Contains("outcome: correct", dom);
        Assert.Contains("score: 100", dom);
    }

    [Fact]
    public void A_scorm_12_package_reports_its_score_to_the_lms()
    {
        var output = Publish(Course(), PublishTarget.Scorm12);

        var dom = Play(output, withScormApi: true);

        Assert.Contains("LMSInitialize", dom);
        Assert.Contains("cmi.core.score.raw=100", dom);
        // The full score is reported while the lesson status stays incomplete; the test pins both
        // values.
        Assert.Contains("cmi.core.lesson_status=incomplete", dom);
    }
}
