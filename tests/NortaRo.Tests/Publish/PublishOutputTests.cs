using NortaRo.Core.Localization;
using NortaRo.Publish;
using Xunit;

namespace NortaRo.Tests.Publish;

/// <summary>What every package carries beside its manifest: the integrity manifest, the size report, the single-file
/// and minified forms, and one package per language.</summary>
public sealed class PublishOutputTests : IDisposable
{
    /// <summary>
    /// Each test gets its own fixture, disposed after that test.
    /// </summary>
    private readonly PublishFixture _course = new();

    public void Dispose() => _course.Dispose();

    [Fact]
    public async Task A_file_changed_after_publishing_fails_the_integrity_check()
    {
        var result = await _course.PublishAsync(_course.Options(PublishTarget.Web));
        // One published file is edited and one stray file is added, so both kinds of problem must
        // come back, each with its own message.
        File.AppendAllText(Path.Combine(result.OutputDirectory, "course.css"), "/* edited */");
        File.WriteAllText(Path.Combine(result.OutputDirectory, "extra.txt"), "left behind");

        var problems = PackageIntegrity.VerifyFolder(result.OutputDirectory);

        Assert.Contains("'course.css' is damaged or was changed.", problems);
        Assert.Contains("'extra.txt' is not in the integrity manifest.", problems);
    }

    [Fact]
    public async Task A_folder_without_its_manifest_is_refused()
    {
        var result = await _course.PublishAsync(_course.Options(PublishTarget.Web));
        File.Delete(Path.Combine(result.OutputDirectory, PackageIntegrity.FileName));

        // With the manifest gone, the only problem reported is the missing manifest, not one per
        // file.
        Assert.Equal(["cf-integrity.json is missing."], PackageIntegrity.VerifyFolder(result.OutputDirectory));
    }

    [Fact]
    public async Task Single_file_output_holds_no_external_script()
    {
        var result = await _course.PublishAsync(_course.Options(PublishTarget.Web) with { SingleFile = true });

        var html = PublishFixture.Read(result, "index.html");
        Assert.DoesNotContain("<script src=", html);
        Assert.DoesNotContain("<link rel=\"stylesheet\"", html);
        Assert.Contains("id=\"cf-story\"", html);
        // In single-file output the player and story are inlined, so these files must not exist,
        // and the integrity manifest must still match what was written.
        Assert.False(File.Exists(Path.Combine(result.OutputDirectory, "player.js")));
        Assert.False(File.Exists(Path.Combine(result.OutputDirectory, "story.js")));
        Assert.Empty(PackageIntegrity.VerifyFolder(result.OutputDirectory));
    }

    [Fact]
    public async Task The_size_report_describes_what_was_written()
    {
        // Minify is on as well, so the report describes the minified files.
        var result = await _course.PublishAsync(_course.Options(PublishTarget.Scorm12) with { WriteSizeReport = true, Minify = true });

        Assert.NotNull(result.Sizes);
        var paths = result.Sizes.Files.Select(e => e.Path).ToList();
        Assert.Contains("index.html", paths);
        Assert.Contains("imsmanifest.xml", paths);
        // The SCORM manifest is classed as "Manifest" rather than as ordinary content.
        Assert.Equal("Manifest", result.Sizes.Files.Single(e => e.Path == "imsmanifest.xml").Kind);
        Assert.StartsWith("Package size ", result.Sizes.Summary);
        Assert.True(File.Exists(result.SizeReportPath));
        // The report title comes from the fixture's course name.
        Assert.Contains("Size report: Fire safety", File.ReadAllText(result.SizeReportPath!));
    }

    [Fact]
    public async Task Web_options_hash_file_names_and_keep_the_page_pointing_at_them()
    {
        var web = new PublishWebOptions { HashFileNames = true, NoIndex = true };
        var result = await _course.PublishAsync(_course.Options(PublishTarget.Web) with { Web = web });

        var html = PublishFixture.Read(result, "index.html");
        Assert.Contains("<meta name=\"robots\" content=\"noindex, nofollow\">", html);
        // With hashed names the plain player.js is not written; exactly one player.*.js must
        // exist, the page must load it, and the integrity manifest must list the hashed name.
        Assert.False(File.Exists(Path.Combine(result.OutputDirectory, "player.js")));
        var player = Directory.GetFiles(result.OutputDirectory, "player.*.js").Select(Path.GetFileName).Single();
        Assert.Contains("src=\"" + player + "\"", html);
        Assert.Empty(PackageIntegrity.VerifyFolder(result.OutputDirectory));
    }

    [Fact]
    public async Task A_content_security_policy_admits_the_asset_host()
    {
        var web = new PublishWebOptions { AssetBaseUrl = "https://media.example.org/course", ContentSecurityPolicy = true };
        var result = await _course.PublishAsync(_course.Options(PublishTarget.Web) with { Web = web });

        var html = PublishFixture.Read(result, "index.html");
        Assert.Contains("<meta http-equiv=\"Content-Security-Policy\"", html);
        // The policy admits only the origin of the asset base URL, with its path dropped, and the
        // single quotes are written HTML-encoded as &#39;.
        Assert.Contains("img-src &#39;self&#39; data: blob: https://media.example.org;", html);
    }

    [Theory]
    [InlineData(" https://media.example.org/course ", "https://media.example.org/course/")]
    [InlineData("", null)]
    public void The_asset_base_url_is_kept_as_a_folder_address(string input, string? expected)
    {
        Assert.Equal(expected, WebDeployment.NormalizeBaseUrl(input));
    }

    [Theory]
    [InlineData("media/course")]
    [InlineData("ftp://media.example.org/")]
    [InlineData("https://media.example.org/?v=2")]
    public void An_asset_base_url_that_is_no_web_folder_is_refused(string input)
    {
        Assert.Throws<ArgumentException>(() => WebDeployment.NormalizeBaseUrl(input));
    }

    [Fact]
    public async Task Separate_language_packages_get_a_folder_and_a_course_id_each()
    {
        _course.Project.Localization.Languages.Add(new LanguageInfo { Code = "de" });
        // With the base name "course", the second language's package goes to a folder ending in
        // "course-de".
        var options = _course.Options(PublishTarget.Scorm12, "course");

        var multi = await new MultiLanguagePublisher().PublishAsync(_course.Project, _course.Assets, options,
            ["en", "de"], LanguagePublishMode.SeparatePackages);

        Assert.Equal(["en", "de"], multi.Results.Select(r => r.Language));
        Assert.EndsWith("course-de", multi.Results[1].Result.OutputDirectory);
        var ids = multi.Results.Select(r => System.Xml.Linq.XDocument.Parse(PublishFixture.Read(r.Result, "imsmanifest.xml"))
            .Root!.Attribute("identifier")!.Value).ToList();
        // Each package needs its own identifier so an LMS can tell the languages apart; the German
        // one ends in "-de".
        Assert.EndsWith("-de", ids[1]);
        Assert.NotEqual(ids[0], ids[1]);
    }

    [Fact]
    public async Task One_package_carries_every_language_as_a_story_of_its_own()
    {
        _course.Project.Localization.Languages.Add(new LanguageInfo { Code = "de" });
        var options = _course.Options(PublishTarget.Web);

        var multi = await new MultiLanguagePublisher().PublishAsync(_course.Project, _course.Assets, options,
            ["en", "de"], LanguagePublishMode.SinglePackage);

        // SinglePackage yields exactly one result, with each language's story under its own root
        // path that Join can read back.
        var result = Assert.Single(multi.Results).Result;
        Assert.True(File.Exists(Path.Combine(result.OutputDirectory, StoryParts.RootPath("de"))));
        Assert.NotNull(StoryParts.Join(result.OutputDirectory, "de"));
    }
}
