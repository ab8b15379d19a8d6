/*
 * Exercises themes and templates through the Core API. Each test builds a project, either inside a
 * ProjectDocument, where commands go through doc.Execute and can be undone, or as a bare Project
 * whose commands are run by calling Execute on them. It then checks what ProjectThemes,
 * ThemeResolver, ThemeFile or TemplateService report. File round trips write under PathOf and read
 * the result back, and import tests feed exported JSON, sometimes hand-edited, back through
 * ThemeFile.Import.
 */
using System.Text.Json.Nodes;
using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Templates;
using NortaRo.Core.Theming;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Jobs 50-53: themes applied and edited, a .cftheme shared, masters, and templates
/// saved and started from.</summary>
public sealed class ThemeJobTests : CoreTestFiles
{
    [Fact]
    public async Task ThemeAppliedToEverySlideThenColorsChangedAndSaved()
    {
        using var doc = ProjectDocument.CreateNew();
        var ocean = BuiltInThemes.ById("builtin-ocean")!;
        // Running the command through doc.Execute gives the document's undo stack the steps that
        // doc.Undo unwinds at the end of the test.
        doc.Execute(DesignCommands.ApplyThemeToAll(doc.Project, ocean));
        var primary = ProjectThemes.Primary(doc.Project);
        Assert.Equal("Ocean", primary.Name);
        Assert.All(doc.Project.Masters, m => Assert.Equal(primary.Id, m.ThemeId));
        // The flat theme the older code paths read follows the primary theme.
        Assert.Equal(new ThemeResolver(primary).ResolveColor("@accent1"), doc.Project.Theme.Colors.Accent1);

        // The edit is made on a clone and handed to ApplyColors, so the later undo check has a
        // colour other than #123456 to return to.
        var colors = primary.Colors.Clone();
        colors.Accent1 = "#123456";
        doc.Execute(DesignCommands.ApplyColors(doc.Project, colors, primary.Map, "Mine"));
        // The colour is read through the first slide's resolved theme, not the primary, so the
        // assertion proves that slides follow the change.
        Assert.Equal("#123456", ProjectThemes.ThemeFor(doc.Project, doc.Project.Scenes[0].Slides[0]).Colors.Accent1);

        var path = PathOf("themed.cfproj");
        await doc.SaveAsync(path);
        // The reopened project is a separate object, so a value that survived here came through
        // the saved file.
        var reopened = (await ProjectDocument.OpenAsync(path)).Project;
        Assert.Equal("#123456", ProjectThemes.Primary(reopened).Colors.Accent1);

        // One undo reverts only the last command, ApplyColors; the theme applied before it stays.
        Assert.True(doc.Undo.Undo());
        Assert.NotEqual("#123456", ProjectThemes.Primary(doc.Project).Colors.Accent1);
    }

    [Fact]
    public void ColorsChangedOnSelectedSlidesGiveThemTheirOwnTheme()
    {
        var p = Project.CreateNew();
        var slide = p.Scenes[0].Slides[0];
        var source = ProjectThemes.ThemeFor(p, slide);
        // ApplyToSlides takes a mutation lambda and gives the chosen slides a copy of their theme
        // named after the source plus " (Mine)"; the source itself keeps its old Accent1.
        DesignCommands.ApplyToSlides(p, [slide], "Mine", t => t.Colors.Accent1 = "#123456").Execute();
        var theme = ProjectThemes.ThemeFor(p, slide);
        Assert.Equal("#123456", theme.Colors.Accent1);
        Assert.Equal(source.Name + " (Mine)", theme.Name);
        Assert.NotEqual("#123456", source.Colors.Accent1);
    }

    [Fact]
    public void DarkAndHighContrastSchemesKeepTextReadable()
    {
        var theme = BuiltInThemes.CreateDefault();
        // Each pair is a scheme and its minimum contrast ratio: 4.5 for light and dark, 7.0 for
        // high contrast.
        foreach (var (scheme, min) in new[] { (ThemeScheme.Light, 4.5), (ThemeScheme.Dark, 4.5), (ThemeScheme.HighContrast, 7.0) })
        {
            var r = new ThemeResolver(theme, scheme);
            // The scheme name is the failure message, so a broken pair shows which scheme failed.
            Assert.True(ThemeColorMath.Contrast(r.Role("text")!.Value, r.Role("background")!.Value) >= min, scheme.ToString());
            Assert.True(ThemeColorMath.Contrast(r.Role("onprimary")!.Value, r.Role("primary")!.Value) >= min, scheme.ToString());
        }
        var dark = new ThemeResolver(theme, ThemeScheme.Dark).Role("background")!.Value;
        // A contrast below 3 against pure black shows the dark background is a near-black shade.
        Assert.True(ThemeColorMath.Contrast(dark, new Rgba(0, 0, 0)) < 3);
        // Unknown roles return null, which is why the known-role lookups above need the ! before
        // Value.
        Assert.Null(new ThemeResolver(theme).Role("nosuchrole"));
    }

    [Fact]
    public void ThemeFileRoundTripsWithItsPicturesAsANewTheme()
    {
        var theme = BuiltInThemes.ById("builtin-forest")!;
        // The assets dictionary embeds the test Png under the name leaf.png in the exported text.
        var text = ThemeFile.Export(theme, new Dictionary<string, byte[]> { ["leaf.png"] = Png });
        var library = new ThemeLibrary();
        // Forest is already in the library, so the import must come in under a new id and the name
        // "Forest (2)", marked as not built-in.
        library.Add(BuiltInThemes.ById("builtin-forest")!);

        var imported = ThemeFile.Import(text, library);
        Assert.NotEqual(theme.Id, imported.Theme.Id);
        Assert.Equal("Forest (2)", imported.Theme.Name);
        Assert.False(imported.Theme.BuiltIn);
        Assert.Equal(theme.Colors.Accent1, imported.Theme.Colors.Accent1);
        Assert.Equal(Png, imported.Assets["leaf.png"]);
    }

    [Fact]
    public void ThemeFileDropsBadColorsAndUnsafeNamesAndRefusesOtherFiles()
    {
        var root = JsonNode.Parse(ThemeFile.Export(BuiltInThemes.CreateDefault()))!;
        // The tampering plants a non-colour value in accent1 and an asset name that climbs out of
        // its folder.
        root["theme"]!["colors"]!["accent1"] = "url(javascript:x)";
        root["assets"] = new JsonObject { ["../evil.png"] = Convert.ToBase64String(Png) };
        var result = ThemeFile.Import(root.ToJsonString());
        // The bad colour falls back to the ColorScheme default, the unsafe asset is dropped, and
        // two warnings are expected for the two tampered entries.
        Assert.Equal(new ColorScheme().Accent1, result.Theme.Colors.Accent1);
        Assert.Empty(result.Assets);
        Assert.Equal(2, result.Warnings.Count);

        Assert.Throws<ThemeFormatException>(() => ThemeFile.Import("{\"format\":\"other\"}"));
        // A cftheme with version 99 is refused just as a foreign format is.
        Assert.Throws<ThemeFormatException>(() => ThemeFile.Import("{\"format\":\"cftheme\",\"version\":99,\"theme\":{}}"));
    }

    [Fact]
    public void LastThemeAndThemesInUseCannotBeRemoved()
    {
        var p = Project.CreateNew();
        var only = ProjectThemes.Primary(p);
        // A new project holds one theme, and removing the only theme throws.
        Assert.Throws<InvalidOperationException>(() => ThemeCommands.RemoveTheme(p, only));
        var (add, master) = DesignCommands.AddThemeAsMaster(p, BuiltInThemes.ById("builtin-sunset")!);
        add.Execute();
        var sunset = p.ThemeLibrary.Find(master.ThemeId)!;
        // Sunset is in use by the new master, so removal throws; the count of two shows that
        // neither removal changed the library.
        Assert.Throws<InvalidOperationException>(() => ThemeCommands.RemoveTheme(p, sunset));
        Assert.Equal(2, p.ThemeLibrary.Themes.Count);
    }

    [Fact]
    public void SavedTemplateStartsANewProjectWithFreshIds()
    {
        var source = Project.CreateNew("Source");
        var saved = TemplateService.SaveAsTemplate(source, new TemplateService.SaveOptions { Name = "House style" });
        var path = PathOf("house.cftemplate");
        TemplateWriter.Write(saved.Package, path);

        var read = TemplateReader.Read(path);
        Assert.Empty(read.Report.Errors);
        var project = TemplateService.CreateProject(read.Package, new CreateProjectOptions { Title = "From template" });
        Assert.Equal("From template", project.Title);
        Assert.NotEmpty(project.Masters);
        // Masters get fresh ids, so none matches an id in the source project.
        Assert.DoesNotContain(project.Masters, m => source.Masters.Any(s => s.Id == m.Id));
        // Each master's ThemeId must resolve in the new project's own library.
        Assert.All(project.Masters, m => Assert.NotNull(project.ThemeLibrary.Find(m.ThemeId)));
    }

    [Fact]
    public void SavedTemplateSamplesKeepTheirLayouts()
    {
        var source = TemplateService.CreateProject(BuiltInTemplates.All()[0], new CreateProjectOptions { IncludeSamples = true });
        // Samples are included so that slides exist; the first slide whose layout has the Title
        // role is chosen.
        var slide = source.AllSlides().First(s => source.FindLayout(s.LayoutId)?.Role == LayoutRole.Title);
        // SlideIds limits the samples to that one slide, and its layout is matched by id among the
        // package layouts.
        var saved = TemplateService.SaveAsTemplate(source, new TemplateService.SaveOptions { SlideIds = [slide.Id] });
        var sample = Assert.Single(saved.Package.Samples);
        Assert.Equal(source.FindLayout(slide.LayoutId)!.Name, saved.Package.AllLayouts().Single(l => l.Id == sample.Slide.LayoutId).Name);
        Assert.Equal("section", sample.Kind);
    }

    [Fact]
    public void TemplateInsertedAgainWithItsDesignBringsItsOwnTheme()
    {
        var pkg = BuiltInTemplates.All()[0];
        var p = TemplateService.CreateProject(pkg);
        // The first variant whose ThemeVariantId is "dark" or "light" is chosen.
        var dark = pkg.Variants.First(v => v.ThemeVariantId is "dark" or "light");
        var (insert, slides, _) = TemplateService.InsertSlides(p, pkg, [0], InsertDesignMode.KeepSourceDesign, p.Scenes[0], variant: dark);
        insert.Execute();
        // Inserting with KeepSourceDesign must not add a theme whose id is already present.
        Assert.Equal(p.ThemeLibrary.Themes.Count, p.ThemeLibrary.Themes.Select(t => t.Id).Distinct().Count());
        var expected = pkg.Themes[0].Variants.Single(v => v.Id == dark.ThemeVariantId).Colors.Accent1;
        Assert.Equal(expected, ProjectThemes.ThemeFor(p, slides[0]).Colors.Accent1);
    }

    [Fact]
    public void BuiltInTemplatesBuildAndPassTheirOwnChecks()
    {
        foreach (var pkg in BuiltInTemplates.All())
        {
            var project = TemplateService.CreateProject(pkg, new CreateProjectOptions { IncludeSamples = true });
            Assert.NotEmpty(project.AllSlides());
            // ToBytes and a MemoryStream round-trip each built-in package without touching disk.
            var report = TemplateReader.Read(new MemoryStream(TemplateWriter.ToBytes(pkg))).Report;
            Assert.Empty(report.Errors);
        }
    }

    [Fact]
    public void TemplatePackagesWithUnsafePathsAreRefused()
    {
        // CheckPath returns a non-null result for a parent escape or a rooted path and null for a
        // relative path inside the package.
        Assert.NotNull(TemplateSanitizer.CheckPath("../manifest.json"));
        Assert.NotNull(TemplateSanitizer.CheckPath("/etc/passwd"));
        Assert.Null(TemplateSanitizer.CheckPath("assets/photo.png"));
        // MagicMatches compares the bytes with the extension: the PNG bytes pass as .png but not
        // as .jpg.
        Assert.True(TemplateSanitizer.MagicMatches(".png", Png));
        Assert.False(TemplateSanitizer.MagicMatches(".jpg", Png));
    }
}
