using NortaRo.Core.Charts;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Player;

/// <summary>The web player, in courses published to the web folder and played in headless
/// Chromium: the 360° view's keys, hint and switches, chart value-axis labels, the pulse ring of pins and 360° hotspots
/// and a 360° label past the view, and text shrunk to fit on a layer that shows later.</summary>
public sealed class PanoramaChartAndPulsePlayerTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("nortaro-rendergap-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>
    /// Here until allows up to 3000 round trips by default, ten times the other classes, so the 3D
    /// model has time to place its pins.
    /// </summary>
    private const string Helpers = """
          function el(id) { return d().querySelector('[data-id="' + id + '"]'); }
          function cs(e) { return w().getComputedStyle(e); }
          function key(e, k) { e.dispatchEvent(new (w().KeyboardEvent)('keydown', { key: k, bubbles: true })); }
          function read() { return new Promise(function (r) { var x = new XMLHttpRequest(); x.open('GET', 'index.html'); x.onloadend = r; x.send(); }); }
          function until(test, n) { n = n == null ? 3000 : n; return test() || n <= 0 ? Promise.resolve() : read().then(function () { return until(test, n - 1); }); }
        """;

    private static (Project Project, Slide First) Course()
    {
        var project = Project.CreateNew("Render gaps");
        return (project, project.Scenes[0].Slides[0]);
    }

    private string Play(Project project, string scenario, int budgetMs = 10_000, string? server = null) =>
        PlayerBrowser.Run(PlayerBrowser.Publish(project, _dir), Helpers + scenario, budgetMs: budgetMs, server: server);

    [Fact]
    public void The_360_view_tells_its_keys_resets_turns_until_the_learner_takes_over_and_switches_device_motion()
    {
        var (project, slide) = Course();
        // German labels show that the player uses the course's words. playItem's {0} takes the
        // video's name, which gives "Tour abspielen".
        foreach (var (k, v) in new[] { ("panoramaZoomHint", "Pfeile zum Umsehen, Pos1 setzt zurück"), ("resetView", "Zurück"),
                     ("rotateAutomatically", "Drehen"), ("motionControl", "Bewegung"), ("playItem", "{0} abspielen") })
            project.Player.Labels[k] = v;
        var pano = new PanoramaObject { Name = "Pano", X = 20, Y = 20, Width = 400, Height = 200, InitialYaw = 90, AutoRotate = true, RotateSpeed = 20 };
        slide.BaseLayer.Objects.Add(pano);
        // The clip is never played, only its 360° controls are read, so a few bytes do as its
        // file.
        var clip = new FileAssetStore(Path.Combine(_dir, "assets-Web")).Import(new MemoryStream([0, 0, 0, 24]), "tour.mp4");
        project.Assets.Add(clip);
        // The equirectangular projection gives the video its 360° controls: play, reset and device
        // motion.
        var video = new VideoObject { Name = "Tour", AssetId = clip.Id, Projection = VideoProjection.Equirectangular, AutoPlay = false, X = 20, Y = 300, Width = 400, Height = 200 };
        slide.BaseLayer.Objects.Add(video);

        // A plain wheel must leave the zoom alone, and only Ctrl+wheel zooms, like the + key. A
        // key press from the learner stops the auto turn, which the rotate switch then reports as
        // not pressed. Home and the reset button both return to yaw 90, which the asserts read as
        // "25% 50%". With motion off, a tilt to 120 leaves the video where 40 put it; once motion
        // is back on, 200 moves it.
        var log = Play(project, $$"""
              var view = el('{{pano.Id}}').querySelector('.cf-panorama-view'), img = view.querySelector('.cf-panorama-image');
              var spin = view.querySelector('.cf-view360-rotate'), at = function () { return img.style.backgroundPosition; }, p0 = at();
              log('hint: ' + view.tabIndex + ' ' + d().getElementById(view.getAttribute('aria-describedby')).textContent);
              log('switch: ' + spin.getAttribute('aria-label') + ' ' + spin.getAttribute('aria-pressed'));
              return after(500).then(function () {
                log('turns: ' + (at() !== p0));
                view.focus(); key(view, 'ArrowRight');
                var p1 = at(), size = img.style.backgroundSize;
                var wheel = function (ctrl) { view.dispatchEvent(new (w().WheelEvent)('wheel', { deltaY: -100, ctrlKey: ctrl, bubbles: true, cancelable: true })); return img.style.backgroundSize; };
                log('wheel alone scrolls: ' + (wheel(false) === size));
                key(view, '+'); var zoomed = img.style.backgroundSize;
                log('zooms: ' + (zoomed !== size) + ' ' + (wheel(true) !== zoomed));
                return after(500, function () { log('taken over: ' + (at() === p1) + ' ' + spin.getAttribute('aria-pressed')); });
              }).then(function () {
                key(view, 'Home'); log('home: ' + at());
                key(view, 'ArrowLeft'); view.querySelector('.cf-view360-reset').click();
                log('reset: ' + view.querySelector('.cf-view360-reset').getAttribute('aria-label') + ' ' + at());
                spin.click(); var p2 = at();
                return after(500, function () { log('turns again: ' + (at() !== p2) + ' ' + spin.getAttribute('aria-pressed')); });
              }).then(function () {
                var v = el('{{video.Id}}'), m = v.querySelector('video'), motion = v.querySelector('.cf-view360-motion');
                var tilt = function (a) { w().dispatchEvent(new (w().DeviceOrientationEvent)('deviceorientation', { alpha: a, beta: 90, gamma: 0 })); return m.style.objectPosition; };
                log('video: ' + v.querySelector('.cf-view360-play').getAttribute('aria-label') + ', ' + motion.getAttribute('aria-label') + ' ' + motion.getAttribute('aria-pressed'));
                var on = tilt(40);
                motion.click(); var off = tilt(120);
                log('motion off: ' + motion.getAttribute('aria-pressed') + ' ' + (off === on));
                motion.click();
                return after(100, function () { log('motion on: ' + motion.getAttribute('aria-pressed') + ' ' + (tilt(200) !== on)); });
              });
            """);

        Assert.Contains("hint: 0 Pfeile zum Umsehen, Pos1 setzt zurück", log);
        Assert.Contains("switch: Drehen true", log);
        Assert.Contains("turns: true", log);
        Assert.Contains("wheel alone scrolls: true", log);
        Assert.Contains("zooms: true true", log);
        Assert.Contains("taken over: true false", log);
        Assert.Contains("home: 25% 50%", log);
        Assert.Contains("reset: Zurück 25% 50%", log);
        Assert.Contains("turns again: true true", log);
        Assert.Contains("video: Tour abspielen, Bewegung true", log);
        Assert.Contains("motion off: false true", log);
        Assert.Contains("motion on: true true", log);
    }

    [Fact]
    public void Charts_label_their_value_axis_at_the_ticks_core_lays_out_in_the_chart_number_format()
    {
        var (project, slide) = Course();
        var data = new ChartData { Categories = ["A", "B"], Series = [new ChartSeries { Name = "S", Values = [12, 37] }] };
        var column = new ChartObject { Name = "Column", Type = ChartType.Column, Data = data, X = 20, Y = 20, Width = 400, Height = 300 };
        // AxisMax is 50 with a "$" prefix, so the bar chart's first tick must read $0.
        var bar = new ChartObject { Name = "Bar", Type = ChartType.Bar, Data = data, AxisMax = 50, ValueFormat = new ChartValueFormat(Prefix: "$"),
            X = 450, Y = 20, Width = 400, Height = 300 };
        slide.BaseLayer.Objects.Add(column);
        slide.BaseLayer.Objects.Add(bar);
        // The expected tick texts come from core's own axis layout for the same values and limits,
        // formatted by the chart's value format. The player must match core, not fixed strings.
        string Ticks(ChartObject c) => string.Join(",", ChartLayout.Axis([12, 37], c.AxisMin, c.AxisMax).Ticks.Select(c.ToSpec().Value));

        // The first column tick must share its y with the #888 baseline. The ticks are taken as 0,
        // 10, 20, 30, 40, so t[3] is 30 and t[4] is 40. Since SVG y grows downward, the top of the
        // 37 bar lies between their y values.
        var log = Play(project, $$"""
              var ticks = function (id) { return [].slice.call(el(id).querySelectorAll('.cf-chart-value-tick')); };
              var texts = function (id) { return ticks(id).map(function (t) { return t.textContent; }).join(','); };
              log('column: ' + texts('{{column.Id}}'));
              log('bar: ' + texts('{{bar.Id}}'));
              var zero = ticks('{{column.Id}}')[0], base = el('{{column.Id}}').querySelector('line[stroke="#888"]');
              log('zero on the baseline: ' + (zero.getAttribute('y') === base.getAttribute('y1')));
              var top = +el('{{column.Id}}').querySelectorAll('.cf-chart-bar')[1].getAttribute('y'), t = ticks('{{column.Id}}');
              log('37 between 30 and 40: ' + (top < +t[3].getAttribute('y') && top > +t[4].getAttribute('y')));
            """);

        Assert.Contains("column: " + Ticks(column), log);
        Assert.Contains("bar: " + Ticks(bar), log);
        Assert.Contains("bar: $0,", log);
        Assert.Contains("zero on the baseline: true", log);
        Assert.Contains("37 between 30 and 40: true", log);
    }

    [Fact]
    public void Pins_and_360_hotspots_pulse_until_opened_and_a_360_label_shows_past_the_view()
    {
        var (project, slide) = Course();
        var store = new FileAssetStore(Path.Combine(_dir, "assets-Web"));
        var cube = store.Import(new MemoryStream(NortaRo.Core.Models3D.SampleModels.Create("cube")), "cube.glb");
        project.Assets.Add(cube);
        var model = new Model3DObject { Name = "Model", AssetId = cube.Id, X = 20, Y = 300, Width = 400, Height = 300 };
        // IconColor becomes the dashed ring's outline colour: #FF0000 reads as rgb(255, 0, 0), and
        // #00AA00 as rgb(0, 170, 0).
        model.Hotspots.Add(new Model3DHotspot { Label = "Front", Z = 0.5, NZ = 1, IconColor = "#FF0000" });
        slide.BaseLayer.Objects.Add(model);
        var pano = new PanoramaObject { Name = "Pano", X = 20, Y = 20, Width = 300, Height = 200 };
        pano.Hotspots.Add(new PanoramaHotspot { Label = "Door", Body = RichText.FromPlain("Opens onto the hall", 14), IconColor = "#00AA00" });
        slide.BaseLayer.Objects.Add(pano);

        using var server = new RenderPlayerTests.StaticServer(Path.Combine(_dir, "Web"));
        // Pins appear only once the model has loaded, hence the wait. The hotspot label's right
        // edge must reach more than 50 px past the view, and the point 10 px inside that edge must
        // hit the label, so it is not cut off at the view.
        var log = Play(project, $$"""
              var ring = function (b) { return b.classList.contains('cf-marker-pulse') + ' ' + cs(b).outlineStyle + ' ' + cs(b).outlineColor; };
              return until(function () { return el('{{model.Id}}').querySelector('.cf-model3d-pin'); }).then(function () {
                var pin = el('{{model.Id}}').querySelector('.cf-model3d-pin'), spot = el('{{pano.Id}}').querySelector('.cf-panorama-hotspot');
                log('pin: ' + ring(pin)); log('spot: ' + ring(spot));
                pin.click(); spot.click();
                log('opened: ' + pin.classList.contains('cf-marker-pulse') + ' ' + spot.classList.contains('cf-marker-pulse'));
                var pop = spot.querySelector('.cf-marker-pop'), r = pop.getBoundingClientRect();
                var view = el('{{pano.Id}}').querySelector('.cf-panorama-view').getBoundingClientRect();
                var hit = d().elementFromPoint(r.right - 10, (r.top + r.bottom) / 2);
                log('past the view: ' + (r.right > view.right + 50) + ' shown ' + pop.contains(hit));
              });
            """, budgetMs: 20_000, server: server.Address);

        Assert.Contains("pin: true dashed rgb(255, 0, 0)", log);
        Assert.Contains("spot: true dashed rgb(0, 170, 0)", log);
        Assert.Contains("opened: false false", log);
        Assert.Contains("past the view: true shown true", log);
    }

    [Fact]
    public void Text_on_a_layer_shown_later_shrinks_to_fit_when_the_layer_shows()
    {
        var (project, slide) = Course();
        // At 30 px the sentence cannot fit the 200×60 box. The fit must be worked out when the
        // hidden layer shows, so the test waits for the size to drop below 30.
        var text = RichText.FromPlain("A much longer sentence that cannot fit this small box at thirty pixels", 30);
        text.ShrinkOnOverflow = true;
        var box = new TextBoxObject { Name = "Fit", X = 20, Y = 20, Width = 200, Height = 60, Text = text };
        var layer = new Layer { Name = "More" };
        layer.Objects.Add(box);
        slide.Layers.Add(layer);
        var open = new ButtonObject { Name = "Open", X = 20, Y = 400, Width = 100, Height = 40 };
        slide.BaseLayer.Objects.Add(open);
        slide.BaseLayer.Triggers.Add(Trigger.Create(new ShowLayerAction { LayerId = layer.Id }, new ClickEvent { ObjectId = open.Id }));

        var log = Play(project, $$"""
              var t = el('{{box.Id}}').querySelector('.cf-textbox'), small = function () { return parseFloat(cs(t.querySelector('.cf-run')).fontSize) < 30; };
              el('{{open.Id}}').click();
              return until(small, 300).then(function () {
                log('shown: ' + !el('{{box.Id}}').closest('.cf-layer').hidden + ' ' + small() + ' ' + (t.scrollHeight <= t.clientHeight + 1));
              });
            """);

        Assert.Contains("shown: true true true", log);
    }
}
