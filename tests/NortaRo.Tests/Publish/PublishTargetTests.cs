using System.Xml.Linq;
using NortaRo.Publish;
using NortaRo.Publish.Preview;
using NortaRo.Publish.Targets;
using Xunit;

namespace NortaRo.Tests.Publish;

/// <summary>Each target the publish pane offers writes its package through <see cref="HtmlPublisher"/>.</summary>
public sealed class PublishTargetTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new class instance per test, so every test publishes its own fixture course
    /// and Dispose removes it afterwards.
    /// </summary>
    private readonly PublishFixture _course = new();

    public void Dispose() => _course.Dispose();

    [Fact]
    public async Task Web_writes_a_verified_folder_and_zip_with_no_manifest()
    {
        // Only the Web target is asked for a zip here, so ZipPath is checked against null before
        // it is verified.
        var result = await _course.PublishAsync(_course.Options(PublishTarget.Web) with { CreateZip = true });

        foreach (var file in new[] { "index.html", "player.js", "player.css", "course.css", "story.js", PackageIntegrity.FileName })
            Assert.True(File.Exists(Path.Combine(result.OutputDirectory, file)), file);
        // Plain web output carries no LMS manifest, and the player is told it reports to no LMS.
        Assert.False(File.Exists(Path.Combine(result.OutputDirectory, "imsmanifest.xml")));
        Assert.Equal("none", PublishFixture.Story(result)["lms"]!["type"]!.GetValue<string>());
        // An empty result means every file listed in the integrity file matched what is on disk.
        Assert.Empty(PackageIntegrity.VerifyFolder(result.OutputDirectory));
        Assert.NotNull(result.ZipPath);
        Assert.Empty(PackageIntegrity.VerifyZip(result.ZipPath));
    }

    [Fact]
    public async Task Scorm12_manifest_lists_every_package_file()
    {
        var result = await _course.PublishAsync(_course.Options(PublishTarget.Scorm12));

        var doc = XDocument.Parse(PublishFixture.Read(result, "imsmanifest.xml"));
        // Manifest elements live in the IMS content packaging namespace, so a lookup by bare name
        // would find nothing.
        XNamespace cp = "http://www.imsproject.org/xsd/imscp_rootv1p1p2";
        Assert.Equal("1.2", doc.Descendants(cp + "schemaversion").Single().Value);
        var files = doc.Descendants(cp + "file").Select(f => (string)f.Attribute("href")!).ToList();
        Assert.Contains("index.html", files);
        Assert.Contains("story.js", files);
        Assert.Contains(PackageIntegrity.FileName, files);
        Assert.Equal("scorm12", PublishFixture.Story(result)["lms"]!["type"]!.GetValue<string>());
    }

    [Theory]
    [InlineData(Scorm2004Edition.SecondEdition, "CAM 1.3", false)]
    [InlineData(Scorm2004Edition.ThirdEdition, "2004 3rd Edition", false)]
    [InlineData(Scorm2004Edition.FourthEdition, "2004 4th Edition", false)]
    [InlineData(Scorm2004Edition.FourthEditionDualScorm, "2004 4th Edition", true)]
    public async Task Scorm2004_manifest_names_its_edition(Scorm2004Edition edition, string schemaVersion, bool dual)
    {
        var result = await _course.PublishAsync(_course.Options(PublishTarget.Scorm2004) with { Scorm2004Edition = edition });

        var doc = XDocument.Parse(PublishFixture.Read(result, "imsmanifest.xml"));
        Assert.Equal(schemaVersion, doc.Descendants(Scorm2004Manifest.Imscp + "schemaversion").Single().Value);
        Assert.Equal("index.html", (string)doc.Descendants(Scorm2004Manifest.Imscp + "resource").Single().Attribute("href")!);
        var lms = PublishFixture.Story(result)["lms"]!;
        Assert.Equal("scorm2004", lms["type"]!.GetValue<string>());
        // The player may omit dualScorm altogether, and an absent flag counts as false; only the
        // dual edition sets it true.
        Assert.Equal(dual, lms["dualScorm"]?.GetValue<bool>() ?? false);
    }

    [Fact]
    public async Task Xapi_launch_document_and_player_name_one_activity()
    {
        var result = await _course.PublishAsync(_course.Options(PublishTarget.Xapi));

        var doc = XDocument.Parse(PublishFixture.Read(result, "tincan.xml"));
        var activity = doc.Descendants(TinCanManifest.Ns + "activity").Single();
        Assert.Equal("index.html", activity.Element(TinCanManifest.Ns + "launch")!.Value);
        var lms = PublishFixture.Story(result)["lms"]!;
        Assert.Equal("xapi", lms["type"]!.GetValue<string>());
        // The player must report under the same activity id that the launch document declares.
        Assert.Equal((string)activity.Attribute("id")!, lms["activityId"]!.GetValue<string>());
    }

    [Fact]
    public async Task Cmi5_course_structure_launches_one_unit_that_passes_on_the_quiz()
    {
        var result = await _course.PublishAsync(_course.Options(PublishTarget.Cmi5));

        var doc = XDocument.Parse(PublishFixture.Read(result, "cmi5.xml"));
        var au = doc.Descendants(Cmi5Manifest.Ns + "au").Single();
        Assert.Equal("index.html", au.Element(Cmi5Manifest.Ns + "url")!.Value);
        // The unit moves on when completed or passed, and a mastery score must be present for
        // "passed" to mean anything.
        Assert.Equal("CompletedOrPassed", (string)au.Attribute("moveOn")!);
        Assert.NotNull(au.Attribute("masteryScore"));
        var lms = PublishFixture.Story(result)["lms"]!;
        Assert.Equal("cmi5", lms["type"]!.GetValue<string>());
        Assert.Equal((string)au.Attribute("id")!, lms["activityId"]!.GetValue<string>());
    }

    [Fact]
    public async Task Aicc_writes_the_four_course_structure_files()
    {
        var result = await _course.PublishAsync(_course.Options(PublishTarget.Aicc));

        Assert.Contains("Total_AUs=1", PublishFixture.Read(result, "course.crs"));
        var au = PublishFixture.Read(result, "course.au").Split("\r\n");
        Assert.StartsWith("\"System_ID\"", au[0]);
        Assert.Contains("\"index.html\"", au[1]);
        // The structure file places the one unit, A1, under root.
        Assert.Contains("\"root\",\"A1\"", PublishFixture.Read(result, "course.cst"));
        Assert.Contains("\"Fire safety\"", PublishFixture.Read(result, "course.des"));
        Assert.Equal("aicc", PublishFixture.Story(result)["lms"]!["type"]!.GetValue<string>());
        Assert.Empty(PackageIntegrity.VerifyFolder(result.OutputDirectory));
    }

    [Fact]
    public async Task Preview_reports_to_no_lms_and_writes_no_manifest()
    {
        // Preview overrides the SCORM 1.2 target, so it gets no manifest, no integrity file and no
        // size report.
        var result = await _course.PublishAsync(_course.Options(PublishTarget.Scorm12) with { IsPreview = true });

        var story = PublishFixture.Story(result);
        Assert.True(story["preview"]!.GetValue<bool>());
        Assert.Equal("none", story["lms"]!["type"]!.GetValue<string>());
        Assert.False(File.Exists(Path.Combine(result.OutputDirectory, "imsmanifest.xml")));
        Assert.False(File.Exists(Path.Combine(result.OutputDirectory, PackageIntegrity.FileName)));
        Assert.Null(result.Sizes);
    }

    [Fact]
    public async Task Publishing_scopes_to_one_slide()
    {
        // The second slide is used so that a scope falling back to the first slide would fail this
        // test.
        var slide = _course.Project.Scenes[0].Slides[1];
        var result = await _course.PublishAsync(_course.Options(PublishTarget.Html5Static) with
            { Scope = PublishScope.CurrentSlide, ScopeId = slide.Id });

        var slides = PublishFixture.Story(result)["slides"]!.AsArray();
        Assert.Equal(slide.Id, Assert.Single(slides)!["id"]!.GetValue<string>());
    }

    [Fact]
    public async Task A_scope_naming_no_slide_is_refused()
    {
        // An id that matches no slide must throw rather than publish an empty course.
        var options = _course.Options(PublishTarget.Web) with { Scope = PublishScope.Slide, ScopeId = "missing" };

        await Assert.ThrowsAsync<ArgumentException>(() => _course.PublishAsync(options));
    }

    [Fact]
    public async Task The_scorm_test_harness_offers_both_runtimes_to_the_package()
    {
        var result = await _course.PublishAsync(_course.Options(PublishTarget.Scorm2004));

        var url = ScormTestHarness.Write(result.EntryFile);

        var page = File.ReadAllText(new Uri(url).LocalPath);
        // The harness page sits beside the package so that its relative 'index.html' resolves.
        Assert.Equal(result.OutputDirectory, Path.GetDirectoryName(new Uri(url).LocalPath));
        // Both the SCORM 1.2 and the SCORM 2004 runtime objects are exposed, whichever one the
        // package looks for.
        Assert.Contains("window.API = {", page);
        Assert.Contains("window.API_1484_11 = {", page);
        Assert.Contains("src = 'index.html'", page);
    }
}
