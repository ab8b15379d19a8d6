using NortaRo.Core.Animation;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Player;

/// <summary>A 3D model's arrive/leave and turn emphasis, the player's words on a cancelled jump and a held Next, and a
/// lightboxed slide's timeline, in a course published to the web folder and played in headless Chromium.</summary>
public sealed class Model3DAnimationAndLightboxPlayerTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("nortaro-animgap-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>Scenario helpers: <c>el(id)</c> an object's element, <c>at(s, fn)</c> fn at s seconds of the slide,
    /// <c>pins(id)</c> where a 3D model's pins stand (label:x:hidden).</summary>
    private const string Helpers = """
        var el = function (id) { return d().querySelector('[data-id="' + id + '"]'); };
        var at = function (s, fn) { return after(Math.max(0, s * 1000 - (Date.now() - w().NortaRoPlayer.state.slideStartedAt)), fn); };
        var pins = function (id) { return Array.prototype.map.call(el(id).querySelectorAll('.cf-model3d-pin'), function (p) {
          return p.getAttribute('aria-label') + ':' + Math.round(parseFloat(p.style.left)) + ':' + p.hidden; }).join(','); };
        var look = function (id) { var s = w().getComputedStyle(el(id)); return s.translate + ' ' + s.scale + ' ' + s.filter; };
        """;

    private string Play(Project project, string scenario, string? server = null, int budgetMs = 20_000) =>
        PlayerBrowser.Run(PlayerBrowser.Publish(project, _dir), Helpers + scenario, budgetMs: budgetMs, server: server);

    /// <summary>A cube model with a pin on its front and one on its back, on the first slide's base layer.</summary>
    private Model3DObject Cube(Project project, string name, double x)
    {
        var store = new FileAssetStore(Path.Combine(_dir, "assets-Web"));
        var cube = store.Import(new MemoryStream(NortaRo.Core.Models3D.SampleModels.Create("cube")), "cube.glb");
        // Cube can be called twice in one test, and this check keeps the project from listing the
        // same asset id twice.
        if (!project.Assets.Any(a => a.Id == cube.Id)) project.Assets.Add(cube);
        var model = new Model3DObject { Name = name, AssetId = cube.Id, X = x, Y = 20, Width = 400, Height = 300 };
        // One pin sits on the front face (z 0.5, normal +z) and one on the back (z −0.5, normal
        // −z). At rest both stand at x 200, the middle of the 400 px model, and only the front pin
        // is shown.
        model.Hotspots.Add(new Model3DHotspot { Label = "Front", Z = 0.5, NZ = 1 });
        model.Hotspots.Add(new Model3DHotspot { Label = "Back", Z = -0.5, NZ = -1 });
        project.Scenes[0].Slides[0].BaseLayer.Objects.Add(model);
        return model;
    }

    [Fact]
    public void A_3d_model_arrives_turning_in_and_leaves_turning_out()
    {
        var project = Project.CreateNew("Model arrive");
        project.Scenes[0].Slides[0].BaseLayer.Duration = 20;
        var model = Cube(project, "Model", 20);
        // The model is visible from 0 to 12 s of a 20 s slide. The asserts expect the entrance
        // under way at 2.5 s, rest at 9 s and the exit under way at 16 s.
        model.Timeline.Spans = [TimelineSpan.Of(0, 12)];
        model.Timeline.Entrance = new AnimationSpec { Effect = AnimationEffect.Arrive, Duration = 6 };
        model.Timeline.Exit = new AnimationSpec { Effect = AnimationEffect.Leave, Duration = 6 };

        // The model scenarios are played over a local HTTP server on the published Web folder, not
        // from disk.
        using var server = new RenderPlayerTests.StaticServer(Path.Combine(_dir, "Web"));
        var log = Play(project, $$"""
            var id = '{{model.Id}}';
            return at(2.5, function () { log('arriving: ' + pins(id) + ' ' + look(id)); })
              .then(function () { return at(9, function () { log('at rest: ' + pins(id) + ' ' + look(id)); }); })
              .then(function () { return at(16, function () { log('leaving: ' + pins(id) + ' ' + look(id)); }); });
            """, server.Address, 30_000);

        // While arriving, the front pin stands left of centre (0 to 190), the model is offset by a
        // vertical translate, and it is scaled to 0.9.
        var arriving = System.Text.RegularExpressions.Regex.Match(log, @"arriving: Front:(\d+):false,Back:\d+:true 0px (\d+(\.\d+)?)px 0\.9");
        Assert.True(arriving.Success, log);
        Assert.InRange(int.Parse(arriving.Groups[1].Value), 0, 190);
        Assert.Contains("at rest: Front:200:false,Back:200:true none none none", log);
        // While leaving, the front pin has passed to the right of centre (210 to 400) and the
        // model is fading, with opacity below 1.
        var leaving = System.Text.RegularExpressions.Regex.Match(log, @"leaving: Front:(\d+):\w+,Back:\d+:\w+ 0px \d+(\.\d+)?px 0\.\d+ opacity\(0\.");
        Assert.True(leaving.Success, log);
        Assert.InRange(int.Parse(leaving.Groups[1].Value), 210, 400);
    }

    [Fact]
    public void A_3d_models_turntable_turns_it_round_and_jump_and_turn_lifts_it()
    {
        var project = Project.CreateNew("Model turn");
        project.Scenes[0].Slides[0].BaseLayer.Duration = 20;
        var turn = Cube(project, "Turn", 20);
        // The turn runs with linear easing from 2 s for 8 s. At 6 s it is half done, 180°, so the
        // back pin shows and the front is hidden. By 11 s it has ended back at rest.
        turn.Timeline.Emphasis = [new EmphasisSpec { Kind = EmphasisKind.Turntable, Start = 2, Duration = 8, Easing = EasingKind.Linear }];
        var jump = Cube(project, "Jump", 440);
        // Jump-and-turn lifts the model: half way, the translate is a negative two-digit number of
        // pixels and the scale is back at 1.
        jump.Timeline.Emphasis = [new EmphasisSpec { Kind = EmphasisKind.JumpAndTurn, Start = 2, Duration = 8, Easing = EasingKind.Linear }];

        using var server = new RenderPlayerTests.StaticServer(Path.Combine(_dir, "Web"));
        var log = Play(project, $$"""
            var t = '{{turn.Id}}', j = '{{jump.Id}}';
            return at(1.5, function () { log('before: ' + pins(t) + ' ' + look(j)); })
              .then(function () { return at(6, function () { log('half way: ' + pins(t) + ' ' + look(j)); }); })
              .then(function () { return at(11, function () { log('done: ' + pins(t) + ' ' + look(j)); }); });
            """, server.Address, 30_000);

        Assert.Contains("before: Front:200:false,Back:200:true none none none", log);
        Assert.Matches(@"half way: Front:\d+:true,Back:\d+:false 0px -[1-9]\d(\.\d+)?px 1\.0", log);
        Assert.Contains("done: Front:200:false,Back:200:true none none none", log);
    }

    [Fact]
    public void A_cancelled_jump_and_a_held_next_tell_the_learner_in_the_courses_words()
    {
        var project = Project.CreateNew("Gate words");
        project.Player.Labels["jumpCancelled"] = "Stay a little longer.";
        project.Player.Labels["nextLater"] = "Next comes after the slide.";
        project.Player.Labels["nextReady"] = "Next is ready now.";
        var first = project.Scenes[0].Slides[0];
        first.BaseLayer.Duration = 2;
        // Next stays disabled until the 2 s timeline ends, and by 3 s it should be enabled with
        // its title cleared.
        first.PlayerOptions = SlidePlayerOptions.Default with { NextEnabled = NextGate.AfterTimeline };
        var leave = FrameAccessibilityPlayerTests.Button(first.BaseLayer, "Go", 40);
        var second = Slide.CreateFixed("Second");
        project.Scenes[0].Slides.Add(second);
        var third = Slide.CreateFixed("Third");
        project.Scenes[0].Slides.Add(third);
        first.BaseLayer.Triggers.Add(Trigger.Create(new JumpToSlideAction { SlideId = third.Id }, new ClickEvent { ObjectId = leave.Id }));
        // Leaving the slide cancels the jump. The click on Go keeps the learner on the first
        // slide, and the status region shows the course's jumpCancelled words.
        first.BaseLayer.Triggers.Add(Trigger.Create(new CancelJumpAction(), new SlideLeaveEvent()));

        // say reads the player's announcement element, with its role, only while it is shown, and
        // otherwise returns 'none'.
        var log = Play(project, $$"""
            var say = function () { var s = d().querySelector('.cf-anim-say'); return s && !s.hidden ? s.getAttribute('role') + ' ' + s.textContent : 'none'; };
            var next = d().querySelector('.cf-next');
            log('held: ' + next.disabled + ' ' + next.title + ' / ' + say());
            return at(3, function () { log('released: ' + next.disabled + ' [' + next.title + '] / ' + say()); })
              .then(function () { el('{{leave.Id}}').click(); log('jump: ' + w().NortaRoPlayer.state.slide.name + ' / ' + say()); });
            """);

        Assert.Contains("held: true Next comes after the slide. / status Next comes after the slide.", log);
        Assert.Contains("released: false [] / status Next is ready now.", log);
        Assert.Contains("jump: " + first.Name + " / status Stay a little longer.", log);
    }

    [Fact]
    public void A_lightboxed_slide_plays_its_timeline()
    {
        var project = Project.CreateNew("Lightbox timeline");
        var first = project.Scenes[0].Slides[0];
        var open = FrameAccessibilityPlayerTests.Button(first.BaseLayer, "Open", 40);
        var help = Slide.CreateFixed("Help");
        project.Scenes[0].Slides.Add(help);
        help.BaseLayer.Duration = 6;
        var late = new ShapeObject { Name = "Late", X = 40, Y = 100, Width = 100, Height = 100, Fill = "#3366cc" };
        // Late appears from 1.5 s to the end, and the layer is shown at 2.5 s by a time trigger.
        // The checks at 0.5, 2 and 3.5 s after opening fall before, between and after these.
        late.Timeline.Spans = [TimelineSpan.ToEnd(1.5)];
        help.BaseLayer.Objects.Add(late);
        var detail = new Layer { Name = "Detail" };
        detail.Objects.Add(new TextBoxObject { Name = "Detail text", X = 40, Y = 240, Width = 400, Height = 60, Text = RichText.FromPlain("The details", 20) });
        help.Layers.Add(detail);
        help.BaseLayer.Triggers.Add(Trigger.Create(new ShowLayerAction { LayerId = detail.Id }, new TimeReachedEvent { Time = 2.5 }));
        first.BaseLayer.Triggers.Add(Trigger.Create(new LightboxSlideAction { SlideId = help.Id }, new ClickEvent { ObjectId = open.Id }));

        var log = Play(project, $$"""
            var shown = function (id) { var e = d().querySelector('.cf-lightbox [data-id="' + id + '"]'); return !!e && w().getComputedStyle(e).display !== 'none'; };
            var layer = function () { var l = d().querySelector('.cf-lightbox [data-layer-id="{{detail.Id}}"]'); return l ? !l.hidden : 'missing'; };
            el('{{open.Id}}').click();
            return after(500, function () { log('at 0.5 s: ' + shown('{{late.Id}}') + ' ' + layer()); })
              .then(function () { return after(1500, function () { log('at 2 s: ' + shown('{{late.Id}}') + ' ' + layer()); }); })
              .then(function () { return after(1500, function () { log('at 3.5 s: ' + shown('{{late.Id}}') + ' ' + layer()); }); });
            """);

        Assert.Contains("at 0.5 s: false false", log);
        Assert.Contains("at 2 s: true false", log);
        Assert.Contains("at 3.5 s: true true", log);
    }
}
