using System.Diagnostics;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Publish;
using NortaRo.Publish.Targets;
using Xunit;

namespace NortaRo.Tests.Player;

/// <summary>A published course opened in headless Chromium (Debian's chromium, which .ci/run installs).</summary>
public sealed class WebPlayerTests : IDisposable
{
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

    private string Publish(Project project, PublishTarget target)
    {
        var output = Path.Combine(_dir, target.ToString());
        using var store = new FileAssetStore(Path.Combine(_dir, "assets-" + target));
        new HtmlPublisher().PublishAsync(project, store, new PublishOptions { OutputDirectory = output, Target = target }).GetAwaiter().GetResult();
        Assert.True(File.Exists(Path.Combine(output, "index.html")));
        return output;
    }

    /// <summary>The DOM after the page's scripts ran.</summary>
    private static string DumpDom(string file)
    {
        var start = new ProcessStartInfo("chromium")
        {
            RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
        };
        foreach (var arg in new[] { "--headless", "--no-sandbox", "--disable-gpu", "--allow-file-access-from-files", "--virtual-time-budget=10000", "--dump-dom", new Uri(file).AbsoluteUri })
            start.ArgumentList.Add(arg);
        using var chromium = Process.Start(start)!;
        chromium.ErrorDataReceived += (_, _) => { };
        chromium.BeginErrorReadLine();
        var dom = chromium.StandardOutput.ReadToEnd();
        Assert.True(chromium.WaitForExit(60_000), "Chromium did not finish.");
        return dom;
    }

    /// <summary>A page beside the course that opens it in a frame, clicks through it and writes what it saw into its own DOM.</summary>
    private static string Harness(string folder, bool withScormApi)
    {
        var page = Path.Combine(folder, "harness.html");
        File.WriteAllText(page, """
            <!DOCTYPE html><html><head><meta charset="utf-8"></head><body><pre id="log"></pre>
            <script>
            var calls = [];
            if (WITH_API) window.API = {
              LMSInitialize: function () { calls.push('LMSInitialize'); return 'true'; },
              LMSGetValue: function () { return ''; },
              LMSSetValue: function (k, v) { calls.push(k + '=' + v); return 'true'; },
              LMSCommit: function () { return 'true'; }, LMSFinish: function () { return 'true'; },
              LMSGetLastError: function () { return '0'; }, LMSGetErrorString: function () { return ''; }, LMSGetDiagnostic: function () { return ''; }
            };
            function log(s) { document.getElementById('log').textContent += s + '\n'; }
            function after(ms, fn) { return new Promise(function (r) { setTimeout(function () { fn(); r(); }, ms); }); }
            var frame = document.createElement('iframe');
            frame.style.width = '1280px'; frame.style.height = '800px';
            frame.src = 'index.html';
            document.body.appendChild(frame);
            frame.onload = function () {
              var d = function () { return frame.contentDocument; };
              var slideName = function () { return d().querySelector('.cf-slide').getAttribute('aria-label'); };
              after(500, function () { log('first: ' + slideName()); d().querySelector('[data-kind="button"]').click(); })
              .then(function () { return after(500, function () {
                log('second: ' + slideName());
                var four = Array.prototype.find.call(d().querySelectorAll('.cf-answer'), function (l) { return l.textContent.trim() === '4'; });
                four.querySelector('input').click();
                d().querySelector('.cf-submit-answer').click();
              }); })
              .then(function () { return after(500, function () {
                log('outcome: ' + d().querySelector('.cf-question').getAttribute('data-outcome'));
                log('score: ' + frame.contentWindow.NortaRoPlayer.score().percent);
                log('lms: ' + calls.join(' | '));
              }); });
            };
            </script></body></html>
            """.Replace("WITH_API", withScormApi ? "true" : "false"));
        return page;
    }

    [Fact]
    public void A_published_course_shows_its_first_slide()
    {
        var output = Publish(Course(), PublishTarget.Web);

        var dom = DumpDom(Path.Combine(output, "index.html"));

        Assert.Contains("Welcome to the NortaRo course", dom);
        Assert.Contains("class=\"cf-slide\"", dom);
        Assert.DoesNotContain("What is 2 + 2?", dom);
    }

    [Fact]
    public void The_button_goes_to_the_question_which_is_scored()
    {
        var output = Publish(Course(), PublishTarget.Web);

        var dom = DumpDom(Harness(output, withScormApi: false));

        Assert.Contains("first: Slide 1", dom);
        Assert.Contains("second: Question", dom);
        Assert.Contains("outcome: correct", dom);
        Assert.Contains("score: 100", dom);
    }

    [Fact]
    public void A_scorm_12_package_reports_its_score_to_the_lms()
    {
        var output = Publish(Course(), PublishTarget.Scorm12);

        var dom = DumpDom(Harness(output, withScormApi: true));

        Assert.Contains("LMSInitialize", dom);
        Assert.Contains("cmi.core.score.raw=100", dom);
        Assert.Contains("cmi.core.lesson_status=incomplete", dom);
    }
}
