using NortaRo.Core.IO;
using NortaRo.Core.Review;
using NortaRo.Publish;
using NortaRo.Publish.Review;
using Xunit;

namespace NortaRo.Tests.Publish;

/// <summary>The review package goes out with the comments made so far, and reviewers' comment files come back in.</summary>
public sealed class ReviewExchangeTests : IDisposable
{
    /// <summary>
    /// Each test gets its own course, which Dispose removes.
    /// </summary>
    private readonly PublishFixture _course = new();

    public void Dispose() => _course.Dispose();

    [Fact]
    public async Task The_review_package_carries_its_comments_and_passes_its_integrity_check()
    {
        var slide = _course.Project.Scenes[0].Slides[0];
        // A comment made before export has to appear in review.js.
        _course.Project.Comments.Add(CommentCommands.Create(slide.Id, null, "Ana", "Make the title bigger"));
        var target = Path.Combine(_course.Root, "course-review");

        var export = await new ReviewExchange().ExportAsync(_course.Project, _course.Assets, new ReviewExportOptions(target))
            ;

        Assert.Contains("<script src=\"review.js\"></script>", File.ReadAllText(export.EntryPoint));
        var review = File.ReadAllText(Path.Combine(export.Directory, ReviewExchange.ReviewScript));
        Assert.Contains("Make the title bigger", review);
        // The project id goes out in review.js alongside the comments.
        Assert.Contains(_course.Project.Id, review);
        Assert.Empty(PackageIntegrity.VerifyFolder(export.Directory));
        Assert.Empty(PackageIntegrity.VerifyZip(export.ZipPath));
    }

    [Fact]
    public void Importing_adds_new_comments_once_and_counts_the_rest()
    {
        var exchange = new ReviewExchange();
        var slide = _course.Project.Scenes[0].Slides[0];
        // This existing comment matches the first imported entry, so that entry is counted as a
        // duplicate.
        _course.Project.Comments.Add(CommentCommands.Create(slide.Id, null, "Ana", "Typo in line 2"));
        var json = $$"""
            {"reviewer":"Ana","projectId":"{{_course.Project.Id}}","comments":[
              {"slideId":"{{slide.Id}}","author":"Ana","text":"Typo in line 2"},
              {"slideId":"{{slide.Id}}","author":"Ana","text":"Use the brand colour"},
              {"slideId":"gone","author":"Ana","text":"Old slide"}]}
            """;

        var file = exchange.Parse(json);
        var plan = exchange.PlanImport(_course.Project, file);
        plan.Command.Execute();

        Assert.Equal("Ana", file.Reviewer);
        Assert.False(plan.WrongProject);
        // Of the three entries, only the exact repeat is skipped. The "gone" one is still added
        // but is also counted as naming an unknown slide, so 1 existing + 2 added = 3.
        Assert.Equal((2, 1, 1), (plan.Added, plan.Duplicates, plan.UnknownSlide));
        Assert.Equal(3, _course.Project.Comments.Count);
    }

    [Fact]
    public void A_file_that_is_not_a_review_file_is_refused()
    {
        // A reviewer name alone is not enough: JSON without the review fields is refused as a
        // format error.
        Assert.Throws<ProjectFormatException>(() => new ReviewExchange().Parse("{\"reviewer\":\"Ana\"}"));
    }
}
