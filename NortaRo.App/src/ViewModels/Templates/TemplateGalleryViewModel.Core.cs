/*
 * Backs a template picker that lists entries from a TemplateLibrary and filters them by tab,
 * category and search words into Tiles. It loads the selected entry's package into Variants,
 * Samples and LayoutThumbs, renders previews asynchronously and builds a Project from the package.
 * Control flows in one direction: a change to tab, category, search or sort reruns ApplyFilter,
 * which sets Selected. The Selected change runs LoadSelection, which resets the derived state and
 * starts RefreshPreviewAsync. Preview renders share a version counter so that only the newest one
 * applies its results. Settings, dialogs and thumbnails may be null; the code skips the work that
 * needs them.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.Core.Model;
using NortaRo.Core.IO;
using NortaRo.Core.Templates;
using NortaRo.Wpf.Rendering;
using System.Windows.Media;

namespace NortaRo.App.ViewModels.Templates;

public sealed partial class TemplateGalleryViewModel : ObservableObject
{
    private readonly SettingsService _settings;
    private readonly IDialogService _dialogs;
    /// <summary>
    /// Incremented each time a preview render starts; a render writes its images only while the
    /// number it captured is still current.
    /// </summary>
    private int _previewVersion;
    /// <summary>
    /// When false, the last tab is neither restored from settings nor saved back to them.
    /// </summary>
    private readonly bool _rememberTab;

    [ObservableProperty] private bool _showClose;
    public event EventHandler? CloseRequested;
    [RelayCommand] private void Close() => CloseRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// When the previous selection is filtered out, true picks the first tile and false leaves
    /// Selected null.
    /// </summary>
    public bool AutoSelectFirst { get; set; } = true;
    public TemplateLibrary Library { get; }
    /// <summary>Null in headless contexts; no previews are rendered then.</summary>
    public TemplateThumbnailService? Thumbnails { get; }

    public TemplateGalleryViewModel(TemplateLibrary library,
        TemplateThumbnailService? thumbnails = null,
        SettingsService? settings = null,
        IDialogService? dialogs = null,
        bool rememberTab = true, bool autoSelectFirst = true)
    {
        Library = library;
        Thumbnails = thumbnails;
        _settings = settings;
        _dialogs = dialogs;
        _rememberTab = rememberTab;
        AutoSelectFirst = autoSelectFirst;
        // Writing the backing field instead of SelectedTab skips OnSelectedTabChanged, so nothing
        // is saved and no filter runs before _all is loaded. A saved "All" or an unparsable value
        // leaves the field at its default.
        if (rememberTab && settings is not null
            && Enum.TryParse(settings.Current.TemplateGalleryLastTab, out GalleryTab lastTab)
            && lastTab != GalleryTab.All)
            _selectedTab = lastTab;
        else if (!rememberTab) _selectedTab = GalleryTab.All;
        // Loads the listing and picks the first selection, which in turn loads that template's
        // package.
        Refresh();
    }

    // ---- tabs and filters ------------------------------------------------
    [ObservableProperty] private GalleryTab _selectedTab;
    /// <summary>
    /// "All" is always the first category. Filtered treats it as no category filter.
    /// </summary>
    public ObservableCollection<string> Categories { get; } = new() { "All" };
    [ObservableProperty] private string _selectedCategory = "All";
    [ObservableProperty] private string _search = "";
    [ObservableProperty] private bool _sortByRecent;
    public ObservableCollection<TemplateTileViewModel> Tiles { get; } = new();
    [ObservableProperty] private TemplateTileViewModel? _selected;

    /// <summary>
    /// The last full listing from Library.List. Filtering works on it, and RefreshIfChanged
    /// compares new listings against it.
    /// </summary>
    private IReadOnlyList<TemplateEntry> _all = Array.Empty<TemplateEntry>();

    partial void OnSelectedTabChanged(GalleryTab value)
    {
        // The tab is saved only when settings exist and remembering is on; the save does not block
        // the UI thread.
        if (_settings is not null && _rememberTab)
        {
            _settings.Current.TemplateGalleryLastTab = value.ToString();
            _settings.SaveInBackground();
        }
        ApplyFilter();
        // EmptyText depends only on the tab, so it has to be raised here.
        OnPropertyChanged(nameof(EmptyText));
    }

    partial void OnSelectedCategoryChanged(string value) => ApplyFilter();
    partial void OnSearchChanged(string value) => ApplyFilter();
    partial void OnSortByRecentChanged(bool value) => ApplyFilter();

    /// <summary>Re-scan the folders and keep the current selection if it
    /// still exists.</summary>
    public void Refresh()
    {
        _all = Library.List();
        // Categories are merged case-insensitively, and Distinct keeps the first casing it sees.
        // "Math" and "math" appear once, sorted by current culture.
        var cats = _all.SelectMany(e => e.Categories).Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(c => c, StringComparer.CurrentCultureIgnoreCase).ToList();
        Categories.Clear();
        Categories.Add("All");
        foreach (var c in cats) Categories.Add(c);
        // Setting the category already reruns ApplyFilter through its change hook. The call below
        // covers the case where the category survived the rescan.
        if (!Categories.Contains(SelectedCategory)) SelectedCategory = "All";
        ApplyFilter();
    }

    /// <summary>Refresh only when the template listing changed on disk, so
    /// newly saved or deleted templates show without reopening.</summary>
    public bool RefreshIfChanged()
    {
        var current = Library.List();
        // Compares the listings as ordered tuples, so any change in count, order, path,
        // modification time or load error counts as a change.
        if (current.Select(e => (e.Id, e.Path, e.Modified, e.Error))
            .SequenceEqual(_all.Select(e => (e.Id, e.Path, e.Modified, e.Error))))
            return false;
        Refresh();
        return true;
    }

    /// <summary>
    /// Featured needs both a built-in source and the Featured flag. The default arm serves the
    /// Imported tab and any other tab value.
    /// </summary>
    private bool OnTab(TemplateEntry e) => SelectedTab switch
    {
        GalleryTab.Featured => e.Source == TemplateSource.BuiltIn && e.Featured,
        GalleryTab.BuiltIn => e.Source == TemplateSource.BuiltIn,
        GalleryTab.All => true,
        GalleryTab.Personal => e.Source == TemplateSource.Personal,
        _ => e.Source == TemplateSource.Imported
    };

    public IReadOnlyList<TemplateEntry> Filtered()
    {
        // An empty search yields no words, and All over no words is true, so every entry passes
        // the search step.
        var words = Search.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        IEnumerable<TemplateEntry> q = _all.Where(OnTab)
            .Where(e => SelectedCategory == "All"
                        || e.Categories.Contains(SelectedCategory, StringComparer.OrdinalIgnoreCase))
            .Where(e =>
            {
                // Each word must occur somewhere in the lowercased text built from these fields.
                // For example, "blue quiz" matches a template named "Quiz Blue".
                var hay = (e.Name + " " + e.Description + " " + string.Join(" ", e.Tags) + " "
                           + string.Join(" ", e.Categories) + " " + e.Author).ToLowerInvariant();
                return words.All(w => hay.Contains(w.ToLowerInvariant()));
            });

        // Recent keys are the Id for built-ins and the Path for other sources, the same keys that
        // Create records.
        var recents = _settings?.Current.RecentTemplates ?? new List<string>();
        q = SortByRecent
            ? q.OrderBy(e =>
                {
                    // Entries sort by their position in the recent list. Entries missing from it
                    // get int.MaxValue, so they come last and are ordered by name.
                    var i = recents.FindIndex(r => r == (e.Source == TemplateSource.BuiltIn ? e.Id : e.Path));
                    return i < 0 ? int.MaxValue : i;
                })
               .ThenBy(e => e.Name, StringComparer.CurrentCultureIgnoreCase)
            : q.OrderBy(e => e.Name, StringComparer.CurrentCultureIgnoreCase);

        // OrderByDescending is a stable sort. On the All and BuiltIn tabs it moves only
        // "builtin-blank" to the front and keeps the order of the rest.
        return q.OrderByDescending(e => e.Id == "builtin-blank" && SelectedTab is GalleryTab.All or GalleryTab.BuiltIn).ToList();
    }

    private void ApplyFilter()
    {
        // Preserve the selection across filter/sort rebuilds when the
        // entry is still present; fall back to the first tile only
        // when the previous selection disappears (or none was set).
        var kept = Selected;
        // The selection is kept by Id because Refresh builds new entries, so reference equality
        // would lose it.
        var keep = kept?.Entry.Id;
        Tiles.Clear();
        // The selected tile is reused while its entry is unchanged, so re-filtering does not
        // fire a selection change that reloads the template and resets its choices.
        foreach (var e in Filtered()) Tiles.Add(kept?.Entry == e ? kept : new TemplateTileViewModel(e));
        // Selection is matched by Id, because a rescan creates new tile objects.
        Selected = Tiles.FirstOrDefault(t => t.Entry.Id == keep) ?? (AutoSelectFirst ? Tiles.FirstOrDefault() : null);
    }

    // ---- the selected template ------------------------------------------
    public TemplatePackage? Package { get; private set; }
    public TemplateReport? Report { get; private set; }
    /// <summary>
    /// These computed properties have no backing fields. LoadSelection raises their change
    /// notifications after every load.
    /// </summary>
    public string Title => Selected?.Name ?? "";
    public string Description => Package?.Manifest.Description ?? Selected?.Entry.Description ?? "";
    public string Credits => Package is null ? ""
        : string.Join("  ·  ", new[] { Package.Manifest.Author, Package.Manifest.License }
            .Where(x => !string.IsNullOrWhiteSpace(x)));
    /// <summary>
    /// Only layouts in Responsive mode are counted across all masters. Samples and variants are
    /// counted in full.
    /// </summary>
    public string Counts => Package is null ? ""
        : $"{Package.AllLayouts().Count(l => l.Mode == SlideLayoutMode.Responsive)} responsive layouts  ·  "
          + $"{Package.Samples.Count} sample slides  ·  {Package.Variants.Count} variants";
    public string Requires => Package is null ? "" : $"Requires NortaRo {Package.Manifest.MinAppVersion}";
    /// <summary>
    /// Also the CanExecute of CreateCommand. Any change to Package or Report must be followed by
    /// NotifyCanExecuteChanged.
    /// </summary>
    public bool CanCreate => Package is not null && Report is { IsValid: true };
    /// <summary>
    /// Gates DeleteSelected, so built-in templates cannot be deleted from here.
    /// </summary>
    public bool IsUserTemplate => Selected?.Entry.Source is TemplateSource.Personal or TemplateSource.Imported;
    public string EmptyText => SelectedTab switch
    {
        GalleryTab.Personal => "No personal templates yet. Use Design > Save as Template to make one.",
        GalleryTab.Imported => "No imported templates. Drop a .cftemplate file here or use Import.",
        _ => "No templates match."
    };

    /// <summary>
    /// Changing the variant, breakpoint or sample index each starts a fresh preview render.
    /// </summary>
    [ObservableProperty] private VariantTileViewModel? _selectedVariant;
    [ObservableProperty] private Breakpoint _previewBreakpoint;
    [ObservableProperty] private int _sampleIndex;
    public ObservableCollection<VariantTileViewModel> Variants { get; } = new();
    public ObservableCollection<PreviewThumbViewModel> Samples { get; } = new();
    public ObservableCollection<PreviewThumbViewModel> LayoutThumbs { get; } = new();
    public ObservableCollection<string> Warnings { get; } = new();
    [ObservableProperty] private ImageSource? _preview;

    partial void OnSelectedChanged(TemplateTileViewModel? value)
    {
        // Blank templates default to no sample slides and others to including them. A null
        // selection leaves the user's choice as it is.
        if (value is not null) IncludeSamples = !value.IsBlank;
        LoadSelection();
    }

    partial void OnSelectedVariantChanged(VariantTileViewModel? value) => RefreshPreviewAsync();
    partial void OnPreviewBreakpointChanged(Breakpoint value) => RefreshPreviewAsync();
    partial void OnSampleIndexChanged(int value) => RefreshPreviewAsync();

    private void LoadSelection()
    {
        // State is cleared before loading, so a failed load leaves empty collections with only
        // Error set.
        Package = null;
        Report = null;
        Error = null;
        Variants.Clear();
        Samples.Clear();
        LayoutThumbs.Clear();
        Warnings.Clear();
        Preview = null;
        if (Selected is { } t)
        {
            try
            {
                var read = Library.Load(t.Entry, null);
                Package = read.Package;
                Report = read.Report;
                foreach (var v in Package.Variants) Variants.Add(new VariantTileViewModel(v));
                // Prefers the manifest's default variant and otherwise the first one. The
                // assignment starts a preview render that the later renders supersede.
                SelectedVariant = Variants.FirstOrDefault(v => v.Variant.Id == Package.Manifest.DefaultVariantId)
                                  ?? Variants.FirstOrDefault();
                for (var i = 0; i < Package.Samples.Count; i++)
                    Samples.Add(new PreviewThumbViewModel
                    {
                        Name = Package.Samples[i].Slide.Name,
                        Kind = Package.Samples[i].Kind,
                        Index = i
                    });
                // Only the first Content master supplies the layout thumbnails.
                var master = Package.Masters.FirstOrDefault(m => m.Kind == MasterKind.Content);
                if (master is not null)
                    foreach (var l in master.Layouts)
                        LayoutThumbs.Add(new PreviewThumbViewModel
                        {
                            Name = l.Name,
                            Kind = LayoutTypeKeys.Find(l.TypeKey)?.Group ?? "Custom",
                            TypeKey = l.TypeKey
                        });
                // Errors are listed before warnings in one list.
                foreach (var w in Report.Errors.Concat(Report.Warnings)) Warnings.Add(w);
                // When SampleIndex is already 0 this raises no change. The explicit render below
                // still covers that case.
                SampleIndex = 0;
            }
            catch (Exception ex) when (ex is TemplateFormatException or IOException or UnauthorizedAccessException)
            {
                Error = ex.Message;
            }
        }
        // Computed properties are notified by name because nothing else raises them.
        foreach (var p in new[] { nameof(Title), nameof(Description), nameof(Credits), nameof(Counts),
                     nameof(Requires), nameof(CanCreate), nameof(IsUserTemplate), nameof(Package) })
            OnPropertyChanged(p);
        // Keeps the Create button in step with CanCreate.
        CreateCommand.NotifyCanExecuteChanged();
        _ = RefreshPreviewAsync();
    }

    public async Task RefreshPreviewAsync()
    {
        // Without a renderer or a package this does nothing, and Preview stays null as
        // LoadSelection left it.
        if (Thumbnails is null || Package is null) return;
        var version = ++_previewVersion;
        // The package, variant and breakpoint are captured up front, so later changes cannot mix
        // into this render.
        var pkg = Package;
        var variant = SelectedVariant?.Variant;
        var bp = PreviewBreakpoint;
        try
        {
            // Smartphone renders portrait at 270×480 (9:16), Tablet at 480×360 (4:3), and any
            // other breakpoint at 640×360 (16:9).
            var (pw, ph) = bp switch
            {
                Breakpoint.Smartphone => (270, 480),
                Breakpoint.Tablet => (480, 360),
                _ => (640, 360)
            };
            ImageSource? img = null;
            // A package without samples sets Preview to null but still renders the variant tiles.
            if (pkg.Samples.Count > 0)
                img = await Thumbnails.SampleAsync(pkg, variant,
                    Math.Clamp(SampleIndex, 0, pkg.Samples.Count - 1), bp, pw, ph,
                    viewport: bp == Breakpoint.Desktop ? 960 : null);
            // A newer render started while this one awaited, so its image is discarded.
            if (version != _previewVersion) return;
            Preview = img;
            // Iterates a snapshot because LoadSelection may clear Variants during an await. The
            // version check then stops the loop.
            foreach (var v in Variants.ToList())
            {
                var thumb = await Thumbnails.TileAsync(pkg, v.Variant, 120, 68);
                if (version != _previewVersion) return;
                v.Thumbnail = thumb;
            }
        }
        catch (Exception ex) when (ex is InvalidOperationException or IOException) { }
    }

    /// <summary>Lazily renders one sample or layout tile when it scrolls into
    /// view. Pixel sizes follow the preview breakpoint so phone layouts keep
    /// their own aspect.</summary>
    public async Task LoadThumbAsync(PreviewThumbViewModel item)
    {
        // An item that already holds a thumbnail is not rendered again.
        if (Thumbnails is null || Package is null || item.Thumbnail is not null) return;
        var variant = SelectedVariant?.Variant;
        try
        {
            var bp = PreviewBreakpoint;
            // Phone thumbnails are portrait at 54×96 and all others are 128×72.
            var (tw, th) = bp == Breakpoint.Smartphone ? (54, 96) : (128, 72);
            // Sample thumbnails carry their sample index. A negative index is rendered as a layout
            // by TypeKey, falling back to "blank".
            item.Thumbnail = item.Index >= 0
                ? await Thumbnails.SampleAsync(Package, variant, item.Index, bp, tw, th,
                    viewport: bp == Breakpoint.Desktop ? 800 : null)
                : await Thumbnails.LayoutAsync(Package, variant, item.TypeKey ?? "blank", bp, tw, th);
        }
        catch (Exception ex) when (ex is InvalidOperationException or IOException or ArgumentException) { }
    }

    // ---- create ----------------------------------------------------------
    [ObservableProperty] private string _projectTitle = "Untitled Course";
    /// <summary>
    /// OnSelectedChanged resets this whenever a non-null tile is selected.
    /// </summary>
    [ObservableProperty] private bool _includeSamples = true;
    [ObservableProperty] private bool _includeFeedback = true;
    /// <summary>
    /// Set when loading the selected package fails and cleared by every new selection.
    /// </summary>
    [ObservableProperty] private string? _error;
    /// <summary>Asset store of the last created project; null when the
    /// template has no assets.</summary>
    public IAssetStore? LastStore { get; private set; }

    /// <summary>
    /// Built fresh on each read. A blank title becomes "Untitled Course"; any other title is
    /// trimmed.
    /// </summary>
    public CreateProjectOptions Options => new()
    {
        Variant = SelectedVariant?.Variant,
        IncludeSamples = IncludeSamples,
        IncludeFeedbackMaster = IncludeFeedback,
        Title = string.IsNullOrWhiteSpace(ProjectTitle) ? "Untitled Course" : ProjectTitle.Trim()
    };

    public event EventHandler<Project>? ProjectCreated;

    [RelayCommand(CanExecute = nameof(CanCreate))]
    private void Create()
    {
        if (Package is null) return;
        // A new asset store is made only when the package has assets. LastStore is replaced on
        // every create.
        LastStore = Package.Assets.Count > 0 ? new FileAssetStore() : null;
        var project = TemplateService.CreateProject(Package, Options, LastStore);
        if (Selected is { } s)
            _settings?.AddRecentTemplate(s.Entry.Source == TemplateSource.BuiltIn ? s.Entry.Id : s.Entry.Path ?? s.Entry.Id);
        ProjectCreated?.Invoke(this, project);
    }

    // ---- personal templates -----------------------------------------------

    /// <summary>Install a template from disk and select it; reports failures
    /// to the user and returns false instead of throwing.</summary>
    public bool Install(string path)
    {
        try
        {
            // Refresh below picks up the newly installed entry.
            var e = Library.Install(path, true);
            Refresh();
            // Switches to the Imported tab unless All is shown, so the new entry is visible. The
            // setter reruns the filter.
            if (SelectedTab != GalleryTab.All) SelectedTab = GalleryTab.Imported;
            // The new tile is found by path, with the first tile as a fallback.
            Selected = Tiles.FirstOrDefault(t => t.Entry.Path == e.Path) ?? Tiles.FirstOrDefault();
            return true;
        }
        catch (Exception ex) when (ex is TemplateFormatException or IOException or UnauthorizedAccessException)
        {
            // Failures go to a dialog when one exists. Without one the method just returns false.
            _dialogs?.ShowError("The template could not be installed: " + ex.Message, "Import Template");
            return false;
        }
    }

    [RelayCommand]
    private void Import()
    {
        // Without a dialog service the path is null and nothing is imported.
        var path = _dialogs?.ShowOpenFile("NortaRo template (*.cftemplate)|*.cftemplate", "Import Template");
        if (path is not null) Install(path);
    }

    [RelayCommand]
    private void DeleteSelected()
    {
        // Only personal or imported templates can be deleted.
        if (Selected is not { } t || !IsUserTemplate) return;
        // A missing dialog service yields null, which is not true, so nothing is deleted without a
        // confirmation.
        if (_dialogs?.AskYesNo($"Delete the template '{t.Name}'?", "Delete Template") != true) return;
        // After the rescan the deleted tile is gone, so ApplyFilter falls back to the first tile
        // or to null.
        try { Library.Delete(t.Entry); Refresh(); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { _dialogs?.ShowError(ex.Message); }
    }

    [RelayCommand]
    private void ExportSelected()
    {
        if (Selected is not { } t) return;
        // The suggested file name is the template name with the .cftemplate extension. A cancelled
        // dialog or no dialog service returns null.
        var path = _dialogs?.ShowSaveFile("NortaRo template (*.cftemplate)|*.cftemplate", t.Name + ".cftemplate", "Export Template");
        if (path is null) return;
        try { Library.Export(t.Entry, path); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or TemplateFormatException)
        { _dialogs?.ShowError(ex.Message); }
    }

    [RelayCommand]
    private void SetBreakpoint(string? name)
    {
        // Names that do not parse as a Breakpoint leave the current breakpoint unchanged.
        if (Enum.TryParse<Breakpoint>(name, out var bp)) PreviewBreakpoint = bp;
    }

    /// <summary>Step the variant tile; the selection change drives the preview.</summary>
    public void StepVariant(int delta)
    {
        if (Variants.Count == 0) return;
        var i = SelectedVariant is null ? 0 : Variants.IndexOf(SelectedVariant);
        // Wraps around in both directions. With three variants, index 0 and delta -1 give (0 - 1 +
        // 3) % 3 = 2, the last one.
        SelectedVariant = Variants[(i + delta + Variants.Count) % Variants.Count];
    }
}
