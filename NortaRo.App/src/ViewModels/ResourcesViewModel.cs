using System.Collections.ObjectModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels;

/// <summary>
/// The course resource list editor: clickable links and downloadable files, with add and
/// delete. Every change goes through the document's undo stack.
/// </summary>
public sealed partial class ResourcesViewModel : ObservableObject
{
    private readonly DocumentViewModel _doc;
    private readonly IDialogService _dialogs;

    /// <param name="doc">The open course.</param>
    /// <param name="dialogs">Used for the file picker and error messages.</param>
    public ResourcesViewModel(DocumentViewModel doc, IDialogService dialogs)
    {
        _doc = doc;
        _dialogs = dialogs;
        Reload();
    }

    /// <summary>One row per resource, in course order.</summary>
    public ObservableCollection<ResourceRowViewModel> Rows { get; } = [];

    /// <summary>Every resource kind, fed to the kind combo box.</summary>
    public IReadOnlyList<ResourceKind> Kinds { get; } = Enum.GetValues<ResourceKind>();

    /// <summary>The selected resource row.</summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(DeleteCommand))]
    private ResourceRowViewModel? _selected;

    /// <summary>
    /// Rebuilds the rows from the project's resource list. When the row order still
    /// matches the backing list the existing rows are refreshed in place instead, so the
    /// rows and the selection keep their identity.
    /// </summary>
    public void Reload()
    {
        // Comparing by item reference, not by title, so a rename refreshes rows in place while any
        // add, delete or move rebuilds them.
        if (Rows.Select(r => r.Item).SequenceEqual(_doc.Project.Resources))
        {
            foreach (var row in Rows) row.Refresh();
            return;
        }
        Rows.Clear();
        foreach (var item in _doc.Project.Resources)
            Rows.Add(new ResourceRowViewModel(_doc, item));
    }

    /// <summary>Adds a link resource (a URL to be opened).</summary>
    [RelayCommand]
    private void AddLink()
    {
        var item = new ResourceItem { Title = "New link", Kind = ResourceKind.Link, Url = "https://" };
        // An index of -1 is passed as the insert position; the new item is then found by reference
        // among the rebuilt rows.
        _doc.Execute(new InsertItemCommand<ResourceItem>(_doc.Project.Resources, item, -1, "Add resource link"));
        // Sealing stops the next edit from merging into this add, so undo removes exactly the new
        // link.
        _doc.Undo.SealMerge();
        Reload();
        Selected = Rows.FirstOrDefault(r => r.Item == item);
    }

    /// <summary>
    /// Imports a file into the document's assets and adds a file resource that references
    /// it by asset id; both changes form one undo entry.
    /// </summary>
    [RelayCommand]
    private async Task AddFile()
    {
        var path = _dialogs.ShowOpenFile("All files (*.*)|*.*", "Add a downloadable file");
        if (path is null) return;
        try
        {
            // The import runs off the UI thread; the undo steps below run after the await, back on
            // the caller's context.
            var asset = await Task.Run(() => _doc.Document.Assets.Import(path));
            var item = new ResourceItem
            {
                Title = Path.GetFileNameWithoutExtension(path),
                Kind = ResourceKind.File,
                AssetId = asset.Id,
            };
            // Both commands run inside one transaction so a single undo removes the resource and
            // its asset together.
            using var tx = _doc.Undo.BeginTransaction("Add resource file");
            _doc.Execute(ModelCommands.AddAsset(_doc.Project, asset));
            _doc.Execute(new InsertItemCommand<ResourceItem>(_doc.Project.Resources, item, -1, "Add resource file"));
            // Commit must run before the transaction is disposed at the end of the block.
            tx.Commit();
            _doc.Undo.SealMerge();
            Reload();
            Selected = Rows.FirstOrDefault(r => r.Item == item);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException)
        {
            // Only I/O, access and invalid-data failures are shown to the user; any other
            // exception propagates.
            _dialogs.ShowError($"The file could not be added:\n{ex.Message}", "Resources");
        }
    }

    /// <summary>Deletes the selected resource.</summary>
    [RelayCommand(CanExecute = nameof(HasSelection))]
    private void Delete()
    {
        // The command can also be invoked directly, so the selection is checked again here.
        if (Selected is not { } row) return;
        _doc.Execute(new RemoveItemCommand<ResourceItem>(_doc.Project.Resources, row.Item, "Delete resource"));
        _doc.Undo.SealMerge();
        // The rebuild drops the deleted row, but the selection is not cleared in this method.
        Reload();
    }

    private bool HasSelection() => Selected is not null;
}
