/*
 * Tests text formatting and responsive layout. The text side covers theme text styles, automatic
 * list detection and right-to-left reading direction. The responsive side covers structure
 * presets, per-breakpoint overrides, device visibility, device preview and container presets.
 * Values for a breakpoint are read through PropertyCascade, and the tests that use a document
 * save, reopen and undo to check that each edit is stored and can be taken back.
 */
using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.Localization;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Text;
using NortaRo.Core.Theming;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Jobs 24, 54 and 55: text styled, listed and turned right to left; a responsive
/// slide given columns that stack; and a breakpoint's own values.</summary>
public sealed class TextAndResponsiveJobTests : CoreTestFiles
{
    [Fact]
    public async Task TextStyleListAndDirectionSaveAndUndo()
    {
        using var doc = ProjectDocument.CreateNew();
        var box = AddText(doc, "Heading");
        var theme = ProjectThemes.Primary(doc.Project);
        doc.Execute(StyleCommands.SetTextStyle(theme, [box], "title"));
        var title = theme.TextStyles.Resolve("title", theme.Fonts);
        Assert.Equal("title", box.TextStyleId);
        // Setting the style must also write the resolved font size into the first run, not only
        // record the style id.
        Assert.Equal(title.SizePx, box.Text.Paragraphs[0].Runs[0].FontSize);

        var match = AutoList.Detect("1.")!.Value;
        Assert.Equal(ListStyle.Number, match.Style);
        var listed = box.Text.WithParagraphs([AutoList.Apply(box.Text.Paragraphs[0], match)]);
        // The list and the direction are set together as one Text property change. Switching to
        // right to left is expected to set the paragraph's alignment to Right.
        doc.Execute(SetPropertyCommand.Create(box, nameof(SlideObject.Text), TextBidi.WithReadingDirection(listed, TextReadingDirection.RightToLeft, false)));
        Assert.Equal(TextAlign.Right, box.Text.Paragraphs[0].Align);

        var path = PathOf("text.cfproj");
        await doc.SaveAsync(path);
        var saved = (await ProjectDocument.OpenAsync(path)).Project.Scenes[0].Slides[0].AllObjects().OfType<TextBoxObject>().Single().Text;
        Assert.Equal((ListStyle.Number, TextReadingDirection.RightToLeft), (saved.Paragraphs[0].List, saved.ReadingDirection));

        Assert.True(doc.Undo.Undo());
        // The first undo reverts the list and direction change and the second reverts the text
        // style, after which TextStyleId is null again.
        Assert.True(doc.Undo.Undo());
        Assert.Null(box.TextStyleId);
    }

    [Fact]
    public void ListMarkersAndLanguagesAreRecognised()
    {
        Assert.Equal(ListStyle.UpperRoman, AutoList.Detect("IV.")!.Value.Style);
        Assert.Equal(ListStyle.LowerAlpha, AutoList.Detect("b)")!.Value.Style);
        Assert.Null(AutoList.Detect("hello"));
        // A language tag with a region is recognised as right to left, while a bare "de" is not.
        Assert.True(LanguageCatalog.IsRightToLeft("ar-EG"));
        Assert.False(LanguageCatalog.IsRightToLeft("de"));
        // Mirror leaves centred text centred, since it has no side to flip.
        Assert.Equal(TextAlign.Center, TextBidi.Mirror(TextAlign.Center));
    }

    [Fact]
    public async Task ResponsiveSlideGetsThreeColumnsThatStackOnPhones()
    {
        using var doc = ProjectDocument.CreateNew();
        var slide = doc.Project.Scenes[0].Slides[0];
        doc.Execute(SlideCommands.ConvertToResponsive(doc.Project, slide));
        var root = slide.ResponsiveRoot!;
        var spec = StructurePresets.Find(StructurePresets.ThreeEqual)!;
        // The structure is appended after the root's existing children, and the new container is
        // handed back through out so it can be checked and undone.
        doc.Execute(StructureCommands.InsertStructure(new StructureTarget(root, root.Children.Count), spec, new StructureOptions(), out var row));
        Assert.Equal(3, row.Children.Count);
        Assert.Equal(LayoutDirection.Row, row.Direction);
        // Direction is Row on the container itself, but the effective value at the Mobile
        // breakpoint is Column, so the columns stack on phones.
        Assert.Equal(LayoutDirection.Column, PropertyCascade.GetEffectiveValue<LayoutDirection>(row, Breakpoint.Mobile, nameof(ContainerObject.Direction)));

        var path = PathOf("responsive.cfproj");
        await doc.SaveAsync(path);
        var saved = (await ProjectDocument.OpenAsync(path)).Project.Scenes[0].Slides[0].ResponsiveRoot!;
        // The saved tree is searched for a container with the same id and three children.
        Assert.Single(saved.SelfAndDescendants().OfType<ContainerObject>(), c => c.Id == row.Id && c.Children.Count == 3);
        // One undo removes the inserted structure from the live root again.
        Assert.True(doc.Undo.Undo());
        Assert.DoesNotContain(row, root.Children);
    }

    [Fact]
    public void RowAddedBelowARowGetsItsOwnIds()
    {
        using var doc = ProjectDocument.CreateNew();
        var slide = doc.Project.Scenes[0].Slides[0];
        doc.Execute(SlideCommands.ConvertToResponsive(doc.Project, slide));
        var root = slide.ResponsiveRoot!;
        doc.Execute(StructureCommands.InsertStructure(new StructureTarget(root, root.Children.Count), StructurePresets.Find(StructurePresets.ThreeEqual)!, new StructureOptions(), out var row));
        doc.Execute(StructureCommands.AddRowNextTo(slide, row, below: true, out var created));
        Assert.Equal(3, created.Children.Count);
        var ids = slide.AllObjects().Select(o => o.Id).ToList();
        // The new row has three children like its neighbour, and every object id on the slide must
        // still be unique afterwards.
        Assert.Equal(ids.Count, ids.Distinct().Count());
    }

    [Fact]
    public void TabletValueOverridesDesktopAndCopiesToMobile()
    {
        var box = new TextBoxObject { Width = 400 };
        box.Overrides.For(Breakpoint.Tablet).Width = 300;
        Assert.True(PropertyCascade.IsOverridden(box, Breakpoint.Tablet, nameof(SlideObject.Width)));
        // The tablet width of 300 overrides only Tablet, so the Default breakpoint still reads
        // 400.
        Assert.Equal(400, PropertyCascade.GetEffectiveValue<double>(box, Breakpoint.Default, nameof(SlideObject.Width)));
        Assert.Contains(nameof(SlideObject.Width), OverrideTools.OverriddenNames(box, Breakpoint.Tablet));
        // Copy moves one override, the width, to Mobile, which then reads 300; copying from Mobile
        // to Default copies nothing and returns 0.
        Assert.Equal(1, OverrideTools.Copy(box, Breakpoint.Tablet, Breakpoint.Mobile));
        Assert.Equal(300, PropertyCascade.GetEffectiveValue<double>(box, Breakpoint.Mobile, nameof(SlideObject.Width)));
        Assert.Equal(0, OverrideTools.Copy(box, Breakpoint.Mobile, Breakpoint.Default));
    }

    [Fact]
    public void HidingOnDesktopKeepsTheObjectOnTabletAndPhone()
    {
        var box = new TextBoxObject();
        // Plan returns commands that the test runs in order and later undoes in reverse order.
        var plan = DeviceVisibility.Plan(box, Breakpoint.Desktop, shown: false);
        foreach (var c in plan) c.Execute();
        Assert.Equal((false, true, true), DeviceVisibility.Get(box));
        // Describe names only the devices on which the object is shown.
        Assert.Equal("Tablet, Mobile", DeviceVisibility.Describe(false, true, true));
        // Showing the object on Tablet, where it is already shown, needs no commands.
        Assert.Empty(DeviceVisibility.Plan(box, Breakpoint.Tablet, shown: true));
        foreach (var c in Enumerable.Reverse(plan)) c.Undo();
        Assert.Equal((true, true, true), DeviceVisibility.Get(box));
    }

    [Fact]
    public void DevicePreviewPicksTheBreakpointByTheViewportWidth()
    {
        var settings = new ResponsiveSettings();
        var ipad = DeviceProfiles.Find("ipad")!;
        Assert.Equal(Breakpoint.Tablet, ipad.At(false, settings).Breakpoint);
        // At's boolean switches the iPad between the two results: false gives Tablet and true
        // gives Desktop.
        Assert.Equal(Breakpoint.Desktop, ipad.At(true, settings).Breakpoint);
        var phone = DeviceProfiles.Find("iPhone 14")!.At(false, settings);
        // With default settings, the iPhone 14 viewport is 390 wide and falls in the Mobile
        // breakpoint.
        Assert.Equal((390d, Breakpoint.Mobile), (phone.Width, phone.Breakpoint));
    }

    [Fact]
    public void ContainerPresetsBuildTheColumnsTheSamplesUse()
    {
        Assert.Equal(2, ContainerPresets.Create("2-columns").Children.OfType<ContainerObject>().Count());
        Assert.Equal(ContainerMode.Static, ContainerPresets.Create("static-box").Mode);
        // Each listed key must build a container whose Preset is that key, and an unknown key
        // throws ArgumentException.
        Assert.All(ContainerPresets.All, p => Assert.Equal(p.Item1, ContainerPresets.Create(p.Item1).Preset));
        Assert.Throws<ArgumentException>(() => ContainerPresets.Create("nope"));
    }
}
