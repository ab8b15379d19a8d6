using ImageMagick;
using TextDirection = NortaRo.Core.Model.TextDirection;
using NortaRo.Core.Charts;
using NortaRo.Core.Interactions;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Imaging.Magick;
using NortaRo.Publish;
using Xunit;

namespace NortaRo.Tests.Player;

/// <summary>Formats and object kinds as the editor draws them, in a course published to the web folder and played in
/// headless Chromium.</summary>
public sealed class RenderPlayerTests : IDisposable
{
    /// <summary>
    /// Each test gets a fresh folder. Publish writes under it, and the Web and assets-Web folders
    /// used below sit inside it.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("nortaro-render-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    private static (Project Project, Slide First) NewCourse()
    {
        var project = Project.CreateNew("Render test");
        return (project, project.Scenes[0].Slides[0]);
    }

    private static TextRun Run(string text) => new() { Text = text, FontSize = 20 };

    private static TextParagraph Para(ListStyle list, string text, int level = 0) =>
        new() { List = list, ListLevel = level, Runs = { Run(text) } };

    /// <summary>Evaluates each expression in the course's frame and logs it as "name=value".</summary>
    private string Play(Project project, string scenario, int budgetMs = 10_000, string? server = null) =>
        PlayerBrowser.Run(PlayerBrowser.Publish(project, _dir), """
              var q = function (s) { return d().querySelector(s); };
              var cs = function (s, p) { return w().getComputedStyle(q(s)).getPropertyValue(p); };
              var obj = function (name) { return '[data-id="' + ids[name] + '"]'; };
            """ + scenario, parentScript: "var ids = " + IdsOf(project) + ";", budgetMs: budgetMs, server: server);

    /// <summary>
    /// Maps each object name to its id across all slides. A repeated name resolves to its first
    /// object, so the names a scenario looks up must be unique. The map reaches the scenario as ids
    /// through parentScript.
    /// </summary>
    private static string IdsOf(Project project) => System.Text.Json.JsonSerializer.Serialize(
        project.Scenes.SelectMany(s => s.Slides).SelectMany(s => s.AllObjects()).GroupBy(o => o.Name).ToDictionary(g => g.Key, g => g.First().Id));

    [Fact]
    public void Text_shows_list_markers_by_style_and_level_tab_stops_outline_glow_direction_and_a_link_to_a_slide()
    {
        var (project, first) = NewCourse();
        var target = Slide.CreateFixed("Target");
        project.Scenes[0].Slides.Add(target);
        var lists = new RichText();
        lists.Paragraphs.Add(Para(ListStyle.Circle, "circle"));
        // Level 1 sits 24 px further in than level 0, as checked by indent=24.
        lists.Paragraphs.Add(Para(ListStyle.Square, "square", level: 1));
        lists.Paragraphs.Add(Para(ListStyle.LowerAlpha, "alpha one"));
        var second = Para(ListStyle.LowerAlpha, "alpha two");
        // The second LowerAlpha paragraph continues the count from the first and so shows b. The
        // changed number format only changes the marks around it, giving (b).
        second.ListNumberFormat = ListNumberFormat.Parentheses;
        lists.Paragraphs.Add(second);
        var roman = Para(ListStyle.UpperRoman, "roman");
        // A start of 4 makes the first marker IV.
        roman.ListStart = 4;
        lists.Paragraphs.Add(roman);
        first.BaseLayer.Objects.Add(new TextBoxObject { Name = "Lists", X = 20, Y = 20, Width = 400, Height = 300, Text = lists });
        var styled = new RichText();
        // An outline width of 2 becomes a 2px text stroke. A glow size of 6 shows as a 12px
        // text-shadow blur, twice the size.
        styled.Paragraphs.Add(new TextParagraph { Runs =
        {
            new TextRun { Text = "Outlined", FontSize = 20, OutlineColor = "#FF0000", OutlineWidth = 2 },
            new TextRun { Text = "Glowing", FontSize = 20, GlowColor = "#00FF00", GlowSize = 6 },
            new TextRun { Text = "Go on", FontSize = 20, Link = "slide:" + target.Id, LinkTooltip = "To the target" },
        } });
        first.BaseLayer.Objects.Add(new TextBoxObject { Name = "Styled", X = 450, Y = 20, Width = 400, Height = 100, Text = styled });
        var tabbed = new RichText();
        // "cup" must start at the left stop at 150. "12.50" must end at 300, because that stop is
        // right-aligned.
        tabbed.Paragraphs.Add(new TextParagraph { TabStops = [new TabStop(150), new TabStop(300, TabAlign.Right)], Runs = { Run("Tea\tcup\t12.50") } });
        first.BaseLayer.Objects.Add(new TextBoxObject { Name = "Tabbed", X = 20, Y = 400, Width = 400, Height = 60, Text = tabbed });
        var rotated = RichText.FromPlain("Up the side");
        // Rotate270 is drawn as vertical-rl text turned half over, so its transform starts with
        // matrix(-1.
        rotated.Direction = TextDirection.Rotate270;
        first.BaseLayer.Objects.Add(new TextBoxObject { Name = "Rotated", X = 450, Y = 150, Width = 60, Height = 200, Text = rotated });
        var stacked = RichText.FromPlain("ABC");
        stacked.Direction = TextDirection.Stacked;
        first.BaseLayer.Objects.Add(new TextBoxObject { Name = "Stacked", X = 550, Y = 150, Width = 60, Height = 200, Text = stacked });

        // k is the rendered width over the layout width. Dividing by k undoes the stage's scaling,
        // so tab edges compare in slide pixels. nodes[2] and nodes[4] are the text after the first
        // and second tab. The link click needs 300 ms to change the slide.
        var log = Play(project, """
              var items = d().querySelectorAll(obj('Lists') + ' li');
              Array.prototype.forEach.call(items, function (li, i) { log('marker' + i + '=' + w().getComputedStyle(li).listStyleType); });
              log('indent=' + (parseFloat(w().getComputedStyle(items[1]).marginLeft) - parseFloat(w().getComputedStyle(items[0]).marginLeft)));
              var runs = d().querySelectorAll(obj('Styled') + ' .cf-run');
              log('stroke=' + w().getComputedStyle(runs[0]).webkitTextStroke);
              log('glow=' + w().getComputedStyle(runs[1]).textShadow);
              log('tip=' + runs[2].title);
              log('rotated=' + cs(obj('Rotated') + ' .cf-textbox', 'writing-mode') + ' ' + cs(obj('Rotated') + ' .cf-textbox', 'transform'));
              log('stacked=' + cs(obj('Stacked') + ' .cf-textbox', 'writing-mode') + ' ' + cs(obj('Stacked') + ' .cf-textbox', 'text-orientation'));
              var para = q(obj('Tabbed') + ' .cf-para'), k = para.getBoundingClientRect().width / para.offsetWidth, nodes = para.querySelector('.cf-run').childNodes;
              var edge = function (node, right) { var r = d().createRange(); r.selectNode(node); var b = r.getBoundingClientRect(); return Math.round(((right ? b.right : b.left) - para.getBoundingClientRect().left) / k); };
              log('tabs=' + edge(nodes[2], false) + ' ' + edge(nodes[4], true));
              runs[2].click();
              return after(300, function () { log('slide=' + q('.cf-slide').getAttribute('aria-label')); });
            """);

        Assert.Contains("marker0=\"◦ \"", log);
        Assert.Contains("marker1=\"▪ \"", log);
        Assert.Contains("marker2=\"a. \"", log);
        Assert.Contains("marker3=\"(b) \"", log);
        Assert.Contains("marker4=\"IV. \"", log);
        Assert.Contains("indent=24", log);
        Assert.Contains("stroke=2px rgb(255, 0, 0)", log);
        Assert.Contains("glow=rgb(0, 255, 0) 0px 0px 12px", log);
        Assert.Contains("tip=To the target", log);
        Assert.Contains("rotated=vertical-rl matrix(-1", log);
        Assert.Contains("stacked=vertical-rl upright", log);
        Assert.Contains("slide=Target", log);
        Assert.Contains("tabs=150 300", log);
    }

    [Fact]
    public void Shapes_draw_open_paths_unfilled_with_arrowheads_and_effects_with_their_colour_glow_soft_edges_and_reflection()
    {
        var (project, first) = NewCourse();
        var objects = first.BaseLayer.Objects;
        // A connector is an open path, so its fill is none even though Fill is set. ArrowEnd alone
        // gives exactly one arrowhead, and the arrowhead is painted in the stroke colour.
        objects.Add(new ShapeObject { Name = "Connector", Shape = ShapeKind.StraightConnector, X = 20, Y = 20, Width = 200, Height = 100, Fill = "#3366CC", Stroke = "#112233", StrokeWidth = 2, ArrowEnd = ArrowheadKind.Triangle });
        // The bracket is open too. With no Stroke set, its fill colour draws the stroke.
        objects.Add(new ShapeObject { Name = "Arc", Shape = ShapeKind.LeftBracket, X = 250, Y = 20, Width = 100, Height = 100, Fill = "#3366CC" });
        // A Line paints no background, so the element stays transparent and only the path's stroke
        // shows.
        objects.Add(new ShapeObject { Name = "Line", Shape = ShapeKind.Line, X = 400, Y = 20, Width = 200, Height = 12, Fill = "#3366CC", Stroke = "#AA0000" });
        var shadowed = new ShapeObject { Name = "Shadowed", Shape = ShapeKind.Rectangle, X = 20, Y = 200, Width = 100, Height = 100, Fill = "#FFCC00" };
        shadowed.Effects.Shadow = true; shadowed.Effects.ShadowColor = "#0000FF"; shadowed.Effects.ShadowOpacity = 0.5;
        // A distance of 4 at angle 90 gives an offset of 0px 4px. An opacity of 0.5 becomes the
        // alpha of the blue shadow colour.
        shadowed.Effects.ShadowDistance = 4; shadowed.Effects.ShadowAngle = 90; shadowed.Effects.ShadowBlur = 6;
        objects.Add(shadowed);
        var glowing = new ShapeObject { Name = "Glowing", Shape = ShapeKind.Rectangle, X = 200, Y = 200, Width = 100, Height = 100, Fill = "#FFCC00" };
        // Soft edges of 10 become a 10px transparent-to-opaque mask ramp. Reflection becomes a box
        // reflection 2px below.
        glowing.Effects.GlowColor = "#00FF00"; glowing.Effects.GlowSize = 6; glowing.Effects.SoftEdges = 10; glowing.Effects.Reflection = true;
        objects.Add(glowing);
        // The t50 on the second stop becomes alpha 0.5 in the CSS gradient of a rectangle.
        objects.Add(new ShapeObject { Name = "Faded", Shape = ShapeKind.Rectangle, X = 400, Y = 200, Width = 100, Height = 100, Fill = "linear(90, #FF0000 0, #0000FF 100 t50)" });
        // The same fill on an SVG-drawn shape becomes a linearGradient element whose last stop has
        // stop-opacity 0.5.
        objects.Add(new ShapeObject { Name = "Star", Shape = ShapeKind.Hexagon, X = 550, Y = 200, Width = 100, Height = 100, Fill = "linear(90, #FF0000 0, #0000FF 100 t50)" });

        var log = Play(project, """
              log('faded=' + cs(obj('Faded'), 'background-image'));
              var paint = /url\("?#([^")]+)/.exec(q(obj('Star') + ' path').getAttribute('fill'))[1];
              log('star=' + d().getElementById(paint).tagName + ' ' + d().getElementById(paint).lastChild.getAttribute('stop-opacity'));
              log('connector=' + q(obj('Connector') + ' path').getAttribute('fill') + ' heads ' + d().querySelectorAll(obj('Connector') + ' .cf-arrowhead').length + ' ' + q(obj('Connector') + ' .cf-arrowhead').getAttribute('fill'));
              log('arc=' + q(obj('Arc') + ' path').getAttribute('fill') + ' ' + q(obj('Arc') + ' path').getAttribute('stroke'));
              log('line=' + cs(obj('Line'), 'background-color') + ' ' + q(obj('Line') + ' path').getAttribute('stroke'));
              log('shadow=' + cs(obj('Shadowed'), 'filter'));
              log('glow=' + cs(obj('Glowing'), 'filter'));
              log('soft=' + cs(obj('Glowing'), 'mask-image'));
              log('reflect=' + cs(obj('Glowing'), '-webkit-box-reflect'));
            """);

        Assert.Contains("connector=none heads 1 #112233", log);
        Assert.Contains("arc=none #3366CC", log);
        Assert.Contains("line=rgba(0, 0, 0, 0) #AA0000", log);
        Assert.Contains("shadow=drop-shadow(color(srgb 0 0 1 / 0.5) 0px 4px 4px)", log);
        Assert.Contains("glow=drop-shadow(color(srgb 0 1 0 / 0.9) 0px 0px 8px)", log);
        Assert.Contains("soft=linear-gradient(to right, rgba(0, 0, 0, 0), rgb(0, 0, 0) 10px", log);
        Assert.Contains("reflect=below 2px", log);
        Assert.Contains("faded=linear-gradient(90deg, rgb(255, 0, 0) 0%, color(srgb 0 0 1 / 0.5) 100%)", log);
        Assert.Contains("star=linearGradient 0.5", log);
    }

    [Fact]
    public void Focus_order_headings_tooltips_button_sets_and_boxes_that_fit_their_text_follow_the_author()
    {
        var (project, first) = NewCourse();
        var next = new ButtonObject { Name = "Next", X = 400, Y = 400, Width = 120, Height = 40, Text = RichText.FromPlain("Next") };
        var back = new ButtonObject { Name = "Back", X = 200, Y = 400, Width = 120, Height = 40, Text = RichText.FromPlain("Back") };
        next.Accessibility.TabIndex = 2;
        // Tab indexes 1 and 2 put Back before Next, even though Next is added first.
        back.Accessibility.TabIndex = 1;
        first.BaseLayer.Objects.Add(next);
        first.BaseLayer.Objects.Add(back);
        var title = new TextBoxObject { Name = "Title", X = 20, Y = 20, Width = 600, Height = 60, Text = RichText.FromPlain("Chapter one", 32) };
        title.Accessibility.HeadingLevel = 2;
        first.BaseLayer.Objects.Add(title);
        var tipped = new ShapeObject { Name = "Tipped", Shape = ShapeKind.Rectangle, X = 20, Y = 200, Width = 100, Height = 60, Fill = "#CCCCCC" };
        // With a 300 ms delay, the tooltip is absent when checked right after mouseenter and
        // present at 600 ms, carrying its placement class.
        tipped.Tooltip = new TooltipSpec { Text = "More here", Placement = TooltipPlacement.Right, DelayMs = 300 };
        first.BaseLayer.Objects.Add(tipped);
        foreach (var name in new[] { "One", "Two" })
        {
            // Both buttons share the set "Set" and a Selected state. Selecting Two puts One back
            // to Normal.
            var member = new ButtonObject { Name = name, X = name == "One" ? 200 : 340, Y = 200, Width = 120, Height = 40, Text = RichText.FromPlain(name), ButtonSet = "Set" };
            member.States.Add(new ObjectState { Name = "Selected" });
            first.BaseLayer.Objects.Add(member);
        }
        // Hug with AutoHeight grows the box past its authored 30 px once the text wraps.
        var fitted = new TextBoxObject { Name = "Fitted", X = 600, Y = 200, Width = 200, Height = 30, AutoHeight = true, HeightMode = SizeMode.Hug, Text = RichText.FromPlain("A text that needs more than one line in this narrow box", 20) };
        first.BaseLayer.Objects.Add(fitted);

        // The click on Two runs 100 ms in, well inside the 600 ms wait before the set is read.
        var log = Play(project, """
              var tip = q(obj('Tipped'));
              tip.dispatchEvent(new MouseEvent('mouseenter'));
              log('early=' + !!tip.querySelector('.cf-tooltip'));
              q(obj('One')).click();
              after(100).then(function () { q(obj('Two')).click(); });
              log('fitted=' + (q(obj('Fitted')).offsetHeight > 30));
              return after(600, function () {
                log('tooltip=' + tip.querySelector('.cf-tooltip').className + ' ' + tip.querySelector('.cf-tooltip').textContent);
                log('set=' + q(obj('One')).getAttribute('data-state') + ' ' + q(obj('Two')).getAttribute('data-state'));
              }).then(function () {
              var order = Array.prototype.filter.call(d().querySelectorAll('[tabindex]'), function (e) { return e.tabIndex > 0; })
                .sort(function (a, b) { return a.tabIndex - b.tabIndex; }).map(function (e) { return e.textContent.trim(); });
              log('order=' + order.join(','));
              log('heading=' + q(obj('Title')).getAttribute('role') + ' ' + q(obj('Title')).getAttribute('aria-level'));
              });
            """);

        Assert.Contains("order=Back,Next", log);
        Assert.Contains("heading=heading 2", log);
        Assert.Contains("early=false", log);
        Assert.Contains("tooltip=cf-tooltip cf-tooltip-right More here", log);
        Assert.Contains("set=Normal Selected", log);
        Assert.Contains("fitted=true", log);
    }

    [Fact]
    public void Pictures_draw_washout_tint_black_and_white_focus_and_mask_unless_the_publisher_baked_them()
    {
        var (project, first) = NewCourse();
        var png = Path.Combine(_dir, "photo.png");
        // Magick's security settings are applied before the first image is made.
        MagickSecurity.EnsureInitialized();
        using (var image = new MagickImage(MagickColors.SteelBlue, 160, 120)) image.Write(png, MagickFormat.Png);
        // The picture goes into assets-Web, and the baking publish below reopens that same store.
        var asset = new FileAssetStore(Path.Combine(_dir, "assets-Web")).Import(png);
        project.Assets.Add(asset);
        ImageObject Picture(string name, double x) => new() { Name = name, AssetId = asset.Id, X = x, Y = 20, Width = 160, Height = 120 };
        // With no picture processor, the player draws recolours itself. A washout is an img
        // opacity of 0.45, and tint and black and white are SVG filters.
        var washout = Picture("Washout", 20); washout.Recolor = ImageRecolor.Washout;
        // A red tint gives the component tables R 0 1 1, G 0 0 1 and B 0 0 1.
        var tint = Picture("Tint", 200); tint.Recolor = ImageRecolor.Tint; tint.RecolorColor = "#FF0000";
        var bw = Picture("Bw", 380); bw.Recolor = ImageRecolor.BlackAndWhite;
        // A focus of 0,100 becomes object-position 0% 100%. The ellipse mask is an SVG data URL in
        // mask-image.
        var framed = Picture("Framed", 560); framed.FocusX = 0; framed.FocusY = 100; framed.Stretch = ImageStretch.UniformToFill; framed.MaskShape = ShapeKind.Ellipse;
        foreach (var p in new[] { washout, tint, bw, framed }) first.BaseLayer.Objects.Add(p);

        var log = Play(project, """
              log('washout=' + cs(obj('Washout') + ' img', 'opacity'));
              var tint = q(obj('Tint') + ' img').style.filter, id = /url\("?#([^")]+)/.exec(tint)[1];
              log('tint=' + Array.prototype.map.call(d().getElementById(id).querySelectorAll('feFuncR, feFuncG, feFuncB'), function (f) { return f.getAttribute('type') + ' ' + f.getAttribute('tableValues'); }).join(' | '));
              var bw = /url\("?#([^")]+)/.exec(q(obj('Bw') + ' img').style.filter)[1];
              log('bw=' + d().getElementById(bw).querySelector('feFuncR').getAttribute('type'));
              log('focus=' + cs(obj('Framed') + ' img', 'object-position'));
              log('mask=' + (cs(obj('Framed') + ' img', 'mask-image').indexOf('data:image/svg+xml') >= 0));
            """);

        Assert.Contains("washout=0.45", log);
        Assert.Contains("tint=table 0 1 1 | table 0 0 1 | table 0 0 1", log);
        Assert.Contains("bw=discrete", log);
        Assert.Contains("focus=0% 100%", log);
        Assert.Contains("mask=true", log);

        // With a picture processor the publisher bakes the tint, as Core's NeedsBaking says, and the player draws none.
        var output = Path.Combine(_dir, "baked");
        using (var store = new FileAssetStore(Path.Combine(_dir, "assets-Web")))
            new HtmlPublisher().PublishAsync(project, store, new PublishOptions
            {
                OutputDirectory = output, Target = PublishTarget.Web,
                Images = new PublishImageOptions { Processor = new MagickImageProcessor(), CacheDirectory = Path.Combine(_dir, "cache") },
            }).GetAwaiter().GetResult();
        // The output folder is played on its own, so the ids come from the same project again.
        var baked = PlayerBrowser.Run(output, """
              var img = frame.contentDocument.querySelector('[data-id="' + ids.Tint + '"] img');
              log('baked=' + /-fx/.test(img.getAttribute('src')) + ' ' + (img.style.filter.indexOf('url(') >= 0));
            """, parentScript: "var ids = " + IdsOf(project) + ";");
        Assert.Contains("baked=true false", baked);
    }

    [Fact]
    public void A_3d_model_is_lit_by_its_rig_with_its_pins_and_a_360_view_keeps_its_zoom_limits_and_controls()
    {
        var (project, first) = NewCourse();
        var store = new FileAssetStore(Path.Combine(_dir, "assets-Web"));
        var cube = store.Import(new MemoryStream(NortaRo.Core.Models3D.SampleModels.Create("cube")), "cube.glb");
        project.Assets.Add(cube);
        var model = new Model3DObject { Name = "Model", AssetId = cube.Id, X = 20, Y = 20, Width = 400, Height = 300, Lighting = ModelLighting.Warm };
        // In the first view, the pin whose normal is +Z shows and the one with −Z is hidden.
        model.Hotspots.Add(new Model3DHotspot { Label = "Front", Z = 0.5, NZ = 1 });
        model.Hotspots.Add(new Model3DHotspot { Label = "Back", Z = -0.5, NZ = -1 });
        first.BaseLayer.Objects.Add(model);
        // An InitialFov of 20 is asserted as a background size of 1200% 300%, with seven control
        // buttons.
        first.BaseLayer.Objects.Add(new PanoramaObject { Name = "Pano", X = 450, Y = 20, Width = 400, Height = 300, InitialFov = 20 });

        // The root is the Web folder that Publish writes under _dir. This test plays over http
        // rather than from the folder, and waits 3000 ms for the model.
        using var server = new StaticServer(Path.Combine(_dir, "Web"));
        var log = Play(project, """
              return after(3000, function () {
                log('lighting=' + q(obj('Model') + ' .cf-model3d-box').getAttribute('data-lighting') + ' ' + !!q(obj('Model') + ' canvas'));
                log('pins=' + Array.prototype.map.call(d().querySelectorAll(obj('Model') + ' .cf-model3d-pin'), function (p) { return p.getAttribute('aria-label') + ':' + p.hidden; }).join(','));

                log('pano=' + q(obj('Pano') + ' .cf-panorama-image').style.backgroundSize + ' ' + d().querySelectorAll(obj('Pano') + ' .cf-view360-controls button').length);
              });
            """, budgetMs: 20_000, server: server.Address);

        Assert.Contains("lighting=warm true", log);
        Assert.Contains("pins=Front:false,Back:true", log);
        Assert.Contains("pano=1200% 300% 7", log);
    }

    [Fact]
    public void Charts_draw_their_kind_with_legend_and_axis_titles_and_diagrams_their_font_size_and_details()
    {
        var (project, first) = NewCourse();
        // Two series over three categories give six bars and six scatter points.
        var data = new ChartData
        {
            Categories = ["A", "B", "C"],
            Series = [new ChartSeries { Name = "North", Values = [1, 2, 3] }, new ChartSeries { Name = "South", Values = [3, 2, 1] }],
        };
        ChartObject Chart(string name, ChartType type, double x, double y) => new()
        {
            Name = name, Type = type, Data = data, X = x, Y = y, Width = 300, Height = 200, ShowLegend = true,
        };
        var bar = Chart("Bar", ChartType.Bar, 20, 20);
        // The Bar kind is horizontal, so its first bar is wider than it is tall.
        bar.CategoryAxisTitle = "Region"; bar.ValueAxisTitle = "Sales"; bar.LegendPosition = ChartLegendPosition.Right;
        first.BaseLayer.Objects.Add(bar);
        // Stacked series share x positions. Bar 0 and bar 3 are the first category of each series.
        first.BaseLayer.Objects.Add(Chart("Stacked", ChartType.StackedColumn, 340, 20));
        first.BaseLayer.Objects.Add(Chart("Area", ChartType.Area, 660, 20));
        // A doughnut slice path has two arcs, outer and inner. Its legend lists the categories
        // rather than the series.
        first.BaseLayer.Objects.Add(Chart("Doughnut", ChartType.Doughnut, 20, 260));
        first.BaseLayer.Objects.Add(Chart("Scatter", ChartType.Scatter, 340, 260));
        // The tab-indented "Draft" becomes the only detail, under "Plan".
        first.BaseLayer.Objects.Add(new DiagramObject { Name = "Diagram", X = 660, Y = 260, Width = 500, Height = 200, Outline = "Plan\n\tDraft\nBuild", FontSize = 20 });

        var log = Play(project, """
              var bars = d().querySelectorAll(obj('Bar') + ' .cf-chart-bar');
              var b0 = bars[0].getBBox();
              log('bar=' + (b0.width > b0.height) + ' ' + bars.length);
              log('legend=' + q(obj('Bar') + ' .cf-chart-legend').getAttribute('data-position') + ' ' + q(obj('Bar') + ' .cf-chart-legend').textContent);
              log('titles=' + Array.prototype.map.call(d().querySelectorAll(obj('Bar') + ' .cf-chart-axis-title'), function (t) { return t.textContent; }).join(','));
              var st = d().querySelectorAll(obj('Stacked') + ' .cf-chart-bar');
              log('stacked=' + (Math.abs(st[0].getBBox().x - st[3].getBBox().x) < 0.01));
              log('area=' + d().querySelectorAll(obj('Area') + ' .cf-chart-area').length);
              var slice = q(obj('Doughnut') + ' .cf-chart-slice').getAttribute('d');
              log('doughnut=' + (slice.split('A').length - 1) + ' ' + q(obj('Doughnut') + ' .cf-chart-legend').textContent);
              log('scatter=' + d().querySelectorAll(obj('Scatter') + ' .cf-chart-point').length + ' ' + d().querySelectorAll(obj('Scatter') + ' .cf-chart-bar').length);
              var node = q(obj('Diagram') + ' .cf-diagram-text');
              log('diagram=' + node.style.fontSize + ' ' + Array.prototype.map.call(d().querySelectorAll(obj('Diagram') + ' .cf-diagram-detail'), function (x) { return x.textContent; }).join(','));
            """);

        Assert.Contains("bar=true 6", log);
        Assert.Contains("legend=right NorthSouth", log);
        Assert.Contains("titles=Region,Sales", log);
        Assert.Contains("stacked=true", log);
        Assert.Contains("area=2", log);
        Assert.Contains("doughnut=2 ABC", log);
        Assert.Contains("scatter=6 0", log);
        Assert.Contains("diagram=20px Draft", log);
    }

    [Fact]
    public void Timers_meters_drop_downs_buttons_hotspots_tables_markers_and_choices_draw_their_styles_and_run_by_variable()
    {
        var (project, first) = NewCourse();
        var objects = first.BaseLayer.Objects;
        // The Seconds format shows 90 as "90".
        objects.Add(new TimerObject { Name = "Dial", X = 20, Y = 20, Width = 100, Height = 100, Duration = 90, Display = TimerDisplay.Dial, Format = TimerFormat.Seconds, AutoStart = false });
        // 3725 s is 1 h 2 min 5 s, shown as 1:02:05. The clock waits until Running turns true. 2.5
        // s later, two whole seconds have counted, giving 1:02:03.
        objects.Add(new TimerObject { Name = "Clock", X = 140, Y = 20, Width = 200, Height = 40, Duration = 3725, Display = TimerDisplay.Text, Format = TimerFormat.HoursMinutesSeconds, AutoStart = false, RunVariableName = "Running" });
        project.Variables.Add(new Variable { Name = "Running", Type = VariableType.TrueFalse });
        // A value of 50 in a range of 0 to 200 is 25%, so the dash length is 0.25 of the dash
        // pattern.
        objects.Add(new ProgressObject { Name = "Ring", X = 360, Y = 20, Width = 100, Height = 100, Shape = ProgressShape.Ring, Label = ProgressLabel.Percent, Minimum = 0, Maximum = 200, Value = 50, VariableName = "" });
        // The placeholder takes index 0, so index 2 is "Green". Writing by position stores 2.
        var dropdown = new DropdownObject { Name = "Pick", X = 20, Y = 150, Width = 200, Height = 40, Placeholder = "Choose one", Writes = DropdownWrites.Position, VariableName = "Picked" };
        dropdown.Items = ["Red", "Green"];
        objects.Add(dropdown);
        project.Variables.Add(new Variable { Name = "Picked", Type = VariableType.Number });
        objects.Add(new ButtonObject { Name = "Icon", X = 240, Y = 150, Width = 120, Height = 40, Text = RichText.FromPlain("Save"), IconId = "check", IconPlacement = ButtonIconPlacement.Right });
        // The polygon points are fractions of the box and become percentages in clip-path.
        objects.Add(new HotspotObject { Name = "Spot", X = 400, Y = 150, Width = 100, Height = 100, Polygon = [new HotspotPoint(0, 0), new HotspotPoint(1, 0), new HotspotPoint(0.5, 1)] });
        var table = new TableObject { Name = "Table", X = 20, Y = 300, Width = 300, Height = 80, Grid = TableGrid.Create(2, 2, 300, 80) };
        // The second cell of the first row is 100 wide and right-aligned.
        table.Grid.ColumnWidths[0] = 200; table.Grid.ColumnWidths[1] = 100;
        table.Grid[0, 1].HAlign = TextAlign.Right;
        table.Grid[0, 1].Text = RichText.FromPlain("9");
        objects.Add(table);
        // The label offsets 30 and −20 come out as 50px and 0px, each plus half the 40-pixel
        // marker. The marker element stays transparent, and its button takes the red fill.
        objects.Add(new MarkerObject { Name = "Marker", X = 600, Y = 300, Width = 40, Height = 40, Title = "Look", Fill = "#FF0000", OpenOn = MarkerOpenOn.Hover, LabelX = 30, LabelY = -20, LabelWidth = 180, LabelHeight = 90, LabelFill = "#FFFFCC" });
        objects.Add(new CheckboxObject { Name = "Check", X = 600, Y = 450, Width = 200, Height = 40, Text = RichText.FromPlain("Agree", 33) });

        var log = Play(project, """
              var mk = q(obj('Marker')), pop = mk.querySelector('.cf-marker-pop');
              mk.dispatchEvent(new MouseEvent('mouseenter'));
              log('marker=' + w().getComputedStyle(mk).backgroundColor + ' ' + w().getComputedStyle(mk.querySelector('.cf-marker-button')).backgroundColor + ' ' + !!mk.querySelector('.cf-marker-icon path') + ' ' + pop.hidden + ' ' + pop.style.left + ' ' + pop.style.top + ' ' + w().getComputedStyle(pop).backgroundColor);
              var box = q(obj('Check') + ' input');
              log('glyph=' + box.style.width + ' ' + q(obj('Check') + ' .cf-choice span').style.fontSize);
              log('dial=' + q(obj('Dial') + ' .cf-timer-text').textContent + ' ' + !!q(obj('Dial') + ' .cf-meter-svg'));
              log('clock=' + q(obj('Clock') + ' .cf-timer-text').textContent + ' ' + !q(obj('Clock') + ' .cf-meter-svg'));
              log('running=' + w().NortaRoPlayer.getVar('Running'));
              w().NortaRoPlayer.setVar('Running', true);
              var arc = q(obj('Ring') + ' .cf-meter-value').getAttribute('stroke-dasharray').split(' ').map(parseFloat);
              log('ring=' + q(obj('Ring') + ' .cf-meter-label').textContent + ' ' + (Math.round(100 * arc[0] / arc[1]) / 100));
              var sel = q(obj('Pick') + ' select');
              log('placeholder=' + sel.options[sel.selectedIndex].textContent);
              sel.selectedIndex = 2; sel.dispatchEvent(new Event('change'));
              log('picked=' + w().NortaRoPlayer.getVar('Picked'));
              log('icon=' + cs(obj('Icon'), 'flex-direction'));
              log('spot=' + cs(obj('Spot'), 'clip-path'));
              var cell = d().querySelectorAll(obj('Table') + ' td')[1];
              log('cell=' + w().getComputedStyle(cell).textAlign + ' ' + cell.offsetWidth);
              return after(2500, function () { log('ran=' + q(obj('Clock') + ' .cf-timer-text').textContent); });
            """);

        Assert.Contains("dial=90 true", log);
        Assert.Contains("clock=1:02:05 true", log);
        Assert.Contains("running=false", log);
        Assert.Contains("ran=1:02:03", log);
        Assert.Contains("ring=25% 0.25", log);
        Assert.Contains("placeholder=Choose one", log);
        Assert.Contains("picked=2", log);
        Assert.Contains("icon=row-reverse", log);
        Assert.Contains("spot=polygon(0% 0%, 100% 0%, 50% 100%)", log);
        Assert.Contains("cell=right 100", log);
        Assert.Contains("marker=rgba(0, 0, 0, 0) rgb(255, 0, 0) true false 50px 0px rgb(255, 255, 204)", log);
        Assert.Contains("glyph=30px 33px", log);
    }

    [Fact]
    public void Media_show_captions_own_controls_transcript_and_audio_description_scroll_panels_scroll_and_zoom_regions_zoom()
    {
        var (project, first) = NewCourse();
        var video = new VideoObject { Name = "Video", X = 20, Y = 20, Width = 320, Height = 180 };
        var track = new CaptionTrack { Language = "en", Label = "English" };
        track.Cues.Add(new CaptionCue { Start = 0, End = 2, Text = "Hello there" });
        track.Cues.Add(new CaptionCue { Start = 2, End = 4, Text = "Goodbye" });
        video.CaptionTracks.Add(track);
        // With the seek bar hidden, play and volume remain, and the native controls stay off.
        video.HideSeekBar = true;
        video.Transcript = "Hello there. Goodbye.";
        // The video is not playing at the start, so HideWhenNotPlaying leaves it hidden.
        video.HideWhenNotPlaying = true;
        video.AutoPlay = false;
        first.BaseLayer.Objects.Add(video);
        // Only the source is checked: once the toggle is pressed, the described video's src points
        // into assets/.
        var described = new FileAssetStore(Path.Combine(_dir, "assets-Web")).Import(new MemoryStream([0, 0, 0, 24]), "described.mp4");
        project.Assets.Add(described);
        first.BaseLayer.Objects.Add(new VideoObject { Name = "Described", X = 20, Y = 300, Width = 320, Height = 180, AutoPlay = false, DescribedVideoAssetId = described.Id });
        // A 400-high child in a 100-high panel makes it scroll, with overflow-y auto.
        var panel = new ContainerObject { Name = "Panel", X = 400, Y = 20, Width = 200, Height = 100, Scroll = new ScrollOptions { ShowScrollbar = true } };
        panel.Children.Add(new TextBoxObject { Name = "Long", X = 0, Y = 0, Width = 200, Height = 400, Text = RichText.FromPlain("A long text") });
        first.BaseLayer.Objects.Add(panel);
        // The zoom lasts 0.5 s and is read at 1000 ms. Scale 2 with −200 px puts the region's
        // corner at 100,100 on the slide's corner, since 2 × 100 − 200 = 0. The region itself is
        // hidden.
        first.BaseLayer.Objects.Add(new ZoomRegionObject { Name = "Zoom", X = 100, Y = 100, Width = 640, Height = 360, ZoomSeconds = 0.5 });

        var log = Play(project, """
              var tt = q(obj('Video') + ' video').textTracks[0];
              log('captions=' + tt.mode + ' ' + tt.cues.length + ' ' + tt.cues[0].text + ' ' + tt.label);
              log('bar=' + !!q(obj('Video') + ' .cf-media-play') + ' ' + !!q(obj('Video') + ' .cf-media-seek') + ' ' + !!q(obj('Video') + ' .cf-media-volume') + ' ' + q(obj('Video') + ' video').controls);
              log('transcript=' + q(obj('Video') + ' .cf-transcript').textContent);
              log('hidden=' + q(obj('Video')).style.visibility);
              var ad = q('.cf-ad-toggle');
              ad.click();
              log('ad=' + ad.getAttribute('aria-pressed') + ' ' + /^assets\//.test(q(obj('Described') + ' video').getAttribute('src')));
              var p = q(obj('Panel'));
              log('scroll=' + w().getComputedStyle(p).overflowY + ' ' + (p.scrollHeight > p.clientHeight));
              return after(1000, function () { log('zoom=' + q('.cf-slide').style.transform + ' ' + cs(obj('Zoom'), 'visibility')); });
            """);

        Assert.Contains("captions=showing 2 Hello there English", log);
        Assert.Contains("bar=true false true false", log);
        // The transcript's heading text "Transcript" comes before the transcript itself.
        Assert.Contains("transcript=TranscriptHello there. Goodbye.", log);
        Assert.Contains("hidden=hidden", log);
        Assert.Contains("ad=true true", log);
        Assert.Contains("scroll=auto true", log);
        Assert.Contains("zoom=translate(-200px, -200px) scale(2) hidden", log);
    }

    /// <summary>Serves a published folder over http on a free local port, as a web server would.</summary>
    internal sealed class StaticServer : IDisposable
    {
        private readonly System.Net.HttpListener _listener = new();
        private readonly string _root;

        public StaticServer(string root)
        {
            _root = root;
            // Port 0 lets the system pick a free loopback port. The probe listener is stopped so
            // that HttpListener can bind that port.
            var port = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            port.Start();
            Address = "http://127.0.0.1:" + ((System.Net.IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            _listener.Prefixes.Add(Address);
            _listener.Start();
            // Serve runs in the background until the listener closes.
            _ = Task.Run(Serve);
        }

        public string Address { get; }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                System.Net.HttpListenerContext context;
                // Closing the listener makes GetContextAsync throw, which ends the loop.
                try { context = await _listener.GetContextAsync(); } catch (Exception) { return; }
                // The URL path is unescaped so that encoded names match the files on disk.
                var file = Path.Combine(_root, Uri.UnescapeDataString(context.Request.Url!.AbsolutePath.TrimStart('/')));
                if (File.Exists(file))
                {
                    // Scripts go out as text/javascript, the type browsers require for module
                    // scripts. Unknown extensions fall back to octet-stream.
                    context.Response.ContentType = Path.GetExtension(file) switch
                    {
                        ".js" => "text/javascript", ".html" => "text/html", ".css" => "text/css", ".json" => "application/json",
                        ".glb" => "model/gltf-binary", ".png" => "image/png", _ => "application/octet-stream",
                    };
                    await using (var data = File.OpenRead(file)) await data.CopyToAsync(context.Response.OutputStream);
                }
                else context.Response.StatusCode = 404;
                // Every response is closed, whether found or not, so each browser request
                // completes.
                context.Response.Close();
            }
        }

        /// <summary>
        /// Closing the listener stops Serve.
        /// </summary>
        public void Dispose() => _listener.Close();
    }
}
