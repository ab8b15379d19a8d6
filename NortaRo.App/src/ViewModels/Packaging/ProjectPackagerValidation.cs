/*
 * Lists the assets a project still references but whose files are missing, and lets the user
 * relink or remove them. Refresh rebuilds the rows from ProjectPackager.MissingAssets, and every
 * action ends by calling it. Locate and SearchFolder both pass candidate files through Apply,
 * which asks MediaRelinker for a relink command and runs it on the document. Remove runs a removal
 * command instead. Status and IsComplete always reflect the most recent Refresh.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.Core.Model;
using NortaRo.Core.Packaging;

namespace NortaRo.App.ViewModels.Packaging;

/// <summary>An asset the package needs but that no longer exists on disk.</summary>
public sealed class MissingMediaRow : ObservableObject
{
    public MissingMediaRow(MissingAsset asset) => Asset = asset;

    public MissingAsset Asset { get; }
    public string Name => Asset.Name;
    public string Description => $"{Asset.Kind}, used {Asset.References} time(s)";
}

/// <summary>Find Missing Media.</summary>
public sealed partial class MissingMediaViewModel : ObservableObject
{
    private readonly DocumentViewModel _doc;
    private readonly IDialogService _dialogs;

    public MissingMediaViewModel(DocumentViewModel doc, IDialogService dialogs)
    {
        _doc = doc;
        _dialogs = dialogs;
        // Filling the rows here means the dialog opens already showing what is missing.
        Refresh();
    }

    public ObservableCollection<MissingMediaRow> Rows { get; } = [];

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(LocateCommand), nameof(RemoveCommand))]
    private MissingMediaRow? _selected;

    [ObservableProperty] private string _status = string.Empty;

    /// <summary>True when nothing is missing.</summary>
    public bool IsComplete => Rows.Count == 0;

    public void Refresh()
    {
        // Clear and add, not `Rows = new ...`: the dialog's ListView binds to this
        // collection, and replacing it would disconnect the two.
        Rows.Clear();
        var missing = ProjectPackager.MissingAssets(_doc.Project, _doc.Document.Assets);
        foreach (var asset in missing)
        {
            Rows.Add(new MissingMediaRow(asset));
        }

        Status = Rows.Count == 0 ? "All media files were found." : $"{Rows.Count} media file(s) are missing.";
        // IsComplete is computed from Rows and has no generated notification, so it is raised by
        // hand after the rows change.
        OnPropertyChanged(nameof(IsComplete));
    }

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private void Locate()
    {
        var row = Selected;
        if (row is null) return;

        // Any file — the same kind of media is checked before it is accepted.
        var file = _dialogs.ShowOpenFile("All files (*.*)|*.*", $"Locate {row.Name}");
        if (file is null) return;

        if (!Apply(row.Asset.AssetId, file))
        {
            _dialogs.ShowMessage("That file is not the same kind of media " + "(for example a sound instead of a picture).", "Find Missing Media");
        }
        // Refresh runs even when the file was rejected. After a successful relink, MissingAssets
        // no longer reports the asset, so its row drops out.
        Refresh();
    }

    [RelayCommand]
    private void SearchFolder()
    {
        var folder = _dialogs.ShowFolder(null, "Folder to search for the missing media");
        if (folder is null) return;

        // The snapshot is taken before any relinking, so the loop does not depend on Rows, which
        // Refresh rebuilds afterwards.
        var remaining = Rows.Select(r => r.Asset).ToList();
        int found = 0;
        foreach ((string assetId, string path) in MediaRelinker.FindInFolder(folder, remaining))
        {
            if (Apply(assetId, path))
            {
                found++;
            }
        }

        Refresh();
        // Suppose 3 files are relinked and 2 stay missing. The text becomes "Relinked 3 of 5
        // file(s). 2 media file(s) are missing.", with the status from Refresh appended.
        Status = $"Relinked {found} of {found + Rows.Count} file(s). {Status}";
    }

    /// <summary>Remove the reference from the project.</summary>
    [RelayCommand(CanExecute = nameof(HasSelection))]
    private void Remove()
    {
        // The row's asset id is looked up in the project. If nothing matches, the method does
        // nothing.
        var asset = Selected is null ? null : _doc.Project.FindAsset(Selected.Asset.AssetId);
        if (asset is null) return;
        _doc.Execute(new NortaRo.Core.Commands.RemoveItemCommand<Asset>(_doc.Project.Assets, asset, "Remove missing media"));
        Refresh();
    }

    private bool HasSelection() => Selected is not null;

    /// <returns>Whether the file matched the asset's kind and was applied.</returns>
    private bool Apply(string assetId, string file)
    {
        var command = MediaRelinker.Relink(_doc.Project, _doc.Document.Assets, assetId, file);
        // With no command, the project is left untouched.
        if (command is null) return false;
        _doc.Execute(command);
        return true;
    }
}
