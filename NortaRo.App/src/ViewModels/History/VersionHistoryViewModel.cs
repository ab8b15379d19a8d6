/*
 * Keeps a newest-first list of stored versions and runs the long operations (saving, previewing,
 * comparing) through the background job runner via RunAsync. RunAsync sets IsBusy and refreshes
 * every command's CanExecute, so these commands stay disabled while one runs. Preview loads a
 * stored project and keeps its asset store open until it is replaced or the view model is
 * disposed. Comparisons load versions, diff them with ProjectComparer and publish Diff and
 * DiffText. Saving, restoring, deleting and editing a note all end with Reload, which rebuilds the
 * rows and reselects the previous selection by id.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.Core.IO;
using NortaRo.Core.Jobs;
using NortaRo.Core.Versioning;
using Project = NortaRo.Core.Model.Project;

namespace NortaRo.App.ViewModels.History;

/// <summary>
/// Version history: the list of saved versions, a read-only preview of one, comparisons between
/// versions, and restore.
/// </summary>
public sealed partial class VersionHistoryViewModel : ObservableObject, IDisposable
{
    private readonly IVersionStore _store;
    private readonly VersionRecorder _recorder;
    /// <summary>
    /// Returns null when there is no current project; saving and comparing with the current project
    /// then return without doing anything.
    /// </summary>
    private readonly Func<(VersionSnapshot Snapshot, IAssetStore Assets, Project Project)?> _current;
    private readonly IDialogService _dialogs;
    private readonly IBackgroundJobs _jobs;
    private readonly Func<VersionInfo, Task> _restore;

    /// <summary>
    /// Asset store of the open preview, kept open because PreviewAssetPath resolves files through
    /// it; ClosePreview disposes it.
    /// </summary>
    private FileAssetStore? _previewAssets;

    public VersionHistoryViewModel(
        VersionRecorder recorder,
        VersionSettings settings,
        Func<(VersionSnapshot Snapshot, IAssetStore Assets, Project Project)?> current,
        IDialogService dialogs,
        IBackgroundJobs jobs,
        Func<VersionInfo, Task> restore)
    {
        _recorder = recorder;
        _store = recorder.Store;
        Settings = settings;
        _current = current;
        _dialogs = dialogs;
        _jobs = jobs;
        _restore = restore;

        // Fills the list at once; Selected is still null here, so nothing is reselected.
        Reload();
    }

    public VersionSettings Settings { get; }

    public ObservableCollection<VersionRow> Versions { get; } = new();

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(PreviewCommand), nameof(RestoreCommand), nameof(DeleteCommand), nameof(EditNoteCommand), nameof(CompareWithCurrentCommand))]
    private VersionRow? _selected;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(CompareTwoCommand))]
    private VersionRow? _other;

    [ObservableProperty] private string _diffText = "Select a version and choose Compare, or select two versions to compare them.";
    [ObservableProperty] private ProjectDiff? _diff;
    [ObservableProperty] private Project? _previewProject;
    /// <summary>
    /// Has no change notification of its own; PreviewAsync sets it before PreviewProject, so
    /// anything reacting to the new project already finds the matching resolver.
    /// </summary>
    public Func<Core.Model.Asset, string?>? PreviewAssetPath { get; private set; }
    [ObservableProperty] private string _status = string.Empty;
    [ObservableProperty] private bool _isBusy;

    /// <summary>Reloads the versions from the store.</summary>
    public void Reload()
    {
        // Rows are recreated, so the selection is restored by id; if that version was deleted,
        // FirstOrDefault yields null and the selection clears.
        var selectedId = Selected?.Info.Id;
        Versions.Clear();
        // Newest first; the store lists oldest first.
        foreach (var info in _store.List().Reverse())
            Versions.Add(new VersionRow(info));

        Selected = Versions.FirstOrDefault(r => r.Info.Id == selectedId);
        Status = Versions.Count == 0 ? "No versions yet. Versions are created when you save." : $"{Versions.Count} version(s).";
    }

    /// <summary>
    /// IsBusy has no NotifyCanExecuteChangedFor, so NotifyBusy must be called whenever it changes.
    /// </summary>
    private bool HasSelection() => Selected != null && !IsBusy;

    private bool CanCompareTwo() => Selected != null && Other != null && !IsBusy;

    [RelayCommand]
    private async Task SaveVersionAsync()
    {
        var now = _current();
        if (now is null)
            return;

        // A null result means the dialog was cancelled; an empty string is kept as a valid empty
        // note.
        var note = _dialogs.Prompt("Describe this version (optional):", string.Empty, "Save Version");
        if (note is null)
            return;

        await RunAsync("Saving version", async ctx =>
        {
            await _recorder.RecordManualAsync(now.Value.Snapshot, now.Value.Assets, note, ctx.Token).ConfigureAwait(false);
        });

        Reload();
    }

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private async Task PreviewAsync()
    {
        var row = Selected;
        if (row is null)
            return;

        await RunAsync("Opening version", async ctx =>
        {
            var (project, assets) = await _store.LoadAsync(row.Info.Id, ctx.Token).ConfigureAwait(false);

            // The old preview is closed only after the load succeeds, so a failed load leaves the
            // previous preview in place.
            ClosePreview();
            _previewAssets = assets;
            PreviewAssetPath = ResolveAsset;
            PreviewProject = project;

            // Returns null for assets missing from the stored version instead of a path to a file
            // that is not there.
            string? ResolveAsset(Core.Model.Asset asset) => assets.Exists(asset) ? assets.GetFilePath(asset) : null;
        });
    }

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private async Task CompareWithCurrentAsync()
    {
        var row = Selected;
        var now = _current();
        if (row is null || now is null)
            return;

        // The JSON is read before the job starts, so the comparison uses the project as it was
        // when the command ran.
        var nowJson = now.Value.Snapshot.ProjectJson;

        await RunAsync("Comparing", async ctx =>
        {
            var (old, oldAssets) = await _store.LoadAsync(row.Info.Id, ctx.Token).ConfigureAwait(false);
            // Only the project is needed for the diff; the version's asset store is disposed when
            // the lambda ends.
            using var _ = oldAssets;

            var current = Core.IO.ProjectSerializer.Default.Deserialize(nowJson);

            ShowDiff(ProjectComparer.Compare(old, current), $"{row.When} (version)  ->  now");
        });
    }

    [RelayCommand(CanExecute = nameof(CanCompareTwo))]
    private async Task CompareTwoAsync()
    {
        if (Selected is null || Other is null)
            return;

        // Compare oldest to newest regardless of which was clicked.
        var (first, second) = string.CompareOrdinal(Selected.Info.Id, Other.Info.Id) <= 0
            ? (Selected, Other)
            : (Other, Selected);

        await RunAsync("Comparing", async ctx =>
        {
            var (older, oldAssets) = await _store.LoadAsync(first.Info.Id, ctx.Token).ConfigureAwait(false);
            using var __ = oldAssets;

            var (newer, newAssets) = await _store.LoadAsync(second.Info.Id, ctx.Token).ConfigureAwait(false);
            using var ___ = newAssets;

            ShowDiff(ProjectComparer.Compare(older, newer), $"{first.When}  ->  {second.When}");
        });
    }

    private void ShowDiff(ProjectDiff diff, string heading)
    {
        Diff = diff;
        // The heading forms the first line, followed by the diff's own report.
        DiffText = $"{heading}{System.Environment.NewLine}{diff.ToReport()}";
    }

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private async Task RestoreAsync()
    {
        var row = Selected;
        if (row is null)
            return;

        if (!_dialogs.AskYesNo($"Restore the version from {row.When}?\n\nYour current project is saved as a new version first, so you can come back to it. The restored project opens with unsaved changes; save it to keep it.", "Restore Version"))
            return;

        // Restore bypasses RunAsync, so exceptions from the callback are not filtered or reported
        // here; they propagate after the finally block clears the busy state.
        IsBusy = true;
        NotifyBusy();
        try
        {
            // The continuation stays on the captured context, so the busy reset and Reload run
            // there.
            await _restore(row.Info).ConfigureAwait(true);
        }
        finally
        {
            IsBusy = false;
            NotifyBusy();
        }

        Reload();
    }

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private void Delete()
    {
        var row = Selected;
        if (row is null)
            return;

        if (!_dialogs.AskYesNo($"Delete the version from {row.When}? This cannot be undone.", "Delete Version"))
            return;

        // Deleting and editing a note are synchronous store calls and do not go through the job
        // runner.
        _store.Delete(row.Info.Id);
        Reload();
    }

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private void EditNote()
    {
        var row = Selected;
        if (row is null)
            return;

        var note = _dialogs.Prompt("Note for this version:", row.Info.Note, "Version Note");
        if (note is null)
            return;

        _store.SetNote(row.Info.Id, note);
        Reload();
    }

    /// <summary>
    /// Only the listed exception types are shown to the user; any other exception propagates after
    /// the finally block resets IsBusy. Cancellation only sets Status.
    /// </summary>
    private async Task RunAsync(string title, Func<IJobContext, Task> work)
    {
        IsBusy = true;
        NotifyBusy();
        try
        {
            await _jobs.RunAsync(title, work);
        }
        catch (OperationCanceledException) { Status = "Cancelled."; }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ProjectFormatException or KeyNotFoundException)
        {
            Status = $"Failed: {ex.Message}";
            _dialogs.ShowError(ex.Message, title);
        }
        finally
        {
            IsBusy = false;
            NotifyBusy();
        }
    }

    private void NotifyBusy()
    {
        PreviewCommand.NotifyCanExecuteChanged();
        RestoreCommand.NotifyCanExecuteChanged();
        DeleteCommand.NotifyCanExecuteChanged();
        EditNoteCommand.NotifyCanExecuteChanged();
        CompareWithCurrentCommand.NotifyCanExecuteChanged();
        CompareTwoCommand.NotifyCanExecuteChanged();
    }

    private void ClosePreview()
    {
        // The preview properties are cleared before the store is disposed, so the view stops
        // referring to the old project first.
        PreviewProject = null;
        PreviewAssetPath = null;
        _previewAssets?.Dispose();
        _previewAssets = null;
    }

    /// <summary>
    /// A second call does nothing more, because _previewAssets is already null.
    /// </summary>
    public void Dispose() => ClosePreview();
}
