using NortaRo.Core;
using NortaRo.Core.IO;
using NortaRo.Core.Packaging;
using NortaRo.Core.Versioning;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Job 7: package with media, open the package, find and relink missing media.</summary>
public sealed class PackagingJobTests : CoreTestFiles
{
    [Fact]
    public async Task PackageWithMediaUnpacksToAProjectThatOpensWithItsPicture()
    {
        var zip = PathOf("course.zip");
        // The document is disposed before unpacking, so the package has to stand on its own
        // without the live asset store.
        using (var doc = ProjectDocument.CreateNew("Packed"))
        {
            AddPicture(doc);
            AddText(doc, "Inside the package");
            var manifest = await new ProjectPackager().PackageAsync(
                new PackageRequest(VersionSnapshot.Capture(doc.Project), doc.Assets, zip, "Packed"));
            Assert.Empty(manifest.MissingAssets);
            // The project file inside the package is named after the request's name: "Packed"
            // gives "Packed.cfproj".
            Assert.Equal("Packed.cfproj", manifest.ProjectFile);
        }

        var result = await new ProjectPackager().UnpackAsync(zip, PathOf("unpacked"));
        using var opened = await ProjectDocument.OpenAsync(result.ProjectPath);

        Assert.Empty(result.CorruptFiles);
        Assert.Equal("Inside the package", FirstText(opened.Project));
        var asset = Assert.Single(opened.Project.Assets);
        // Exists checks that the unpacked asset store holds the picture file, not only the
        // project's record of it.
        Assert.True(opened.Assets.Exists(asset));
        Assert.Empty(ProjectPackager.MissingAssets(opened.Project, opened.Assets));
    }

    [Fact]
    public void MissingMediaIsFoundInAFolderAndRelinkedInOneUndoStep()
    {
        using var doc = ProjectDocument.CreateNew();
        var asset = AddPicture(doc, "logo.png");
        // Deleting the stored file leaves the asset recorded in the project but absent on disk.
        File.Delete(doc.Assets.GetFilePath(asset));

        var missing = Assert.Single(ProjectPackager.MissingAssets(doc.Project, doc.Assets));
        // FindInFolder maps missing asset ids to file paths; the lookup by asset.Id below needs
        // this one to be found.
        var found = MediaRelinker.FindInFolder(Folder, [missing]);
        // Relink yields a command, so the relink is a single undo step.
        var command = MediaRelinker.Relink(doc.Project, doc.Assets, asset.Id, found[asset.Id]);
        Assert.NotNull(command);
        doc.Execute(command);

        Assert.Empty(ProjectPackager.MissingAssets(doc.Project, doc.Assets));
        var picture = doc.Project.Scenes[0].Slides[0].AllObjects().OfType<NortaRo.Core.Model.ImageObject>().Single();
        // The picture gets a new asset id rather than the old asset being changed in place.
        Assert.NotEqual(asset.Id, picture.AssetId);

        // Undo points the picture back at the old asset, which is missing again.
        doc.Undo.Undo();
        Assert.Equal(asset.Id, picture.AssetId);
        Assert.Single(ProjectPackager.MissingAssets(doc.Project, doc.Assets));
    }

    [Fact]
    public void RelinkRefusesAFileOfAnotherKind()
    {
        using var doc = ProjectDocument.CreateNew();
        var asset = AddPicture(doc);
        var text = PathOf("notes.txt");
        File.WriteAllText(text, "not a picture");

        // A file of another kind is refused by returning null, not by throwing.
        Assert.Null(MediaRelinker.Relink(doc.Project, doc.Assets, asset.Id, text));
    }

    [Fact]
    public async Task UnpackReportsFilesThatNoLongerMatchTheManifest()
    {
        var published = PathOf("published");
        Directory.CreateDirectory(published);
        File.WriteAllText(Path.Combine(published, "index.html"), "<html></html>");
        var zip = PathOf("course.zip");
        using (var doc = ProjectDocument.CreateNew())
            await new ProjectPackager().PackageAsync(
                new PackageRequest(VersionSnapshot.Capture(doc.Project), doc.Assets, zip, "Course", published));
        // The entry is deleted and re-created with other contents, so it no longer matches what
        // packaging recorded.
        using (var archive = System.IO.Compression.ZipFile.Open(zip, System.IO.Compression.ZipArchiveMode.Update))
        {
            archive.GetEntry("published/index.html")!.Delete();
            using var writer = new StreamWriter(archive.CreateEntry("published/index.html").Open());
            writer.Write("<html>changed</html>");
        }

        var result = await new ProjectPackager().UnpackAsync(zip, PathOf("out"));

        Assert.Equal(["published/index.html"], result.CorruptFiles);
        // A mismatched file is reported but still extracted.
        Assert.True(File.Exists(Path.Combine(result.PublishedFolder, "index.html")));
    }

    [Fact]
    public async Task UnpackRefusesAZipThatIsNoPackage()
    {
        var zip = PathOf("other.zip");
        // A valid zip holding only an unrelated entry must be refused as not a package.
        using (var archive = System.IO.Compression.ZipFile.Open(zip, System.IO.Compression.ZipArchiveMode.Create))
            archive.CreateEntry("readme.txt");

        await Assert.ThrowsAsync<ProjectFormatException>(() => new ProjectPackager().UnpackAsync(zip, PathOf("out")));
    }

    [Fact]
    public async Task PackageRecordsMediaTheStoreLacks()
    {
        using var doc = ProjectDocument.CreateNew();
        var asset = AddPicture(doc);
        // Missing media does not stop packaging.
        File.Delete(doc.Assets.GetFilePath(asset));

        var manifest = await new ProjectPackager().PackageAsync(
            new PackageRequest(VersionSnapshot.Capture(doc.Project), doc.Assets, PathOf("p.zip"), "P"));

        // The missing asset is listed by its original name.
        Assert.Equal([asset.OriginalName], manifest.MissingAssets);
    }
}
