using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Player;

/// <summary>Quiz parts published to the web folder and played in headless Chromium: resetting questions answered on
/// slide objects, drag answers shown again on a resumed course, the extra time and certificate notices, and objects
/// of drag triggers placed by keyboard and by tapping.</summary>
public sealed class QuizResetAndResumePlayerTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test publishes into its own temporary
    /// folder, and Dispose removes that folder with everything in it.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("nortaro-quizlast-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>The quiz scenario helpers of <see cref="QuizPlayerTests"/>, and this file's own.</summary>
    private const string Helpers = QuizPlayerTests.Helpers + """
        var notice = function () { var n = d().querySelector('.cf-notice'); return n ? n.textContent : ''; };
        """;

    /// <summary>
    /// Helpers goes before every scenario, so any scenario can call notice() and the quiz helpers.
    /// Scenarios that wait several times need the 20-second budget.
    /// </summary>
    private string Play(Project project, string scenario, int budgetMs = 20_000) =>
        PlayerBrowser.Run(PlayerBrowser.Publish(project, _dir), Helpers + scenario, budgetMs: budgetMs);

    /// <summary>A question slide of <paramref name="type"/> as the editor makes it, with a button that resets the question.</summary>
    internal static (Slide Slide, QuizQuestionObject Question, ButtonObject Reset) WithReset(Project project, QuestionType type)
    {
        var (slide, q, command) = QuestionSlideGenerator.CreateQuestionSlide(project.Scenes[0], type, -1, project);
        // Running the returned command puts the slide into the project, as the editor does. After
        // that the published course contains the slide.
        command.Execute();
        var reset = new ButtonObject { Name = "Reset", X = 1000, Y = 650, Width = 200, Height = 50, Text = RichText.FromPlain("Reset", 20) };
        slide.BaseLayer.Objects.Add(reset);
        // The action names the question by its id, so each button resets only the question on its
        // own slide.
        slide.BaseLayer.Triggers.Add(Trigger.Create(new ResetQuestionAction { ObjectId = q.Id }, new ClickEvent { ObjectId = reset.Id }));
        return (slide, q, reset);
    }

    [Fact]
    public void Resetting_a_question_empties_its_text_entry_puts_its_drop_downs_back_and_its_dragged_objects_home()
    {
        var project = Project.CreateNew("Reset objects");
        var (fill, _, fillReset) = WithReset(project, QuestionType.FillIn);
        var (lists, _, listsReset) = WithReset(project, QuestionType.MatchingDropDown);
        var (drags, _, dragsReset) = WithReset(project, QuestionType.MatchingDragDrop);

        // Each stage waits 300 ms after go() for the slide to draw. The entry value is set
        // directly, without an input event, and the reset must still empty it. Every list is moved
        // to its last option, and the reset must bring back the starting indexes. The item's left
        // edge is recorded before the drag so that the return home can be compared exactly.
        var log = Play(project, $$"""
            go('{{fill.Id}}');
            return after(300, function () {
              var entry = d().querySelector('.cf-slide input.cf-entry');
              entry.value = 'Paris';
              obj('{{fillReset.Id}}').click();
              log('entry: [' + entry.value + ']');
              go('{{lists.Id}}');
            }).then(function () { return after(300, function () {
              var sels = [].slice.call(d().querySelectorAll('.cf-slide select')), start = sels.map(function (s) { return s.selectedIndex; }).join();
              sels.forEach(function (s) { s.selectedIndex = s.options.length - 1; });
              obj('{{listsReset.Id}}').click();
              log('lists: ' + sels.length + ' ' + (sels.map(function (s) { return s.selectedIndex; }).join() === start));
              go('{{drags.Id}}');
            }); }).then(function () { return after(300, function () {
              var dd = quiz().spec.drag, it = dd.items[0], t = dd.targets.filter(function (x) { return x.id === it.targets[0]; })[0];
              var home = obj(it.objectId).getBoundingClientRect().left;
              drag(obj(it.objectId), obj(t.objectId));
              log('moved: ' + (obj(it.objectId).getBoundingClientRect().left !== home));
              obj('{{dragsReset.Id}}').click();
              log('home: ' + (obj(it.objectId).getBoundingClientRect().left === home));
            }); }).then(function () { return after(300, function () {
              var dd = quiz().spec.drag, it = dd.items[0], t = dd.targets.filter(function (x) { return x.id === it.targets[0]; })[0];
              drag(obj(it.objectId), obj(t.objectId));
              var a = obj(it.objectId).getBoundingClientRect(), b = obj(t.objectId).getBoundingClientRect();
              log('again: ' + quiz()._placed[it.id] + ' ' + t.id + ', off centre ' + Math.round(Math.abs(a.left + a.width / 2 - b.left - b.width / 2)));
            }); });
            """);

        Assert.Contains("entry: []", log);
        // The generator gives a drop-down matching question three lists, so the check also proves
        // that every list was put back.
        Assert.Contains("lists: 3 true", log);
        Assert.Contains("moved: true", log);
        Assert.Contains("home: true", log);
        // The backreference requires the placed target to be the one the item was dropped on. It
        // also requires the item's centre to land on the target's centre to the pixel, even after
        // a reset.
        Assert.Matches(@"again: (\S+) \1, off centre 0", log);
    }

    [Fact]
    public void A_resumed_course_shows_a_locked_drag_question_with_its_items_on_the_targets_they_were_dropped_on()
    {
        var project = Project.CreateNew("Resume drag");
        // With Always, the reload returns to the quiz slide with its answer restored. The resumed
        // line checks this through the slide id.
        project.Player.Resume = ResumeBehavior.Always;
        var (slide, _) = QuizPlayerTests.AddPlain(project, QuestionType.MatchingDragDrop);

        // onTargets counts pairs whose drag node sits inside its target element, so it measures
        // where the player put the node and not how it looks. After the reload the scenario waits
        // 1500 ms for the resumed course to load.
        var log = Play(project, $$"""
            var onTargets = function () { var q = quiz(); return q.spec.pairs.filter(function (p) { return q._targetEls[p.id].contains(q._dragNodes[p.id]); }).length; };
            go('{{slide.Id}}');
            return after(300, function () {
              var q = quiz();
              q.spec.pairs.forEach(function (p) { drag(q._dragNodes[p.id], q._targetEls[p.id]); });
              d().querySelector('.cf-submit-answer').click();
              log('answered: ' + onTargets() + ' ' + P().quiz.results[q.id].outcome);
              frame.onload = null;
              w().location.reload();
            }).then(function () { return after(1500, function () {
              log('resumed: ' + P().slide.id + ' ' + onTargets() + ' locked ' + quiz()._form.classList.contains('cf-locked'));
            }); });
            """);

        Assert.Contains("answered: 3 correct", log);
        // The three items are back inside their targets, and the form carries cf-locked, so the
        // answered question cannot be changed again.
        Assert.Contains($"resumed: {slide.Id} 3 locked true", log);
    }

    [Fact]
    public void Extra_time_taken_and_a_certificate_kept_for_passing_are_told_with_the_course_labels()
    {
        var project = Project.CreateNew("Notices");
        var (slide, q) = QuizPlayerTests.AddPlain(project, QuestionType.TrueFalse);
        // The 10-second limit brings up the time warning and its Extend time button before the
        // scenario looks for it, about 6.3 seconds in.
        q.TimeLimitSeconds = 10;
        project.Quiz.ExtendTimeAllowed = true;
        // The 30 extra seconds appear as 0:30 in place of {0} in the timeExtended label.
        project.Quiz.ExtendTimeSeconds = 30;
        var print = new ButtonObject { Name = "Certificate", X = 80, Y = 620, Width = 200, Height = 50, Text = RichText.FromPlain("Print", 20) };
        slide.BaseLayer.Objects.Add(print);
        // The question is still unanswered when the button is pressed. OnlyWhenPassed therefore
        // refuses to print, shows the certificateNeedsPass label, and adds no .cf-print element.
        slide.BaseLayer.Triggers.Add(Trigger.Create(new PrintCertificateAction { OnlyWhenPassed = true }, new ClickEvent { ObjectId = print.Id }));
        project.Player.Labels["timeExtended"] = "{0} more for you.";
        project.Player.Labels["certificateNeedsPass"] = "Pass first.";

        var log = Play(project, $$"""
            go('{{slide.Id}}');
            return after(300, function () {
              obj('{{print.Id}}').click();
              log('certificate: ' + notice() + ', printed ' + !!d().querySelector('.cf-print'));
            }).then(function () { return after(6000, function () {
              [].filter.call(d().querySelectorAll('.cf-time-warning button'), function (b) { return b.textContent === 'Extend time'; })[0].click();
              log('extended: ' + [].map.call(d().querySelectorAll('.cf-notice'), function (n) { return n.textContent; }).join(' | '));
            }); });
            """);

        Assert.Contains("certificate: Pass first., printed false", log);
        Assert.Contains("extended: 0:30 more for you.", log);
    }

    [Fact]
    public void An_object_of_drag_triggers_is_placed_on_its_drop_target_by_keyboard_or_by_tapping()
    {
        var project = Project.CreateNew("Keyboard drag triggers");
        project.Variables.Add(new Variable { Name = "dropped", Type = VariableType.Text, DefaultValue = VarValue.FromText("") });
        var slide = project.Scenes[0].Slides[0];
        ShapeObject Box(string name, double x) { var b = new ShapeObject { Name = name, Fill = "#3366CC", X = x, Y = 100, Width = 120, Height = 100 }; slide.BaseLayer.Objects.Add(b); return b; }
        var card = Box("Card", 100);
        var bin = Box("Bin", 500);
        var box = Box("Box", 800);
        // The card has one drop trigger for each target, and each trigger writes its target's
        // name. The variable then tells which target received the card.
        foreach (var (target, text) in new[] { (bin, "bin"), (box, "box") })
            slide.BaseLayer.Triggers.Add(Trigger.Create(
                new AdjustVariableAction { VariableName = "dropped", Operation = VariableOperation.Assign, Value = ValueOperand.Literal(VarValue.FromText(text)) },
                new DropEvent { ObjectId = card.Id, TargetIds = [target.Id], Kind = DropKind.DroppedOn }));

        // Space picks the card up, ArrowRight moves it to the next target, and Enter drops it. The
        // bin at x 500 comes before the box at x 800. The live region announces the drop. For the
        // tap, pointerdown and pointerup fall on the same point inside the card with no move
        // between them. A click on the box then places the card there.
        var log = Play(project, $$"""
            var c = obj('{{card.Id}}'), v = function () { return w().NortaRoPlayer.getVar('dropped'); };
            var mid = function (e) { var r = e.getBoundingClientRect(); return Math.round(r.left + r.width / 2) + ',' + Math.round(r.top + r.height / 2); };
            log('named: ' + c.tabIndex + ' ' + c.getAttribute('aria-roledescription') + ' ' + !!d().getElementById(c.getAttribute('aria-describedby')));
            c.focus(); key(c, ' '); key(c, 'ArrowRight'); key(c, 'Enter');
            log('keyboard: ' + v() + ', on the bin ' + (mid(c) === mid(obj('{{bin.Id}}'))) + ', ' + P().frameLive.textContent);
            var r = c.getBoundingClientRect();
            c.dispatchEvent(new PointerEvent('pointerdown', { bubbles: true, pointerId: 1, clientX: r.left + 2, clientY: r.top + 2 }));
            c.dispatchEvent(new PointerEvent('pointerup', { bubbles: true, pointerId: 1, clientX: r.left + 2, clientY: r.top + 2 }));
            obj('{{box.Id}}').click();
            log('tapped: ' + v() + ', on the box ' + (mid(c) === mid(obj('{{box.Id}}'))));
            """);

        // A tabIndex of 0 puts the card in the tab order. aria-describedby must name an element
        // that exists in the document.
        Assert.Contains("named: 0 draggable true", log);
        Assert.Contains("keyboard: bin, on the bin true, Dropped on", log);
        Assert.Contains("tapped: box, on the box true", log);
    }
}
