using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Player;

/// <summary>The frame's play/pause over the slide's timeline, lightbox layers, captions at the top, the course's own words
/// in the quiz and the learner's time-limit choice, published to the web folder and played in headless Chromium.</summary>
public sealed class FrameTimePlayerTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("nortaro-frametime-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>Scenario helpers: the player's state, an object's element by id, and going to a slide.</summary>
    private const string Helpers = """
        var P = function () { return w().NortaRoPlayer.state; };
        var obj = function (id) { return d().querySelector('[data-id="' + id + '"]'); };
        var go = function (id) { w().NortaRoPlayer.goToSlide(id); };
        """;

    /// <summary>
    /// The scenario runs after Helpers, so it can use P, obj and go. The 20 s default budget must
    /// cover every wait in the scenario.
    /// </summary>
    private string Play(Project project, string scenario, int budgetMs = 20_000) =>
        PlayerBrowser.Run(PlayerBrowser.Publish(project, _dir), Helpers + scenario, budgetMs: budgetMs);

    private static (Slide Slide, QuizQuestionObject Question) AddQuestion(Project project)
    {
        // The new slide and question join the scene only when the returned command is executed.
        var (slide, question, command) = QuestionSlideGenerator.CreateQuestionSlide(project.Scenes[0], QuestionType.MultipleChoice, -1, project);
        command.Execute();
        return (slide, question);
    }

    [Fact]
    public void Pause_holds_the_slides_timeline_and_play_runs_it_on()
    {
        var project = Project.CreateNew("Play pause");
        project.Player.ShowPlayPause = true;
        var slide = project.Scenes[0].Slides[0];
        slide.BaseLayer.Duration = 10;
        var late = new ShapeObject { Name = "Late", X = 100, Y = 200, Width = 100, Height = 100, Fill = "#3366cc" };
        // The shape is off until 2 s into the timeline and then shown to the end.
        late.Timeline.Spans = [TimelineSpan.ToEnd(2)];
        slide.BaseLayer.Objects.Add(late);

        // Pausing right away holds the timeline near 0. One second after play resumes it is at
        // about 1 s, still before 2 s, so the shape is off. At about 2.5 s it is past 2 s, so the
        // shape is on.
        var log = Play(project, $$"""
            var off = function () { return obj('{{late.Id}}').classList.contains('cf-anim-off'); };
            d().querySelector('.cf-playpause').click();
            return after(3000, function () { log('paused at 3.5s: ' + off()); d().querySelector('.cf-playpause').click(); })
              .then(function () { return after(1000, function () { log('playing 1s later: ' + off()); }); })
              .then(function () { return after(1500, function () { log('playing 2.5s later: ' + off()); }); });
            """);

        Assert.Contains("paused at 3.5s: true", log);
        Assert.Contains("playing 1s later: true", log);
        Assert.Contains("playing 2.5s later: false", log);
    }

    [Fact]
    public void A_lightbox_slide_shows_its_layers_from_its_own_triggers()
    {
        var project = Project.CreateNew("Lightbox layers");
        var first = project.Scenes[0].Slides[0];
        var help = Slide.CreateFixed("Help");
        project.Scenes[0].Slides.Add(help);
        var open = FrameAccessibilityPlayerTests.Button(first.BaseLayer, "Open", 40);
        first.BaseLayer.Triggers.Add(Trigger.Create(new LightboxSlideAction { SlideId = help.Id }, new ClickEvent { ObjectId = open.Id }));
        var more = FrameAccessibilityPlayerTests.Button(help.BaseLayer, "More", 40);
        var detail = new Layer { Name = "Detail" };
        detail.Objects.Add(new TextBoxObject { Name = "Detail text", X = 40, Y = 200, Width = 400, Height = 60, Text = RichText.FromPlain("The details", 20) });
        var back = FrameAccessibilityPlayerTests.Button(detail, "Back", 300);
        help.Layers.Add(detail);
        // The Help slide's own triggers must run while it is shown as a lightbox, because the
        // layer is looked up inside .cf-lightbox.
        help.BaseLayer.Triggers.Add(Trigger.Create(new ShowLayerAction { LayerId = detail.Id }, new ClickEvent { ObjectId = more.Id }));
        // A HideLayerAction with no LayerId, on the Detail layer's own trigger, is expected to
        // hide that layer.
        detail.Triggers.Add(Trigger.Create(new HideLayerAction(), new ClickEvent { ObjectId = back.Id }));

        var log = Play(project, $$"""
            var layer = function () { var l = d().querySelector('.cf-lightbox [data-layer-id="{{detail.Id}}"]'); return l ? (l.hidden ? 'hidden' : 'shown: ' + l.textContent) : 'missing'; };
            obj('{{open.Id}}').click();
            log('opened: ' + layer());
            obj('{{more.Id}}').click();
            log('after More: ' + layer());
            obj('{{back.Id}}').click();
            log('after Back: ' + layer());
            """);

        Assert.Contains("opened: hidden", log);
        Assert.Contains("after More: shown: The details", log);
        Assert.Contains("after Back: hidden", log);
    }

    [Fact]
    public void Captions_at_the_top_apply_to_a_video_in_a_lightbox()
    {
        var project = Project.CreateNew("Captions");
        project.Player.CaptionPosition = CaptionPosition.Top;
        var first = project.Scenes[0].Slides[0];
        var clip = Slide.CreateFixed("Clip");
        project.Scenes[0].Slides.Add(clip);
        var open = FrameAccessibilityPlayerTests.Button(first.BaseLayer, "Open", 40);
        first.BaseLayer.Triggers.Add(Trigger.Create(new LightboxSlideAction { SlideId = clip.Id }, new ClickEvent { ObjectId = open.Id }));
        var video = new VideoObject { Name = "Video", X = 40, Y = 100, Width = 320, Height = 180, AutoPlay = false };
        var track = new CaptionTrack { Language = "en", Label = "English" };
        track.Cues.Add(new CaptionCue { Start = 0, End = 2, Text = "Hello there" });
        video.CaptionTracks.Add(track);
        clip.BaseLayer.Objects.Add(video);

        var log = Play(project, $$"""
            obj('{{open.Id}}').click();
            var cues = d().querySelector('.cf-lightbox video').textTracks[0].cues;
            log('line: ' + cues[0].line);
            """);

        // A cue line of 0 puts the caption on the first line from the top of the video.
        Assert.Contains("line: 0", log);
    }

    [Fact]
    public void Quiz_review_and_time_warning_read_the_courses_labels()
    {
        var project = Project.CreateNew("Labels");
        var (slide, q) = AddQuestion(project);
        var results = Slide.CreateFixed("Results");
        project.Scenes[0].Slides.Add(results);
        project.Quiz.ResultSlideId = results.Id;
        var review = FrameAccessibilityPlayerTests.Button(results.BaseLayer, "Review", 40);
        results.BaseLayer.Triggers.Add(Trigger.Create(new ReviewQuizAction(), new ClickEvent { ObjectId = review.Id }));
        project.Quiz.ExtendTimeAllowed = true;
        q.TimeLimitSeconds = 30;
        var labels = project.Player.Labels;
        labels["resultsIncorrect"] = "Falsch";
        labels["resultsAnswer"] = "Ihre Antwort";
        labels["resultsCorrectAnswer"] = "Richtige Antwort";
        labels["reviewAttempts"] = "Versuche";
        labels["timeWarn"] = "Die Zeit ist fast um.";
        labels["timeExtend"] = "Mehr Zeit";
        var right = q.Choices.First(c => c.IsCorrect);
        var wrong = q.Choices.First(c => !c.IsCorrect);

        // About 10 s into the 30 s limit the warning reads "0:20 left". Only the course's labels
        // are replaced, while parts such as "Not now" and "Attempt 1" keep their default wording.
        var log = Play(project, $$"""
            go('{{slide.Id}}');
            return after(11000, function () {
              log('warning: ' + d().querySelector('.cf-time-warning').textContent);
              obj('{{wrong.ObjectId}}').querySelector('span').click();
              var t = [].concat.apply([], P().slide.layers.map(function (l) { return l.triggers || []; })).filter(function (t) { return t.action.type === 'submitInteraction'; })[0];
              obj(t.event.objectId).click();
              go('{{results.Id}}');
              obj('{{review.Id}}').click();
            }).then(function () { return after(300, function () {
              log('note: ' + [].map.call(d().querySelectorAll('.cf-review p'), function (p) { return p.textContent; }).join(' | '));
            }); });
            """);

        Assert.Contains("warning: Die Zeit ist fast um.0:20 left. Do you need more time?Mehr ZeitNot now", log);
        Assert.Contains($"note: Falsch | Ihre Antwort: {wrong.Text} | Richtige Antwort: {right.Text} | Versuche | Attempt 1: {wrong.Text}", log);
    }

    [Fact]
    public void The_learner_makes_time_limits_longer_or_turns_them_off_in_the_display_panel()
    {
        var project = Project.CreateNew("Time choice");
        AddQuestion(project);
        project.Quiz.TimerEnabled = true;
        project.Quiz.TimeLimitSeconds = 60;
        project.Quiz.TimerStart = QuizTimerStart.CourseStart;
        project.Quiz.LearnerCanAdjustTime = true;

        // The waits add up to about 61 s, so the 80 s budget replaces the 20 s default.
        var log = Play(project, """
            var pick = function (value) { var s = d().querySelector('.cf-panel-display .cf-display-time'); s.value = value; s.dispatchEvent(new Event('change')); };
            var timer = function () { return d().querySelector('.cf-quiz-timer').textContent; };
            d().querySelector('.cf-panel-toggle[data-panel="display"]').click();
            log('choices: ' + [].map.call(d().querySelectorAll('.cf-display-time option'), function (o) { return o.textContent; }).join(', '));
            pick('longer');
            return after(500, function () { log('longer: ' + timer()); pick('off'); })
              .then(function () { return after(500, function () { log('off: ' + timer()); }); })
              .then(function () { return after(60000, function () { log('after a minute: ' + P().quiz.timedOut + ', ' + timer()); }); });
            """, budgetMs: 80_000);

        Assert.Contains("choices: As set, Ten times longer, Off", log);
        // Ten times 60 s is 600 s, or 10:00, so about half a second after choosing "longer" the
        // timer shows 9:5x.
        Assert.Matches(@"longer: 9:5\d", log);
        Assert.Contains("off: No time limit", log);
        // A minute later the original 60 s limit has passed, but with the limit off the quiz has
        // not timed out.
        Assert.Contains("after a minute: false, No time limit", log);
    }
}
