using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Tools;
#pragma warning disable CA1711
namespace NortaRo.App.ViewModels.Content
{
    public sealed partial class MediaLibraryViewModel : ObservableObject
    {
        private readonly DocumentViewModel _doc;
        private readonly IDialogService _dialogs;
        private readonly Func<Asset, bool> _insert;
        private readonly Func<Asset, ImageSource?> _thumbnail;
        private readonly Func<IReadOnlyList<Asset>, Task<string?>>? _compress;
        private IReadOnlyList<AssetLibraryItem> _all = System.Array.Empty<AssetLibraryItem>();

        public IReadOnlyList<MediaLibraryFilter> Filters { get; } = new[]
        {
            new MediaLibraryFilter("All files"),
            new MediaLibraryFilter("Pictures", AssetKind.Image),
            new MediaLibraryFilter("Video", AssetKind.Video),
            new MediaLibraryFilter("Audio", AssetKind.Audio),
            new MediaLibraryFilter("Fonts", AssetKind.Font),
            new MediaLibraryFilter("3D models", AssetKind.Model),
            new MediaLibraryFilter("Other (animations...)", AssetKind.Other),
        };

        public ObservableCollection<MediaLibraryItemViewModel> Items { get; } = new();
        public ObservableCollection<AssetPlace> Places { get; } = new();

        [ObservableProperty] private MediaLibraryFilter _filter;
        [ObservableProperty] private string? _search;
        [ObservableProperty] private bool _unusedOnly;
        [ObservableProperty] private string _summary = string.Empty;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(PreviewPath))]
        [NotifyPropertyChangedFor(nameof(CanPreview))]
        [NotifyPropertyChangedFor(nameof(IsVideoPreview))]
        [NotifyCanExecuteChangedFor(nameof(InsertCommand))]
        [NotifyCanExecuteChangedFor(nameof(RenameCommand))]
        [NotifyCanExecuteChangedFor(nameof(CompressCommand))]
        [NotifyCanExecuteChangedFor(nameof(ExportCommand))]
        [NotifyCanExecuteChangedFor(nameof(EditCommand))]
        private MediaLibraryItemViewModel? _selected;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(GoToPlaceCommand))]
        private AssetPlace? _selectedPlace;

        public IReadOnlyList<MediaLibrarySort> Sorts { get; } = new[]
        {
            new MediaLibrarySort("Date added"),
            new MediaLibrarySort("Name", AssetSort.Name),
            new MediaLibrarySort("Kind", AssetSort.Kind),
            new MediaLibrarySort("Size (largest first)", AssetSort.Size),
            new MediaLibrarySort("Uses (most first)", AssetSort.Uses),
        };

        [ObservableProperty] private MediaLibrarySort _sort;
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(CompressCommand), nameof(CompressAllCommand), nameof(EditCommand))]
        private bool _busy;
        [ObservableProperty] private string? _compressReport;
        [ObservableProperty] private string? _exportReport;

        public MediaLibraryViewModel(DocumentViewModel doc, IDialogService dialogs,
            Func<Asset, bool> insert, Func<Asset, ImageSource?> thumbnail,
            Func<IReadOnlyList<Asset>, Task<string?>>? compress = null)
        {
            _compress = compress;
            _doc = doc;
            _dialogs = dialogs;
            _insert = insert;
            _thumbnail = thumbnail;
            // Assign the backing fields directly so Apply does not run through the change handlers
            // before Refresh below loads the library.
            _filter = Filters[0];
            _sort = Sorts[0];
            Refresh();
        }

        /// <summary>The absolute path of an asset's file, when the asset is on disk.</summary>
        public Func<Asset, string?>? FilePath { get; init; }

        /// <summary>Copies an outside file into the project; the new asset, or null on cancel.</summary>
        public Func<string, Task<Asset?>>? ImportFile { get; init; }
        public Func<object, bool>? GoTo { get; init; }
        public Func<Asset, bool>? EditFile { get; init; }

        private bool CanEdit()
            => EditFile is not null
               && Selected?.Asset.Kind is AssetKind.Video or AssetKind.Audio
               && !Busy;
        [RelayCommand(CanExecute = nameof(CanEdit))]
        private void Edit()
        {
            if (Selected is not { } item || EditFile is null) return;
            if (EditFile(item.Asset)) CloseRequested?.Invoke(this, System.EventArgs.Empty); // the host closes us when the file opens in the editor
        }
        public event System.EventHandler? CloseRequested;

        /// <summary>An absolute path of a file playable/displayable in the preview pane (in place).</summary>
        public string? PreviewPath
        {
            get
            {
                // Only video and audio have an in-place preview; pictures and other kinds give
                // null.
                if (Selected?.Asset is not { Kind: AssetKind.Video or AssetKind.Audio } asset) return null;
                var path = FilePath?.Invoke(asset);
                // A path the host reports for a file no longer on disk gives no preview, so the
                // player is never pointed at a missing file.
                return path is not null && File.Exists(path) ? path : null;
            }
        }

        public bool CanPreview => PreviewPath is not null;
        public bool IsVideoPreview => CanPreview && Selected?.Asset.Kind == AssetKind.Video;
        public bool CanImport => ImportFile != null;

        public bool HasPlaces => Places.Count > 0;
        public bool NoPlaces => Places.Count == 0;
        private bool CanGoToPlace() => GoTo != null && SelectedPlace?.CanGoTo == true;
        [RelayCommand(CanExecute = nameof(CanGoToPlace))]
        private void GoToPlace()
        {
            if (SelectedPlace is not { } place || GoTo == null) return;
            if (GoTo(place.Target)) CloseRequested?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>Imports a file from anywhere, for instance onto a project whose library is empty.</summary>
        [RelayCommand]
        private async Task ImportAsync()
        {
            if (ImportFile == null
                || _dialogs.ShowOpenFile(MainViewModel.LibraryImportFilter, "Import Media") is not { } path)
                return;
            if (await ImportFile(path) is not { } asset)
                return;

            // Clear search and the unused filter, and reset a kind filter that would hide the new
            // file, so that the imported asset is in Items and can be selected after Refresh.
            Search = null;
            UnusedOnly = false;
            // A null Kind means "All files", which shows every kind and needs no reset.
            if (Filter.Kind is { } kind && kind != asset.Kind)
                Filter = Filters[0];
            Refresh();
            Selected = Items.FirstOrDefault(i => ReferenceEquals(i.Asset, asset));
        }

        public event System.EventHandler? ReplaceRequested;

        /// <summary>Re-reads the library; called after any outside change.</summary>
        [RelayCommand]
        public void Refresh()
        {
            // Every outside change goes through here, so the unused-file and compress-all buttons
            // are re-evaluated; they depend on _all, which no observable property tracks.
            _all = AssetLibrary.Items(_doc.Project);
            Apply();
            RemoveUnusedCommand.NotifyCanExecuteChanged();
            CompressAllCommand.NotifyCanExecuteChanged();
        }

        private void Apply()
        {
            // Capture the asset before clearing, because Items.Clear can make the bound list drop
            // the selection and set Selected to null.
            var keep = Selected?.Asset;
            Items.Clear();
            // A null Sort falls back to date order, the same as the first entry.
            foreach (var item in AssetLibrary.Sort(AssetLibrary.Filter(_all, Filter.Kind, Search, UnusedOnly), Sort?.Value ?? AssetSort.Added))
                Items.Add(new MediaLibraryItemViewModel(item, _thumbnail));
            // Items were rebuilt as new wrapper objects, so the selection is found again by the
            // underlying asset's reference; if that asset is filtered out, Selected becomes null
            // and the preview and command states update through its change notifications.
            Selected = Items.FirstOrDefault(i => ReferenceEquals(i.Asset, keep));

            var unused = _all.Count(i => i.IsUnused);
            var size = _all.Sum(i => i.Asset.Size);
            // Totals count the whole library, not just the filtered view; for example 3 files of
            // 1,048,576, 524,288 and 524,288 bytes read "3 file(s), 2.0 MB". "showing N" appears
            // only when the filter hides something.
            Summary = $"{_all.Count} file(s), {size / 1024.0 / 1024.0:0.0} MB"
                    + (unused > 0 ? $"; {unused} unused" : string.Empty)
                    + (Items.Count != _all.Count ? $"; showing {Items.Count}" : string.Empty);
        }

        private bool CanInsert() => Selected?.Asset.Kind is AssetKind.Image or AssetKind.Video or AssetKind.Audio;
        [RelayCommand(CanExecute = nameof(CanInsert))]
        private void Insert()
        {
            if (Selected is not { } item) return;

            // Refresh only when the host reports that an insert happened, since the use counts and
            // unused flags change then.
            if (_insert(item.Asset))
                Refresh();
        }

        private bool CanRename() => Selected is not null;
        [RelayCommand(CanExecute = nameof(CanRename))]
        private void Rename()
        {
            if (Selected is not { } item) return;

            // Cancelling the prompt, or a name that Rename turns into no command, changes nothing.
            // The rename goes through the document's Execute.
            if (_dialogs.Prompt("New name of the media file:", item.Name, "Rename Media") is not { } name ||
                AssetLibrary.Rename(item.Asset, name) is not { } command)
                return;

            _doc.Execute(command);
            Refresh();
        }

        /// <summary>
        /// Enabled only when an unused picture, video or audio file exists; other kinds never
        /// enable removal, even when unused.
        /// </summary>
        private bool CanRemoveUnused() => _all.Any(i => i.IsUnused && i.Asset.Kind is AssetKind.Image or AssetKind.Video or AssetKind.Audio);
        [RelayCommand(CanExecute = nameof(CanRemoveUnused))]
        private void RemoveUnused()
        {
            if (AssetLibrary.RemoveUnused(_doc.Project) is not { } command)
                return;

            _doc.Execute(command);
            Refresh();
        }

        private static bool Compressible(Asset asset) => asset.Kind is AssetKind.Image or AssetKind.Video or AssetKind.Audio;

        /// <summary>
        /// Unused files are excluded, matching the compress-all set, so nothing is optimized that
        /// remove-unused would delete anyway.
        /// </summary>
        private bool CanCompress() => _compress != null && Selected is { Asset: var a } && Compressible(a) && !Selected.IsUnused && !Busy;
        private bool CanCompressAll() => _compress != null && !Busy && _all.Any(i => Compressible(i.Asset) && !i.IsUnused);

        /// <summary>Optimizes the selected media file.</summary>
        [RelayCommand(CanExecute = nameof(CanCompress))]
        private Task CompressAsync() => Selected is not { } item ? Task.CompletedTask : RunCompress(new[] { item.Asset });
        [RelayCommand(CanExecute = nameof(CanCompressAll))]
        private Task CompressAllAsync() => RunCompress(_all.Where(i => Compressible(i.Asset) && !i.IsUnused).Select(i => i.Asset).ToList());

        /// <summary>
        /// Busy is cleared in finally so a failing compressor cannot leave Compress, Compress all
        /// and Edit disabled. Refresh runs only after success, since an exception propagates before
        /// it.
        /// </summary>
        private async Task RunCompress(IReadOnlyList<Asset> assets)
        {
            // An empty list does nothing and leaves the previous report in place.
            if (_compress == null || assets.Count == 0) return;
            Busy = true;
            try { CompressReport = await _compress(assets); }
            finally { Busy = false; }

            Refresh();
        }

        private bool CanExport() => Selected != null;
        [RelayCommand(CanExecute = nameof(CanExport))]
        private void Export()
        {
            if (Selected is not { } item) return;
            var file = AssetLibrary.ExportFileName(item.Asset);
            var ext = Path.GetExtension(file);
            // A filter for the file's own extension comes first, so it is the dialog's default;
            // for "clip.mp4" this yields "MP4 file|*.mp4|All files|*.*". Without an extension only
            // "All files" is offered.
            var filter = (ext.Length > 0 ? ext.TrimStart('.').ToUpperInvariant() + " file|*" + ext + "|" : string.Empty) + "All files|*.*";
            if (_dialogs.ShowSaveFile(filter, file, "Export Media") is not { } target) return;
            try
            {
                AssetLibrary.Export(_doc.Document.Assets, item.Asset, target);
                ExportReport = "Saved " + Path.GetFileName(target) + ".";
            }
            catch (System.Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                ExportReport = null;
                _dialogs.ShowError("Could not export the file: " + ex.Message, "Export Media");
            }
        }

        [RelayCommand]
        private void Replace() => ReplaceRequested?.Invoke(this, System.EventArgs.Empty);


        /// <summary>
        /// Any filter, search, unused-only or sort change rebuilds the visible list from the cached
        /// _all without re-reading the project.
        /// </summary>
        partial void OnFilterChanged(MediaLibraryFilter value) => Apply();
        partial void OnSearchChanged(string? value) => Apply();
        partial void OnUnusedOnlyChanged(bool value) => Apply();
        partial void OnSortChanged(MediaLibrarySort value) => Apply();

        partial void OnSelectedChanged(MediaLibraryItemViewModel? value)
        {
            Places.Clear();
            foreach (var place in value?.Item.Places ?? System.Array.Empty<AssetPlace>()) Places.Add(place);
            // Preselect the first place that can be navigated to, so Go to is enabled at once when
            // any target is reachable.
            SelectedPlace = Places.FirstOrDefault(p => p.CanGoTo);
            // HasPlaces and NoPlaces are computed from the collection and raise no notifications
            // of their own.
            OnPropertyChanged(nameof(HasPlaces)); OnPropertyChanged(nameof(NoPlaces));
        }
    }
}
