using NortaRo.Core.Charts;
using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.IO;
using NortaRo.Core.Localization;
using NortaRo.Core.Model;
using NortaRo.Publish;
using Xunit;

namespace NortaRo.Tests.Player;

/// <summary>The web player, in courses published to the web folder (or a SCORM
/// package) and played in headless Chromium: pin and hotspot label pop-ups, text that shrinks again when a variable
/// redraws it, a scatter chart's numeric x axis, choices picked again after a reset, media changes by the learner
/// alone, completion by slides viewed, and bank draws kept across a language switch and a resume.</summary>
public sealed class PopupChartAndBankDrawPlayerTests : IDisposable
{
    /// <summary>
    /// Each test instance works in its own temp folder, and Dispose removes it recursively.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("nortaro-leftover-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>
    /// until re-reads index.html over XHR between checks, 3000 times unless told otherwise. It
    /// resolves when the test passes or the tries run out, so a timeout never fails by itself; the
    /// log assertions catch it.
    /// </summary>
    private const string Helpers = """
          function el(id) { return d().querySelector('[data-id="' + id + '"]'); }
          function v(name) { return w().NortaRoPlayer.getVar(name); }
          function go(id) { w().NortaRoPlayer.goToSlide(id); }
          function read() { return new Promise(function (r) { var x = new XMLHttpRequest(); x.open('GET', 'index.html'); x.onloadend = r; x.send(); }); }
          function until(test, n) { n = n == null ? 3000 : n; return test() || n <= 0 ? Promise.resolve() : read().then(function () { return until(test, n - 1); }); }
        """;

    /// <summary>
    /// Each named variable is a Number starting at 0.
    /// </summary>
    private static Project Course(params string[] numbers)
    {
        var project = Project.CreateNew("Leftovers");
        foreach (var name in numbers)
            project.Variables.Add(new Variable { Name = name, Type = VariableType.Number, DefaultValue = VarValue.FromNumber(0) });
        return project;
    }

    private static Slide First(Project project) => project.Scenes[0].Slides[0];

    private static void On(Layer layer, TriggerEvent e, TriggerAction a) => layer.Triggers.Add(Trigger.Create(a, e));

    private static AdjustVariableAction AddOne(string name) =>
        new() { VariableName = name, Operation = VariableOperation.Add, Value = ValueOperand.Literal(VarValue.FromNumber(1)) };

    /// <summary>
    /// Helpers are prepended to every scenario. parentScript is passed through to the runner, which
    /// is how the completion test gets its LMS stub in.
    /// </summary>
    private string Play(Project project, string scenario, PublishTarget target = PublishTarget.Web, string parentScript = "",
        int budgetMs = 10_000, string? server = null) =>
        PlayerBrowser.Run(PlayerBrowser.Publish(project, _dir, target), Helpers + scenario, parentScript, budgetMs: budgetMs, server: server);

    [Fact]
    public void Pins_and_360_hotspots_open_their_label_with_title_body_and_pointer()
    {
        var project = Course();
        var slide = First(project);
        var store = new FileAssetStore(Path.Combine(_dir, "assets-Web"));
        var cube = store.Import(new MemoryStream(NortaRo.Core.Models3D.SampleModels.Create("cube")), "cube.glb");
        project.Assets.Add(cube);
        var model = new Model3DObject { Name = "Model", AssetId = cube.Id, X = 20, Y = 20, Width = 400, Height = 300 };
        model.Hotspots.Add(new Model3DHotspot { Label = "Front", Z = 0.5, NZ = 1, Body = RichText.FromPlain("The front face", 14), LabelX = 40, LabelY = -60, LabelWidth = 180, LabelHeight = 90 });
        slide.BaseLayer.Objects.Add(model);
        var pano = new PanoramaObject { Name = "Pano", X = 450, Y = 20, Width = 400, Height = 300 };
        pano.Hotspots.Add(new PanoramaHotspot { Label = "Door", Body = RichText.FromPlain("Opens onto the hall", 14), OpenOn = MarkerOpenOn.Hover });
        slide.BaseLayer.Objects.Add(pano);

        // The published Web folder is served by a static server at the address passed to the run.
        using var server = new RenderPlayerTests.StaticServer(Path.Combine(_dir, "Web"));
        // The pin exists only once the model has loaded, so the scenario waits for it before
        // clicking.
        var log = Play(project, $$"""
              function pop(b) { var p = b.querySelector('.cf-marker-pop'); return p ? p.hidden + ' ' + p.style.left + ' ' + p.style.width + ' ' + p.textContent + ' pointer ' + !!p.querySelector('.cf-marker-pointer polygon') : 'none'; }
              return until(function () { return el('{{model.Id}}').querySelector('.cf-model3d-pin'); }).then(function () {
                var pin = el('{{model.Id}}').querySelector('.cf-model3d-pin'), spot = el('{{pano.Id}}').querySelector('.cf-panorama-hotspot');
                log('pin closed: ' + pop(pin));
                pin.click(); log('pin: ' + pop(pin));
                spot.dispatchEvent(new (w().MouseEvent)('mouseenter')); log('spot: ' + pop(spot));
              });
            """, budgetMs: 20_000, server: server.Address);

        Assert.Contains("pin closed: true ", log);
        // LabelX 40 gives left calc(50% + 40px), and LabelWidth 180 gives width 180px. textContent
        // runs the title and body together with no space.
        Assert.Contains("pin: false calc(50% + 40px) 180px FrontThe front face pointer true", log);
        // The panorama hotspot sets no label geometry, so the 34px offset and 260px width come
        // from the player.
        Assert.Contains("spot: false calc(50% + 34px) 260px DoorOpens onto the hall pointer true", log);
    }

    [Fact]
    public void Text_that_shrinks_to_fit_is_sized_again_when_a_variable_redraws_it()
    {
        var project = Course();
        project.Variables.Add(new Variable { Name = "words", Type = VariableType.Text, DefaultValue = VarValue.FromText("Short") });
        // %words% is filled from the text variable, so each setVar redraws the box.
        var text = RichText.FromPlain("%words%", 30);
        text.ShrinkOnOverflow = true;
        var box = new TextBoxObject { Name = "Fit", X = 20, Y = 20, Width = 200, Height = 60, Text = text };
        First(project).BaseLayer.Objects.Add(box);

        var log = Play(project, $$"""
              var size = function () { return parseFloat(w().getComputedStyle(el('{{box.Id}}').querySelector('.cf-run')).fontSize); };
              var fits = function () { var b = el('{{box.Id}}').querySelector('.cf-textbox'); return b.scrollHeight <= b.clientHeight + 1; };
              log('short: ' + size() + ' ' + fits());
              w().NortaRoPlayer.setVar('words', 'A much longer sentence that cannot fit this small box at thirty pixels');
              log('long: ' + (size() < 30) + ' ' + fits());
              w().NortaRoPlayer.setVar('words', 'Short again');
              log('short again: ' + size());
            """);

        Assert.Contains("short: 30 true", log);
        Assert.Contains("long: true true", log);
        // The size goes back to 30 for shorter text, so the shrink is worked out again on each
        // redraw and does not stick.
        Assert.Contains("short again: 30", log);
    }

    [Fact]
    public void A_scatter_chart_shows_numeric_x_ticks_as_core_lays_them_out()
    {
        var project = Course();
        var data = new ChartData { Categories = ["2", "5", "9"], Series = [new ChartSeries { Name = "Y", Values = [1, 4, 2] }] };
        var chart = new ChartObject { Name = "Scatter", Type = ChartType.Scatter, Data = data, X = 20, Y = 20, Width = 400, Height = 300 };
        First(project).BaseLayer.Objects.Add(chart);
        // The expected ticks come from the same ChartLayout and ChartFormat calls as core, with
        // the categories "2", "5", "9" read as numeric x values.
        var core = ChartLayout.Axis(data.Categories.Select((c, i) => ChartFormat.ScatterX(c, i))).Ticks.Select(ChartFormat.Number);

        var log = Play(project, $$"""
              var svg = el('{{chart.Id}}');
              log('ticks: ' + [].map.call(svg.querySelectorAll('.cf-chart-tick'), function (t) { return t.textContent; }).join(','));
              var x = [].map.call(svg.querySelectorAll('.cf-chart-point'), function (p) { return +p.getAttribute('cx'); });
              var t = [].map.call(svg.querySelectorAll('.cf-chart-tick'), function (p) { return +p.getAttribute('x'); });
              log('5 between 4 and 6: ' + (x[1] > t[2] && x[1] < t[3]));
            """);

        Assert.Contains("ticks: " + string.Join(",", core), log);
        Assert.Contains("5 between 4 and 6: true", log);
    }

    [Fact]
    public void A_choice_picked_again_after_its_question_is_reset_fires_choice_selection()
    {
        var project = Course("picks");
        var (slide, question, command) = QuestionSlideGenerator.CreateQuestionSlide(project.Scenes[0], QuestionType.MultipleChoice, -1, project);
        command.Execute();
        var reset = new ButtonObject { Name = "Reset", X = 20, Y = 650, Width = 100, Height = 40 };
        slide.BaseLayer.Objects.Add(reset);
        On(slide.BaseLayer, new ClickEvent { ObjectId = reset.Id }, new ResetQuestionAction { ObjectId = question.Id });
        // Each selection of the first choice adds 1 to picks.
        On(slide.BaseLayer, new ChoiceSelectionEvent { ObjectId = question.Id, ChoiceId = question.Choices[0].Id }, AddOne("picks"));

        var log = Play(project, $$"""
              go('{{slide.Id}}');
              return after(300, function () {
                var choice = el('{{question.Choices[0].ObjectId}}');
                choice.querySelector('span').click(); log('first: ' + v('picks'));
                el('{{reset.Id}}').click();
                return after(100, function () { log('reset: ' + choice.classList.contains('cf-picked')); choice.querySelector('span').click(); log('again: ' + v('picks') + ' ' + choice.classList.contains('cf-picked')); });
              });
            """);

        Assert.Contains("first: 1", log);
        Assert.Contains("reset: false", log);
        // After the reset the choice is no longer picked, so clicking it again counts as a new
        // selection: picks goes to 2.
        Assert.Contains("again: 2 true", log);
    }

    [Fact]
    public void Media_changed_fires_for_the_learners_seek_but_not_for_seek_media_or_adjust_media()
    {
        var project = Course("changes");
        var slide = First(project);
        using var store = new FileAssetStore(Path.Combine(_dir, "assets-Web"));
        var asset = store.Import(new MemoryStream(PlayerBrowser.Wav(4)), "tone.wav");
        project.Assets.Add(asset);
        var audio = new AudioObject { Name = "Sound", AssetId = asset.Id, ShowControls = true, X = 20, Y = 20, Width = 300, Height = 60 };
        var button = new ButtonObject { Name = "Go", X = 20, Y = 200, Width = 100, Height = 40 };
        slide.BaseLayer.Objects.Add(audio);
        slide.BaseLayer.Objects.Add(button);
        On(slide.BaseLayer, new ClickEvent { ObjectId = button.Id }, new SeekMediaAction { ObjectId = audio.Id, Mode = SeekMode.Time, Time = 2 });
        // One click fires both the seek to 2 s and the volume change. A volume of 30 shows up as
        // 0.3 on the element.
        On(slide.BaseLayer, new ClickEvent { ObjectId = button.Id }, new AdjustMediaAction { ObjectId = audio.Id, Adjustment = MediaAdjustment.SetVolume, Volume = 30 });
        On(slide.BaseLayer, new MediaChangedEvent { ObjectId = audio.Id }, AddOne("changes"));

        var log = Play(project, $$"""
              var m = el('{{audio.Id}}').querySelector('audio');
              return until(function () { return m.readyState >= 1; }).then(function () {
                el('{{button.Id}}').click();
                return until(function () { return !m.seeking && m.currentTime > 1.9; });
              }).then(function () { return after(200); }).then(function () {
                log('by the player: ' + v('changes') + ' at ' + Math.floor(m.currentTime) + ' volume ' + m.volume);
                m.currentTime = 1;
                return until(function () { return v('changes') > 0; }, 300);
              }).then(function () { log('by the learner: ' + v('changes')); });
            """);

        Assert.Contains("by the player: 0 at 2 volume 0.3", log);
        Assert.Contains("by the learner: 1", log);
    }

    [Fact]
    public void Completion_by_slides_viewed_fires_course_completion_changed()
    {
        var project = Course("completed");
        // With a second slide, completion by slides viewed is reached only once the last slide is
        // shown.
        var last = Slide.CreateFixed("Last");
        project.Scenes[0].Slides.Add(last);
        On(last.BaseLayer, new CourseCompletionChangedEvent { Status = CompletionStatusFilter.Completed }, AddOne("completed"));
        // The stub answers GetValue with '' for every key and records each cmi.completion_status
        // the player sets.
        const string Lms = """
            var reported = [];
            window.API_1484_11 = { Initialize: function () { return 'true'; }, GetValue: function () { return ''; }, Commit: function () { return 'true'; }, Terminate: function () { return 'true'; },
              SetValue: function (k, v) { if (k === 'cmi.completion_status') reported.push(v); return 'true'; } };
            """;

        var log = Play(project, """
              log('first: ' + v('completed') + ' ' + reported.join(','));
              w().NortaRoPlayer.next();
              return after(300, function () { log('last: ' + v('completed') + ' ' + reported[reported.length - 1]); });
            """, PublishTarget.Scorm2004, Lms);

        // The player reports incomplete as soon as it starts on the first slide.
        Assert.Contains("first: 0 incomplete", log);
        Assert.Contains("last: 1 completed", log);
    }

    /// <summary>A bank of eight capitals drawn three at a time, translated into German.</summary>
    private static (Project Project, Slide Draw) BankCourse()
    {
        var project = Course();
        // Resume is Always, so a reload restores the draws and answers.
        project.Player.Resume = ResumeBehavior.Always;
        var (bank, create) = QuestionBankCommands.CreateBank(project, "Capitals");
        create.Execute();
        foreach (var n in Enumerable.Range(1, 8))
        {
            var (question, add) = QuestionSlideGenerator.CreateBankQuestion(bank, QuestionType.MultipleChoice);
            question.Prompt = "Question " + n;
            add.Execute();
        }
        // The draw slide picks 3 of the 8 questions.
        var (draw, insert) = QuestionBankCommands.CreateDrawSlide(project.Scenes[0], bank, 3);
        insert.Execute();
        var translations = new TranslationStore(project);
        translations.AddLanguage("de").Execute();
        foreach (var slot in translations.Slots().Where(s => s.Source.StartsWith("Question ", StringComparison.Ordinal)))
            translations.SetTranslation("de", slot, "Frage " + slot.Source[9..], TranslationState.Translated).Execute();
        return (project, draw);
    }

    private const string Drawn = """
          function prompts() { return w().NortaRoPlayer.state.story.slides.filter(function (s) { return s.drawOf; }).map(function (s) { go(s.id); return d().querySelector('.cf-prompt').textContent; }).join(', '); }
        """;

    [Fact]
    public void Drawn_bank_questions_stay_the_same_in_another_language()
    {
        var (project, draw) = BankCourse();
        var output = Path.Combine(_dir, "languages");
        // Publishes straight through HtmlPublisher so German can be added as a language. The store
        // is disposed once the publish finishes.
        using (var store = new FileAssetStore(Path.Combine(_dir, "assets-languages")))
            new HtmlPublisher().PublishAsync(project, store, new PublishOptions { OutputDirectory = output, Target = PublishTarget.Web, AdditionalLanguages = ["de"] })
                .GetAwaiter().GetResult();

        var log = PlayerBrowser.Run(output, Helpers + Drawn + $$"""
              log('en: ' + prompts());
              go('{{draw.Id}}~2');
              var pick = d().querySelector('.cf-language');
              pick.value = 'de'; pick.dispatchEvent(new Event('change'));
              return until(function () { return w().NortaRoPlayer.state.lang === 'de'; }, 300).then(function () {
                log('on: ' + w().NortaRoPlayer.state.slide.id);
                log('de: ' + prompts());
              });
            """);

        var en = System.Text.RegularExpressions.Regex.Match(log, "en: (.*)").Groups[1].Value;
        Assert.Matches("^Question \\d, Question \\d, Question \\d$", en);
        Assert.Contains("on: " + draw.Id + "~2", log);
        // German must show the same questions in the same order, with only the word translated.
        Assert.Contains("de: " + en.Replace("Question", "Frage"), log);
    }

    [Fact]
    public void A_resumed_course_shows_the_bank_questions_it_drew_and_answered_before()
    {
        var (project, draw) = BankCourse();
        var log = Play(project, Drawn + $$"""
              var P = function () { return w().NortaRoPlayer.state; };
              var shownQuestion = function () { return Object.keys(P().objects).filter(function (k) { return P().objects[k].kind === 'quiz'; })[0]; };
              var before = prompts();
              go('{{draw.Id}}~1');
              d().querySelector('.cf-answer input').click();
              var submit = [].concat.apply([], P().slide.layers.map(function (l) { return l.triggers || []; })).filter(function (t) { return t.action.type === 'submitInteraction'; })[0];
              el(submit.event.objectId).click();
              log('answered: ' + !!P().quiz.results[shownQuestion()]);
              frame.onload = null;
              w().location.reload();
              return after(1500, function () {
                log('same: ' + (prompts() === before) + ' ' + before);
                go('{{draw.Id}}~1');
                log('answered after resume: ' + !!P().quiz.results[shownQuestion()]);
              });
            """);

        Assert.Contains("answered: true", log);
        Assert.Contains("answered after resume: true", log);
        // before is logged as well, so a prompts() that returns nothing cannot pass.
        Assert.Contains("same: true Question", log);
    }
}
