using NortaRo.Core;
using NortaRo.Core.IO;
using NortaRo.Core.Samples;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Job 1, the demo card: the showcase course opens as a project that saves and opens again.</summary>
public sealed class SampleProjectJobTests : CoreTestFiles
{
    [Fact]
    public async Task DemoShowcaseSavesAndOpensWithAllItsSlides()
    {
        var path = PathOf("demo.cfproj");
        var assets = new FileAssetStore((string?)null);
        // The count is taken while the document is still open, because the reopened copy must
        // match it.
        int slides;
        using (var doc = ProjectDocument.FromProject(SampleProjects.CreateShowcase(assets), assets))
        {
            slides = doc.Project.AllSlides().Count();
            Assert.True(slides > 1);
            await doc.SaveAsync(path);
        }

        using var opened = await ProjectDocument.OpenAsync(path);

        Assert.Equal(slides, opened.Project.AllSlides().Count());
        // Every asset the project lists must have its file in the reopened store, so media travels
        // inside the saved file.
        Assert.All(opened.Project.Assets, a => Assert.True(opened.Assets.Exists(a)));
    }
}
