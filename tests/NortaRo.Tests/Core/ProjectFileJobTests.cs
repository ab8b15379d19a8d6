using System.IO.Compression;
using System.Text.Json.Nodes;
using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Jobs 1-6: new, open, save, autosave recovery, check and repair, older formats.</summary>
public sealed class ProjectFileJobTests : CoreTestFiles
{
    [Fact]
    public void NewProjectHasOneSceneAndSlideAndConvertsToResponsive()
    {
        using var doc = ProjectDocument.CreateNew("Safety Basics");

        var slide = Assert.Single(Assert.Single(doc.Project.Scenes).Slides);
        Assert.Equal("Safety Basics", doc.DisplayName);
        // A new document starts clean; only executed commands make it dirty.
        Assert.False(doc.IsDirty);

        doc.Execute(SlideCommands.ConvertToResponsive(doc.Project, slide));
        Assert.Equal(SlideLayoutMode.Responsive, slide.Mode);
        Assert.True(doc.IsDirty);

        doc.Undo.Undo();
        // Undo reverts the layout mode.
        Assert.Equal(SlideLayoutMode.Fixed, slide.Mode);
    }

    [Fact]
    public async Task OpenFindsWhatWasSavedAndLaunchArgumentsNameTheProject()
    {
        var path = PathOf("course.cfproj");
        using (var doc = ProjectDocument.CreateNew("Course"))
        {
            AddText(doc, "Welcome");
            await doc.SaveAsync(path);
        }

        using var opened = await ProjectDocument.OpenAsync(path);

        Assert.Equal("Welcome", FirstText(opened.Project));
        Assert.Equal(Path.GetFullPath(path), opened.FilePath);
        Assert.False(opened.IsDirty);
        // The predicate answers whether a file exists; with true, course.cfproj counts as the
        // project and the --safe switch does not hide it.
        var launch = LaunchArguments.Parse(["--safe", "course.cfproj"], _ => true);
        Assert.Equal(LaunchFileKind.Project, launch.Kind);
    }

    [Fact]
    public async Task SaveMarksCleanAndSaveAsWritesTheEditedProject()
    {
        var first = PathOf("first.cfproj");
        var second = PathOf("second.cfproj");
        using var doc = ProjectDocument.CreateNew();
        var box = AddText(doc, "Draft");
        // This first save to a path sets the document's path; the later save to another path acts
        // as Save As.
        await doc.SaveAsync(first);
        Assert.False(doc.IsDirty);

        doc.Execute(ModelCommands.SetText(box, RichText.FromPlain("Final")));
        Assert.True(doc.IsDirty);
        await doc.SaveAsync(second);

        Assert.Equal(Path.GetFullPath(second), doc.FilePath);
        Assert.False(doc.IsDirty);
        // The first file still holds "Draft", so Save As leaves the earlier file as it was.
        Assert.Equal("Draft", FirstText(ProjectFile.Load(first).Project));
        Assert.Equal("Final", FirstText(ProjectFile.Load(second).Project));
    }

    [Fact]
    public async Task AutosaveCopyRecoversUnsavedWorkUnderTheOriginalPath()
    {
        var original = PathOf("course.cfproj");
        var autosave = PathOf("autosave.cfproj");
        using (var doc = ProjectDocument.CreateNew())
        {
            await doc.SaveAsync(original);
            // This text is added after the last real save, so only the autosave copy holds it.
            AddText(doc, "Not saved yet");
            // What AutosaveService.SaveNowAsync writes.
            await ProjectFile.SaveJsonAsync(doc.SerializeForSave(), doc.Project.Assets.ToList(), doc.Assets,
                autosave, new PackageSaveState());
        }

        // The recovered document takes the original path, not the autosave path, and stays dirty
        // because its content was never saved there.
        using var recovered = await ProjectDocument.OpenRecoveredAsync(autosave, original);

        Assert.Equal("Not saved yet", FirstText(recovered.Project));
        Assert.Equal(Path.GetFullPath(original), recovered.FilePath);
        Assert.True(recovered.IsDirty);
    }

    [Fact]
    public async Task CheckFindsDamagedMediaAndRepairRestoresItFromTheBackup()
    {
        var path = PathOf("course.cfproj");
        string entryName;
        using (var doc = ProjectDocument.CreateNew())
        {
            var asset = AddPicture(doc);
            await doc.SaveAsync(path);
            // Saving again to the same path keeps a backup, which repair draws on.
            AddText(doc, "Second save keeps a backup");
            await doc.SaveAsync(path);
            // Media sit in the project zip under "assets/" plus the asset's file name.
            entryName = "assets/" + asset.FileName;
        }
        // Damage keeps the entry's length, so the check has to notice changed content, not a
        // change in size.
        Damage(path, entryName);

        var before = ProjectChecker.Check(path);
        Assert.True(before.HasProblems);
        Assert.NotEmpty(before.DamagedAssetFiles);

        using var opened = await ProjectDocument.OpenAsync(path);
        // Repair works from the report of the check made before opening.
        var result = await opened.RepairAsync(before);

        // Describe() supplies the failure text if repair did not succeed.
        Assert.True(result.Succeeded, result.Describe());
        Assert.False(ProjectChecker.Check(path).HasProblems);
    }

    [Fact]
    public void OlderFormatIsUpgradedInMemoryAndReported()
    {
        var path = PathOf("old.cfproj");
        var current = ProjectSerializer.Default.Serialize(Project.CreateNew("Old Course"));
        var json = (JsonObject)JsonNode.Parse(current)!;
        // Only the version number is changed to 10; the rest of the JSON stays in the current
        // format.
        json["schemaVersion"] = 10;
        using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
        using (var writer = new StreamWriter(zip.CreateEntry("project.json").Open()))
            writer.Write(json.ToJsonString());
        // The bytes are captured before loading to prove the upgrade happens in memory and leaves
        // the file untouched.
        var bytes = File.ReadAllBytes(path);

        var (project, assets, report) = ProjectUpgrade.Load(path);
        // Load hands back the asset store, which the caller disposes.
        assets.Dispose();

        Assert.Equal("Old Course", project.Title);
        Assert.True(report.WasUpgraded);
        Assert.Equal(10, report.OriginalVersion);
        Assert.Equal(10, report.Steps[0].FromVersion);
        Assert.Contains("version 10", report.ToText());
        Assert.Equal(bytes, File.ReadAllBytes(path));
    }

    [Fact]
    public void ProjectWithoutFormatVersionIsReadAsVersionOne()
    {
        var json = (JsonObject)JsonNode.Parse(ProjectSerializer.Default.Serialize(Project.CreateNew("Unversioned")))!;
        json.Remove("schemaVersion");

        var (project, report) = ProjectUpgrade.Deserialize(json.ToJsonString());

        Assert.Equal("Unversioned", project.Title);
        // Without schemaVersion the report records 0 as the original version and the first step
        // starts from 0.
        Assert.Equal(0, report.OriginalVersion);
        Assert.Equal(0, report.Steps[0].FromVersion);
        Assert.StartsWith("The project records no format version", report.ToText());
    }

    [Fact]
    public void CurrentFormatNeedsNoUpgrade()
    {
        var (_, report) = ProjectUpgrade.Deserialize(ProjectSerializer.Default.Serialize(Project.CreateNew()));

        Assert.False(report.WasUpgraded);
        Assert.Contains("already in the current format", report.ToText());
    }

    [Fact]
    public async Task SaveWithoutPathNeedsSaveAs()
    {
        using var doc = ProjectDocument.CreateNew();

        // With no file path yet, a plain save throws instead of choosing a location.
        await Assert.ThrowsAsync<InvalidOperationException>(() => doc.SaveAsync());
    }

    [Fact]
    public async Task AnUnreadableProjectOpensFromItsBackupAndIsUnsaved()
    {
        var path = PathOf("course.cfproj");
        using (var doc = ProjectDocument.CreateNew())
        {
            AddText(doc, "Kept in the backup");
            await doc.SaveAsync(path);
            AddText(doc, "Second save");
            await doc.SaveAsync(path);
        }
        // The project file becomes unreadable while the backup made by the second save remains.
        File.WriteAllText(path, "not a zip");

        using var opened = await ProjectDocument.OpenAsync(path);

        // Opening falls back to the backup, so the text from the first save shows and the second
        // does not.
        Assert.Equal("Kept in the backup", FirstText(opened.Project));
        Assert.Equal(ProjectFile.BackupPathFor(path), opened.LoadReport.RestoredFromBackup);
        // Content restored from a backup counts as unsaved.
        Assert.True(opened.IsDirty);
    }

    [Fact]
    public void CheckReportsAFileThatIsNoProject()
    {
        var path = PathOf("broken.cfproj");
        File.WriteAllText(path, "not a zip");

        var report = ProjectChecker.Check(path);

        // A file that is not a zip is reported as unreadable rather than throwing.
        Assert.False(report.Readable);
        Assert.True(report.HasProblems);
    }

    [Theory]
    [InlineData("a.cftemplate", LaunchFileKind.Template)]
    [InlineData("a.cftheme", LaunchFileKind.Theme)]
    [InlineData("a.txt", LaunchFileKind.None)]
    public void LaunchArgumentsClassifyByExtension(string file, LaunchFileKind kind)
        => Assert.Equal(kind, LaunchArguments.Parse([file], _ => true).Kind);

    /// <summary>
    /// With the predicate false the file counts as absent, so even a .cfproj name classifies as
    /// None.
    /// </summary>
    [Fact]
    public void LaunchArgumentsSkipFilesThatDoNotExist()
        => Assert.Equal(LaunchFileKind.None, LaunchArguments.Parse(["gone.cfproj"], _ => false).Kind);

    /// <summary>Overwrites one zip entry with bytes of the same length but other content.</summary>
    private static void Damage(string path, string entryName)
    {
        using var zip = ZipFile.Open(path, ZipArchiveMode.Update);
        var entry = zip.GetEntry(entryName) ?? throw new InvalidOperationException("no entry " + entryName);
        // Entry length is the uncompressed size, so the replacement has the same size as the
        // original.
        var length = (int)entry.Length;
        entry.Delete();
        // NoCompression keeps the stored bytes equal to the written ones.
        using var stream = zip.CreateEntry(entryName, CompressionLevel.NoCompression).Open();
        // Every byte becomes one repeated value; any content other than the original serves.
        stream.Write(Enumerable.Repeat((byte)0x5A, length).ToArray());
    }
}
