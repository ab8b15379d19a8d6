using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Publish;
using NortaRo.Publish.Review;
using NortaRo.Publish.Targets;
using Xunit;

namespace NortaRo.Tests.Player;

/// <summary>The player's frame, its LMS reporting and the review package, published and played in headless Chromium.</summary>
public sealed class FramePlayerTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test publishes into its own temporary
    /// folder, and Dispose removes the folder with everything published into it.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("nortaro-frame-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>Three slides, each with a line of text naming it.</summary>
    private static Project Course()
    {
        var project = Project.CreateNew("Frame test");
        var scene = project.Scenes[0];
        scene.Slides[0].Name = "Intro";
        scene.Slides.Add(Slide.CreateFixed("Details"));
        scene.Slides.Add(Slide.CreateFixed("End"));
        foreach (var slide in scene.Slides)
            slide.BaseLayer.Objects.Add(new TextBoxObject { Name = "Text", X = 80, Y = 80, Width = 800, Height = 80, Text = RichText.FromPlain("This is " + slide.Name, 28) });
        return project;
    }

    /// <summary>
    /// Reads the current slide's aria-label, which carries the slide name. The tests compare it
    /// with names such as "End" to tell which slide is on screen.
    /// </summary>
    private const string Shown = "d().querySelector('.cf-slide').getAttribute('aria-label')";

    [Fact]
    public void A_custom_menu_lists_its_headings_and_slides_and_jumps_to_them()
    {
        var project = Course();
        var slides = project.Scenes[0].Slides;
        project.Player.CustomMenu = new CourseMenu
        {
            Entries =
            {
                new MenuEntry { Title = "Start here" },
                new MenuEntry { SlideId = slides[0].Id, Level = 1 },
                new MenuEntry { Title = "Going further" },
                new MenuEntry { SlideId = slides[2].Id, Level = 1, Title = "The very end" },
                new MenuEntry { SlideId = slides[1].Id, Level = 1 },
            },
        };
        var output = PlayerBrowser.Publish(project, _dir);

        // The $$ raw string keeps the script's single braces literal, and only {{Shown}} is filled
        // in from C#.
        var log = PlayerBrowser.Run(output, $$"""
              log('menu open: ' + !d().querySelector('.cf-menu').hidden);
              var items = Array.prototype.map.call(d().querySelectorAll('.cf-menu-heading'), function (h) {
                return h.firstChild.textContent + ': ' + Array.prototype.map.call(h.querySelectorAll('[data-slide-id]'), function (b) { return b.textContent; }).join(', ');
              });
              log('menu: ' + items.join(' | '));
              Array.prototype.find.call(d().querySelectorAll('[data-slide-id]'), function (b) { return b.textContent === 'The very end'; }).click();
              return after(300, function () { log('shown: ' + {{Shown}}); });
            """);

        Assert.Contains("menu open: true", log);
        // Entries without a SlideId become headings, and each Level 1 entry sits under the heading
        // before it. Slides follow the entry order rather than slide order, so "The very end"
        // comes before "Details". An entry's Title replaces the slide name, and an entry without
        // one falls back to the name.
        Assert.Contains("menu: Start here: Intro | Going further: The very end, Details", log);
        // The menu Title is only a label, so clicking "The very end" shows the slide named End.
        Assert.Contains("shown: End", log);
    }

    [Fact]
    public void The_glossary_resources_title_links_and_seekbar_show_and_work()
    {
        var project = Course();
        var slides = project.Scenes[0].Slides;
        project.Player.ShowGlossary = true;
        project.Glossary.Add(new GlossaryTerm { Term = "Latency", Definition = "The delay before a transfer begins." });
        project.Glossary.Add(new GlossaryTerm { Term = "Bandwidth", Definition = "How much can be sent per second." });
        project.Player.ShowResources = true;
        project.Resources.Add(new ResourceItem { Title = "Handbook", Kind = ResourceKind.Link, Url = "https://example.com/handbook" });
        project.Player.Links.Add(new PlayerLink { Title = "Summary", Kind = PlayerLinkKind.Slide, SlideId = slides[2].Id });
        project.Player.ShowSeekbar = true;
        project.Player.AllowSeeking = true;
        // With SeekViewedOnly off, the seekbar may jump to 25 s even though that part has never
        // played.
        project.Player.SeekViewedOnly = false;
        // The 30 s duration sets the seekbar maximum. The late text starts at 20 s, so it is
        // hidden at 0 and visible once the seekbar moves to 25.
        slides[0].BaseLayer.Duration = 30;
        var late = new TextBoxObject { Name = "Late", X = 80, Y = 300, Width = 600, Height = 60, Text = RichText.FromPlain("Shown at twenty seconds", 20) };
        late.Timeline.Start = 20;
        slides[0].BaseLayer.Objects.Add(late);
        var output = PlayerBrowser.Publish(project, _dir);

        var log = PlayerBrowser.Run(output, $$"""
              var top = d().querySelector('.cf-topbar');
              var lateText = function () { return Array.prototype.find.call(d().querySelectorAll('.cf-obj'), function (e) { return e.textContent.indexOf('twenty') >= 0; }); };
              var lateHidden = function () { return w().getComputedStyle(lateText()).display === 'none'; };
              top.querySelector('.cf-panel-toggle[data-panel="glossary"]').click();
              var terms = function () { return Array.prototype.map.call(d().querySelectorAll('.cf-panel-glossary dt'), function (t) { return t.textContent; }).join(', '); };
              log('glossary open: ' + !d().querySelector('.cf-panel-glossary').hidden + ' ' + terms());
              var find = d().querySelector('.cf-glossary-search');
              find.value = 'delay'; find.dispatchEvent(new Event('input'));
              log('glossary found: ' + terms());
              top.querySelector('.cf-panel-toggle[data-panel="resources"]').click();
              var r = d().querySelector('.cf-panel-resources a.cf-resource');
              log('resources open: ' + !d().querySelector('.cf-panel-resources').hidden + ' glossary open: ' + !d().querySelector('.cf-panel-glossary').hidden);
              log('resource: ' + r.textContent + ' ' + r.href);
              var seek = d().querySelector('.cf-seekbar');
              log('seekbar: ' + seek.max + ' late hidden: ' + lateHidden());
              seek.value = '25'; seek.dispatchEvent(new Event('change'));
              return after(300, function () {
                log('after seek: ' + Math.round(+seek.value) + ' late hidden: ' + lateHidden());
                top.querySelector('.cf-link').click();
              }).then(function () { return after(300, function () { log('link: ' + {{Shown}}); }); });
            """);

        // Terms are listed alphabetically rather than in the order they were added.
        Assert.Contains("glossary open: true Bandwidth, Latency", log);
        // "delay" appears only in Latency's definition, so the search matches definitions as well
        // as terms.
        Assert.Contains("glossary found: Latency", log);
        // Opening one panel closes the other, so only one panel is open at a time.
        Assert.Contains("resources open: true glossary open: false", log);
        Assert.Contains("resource: Handbook https://example.com/handbook", log);
        Assert.Contains("seekbar: 30 late hidden: true", log);
        Assert.Contains("after seek: 25 late hidden: false", log);
        Assert.Contains("link: End", log);
    }

    [Fact]
    public void A_prompt_resume_asks_and_key_press_triggers_run_without_keyboard_navigation()
    {
        var project = Course();
        var slides = project.Scenes[0].Slides;
        project.Player.Resume = ResumeBehavior.Prompt;
        // With keyboard navigation off, Alt+Right must leave the learner on Intro. The "k"
        // key-press trigger still has to fire.
        project.Player.EnableKeyboardNav = false;
        slides[0].BaseLayer.Triggers.Add(Trigger.Create(new JumpToSlideAction { SlideId = slides[2].Id }, new KeyPressEvent { Key = "k" }));
        var output = PlayerBrowser.Publish(project, _dir);

        var log = PlayerBrowser.Run(output, $$"""
              d().dispatchEvent(new KeyboardEvent('keydown', { key: 'ArrowRight', altKey: true, bubbles: true }));
              return after(300, function () {
                log('alt+right: ' + {{Shown}});
                d().dispatchEvent(new KeyboardEvent('keydown', { key: 'k', bubbles: true }));
              }).then(function () { return after(300, function () {
                log('k: ' + {{Shown}});
                frame.onload = function () {
                  after(500, function () {
                    var ask = d().querySelector('.cf-resume');
                    log('asked: ' + !!ask + ' ' + (ask ? ask.textContent : ''));
                    d().querySelector('.cf-resume-yes').click();
                  }).then(function () { return after(300, function () { log('resumed: ' + {{Shown}}); }); });
                };
                w().location.reload();
              }); });
            """);

        Assert.Contains("alt+right: Intro", log);
        Assert.Contains("k: End", log);
        // The prompt's heading and question run together because the check reads textContent.
        Assert.Contains("asked: true ResumeDo you want to resume where you left off?", log);
        // After the reload the learner says yes, and the player returns to End, the slide reached
        // before the reload.
        Assert.Contains("resumed: End", log);
    }

    /// <summary>A SCORM 1.2 runtime only, logging what the course sets.</summary>
    private const string Scorm12Only = """
        var calls = [];
        window.API = {
          LMSInitialize: function () { calls.push('LMSInitialize'); return 'true'; },
          LMSGetValue: function () { return ''; },
          LMSSetValue: function (k, v) { calls.push(k + '=' + v); return 'true'; },
          LMSCommit: function () { return 'true'; }, LMSFinish: function () { return 'true'; },
          LMSGetLastError: function () { return '0'; }, LMSGetErrorString: function () { return ''; }, LMSGetDiagnostic: function () { return ''; }
        };
        """;

    /// <summary>
    /// Only the SCORM 1.2 API is present, so the dual package has to report through it. The stub's
    /// LMSGetValue returns empty strings, so there is no earlier attempt to restore.
    /// </summary>
    [Fact]
    public void A_dual_scorm_package_reports_to_a_scorm_12_lms_and_its_lrs_as_the_publish_dialog_chose()
    {
        var project = Course();
        var slides = project.Scenes[0].Slides;
        project.Lms.Reporting = LmsReporting.CompletedIncomplete;
        slides[1].BaseLayer.Objects.Add(new QuizQuestionObject
        {
            Name = "Sum", X = 80, Y = 160, Width = 900, Height = 400, QuestionType = QuestionType.MultipleChoice, Prompt = "What is 2 + 2?",
            Choices = { new QuizChoice { Text = "3" }, new QuizChoice { Text = "4", IsCorrect = true } },
        });
        project.Quiz.ResultSlideId = slides[2].Id;
        project.Lms.LrsEnabled = true;
        project.Lms.LrsEndpoint = "https://lrs.example.com/xapi";
        project.Lms.LrsKey = "key";
        project.Lms.LrsSecret = "secret";
        project.Lms.LrsLearner = LrsLearnerMode.AskNameAndEmail;
        project.Lms.LrsWithLms = true;
        slides[0].BaseLayer.Triggers.Add(Trigger.Create(new LmsSetValueAction { Field = LmsField.Location, Value = "intro-done" }, new TimelineStartsEvent()));
        // The publish dialog's Completion choice (passed/failed) replaces the project's completed/incomplete.
        var output = Publish(project, new PublishOptions
        {
            OutputDirectory = Path.Combine(_dir, "dual"), Target = PublishTarget.Scorm2004,
            Scorm2004Edition = Scorm2004Edition.FourthEditionDualScorm, UseProjectLms = false, Completion = ScormCompletion.PassedFailed,
        });

        // fetch is replaced to record each xAPI statement's verb, actor and URL. The statements go
        // to the endpoint with "/statements" appended.
        var log = PlayerBrowser.Run(output, """
              var sent = [];
              w().fetch = function (url, o) { var s = JSON.parse(o.body); sent.push(s.verb.id.split('/').pop() + ' by ' + s.actor.name + ' ' + s.actor.mbox + ' to ' + url); return Promise.resolve({}); };
              var form = d().querySelector('.cf-signin');
              log('asked: ' + !!form);
              form.querySelectorAll('input')[0].value = 'Ada';
              form.querySelectorAll('input')[1].value = 'ada@example.com';
              form.querySelector('button').click();
              w().NortaRoPlayer.next();
              return after(300, function () {
                var wrong = Array.prototype.find.call(d().querySelectorAll('.cf-answer'), function (l) { return l.textContent.trim() === '3'; });
                wrong.querySelector('input').click();
                d().querySelector('.cf-submit-answer').click();
              }).then(function () { return after(300, function () { w().NortaRoPlayer.next(); }); })
                .then(function () { return after(300, function () { log('lms: ' + calls.join(' | ')); log('lrs: ' + sent.join(' | ')); }); });
            """, Scorm12Only);

        Assert.Contains("LMSInitialize", log);
        Assert.Contains("cmi.core.lesson_location=intro-done", log);
        // Picking "3" answers the only question wrongly, so the raw score is 0 and the status is
        // failed rather than completed.
        Assert.Contains("cmi.core.score.raw=0", log);
        Assert.Contains("cmi.core.lesson_status=failed", log);
        Assert.Contains("asked: true", log);
        // The email typed in the form is sent as a mailto: mbox.
        Assert.Contains("launched by Ada mailto:ada@example.com to https://lrs.example.com/xapi/statements", log);
        Assert.Contains("failed by Ada", log);
    }

    private string Publish(Project project, PublishOptions options)
    {
        // The asset store is disposed only after the publish has finished, because GetResult
        // blocks until then.
        using var store = new FileAssetStore(Path.Combine(_dir, "assets"));
        new HtmlPublisher().PublishAsync(project, store, options).GetAwaiter().GetResult();
        return options.OutputDirectory;
    }

    [Fact]
    public void A_scene_sco_plays_that_scene_alone()
    {
        var project = Course();
        var second = new Scene { Name = "Second part" };
        foreach (var name in new[] { "Part two", "Part two end" })
        {
            var slide = Slide.CreateFixed(name);
            slide.BaseLayer.Objects.Add(new TextBoxObject { Name = "Text", X = 80, Y = 80, Width = 800, Height = 80, Text = RichText.FromPlain("This is " + name, 28) });
            second.Slides.Add(slide);
        }
        project.Scenes.Add(second);
        // With OneScoPerScene, each scene becomes its own SCO. The manifest launches each SCO with
        // "?sco=" and its scene id, and the same query is passed to the player below.
        var output = Publish(project, new PublishOptions { OutputDirectory = Path.Combine(_dir, "multi"), Target = PublishTarget.Scorm2004, OneScoPerScene = true });
        var sco = "?sco=" + second.Id;
        Assert.Contains("parameters=\"" + sco + "\"", File.ReadAllText(Path.Combine(output, "imsmanifest.xml")));

        // A scene SCO counts and lists only its own slides, so TotalSlides is 2. A second next()
        // on the last slide stays on "Part two end".
        var log = PlayerBrowser.Run(output, $$"""
              log('first: ' + {{Shown}} + ' of ' + w().NortaRoPlayer.getVar('Project.TotalSlides'));
              w().NortaRoPlayer.next();
              return after(300, function () {
                log('next: ' + {{Shown}});
                w().NortaRoPlayer.next();
              }).then(function () { return after(300, function () {
                log('last: ' + {{Shown}});
                log('menu: ' + Array.prototype.map.call(d().querySelectorAll('.cf-menu [data-slide-id]'), function (b) { return b.textContent; }).join(', '));
              }); });
            """, "window.API_1484_11 = { Initialize: function () { return 'true'; }, GetValue: function () { return ''; }, SetValue: function () { return 'true'; }, Commit: function () { return 'true'; }, Terminate: function () { return 'true'; } };",
            query: sco);

        Assert.Contains("first: Part two of 2", log);
        Assert.Contains("next: Part two end", log);
        Assert.Contains("last: Part two end", log);
        Assert.Contains("menu: Part two, Part two end", log);
    }

    [Fact]
    public void A_reviewer_comment_becomes_a_file_the_program_imports_to_that_slide()
    {
        var project = Course();
        var slides = project.Scenes[0].Slides;
        // A slide on a layout is published from the resolved copy of the project, which keeps the ids.
        slides[1].LayoutId = project.Masters.SelectMany(m => m.Layouts).First().Id;
        project.Comments.Add(new NortaRo.Core.Review.ReviewComment { SlideId = slides[0].Id, Author = "Ann", Text = "Shorter title, please." });
        var exchange = new ReviewExchange();
        using (var store = new FileAssetStore(Path.Combine(_dir, "assets")))
            exchange.ExportAsync(project, store, new ReviewExportOptions(Path.Combine(_dir, "review"), CreateZip: false)).GetAwaiter().GetResult();
        Assert.True(File.Exists(Path.Combine(_dir, "review", PlayerPackaging.ModulesFolder, "review.js")));
        // review.js is added only by the review export, never by an ordinary publish.
        Assert.False(File.Exists(Path.Combine(PlayerBrowser.Publish(project, _dir), PlayerPackaging.ModulesFolder, "review.js")));

        var log = PlayerBrowser.Run(Path.Combine(_dir, "review"), """
              d().querySelector('.cf-review-toggle').click();
              log('earlier: ' + d().querySelector('.cf-review-list').textContent);
              w().NortaRoPlayer.next();
              return after(300, function () {
                d().querySelector('.cf-review-author').value = 'Bob';
                d().querySelector('.cf-review-text').value = 'The second sentence has a typo.';
                d().querySelector('.cf-review-add').click();
              }).then(function () { return after(300, function () {
                log('shown: ' + d().querySelector('.cf-review-list').textContent);
                var save = d().querySelector('.cf-review-save');
                log('name: ' + save.getAttribute('download'));
                log('file: ' + decodeURIComponent(save.getAttribute('href').replace(/^data:[^,]*,/, '')).replace(/\n/g, ' '));
              }); });
            """);

        Assert.Contains("earlier: Ann", log);
        Assert.Contains("Shorter title, please.", log);
        // Only the list text on the "shown:" line is checked, so Ann's earlier entry cannot
        // satisfy this check.
        Assert.Contains("The second sentence has a typo.", log.Split("shown: ")[1].Split('\n')[0]);
        Assert.Contains("name: review-comments.json", log);
        var file = exchange.Parse(log.Split("file: ")[1].Split('\n')[0]);
        var import = exchange.PlanImport(project, file);
        // Bob's is the only comment the import counts as added.
        Assert.Equal(1, import.Added);
        Assert.False(import.WrongProject);
        import.Command.Execute();
        var added = Assert.Single(project.Comments, c => c.Author == "Bob");
        // The comment was written on the second slide, so it must come back on slides[1], the
        // slide that uses a layout.
        Assert.Equal(slides[1].Id, added.SlideId);
        Assert.Equal("The second sentence has a typo.", added.Text);
    }
}
