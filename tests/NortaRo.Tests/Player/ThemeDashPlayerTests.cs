using NortaRo.Core.Model;
using NortaRo.Core.Theming;
using Xunit;

namespace NortaRo.Tests.Player;

/// <summary>Tinted theme colours and dash-dot outlines as the editor draws them, in courses published to the web folder
/// and played in headless Chromium.</summary>
public sealed class ThemeDashPlayerTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test publishes into its own temporary
    /// folder, and Dispose removes that folder.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("nortaro-themedash-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>
    /// The scenario helpers (el, w, d, log, until) come from the lightbox tests. The 20 s budget
    /// covers publishing, a scheme switch and a slide change.
    /// </summary>
    private string Play(Project project, string scenario) =>
        PlayerBrowser.Run(PlayerBrowser.Publish(project, _dir), LightboxTextFitAndCaptionPlayerTests.Helpers + scenario, budgetMs: 20_000);

    [Fact]
    public void A_light_fill_accent_style_is_tinted_by_cores_rule_from_the_theme_colour_of_the_chosen_scheme()
    {
        var project = Project.CreateNew("Tinted fills");
        // Without display options the player draws no .cf-display-scheme control, so the scenario
        // could not switch to high contrast.
        project.Player.ShowDisplayOptions = true;
        // A second slide makes the high-contrast colour come from a card drawn after the switch,
        // not one restyled in place.
        project.Scenes[0].Slides.Add(Slide.CreateFixed("Second"));
        var theme = ProjectThemes.Primary(project);
        var swatch = ShapeStyleGallery.Build(theme).First(s => s.Name == "Light Fill Accent 1");
        var cards = project.Scenes[0].Slides.Select(slide =>
        {
            var card = new ShapeObject { Name = "Card", Shape = ShapeKind.Rectangle, X = 100, Y = 100, Width = 200, Height = 100, Fill = swatch.Fill!, Stroke = swatch.Stroke!, StrokeWidth = swatch.StrokeWidth };
            slide.BaseLayer.Objects.Add(card);
            return card;
        }).ToList();
        // The expected colour comes from the core resolver for each scheme, so the test follows
        // the tint rule instead of fixing a value. It is formatted as getComputedStyle reports an
        // opaque colour.
        string Rgb(ThemeScheme scheme) { var c = Rgba.Parse(new ThemeResolver(theme, scheme).ResolveColor(swatch.Fill)!); return $"rgb({c.R}, {c.G}, {c.B})"; }

        var log = Play(project, $$"""
            log('light: ' + w().getComputedStyle(el('{{cards[0].Id}}')).backgroundColor);
            var scheme = d().querySelector('.cf-display-scheme');
            scheme.value = 'hc';
            scheme.dispatchEvent(new Event('change'));
            d().querySelector('.cf-next').click();
            return until(function () { return el('{{cards[1].Id}}'); }).then(function () {
              log('high contrast: ' + w().getComputedStyle(el('{{cards[1].Id}}')).backgroundColor);
            });
            """);

        Assert.Equal("@accent1/lighter80", swatch.Fill);
        Assert.Contains("light: " + Rgb(ThemeScheme.Light), log);   // #D4E0FB
        Assert.Contains("high contrast: " + Rgb(ThemeScheme.HighContrast), log);
        // If both schemes resolved alike, the high-contrast assert would pass even when the scheme
        // switch did nothing.
        Assert.NotEqual(Rgb(ThemeScheme.Light), Rgb(ThemeScheme.HighContrast));
    }

    [Fact]
    public void Dash_dot_and_long_dash_outlines_of_boxes_are_drawn_in_their_patterns()
    {
        var project = Project.CreateNew("Dashes");
        var objects = project.Scenes[0].Slides[0].BaseLayer.Objects;
        var box = new ShapeObject { Name = "Box", Shape = ShapeKind.Rectangle, X = 40, Y = 40, Width = 200, Height = 100, Fill = "#FFFFFF", Stroke = "#AA0000", StrokeWidth = 2, StrokeDash = StrokeDash.DashDot };
        var oval = new ShapeObject { Name = "Oval", Shape = ShapeKind.Ellipse, X = 300, Y = 40, Width = 200, Height = 100, Fill = "#FFFFFF", Stroke = "#0000AA", StrokeWidth = 2, StrokeDash = StrokeDash.LongDash };
        var button = new ButtonObject { Name = "Go", X = 40, Y = 200, Width = 120, Height = 40, Stroke = "#00AA00", StrokeWidth = 1, StrokeDash = StrokeDash.DashDot };
        objects.Add(box);
        objects.Add(oval);
        objects.Add(button);

        var log = Play(project, $$"""
            [['box', '{{box.Id}}'], ['oval', '{{oval.Id}}'], ['button', '{{button.Id}}']].forEach(function (o) {
              var line = el(o[1]).querySelector('.cf-dash-svg > *');
              log(o[0] + ': ' + line.tagName + ' ' + line.getAttribute('stroke-dasharray') + ' ' + line.getAttribute('stroke') + ' border ' + w().getComputedStyle(el(o[1])).borderTopColor);
            });
            """);

        // Dash lengths scale with stroke width. Dash-dot at width 2 is 8 4 2 4, and at width 1
        // (the button) it is 4 2 1 2. Long dash at width 2 is 16 6. The SVG draws the outline, and
        // the CSS border must stay transparent so the outline is not drawn twice.
        Assert.Contains("box: rect 8 4 2 4 #AA0000 border rgba(0, 0, 0, 0)", log);
        Assert.Contains("oval: ellipse 16 6 #0000AA border rgba(0, 0, 0, 0)", log);
        Assert.Contains("button: rect 4 2 1 2 #00AA00 border rgba(0, 0, 0, 0)", log);
    }
}
