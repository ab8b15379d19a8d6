using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;
using NortaRo.Publish;
using Xunit;

namespace NortaRo.Tests.Player;

/// <summary>Quiz parts published to the web folder and played in headless Chromium: drag questions drawn without
/// answer objects, drag and drop by keyboard and by tapping, resetting a question answered on radio objects, and the
/// course's time and certificate labels.</summary>
public sealed class QuizDragAndLabelPlayerTests : IDisposable
{
    /// <summary>
    /// Each test instance publishes into its own temp folder. Dispose deletes the folder along with
    /// everything the publish wrote.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("nortaro-quizgap-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>The quiz scenario helpers of <see cref="QuizPlayerTests"/>, and this file's own.</summary>
    private const string Helpers = QuizPlayerTests.Helpers + """
        var tap = function (node) {
          var f = node.getBoundingClientRect();
          node.dispatchEvent(new PointerEvent('pointerdown', { bubbles: true, pointerId: 1, clientX: f.left + 2, clientY: f.top + 2 }));
          node.dispatchEvent(new PointerEvent('pointerup', { bubbles: true, pointerId: 1, clientX: f.left + 2, clientY: f.top + 2 }));
          node.click();
        };
        var status = function () { return d().querySelector('.cf-drag-status').textContent; };
        """;

    /// <summary>
    /// The shared helpers are prepended so every scenario can call go, quiz, drag, tap and status.
    /// The budget is the time the browser run is given, 20 s unless a test asks for more.
    /// </summary>
    private string Play(Project project, string scenario, int budgetMs = 20_000) =>
        PlayerBrowser.Run(PlayerBrowser.Publish(project, _dir), Helpers + scenario, budgetMs: budgetMs);

    [Fact]
    public void Matching_sequence_and_word_bank_drag_questions_without_answer_objects_are_dragged_onto_their_targets_and_graded()
    {
        var project = Project.CreateNew("Plain drag");
        // AddPlain gives no answer objects, so the player must draw its own drag items and drop
        // targets. The slide ids feed the scenario below.
        var slides = new[] { QuestionType.MatchingDragDrop, QuestionType.SequenceDragDrop, QuestionType.WordBank }
            .Select(t => QuizPlayerTests.AddPlain(project, t).Slide.Id).ToArray();

        // Slides are visited one after another through a promise chain. Each gets 300 ms after go
        // before it is answered and submitted. Items with no targets belong on no target and are
        // skipped.
        var log = Play(project, $$"""
            var chain = Promise.resolve();
            ['{{string.Join("','", slides)}}'].forEach(function (id) {
              chain = chain.then(function () { go(id); return after(300, function () {
                var q = quiz(), dd = q.spec.drag;
                log(q.questionType + ': lists ' + d().querySelectorAll('.cf-question select').length + ', items ' + d().querySelectorAll('.cf-drag-item').length
                  + ', targets ' + d().querySelectorAll('.cf-drop-target').length + (dd.template ? ', sentence ' + d().querySelector('.cf-wordbank').textContent : ''));
                dd.items.forEach(function (it) { if (it.targets.length) drag(q._dragNodes[it.id], q._targetEls[it.targets[0]]); });
                d().querySelector('.cf-submit-answer').click();
                var r = P().quiz.results[q.id];
                log(q.questionType + ': ' + r.outcome + ' ' + r.points + '/' + r.max);
              }); });
            });
            return chain;
            """);

        // "lists 0" shows the drag questions are not drawn as drop-downs.
        Assert.Contains("matchingDragDrop: lists 0, items 3, targets 3", log);
        Assert.Contains("sequenceDragDrop: lists 0, items 3, targets 3", log);
        // There are three items but only two targets, so one word fits no blank. Each blank adds
        // no text of its own, which leaves the doubled and trailing spaces.
        Assert.Contains("wordBank: lists 0, items 3, targets 2, sentence The capital of France is  and of Italy is .", log);
        Assert.Contains("matchingDragDrop: correct 10/10", log);
        Assert.Contains("sequenceDragDrop: correct 10/10", log);
        Assert.Contains("wordBank: correct 10/10", log);
    }

    [Fact]
    public void A_dragged_answer_is_reported_to_the_lms_as_item_target_pairs()
    {
        var project = Project.CreateNew("Drag to LMS");
        var (slide, q) = QuizPlayerTests.AddPlain(project, QuestionType.MatchingDragDrop);
        // A stub SCORM 2004 runtime that accepts every call and keeps only the values written to
        // keys ending in learner_response.
        const string Lms = """
            var responses = [];
            window.API_1484_11 = { Initialize: function () { return 'true'; }, GetValue: function () { return ''; }, Commit: function () { return 'true'; }, Terminate: function () { return 'true'; },
              SetValue: function (k, v) { if (/learner_response$/.test(k)) responses.push(v); return 'true'; } };
            """;

        // Published for SCORM 2004 so the player uses the stub, which is passed to Run beside the
        // scenario.
        var log = PlayerBrowser.Run(PlayerBrowser.Publish(project, _dir, PublishTarget.Scorm2004), Helpers + $$"""
            go('{{slide.Id}}');
            return after(300, function () {
              var q = quiz();
              q.spec.pairs.forEach(function (p) { drag(q._dragNodes[p.id], q._targetEls[p.id]); });
              d().querySelector('.cf-submit-answer').click();
              log('response: ' + responses.join(' / '));
            });
            """, Lms);

        // In this question each pair's id is both its item id and its target id. A correct answer
        // therefore reads "id.id" per pair, with pairs joined by "[,]".
        var pairs = q.Spec!.Pairs.Select(p => p.Id + "." + p.Id);
        Assert.Contains("response: " + string.Join("[,]", pairs), log);
    }

    [Fact]
    public void A_drag_item_is_placed_by_keyboard_or_by_tapping_and_each_step_is_announced_with_the_course_labels()
    {
        var project = Project.CreateNew("Keyboard drag");
        var (slide, q) = QuizPlayerTests.AddPlain(project, QuestionType.MatchingDragDrop);
        var (hotspotSlide, hotspot) = QuizPlayerTests.AddPlain(project, QuestionType.Hotspot);
        // With an empty label, the region is named from the hotspotArea template and numbered from
        // 1.
        hotspot.Spec!.Regions[0].Label = "";
        // Every label gets text unlike its default, so the asserts prove the player reads the
        // course's labels.
        foreach (var (k, v) in new Dictionary<string, string>
                 {
                     ["draggable"] = "movable", ["dragHint"] = "Keys move it.", ["dragPicked"] = "Taken", ["dragOver"] = "Above",
                     ["dragDropped"] = "Put on", ["dragCancelled"] = "Back home", ["dragTapHint"] = "Now tap a box.",
                     ["placeObjects"] = "Place them", ["hotspotArea"] = "Zone {0}",
                 })
            project.Player.Labels[k] = v;
        // The first pair's target has the same id as its item.
        var first = q.Spec!.Pairs[0];

        // Escape must cancel the pick and leave the item unplaced. Enter then picks it again, and
        // ArrowDown is pressed one more time than the target's index before Enter drops it. The
        // third item is then sent to the same, now taken, target and must stay unplaced.
        var log = Play(project, $$"""
            go('{{slide.Id}}');
            return after(300, function () {
              var q = quiz(), item = q.spec.drag.items.filter(function (it) { return it.id === '{{first.Id}}'; })[0], chip = q._dragNodes[item.id];
              var stage = d().querySelector('.cf-drag-stage'), hint = d().getElementById(chip.getAttribute('aria-describedby'));
              log('named: ' + chip.getAttribute('aria-roledescription') + ', ' + hint.textContent + ', ' + stage.getAttribute('aria-label'));
              chip.focus(); key(chip, ' ');
              log('picked: ' + status());
              key(chip, 'ArrowRight');
              log('over: ' + status());
              key(chip, 'Escape');
              log('escape: ' + status() + ', placed ' + !!q._placed[item.id]);
              key(chip, 'Enter');
              var order = q.spec.drag.targets.map(function (t) { return t.id; }), steps = order.indexOf('{{first.Id}}') + 1;
              for (var i = 0; i < steps; i++) key(chip, 'ArrowDown');
              key(chip, 'Enter');
              log('keyboard: ' + status() + ', placed ' + q._placed[item.id] + ', inside ' + q._targetEls['{{first.Id}}'].contains(chip) + ', focused ' + (d().activeElement === chip));
              var third = q._dragNodes['{{q.Spec.Pairs[2].Id}}'];
              key(third, ' ');
              for (var j = 0; j < steps; j++) key(third, 'ArrowDown');
              key(third, 'Enter');
              log('taken: ' + status() + ', placed ' + !!q._placed['{{q.Spec.Pairs[2].Id}}']);
              var other = q._dragNodes[q.spec.drag.items.filter(function (it) { return it.id === '{{q.Spec.Pairs[1].Id}}'; })[0].id];
              tap(other);
              log('tap: ' + status());
              q._targetEls['{{q.Spec.Pairs[1].Id}}'].click();
              log('tapped: ' + status() + ', placed ' + q._placed['{{q.Spec.Pairs[1].Id}}']);
              go('{{hotspotSlide.Id}}');
            }).then(function () { return after(300, function () {
              log('region: ' + d().querySelector('.cf-region').getAttribute('aria-label'));
            }); });
            """);

        Assert.Contains("named: movable, Keys move it., Place them", log);
        Assert.Contains($"picked: Taken: {first.Answer}", log);
        Assert.Contains("over: Above ", log);
        Assert.Contains($"escape: Back home: {first.Answer}, placed false", log);
        Assert.Contains($"keyboard: Put on {first.Prompt}, placed {first.Id}, inside true, focused true", log);
        // No label was set for this message, so the player's own wording shows.
        Assert.Contains("taken: That target is already taken., placed false", log);
        // Tapping picks an item and appends the dragTapHint text. A click on the target then drops
        // it.
        Assert.Contains($"tap: Taken: {q.Spec.Pairs[1].Answer}. Now tap a box.", log);
        Assert.Contains($"tapped: Put on {q.Spec.Pairs[1].Prompt}, placed {q.Spec.Pairs[1].Id}", log);
        Assert.Contains("region: Zone 1", log);
    }

    [Fact]
    public void A_drag_answer_object_dropped_on_its_target_snaps_onto_it()
    {
        var project = Project.CreateNew("Snap");
        // Unlike AddPlain, the generator puts answer objects on the slide, and those are what get
        // dragged here.
        var (slide, q, command) = QuestionSlideGenerator.CreateQuestionSlide(project.Scenes[0], QuestionType.MatchingDragDrop, -1, project);
        command.Execute();

        var log = Play(project, $$"""
            go('{{slide.Id}}');
            return after(300, function () {
              var dd = quiz().spec.drag, it = dd.items[0], t = dd.targets.filter(function (x) { return x.id === it.targets[0]; })[0];
              drag(obj(it.objectId), obj(t.objectId));
              var a = obj(it.objectId).getBoundingClientRect(), b = obj(t.objectId).getBoundingClientRect();
              log('off centre: ' + Math.round(Math.abs(a.left + a.width / 2 - b.left - b.width / 2) + Math.abs(a.top + a.height / 2 - b.top - b.height / 2)));
            });
            """);

        // The logged value is the sum of the x and y distances between the two centres, rounded. 0
        // means the object sits centred on its target.
        Assert.Contains("off centre: 0", log);
    }

    [Fact]
    public void Resetting_a_question_answered_on_radio_objects_unticks_them()
    {
        var project = Project.CreateNew("Reset");
        var (slide, question, reset) = QuizResetAndResumePlayerTests.WithReset(project, QuestionType.MultipleChoice);
        var choice = question.Choices[0];

        var log = Play(project, $$"""
            go('{{slide.Id}}');
            return after(300, function () {
              obj('{{choice.ObjectId}}').querySelector('span').click();
              log('ticked: ' + obj('{{choice.ObjectId}}').querySelector('input').checked);
              obj('{{reset.Id}}').click();
            }).then(function () { return after(300, function () {
              log('after reset: ' + obj('{{choice.ObjectId}}').querySelector('input').checked + ', picked ' + quiz()._picked.length);
            }); });
            """);

        Assert.Contains("ticked: true", log);
        Assert.Contains("after reset: false, picked 0", log);
    }

    [Fact]
    public void The_time_limit_warning_time_up_notice_and_certificate_show_the_course_labels()
    {
        var project = Project.CreateNew("Time labels");
        var (slide, q) = QuizPlayerTests.AddPlain(project, QuestionType.TrueFalse);
        // With a 10 s limit, the first check comes 2.1 s after go and must read 8 s left. Later
        // checks fall at 6.1 s and 11.1 s, the last one past the limit.
        q.TimeLimitSeconds = 10;
        // Empty so the feedback shown when time runs out starts with the timeUp label.
        q.IncorrectFeedback = "";
        // Extending is allowed, so the warning carries an Extend time button beside the dismiss
        // button.
        project.Quiz.ExtendTimeAllowed = true;
        project.Quiz.ExtendTimeSeconds = 10;
        var print = new ButtonObject { Name = "Certificate", X = 80, Y = 620, Width = 200, Height = 50, Text = RichText.FromPlain("Print", 20) };
        slide.BaseLayer.Objects.Add(print);
        // The certificate must show the learner name given here between the intro label and the
        // message.
        slide.BaseLayer.Triggers.Add(Trigger.Create(new PrintCertificateAction { LearnerName = "Ada" }, new ClickEvent { ObjectId = print.Id }));
        foreach (var (k, v) in new Dictionary<string, string>
                 {
                     ["timeUp"] = "Out of time!", ["timeWarnLeft"] = "Only {0} to go.", ["timeDismiss"] = "Later",
                     ["secondsLeft"] = "{0} s to go", ["timeLimitHint"] = "Limit {0}",
                     ["certificateIntro"] = "We certify that", ["certificateMessage"] = "has finished",
                 })
            project.Player.Labels[k] = v;

        var log = Play(project, $$"""
            go('{{slide.Id}}');
            return after(2100, function () {
              log('limit: ' + d().querySelector('.cf-time-limit').textContent);
            }).then(function () { return after(4000, function () {
              var warning = d().querySelector('.cf-time-warning');
              log('warning: ' + [].map.call(warning.children, function (x) { return x.textContent; }).join(' | '));
              [].filter.call(warning.querySelectorAll('button'), function (b) { return b.textContent === 'Later'; })[0].click();
              log('dismissed: ' + !d().querySelector('.cf-time-warning'));
            }); }).then(function () { return after(5000, function () {
              log('time up: ' + d().querySelector('.cf-feedback').textContent);
              obj('{{print.Id}}').click();
              log('certificate: ' + [].map.call(d().querySelectorAll('.cf-print > *'), function (p) { return p.textContent; }).slice(0, 4).join(' | '));
            }); });
            """);

        Assert.Contains("limit: Limit 0:10 · 8 s to go", log);
        // The heading and the Extend time button keep their default text because no label was set
        // for them.
        Assert.Contains("warning: Time is almost up. | Only 0:10 to go. | Extend time | Later", log);
        Assert.Contains("dismissed: true", log);
        Assert.Contains("time up: Out of time!", log);
        // Only the first four printed children are compared.
        Assert.Contains("certificate: Certificate of Completion | We certify that | Ada | has finished Time labels", log);
    }
}
