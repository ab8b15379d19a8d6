using NortaRo.Core.Animation;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Player;

/// <summary>The web player, in courses published to the web folder and played in headless
/// Chromium: animations aimed at a lightboxed slide's objects, shrink-to-fit text sized again as its box changes, a
/// marker's pulse that stops once opened, and Player.DisplayCaptions with the captions button.</summary>
public sealed class LightboxTextFitAndCaptionPlayerTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("nortaro-lastgap-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>
    /// These helpers are shared with other test classes. until re-tests after each round trip for
    /// index.html, at most n times (300 by default). It resolves even if the test never passes, and
    /// the asserts then catch the failure.
    /// </summary>
    internal const string Helpers = """
        var el = function (id) { return d().querySelector('[data-id="' + id + '"]'); };
        function read() { return new Promise(function (r) { var x = new XMLHttpRequest(); x.open('GET', 'index.html'); x.onloadend = r; x.send(); }); }
        function until(test, n) { n = n == null ? 300 : n; return test() || n <= 0 ? Promise.resolve() : read().then(function () { return until(test, n - 1); }); }
        """;

    private string Play(Project project, string scenario) =>
        PlayerBrowser.Run(PlayerBrowser.Publish(project, _dir), Helpers + scenario, budgetMs: 20_000);

    /// <summary>
    /// This adds a plain button with no trigger, and callers wire their own.
    /// </summary>
    internal static ButtonObject Button(Layer layer, string name, double x)
    {
        var b = new ButtonObject { Name = name, X = x, Y = 400, Width = 100, Height = 40 };
        layer.Objects.Add(b);
        return b;
    }

    [Fact]
    public void Play_animation_reaches_the_objects_of_a_lightboxed_slide()
    {
        var project = Project.CreateNew("Lightbox animation");
        var first = project.Scenes[0].Slides[0];
        var help = Slide.CreateFixed("Help");
        project.Scenes[0].Slides.Add(help);
        var open = Button(first.BaseLayer, "Open", 40);
        first.BaseLayer.Triggers.Add(Trigger.Create(new LightboxSlideAction { SlideId = help.Id }, new ClickEvent { ObjectId = open.Id }));
        // AutoPlay is off, so the box stays unrotated until the Play trigger starts the spin.
        var spin = new EmphasisSpec { Kind = EmphasisKind.Spin, Duration = 1, AutoPlay = false };
        var box = new ShapeObject { Name = "Box", X = 100, Y = 100, Width = 80, Height = 80 };
        box.Timeline.Emphasis = [spin];
        help.BaseLayer.Objects.Add(box);
        var play = Button(help.BaseLayer, "Play", 300);
        help.BaseLayer.Triggers.Add(Trigger.Create(new PlayAnimationAction { ObjectId = box.Id, AnimationId = spin.Id }, new ClickEvent { ObjectId = play.Id }));

        var log = Play(project, $$"""
            el('{{open.Id}}').click();
            return after(300).then(function () {
              log('before: ' + w().getComputedStyle(el('{{box.Id}}')).rotate);
              el('{{play.Id}}').click();
              return after(300, function () { log('playing: ' + w().getComputedStyle(el('{{box.Id}}')).rotate); });
            });
            """);

        Assert.Contains("before: none", log);
        // The leading digit must be 1 to 9, so a rotation of 0deg does not pass as playing.
        Assert.Matches(@"playing: -?[1-9]\d*(\.\d+)?deg", log);
    }

    [Fact]
    public void Shrink_to_fit_text_is_sized_again_when_a_responsive_slide_narrows()
    {
        var project = Project.CreateNew("Responsive shrink");
        var slide = project.Scenes[0].Slides[0];
        // The "!" below relies on this conversion having set ResponsiveRoot.
        SlideCommands.ConvertToResponsive(project, slide).Execute();
        var text = RichText.FromPlain("A sentence long enough to need a smaller size once the box gets narrow", 24);
        text.ShrinkOnOverflow = true;
        var box = new TextBoxObject { Name = "Fit", Width = 600, Height = 80, Text = text };
        // Only the mobile layout narrows the box to 200. The test expects a 300px frame to bring
        // that layout in and shrink the 24 px text.
        box.Overrides.For(Breakpoint.Mobile).Width = 200;
        slide.ResponsiveRoot!.Children.Add(box);

        // fits allows one pixel of rounding between scroll and client height. Going back to 1280px
        // must restore exactly 24, so the shrink has to be undone as well as applied.
        var log = Play(project, $$"""
            var size = function () { return parseFloat(w().getComputedStyle(el('{{box.Id}}').querySelector('.cf-run')).fontSize); };
            var fits = function () { var b = el('{{box.Id}}').querySelector('.cf-textbox'); return b.scrollHeight <= b.clientHeight + 1; };
            log('wide: ' + size() + ' ' + fits());
            frame.style.width = '300px';
            return until(function () { return size() < 24; }).then(function () {
              log('narrow: ' + (size() < 24) + ' ' + fits());
              frame.style.width = '1280px';
              return until(function () { return size() === 24; });
            }).then(function () { log('wide again: ' + size()); });
            """);

        Assert.Contains("wide: 24 true", log);
        Assert.Contains("narrow: true true", log);
        Assert.Contains("wide again: 24", log);
    }

    [Fact]
    public void A_markers_pulse_ring_stops_once_the_learner_opens_it()
    {
        var project = Project.CreateNew("Marker pulse");
        var slide = project.Scenes[0].Slides[0];
        var click = new MarkerObject { Name = "Click", X = 100, Y = 300, Width = 40, Height = 40, Title = "Click me" };
        // One marker opens on click and one on hover. Both must pulse while closed and stop once
        // opened.
        var hover = new MarkerObject { Name = "Hover", X = 400, Y = 300, Width = 40, Height = 40, Title = "Hover me", OpenOn = MarkerOpenOn.Hover };
        slide.BaseLayer.Objects.Add(click);
        slide.BaseLayer.Objects.Add(hover);

        var log = Play(project, $$"""
            var ring = function (id) { return el(id).querySelector('.cf-marker-button').classList.contains('cf-marker-pulse'); };
            log('closed: ' + ring('{{click.Id}}') + ' ' + ring('{{hover.Id}}'));
            el('{{click.Id}}').querySelector('.cf-marker-button').click();
            el('{{hover.Id}}').dispatchEvent(new (w().MouseEvent)('mouseenter'));
            log('opened: ' + ring('{{click.Id}}') + ' ' + ring('{{hover.Id}}'));
            """);

        Assert.Contains("closed: true true", log);
        Assert.Contains("opened: false false", log);
    }

    [Fact]
    public void Display_captions_follows_the_captions_button_which_hides_again_when_a_lightbox_closes()
    {
        var project = Project.CreateNew("Captions");
        // flips counts changes of Player.DisplayCaptions through the trigger below, so each change
        // that fires the event shows in the asserts.
        project.Variables.Add(new Variable { Name = "flips", Type = VariableType.Number, DefaultValue = VarValue.FromNumber(0) });
        var first = project.Scenes[0].Slides[0];
        var clip = Slide.CreateFixed("Clip");
        project.Scenes[0].Slides.Add(clip);
        var open = Button(first.BaseLayer, "Open", 40);
        first.BaseLayer.Triggers.Add(Trigger.Create(new LightboxSlideAction { SlideId = clip.Id }, new ClickEvent { ObjectId = open.Id }));
        first.BaseLayer.Triggers.Add(Trigger.Create(
            new AdjustVariableAction { VariableName = "flips", Operation = VariableOperation.Add, Value = ValueOperand.Literal(VarValue.FromNumber(1)) },
            new VariableChangeEvent { VariableName = BuiltInVariables.PlayerDisplayCaptions }));
        // The box shows the variable's value as text, which must follow every change.
        var shows = new TextBoxObject { Name = "Shows", X = 40, Y = 40, Width = 300, Height = 40, Text = RichText.FromPlain("%Player.DisplayCaptions%", 16) };
        first.BaseLayer.Objects.Add(shows);
        // The only caption track is on the lightboxed slide. The captions button is therefore
        // expected hidden on the first slide and shown only while the lightbox is open.
        var video = new VideoObject { Name = "Video", X = 40, Y = 100, Width = 320, Height = 180, AutoPlay = false };
        var track = new CaptionTrack { Language = "en", Label = "English" };
        track.Cues.Add(new CaptionCue { Start = 0, End = 2, Text = "Hello there" });
        video.CaptionTracks.Add(track);
        clip.BaseLayer.Objects.Add(video);

        // The last step removes the stored captions choice so it does not carry over to a later
        // run.
        var log = Play(project, $$"""
            var cc = d().querySelector('.cf-captions'), state = function () {
              return cc.hidden + ' ' + w().NortaRoPlayer.getVar('Player.DisplayCaptions') + ' ' + el('{{shows.Id}}').textContent.trim() + ' ' + w().NortaRoPlayer.getVar('flips'); };
            log('slide: ' + state());
            el('{{open.Id}}').click();
            log('lightbox: ' + state());
            cc.click();
            log('off: ' + state());
            d().querySelector('.cf-lightbox-close').click();
            log('closed: ' + state());
            w().NortaRoPlayer.setVar('Player.DisplayCaptions', true);
            log('set on: ' + state());
            w().localStorage.removeItem('cf-captions');
            """);

        Assert.Contains("slide: true true true 0", log);
        Assert.Contains("lightbox: false true true 0", log);
        Assert.Contains("off: false false false 1", log);
        // Closing the lightbox hides the button again but leaves the learner's choice off.
        Assert.Contains("closed: true false false 1", log);
        // Setting the variable from script counts as a change too, so flips goes to 2.
        Assert.Contains("set on: true true true 2", log);
    }
}
