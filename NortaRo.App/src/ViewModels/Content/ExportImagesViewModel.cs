/*
 * Holds the state of a dialog that exports slides as image files and runs the export.
 * ExportScopeViewModel builds one SlideChoice checkbox per project slide and resolves the chosen
 * scope through ExportScopes.Resolve. ExportImagesViewModel listens to every scope property change
 * and to its own format and breakpoint toggles, then recomputes the summary and re-evaluates
 * whether export can run. Export turns the current state into SlideImageOptions and runs the
 * exporter under the busy service, which defaults to the shared instance, with progress reporting
 * and cancellation.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.App.Services.Busy;
using NortaRo.Core.Export;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels.Content;

/// <summary>State of the export-to-images dialog: what to export, in what format, and where to save it.</summary>
public sealed partial class ExportImagesViewModel : ObservableObject
{
    private readonly DocumentViewModel _doc;
    private readonly IDialogService _dialogs;
    private readonly IExportTarget<SlideImageOptions> _exporter;

    public IBusyService Busy { get; set; } = BusyService.Shared;

    /// <summary>
    /// Scope must exist before it is subscribed to and before Refresh runs. The final Refresh fills
    /// Summary at the start, because field initial values do not fire the change handlers. Index 1
    /// selects the 100% scale.
    /// </summary>
    public ExportImagesViewModel(DocumentViewModel doc, IDialogService dialogs, IExportTarget<SlideImageOptions> exporter)
    {
        _doc = doc;
        _dialogs = dialogs;
        _exporter = exporter;
        Scope = new ExportScopeViewModel(doc);
        Scope.PropertyChanged += (_, _) => Refresh();
        SelectedScale = ScaleOptions[1];
        Refresh();
    }

    /// <summary>The image sizes offered, relative to the slide size.</summary>
    public IReadOnlyList<ScaleOption> ScaleOptions { get; } =
    [
        new ScaleOption("50% of the slide size", 0.5),
        new ScaleOption("100% (slide size)", 1),
        new ScaleOption("150%", 1.5),
        new ScaleOption("200%", 2),
        new ScaleOption("300%", 3),
    ];

    /// <summary>Which slide(s) the export covers — the scope panel.</summary>
    public ExportScopeViewModel Scope { get; }

    /// <summary>Whether any slide in the resolved scope is responsive — surfaces the breakpoint checkboxes.</summary>
    public bool HasResponsiveSlides => Scope.Resolve().Any(s => s.Mode == SlideLayoutMode.Responsive);

    /// <summary>The currently-selected entry of <see cref="ScaleOptions"/>.</summary>
    [ObservableProperty]
    private ScaleOption selectedScale;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsJpeg))]
    private bool isPng = true;

    /// <summary>
    /// This is the inverse of IsPng, so two radio buttons can bind to one field, and setting IsJpeg
    /// to false selects PNG. Its change notification comes through the NotifyPropertyChangedFor on
    /// isPng.
    /// </summary>
    public bool IsJpeg
    {
        get => !IsPng;
        set => IsPng = !value;
    }

    /// <summary>
    /// Free text read by TargetWidth: "1920" gives 1920, while "0", "-5" or "abc" give null.
    /// </summary>
    [ObservableProperty]
    private string _widthText = string.Empty;

    [ObservableProperty]
    private bool _desktop = true;

    [ObservableProperty]
    private bool tablet;

    [ObservableProperty]
    private bool mobile;

    /// <summary>
    /// Passed unchanged into BuildOptions, whichever format is chosen.
    /// </summary>
    [ObservableProperty]
    private int _jpegQuality = 90;

    [ObservableProperty]
    private string _outputFolder = string.Empty;

    [ObservableProperty]
    private string _summary = string.Empty;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private string _status = string.Empty;

    partial void OnIsPngChanged(bool value) => Refresh();

    partial void OnDesktopChanged(bool value) => Refresh();

    partial void OnTabletChanged(bool value) => Refresh();

    partial void OnMobileChanged(bool value) => Refresh();

    /// <summary>
    /// OutputFolder only affects whether export can run, so it re-checks the command instead of
    /// calling Refresh.
    /// </summary>
    partial void OnOutputFolderChanged(string value) => ExportCommand.NotifyCanExecuteChanged();

    /// <summary>Parses <see cref="WidthText"/>; blank or non-integer means "use the scale" (<see cref="SlideImageOptions.TargetWidth"/>).</summary>
    public int? TargetWidth => int.TryParse(WidthText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var width) && width > 0
        ? width
        : (int?)null;

    /// <summary>Folder the images were exported to, set after a successful export; null until then.</summary>
    public string? ExportedFolder { get; private set; }

    /// <summary>
    /// A new set is built on each call from the three checkboxes, and it is empty when none are
    /// ticked.
    /// </summary>
    private IReadOnlySet<Breakpoint> ChosenBreakpoints()
    {
        var bps = new HashSet<Breakpoint>();
        if (Desktop) bps.Add(Breakpoint.Desktop);
        if (Tablet) bps.Add(Breakpoint.Tablet);
        if (Mobile) bps.Add(Breakpoint.Mobile);
        return bps;
    }

    /// <summary>
    /// A responsive slide yields one image per ticked breakpoint, and any other slide yields one.
    /// For example, three slides with one responsive and Tablet and Mobile ticked give 2 + 1 + 1 =
    /// 4 images. With no breakpoint ticked, Math.Max still counts a responsive slide as 1.
    /// </summary>
    private void Refresh()
    {
        var slides = Scope.Resolve();
        var breakpointsPerSlide = Math.Max(1, ChosenBreakpoints().Count);
        var total = slides.Sum(s => s.Mode == SlideLayoutMode.Responsive ? breakpointsPerSlide : 1);
        Summary = slides.Count == 0 ? "No slides chosen." : $"{slides.Count} slide(s), {total} image(s).";
        OnPropertyChanged(nameof(HasResponsiveSlides));
        ExportCommand.NotifyCanExecuteChanged();
    }

    /// <summary>The <see cref="SlideImageOptions"/> the current dialog state describes.</summary>
    public SlideImageOptions BuildOptions() => new(
        Scope.Resolve().Select(s => s.Id).ToList(),
        OutputFolder,
        IsPng ? ImageFormat.Png : ImageFormat.Jpeg,
        SelectedScale.Scale,
        TargetWidth,
        ChosenBreakpoints(),
        JpegQuality);

    /// <summary>
    /// An empty folder is passed as null rather than "" for the initial location. A null result
    /// keeps the current folder.
    /// </summary>
    [RelayCommand]
    private void BrowseFolder()
    {
        var folder = _dialogs.ShowFolder(
            string.IsNullOrEmpty(OutputFolder) ? null : OutputFolder,
            "Export slide images to");
        if (folder is not null)
        {
            OutputFolder = folder;
        }
    }

    /// <summary>
    /// SlideCount re-resolves the scope on every call, so the check follows checkbox changes.
    /// </summary>
    private bool CanExport() => !IsBusy && OutputFolder.Length > 0 && Scope.SlideCount > 0;

    /// <summary>Renders and writes one image per slide x responsive breakpoint.</summary>
    [RelayCommand(CanExecute = nameof(CanExport))]
    private async Task ExportAsync()
    {
        // There is no IsBusy change handler, so the command is re-checked by hand and the button
        // is disabled before the first await.
        IsBusy = true;
        ExportCommand.NotifyCanExecuteChanged();
        Status = "Exporting...";
        try
        {
            var options = BuildOptions();
            var result = await Busy.RunAsync(
                "Exporting slide images…",
                (busy, ct) =>
                {
                    // Each report updates Status and the busy progress. A Total of 0 gives a null
                    // fraction, and Done 3 of Total 12 gives 0.25.
                    var progress = new Progress<ExportProgress>(p =>
                    {
                        Status = $"{p.Message} ({p.Done}/{p.Total})";
                        busy.Report(new BusyProgress(p.Total == 0 ? null : (double)p.Done / p.Total, p.Message));
                    });
                    return _exporter.ExportAsync(_doc.Project, _doc.Document.Assets, options, progress, ct);
                },
                new BusyOptions { CanCancel = true });
            // This is reached only when the exporter completes without throwing. When warnings
            // exist, only the first one is shown.
            ExportedFolder = OutputFolder;
            Status = result.Warnings.Count == 0
                ? $"Exported {result.Files.Count} image(s) to {OutputFolder}"
                : $"Exported {result.Files.Count} image(s); {result.Warnings.Count} problem(s): {result.Warnings[0]}";
        }
        catch (OperationCanceledException)
        {
            // Cancellation from the busy dialog ends here, leaving ExportedFolder unchanged.
            Status = "Cancelled.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            // Only these three exception types are turned into a status and an error dialog, and
            // any other exception propagates to the caller.
            Status = "Export failed: " + ex.Message;
            _dialogs.ShowError(Status);
        }
        finally
        {
            // Re-enables export on every path: success, cancel or handled failure.
            IsBusy = false;
            ExportCommand.NotifyCanExecuteChanged();
        }
    }
}

/// <summary>One slide the export may or may not include, for the export dialog's checkbox list.</summary>
public sealed partial class SlideChoice : ObservableObject
{
    /// <summary>
    /// number is the 1-based position given by the scope constructor, so the label reads like "3.
    /// Intro".
    /// </summary>
    public SlideChoice(Slide slide, int number)
    {
        Slide = slide;
        Label = $"{number}. {slide.Name}";
    }

    public Slide Slide { get; }

    public string Label { get; }

    [ObservableProperty]
    private bool _isChecked;
}

/// <summary>The scope panel: which slide(s) an export covers.</summary>
public sealed partial class ExportScopeViewModel : ObservableObject
{
    private readonly DocumentViewModel _doc;

    public ExportScopeViewModel(DocumentViewModel doc)
    {
        _doc = doc;
        var number = 0;
        // Slides are numbered in AllSlides order, and at first only the current slide is ticked.
        // Each choice's property change raises SlideCount, which reaches the export dialog's
        // Refresh through Scope.PropertyChanged.
        foreach (var slide in doc.Project.AllSlides())
        {
            var choice = new SlideChoice(slide, ++number) { IsChecked = slide == doc.CurrentSlide };
            choice.PropertyChanged += (_, _) => OnPropertyChanged(nameof(SlideCount));
            Choices.Add(choice);
        }
    }

    public ObservableCollection<SlideChoice> Choices { get; } = new();

    /// <summary>
    /// Changing the scope notifies the three radio flags and SlideCount, so the export dialog
    /// refreshes once per change.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsCurrentSlide), nameof(IsAllSlides), nameof(IsChosenSlides), nameof(SlideCount))]
    private ExportScope _scope;

    /// <summary>
    /// Setters ignore false, so the radio button being unchecked never changes Scope, and only the
    /// newly checked one sets it.
    /// </summary>
    public bool IsCurrentSlide { get => Scope == ExportScope.CurrentSlide; set { if (value) Scope = ExportScope.CurrentSlide; } }

    public bool IsAllSlides { get => Scope == ExportScope.AllSlides; set { if (value) Scope = ExportScope.AllSlides; } }

    public bool IsChosenSlides { get => Scope == ExportScope.SelectedSlides; set { if (value) Scope = ExportScope.SelectedSlides; } }

    /// <summary>The slides the current scope selects, in project order (via <see cref="ExportScopes"/>).</summary>
    public IReadOnlyList<Slide> Resolve() => ExportScopes.Resolve(
        _doc.Project,
        Scope,
        _doc.CurrentSlide,
        Choices.Where(c => c.IsChecked).Select(c => c.Slide));

    /// <summary>
    /// Not cached: every read resolves the scope again from the current checkboxes.
    /// </summary>
    public int SlideCount => Resolve().Count;
}
