using NortaRo.Core.Animation;
using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Player;

/// <summary>Animations, transitions, timing and states of a course published to the web folder, played in headless
/// Chromium: what the learner sees at the times the scenario waits for.</summary>
public sealed class AnimationPlayerTests : IDisposable
{
    /// <summary>
    /// Each test gets its own folder for the published course and its assets.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("nortaro-anim-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>Scenario helpers: <c>el(name)</c> finds an object by its name, <c>at(s, fn)</c> runs fn at s seconds of
    /// the slide's timeline, <c>shown(e)</c> tells whether it is drawn, <c>cs(e)</c> is its computed style.</summary>
    private const string Helpers = """
        var el = function (name) { var o = Object.values(w().NortaRoPlayer.state.objects).find(function (x) { return x.name === name; }); return o && d().querySelector('.cf-slide:not(.cf-slide-leaving) [data-id="' + o.id + '"]'); };
        var at = function (s, fn) { return after(Math.max(0, s * 1000 - (Date.now() - w().NortaRoPlayer.state.slideStartedAt)), fn); };
        var cs = function (e) { return w().getComputedStyle(e); };
        var shown = function (e) { return !!e && cs(e).display !== 'none'; };
        """;

    /// <summary>
    /// Every box is 100 x 100, so the positions alone tell them apart.
    /// </summary>
    private static ShapeObject Box(string name, double x, double y) =>
        new() { Name = name, X = x, Y = y, Width = 100, Height = 100, Fill = "#3366cc" };

    /// <summary>
    /// The helpers come before the scenario so it can call el, at, cs and shown. at counts from
    /// slideStartedAt, so a time already passed runs at once. el looks only in the slide that is
    /// not leaving.
    /// </summary>
    private string Play(Project project, string scenario) =>
        PlayerBrowser.Run(PlayerBrowser.Publish(project, _dir), Helpers + scenario);

    [Fact]
    public void Entrance_exit_emphasis_and_motion_path_play_at_their_times()
    {
        var project = Project.CreateNew("Animations");
        var slide = project.Scenes[0].Slides[0];
        slide.BaseLayer.Duration = 8;
        var fly = Box("Fly", 400, 100);
        // ToEnd(1) shows the box from 1 s to the end of the slide, so it is not drawn at 0.6 s.
        fly.Timeline.Spans = [TimelineSpan.ToEnd(1)];
        // Flying in from the left over 2 s: at 1.8 s the translate is still negative, and by 4.5 s
        // the box rests at x = 400 with no translate.
        fly.Timeline.Entrance = new AnimationSpec { Effect = AnimationEffect.Fly, Direction = AnimationDirection.FromLeft, Duration = 2 };
        var leave = Box("Leave", 100, 300);
        // TimelineSpan.Of takes a start and a length, so Leave is shown for 0..2 s. The fade then
        // runs 2..4 s: still shown with opacity below 1 at 3.2 s, and gone by 4.5 s.
        leave.Timeline.Spans = [TimelineSpan.Of(0, 2)];
        leave.Timeline.Exit = new AnimationSpec { Effect = AnimationEffect.Fade, Duration = 2 };
        var spin = Box("Spin", 300, 300);
        // The spin runs from 1 to 3 s: turned at 1.8 s, and back to none at 4.5 s.
        spin.Timeline.Emphasis = [new EmphasisSpec { Kind = EmphasisKind.Spin, Start = 1, Duration = 2 }];
        var walk = Box("Walk", 500, 300);
        // A 300-unit line path over 1..3 s with linear easing: at 1.8 s it has gone 0.8 / 2 of 300
        // = 120, and all 300 by the end.
        var path = MotionPathFactory.Create(MotionPathKind.Line, 300, 0, project.SlideWidth, project.SlideHeight);
        path.Start = 1; path.Duration = 2; path.Easing = EasingKind.Linear;
        walk.Timeline.Paths = [path];
        foreach (var o in new SlideObject[] { fly, leave, spin, walk }) slide.BaseLayer.Objects.Add(o);

        // Offsets are divided by the player's scale so they are in slide units, whatever size the
        // stage is drawn at.
        var log = Play(project, """
            var home = el('Walk').getBoundingClientRect().left, scale = w().NortaRoPlayer.state.scale;
            return at(0.6, function () {
              log('fly before its span: ' + shown(el('Fly')));
            }).then(function () { return at(1.8, function () {
              log('fly moving: ' + cs(el('Fly')).translate);
              log('spin turning: ' + cs(el('Spin')).rotate);
              log('walk moved: ' + Math.round((el('Walk').getBoundingClientRect().left - home) / scale));
              log('leave shown: ' + shown(el('Leave')) + ' ' + cs(el('Leave')).filter);
            }); }).then(function () { return at(3.2, function () {
              log('leave fading: ' + shown(el('Leave')) + ' ' + cs(el('Leave')).filter);
            }); }).then(function () { return at(4.5, function () {
              log('fly landed: ' + cs(el('Fly')).translate + ' ' + Math.round((el('Fly').getBoundingClientRect().left - el('Fly').parentNode.getBoundingClientRect().left) / scale));
              log('spin done: ' + cs(el('Spin')).rotate);
              log('walk moved: ' + Math.round((el('Walk').getBoundingClientRect().left - home) / scale));
              log('leave gone: ' + !shown(el('Leave')));
            }); });
            """);

        Assert.Contains("fly before its span: false", log);
        Assert.Matches(@"fly moving: -\d+(\.\d+)?px\n", log);
        Assert.Matches(@"spin turning: -?[1-9]\d*(\.\d+)?deg", log);
        Assert.Contains("leave shown: true", log);
        Assert.Matches(@"leave fading: true opacity\(0\.\d+\)", log);
        Assert.Contains("fly landed: none 400", log);
        Assert.Contains("spin done: none", log);
        Assert.Contains("walk moved: 300", log);
        Assert.Contains("leave gone: true", log);
        // Any value from 40 to 199 passes, around the 120 expected at 1.8 s, to allow for timer
        // lag. The trailing newline stops a longer number from matching on its first digits.
        Assert.Matches(@"walk moved: (1[0-9]{2}|[4-9]\d)\n", log);
    }

    [Fact]
    public void Next_waits_for_the_timeline_and_the_slide_change_plays_the_incoming_slides_transition()
    {
        var project = Project.CreateNew("Transitions");
        var first = project.Scenes[0].Slides[0];
        first.BaseLayer.Duration = 1.5;
        // Next stays disabled until the 1.5 s timeline ends, so the check at 2 s finds it enabled.
        first.PlayerOptions = SlidePlayerOptions.Default with { NextEnabled = NextGate.AfterTimeline };
        first.BaseLayer.Objects.Add(Box("First", 100, 100));
        var second = Slide.CreateFixed("Second");
        // The transition belongs to the incoming slide. A 2 s push from the right leaves Second
        // still to the right of the stage 700 ms in, with the first slide pushed to the left.
        second.Transition = new SlideTransition { Kind = TransitionKind.Push, Direction = AnimationDirection.FromRight, Duration = 2 };
        second.BaseLayer.Objects.Add(Box("Second", 100, 100));
        project.Scenes[0].Slides.Add(second);

        var log = Play(project, """
            var stage = function () { return d().querySelector('.cf-stage').getBoundingClientRect(); };
            var slides = function () { return Array.prototype.map.call(d().querySelectorAll('.cf-slide'), function (s) {
              return s.getAttribute('aria-label') + '@' + Math.round((s.getBoundingClientRect().left - stage().left) / stage().width * 100); }).join(' '); };
            var next = d().querySelector('.cf-next');
            log('next at first: ' + next.disabled);
            return at(2, function () { log('next after the timeline: ' + next.disabled); next.click(); })
              .then(function () { return after(700, function () { log('during: ' + slides()); }); })
              .then(function () { return after(2000, function () { log('after: ' + slides()); }); });
            """);

        Assert.Contains("next at first: true", log);
        Assert.Contains("next after the timeline: false", log);
        // Left edges are a percentage of the stage width: Second lies between 10 and 99, and the
        // leaving slide between -10 and -99.
        Assert.Matches(@"during: Second@([1-9]\d) .+@-([1-9]\d)\n", log);
        Assert.Contains("after: Second@0\n", log);
    }

    [Fact]
    public void An_object_with_two_spans_shows_in_each()
    {
        var project = Project.CreateNew("Spans");
        var box = Box("Twice", 100, 100);
        // Shown 1.5..2.5 and 3.5..4.5, so on at 2 and 4, and off at 1, 3 and 5.
        box.Timeline.Spans = [TimelineSpan.Of(1.5, 1), TimelineSpan.Of(3.5, 1)];
        project.Scenes[0].Slides[0].BaseLayer.Objects.Add(box);

        var log = Play(project, """
            var seen = [];
            return [1, 2, 3, 4, 5].reduce(function (p, s) {
              return p.then(function () { return at(s, function () { seen.push(s + (shown(el('Twice')) ? ' on' : ' off')); }); });
            }, Promise.resolve()).then(function () { log(seen.join(', ')); });
            """);

        Assert.Contains("1 off, 2 on, 3 off, 4 on, 5 off", log);
    }

    [Fact]
    public void A_cue_point_fires_its_trigger_and_timeline_actions_move_the_clock()
    {
        var project = Project.CreateNew("Cue points");
        var slide = project.Scenes[0].Slides[0];
        slide.BaseLayer.Duration = 10;
        // The cue at 1.5 s hides Box, which is checked on either side of it at 1 s and 2 s.
        var cue = new CuePoint { Name = "Half", Time = 1.5 };
        slide.BaseLayer.CuePoints.Add(cue);
        var box = Box("Box", 100, 100);
        var late = Box("Late", 300, 100);
        // Late appears only from 6 s, so seeing it right after the click proves the seek to 7 s.
        late.Timeline.Spans = [TimelineSpan.ToEnd(6)];
        slide.BaseLayer.Objects.Add(box);
        slide.BaseLayer.Objects.Add(late);
        slide.BaseLayer.Triggers.Add(Trigger.Create(new ChangeStateAction { ObjectId = box.Id, StateName = "Hidden" }, new CuePointReachedEvent { CuePointId = cue.Id }));
        var seek = new ButtonObject { Name = "Seek", X = 100, Y = 300, Width = 100, Height = 40 };
        slide.BaseLayer.Objects.Add(seek);
        slide.BaseLayer.Triggers.Add(Trigger.Create(new SeekTimelineAction { Mode = SeekMode.Time, Time = 7, Then = SeekPlayback.Pause }, new ClickEvent { ObjectId = seek.Id }));

        var log = Play(project, """
            return at(1, function () { log('before cue: ' + shown(el('Box'))); })
              .then(function () { return at(2, function () { log('after cue: ' + shown(el('Box'))); el('Seek').click(); }); })
              .then(function () { return after(300, function () { log('seeked: ' + shown(el('Late'))); }); });
            """);

        Assert.Contains("before cue: true", log);
        Assert.Contains("after cue: false", log);
        Assert.Contains("seeked: true", log);
    }

    /// <summary>A tone of <paramref name="seconds"/> as a WAV file, imported into the store the publisher reads.</summary>
    private Asset Tone(Project project, string name, double seconds)
    {
        // 8 kHz mono 16-bit keeps the file small. The tone is 440 Hz at amplitude 8000.
        const int rate = 8000;
        var samples = (int)(rate * seconds);
        var file = Path.Combine(_dir, name + ".wav");
        using (var w = new BinaryWriter(File.Create(file)))
        {
            // The RIFF size is 36 plus the data bytes: 4 for "WAVE", 24 for the fmt chunk and 8
            // for the data header. Each sample is 2 bytes.
            w.Write("RIFF"u8); w.Write(36 + samples * 2); w.Write("WAVEfmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1);
            w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16); w.Write("data"u8); w.Write(samples * 2);
            for (var i = 0; i < samples; i++) w.Write((short)(8000 * Math.Sin(i * 2 * Math.PI * 440 / rate)));
        }
        // The store is disposed once the asset is imported; the project keeps only the Asset
        // record.
        using var store = new NortaRo.Core.IO.FileAssetStore(Path.Combine(_dir, "assets-Web"));
        var asset = store.Import(file);
        project.Assets.Add(asset);
        return asset;
    }

    [Fact]
    public void A_medium_starts_at_its_span_plays_its_trim_and_fires_its_cue_points()
    {
        var project = Project.CreateNew("Media timing");
        var slide = project.Scenes[0].Slides[0];
        slide.BaseLayer.Duration = 10;
        // The 8 s tone is trimmed to 2..4, and its span starts at 1 s. It is paused at 0.7 s and
        // must stop once it passes 4.
        var audio = new AudioObject { Name = "Sound", X = 100, Y = 100, Width = 300, Height = 40, AutoPlay = true, AssetId = Tone(project, "tone", 8).Id, TrimStart = 2, TrimEnd = 4 };
        audio.Timeline.Spans = [TimelineSpan.ToEnd(1)];
        // The cue at 3 s lies inside the trim. It has not fired at 2 s, where the medium has not
        // moved on, and the jump to 4.1 passes it.
        var cue = new CuePoint { Name = "Three", Time = 3 };
        audio.CuePoints.Add(cue);
        var box = Box("Box", 100, 300);
        slide.BaseLayer.Objects.Add(audio);
        slide.BaseLayer.Objects.Add(box);
        slide.BaseLayer.Triggers.Add(Trigger.Create(new ChangeStateAction { ObjectId = box.Id, StateName = "Hidden" }, new MediaCuePointReachedEvent { ObjectId = audio.Id, CuePointId = cue.Id }));

        var log = Play(project, """
            var m = function () { return el('Sound').querySelector('audio'); };
            var state = function () { return (m().paused ? 'paused' : 'playing') + ' at ' + m().currentTime.toFixed(1); };
            return at(0.7, function () { log('before its span: ' + state()); })
              .then(function () { return at(2, function () { log('in its span: ' + (m().paused ? 'paused' : 'playing') + ' within its trim ' + (m().currentTime >= 1.95 && m().currentTime < 4) + ' cue ' + !shown(el('Box'))); m().currentTime = 4.1; }); })
              .then(function () { return after(300, function () { log('past its trim: ' + (m().paused ? 'paused' : 'playing') + ' past its end ' + (m().currentTime >= 4) + ' cue ' + !shown(el('Box'))); }); });
            """);

        // Headless Chromium's virtual time does not move a playing medium on, so the test moves it past the trim.
        Assert.Contains("before its span: paused at 0.0", log);
        Assert.Contains("in its span: playing within its trim true cue false", log);
        Assert.Contains("past its trim: paused past its end true cue true", log);
    }

    [Fact]
    public void Audio_description_plays_only_when_turned_on()
    {
        var project = Project.CreateNew("Audio description");
        var slide = project.Scenes[0].Slides[0];
        // A DescriptionOnly medium stays silent until the learner turns audio description on.
        var described = new AudioObject { Name = "Description", X = 100, Y = 100, Width = 300, Height = 40, AutoPlay = true, DescriptionOnly = true, AssetId = Tone(project, "description", 6).Id };
        // The film plays regardless. Its description track joins only once the toggle is on,
        // giving "on+on". A tone is enough as a source because only play state is checked.
        var video = new VideoObject { Name = "Film", X = 100, Y = 200, Width = 320, Height = 180, AutoPlay = true, AssetId = Tone(project, "film", 6).Id, DescriptionAudioAssetId = Tone(project, "track", 6).Id };
        slide.BaseLayer.Objects.Add(described);
        slide.BaseLayer.Objects.Add(video);

        var log = Play(project, """
            var playing = function (name) { var ms = el(name).querySelectorAll('audio, video'); return Array.prototype.map.call(ms, function (m) { return m.paused ? 'off' : 'on'; }).join('+'); };
            return at(1, function () { log('off: ' + playing('Description') + ' ' + playing('Film')); d().querySelector('.cf-ad-toggle').click(); })
              .then(function () { return after(800, function () { log('on: ' + playing('Description') + ' ' + playing('Film') + ' ' + d().querySelector('.cf-ad-toggle').getAttribute('aria-pressed')); }); });
            """);

        Assert.Contains("off: off on", log);
        Assert.Contains("on: on on+on true", log);
    }

    [Fact]
    public void A_state_shows_its_own_members_alt_text_cursor_and_transition()
    {
        var project = Project.CreateNew("States");
        var slide = project.Scenes[0].Slides[0];
        var card = Box("Card", 100, 100);
        card.States.Add(new ObjectState { Name = "Hover" });
        // Back carries alt text, a cursor and a one-second fade, which shows as one running
        // animation 200 ms into the change.
        card.States.Add(new ObjectState { Name = "Back", AltText = "The back of the card", Cursor = ObjectCursor.Help, Transition = StateTransition.Create(StateTransitionKind.Fade, 1) });
        var hoverPart = Box("Hover part", 300, 100);
        // State members are drawn only while their owner is in that state, so both parts start
        // hidden.
        hoverPart.StateOf = new StateMembership { ObjectId = card.Id, State = "Hover" };
        var backPart = Box("Back part", 500, 100);
        backPart.StateOf = new StateMembership { ObjectId = card.Id, State = "Back" };
        var turn = new ButtonObject { Name = "Turn", X = 100, Y = 400, Width = 100, Height = 40 };
        foreach (var o in new SlideObject[] { card, hoverPart, backPart, turn }) slide.BaseLayer.Objects.Add(o);
        slide.BaseLayer.Triggers.Add(Trigger.Create(new ChangeStateAction { ObjectId = card.Id, StateName = "Back" }, new ClickEvent { ObjectId = turn.Id }));

        var log = Play(project, """
            var parts = function () { return 'hover ' + shown(el('Hover part')) + ', back ' + shown(el('Back part')); };
            log('normal: ' + parts());
            el('Turn').click();
            return after(200, function () {
              log('back: ' + parts() + ', alt ' + el('Card').getAttribute('aria-label') + ', cursor ' + cs(el('Card')).cursor + ', fading ' + el('Card').getAnimations().length);
            });
            """);

        Assert.Contains("normal: hover false, back false", log);
        Assert.Contains("back: hover false, back true, alt The back of the card, cursor help, fading 1", log);
    }

    [Fact]
    public void Layers_pause_the_base_timeline_resume_where_they_stopped_and_triggers_play_animations()
    {
        var project = Project.CreateNew("Layers");
        var slide = project.Scenes[0].Slides[0];
        slide.BaseLayer.Duration = 10;
        var late = Box("Late", 100, 100);
        late.Timeline.Spans = [TimelineSpan.ToEnd(3)];
        // With AutoPlay off, the spin waits for the Play click instead of starting with the
        // timeline.
        var spin = new EmphasisSpec { Kind = EmphasisKind.Spin, Duration = 0.5, AutoPlay = false };
        var pulse = Box("Pulse", 300, 100);
        pulse.Timeline.Emphasis = [spin];
        var done = Box("Done", 500, 100);
        var play = new ButtonObject { Name = "Play", X = 100, Y = 400, Width = 100, Height = 40 };
        var open = new ButtonObject { Name = "Open", X = 300, Y = 400, Width = 100, Height = 40 };
        foreach (var o in new SlideObject[] { late, pulse, done, play, open }) slide.BaseLayer.Objects.Add(o);
        // The popup pauses the base timeline while shown, and keeps its own timeline when shown
        // again.
        var popup = new Layer { Name = "Popup", Duration = 6, PauseBaseTimeline = true, Revisit = LayerRevisit.ResumeSavedState };
        var note = Box("Note", 700, 300);
        // By 3 s the popup has been open 1.5 s, so Note is shown. On reopening, the saved state
        // shows it at once instead of after another second.
        note.Timeline.Spans = [TimelineSpan.ToEnd(1)];
        var close = new ButtonObject { Name = "Close", X = 700, Y = 450, Width = 100, Height = 40 };
        popup.Objects.Add(note);
        popup.Objects.Add(close);
        popup.Triggers.Add(Trigger.Create(new HideLayerAction { LayerId = popup.Id }, new ClickEvent { ObjectId = close.Id }));
        slide.Layers.Add(popup);
        slide.BaseLayer.Triggers.Add(Trigger.Create(new PlayAnimationAction { ObjectId = pulse.Id, AnimationId = spin.Id }, new ClickEvent { ObjectId = play.Id }));
        // The half-second spin started at 0.7 s ends near 1.2 s, so Done is still shown at 0.9 s
        // and hidden by 1.5 s.
        slide.BaseLayer.Triggers.Add(Trigger.Create(new ChangeStateAction { ObjectId = done.Id, StateName = "Hidden" }, new AnimationCompletedEvent { ObjectId = pulse.Id, AnimationId = spin.Id }));
        slide.BaseLayer.Triggers.Add(Trigger.Create(new ShowLayerAction { LayerId = popup.Id }, new ClickEvent { ObjectId = open.Id }));

        // at() counts wall time from the slide start, and the base timeline was paused from 1.5 to
        // 3. At 4 s the timeline is near 2.5, so Late is hidden; at 5.2 s it is near 3.7, so Late
        // is shown.
        var log = Play(project, """
            return at(0.7, function () { log('spin waits: ' + cs(el('Pulse')).rotate); el('Play').click(); })
              .then(function () { return at(0.9, function () { log('spinning: ' + cs(el('Pulse')).rotate + ', done ' + shown(el('Done'))); }); })
              .then(function () { return at(1.5, function () { log('spun: ' + shown(el('Done'))); el('Open').click(); }); })
              .then(function () { return at(3, function () { log('late while paused: ' + shown(el('Late')) + ', note ' + shown(el('Note'))); el('Close').click(); }); })
              .then(function () { return at(3.2, function () { el('Open').click(); log('note on reopening: ' + shown(el('Note'))); el('Close').click(); }); })
              .then(function () { return at(4, function () { log('late at 4: ' + shown(el('Late'))); }); })
              .then(function () { return at(5.2, function () { log('late at 5.2: ' + shown(el('Late'))); }); });
            """);

        Assert.Contains("spin waits: none", log);
        Assert.Matches(@"spinning: -?[1-9]\d*(\.\d+)?deg, done true", log);
        Assert.Contains("spun: false", log);
        Assert.Contains("late while paused: false, note true", log);
        Assert.Contains("note on reopening: true", log);
        Assert.Contains("late at 4: false", log);
        Assert.Contains("late at 5.2: true", log);
    }
}
