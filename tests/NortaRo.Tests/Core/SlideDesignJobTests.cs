/*
 * Tests slide design tools: resizing the slide together with its contents, applying a master
 * layout and keeping inherited placeholders in step with it, switching header and footer boxes on
 * and off, importing slides from another project with their themes and media, building photo album
 * slides, and rewriting slides from a typed outline. Some tests work on a bare Project and call
 * Execute and Undo on commands directly. Others go through ProjectDocument, so the undo history
 * and saving are tested as well.
 */
using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Templates;
using NortaRo.Core.Tools;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Jobs 10-12: slide size and layout, header and footer, and slides brought in from
/// another project, a photo album and a typed outline.</summary>
public sealed class SlideDesignJobTests : CoreTestFiles
{
    /// <summary>
    /// Returns the first slide of the first scene; every test here calls it on a newly created
    /// project.
    /// </summary>
    private static Slide First(Project p) => p.Scenes[0].Slides[0];

    /// <summary>
    /// Returns the fixed-mode content layout of the first content master; First throws if the
    /// project has no such master or layout.
    /// </summary>
    private static SlideLayout ContentLayout(Project p) =>
        p.Masters.First(m => m.Kind == MasterKind.Content).Layouts.First(l => l.Mode == SlideLayoutMode.Fixed && l.Role == LayoutRole.Content);

    [Fact]
    public async Task SlideSizeChangedAndLayoutAppliedThenSaved()
    {
        using var doc = ProjectDocument.CreateNew();
        var box = AddText(doc, "Scaled");
        doc.Execute(StorySizeCommands.Resize(doc.Project, 640, 360, StoryResizeMode.Fit, StoryAnchor.Center));
        Assert.Equal((640d, 360d), (doc.Project.SlideWidth, doc.Project.SlideHeight));
        // After the Fit resize, the existing box is expected to be 150 wide, to one decimal place,
        // so objects are scaled along with the slide.
        Assert.Equal(150, box.Width, 1);

        var layout = ContentLayout(doc.Project);
        doc.Execute(new LayoutCommand(doc.Project, First(doc.Project), layout));
        Assert.Equal(layout.Id, First(doc.Project).LayoutId);
        // Applying the layout sets the slide's LayoutId and adds at least one object that carries
        // a PlaceholderIdx.
        Assert.Contains(First(doc.Project).AllObjects(), o => o.PlaceholderIdx is not null);

        var path = PathOf("sized.cfproj");
        await doc.SaveAsync(path);
        var reopened = (await ProjectDocument.OpenAsync(path)).Project;
        Assert.Equal((640d, layout.Id), (reopened.SlideWidth, First(reopened).LayoutId));
        // One undo reverts the layout, the last command run, so LayoutId is null again.
        Assert.True(doc.Undo.Undo());
        Assert.Null(First(doc.Project).LayoutId);
    }

    [Fact]
    public void AppliedTitleLayoutKeepsItsTitleFollowingTheLayout()
    {
        var p = Project.CreateNew();
        var layout = p.Masters.First(m => m.Kind == MasterKind.Content).Layouts.First(l => l.Role == LayoutRole.Title);
        LayoutApplier.Apply(p, First(p), layout);
        var template = layout.Placeholders.First(ph => ph.Kind == PlaceholderKind.Title).Template!;
        template.Y += 50;
        LayoutApplier.SyncInherited(p, First(p));
        // The title template is moved after the layout was applied, and SyncInherited must carry
        // the new Y to the slide object with PlaceholderIdx 1.
        Assert.Equal(template.Y, First(p).AllObjects().Single(o => o.PlaceholderIdx == 1).Y);
    }

    [Fact]
    public void FooterAndSlideNumberSwitchedOnReadBackAndOffAgain()
    {
        var p = Project.CreateNew();
        var slide = First(p);
        var on = new HeaderFooterSettings(SlideNumber: true, Footer: true, FooterText: "Safety course");
        // The first command is kept so that the test can undo it at the end.
        var apply = HeaderFooter.Apply(p, [slide], on);
        apply.Execute();
        var read = HeaderFooter.Read(p, slide);
        Assert.True(read.Footer && read.SlideNumber && !read.Date);
        Assert.Equal("Safety course", read.FooterText);

        // Default settings switch every part off, and Read then reports the footer as off.
        HeaderFooter.Apply(p, [slide], new HeaderFooterSettings()).Execute();
        Assert.False(HeaderFooter.Read(p, slide).Footer);
        // Switching it back on brings the same box back rather than a second one.
        HeaderFooter.Apply(p, [slide], on).Execute();
        // Find lists the header and footer boxes on the slide, and exactly one of them has the
        // footer kind.
        Assert.Single(HeaderFooter.Find(p, slide), n => n.Kind == PlaceholderKind.Footer);
        apply.Undo();
    }

    [Fact]
    public void FooterSwitchedOffLeavesTheContainerItSitsInShown()
    {
        var p = Project.CreateNew();
        var slide = First(p);
        var panel = new ContainerObject { Name = "Panel" };
        panel.Children.Add(new TextBoxObject { Name = "Body", Text = RichText.FromPlain("Keep me", 18) });
        panel.Children.Add(new TextBoxObject { Name = HeaderFooter.FooterName, Text = RichText.FromPlain("Footer", 14) });
        slide.BaseLayer.Objects.Add(panel);
        // The footer is recognised by HeaderFooter.FooterName even inside a container. Switching
        // it off hides only that box and leaves the panel, which still holds the body text, shown.
        HeaderFooter.Apply(p, [slide], new HeaderFooterSettings()).Execute();
        Assert.True(panel.Children[1].Hidden);
        Assert.False(panel.Hidden);
    }

    [Fact]
    public void SlidesKeepingTheirDesignBringTheSharedThemeOnce()
    {
        var source = Project.CreateNew();
        var master = source.Masters.First(m => m.Kind == MasterKind.Content);
        var twin = ModelCloner.Clone(master);
        source.Masters.Add(twin);
        var theme = source.ThemeLibrary.Themes[0].Clone(keepIds: false);
        source.ThemeLibrary.Themes.Add(theme);
        // Two masters share one new theme, and each of the two slides uses a layout from a
        // different master.
        master.ThemeId = twin.ThemeId = theme.Id;
        First(source).LayoutId = master.Layouts[0].Id;
        var second = Slide.CreateFixed("Second");
        second.LayoutId = twin.Layouts[0].Id;
        source.Scenes[0].Slides.Add(second);

        var target = Project.CreateNew();
        var themes = target.ThemeLibrary.Themes.Count;
        // No asset stores are passed because no media is involved. With KeepSourceDesign, the
        // shared theme must arrive once rather than once per master, and every target master must
        // be able to find its theme.
        ProjectSlideImporter.Insert(target, null, source, null, source.AllSlides().Select(s => s.Id),
            InsertDesignMode.KeepSourceDesign, target.Scenes[0]).Command!.Execute();
        Assert.Equal(themes + 1, target.ThemeLibrary.Themes.Count);
        Assert.All(target.Masters, m => Assert.NotNull(target.ThemeLibrary.Find(m.ThemeId!)));
    }

    [Fact]
    public void SlidesFromAnotherProjectComeWithTheirMedia()
    {
        using var source = ProjectDocument.CreateNew();
        var asset = AddPicture(source);
        using var target = ProjectDocument.CreateNew();
        var result = ProjectSlideImporter.Insert(target.Project, target.Assets, source.Project, source.Assets,
            [First(source.Project).Id], InsertDesignMode.KeepCurrentDesign, target.Project.Scenes[0]);
        // The import adds one slide to the target's single slide, copies the picture's asset into
        // the target store, and gives the slide a new id instead of the source id.
        target.Execute(result.Command!);
        Assert.Equal(2, target.Project.AllSlides().Count());
        var picture = result.Slides[0].AllObjects().OfType<ImageObject>().Single();
        var copied = target.Project.Assets.Single(a => a.Id == picture.AssetId);
        Assert.True(target.Assets.Exists(copied));
        Assert.NotEqual(First(source.Project).Id, result.Slides[0].Id);
        // Undo leaves only the slide the target started with.
        Assert.True(target.Undo.Undo());
        Assert.Single(target.Project.AllSlides());
    }

    [Fact]
    public void PhotoAlbumPutsTwoPicturesOnEachSlide()
    {
        var pictures = Enumerable.Range(1, 3)
            .Select(i => new PhotoAlbumPicture(new Asset { Id = "a" + i, PixelWidth = 400, PixelHeight = 300 }, "Photo " + i)).ToList();
        // Three pictures at two per slide make two slides, holding 2 pictures and 1 picture; the
        // last two arguments are 1280 and 720.
        var slides = PhotoAlbum.BuildSlides(pictures, new PhotoAlbumOptions(PhotoAlbumLayout.TwoPictures, Captions: true), 1280, 720);
        Assert.Equal(2, slides.Count);
        Assert.Equal([2, 1], slides.Select(s => s.AllObjects().OfType<ImageObject>().Count()));
        // A 400 by 200 picture in a 400 by 400 cell is limited by its width, so the scale is
        // min(400/400, 400/200) = 1 and the size stays 400 by 200.
        var cell = PhotoAlbum.Fit(new AlbumRect(0, 0, 400, 400), 400, 200);
        Assert.Equal((400d, 200d), (cell.Width, cell.Height));
    }

    [Fact]
    public void TypedOutlineRenamesSlidesAndAddsNewOnesInOneStep()
    {
        using var doc = ProjectDocument.CreateNew();
        var layout = ContentLayout(doc.Project);
        doc.Execute(new LayoutCommand(doc.Project, First(doc.Project), layout));
        var text = SlideOutline.Format(SlideOutline.Read(doc.Project));
        // Format writes the existing slide's name, Slide 1, on a line of its own.
        Assert.StartsWith("Slide 1\n", text);

        // One tab marks a bullet at level 0 and two tabs mark level 1. Lines with no leading tab
        // name slides, and the dash line does not start a third slide.
        var outline = SlideOutline.Parse("Welcome\n\tWhy it matters\n\t\tSafety first\nNext steps\n- Practise\n");
        Assert.Equal([new OutlineBullet(0, "Why it matters"), new OutlineBullet(1, "Safety first")], outline[0].Bullets);
        var result = SlideOutline.Apply(doc.Project, outline, layout);
        // The first outline entry renames the existing slide and the second becomes a new one,
        // which gives this summary.
        Assert.Equal("1 slide changed, 1 new slide", result.Summary);
        doc.Execute(result.Command);
        Assert.Equal(["Welcome", "Next steps"], doc.Project.AllSlides().Select(s => s.Name));
        // Reading the outline back from the project must give the outline that was applied.
        Assert.Equal(outline, SlideOutline.Read(doc.Project));

        Assert.True(doc.Undo.Undo());
        Assert.Equal(["Slide 1"], doc.Project.AllSlides().Select(s => s.Name));
        // An outline read straight back from the project changes nothing, so Apply returns no
        // command.
        Assert.Null(SlideOutline.Apply(doc.Project, SlideOutline.Read(doc.Project)).Command);
    }
}
