using NortaRo.Core.IO;
using NortaRo.Core.Models3D;
using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Player;

/// <summary>Trigger events, actions and conditions of a course published to the web folder, played in headless
/// Chromium with the learner's pointer, touch, key and window actions dispatched into the course's frame.</summary>
public sealed class TriggerPlayerTests : IDisposable
{
    /// <summary>
    /// Each test gets its own folder to publish into and to hold imported assets.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("nortaro-triggers-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>Scenario helpers: el(id) finds an object, mid(e) its centre, ptr/touch/key dispatch input events,
    /// v(name) reads a variable, shown(id) tells whether a layer shows and until(test) waits for a file to load
    /// (a model, a sound): it waits on file reads rather than timers, as virtual time stands still only for those.</summary>
    private const string Helpers = """
          function el(id) { return d().querySelector('[data-id="' + id + '"]'); }
          function mid(e) { var r = e.getBoundingClientRect(); return [r.left + r.width / 2, r.top + r.height / 2]; }
          function ptr(type, target, x, y) { target.dispatchEvent(new (w().PointerEvent)(type, { bubbles: true, cancelable: true, composed: true, clientX: x, clientY: y, pointerId: 1, pointerType: 'mouse', isPrimary: true })); }
          function touch(type, target, x, y) { var t = new (w().Touch)({ identifier: 1, target: target, clientX: x, clientY: y }); target.dispatchEvent(new (w().TouchEvent)(type, { bubbles: true, cancelable: true, touches: type === 'touchend' ? [] : [t], changedTouches: [t] })); }
          function key(target, k) { target.dispatchEvent(new (w().KeyboardEvent)('keydown', { bubbles: true, key: k })); }
          function v(name) { return w().NortaRoPlayer.getVar(name); }
          function shown(id) { return !d().querySelector('[data-layer-id="' + id + '"]').hidden; }
          function read() { return new Promise(function (r) { var x = new XMLHttpRequest(); x.open('GET', 'index.html'); x.onloadend = r; x.send(); }); }
          function until(test, n) { n = n == null ? 3000 : n; return test() || n <= 0 ? Promise.resolve() : read().then(function () { return until(test, n - 1); }); }
        """;

    /// <summary>
    /// Every text variable starts as "", so a trigger that never fired logs an empty value. Asserts
    /// such as "pressed: \n" rely on that, with the newline ending the log entry.
    /// </summary>
    private static Project Course(params string[] textVariables)
    {
        var project = Project.CreateNew("Trigger test");
        foreach (var name in textVariables)
            project.Variables.Add(new Variable { Name = name, Type = VariableType.Text, DefaultValue = VarValue.FromText("") });
        return project;
    }

    private static Slide First(Project project) => project.Scenes[0].Slides[0];

    /// <summary>
    /// Names are made from the type and the count of objects already on the base layer, so two
    /// objects on one slide never share a name.
    /// </summary>
    private static T Add<T>(Slide slide, T o, double x, double y, double w = 120, double h = 100) where T : SlideObject
    {
        o.Name = typeof(T).Name + " " + slide.BaseLayer.Objects.Count;
        o.X = x; o.Y = y; o.Width = w; o.Height = h;
        slide.BaseLayer.Objects.Add(o);
        return o;
    }

    private static ShapeObject Box(Slide slide, double x, double y, double w = 120, double h = 100) =>
        Add(slide, new ShapeObject { Fill = "#3366CC" }, x, y, w, h);

    /// <summary>
    /// The trigger joins the layer's list as soon as it is made. Returning it lets a test refer to
    /// it later.
    /// </summary>
    private static Trigger On(Layer layer, TriggerEvent e, TriggerAction a, params TriggerCondition[] conditions)
    {
        var t = Trigger.Create(a, e, conditions);
        layer.Triggers.Add(t);
        return t;
    }

    private static AdjustVariableAction Set(string name, string value) =>
        new() { VariableName = name, Operation = VariableOperation.Assign, Value = ValueOperand.Literal(VarValue.FromText(value)) };

    /// <summary>
    /// Ten seconds is the default budget. Slower scenarios pass their own.
    /// </summary>
    private string Play(Project project, string scenario, int budgetMs = 10_000) =>
        PlayerBrowser.Run(PlayerBrowser.Publish(project, _dir), Helpers + scenario, budgetMs: budgetMs);

    [Fact]
    public void A_click_outside_the_box_and_swipes_fire_their_triggers()
    {
        // A Try Me step as the simulation builder makes it: a click on the box moves on, any other click shows Try Again.
        var project = Course("swiped", "flicked");
        var slide = First(project);
        var hot = Add(slide, new HotspotObject(), 100, 100, 200, 100);
        var panel = Box(slide, 500, 300, 300, 200);
        var tryAgain = slide.CreateLayer("Try Again");
        slide.Layers.Add(tryAgain);
        On(slide.BaseLayer, new ClickOutsideEvent { ObjectIds = [hot.Id] }, new ShowLayerAction { LayerId = tryAgain.Id });
        On(slide.BaseLayer, new SwipeEvent { Direction = SwipeDirection.Left }, Set("swiped", "left"));
        On(slide.BaseLayer, new SwipeEvent { Direction = SwipeDirection.Up, ObjectId = panel.Id }, Set("flicked", "up on the panel"));

        // The first pointer swipe moves 60 px left. The second moves only 10 px, so the value
        // stays "left" from the first. The touch swipe at x = 200 moves up 80 px away from the
        // panel, so the panel-narrowed trigger must not fire until the swipe starts on the panel.
        var log = Play(project, $$"""
              el('{{hot.Id}}').click();
              log('after box: ' + shown('{{tryAgain.Id}}'));
              var slideEl = d().querySelector('.cf-slide');
              slideEl.click();
              log('after outside: ' + shown('{{tryAgain.Id}}'));
              ptr('pointerdown', slideEl, 700, 200); ptr('pointerup', slideEl, 640, 205);
              ptr('pointerdown', slideEl, 700, 200); ptr('pointerup', slideEl, 690, 205);
              log('swiped: ' + v('swiped'));
              var p = mid(el('{{panel.Id}}'));
              touch('touchstart', slideEl, 200, p[1]); touch('touchend', slideEl, 200, p[1] - 80);
              log('up elsewhere: ' + v('flicked'));
              touch('touchstart', el('{{panel.Id}}'), p[0], p[1]); touch('touchend', el('{{panel.Id}}'), p[0] + 5, p[1] - 80);
              log('up on panel: ' + v('flicked'));
            """);

        // A click on the hotspot must not count as a click outside it. Only the click on the bare
        // slide shows Try Again.
        Assert.Contains("after box: false", log);
        Assert.Contains("after outside: true", log);
        Assert.Contains("swiped: left", log);
        Assert.Contains("up elsewhere: \n", log);
        Assert.Contains("up on panel: up on the panel", log);
    }

    [Fact]
    public void A_hover_undoes_itself_on_leave_and_a_key_press_is_narrowed_to_its_object()
    {
        var project = Course("pressed", "any");
        var slide = First(project);
        var tipped = Box(slide, 100, 100);
        var noted = Box(slide, 300, 100);
        var field = Add(slide, new ButtonObject { Text = RichText.FromPlain("Field", 16) }, 500, 100);
        var tip = slide.CreateLayer("Tip");
        var note = slide.CreateLayer("Note");
        slide.Layers.Add(tip);
        slide.Layers.Add(note);
        // Hover restores on leave unless RestoreOnLeave is false, so the tip hides again on
        // mouseleave while the note stays shown.
        On(slide.BaseLayer, new HoverEvent { ObjectId = tipped.Id }, new ShowLayerAction { LayerId = tip.Id });
        On(slide.BaseLayer, new HoverEvent { ObjectId = noted.Id, RestoreOnLeave = false }, new ShowLayerAction { LayerId = note.Id });
        On(slide.BaseLayer, new KeyPressEvent { Key = "k", ObjectId = field.Id }, Set("pressed", "k on the field"));
        // AnyKey matches a character key but not Shift, as the "any after shift" assert shows.
        On(slide.BaseLayer, new KeyPressEvent { Key = KeyPressEvent.AnyKey }, Set("any", "a key"));

        // The hover events are sent without bubbling, as browsers send mouseenter and mouseleave.
        // 'K' on the focused field must match the trigger's "k", while 'k' on the page body must
        // not reach the field-narrowed trigger.
        var log = Play(project, $$"""
              function hover(id, type) { el(id).dispatchEvent(new (w().MouseEvent)(type, { bubbles: false })); }
              hover('{{tipped.Id}}', 'mouseenter'); log('tip on enter: ' + shown('{{tip.Id}}'));
              hover('{{tipped.Id}}', 'mouseleave'); log('tip on leave: ' + shown('{{tip.Id}}'));
              hover('{{noted.Id}}', 'mouseenter'); hover('{{noted.Id}}', 'mouseleave'); log('note on leave: ' + shown('{{note.Id}}'));
              key(d().body, 'Shift');
              log('any after shift: ' + v('any'));
              key(d().body, 'k');
              log('k on the page: ' + v('pressed') + ', any: ' + v('any'));
              el('{{field.Id}}').focus(); key(el('{{field.Id}}'), 'K');
              log('k on the field: ' + v('pressed'));
            """);

        Assert.Contains("tip on enter: true", log);
        Assert.Contains("tip on leave: false", log);
        Assert.Contains("note on leave: true", log);
        Assert.Contains("any after shift: \n", log);
        Assert.Contains("k on the page: , any: a key", log);
        Assert.Contains("k on the field: k on the field", log);
    }

    [Fact]
    public void State_changes_fire_by_their_match_and_choices_fire_on_selecting_or_clearing()
    {
        var project = Course("cleared", "picked");
        project.Variables.Add(new Variable { Name = "allDone", Type = VariableType.Number, DefaultValue = VarValue.FromNumber(0) });
        project.Variables.Add(new Variable { Name = "noneDone", Type = VariableType.Number, DefaultValue = VarValue.FromNumber(0) });
        var slide = First(project);
        var a = Box(slide, 100, 100);
        var b = Box(slide, 300, 100);
        foreach (var box in new[] { a, b }) box.States.Add(new ObjectState { Name = "Done" });
        var doA = Add(slide, new ButtonObject(), 100, 300, 80, 40);
        var doB = Add(slide, new ButtonObject(), 200, 300, 80, 40);
        var undoA = Add(slide, new ButtonObject(), 300, 300, 80, 40);
        var undoB = Add(slide, new ButtonObject(), 400, 300, 80, 40);
        On(slide.BaseLayer, new ClickEvent { ObjectId = doA.Id }, new ChangeStateAction { ObjectId = a.Id, StateName = "Done" });
        On(slide.BaseLayer, new ClickEvent { ObjectId = doB.Id }, new ChangeStateAction { ObjectId = b.Id, StateName = "Done" });
        On(slide.BaseLayer, new ClickEvent { ObjectId = undoA.Id }, new ChangeStateAction { ObjectId = a.Id, StateName = "Normal" });
        On(slide.BaseLayer, new ClickEvent { ObjectId = undoB.Id }, new ChangeStateAction { ObjectId = b.Id, StateName = "Normal" });
        var add = (string name) => new AdjustVariableAction { VariableName = name, Operation = VariableOperation.Add, Value = ValueOperand.Literal(VarValue.FromNumber(1)) };
        // All fires only when the last of a and b reaches Done. None fires only when the last of
        // them leaves it. Setting an object to the state it already has fires nothing, so "b
        // again" stays at 1.
        On(slide.BaseLayer, new StateChangeEvent { ObjectId = a.Id, OtherObjectIds = [b.Id], StateName = "Done", Match = StateMatch.All }, add("allDone"));
        On(slide.BaseLayer, new StateChangeEvent { ObjectId = a.Id, OtherObjectIds = [b.Id], StateName = "Done", Match = StateMatch.None }, add("noneDone"));
        var question = Add(slide, new QuizQuestionObject
        {
            QuestionType = QuestionType.MultipleResponse, Prompt = "Pick",
            Choices = { new QuizChoice { Text = "One", IsCorrect = true }, new QuizChoice { Text = "Two" } },
        }, 100, 400, 600, 250);
        var one = question.Choices[0];
        // Selected = false makes this trigger fire on clearing the choice. The other trigger keeps
        // the default and fires on selecting it.
        On(slide.BaseLayer, new ChoiceSelectionEvent { ObjectId = question.Id, ChoiceId = one.Id, Selected = false }, Set("cleared", "one cleared"));
        On(slide.BaseLayer, new ChoiceSelectionEvent { ObjectId = question.Id, ChoiceId = one.Id }, Set("picked", "one picked"));

        // The counts run as follows. a alone gives 0 0. Both give 1 0. b again stays 1. Undoing
        // and redoing a gives 2. Undoing a leaves b done, so noneDone stays 0. Undoing b gives 2
        // 1.
        var log = Play(project, $$"""
              el('{{doA.Id}}').click(); log('a done: ' + v('allDone') + ' ' + v('noneDone'));
              el('{{doB.Id}}').click(); log('both done: ' + v('allDone') + ' ' + v('noneDone'));
              el('{{doB.Id}}').click(); log('b again: ' + v('allDone'));
              el('{{undoA.Id}}').click(); el('{{doA.Id}}').click(); log('a again: ' + v('allDone'));
              el('{{undoA.Id}}').click(); log('a undone: ' + v('noneDone'));
              el('{{undoB.Id}}').click(); log('none done: ' + v('allDone') + ' ' + v('noneDone'));
              var box = d().querySelector('[data-id="{{question.Id}}"] input[value="{{one.Id}}"]');
              box.click(); log('select: ' + v('picked') + '|' + v('cleared'));
              box.click(); log('clear: ' + v('cleared'));
            """);

        Assert.Contains("a done: 0 0", log);
        Assert.Contains("both done: 1 0", log);
        Assert.Contains("b again: 1", log);
        Assert.Contains("a again: 2", log);
        Assert.Contains("a undone: 0", log);
        Assert.Contains("none done: 2 1", log);
        Assert.Contains("select: one picked|\n", log);
        Assert.Contains("clear: one cleared", log);
    }

    [Fact]
    public void Dragging_an_object_fires_drag_start_over_drop_meeting_and_leaving_the_slide()
    {
        var project = Course("start", "over", "drop", "meet", "gone", "late");
        var slide = First(project);
        var card = Box(slide, 100, 100);
        var bin = Box(slide, 500, 100, 160, 160);
        var magnet = Box(slide, 100, 400);
        var late = Box(slide, 800, 400);
        // The object appears only partway into the slide's timeline, so its Enters trigger must
        // not fire at load and must fire by the 1200 ms check.
        late.Timeline.Spans = [TimelineSpan.ToEnd(0.8)];
        var layer = slide.BaseLayer;
        On(layer, new DragStartEvent { ObjectId = card.Id }, Set("start", "started"));
        On(layer, new DragOverEvent { ObjectId = card.Id, TargetIds = [bin.Id], Kind = DragOverKind.DraggedOver }, Set("over", "over the bin"));
        On(layer, new DragOverEvent { ObjectId = card.Id, TargetIds = [bin.Id], Kind = DragOverKind.DraggedOut }, Set("over", "out of the bin"));
        On(layer, new DropEvent { ObjectId = card.Id, TargetIds = [bin.Id], Kind = DropKind.DroppedOn }, Set("drop", "on the bin"));
        On(layer, new DropEvent { ObjectId = card.Id, TargetIds = [bin.Id], Kind = DropKind.DroppedOutside }, Set("drop", "outside"));
        On(layer, new IntersectEvent { ObjectId = card.Id, OtherObjectIds = [magnet.Id], Kind = IntersectKind.Begins }, Set("meet", "met the magnet"));
        On(layer, new ObjectOnSlideEvent { ObjectId = card.Id, Kind = OnSlideKind.Leaves }, Set("gone", "left the slide"));
        On(layer, new ObjectOnSlideEvent { ObjectId = late.Id, Kind = OnSlideKind.Enters }, Set("late", "entered"));

        // A press alone starts no drag; the first move does. The card then goes over the bin, 300
        // px below it, and back to drop on it. A second drag ends on the magnet, still on the
        // slide. A third ends 200 px left of the slide's left edge, which fires Leaves.
        var log = Play(project, $$"""
              var c = el('{{card.Id}}');
              log('late at first: ' + v('late'));
              var s = mid(c), b = mid(el('{{bin.Id}}')), m = mid(el('{{magnet.Id}}'));
              ptr('pointerdown', c, s[0], s[1]);
              log('pressed: ' + v('start'));
              ptr('pointermove', c, b[0], b[1]); log('moved: ' + v('start') + ', ' + v('over'));
              ptr('pointermove', c, b[0], b[1] + 300); log('away: ' + v('over'));
              ptr('pointermove', c, b[0], b[1]); ptr('pointerup', c, b[0], b[1]); log('released: ' + v('drop') + ', ' + v('over'));
              var s2 = mid(c);
              ptr('pointerdown', c, s2[0], s2[1]); ptr('pointermove', c, m[0], m[1]); ptr('pointerup', c, m[0], m[1]);
              log('at magnet: ' + v('drop') + ', ' + v('meet') + ', gone: ' + v('gone'));
              var s3 = mid(c), slideLeft = d().querySelector('.cf-slide').getBoundingClientRect().left;
              ptr('pointerdown', c, s3[0], s3[1]); ptr('pointermove', c, slideLeft - 200, s3[1]); ptr('pointerup', c, slideLeft - 200, s3[1]);
              log('off the slide: ' + v('gone'));
              return after(1200, function () { log('late later: ' + v('late')); });
            """);

        Assert.Contains("late at first: \n", log);
        Assert.Contains("pressed: \n", log);
        Assert.Contains("moved: started, over the bin", log);
        Assert.Contains("away: out of the bin", log);
        Assert.Contains("released: on the bin, out of the bin", log);
        // Dropping on the magnet is outside the bin and starts the intersection, while the card
        // stays on the slide.
        Assert.Contains("at magnet: outside, met the magnet, gone: \n", log);
        Assert.Contains("off the slide: left the slide", log);
        Assert.Contains("late later: entered", log);
    }

    [Fact]
    public void Narrowing_the_window_fires_breakpoint_and_orientation_changes()
    {
        var project = Course("tablet", "phone", "portrait");
        project.Variables.Add(new Variable { Name = "changes", Type = VariableType.Number, DefaultValue = VarValue.FromNumber(0) });
        var slide = First(project);
        On(slide.BaseLayer, new BreakpointChangedEvent { Breakpoint = Breakpoint.Tablet }, Set("tablet", "tablet"));
        On(slide.BaseLayer, new BreakpointChangedEvent { Breakpoint = Breakpoint.Mobile }, Set("phone", "mobile"));
        // A breakpoint trigger with no breakpoint set fires on every change, so "changes" counts 1
        // after 800 px and 2 after 500 px.
        On(slide.BaseLayer, new BreakpointChangedEvent(), new AdjustVariableAction { VariableName = "changes", Operation = VariableOperation.Add, Value = ValueOperand.Literal(VarValue.FromNumber(1)) });
        On(slide.BaseLayer, new OrientationChangedEvent { Orientation = ScreenOrientation.Portrait }, Set("portrait", "portrait"));

        // The frame is resized as a window would be; the resize event the browser sends then is sent here too, as
        // headless Chromium's virtual time does not always run the rendering step that sends it.
        var log = Play(project, """
              function resize(width, height) { frame.style.width = width + 'px'; frame.style.height = height + 'px'; if (w().innerWidth === width) w().dispatchEvent(new (w().Event)('resize')); }
              return after(300).then(function () {
                log('wide: ' + v('tablet') + '|' + v('phone') + '|' + v('changes') + '|' + v('portrait'));
                resize(800, 800);
                return after(300, function () { log('800: ' + v('tablet') + '|' + v('phone') + '|' + v('changes') + '|' + v('portrait')); });
              }).then(function () {
                resize(500, 900);
                return after(300, function () { log('500: ' + v('phone') + '|' + v('changes') + '|' + v('portrait')); });
              });
            """);

        // Nothing fires at load. Only an actual width or orientation change fires.
        Assert.Contains("wide: ||0|", log);
        Assert.Contains("800: tablet||1|", log);
        Assert.Contains("500: mobile|2|portrait", log);
    }

    [Fact]
    public void Media_changes_fire_their_triggers_and_a_button_mutes_and_unmutes()
    {
        var project = Course("speed", "volume", "seek");
        var slide = First(project);
        // The asset goes into assets-Web under the same folder the course is published to. The
        // store is closed once the using block ends.
        using (var store = new FileAssetStore(Path.Combine(_dir, "assets-Web")))
        {
            var asset = store.Import(new MemoryStream(PlayerBrowser.Wav(2)), "tone.wav");
            project.Assets.Add(asset);
            var audio = Add(slide, new AudioObject { AssetId = asset.Id, ShowControls = true, Volume = 0.5 }, 100, 100, 300, 60);
            var mute = Add(slide, new ButtonObject(), 100, 300, 100, 40);
            On(slide.BaseLayer, new ClickEvent { ObjectId = mute.Id }, new AdjustMediaAction { ObjectId = audio.Id, Adjustment = MediaAdjustment.ToggleMute });
            On(slide.BaseLayer, new MediaChangedEvent { ObjectId = audio.Id, Change = MediaChange.Speed }, Set("speed", "faster"));
            On(slide.BaseLayer, new MediaChangedEvent { ObjectId = audio.Id, Change = MediaChange.Volume }, Set("volume", "changed"));
            On(slide.BaseLayer, new MediaChangedEvent { ObjectId = audio.Id, Change = MediaChange.Seek }, Set("seek", "sought"));

            // Rate, seek and volume are changed only after metadata loads (readyState 1). The seek
            // step waits until seeking ends and the trigger has set its variable.
            var log = Play(project, $$"""
                  var m = el('{{audio.Id}}').querySelector('audio, video');
                  log('at start: ' + v('speed') + '|' + v('volume') + '|' + v('seek'));
                  return until(function () { return m.readyState >= 1; }).then(function () {
                    m.playbackRate = 1.5;
                    return after(200);
                  }).then(function () {
                    log('rate: ' + v('speed') + '|' + v('volume'));
                    m.currentTime = 1;
                    return until(function () { return !m.seeking && v('seek'); }).then(function () { log('seek: ' + v('seek')); });
                  }).then(function () {
                    el('{{mute.Id}}').click(); log('muted: ' + m.muted);
                    return after(200, function () { log('by the button: ' + v('volume')); el('{{mute.Id}}').click(); log('unmuted: ' + !m.muted); m.volume = 0.2; });
                  }).then(function () { return after(200, function () { log('volume: ' + v('volume')); }); });
                """);

            Assert.Contains("at start: ||", log);
            Assert.Contains("rate: faster|", log);
            Assert.Contains("seek: sought", log);
            Assert.Contains("muted: true", log);
            Assert.Contains("unmuted: true", log);
            // Muting from the button must not count as a learner's volume change. Only setting the
            // volume to 0.2 after unmuting fires the Volume trigger.
            Assert.Contains("by the button: \n", log);
            Assert.Contains("volume: changed", log);
        }
    }

    [Fact]
    public void Typing_fires_after_its_pause_or_on_commit_as_each_trigger_times_it()
    {
        var project = Course("typed", "committed");
        var slide = First(project);
        var entry = Add(slide, new TextEntryObject(), 100, 100, 300, 40);
        // With a 300 ms pause, the check at 150 ms after the second input finds nothing. The check
        // 400 ms later, 550 ms after the last input, finds "paused".
        On(slide.BaseLayer, new TextEnteredEvent { ObjectId = entry.Id, Timing = TextEntryTiming.OnInput, DebounceMs = 300 }, Set("typed", "paused"));
        On(slide.BaseLayer, new TextEnteredEvent { ObjectId = entry.Id, Timing = TextEntryTiming.OnChange }, Set("committed", "committed"));

        var log = Play(project, $$"""
              var input = el('{{entry.Id}}').querySelector('input, textarea');
              input.value = 'An'; input.dispatchEvent(new (w().Event)('input', { bubbles: true }));
              return after(150).then(function () {
                input.value = 'Ann'; input.dispatchEvent(new (w().Event)('input', { bubbles: true }));
                return after(150, function () { log('typing: ' + v('typed')); });
              }).then(function () { return after(400, function () { log('paused: ' + v('typed') + '|' + v('committed')); }); })
                .then(function () { input.dispatchEvent(new (w().Event)('change', { bubbles: true })); log('commit: ' + v('committed')); });
            """);

        Assert.Contains("typing: \n", log);
        // The OnChange trigger waits for the change event and ignores input events.
        Assert.Contains("paused: paused|\n", log);
        Assert.Contains("commit: committed", log);
    }

    [Fact]
    public void Lightbox_and_course_completion_triggers_fire_only_for_their_slide_and_status()
    {
        var project = Course("closed", "failed");
        project.Variables.Add(new Variable { Name = "passes", Type = VariableType.Number, DefaultValue = VarValue.FromNumber(0) });
        var slide = First(project);
        var glossary = Slide.CreateFixed("Glossary");
        var help = Slide.CreateFixed("Help");
        project.Scenes[0].Slides.Add(glossary);
        project.Scenes[0].Slides.Add(help);
        var openGlossary = Add(slide, new ButtonObject(), 100, 100, 100, 40);
        var openHelp = Add(slide, new ButtonObject(), 300, 100, 100, 40);
        var pass = Add(slide, new ButtonObject(), 500, 100, 100, 40);
        On(slide.BaseLayer, new ClickEvent { ObjectId = openGlossary.Id }, new LightboxSlideAction { SlideId = glossary.Id });
        On(slide.BaseLayer, new ClickEvent { ObjectId = openHelp.Id }, new LightboxSlideAction { SlideId = help.Id });
        On(slide.BaseLayer, new ClickEvent { ObjectId = pass.Id }, new CompleteCourseAction { Status = CourseCompletionStatus.Passed });
        // The trigger is narrowed to the help slide, so closing the glossary lightbox leaves
        // "closed" empty.
        On(slide.BaseLayer, new LightboxClosedEvent { SlideId = help.Id }, Set("closed", "help closed"));
        On(slide.BaseLayer, new CourseCompletionChangedEvent { Status = CompletionStatusFilter.Failed }, Set("failed", "failed"));
        On(slide.BaseLayer, new CourseCompletionChangedEvent { Status = CompletionStatusFilter.Passed },
            new AdjustVariableAction { VariableName = "passes", Operation = VariableOperation.Add, Value = ValueOperand.Literal(VarValue.FromNumber(1)) });

        var log = Play(project, $$"""
              function close() { d().querySelector('.cf-lightbox-close').click(); }
              el('{{openGlossary.Id}}').click(); close(); log('glossary: ' + v('closed'));
              el('{{openHelp.Id}}').click(); close(); log('help: ' + v('closed'));
              el('{{pass.Id}}').click(); el('{{pass.Id}}').click();
              log('course: ' + v('passes') + '|' + v('failed'));
            """);

        Assert.Contains("glossary: \n", log);
        Assert.Contains("help: help closed", log);
        Assert.Contains("course: 1|\n", log);
    }

    [Fact]
    public void A_choice_changes_state_and_list_conditions_read_the_count_or_an_item()
    {
        var project = Course("count", "second", "outside");
        project.Variables.Add(new Variable { Name = "colours", Type = VariableType.List, DefaultValue = VarValue.FromList(["red", "green", "blue"]) });
        var slide = First(project);
        var lamp = Box(slide, 700, 100);
        lamp.States.Add(new ObjectState { Name = "Lit" });
        var question = Add(slide, new QuizQuestionObject
        {
            QuestionType = QuestionType.MultipleChoice, Prompt = "Pick",
            Choices = { new QuizChoice { Text = "A" }, new QuizChoice { Text = "B", IsCorrect = true }, new QuizChoice { Text = "C" } },
        }, 100, 100, 500, 300);
        var go = Add(slide, new ButtonObject(), 100, 450, 100, 40);
        var layer = slide.BaseLayer;
        // With a ChoiceId, a state change acts on one choice of the question: B is checked and C's
        // label is hidden.
        On(layer, new ClickEvent { ObjectId = go.Id }, new ChangeStateAction { ObjectId = question.Id, ChoiceId = question.Choices[1].Id, StateName = "Selected" });
        On(layer, new ClickEvent { ObjectId = go.Id }, new ChangeStateAction { ObjectId = question.Id, ChoiceId = question.Choices[2].Id, StateName = "Hidden" });
        On(layer, new ClickEvent { ObjectId = go.Id }, new ChangeStateAction { ObjectId = lamp.Id, StateName = "Lit" });
        On(layer, new ClickEvent { ObjectId = go.Id }, Set("count", "three"),
            new VariableCondition { VariableName = "colours", Part = ListPart.Count, Operator = CompareOperator.Equal, Value = ValueOperand.Literal(VarValue.FromNumber(3)) });
        // Item indexes count from 1, so index 2 of red, green, blue is "green".
        On(layer, new ClickEvent { ObjectId = go.Id }, Set("second", "green"),
            new VariableCondition { VariableName = "colours", Part = ListPart.ItemAt, Index = ValueOperand.Literal(VarValue.FromNumber(2)), Operator = CompareOperator.Equal, Value = ValueOperand.Literal(VarValue.FromText("green")) });
        // Index 5 of a three-item list reads as empty.
        On(layer, new ClickEvent { ObjectId = go.Id }, Set("outside", "empty"),
            new VariableCondition { VariableName = "colours", Part = ListPart.ItemAt, Index = ValueOperand.Literal(VarValue.FromNumber(5)), Operator = CompareOperator.IsEmpty });

        var log = Play(project, $$"""
              el('{{go.Id}}').click();
              var q = el('{{question.Id}}');
              function choice(id) { return q.querySelector('input[value="' + id + '"]'); }
              log('B checked: ' + choice('{{question.Choices[1].Id}}').checked);
              log('C hidden: ' + choice('{{question.Choices[2].Id}}').closest('label').hidden);
              log('lamp: ' + el('{{lamp.Id}}').getAttribute('data-state'));
              log('lists: ' + v('count') + '|' + v('second') + '|' + v('outside'));
            """);

        Assert.Contains("B checked: true", log);
        Assert.Contains("C hidden: true", log);
        Assert.Contains("lamp: Lit", log);
        Assert.Contains("lists: three|green|empty", log);
    }

    [Fact]
    public void A_360_view_turns_to_its_target_over_the_duration()
    {
        var project = Course();
        var slide = First(project);
        var pano = Add(slide, new PanoramaObject(), 100, 100, 600, 300);
        var go = Add(slide, new ButtonObject(), 100, 450, 100, 40);
        On(slide.BaseLayer, new ClickEvent { ObjectId = go.Id }, new SetPanoramaViewAction { ObjectId = pano.Id, Yaw = 90, Pitch = 0, Duration = 1 });

        // The turn takes 1 s, so at 500 ms the position lies between its start and the end. A
        // 90-degree yaw is a quarter of 360, which the end check reads as 25.
        var log = Play(project, $$"""
              function x() { return parseFloat(el('{{pano.Id}}').querySelector('.cf-panorama-image').style.backgroundPosition); }
              var before = x();
              el('{{go.Id}}').click();
              return after(500).then(function () {
                var half = x();
                log('midway: ' + (half > before && half < 25));
                return after(900, function () { log('end: ' + x()); });
              });
            """);

        Assert.Contains("midway: true", log);
        Assert.Contains("end: 25", log);
    }

    [Fact]
    public void A_3d_model_turns_to_its_target_angles_over_the_duration()
    {
        var project = Course();
        var slide = First(project);
        var obj = Path.Combine(_dir, "cube.obj");
        // The model is a unit cube: eight vertices and six four-sided faces.
        File.WriteAllText(obj, "v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nv 0 0 1\nv 1 0 1\nv 1 1 1\nv 0 1 1\n" +
            "f 1 2 3 4\nf 5 6 7 8\nf 1 2 6 5\nf 2 3 7 6\nf 3 4 8 7\nf 4 1 5 8\n");
        using (var store = new FileAssetStore(Path.Combine(_dir, "assets-Web")))
            project.Assets.Add(ModelImporter.StoreGlb(store, ModelImporter.Import(obj), "cube.obj"));
        var model = Add(slide, new Model3DObject { AssetId = project.Assets[0].Id }, 100, 100, 400, 300);
        var go = Add(slide, new ButtonObject(), 600, 100, 100, 40);
        On(slide.BaseLayer, new ClickEvent { ObjectId = go.Id }, new RotateModelAction { ObjectId = model.Id, RotationX = 30, RotationY = 60, RotationZ = 90, Duration = 1 });

        // until polls with file reads until the model's view state exists, since that state only
        // appears once the model has loaded. Checks at 500 ms and 1300 ms fall midway through and
        // after the 1 s turn.
        var log = Play(project, $$"""
              function view() { var m = w().NortaRoPlayer.state.objects['{{model.Id}}']._model3d; return m ? m.state : null; }
              return until(view).then(function () {
                log('loaded: ' + !!view());
                el('{{go.Id}}').click();
                return after(500, function () { var s = view(); log('midway: ' + (s.rz > 0 && s.rz < 90 && s.ry > 0 && s.ry < 60)); });
              }).then(function () { return after(800, function () { var s = view(); log('end: ' + [s.rx, s.ry, s.rz].join(' ')); }); });
            """);

        Assert.Contains("loaded: true", log);
        Assert.Contains("midway: true", log);
        Assert.Contains("end: 30 60 90", log);
    }
}
