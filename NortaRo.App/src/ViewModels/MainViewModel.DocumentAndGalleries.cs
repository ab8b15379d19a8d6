/*
 * Opens, recovers, swaps and closes the project the editor works on, and holds the ribbon's fixed
 * option lists and editor toggles. OpenPathAsync and OpenRecoveredAsync load a ProjectDocument
 * through the busy service and hand it to SetDocument. SetDocument disposes the previous
 * DocumentViewModel, wraps the new one, and subscribes this view model to its property, model,
 * selection, notes and undo events. It also clears the issue caches and schedules a fresh issue
 * pass. CloseProject reverses the document-level part of that and clears the static providers on
 * ColorPickerState and ThemeFontNameConverter. The remaining members are observable settings and
 * lists built when the view model is constructed.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text.Json;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.App.Services.Busy;
using NortaRo.App.Services.Media;
using NortaRo.App.Services.Imaging;
using NortaRo.App.ViewModels.Content;
using NortaRo.App.Views;
using NortaRo.Core;
using NortaRo.Core.Animation;
using NortaRo.Core.Diagrams;
using NortaRo.Core.Media.Imaging;
using NortaRo.Core.Integrity;
using NortaRo.Core.IO;
using NortaRo.Core.IO.Parts;
using NortaRo.Core.Model;
using NortaRo.Core.Models3D;
using NortaRo.Core.Packaging;
using NortaRo.Core.Responsive;
using NortaRo.Core.Samples;
using NortaRo.Core.Tools;
using NortaRo.Core.Validation;
using NortaRo.Core.Versioning;
using NortaRo.Publish;
using NortaRo.Wpf.Controls;
using Microsoft.Extensions.Logging;

namespace NortaRo.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    /// <summary>The shared photo/image pipeline.</summary>
    public ImagingServices Imaging => _imaging ?? ImagingServices.Current;

    /// <summary>
    /// Stores the injected services. Media and imaging may be null, in which case the Media and
    /// Imaging properties fall back to each pipeline's Current instance. The dark-theme flag is
    /// seeded from the saved settings. PublishViewModel is given the same dialog service directly
    /// as an argument.
    /// </summary>
    public MainViewModel(IDialogService dialogs, ILogger<MainViewModel> log, IPublisher publisher,
        SettingsService settings, MediaServices? media = null, ImagingServices? imaging = null)
    {
        _publisher = publisher;
        _settings = settings;
        _media = media;
        _imaging = imaging;
        _isDarkTheme = settings.Current.DarkTheme;

        Publish = new PublishViewModel(this, publisher, dialogs, settings);
        _dialogs = dialogs;
        _log = log;
    }

    /// <summary>The shared audio/video pipeline (falls back to the process default).</summary>
    public MediaServices Media => _media ?? MediaServices.Current;

    // ---- document ----

    public bool HasDocument => Document is not null;

    /// <summary>
    /// The start screen shows whenever no document is open, or when the start page is toggled on
    /// over an open one. IsEditorVisible is always its exact opposite.
    /// </summary>
    public bool IsStartScreenVisible => Document is null || IsStartPageVisible;
    public bool IsEditorVisible => !IsStartScreenVisible;

    public string WindowTitle
    {
        get
        {
            // With a caption of "Lesson 1" the title reads "Lesson 1 — NortaRo". With no document
            // it is just the product name.
            return Document is null
                ? "NortaRo"
                : Document.Caption + " — NortaRo";
        }
    }

    public IReadOnlyList<ObjectKinds.KindInfo> ObjectKindList => ObjectKinds.All;

    public IReadOnlyList<(string, string)> ContainerPresetList => ContainerPresets.All;

    /// <summary>
    /// The demo goes straight to SetDocument without the busy service, and does not touch the
    /// recent-files list or the repair report.
    /// </summary>
    public void LoadDemo()
    {
        // The cast selects the string? constructor, so the store has no folder behind it. The
        // showcase sample fills this store, and the document is created over the same instance.
        var assets = new FileAssetStore((string?)null);
        SetDocument(ProjectDocument.FromProject(SampleProjects.CreateShowcase(assets), assets));
        StatusText = "Demo project loaded";
    }

    /// <summary>
    /// The flow is: set IsBusy, load through a cancellable busy operation, then run the post-open
    /// steps. Those steps update the status, add the path to the recent files, report repairs,
    /// offer to relink missing media and check fonts. A cancellation only changes the status text.
    /// The finally block clears IsBusy on every path, including exceptions that are not caught
    /// here.
    /// </summary>
    public async Task OpenPathAsync(string path)
    {
        IsBusy = true;
        StatusText = "Opening " + path + "…";
        try
        {
            // SetDocument runs inside the busy callback, so the editor has already switched to the
            // new project before the recent list and the repair report are updated below.
            var doc = await Busy.RunAsync<ProjectDocument>("Opening " + Path.GetFileNameWithoutExtension(path) + "…",
                async (_, ct) =>
                {
                    // The load options carry up to two autosave copies as recovery sources. The
                    // busy service's token lets the user cancel mid-load.
                    var opened = await ProjectDocument.OpenAsync(path, LoadOptionsFor(path), ct);
                    SetDocument(opened);
                    return opened;
                },
                new BusyOptions { CanCancel = true });
            StatusText = "Opened " + doc.DisplayName;
            _settings.AddRecent(path);
            OnPropertyChanged(nameof(RecentFiles));
            // ReportRepairs may overwrite the status text set two lines above with a
            // repaired-parts message.
            ReportRepairs(doc);
            OfferRelinkIfMediaMissing();
            CheckMissingFonts();
        }
        catch (OperationCanceledException)
        {
            StatusText = "Open cancelled";
        }
        catch (Exception ex) when (ex is ProjectFormatException or IOException or UnauthorizedAccessException
                                       or InvalidDataException or JsonException or ArgumentException or NotSupportedException)
        {
            // Only the listed format, IO, access, parse and argument failures reach here. Any
            // other exception type propagates to the caller, after the finally block has reset
            // IsBusy.
            _log.LogError(ex, "Failed to open {Path}", path);
            _dialogs.ShowError("Could not open the project:\n" + ex.Message, null);
            StatusText = "Open failed";
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>Offers up to two autosaved copies of the file as extra sources for repairing damaged parts.</summary>
    private ProjectLoadOptions LoadOptionsFor(string path)
    {
        // Without an autosave service the list stays empty, and the load gets no extra recovery
        // sources.
        var sources = new List<IPartRecoverySource>();
        if (Autosave is { } autosave)
        {
            // Take(2) keeps only the first two copies, in the order FindCopiesOf yields them.
            foreach (var copy in autosave.FindCopiesOf(path).Take(2))
            {
                // The label shows the save time in local time, using the short "g" date-and-time
                // format. The lambda defers reading the copy until the loader actually asks this
                // source for a part.
                sources.Add(new ProjectRecoverySource($"the autosave copy ({copy.SavedAt.ToLocalTime():g})",
                    () => ProjectFile.LoadProjectOnly(copy.ProjectPath)));
            }
        }
        return new ProjectLoadOptions { ExtraSources = sources };
    }

    /// <summary>
    /// Does nothing for a clean load. Otherwise it logs the repair count, rewrites the status,
    /// shows the report's description in a message box, and refreshes the issue list so the repairs
    /// appear in the Warnings panel.
    /// </summary>
    private void ReportRepairs(ProjectDocument doc)
    {
        if (!doc.LoadReport.HasRepairs)
            return;

        _log.LogWarning("Repaired {Count} part(s) while opening {Path}", doc.LoadReport.Repairs.Count, doc.FilePath);
        StatusText = "Opened " + doc.DisplayName + " - some parts were repaired, see the Warnings panel";
        _dialogs.ShowMessage(doc.LoadReport.Describe(), "Project repaired");
        UpdateIssues();
    }

    /// <summary>
    /// Set from outside the view model. When it is null, opening gets no autosave recovery sources
    /// and document swaps discard nothing.
    /// </summary>
    public AutosaveService? Autosave { get; set; }

    /// <summary>
    /// Returns true once the recovered copy is open and false when opening fails with one of the
    /// caught exception types. The busy call is given null options, so this load offers no cancel.
    /// </summary>
    public async Task<bool> OpenRecoveredAsync(RecoveryItem item)
    {
        try
        {
            // The original file is passed on only if it still exists on disk. Otherwise the
            // recovered document is opened with null as its original.
            var original = item.OriginalPath is { } originalPath && File.Exists(originalPath) ? originalPath : null;
            SetDocument(await Busy.RunAsync<ProjectDocument>("Recovering " + item.Title + "…",
                (_, ct) => ProjectDocument.OpenRecoveredAsync(item.ProjectPath, original, ct), null));
            // The autosave copy is deleted only after SetDocument succeeds. If loading throws, the
            // copy stays on disk so recovery can be tried again.
            AutosaveService.Delete(item);
            StatusText = $"Recovered {item.Title} (autosaved {item.SavedAt.ToLocalTime():g}) - save it to keep the changes";
            return true;
        }
        catch (Exception ex) when (ex is ProjectFormatException or IOException or UnauthorizedAccessException)
        {
            _log.LogError(ex, "Recovery of {Path} failed", item.ProjectPath);
            _dialogs.ShowError("The autosaved copy could not be opened:\n" + ex.Message, null);
            return false;
        }
    }

    /// <summary>
    /// Order matters here. The pending autosave is discarded first. The old document is then
    /// unhooked and disposed before the new wrapper replaces it. Versioning and asset-integrity
    /// hooks are attached before the editor becomes visible.
    /// </summary>
    private void SetDocument(ProjectDocument doc)
    {
        Autosave?.Discard();
        if (Document is not null)
        {
            Document.PropertyChanged -= OnDocumentPropertyChanged;
            Document.Dispose();
        }

        Document = new DocumentViewModel(doc, _dialogs);
        HookVersioning(doc);
        HookAssetIntegrity(doc);
        IsStartPageVisible = false;

        // The document is captured in a local, so the color provider keeps reading this project
        // rather than whatever Document holds when the picker calls it.
        var colorDoc = Document;
        ColorPickerState.ProjectColorsProvider = () => ProjectColors.Collect(colorDoc.Project, 64);

        Document.PropertyChanged += OnDocumentPropertyChanged;
        Document.Layers.PropertiesRequested += OnLayerPropertiesRequested;
        Document.Layers.MultiPropertiesRequested += OnLayersPropertiesRequested;
        Document.Layers.StatusMessage += m => StatusText = m;
        Document.SlideMarksChanged += (_, _) => OnPropertyChanged(nameof(SlidePositionText));
        // Every change on the new undo stack re-evaluates both commands. The explicit calls right
        // after make the buttons reflect the fresh stack immediately.
        doc.Undo.PropertyChanged += (_, _) =>
        {
            UndoCommand.NotifyCanExecuteChanged();
            RedoCommand.NotifyCanExecuteChanged();
        };
        UndoCommand.NotifyCanExecuteChanged();
        RedoCommand.NotifyCanExecuteChanged();
        HookDesign();

        ThemeFontNameConverter.Theme = Document.Project.Theme;
        // The converter's theme is set now and re-read after every model change. The handler reads
        // Document at event time, so it yields null once the project is closed.
        Document.ModelChanged += (_, _) => ThemeFontNameConverter.Theme = Document?.Project.Theme;
        Document.ModelChanged += (_, _) => RaiseContextProperties();
        Document.ModelChanged += OnModelChangedForIssues;

        // All three caches and the issue list are emptied before ScheduleIssues, so results
        // computed for the previous project are not reused for this one.
        _lintCache.Clear();
        _validationCache.Clear();
        _referenceCache.Clear();
        Issues.Clear();
        HasFixableReferences = false;
        ScheduleIssues();

        Document.Selection.Changed += (_, _) => RaiseContextProperties();
        Document.SlideNotesEdited += OnSlideNotesEdited;
        Document.Selection.Changed += OnSelectionChangedForPainter;
        Document.Selection.Changed += OnSelectionChangedForAnimationPainter;
        // Format and animation painters started on the old document are cancelled. The paste
        // command and context read-outs are then re-evaluated against the new selection.
        StopFormatPainter();
        StopAnimationPainter();
        PasteCommand.NotifyCanExecuteChanged();
        RaiseContextProperties();
    }

    /// <summary>
    /// Raises the read-outs computed from the open document when one of its own properties
    /// changes: the caption, the working context (slide, master view, layer) and the device.
    /// </summary>
    private void OnDocumentPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Property names not listed here are ignored. A change of selected or current slide raises
        // seven dependent read-outs together. Device, preview width and breakpoint all route to
        // RaiseDevicePickers.
        switch (e.PropertyName)
        {
            case nameof(DocumentViewModel.Caption):
                OnPropertyChanged(nameof(WindowTitle));
                break;
            case nameof(DocumentViewModel.IsMasterView):
                OnPropertyChanged(nameof(IsMasterView));
                break;
            case nameof(DocumentViewModel.SelectedSlide):
            case nameof(DocumentViewModel.CurrentSlide):
                foreach (var name in new[] { nameof(SlidePositionText), nameof(HasQuestion), nameof(IsStructureAvailable),
                    nameof(StructureTargetText), nameof(CanEditSteps), nameof(HasHiddenObjects), nameof(HasLockedObjects) })
                    OnPropertyChanged(name);
                break;
            case nameof(DocumentViewModel.ActiveLayer):
                OnPropertyChanged(nameof(LayerPropertiesCaption));
                break;
            case nameof(DocumentViewModel.Device):
            case nameof(DocumentViewModel.PreviewWidth):
            case nameof(DocumentViewModel.Breakpoint):
                RaiseDevicePickers();
                break;
        }
    }

    /// <summary>
    /// Ties the Design tab to the document just opened: a gallery hover preview begun on the
    /// previous one is dropped, and each theme step of this one refreshes the theme read-outs.
    /// </summary>
    private void HookDesign()
    {
        // Drops any gallery hover preview that was started on the previous document before the new
        // handler is attached.
        Design.ClearPreview();
        var doc = Document;
        doc.PropertyChanged += (_, e) =>
        {
            // The document read at event time may already be another one.
            if (e.PropertyName != nameof(DocumentViewModel.ThemeRevision) || !ReferenceEquals(Document, doc)) return;
            ThemeFontNameConverter.Theme = doc.Project.Theme;
            OnPropertyChanged(nameof(CurrentTheme));
            OnPropertyChanged(nameof(ThemeText));
        };
    }

    /// <summary>
    /// After a notes edit, tells which text to speech narrations on the slide no longer say what
    /// the notes say; taking the new notes as their words is left to the author.
    /// </summary>
    private void OnSlideNotesEdited(object? sender, Slide slide)
    {
        // When nothing is stale, the status text is left unchanged. One stale narration is named,
        // so "Intro" gives "Intro no longer matches the slide notes". Three give "3 narrations no
        // longer match the slide notes".
        var stale = NortaRo.Core.Media.SpeechNotes.StaleOn(slide);
        if (stale.Count == 0) return;
        StatusText = stale.Count == 1
            ? stale[0].Name + " no longer matches the slide notes"
            : stale.Count + " narrations no longer match the slide notes";
    }

    /// <summary>
    /// Enabled only while HasDocument is true. It returns without changes when there is no document
    /// or when ConfirmCloseAsync answers false.
    /// </summary>
    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task CloseProject()
    {
        if (Document is null || !await ConfirmCloseAsync())
            return;

        Autosave?.Discard();
        Document.PropertyChanged -= OnDocumentPropertyChanged;
        // Document is set to null before Dispose runs, so the closing wrapper is disposed only
        // after the view model has stopped pointing at it.
        var closing = Document;
        Document = null;
        closing.Dispose();

        // Both static hooks are cleared so the color picker and font converter stop reading the
        // closed project.
        ColorPickerState.ProjectColorsProvider = null;
        ThemeFontNameConverter.Theme = null;
        // Turning the start-page flag off still leaves the start screen visible, because
        // IsStartScreenVisible is true whenever Document is null.
        IsStartPageVisible = false;
        IsTemplateGalleryVisible = false;
        SidePane = "";
        StopFormatPainter();
        StopAnimationPainter();
        UndoCommand.NotifyCanExecuteChanged();
        RedoCommand.NotifyCanExecuteChanged();
        PasteCommand.NotifyCanExecuteChanged();
        RaiseContextProperties();
        StatusText = "Ready";
    }

    /// <summary>The shared background-work controller.</summary>
    public IBusyService Busy { get; set; } = BusyService.Shared;

    /// <summary>
    /// Each [ObservableProperty] field generates a public property with change notification, for
    /// example IsZoomToFit from _isZoomToFit. Zoom-to-fit starts on.
    /// </summary>
    [ObservableProperty] private bool _isZoomToFit = true;
    /// <summary>When on, dragging and resizing objects snap to other objects.</summary>
    [ObservableProperty] private bool _snapToObjects = true;

    [ObservableProperty] private bool _showRulers = true;
    [ObservableProperty] private string _pointerText = string.Empty;

    /// <summary>The project's breakpoints, for the responsive-preview menu.</summary>
    public IReadOnlyList<Breakpoint> Breakpoints { get; } = new[] { Breakpoint.Large, Breakpoint.Medium, Breakpoint.Small };

    /// <summary>The diagram templates shown in the gallery flyout.</summary>
    public IReadOnlyList<DiagramTypeItem> DiagramGallery { get; } =
        Enum.GetValues<DiagramType>().Select(t => new DiagramTypeItem(t, DiagramSamples.Name(t))).ToList();

    // ---- clipboard ----

    public EditorClipboard Clipboard { get; } = new();
    private readonly List<UngroupMemory> _ungrouped = new();

    [ObservableProperty] private bool _showGuides = true;
    [ObservableProperty] private double _gridSpacing = 20;

    // ---- review tools ----

    private readonly Dictionary<string, VersionRecorder> _recorders = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// These three caches, along with Issues, are emptied on every SetDocument call before the next
    /// issue pass is scheduled.
    /// </summary>
    private readonly LayoutLintCache _lintCache = new();
    private readonly ValidationCache _validationCache = new();
    private readonly ReferenceCache _referenceCache = new();
    public ObservableCollection<IssueRow> Issues { get; } = new();

    /// <summary>Reads the installed font families.</summary>
    public Func<IEnumerable<string>> InstalledFontFamilies { get; set; } = () => Fonts.SystemFontFamilies.Select(f => f.Source);

    /// <summary>The fonts a project uses that the machine lacks.</summary>
    public IReadOnlyList<FontUsage> MissingFontsFound { get; private set; } = Array.Empty<FontUsage>();

    /// <summary>
    /// Starts with a single "None" choice whose value is null.
    /// </summary>
    private IReadOnlyList<Model3DChoice> _model3dClips = new[] { new Model3DChoice("None", null) };
    public ObservableCollection<Model3DViewItem> Model3DViewItems { get; } = new();

    // The option lists the 3D tab offers.
    public IReadOnlyList<Model3DChoice> Model3DLightingChoices { get; } =
        ModelLightingPresets.All.Select(p => new Model3DChoice(p.Name, p.Kind)).ToList();

    // What a selected 3D object runs when the learner reaches it or clicks it.
    public IReadOnlyList<Model3DChoice> Model3DPlaybackChoices { get; } = new[]
    {
        new Model3DChoice("Play once", ModelClipPlayback.Once),
        new Model3DChoice("Loop", ModelClipPlayback.Loop),
        new Model3DChoice("When clicked", ModelClipPlayback.OnRequest),
    };
    public IReadOnlyList<Model3DChoice> Model3DDirectionChoices { get; } = new[]
    {
        new Model3DChoice("From Bottom", AnimationDirection.FromBottom),
        new Model3DChoice("From Top", AnimationDirection.FromTop),
        new Model3DChoice("From Left", AnimationDirection.FromLeft),
        new Model3DChoice("From Right", AnimationDirection.FromRight),
    };
    /// <summary>
    /// Each intensity tuple provides the label as Item1 and the value as Item2.
    /// </summary>
    public IReadOnlyList<Model3DChoice> Model3DIntensityChoices { get; } =
        Model3DEffects.Intensities.Select(i => new Model3DChoice(i.Item1, i.Item2)).ToList();
    public IReadOnlyList<Model3DChoice> Model3DAxisChoices { get; } = new[]
    {
        new Model3DChoice("Vertical (Y)", ModelAxis.Y),
        new Model3DChoice("Horizontal (X)", ModelAxis.X),
        new Model3DChoice("Facing (Z)", ModelAxis.Z),
    };
    /// <summary>
    /// The effect tuples are read the other way round: Item2 becomes the label and Item1 the value.
    /// </summary>
    public IReadOnlyList<Model3DChoice> Model3DEffectChoices { get; } =
        Model3DService.EffectChoices.Select(c => new Model3DChoice(c.Item2, c.Item1)).ToList();

    /// <summary>The export pipeline.</summary>
    public IProjectPackager Packager { get; set; } = new ProjectPackager();

    /// <summary>The Windows clipboard. A seam so cut / copy / paste can be tested.</summary>
    public ISystemClipboard SystemClipboard { get; set; } = WindowsSystemClipboard.Instance;

    /// <summary>The responsive tester's device widths.</summary>
    public IReadOnlyList<DevicePreset> DevicePresets { get; } = new[]
    {
        new DevicePreset("Desktop (1280)", 1280), new DevicePreset("Laptop (1024)", 1024),
        new DevicePreset("Tablet landscape (1023)", 1023), new DevicePreset("Tablet (820)", 820),
        new DevicePreset("Tablet portrait (768)", 768), new DevicePreset("Phone large (430)", 430),
        new DevicePreset("Phone (390)", 390), new DevicePreset("Phone small (360)", 360),
    };

    /// <summary>The last colors used, for quick reuse on later objects.</summary>
    [ObservableProperty] private string _lastFontColor = "#C00000";
    /// <summary>
    /// These seed the quick-reuse values alongside LastFontColor. Fill and outline start as
    /// @-prefixed values rather than hex colors.
    /// </summary>
    [ObservableProperty] private string _lastHighlight = "#FFFF00";
    [ObservableProperty] private string _lastFill = "@accent1";
    [ObservableProperty] private string _lastOutline = "@text";

    /// <summary>The Format Text ribbon's style names.</summary>
    public IReadOnlyList<string> TextStyles { get; } = new[]
        { "Normal Text", "Heading 1", "Heading 2", "Heading 3", "Heading 4", "Hyperlink" };

    /// <summary>
    /// Each palette is a name followed by eight hex colors, all fixed at construction.
    /// </summary>
    public IReadOnlyList<ThemePalette> ThemePalettes { get; } = new[]
    {
        new ThemePalette("Ocean", "#FFFFFF", "#1F2937", "#2563EB", "#F59E0B", "#10B981", "#EF4444", "#8B5CF6", "#64748B"),
        new ThemePalette("Forest", "#FBFDF8", "#1C2B1F", "#2F855A", "#D69E2E", "#3182CE", "#C53030", "#805AD5", "#4A5568"),
        new ThemePalette("Sunset", "#FFFCF7", "#2D1B12", "#DD6B20", "#D53F8C", "#2B6CB0", "#38A169", "#6B46C1", "#718096"),
        new ThemePalette("Slate", "#F8FAFC", "#0F172A", "#334155", "#0EA5E9", "#22C55E", "#F43F5E", "#A855F7", "#94A3B8"),
        new ThemePalette("Night", "#111827", "#F3F4F6", "#60A5FA", "#FBBF24", "#34D399", "#F87171", "#A78BFA", "#9CA3AF"),
        new ThemePalette("Berry", "#FFF8FB", "#2A1020", "#9D174D", "#7C3AED", "#0891B2", "#EA580C", "#16A34A", "#6B7280")
    };

    public IReadOnlyList<string> ThemeFonts { get; } = new[] { "Segoe UI", "Calibri", "Arial", "Georgia", "Verdana", "Trebuchet MS", "Cambria", "Tahoma" };
    /// <summary>Cheap change detector for the accessibility panel: issues or tags.</summary>
    private int _accessibilityCount = -1;

    /// <summary>
    /// Story arrows are shown by default.
    /// </summary>
    [ObservableProperty] private bool _showStoryArrows = true;

    [ObservableProperty] private string _tableBorderColor = "@text";
    [ObservableProperty] private double _tableBorderWeight = 1;

    // ---- Format Text font/size lists ----

    public ObservableCollection<string> FontNames { get; } = new(new[] { "+major", "+minor" }.Concat(
        Fonts.SystemFontFamilies.Select(f => f.Source).Distinct().OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase)));

    /// <summary>
    /// Twenty preset sizes in ascending order, from 8 up to 96.
    /// </summary>
    public IReadOnlyList<double> FontSizes { get; } = new double[]
        { 8, 9, 10, 11, 12, 14, 16, 18, 20, 24, 28, 32, 36, 40, 44, 48, 54, 60, 72, 96 };

    /// <summary>
    /// Seven preset line-spacing values in ascending order, from 1 to 3.
    /// </summary>
    public IReadOnlyList<double> LineSpacings { get; } = new[] { 1d, 1.15, 1.2, 1.5, 2, 2.5, 3 };

    /// <summary>The Animation gallery's effects, grouped Entrance / Emphasis / Exit / Motion Paths,
    /// each drawn by its own icon.</summary>
    public IReadOnlyList<EffectGalleryItem> AnimationGallery { get; } = new List<EffectGalleryItem>
    {
        new("None", "None", "Icon.AnimNone", "none", "None"),
        // ---- Entrance ----
        Entr("Fade", "Fade", "Icon.AnimFade"),
        Entr("Fly In", "Fly", "Icon.AnimFly"),
        Entr("Grow", "Grow", "Icon.AnimGrow"),
        Entr("Wipe", "Wipe", "Icon.AnimWipe"),
        Entr("Spin", "Spin", "Icon.AnimSpin"),
        Entr("Zoom", "Zoom", "Icon.AnimZoom"),
        Entr("Float In", "Float", "Icon.AnimFloat"),
        Entr("Split", "Split", "Icon.AnimSplit"),
        Entr("Bounce", "Bounce", "Icon.AnimBounce"),
        Entr("Swivel", "Swivel", "Icon.AnimSwivel"),
        Entr("Circle", "Circle", "Icon.AnimCircle"),
        // ---- Emphasis ----
        Emph("Pulse", "Pulse", "Icon.EmphPulse"),
        Emph("Teeter", "Teeter", "Icon.EmphTeeter"),
        Emph("Spin", "Spin", "Icon.EmphSpin"),
        Emph("Grow/Shrink", "GrowShrink", "Icon.EmphGrowShrink"),
        Emph("Color Pulse", "ColorPulse", "Icon.EmphColorPulse"),
        Emph("Transparency", "Transparency", "Icon.EmphTransparency"),
        Emph("Bounce", "Bounce", "Icon.EmphBounce"),
        Emph("Flash", "Flash", "Icon.EmphFlash"),
        // ---- Exit ----
        Ex("Fade", "Fade", "Icon.AnimFade"),
        Ex("Fly Out", "Fly", "Icon.AnimFly"),
        Ex("Shrink", "Grow", "Icon.AnimGrow"),
        Ex("Wipe", "Wipe", "Icon.AnimWipe"),
        Ex("Spin", "Spin", "Icon.AnimSpin"),
        Ex("Zoom", "Zoom", "Icon.AnimZoom"),
        Ex("Float Out", "Float", "Icon.AnimFloat"),
        Ex("Split", "Split", "Icon.AnimSplit"),
        Ex("Bounce", "Bounce", "Icon.AnimBounce"),
        Ex("Swivel", "Swivel", "Icon.AnimSwivel"),
        Ex("Circle", "Circle", "Icon.AnimCircle"),
        // ---- Motion Paths ----
        MPath("Line", "Line", "Icon.PathLine"),
        MPath("Arc", "Arc", "Icon.PathArc"),
        MPath("Curve", "Curve", "Icon.PathCurve"),
        MPath("Circle", "Circle", "Icon.PathCircle"),
        MPath("Zig-zag", "ZigZag", "Icon.PathZigZag"),
        new("Motion Paths", "Custom", "Icon.PathFreeform", "custom", "Freeform"),
    };

    /// <summary>The slide-transition gallery, one entry per transition kind.</summary>
    public IReadOnlyList<EffectGalleryItem> TransitionGallery { get; } =
        Enum.GetValues<TransitionKind>()
            .Select(k => new EffectGalleryItem("Transitions", TransitionDisplayName(k), "Icon.Transition" + k.ToString(), "transition", k.ToString()))
            .ToList();

    /// <summary>The selected layer's animations.</summary>
    public ObservableCollection<AnimationItem> ObjectAnimations { get; } = new();

    /// <summary>The standalone Animation Pane's rows.</summary>
    public ObservableCollection<AnimationPaneRow> AnimationPaneRows { get; } = new();

    /// <summary>Every easing, for the Easing dropdown.</summary>
    public IReadOnlyList<EasingKind> EasingChoices { get; } = Enum.GetValues<EasingKind>();

    /// <summary>The artistic-effect preview thumbnails.</summary>
    public ObservableCollection<ArtisticPreviewItem> ArtisticPreviews { get; } = new();

    /// <summary>The Format Picture ribbon's aspect-ratio choices — the source ratios in
    /// <see cref="NortaRo.Core.Media.Imaging.PictureCropFit"/>, as "16:9"-style labels.</summary>
    public IReadOnlyList<string> CropAspectRatios { get; } =
        PictureCropFit.Ratios.Select(r => $"{r.Item1}:{r.Item2}").ToList();
}
