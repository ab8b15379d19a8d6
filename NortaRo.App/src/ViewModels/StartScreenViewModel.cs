/*
 * Backs the start screen: three path cards, a list of recent or pinned course files, and a gallery
 * for new-from-template courses. The constructor sets the clock, file checks and reveal action
 * (defaults unless injected), subscribes to the settings' recent-change event, adds the cards and
 * fills the list. Refresh rebuilds Entries from the settings' pinned or recent paths, filtered by
 * search words. Filter and search changes and the pin, remove and open commands all end in
 * Refresh. The template gallery comes from the main view model on first use, and its tiles are
 * split into built-in and user collections. Dispose must run to unhook the settings event.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.App.ViewModels.Templates;
using NortaRo.Core.Templates;

namespace NortaRo.App.ViewModels;

/// <summary>
/// The start screen's list model — a filter (Recent/Pinned), a search term and a pin
/// toggle over the recents that <see cref="SettingsService"/> keeps. Every mutation
/// is a settings write; the service raises a change and the list is rebuilt.
/// </summary>
public sealed partial class StartScreenViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Source of the start commands, the shared start gallery and the template library root.
    /// </summary>
    private readonly MainViewModel _main;
    private readonly SettingsService _settings;
    /// <summary>
    /// Clock used by Greeting and passed to each entry that Refresh builds; injectable so
    /// time-dependent output can be fixed.
    /// </summary>
    private readonly Func<DateTime> _now;
    private readonly Func<string, bool> _exists;
    /// <summary>
    /// The default returns the file's last write time, or null when the file is absent.
    /// </summary>
    private readonly Func<string, DateTime?> _modified;
    private readonly Action<string> _reveal;
    /// <summary>
    /// Null until Gallery is first read; its event handlers are attached at that point.
    /// </summary>
    private TemplateGalleryViewModel? _gallery;
    /// <summary>
    /// Kept in a field so Dispose can remove the same delegate instance; a new lambda would not
    /// match the subscribed one.
    /// </summary>
    private readonly EventHandler _onRecentChanged;

    /// <summary>
    /// OnSectionChanged also loads the gallery when entering New and closes any preview when
    /// leaving it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsHome), nameof(IsNew), nameof(IsOpen))]
    private StartSection _section;

    [ObservableProperty]
    private bool _isNewExpanded = true;

    /// <summary>
    /// Changing it rebuilds the list through OnFilterChanged.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsRecentFilter), nameof(IsPinnedFilter))]
    private RecentFilter _filter;

    /// <summary>
    /// Split on spaces and tabs in Refresh; an empty or blank value turns filtering off.
    /// </summary>
    [ObservableProperty]
    private string _search = "";

    /// <summary>The choose-a-path cards. Built once.</summary>
    public ObservableCollection<StartCardViewModel> Cards { get; } = new();

    /// <summary>
    /// Cleared and refilled on every Refresh rather than updated in place.
    /// </summary>
    public ObservableCollection<RecentEntryViewModel> Entries { get; } = new();

    public StartScreenViewModel(
        MainViewModel main,
        SettingsService settings,
        Func<DateTime>? now = null,
        Func<string, bool>? exists = null,
        Func<string, DateTime?>? modified = null,
        Action<string>? reveal = null)
    {
        _main = main;
        _settings = settings;
        _now = now ?? (() => DateTime.Now);
        _exists = exists ?? System.IO.File.Exists;
        _modified = modified ?? (p => System.IO.File.Exists(p) ? System.IO.File.GetLastWriteTime(p) : null);
        _reveal = reveal ?? RevealInExplorer;

        _onRecentChanged = (_, _) => Refresh();
        _settings.RecentChanged += _onRecentChanged;

        // Card order matters: BlankCards takes the first two, so the demo card is left out of it.
        Cards.Add(new(StartCardKind.Blank, "Blank Course", "Classic slide-based course", false));
        Cards.Add(new(StartCardKind.Responsive, "Responsive Course", "Adapts to desktop, tablet and phone", true));
        Cards.Add(new(StartCardKind.Demo, "Explore the Demo", "See every feature in a sample course", false));

        // Fills the list once so it is populated before any change event arrives.
        Refresh();
    }

    public void Dispose()
    {
        // Without this the settings service keeps a reference to this instance and keeps
        // rebuilding its list.
        _settings.RecentChanged -= _onRecentChanged;
    }

    /// <summary>A greeting that follows the time of day.</summary>
    public string Greeting => (_now().Hour) switch
    {
        < 5 => "Good evening",
        < 12 => "Good morning",
        < 18 => "Good afternoon",
        _ => "Good evening",
    };

    public bool IsHome => Section == StartSection.Home;
    public bool IsNew => Section == StartSection.New;
    public bool IsOpen => Section == StartSection.Open;

    /// <summary>
    /// Which list is shown. Setting it to true switches the filter; same for
    /// <see cref="IsPinnedFilter"/>.
    /// </summary>
    public bool IsRecentFilter
    {
        get => Filter == RecentFilter.Recent;
        // A false value is ignored, so clearing one radio option never leaves the filter unset;
        // the other option's setter selects the new filter.
        set { if (value) Filter = RecentFilter.Recent; }
    }

    public bool IsPinnedFilter
    {
        get => Filter == RecentFilter.Pinned;
        set { if (value) Filter = RecentFilter.Pinned; }
    }

    /// <summary>The first two path cards.</summary>
    public System.Collections.Generic.IEnumerable<StartCardViewModel> BlankCards =>
        Cards.Take(2);

    public bool IsEmpty => Entries.Count == 0;

    /// <summary>What an empty list says depends on why it is empty.</summary>
    public string EmptyText =>
        Search.Trim().Length > 0 ? "No files match your search."
        : Filter == RecentFilter.Pinned ? "Nothing pinned yet. Right-click a file and choose Pin."
        : "No recent courses — create one above or Open…";

    // ---- New-course gallery (the New ribbon tab) ----------------------

    /// <summary>The built-in template tiles of the start gallery.</summary>
    public ObservableCollection<TemplateTileViewModel> BuiltInTiles
    {
        // Reading Gallery forces the lazy hookup and first SyncTiles, so the collection is filled
        // before a binding reads it.
        get { _ = Gallery; return _builtInTiles; }
    }

    public ObservableCollection<TemplateTileViewModel> MyTiles
    {
        get { _ = Gallery; return _myTiles; }
    }

    /// <summary>
    /// Reads the backing list directly, so before the gallery loads this is true.
    /// </summary>
    public bool HasNoMyTemplates => _myTiles.Count == 0;
    public bool NoTemplateMatches => _builtInTiles.Count == 0 && _myTiles.Count == 0;

    private readonly ObservableCollection<TemplateTileViewModel> _builtInTiles = new();
    private readonly ObservableCollection<TemplateTileViewModel> _myTiles = new();

    public TemplateGalleryViewModel Gallery
    {
        get
        {
            if (_gallery is null)
            {
                _gallery = _main.StartGallery;
                // Any change to the gallery's tiles re-partitions both collections.
                _gallery.Tiles.CollectionChanged += (_, _) => SyncTiles();
                // A created project closes the preview.
                _gallery.ProjectCreated += (_, _) => IsPreviewOpen = false;
                SyncTiles();
            }

            return _gallery;
        }
    }

    /// <summary>
    /// Rebuilds both tile collections from the gallery. Blank tiles are skipped, built-in sources
    /// go to _builtInTiles and every other source goes to _myTiles.
    /// </summary>
    private void SyncTiles()
    {
        _builtInTiles.Clear();
        _myTiles.Clear();
        // The null-forgiving operator holds because SyncTiles runs only after _gallery has been
        // assigned.
        foreach (var tile in _gallery!.Tiles.Where(t => !t.IsBlank))
        {
            if (tile.Entry.Source == TemplateSource.BuiltIn) _builtInTiles.Add(tile);
            else _myTiles.Add(tile);
        }

        // These flags are computed, so they are raised by hand after each re-partition.
        OnPropertyChanged(nameof(HasNoMyTemplates));
        OnPropertyChanged(nameof(NoTemplateMatches));
    }

    /// <summary>Loads a tile's thumbnail through the gallery.</summary>
    public Task LoadThumbnailAsync(TemplateTileViewModel tile) =>
        tile.EnsureThumbnailAsync(Gallery);

    /// <summary>Set while the preview for <see cref="TemplateGalleryViewModel.Selected"/> is on screen.</summary>
    [ObservableProperty] private bool _isPreviewOpen;

    partial void OnSectionChanged(StartSection value)
    {
        if (value == StartSection.New) _ = Gallery;
        if (value != StartSection.New) IsPreviewOpen = false;
    }

    partial void OnFilterChanged(RecentFilter value) => Refresh();

    partial void OnSearchChanged(string value) => Refresh();

    [RelayCommand]
    private void OpenPreview(TemplateTileViewModel? tile)
    {
        if (tile is null) return;
        // The selection is set before the preview opens, so the preview shows this tile.
        Gallery.Selected = tile;
        IsPreviewOpen = true;
    }

    [RelayCommand]
    private void ClosePreview()
    {
        IsPreviewOpen = false;
        Gallery.Selected = null;
    }

    [RelayCommand]
    private void CreateFromPreview()
    {
        // Runs the gallery's create command only when it can execute; otherwise nothing happens.
        if (Gallery.CreateCommand.CanExecute(null)) Gallery.CreateCommand.Execute(null);
    }

    [RelayCommand]
    private void CreateFromTemplate(TemplateTileViewModel? tile)
    {
        if (tile is null) return;
        // Selecting first lets the gallery's create command act on this tile, the same path as
        // creating from the preview.
        Gallery.Selected = tile;
        CreateFromPreview();
    }

    [RelayCommand]
    private void ImportTemplate() => Gallery.ImportCommand.Execute(null);

    /// <summary>Opens the template library folder in Explorer, creating it first.</summary>
    [RelayCommand]
    private void OpenTemplateFolder()
    {
        try
        {
            // Creating the folder first means Explorer opens an existing folder.
            System.IO.Directory.CreateDirectory(_main.TemplateLibrary.Root);
            // The path is quoted so a root containing spaces reaches Explorer as one argument.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                "explorer.exe", $"\"{_main.TemplateLibrary.Root}\"") { UseShellExecute = true });
        }
        // Win32 and InvalidOperation are what a missing/locked explorer can throw.
        catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException
            or System.ComponentModel.Win32Exception or InvalidOperationException) { }
    }

    public void Refresh()
    {
        var now = _now();
        // Pinned shows only pinned paths; Recent shows the recent list, with each entry's pinned
        // state looked up.
        var source = Filter == RecentFilter.Pinned
            ? _settings.Current.PinnedFiles
            : _settings.Current.RecentFiles;

        // For example, "intro  safety" becomes ["intro", "safety"], and an entry must contain both
        // words.
        var tokens = Search.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        Entries.Clear();
        // Iterates a copy, so a settings change during the loop cannot break enumeration.
        foreach (var path in source.ToList())
        {
            var exists = _exists(path);
            // The modified time is queried only for files that exist; missing files get null and
            // Exists false.
            var entry = new RecentEntryViewModel(path, exists ? _modified(path) : null, exists,
                _settings.IsPinned(path), now);

            // Every term must appear, case-insensitively, across name and folder.
            if (tokens.Length > 0)
            {
                // For "Intro.nrc" in "C:\Courses" the text searched is "intro.nrc c:\courses", and
                // each token is lowered before the match.
                var hay = (entry.Name + " " + entry.Location).ToLowerInvariant();
                if (!tokens.All(w => hay.Contains(w.ToLowerInvariant()))) continue;
            }

            Entries.Add(entry);
        }

        // The empty state and its message depend on the new list, so both are re-raised here.
        OnPropertyChanged(nameof(IsEmpty));
        OnPropertyChanged(nameof(EmptyText));
        OnPropertyChanged(nameof(HasRecentFiles));
    }

    /// <summary>True when any recent or pinned file is known.</summary>
    public bool HasRecentFiles =>
        _settings.Current.RecentFiles.Count > 0 || _settings.Current.PinnedFiles.Count > 0;

    [RelayCommand]
    private void ShowSection(StartSection section) => Section = section;

    [RelayCommand]
    private void MoreTemplates() => Section = StartSection.New;

    [RelayCommand]
    private async Task ActivateCard(StartCardViewModel? card)
    {
        if (card is null) return;

        switch (card.Kind)
        {
            // Blank and Responsive wait for the main view model's async commands; every other kind
            // runs the demo command synchronously.
            case StartCardKind.Blank: await _main.StartNewCommand.ExecuteAsync(null); break;
            case StartCardKind.Responsive: await _main.StartResponsiveCommand.ExecuteAsync(null); break;
            default: _main.StartDemoCommand.Execute(null); break;
        }
    }

    [RelayCommand]
    private Task Browse() => _main.StartOpenCommand.ExecuteAsync(null);

    [RelayCommand]
    private async Task OpenEntry(RecentEntryViewModel? entry)
    {
        if (entry is null) return;
        // A file that no longer exists is removed from the recents instead of opened.
        if (!entry.Exists)
        {
            Remove(entry);
            return;
        }

        await _main.StartRecentCommand.ExecuteAsync(entry.Path);
        // Refreshes so the list reflects any change the open made.
        Refresh();
    }

    [RelayCommand]
    private void TogglePin(RecentEntryViewModel? entry)
    {
        if (entry is null) return;
        // Flips the current pinned state stored in settings, not the entry's own copy.
        _settings.SetPinned(entry.Path, !_settings.IsPinned(entry.Path));
        Refresh();
    }

    [RelayCommand]
    private void Remove(RecentEntryViewModel? entry)
    {
        if (entry is null) return;
        _settings.RemoveRecent(entry.Path);
        Refresh();
    }

    [RelayCommand]
    private void OpenLocation(RecentEntryViewModel? entry)
    {
        // Only existing files are revealed; a null or missing entry does nothing.
        if (entry != null && entry.Exists) _reveal(entry.Path);
    }

    [RelayCommand]
    private void ShowAbout() => _main.ShowAboutCommand.Execute(null);

    private static void RevealInExplorer(string path)
    {
        try
        {
            // The /select switch opens the containing folder with the file highlighted.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                "explorer.exe", $"/select,\"{path}\"") { UseShellExecute = true });
        }
        catch (System.ComponentModel.Win32Exception) { }
        catch (InvalidOperationException) { }
    }
}
