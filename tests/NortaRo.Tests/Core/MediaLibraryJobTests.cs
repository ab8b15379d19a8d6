using NortaRo.Core;
using NortaRo.Core.Model;
using NortaRo.Core.Tools;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Job 49: the media library lists each file with its uses, and Replace Media swaps a file everywhere in one undo step.</summary>
public sealed class MediaLibraryJobTests : CoreTestFiles
{
    [Fact]
    public void ReplaceMediaRepointsEveryUseAndUndoBringsTheOldFileBack()
    {
        using var doc = ProjectDocument.CreateNew();
        var old = AddPicture(doc, "old.png");
        File.WriteAllBytes(PathOf("new.png"), Png);
        // Importing stores the file; AddAsset then records it in the project so the plan can find
        // the replacement id.
        var replacement = doc.Assets.Import(PathOf("new.png"));
        doc.Execute(NortaRo.Core.Commands.ModelCommands.AddAsset(doc.Project, replacement));
        var picture = doc.Project.Scenes[0].Slides[0].AllObjects().OfType<ImageObject>().Single();

        // The picture made by AddPicture is the old file's only use, so there is exactly one
        // location.
        Assert.Single(AssetLibrary.Items(doc.Project).Single(i => i.Asset.Id == old.Id).Locations);
        var plan = MediaReplacement.Plan(doc.Project, old.Id, replacement.Id);
        Assert.True(plan.CanApply);
        // Replace returns a nullable command, forced here after CanApply was checked; removeOld:
        // true also drops the old asset from the project.
        doc.Execute(MediaReplacement.Replace(doc.Project, old.Id, replacement.Id, removeOld: true)!);

        Assert.Equal(replacement.Id, picture.AssetId);
        Assert.Null(doc.Project.FindAsset(old.Id));
        // One Undo restores both the picture's asset id and the removed asset, so the whole
        // replace is a single step.
        doc.Undo.Undo();
        Assert.Equal(old.Id, picture.AssetId);
        Assert.NotNull(doc.Project.FindAsset(old.Id));
    }
}
