using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Versioning;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Job 8: save, compare, note, restore and delete versions (VersionRecorder over FileVersionStore).</summary>
public sealed class VersionJobTests : CoreTestFiles
{
    private VersionRecorder Recorder(VersionSettings? settings = null)
    {
        var s = settings ?? new VersionSettings();
        // The settings lambda returns the same instance on every call.
        return new VersionRecorder(new FileVersionStore(FileVersionStore.HistoryFolderFor(PathOf("course.cfproj"))), () => s);
    }

    [Fact]
    public async Task VersionsCompareAndRestoreAsOneUndoStep()
    {
        var recorder = Recorder();
        using var doc = ProjectDocument.CreateNew();
        var box = AddText(doc, "First wording");
        var first = await recorder.RecordManualAsync(VersionSnapshot.Capture(doc.Project), doc.Assets, "first");
        doc.Execute(ModelCommands.SetText(box, RichText.FromPlain("Second wording")));
        await recorder.RecordManualAsync(VersionSnapshot.Capture(doc.Project), doc.Assets, "second");

        var (older, olderAssets) = await recorder.Store.LoadAsync(first.Id);
        // Only the project is compared, so the loaded assets are released at once.
        olderAssets.Dispose();
        var diff = ProjectComparer.Compare(older, doc.Project);
        // Only the box's wording differs, giving one text edit.
        Assert.Equal(1, diff.TextEdits);
        recorder.Store.SetNote(first.Id, "renamed");
        Assert.Equal("renamed", recorder.Store.List()[0].Note);

        // Restoring first records the current state under the given note, then applies the old
        // version.
        await recorder.RestoreAsync(first.Id, doc, VersionSnapshot.Capture(doc.Project), "Before restoring");

        Assert.Equal("First wording", FirstText(doc.Project));
        Assert.True(doc.IsDirty);
        // Versions are listed oldest first: the renamed first one, then "second", then the one
        // made before restoring.
        Assert.Equal(["renamed", "second", "Before restoring"], recorder.Store.List().Select(v => v.Note));
        // The restore is one undo step.
        doc.Undo.Undo();
        Assert.Equal("Second wording", FirstText(doc.Project));

        recorder.Store.Delete(first.Id);
        // Three versions minus the deleted one leave two.
        Assert.Equal(2, recorder.Store.List().Count);
    }

    [Fact]
    public async Task AutomaticVersionIsSkippedWhenNothingChanged()
    {
        // An interval of 0 leaves only the unchanged check able to skip a version.
        var recorder = Recorder(new VersionSettings { MinAutomaticIntervalMinutes = 0 });
        using var doc = ProjectDocument.CreateNew();

        Assert.NotNull(await recorder.RecordAutomaticAsync(VersionSnapshot.Capture(doc.Project), doc.Assets));
        // The snapshot matches the last version, so nothing is recorded and null is returned.
        Assert.Null(await recorder.RecordAutomaticAsync(VersionSnapshot.Capture(doc.Project), doc.Assets));
        AddText(doc, "Changed");
        Assert.NotNull(await recorder.RecordAutomaticAsync(VersionSnapshot.Capture(doc.Project), doc.Assets));
    }

    [Fact]
    public async Task AutomaticVersionsWaitForTheMinimumInterval()
    {
        var recorder = Recorder(new VersionSettings { MinAutomaticIntervalMinutes = 60 });
        using var doc = ProjectDocument.CreateNew();
        await recorder.RecordAutomaticAsync(VersionSnapshot.Capture(doc.Project), doc.Assets);
        AddText(doc, "Changed soon after");

        // Within the 60 minute interval, even a changed project gets no automatic version.
        Assert.Null(await recorder.RecordAutomaticAsync(VersionSnapshot.Capture(doc.Project), doc.Assets));
    }

    [Fact]
    public async Task DisabledAutomaticVersionsRecordNothingButManualOnesStillSave()
    {
        var recorder = Recorder(new VersionSettings { Enabled = false });
        using var doc = ProjectDocument.CreateNew();

        Assert.Null(await recorder.RecordAutomaticAsync(VersionSnapshot.Capture(doc.Project), doc.Assets));
        await recorder.RecordManualAsync(VersionSnapshot.Capture(doc.Project), doc.Assets, "named");
        Assert.Single(recorder.Store.List());
    }

    [Fact]
    public async Task SavingTheDocumentRecordsAVersionFromTheSavedSnapshot()
    {
        var recorder = Recorder(new VersionSettings { MinAutomaticIntervalMinutes = 0 });
        using var doc = ProjectDocument.CreateNew();
        VersionSnapshot? saved = null;
        // The Saved event hands over the snapshot that was written to disk.
        doc.Saved += (_, e) => saved = e.Snapshot;
        AddText(doc, "Saved text");

        await doc.SaveAsync(PathOf("course.cfproj"));
        await recorder.RecordAutomaticAsync(saved!, doc.Assets);

        var (project, assets) = await recorder.Store.LoadAsync(recorder.Store.List().Single().Id);
        assets.Dispose();
        Assert.Equal("Saved text", FirstText(project));
    }

    [Fact]
    public void CompareReportsAddedSlidesAndRenamedScenes()
    {
        var older = Project.CreateNew();
        // The serializer round trip gives an independent copy with the same ids, so only the two
        // edits below differ.
        var newer = NortaRo.Core.IO.ProjectSerializer.Default.Deserialize(NortaRo.Core.IO.ProjectSerializer.Default.Serialize(older));
        newer.Scenes[0].Name = "Introduction";
        newer.Scenes[0].Slides.Add(Slide.CreateFixed("New"));

        var diff = ProjectComparer.Compare(older, newer);

        Assert.Equal(1, diff.SlidesAdded);
        Assert.Contains(diff.Project, e => e.Target == ChangeTarget.Scene && e.Kind == ChangeKind.Changed);
        // A project compared with itself gives an empty result.
        Assert.True(ProjectComparer.Compare(older, older).IsEmpty);
    }
}
