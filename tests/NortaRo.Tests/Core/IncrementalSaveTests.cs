using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Saving appends in place: what changed is added to the package, unchanged media is reused.</summary>
public sealed class IncrementalSaveTests : CoreTestFiles
{
    const int PictureSize = 64 * 1024;

    /// <summary>Options under which a small test project qualifies for an append.</summary>
    static readonly IncrementalSaveOptions Appending = IncrementalSaveOptions.Default with
    {
        MinReusedBytes = 0, MinReusedParts = 1, CompactWhenStaleRatio = 1, CompactWhenStaleBytes = long.MaxValue,
    };

    [Fact]
    public async Task SecondSaveAppendsTheChangedTextAndReusesBothPictures()
    {
        var path = PathOf("course.cfproj");
        byte[] a, b;
        using (var doc = ProjectDocument.CreateNew())
        {
            doc.SaveOptions = Appending;
            var box = AddText(doc, "First");
            a = AddPicture(doc, "a.png", 1);
            b = AddPicture(doc, "b.png", 2);
            await doc.SaveAsync(path);
            Assert.False(doc.LastSave!.Incremental);

            doc.Execute(ModelCommands.SetText(box, RichText.FromPlain("Second")));
            await doc.SaveAsync(path);

            var save = doc.LastSave!;
            Assert.True(save.Incremental);
            // Fewer bytes than one picture: neither was written again.
            Assert.True(save.BytesWritten < PictureSize, $"{save.BytesWritten} bytes written");
            Assert.True(save.ReusedEntries >= 2);
            Assert.True(save.StaleBytes > 0);
        }

        using var opened = await ProjectDocument.OpenAsync(path);
        Assert.Equal("Second", FirstText(opened.Project));
        Assert.Equal([a, b], opened.Project.Assets.Select(opened.Assets.ReadAllBytes));
        Assert.False(ProjectChecker.Check(path).HasProblems);
    }

    [Fact]
    public async Task SaveCompactsThePackageOnceEnoughBytesAreStale()
    {
        var path = PathOf("course.cfproj");
        using var doc = ProjectDocument.CreateNew();
        doc.SaveOptions = Appending;
        var box = AddText(doc, "Text one");
        AddPicture(doc, "a.png", 1);
        AddPicture(doc, "b.png", 2);
        await doc.SaveAsync(path);
        doc.Execute(ModelCommands.SetText(box, RichText.FromPlain("Text two")));
        await doc.SaveAsync(path);
        var stale = doc.LastSave!.StaleBytes;
        var appended = new FileInfo(path).Length;
        Assert.True(doc.LastSave.Incremental);

        // One more append of the same size would leave about twice as many stale bytes.
        doc.SaveOptions = Appending with { CompactWhenStaleBytes = stale * 3 / 2 };
        doc.Execute(ModelCommands.SetText(box, RichText.FromPlain("Text six")));
        await doc.SaveAsync(path);

        Assert.False(doc.LastSave.Incremental);
        Assert.Equal(0, doc.LastSave.StaleBytes);
        Assert.True(new FileInfo(path).Length < appended);
        Assert.Equal("Text six", FirstText(ProjectFile.LoadProjectOnly(path)));
    }

    [Fact]
    public async Task AppendInterruptedAfterItsJournalIsUndoneWhenTheFileIsNextOpened()
    {
        var path = PathOf("course.cfproj");
        var store = new SnapshotStore(new FileAssetStore(), path);
        byte[] lastComplete, a, b;
        using (var doc = ProjectDocument.FromProject(Project.CreateNew("Course"), store))
        {
            doc.SaveOptions = Appending;
            var box = AddText(doc, "Saved");
            a = AddPicture(doc, "a.png", 1);
            b = AddPicture(doc, "b.png", 2);
            await doc.SaveAsync(path);
            lastComplete = File.ReadAllBytes(path);

            // The new picture is read while the append writes: the store copies the files then.
            doc.Execute(ModelCommands.SetText(box, RichText.FromPlain("Lost")));
            AddPicture(doc, "c.png", 3);
            await doc.SaveAsync(path);
            Assert.True(doc.LastSave!.Incremental);
        }
        Assert.NotNull(store.Package);
        Assert.NotEqual(lastComplete, store.Package);

        // The crash: the package and its journal as the append had left them.
        File.WriteAllBytes(path, store.Package);
        File.WriteAllBytes(path + ".journal", store.Journal!);
        using var opened = await ProjectDocument.OpenAsync(path);

        Assert.False(File.Exists(path + ".journal"));
        Assert.Null(opened.LoadReport.RestoredFromBackup);
        Assert.Equal("Saved", FirstText(opened.Project));
        Assert.Equal([a, b], opened.Project.Assets.Select(opened.Assets.ReadAllBytes));
        Assert.Equal(lastComplete, File.ReadAllBytes(path));
    }

    /// <summary>Imports a picture of <see cref="PictureSize"/> bytes of its own and places it on the first slide.</summary>
    byte[] AddPicture(ProjectDocument doc, string name, int seed)
    {
        var bytes = new byte[PictureSize];
        new Random(seed).NextBytes(bytes);
        Png.CopyTo(bytes, 0);
        var file = PathOf(name);
        File.WriteAllBytes(file, bytes);
        var asset = doc.Assets.Import(file);
        doc.Execute(ModelCommands.AddAsset(doc.Project, asset));
        doc.Execute(ModelCommands.AddObject(doc.Project.Scenes[0].Slides[0].BaseLayer,
            new ImageObject { Name = name, AssetId = asset.Id, Width = 100, Height = 100 }));
        return bytes;
    }

    /// <summary>A work-folder store that copies the package and its journal the first time an asset is
    /// read while an append is writing: what a crash at that moment leaves on disk.</summary>
    sealed class SnapshotStore(FileAssetStore inner, string package) : IAssetStore
    {
        public byte[]? Package { get; private set; }
        public byte[]? Journal { get; private set; }
        public string RootDirectory => inner.RootDirectory;
        public string GetFilePath(Asset asset) => inner.GetFilePath(asset);
        public bool Exists(Asset asset) => inner.Exists(asset);
        public Asset Import(string sourcePath) => inner.Import(sourcePath);
        public Asset Import(Stream data, string originalName) => inner.Import(data, originalName);
        public void Dispose() => inner.Dispose();

        public Stream OpenRead(Asset asset)
        {
            if (Package is null && File.Exists(package + ".journal"))
                (Package, Journal) = (ReadShared(package), ReadShared(package + ".journal"));
            return inner.OpenRead(asset);
        }

        static byte[] ReadShared(string path)
        {
            using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var copy = new MemoryStream();
            fs.CopyTo(copy);
            return copy.ToArray();
        }
    }
}
