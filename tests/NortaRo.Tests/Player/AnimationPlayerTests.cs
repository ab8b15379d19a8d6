using NortaRo.Core.Animation;
using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Player;

/// <summary>Animations, transitions, timing and states of a course published to the web folder, played in headless
/// Chromium: what the learner sees at the times the scenario waits for.</summary>
public sealed class AnimationPlayerTests : IDisposable
{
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

    private static ShapeObject Box(string name, double x, double y) =>
        new() { Name = name, X = x, Y = y, Width = 100, Height = 100, Fill = "#3366cc" };

    private string Play(Project project, string scenario, int budgetMs = 10_000) =>
        PlayerBrowser.Run(PlayerBrowser.Publish(project, _dir), Helpers + scenario, budgetMs: budgetMs);

    [Fact]
    public void Entrance_exit_emphasis_and_motion_path_play_at_their_times()
    {
        var project = Project.CreateNew("Animations");
        var slide = project.Scenes[0].Slides[0];
        slide.BaseLayer.Duration = 8;
        var fly = Box("Fly", 400, 100);
        fly.Timeline.Spans = [TimelineSpan.ToEnd(1)];
        fly.Timeline.Entrance = new AnimationSpec { Effect = AnimationEffect.Fly, Direction = AnimationDirection.FromLeft, Duration = 2 };
        var leave = Box("Leave", 100, 300);
        leave.Timeline.Spans = [TimelineSpan.Of(0, 2)];
        leave.Timeline.Exit = new AnimationSpec { Effect = AnimationEffect.Fade, Duration = 2 };
        var spin = Box("Spin", 300, 300);
        spin.Timeline.Emphasis = [new EmphasisSpec { Kind = EmphasisKind.Spin, Start = 1, Duration = 2 }];
        var walk = Box("Walk", 500, 300);
        var path = MotionPathFactory.Create(MotionPathKind.Line, 300, 0, project.SlideWidth, project.SlideHeight);
        path.Start = 1; path.Duration = 2; path.Easing = EasingKind.Linear;
        walk.Timeline.Paths = [path];
        foreach (var o in new SlideObject[] { fly, leave, spin, walk }) slide.BaseLayer.Objects.Add(o);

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
        Assert.Matches(@"walk moved: (1[0-9]{2}|[4-9]\d)\n", log);
    }
}
