/*
 * Backs the video export form: the user picks size, frame rate, quality, slide order, seconds per
 * slide, audio and cursor animation, and the export runs from those choices. Refresh recomputes
 * the slide list, the path description and the duration summary whenever the order, seconds, audio
 * setting or scope changes. It also reads whether the FFmpeg locator has found a binary, and that
 * result gates the export command together with the busy flag, the output path and the scope size.
 * ExportAsync builds options from the current choices, runs the exporter as a job and mirrors its
 * progress messages into Status.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.App.Services.Media;
using NortaRo.App.ViewModels.Media;
using NortaRo.Core.Export;
using NortaRo.Core.Jobs;
using NortaRo.Core.Media.Ffmpeg;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels.Content;

/// <summary>Export video wizard: renders a slide path with its narration and media sound to an MP4 file.</summary>
public sealed partial class ExportVideoViewModel : ObservableObject
{
    /// <summary>The sizes offered.</summary>
    public IReadOnlyList<MediaOption<int>> Sizes { get; } =
        [
            new(854, "480p (854 wide)"),
            new(1280, "720p (1280 wide)"),
            new(1920, "1080p (1920 wide)")
        ];

    /// <summary>The frame rates offered.</summary>
    public IReadOnlyList<MediaOption<int>> FrameRates { get; } =
        [
            new(15, "15 frames per second"),
            new(30, "30 frames per second"),
            new(60, "60 frames per second")
        ];

    /// <summary>The quality levels offered.</summary>
    public IReadOnlyList<MediaOption<MediaQuality>> Qualities { get; } =
        [
            new(MediaQuality.High, "High"),
            new(MediaQuality.Medium, "Medium"),
            new(MediaQuality.Low, "Low (smallest file)")
        ];

    /// <summary>The slide orders offered.</summary>
    public IReadOnlyList<MediaOption<VideoSlideOrder>> Orders { get; } =
        [
            new(VideoSlideOrder.Linear, "Slide order"),
            new(VideoSlideOrder.Following, "Follow Next navigation and branching")
        ];

    /// <summary>
    /// These start null and are set to list entries in the constructor, so they hold a value once
    /// construction ends.
    /// </summary>
    [ObservableProperty] private MediaOption<VideoSlideOrder> _order = null!;
    [ObservableProperty] private MediaOption<int> _size = null!;
    [ObservableProperty] private MediaOption<int> _frameRate = null!;
    [ObservableProperty] private MediaOption<MediaQuality> _quality = null!;
    [ObservableProperty] private bool _animateCursor = true;
    [ObservableProperty] private string _pathText = string.Empty;
    [ObservableProperty] private double _slideSeconds = 5;
    [ObservableProperty] private bool _includeAudio = true;
    /// <summary>
    /// Each change to these fields re-queries CanExport, so the export button enables or disables.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ExportCommand))]
    private string _outputPath = string.Empty;
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ExportCommand))]
    private bool _isBusy;
    [ObservableProperty] private string _status = string.Empty;
    [ObservableProperty] private string _summary = string.Empty;
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ExportCommand))]
    private bool _hasFfmpeg;

    private readonly DocumentViewModel _doc;
    private readonly IDialogService _dialogs;
    private readonly IExportTarget<CourseVideoOptions> _exporter;
    private readonly MediaServices _services;

    /// <summary>Which slides to render.</summary>
    public ExportScopeViewModel Scope { get; }

    public ExportVideoViewModel(DocumentViewModel doc, IDialogService dialogs, IExportTarget<CourseVideoOptions> exporter,
        MediaServices services)
    {
        _doc = doc;
        _dialogs = dialogs;
        _exporter = exporter;
        _services = services;
        Scope = new ExportScopeViewModel(doc) { IsAllSlides = true };
        // The defaults are the second size and frame rate (720p, 30 fps), High quality and plain
        // slide order.
        _size = Sizes[1];
        _frameRate = FrameRates[1];
        _quality = Qualities[0];
        _order = Orders[0];
        // Any change to the slide scope updates the summary.
        Scope.PropertyChanged += (_, _) => Refresh();
        Refresh();
        // The locator lookup is asynchronous. When it finishes, whatever the outcome, Refresh is
        // posted to the UI dispatcher so HasFfmpeg and the summary catch up. The task itself is
        // discarded.
        _ = services.Locator.GetAsync().ContinueWith(_ => App.Current?.Dispatcher.BeginInvoke(Refresh),
            TaskScheduler.Default);
    }

    /// <summary>What a video leaves out and brings with it.</summary>
    public string LimitsText =>
        "A video is linear: each slide is shown once for the length of its timeline, with the narration and " +
        "media sound that starts automatically, and mouse pointers move and click. Following navigation takes " +
        "the first branch and stops before a slide would repeat. Interactions, layers, other animations, quiz " +
        "behaviour and the pictures of embedded videos are not included.";

    partial void OnOrderChanged(MediaOption<VideoSlideOrder> value) => Refresh();
    partial void OnSlideSecondsChanged(double value) => Refresh();
    partial void OnIncludeAudioChanged(bool value) => Refresh();

    /// <summary>The slides this video plays, in order.</summary>
    public IReadOnlyList<Slide> ResolveSlides()
    {
        if (Order.Value != VideoSlideOrder.Following)
        {
            return Scope.Resolve();
        }
        // For Following order, only the first scope slide is used as a start, and only when the
        // scope is not all slides. An empty scope returns no slides without walking the navigation
        // path.
        var starts = Scope.Resolve();
        return starts.Count == 0
            ? Array.Empty<Slide>()
            : VideoNavigationPath.Follow(_doc.Project, Scope.IsAllSlides ? null : starts[0])
                .Select(p => p.Slide).ToList();
    }

    private void Refresh()
    {
        HasFfmpeg = _services.Locator.Current is not null;
        var slides = ResolveSlides();
        PathText = Order.Value == VideoSlideOrder.Following && slides.Count > 0 ? PathDescription(slides) : string.Empty;
        if (slides.Count == 0)
        {
            Summary = "No slides chosen.";
            return;
        }
        // Each slide gets at least one second, so 0 or a negative value plans as 1. Assets resolve
        // to file paths through the document's asset store.
        var plan = NortaRo.Core.Media.Ffmpeg.CourseVideoPlanner.Plan(_doc.Project, slides,
            asset => _doc.Document.Assets.GetFilePath(asset), Math.Max(1, SlideSeconds), IncludeAudio);
        // The total is rounded to whole seconds and shown as m:ss. For example, 94.6 seconds
        // rounds to 95 and shows as 1:35.
        Summary = $"{slides.Count} slide(s), about {TimeSpan.FromSeconds(Math.Round(plan.TotalSeconds)):m\\:ss}" +
                  (plan.Warnings.Count > 0 ? $"; {plan.Warnings.Count} note(s) on export" : string.Empty) +
                  (HasFfmpeg ? string.Empty : ". FFmpeg was not found (File > Media).");
        // Scope's slide count feeds CanExport but raises no command notification of its own, so
        // the command is re-queried here.
        ExportCommand.NotifyCanExecuteChanged();
    }

    /// <summary>The options as configured.</summary>
    public CourseVideoOptions BuildOptions() =>
        new(ResolveSlides().Select(s => s.Id).ToList(), OutputPath, Size.Value, FrameRate.Value, Quality.Value,
            Math.Max(1, SlideSeconds), IncludeAudio, AnimateCursor);

    private string PathDescription(IReadOnlyList<Slide> slides)
    {
        // Numbers are 1-based positions in the project's full slide order. A slide missing from
        // that order shows as "?".
        var numbers = _doc.Project.AllSlides().Select((s, i) => (s.Id, i)).ToDictionary(x => x.Id, x => x.i + 1);
        var first = slides.Take(20).Select(s => numbers.TryGetValue(s.Id, out var n) ? n.ToString(System.Globalization.CultureInfo.InvariantCulture) : "?").ToList();
        // At most 20 numbers are listed. With 25 slides, 20 numbers appear, followed by " ... (25
        // slides)".
        return "Plays slides " + string.Join(", ", first) + (slides.Count > 20 ? $" ... ({slides.Count} slides)" : string.Empty);
    }

    [RelayCommand]
    private void BrowseFile()
    {
        var name = Path.GetFileNameWithoutExtension(_doc.Project.Title);
        // The default name is the project title without its extension. An empty title falls back
        // to course.mp4. A cancelled dialog returns null and keeps the earlier path.
        var path = _dialogs.ShowSaveFile("MP4 video|*.mp4", name?.Length > 0 ? name + ".mp4" : "course.mp4", "Export video");
        if (path is not null)
        {
            OutputPath = path;
        }
    }

    private bool CanExport() => !IsBusy && HasFfmpeg && OutputPath.Length > 0 && Scope.SlideCount > 0;

    [RelayCommand(CanExecute = nameof(CanExport))]
    private async Task ExportAsync()
    {
        IsBusy = true;
        Status = "Exporting...";
        try
        {
            var options = BuildOptions();
            var result = await _services.Jobs.RunAsync($"Exporting video {Path.GetFileName(OutputPath)}",
                ctx => _exporter.ExportAsync(_doc.Project, _doc.Document.Assets, options,
                    new Progress<ExportProgress>(p =>
                    {
                        // Progress becomes a fraction from 0 to 1, and a zero total reports 0
                        // instead of dividing by zero.
                        ctx.Report(p.Total == 0 ? 0 : (double)p.Done / p.Total);
                        ctx.SetMessage(p.Message);
                        // Status is set through the dispatcher because the thread this callback
                        // runs on is not assumed.
                        App.Current?.Dispatcher.BeginInvoke(() => Status = p.Message);
                    }), ctx.Token)).ConfigureAwait(true);
            // The code resumes on the captured context. Only the first output file and the first
            // warning are shown.
            Status = result.Warnings.Count == 0
                ? "Saved " + result.Files[0]
                : $"Saved {result.Files.FirstOrDefault()}. {result.Warnings.Count} note(s): {result.Warnings[0]}";
        }
        catch (OperationCanceledException)
        {
            // Cancellation only updates the status. IO, access and invalid-operation failures also
            // raise an error dialog, and other exceptions propagate.
            Status = "Cancelled.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            Status = "Export failed: " + ex.Message;
            _dialogs.ShowError(Status);
        }
        finally
        {
            // The busy flag is cleared on every path, so the export command can become available
            // again.
            IsBusy = false;
        }
    }
}
