/*
 * Trims or converts for web the file behind one media object, using FFmpeg through the injected
 * services. It writes the result to a fresh temp folder, imports it as a new asset and switches
 * the media to it through an undoable command. InitializeAsync must run first, because it probes
 * the current file and sets Info and IsAvailable, and both commands need those through CanRun.
 * Both commands end in RunAsync: the trim builds its plan through RunPlanAsync and the planner,
 * while web conversion builds a fixed plan from the import settings. IsBusy stays set for the
 * whole run, so neither command can start again until the finally block clears it.
 */
using System.IO;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using NortaRo.App.Services;
using NortaRo.App.Services.Media;
using NortaRo.Core;
using NortaRo.Core.Jobs;
using NortaRo.Core.Media;
using NortaRo.Core.Media.Ffmpeg;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels.Media;

/// <summary>
/// Trim and "convert for web" for one piece of media.
/// </summary>
public sealed partial class MediaFileToolsViewModel : ObservableObject
{
    private readonly ProjectDocument _doc;
    private readonly MediaObject _media;
    private readonly MediaServices _services;
    private readonly IDialogService _dialogs;
    /// <summary>
    /// Called on each use rather than cached, so each command sees the file the media has at that
    /// moment; null means the file is not in the project yet.
    /// </summary>
    private readonly Func<string?> _currentPath;
    /// <summary>
    /// Awaited after the swap so the editor picks up the new asset.
    /// </summary>
    private readonly Func<Task> _reload;

    public MediaFileToolsViewModel(ProjectDocument doc, MediaObject media,
        MediaServices services, IDialogService dialogs,
        Func<string?> currentPath, Func<Task> reload)
    {
        _doc = doc;
        _media = media;
        _services = services;
        _dialogs = dialogs;
        _currentPath = currentPath;
        _reload = reload;
    }

    /// <summary>
    /// Set only after a successful probe; each change makes both commands re-check CanRun.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ApplyTrimCommand),
        nameof(ConvertForWebCommand))]
    private bool _isAvailable;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ApplyTrimCommand),
        nameof(ConvertForWebCommand))]
    private bool _isBusy;

    [ObservableProperty] private string _status = string.Empty;
    /// <summary>
    /// Only the trim planner reads this; web conversion ignores it.
    /// </summary>
    [ObservableProperty] private bool _bakeFadesAndVolume = true;

    /// <summary>
    /// Switch every use of the media to the new file (true) or only this
    /// one (the default).
    /// </summary>
    public bool EveryUse { get; set; }

    private MediaInfo? _info;
    public MediaInfo? Info
    {
        get => _info;
        // Summary is built from Info, so it is raised here as well.
        private set { _info = value; OnPropertyChanged(); OnPropertyChanged(nameof(Summary)); }
    }

    public bool IsVideo => _media is VideoObject;
    public string UnavailableText => "File tools need FFmpeg. Set its location under File > Media.";

    public async Task InitializeAsync()
    {
        // Cleared first so that any early return below leaves both commands disabled.
        IsAvailable = false;
        if (_currentPath() is not { } path)
        {
            Status = "Add the file to the project first.";
            return;
        }
        // With no FFmpeg found, Status is left as it is and the commands stay off.
        if (await _services.Locator.GetAsync() is null) { return; } // card explains

        Info = await _services.Probe.ProbeAsync(path);
        if (Info is null) { Status = "FFmpeg could not read this file."; return; }
        IsAvailable = true;
    }

    /// <summary>
    /// What the summary line reads, spelled out. People want to know what
    /// the file is (size, timing) without a separate tool.
    /// </summary>
    public string Summary
    {
        get
        {
            if (Info is not { } info) { return string.Empty; }
            // For example, 1920x1080 h264 video at 29.97 fps with aac 48000 Hz audio lasting 12.34
            // s reads "1920x1080 h264, 29.97 fps, aac 48000 Hz, 12.3 s". Parts that are missing
            // are dropped rather than leaving empty commas, and the invariant culture keeps the
            // decimal point.
            return string.Join(", ", new[]
            {
                info.HasVideo ? $"{info.DisplayWidth}x{info.DisplayHeight} {info.Video!.Codec}" : null,
                info.HasVideo && info.Video.FramesPerSecond > 0
                    ? string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{info.Video.FramesPerSecond:0.##} fps") : null,
                info.Audio is { } audio ? $"{audio.Codec} {audio.SampleRate} Hz" : null,
                info.Duration is { } length ? string.Create(
                    System.Globalization.CultureInfo.InvariantCulture, $"{length.TotalSeconds:0.#} s") : null,
            }.Where(s => s is not null));
        }
    }

    private bool CanRun() => IsAvailable && !IsBusy;

    /// <summary>
    /// If the planner returns null, RunPlanAsync shows the nothingToDo text and no file is written.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanRun))]
    private Task ApplyTrimAsync() => RunPlanAsync(
        plan: p => MediaFilePlanner.Trim(_media, p.Info, p.Extension, BakeFadesAndVolume),
        nothingToDo: "Nothing to apply: set a start or end point (or fades) first.");

    /// <summary>
    /// Rarely worth it for a slide. Offered because "my video is jerky" is a
    /// real support call.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanRun))]
    private async Task ConvertForWebAsync()
    {
        if (Info is null || _currentPath() is not { } path) { return; }
        var options = _services.Settings.Import.ToOptions();
        // The output extension comes from the options and depends on whether there is video. The
        // non-null options passed on make RunAsync take the transcode path.
        var plan = new MediaFilePlan(new MediaEditSpec(), options.OutputExtension(Info.HasVideo), new MediaFileChange(0), "Convert for Web", "-web");
        await RunAsync(plan, path, options);
    }

    private async Task RunPlanAsync(Func<PlanContext, MediaFilePlan?> plan, string nothingToDo)
    {
        if (Info is null || _currentPath() is not { } path) { return; }

        // Passes the source extension to the planner along with the probe result.
        var context = new PlanContext(Info, Path.GetExtension(path));
        if (plan(context) is not { } prepared) { Status = nothingToDo; return; }
        await RunAsync(prepared, path, convert: null);
    }

    /// <summary>
    /// Render the plan, swap the new file in, refresh the editor. The FFmpeg
    /// work itself is a job; the project edit is what Undo keeps.
    /// </summary>
    private async Task RunAsync(MediaFilePlan plan, string sourcePath, WebTranscodeOptions? convert)
    {
        if (Info is not { } info) { return; }

        // With no dialog service the edit goes ahead without asking; a No answer returns before
        // any state changes.
        if (_dialogs is not null && !_dialogs.AskYesNo(
                $"{plan.Title} writes a new file and switches this media to it.\nThe original stays in the project, and Undo brings it back.\n\nContinue?",
                "Edit Media")) { return; }

        IsBusy = true;
        Status = $"{plan.Title}...";
        // A unique folder for each run, so runs never share output paths; the finally block
        // removes it.
        var directory = Path.Combine(Path.GetTempPath(), "NortaRo",
            "edit-" + Guid.NewGuid().ToString("N"));

        try
        {
            Directory.CreateDirectory(directory);
            // Names the output after the asset's original name, or the source path if there is
            // none. For example, "intro.mov" with suffix "-web" and extension ".mp4" gives
            // "intro-web.mp4".
            var originalName = (_media.AssetId is { } id
                ? _doc.Project.FindAsset(id)?.OriginalName : null)
                ?? sourcePath;
            var baseName = Path.GetFileNameWithoutExtension(originalName);
            var output = Path.Combine(directory, baseName + plan.NameSuffix + plan.Extension);

            if (convert is not null)
            {
                // The transcode runs as a named job; the trim path instead hands its title
                // straight to RunEditAsync.
                await _services.Jobs.RunAsync($"{plan.Title} {baseName}",
                    async ctx => await _services.Ingest.ConvertForWebAsync(
                        sourcePath, output, info, convert, ctx));
            }
            else
            {
                await _services.Ingest.RunEditAsync(
                    $"{plan.Title} {baseName}", sourcePath, output,
                    plan.Spec, info);
            }

            var probe = await _services.Probe.ProbeAsync(output);
            // The import runs on a worker thread so the UI stays responsive.
            var asset = await Task.Run(() => _doc.Assets.Import(output));
            // The probed size and length are the real ones.
            if (probe is not null)
            {
                // Width and height are overwritten only when the probe reports a positive width.
                if (probe.DisplayWidth > 0)
                {
                    asset.PixelWidth = probe.DisplayWidth;
                    asset.PixelHeight = probe.DisplayHeight;
                }
                if (probe.Duration is { } length)
                {
                    // Rounded to milliseconds, so 12.34567 s is stored as 12.346.
                    asset.DurationSeconds = Math.Round(length.TotalSeconds, 3);
                }
            }

            // Where the plan leaves the clip length open, take it from the
            // file we actually wrote.
            var change = probe?.Duration is { } d && plan.Change.ClipSeconds is null
                ? plan.Change with { ClipSeconds = d.TotalSeconds }
                : plan.Change;

            // Goes through Undo so the previous file can be restored; EveryUse chooses between
            // switching every use and only this one.
            _doc.Undo.Execute(EveryUse
                ? MediaFileCommands.ReplaceFileEverywhere(_doc.Project, _media, asset, change, plan.Title)
                : MediaFileCommands.ReplaceFile(_doc.Project, _media, asset, change, plan.Title));

            // If the output could not be probed, the earlier Info is kept.
            Info = probe ?? Info;
            await _reload();
            Status = $"{plan.Title} done. Undo restores the previous file.";
        }
        catch (OperationCanceledException) { Status = "Cancelled."; }
        catch (Exception exc) when (exc is IOException or FfmpegNotAvailableException or UnauthorizedAccessException)
        {
            // Only these exception types are shown in Status; any other exception propagates once
            // the finally block has run.
            Status = exc.Message;
        }
        finally
        {
            // Runs on success, cancellation and failure alike, so the commands are always
            // re-enabled.
            IsBusy = false;
            // Errors while deleting the temp folder are ignored.
            try { Directory.Delete(directory, recursive: true); }
            catch (Exception exc) when (exc is IOException or UnauthorizedAccessException) { } // temp
        }
    }

    /// <summary>
    /// What a plan function receives: the probe result and the source file's extension.
    /// </summary>
    private sealed record PlanContext(MediaInfo Info, string Extension);
}
