using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Jobs 21 and 22: web objects, HTML code, zoom regions, panoramas, click boxes and hotspots.</summary>
public sealed class InteractiveObjectJobTests : CoreTestFiles
{
    [Fact]
    public async Task ClickBoxWithCaptionsTriesAndLimitSaves()
    {
        using var doc = ProjectDocument.CreateNew();
        var project = doc.Project;
        var slide = project.Scenes[0].Slides[0];
        var click = ClickBoxBuilder.Create(project, slide, slide.BaseLayer, new ClickBoxOptions { Attempts = 2, AfterLastTry = ClickBoxAfterLastTry.NextSlide });
        // As MainViewModel.InsertClickBox does: the builder's command, then the box itself.
        doc.Execute(click.Command);
        doc.Execute(ModelCommands.AddObject(slide.BaseLayer, click.Box));

        Assert.True(ClickBoxBuilder.IsClickBox(slide, click.Box));
        Assert.Contains(click.SuccessLayer, slide.Layers);
        Assert.Contains(project.Variables, v => v.Name == click.Tries.Name);
        // The options read back from the slide are the ones it was built with.
        var read = ClickBoxBuilder.ReadOptions(slide, click.Box)!;
        Assert.Equal((2, ClickBoxAfterLastTry.NextSlide), (read.Attempts, read.AfterLastTry));

        // Changing the limit to "stay" drops the next-slide trigger.
        doc.Execute(ClickBoxBuilder.Update(slide, click.Box, new ClickBoxOptions { Attempts = 3, AfterLastTry = ClickBoxAfterLastTry.StayOnSlide })!);
        // With StayOnSlide there is no longer a trigger that moves to the next slide on a click
        // outside.
        Assert.DoesNotContain(slide.AllTriggers(), t => t.Action is NextSlideAction && t.Event is ClickOutsideEvent);

        var path = PathOf("clickbox.cfproj");
        await doc.SaveAsync(path);
        var saved = ProjectFile.Load(path).Project.Scenes[0].Slides[0];
        var box = saved.AllObjects().OfType<HotspotObject>().Single();
        // The click box is saved as a hotspot, and its options are read back from the saved slide.
        Assert.Equal(3, ClickBoxBuilder.ReadOptions(saved, box)!.Attempts);
    }

    [Fact]
    public void DrawnHotspotOutlinesAreNormalisedAndHitTested()
    {
        var hotspot = HotspotPolygon.Create([(100, 100), (300, 100), (300, 200), (100, 200)], "Area")!;
        // The bounds of the drawn points are 100 to 300 by 100 to 200, giving a 200 × 100 box at
        // (100, 100).
        Assert.Equal((100.0, 100.0, 200.0, 100.0), (hotspot.X, hotspot.Y, hotspot.Width, hotspot.Height));
        // Hit tests use coordinates relative to the box: 0.5 lies inside, 1.5 lies outside.
        Assert.True(HotspotPolygon.Contains(hotspot.Polygon!, 0.5, 0.5));
        Assert.False(HotspotPolygon.Contains(hotspot.Polygon!, 1.5, 0.5));
        Assert.StartsWith("polygon(", HotspotPolygon.ToCss(hotspot.Polygon!));
        // Two points enclose no area, so no hotspot is made.
        Assert.Null(HotspotPolygon.Create([(0, 0), (10, 0)], "Line"));
    }

    [Fact]
    public void ButtonsJoinASetOnlyAsAGroup()
    {
        var slide = Slide.CreateFixed("S");
        var a = new ButtonObject { Name = "A" };
        var b = new ButtonObject { Name = "B" };
        slide.BaseLayer.Objects.Add(a);
        slide.BaseLayer.Objects.Add(b);
        var name = ButtonSets.NewName(slide);
        ButtonSets.Assign([a, b], name)!.Execute();
        Assert.Equal([a, b], ButtonSets.Members(slide, name));
        Assert.Equal([name], ButtonSets.Names(slide));
    }

    [Fact]
    public void WebAddressesHtmlCodeAndZoomRegions()
    {
        // An address without a scheme gets https. A javascript: address is refused, and http is
        // flagged as insecure.
        Assert.Equal("https://example.org/page", WebObjectModel.NormalizeUrl("example.org/page"));
        Assert.Null(WebObjectModel.NormalizeUrl("javascript:alert(1)"));
        Assert.True(WebObjectModel.IsInsecure("http://example.org"));
        Assert.Equal("allow-scripts allow-forms", WebObjectModel.SandboxAttribute(WebSandbox.Scripts | WebSandbox.Forms));

        Assert.False(HtmlCode.IsFullDocument("<p>Hi</p>"));
        var page = HtmlCode.ToDocument("<p>Hi</p>", "Greeting");
        Assert.True(HtmlCode.IsFullDocument(page));
        Assert.Equal("Greeting", HtmlCode.FindTitle(page));

        // A zoom region of a quarter of the slide doubles it and keeps the view on the slide.
        var (scale, x, y) = ZoomCamera.For(1280, 720, 640, 360, 640, 360);
        // The offset is the region's corner times the scale: 640 × 2 = 1280 and 360 × 2 = 720.
        Assert.Equal((2.0, -1280.0, -720.0), (scale, x, y));
        // A region larger than the slide is not shrunk below a scale of 1.
        Assert.Equal(1, ZoomCamera.For(1280, 720, 0, 0, 5000, 5000).scale);
    }

    [Fact]
    public void PanoramaDirectionsWrapAndProjectIntoTheView()
    {
        // 190 degrees wraps to 190 − 360 = −170.
        Assert.Equal(-170, PanoramaMath.WrapYaw(190), 6);
        // Looking straight ahead, the view's own direction projects to the centre and lies in
        // front.
        var (px, py, front) = PanoramaMath.Project(0, 0, 0, 0, 90, 16.0 / 9);
        Assert.True(front);
        Assert.Equal((0.0, 0.0), (Math.Round(px, 6), Math.Round(py, 6)));
        // 4096 × 2048 has the 2:1 shape of an equirectangular image; 1920 × 1080 does not.
        Assert.True(PanoramaMath.LooksEquirectangular(4096, 2048));
        Assert.False(PanoramaMath.LooksEquirectangular(1920, 1080));
    }
}
