/*
 * Backs the Media settings page: it loads the stored media settings into bindable properties and
 * writes each change back at once. The FFmpeg part reflects the locator's current build, refreshed
 * whenever the locator raises Changed, and runs lookups, tests and path changes through
 * LookUpAsync, which counts running lookups so the page can say it is still looking. Each option
 * picker uses a fixed list of MediaOption entries, and its generated change hook calls Save with
 * one setting. Dispose must be called to unhook the locator event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.App.Services.Media;
using NortaRo.Core.Media.Ffmpeg;

namespace NortaRo.App.ViewModels.Media;

/// <summary>
/// The Media section of Settings: which FFmpeg to use, how media busses should be converted on
/// import, and what to optimise for publishing.
/// </summary>
public sealed partial class MediaSettingsViewModel : ObservableObject, IDisposable
{
    private readonly MediaServices _services;
    private readonly IDialogService _dialogs;
    /// <summary>
    /// Kept in a field so Dispose can remove the same delegate instance; a new lambda there would
    /// not unsubscribe.
    /// </summary>
    private readonly EventHandler _onLocatorChanged;
    private bool _loading;
    private int _lookups;

    public MediaSettingsViewModel(MediaServices services, IDialogService dialogs)
    {
        _services = services;
        _dialogs = dialogs;
        _onLocatorChanged = delegate
        {
            // Changed may be raised off the UI thread, so the refresh is queued on the WPF
            // dispatcher; if there is no current Application, nothing is refreshed.
            System.Windows.Application.Current?.Dispatcher.BeginInvoke(RefreshActive);
        };
        services.Locator.Changed += _onLocatorChanged;

        FfmpegPath = services.Settings.FfmpegPath;
        ShowAdvanced = services.Settings.ShowAdvancedMediaSettings;
        // The option lists are initialised before this body runs, so these lookups can use them;
        // First throws if a stored value is not in its list. Writing the backing fields directly
        // skips the change hooks, so loading does not save.
        _importMode = ImportModes.First(o => o.Value == services.Settings.Import.Mode);
        _videoFormat = VideoFormats.First(o => o.Value == services.Settings.Import.VideoFormat);
        _audioFormat = AudioFormats.First(o => o.Value == services.Settings.Import.AudioFormat);
        _importQuality = Qualities.First(o => o.Value == services.Settings.Import.Quality);
        _normalizeLoudness = services.Settings.Import.NormalizeLoudness;
        _narration = NarrationFormats.First(o => o.Value == services.Settings.Narration);
        _publishQuality = Qualities.First(o => o.Value == services.Settings.PublishQuality);

        // Runs before the lookup starts, so with no build known yet and no lookup counted,
        // FfmpegMissing is set to true here, and its hook shows the advanced options.
        RefreshActive();
        // Not awaited: the counter in LookUpAsync shows the page as looking until the lookup
        // finishes.
        LookUpAsync(_ => services.InitializeLookupAsync());
    }

    /// <summary>
    /// The locator keeps a reference to this view model through the handler until it is removed
    /// here.
    /// </summary>
    public void Dispose() => _services.Locator.Changed -= _onLocatorChanged;

    public IReadOnlyList<MediaOption<ImportConversionMode>> ImportModes { get; } =
    [
        new(ImportConversionMode.Ask, "Ask me each time", "Lets you choose per media."),
        new(ImportConversionMode.Auto, "Convert automatically", "Formats that already work are used as they are."),
        new(ImportConversionMode.Original, "Keep original", "Only what you chose yourself is converted.")
    ];

    public IReadOnlyList<MediaOption<WebVideoFormat>> VideoFormats { get; } =
    [
        new(WebVideoFormat.Mp4, "MP4", "H.264. Works everywhere, including in the exported course."),
        new(WebVideoFormat.Webm, "WebM", "VP9. Usually smaller; not everywhere.")
    ];

    public IReadOnlyList<MediaOption<WebAudioFormat>> AudioFormats { get; } =
    [
        new(WebAudioFormat.M4a, "M4A", "AAC. Works everywhere, including in the exported course."),
        new(WebAudioFormat.Mp3, "MP3", "Works everywhere, a little more room for improvement than M4A."),
        new(WebAudioFormat.Ogg, "Ogg", "Opus. Smaller, not everywhere.")
    ];

    public IReadOnlyList<MediaOption<MediaQuality>> Qualities { get; } =
    [
        new(MediaQuality.High, "High", plainNote: "Best quality."),
        new(MediaQuality.Balanced, "Balanced", plainNote: "A distinctly smaller file, barely worse."),
        new(MediaQuality.Small, "Smaller file", plainNote: "Smallest file, quality goes down where needed.")
    ];

    public IReadOnlyList<MediaOption<NarrationFormat>> NarrationFormats { get; } =
    [
        new(NarrationFormat.High, "High quality", "A narration that grows long gets big."),
        new(NarrationFormat.Balanced, "Balanced", "A considerably smaller file, speech sounds the same.")
    ];

    /// <summary>Looking for the FFmpeg builds can take a few seconds, tell that it is not frozen.</summary>
    private async Task<FfmpegInfo?> LookUpAsync(Func<CancellationToken, Task<FfmpegInfo?>> lookup)
    {
        // A counter rather than a flag, so overlapping lookups keep the page in the looking state
        // until the last one ends; the finally block decrements even if the lookup throws.
        _lookups++;
        RefreshActive();
        try
        {
            return await lookup(CancellationToken.None);
        }
        finally
        {
            _lookups--;
            RefreshActive();
        }
    }

    /// <summary>Saves on choosing, so nobody has to go looking for the <i>Save</i> button again.</summary>
    private void Save(Action<MediaSettings> apply)
    {
        // While _loading is set, the hooks change properties without writing to the store.
        if (_loading)
            return;
        // The whole settings object is stored after each single change.
        apply(_services.Settings);
        _services.Store.Save();
    }

    [ObservableProperty]
    private string _ffmpegPath;
    [ObservableProperty]
    private string _ffmpegStatus;
    [ObservableProperty]
    private string _activeFfmpeg;
    [ObservableProperty]
    private bool _usesBundledFfmpeg;
    [ObservableProperty]
    private bool _ffmpegMissing;
    /// <summary>Whether the advanced FFmpeg options are shown, they only matter to those who deliberately want them.</summary>
    [ObservableProperty]
    private bool _showAdvanced;

    private void RefreshActive()
    {
        var info = _services.Locator.Current;
        // Both the installed and the application-folder builds count as the one shipped with
        // NortaRo.
        UsesBundledFfmpeg = info is { Source: FfmpegSource.Installed or FfmpegSource.Application };
        // Not looking up isn't the same as not finding it
        FfmpegMissing = info == null && _lookups == 0;
        // Arm order matters: a null result reads as looking while any lookup is counted, and as
        // not found only once none are.
        ActiveFfmpeg = info switch
        {
            null when _lookups > 0 => "Looking for FFmpeg...",
            null => "FFmpeg was not found. Videos and audio are added as they are, and waveforms work for WAV files only. "
                + "Reinstall NortaRo (it includes FFmpeg in its ffmpeg folder) or choose an ffmpeg.exe under 'Use a different FFmpeg'.",
            { Source: FfmpegSource.Installed or FfmpegSource.Application } =>
                "Using the FFmpeg included with NortaRo (version " + ShortVersion(info.Version) + "). Nothing to set up.",
            { Source: FfmpegSource.UserChosen } =>
                "Using your own FFmpeg (version " + ShortVersion(info.Version) + ")\n" + info.Path,
            _ => "Using the FFmpeg found on the PATH (version " + ShortVersion(info.Version) + ")\n" + info.Path
        };
    }

    /// <summary>
    /// The version is the label of the specific build, e.g. N-213336-gbfe2359387-20260624,
    /// which is meaningless to whoever this is written for. Only a build's own label is
    /// shortened, a release shows its full number, and anything else unrecognised is left
    /// alone.
    /// </summary>
    public static string ShortVersion(string version)
    {
        // For example, N-213336-gbfe2359387-20260624 gives N-213336; 7.1-full_build starts with a
        // digit and gives 7.1; git-abc is returned unchanged. An empty string yields itself, since
        // its default first char is not a digit.
        var parts = version.Split('-');
        if (parts.Length > 1 && parts[0] == "N")
            return $"{parts[0]}-{parts[1]}";
        return char.IsDigit(version.FirstOrDefault()) ? parts[0] : version;
    }

    [RelayCommand]
    private async Task BrowseAsync()
    {
        var chosen = _dialogs.ShowOpenFile("FFmpeg|ffmpeg.exe;ffmpeg|All files|*.*", "Choose ffmpeg.exe");
        // Null means the dialog was cancelled; the path and settings stay as they were.
        if (chosen == null)
            return;
        FfmpegPath = chosen;
        // Choosing a file applies and saves it at once rather than only testing it.
        await ApplyAsync();
    }

    [RelayCommand]
    private async Task TestAsync()
    {
        // Only checks the typed path; nothing is saved and the active build is not changed.
        var info = await LookUpAsync(_ => _services.TestFfmpegPathAsync(FfmpegPath));
        FfmpegStatus = info == null
            ? (string.IsNullOrWhiteSpace(FfmpegPath) ? "No file was chosen." : "That file does not work as an FFmpeg.")
            : "This is ffmpeg version " + info.Version + ".";
    }

    [RelayCommand]
    private async Task ApplyAsync()
    {
        // A null result means no working build was found; with a path typed in, the message tells
        // that the automatic lookup is in use instead.
        var info = await LookUpAsync(_ => _services.SetFfmpegPathAsync(FfmpegPath));
        FfmpegStatus = info == null
            ? (string.IsNullOrWhiteSpace(FfmpegPath) ? "FFmpeg was not found." : "That file is not a working FFmpeg; the automatic lookup is used instead.")
            : "Saved. " + info.Describe();
    }

    [RelayCommand]
    private async Task UseAutomaticAsync()
    {
        // The explicit empty state, the bundled build applies while nothing
        // else is set.
        FfmpegPath = string.Empty;
        // Goes through ApplyAsync so the empty path is saved and the status text updated like any
        // other choice.
        await ApplyAsync();
    }

    partial void OnFfmpegMissingChanged(bool value)
    {
        // The why needs to stand next to it, not behind a click of a button
        if (value)
            ShowAdvanced = true;
    }

    [ObservableProperty]
    private MediaOption<ImportConversionMode> _importMode;

    /// <summary>
    /// Each picker's hook copies the chosen option's Value into the matching setting and saves
    /// through Save.
    /// </summary>
    partial void OnImportModeChanged(MediaOption<ImportConversionMode> value) => Save(s => s.Import.Mode = value.Value);

    [ObservableProperty]
    private MediaOption<WebVideoFormat> _videoFormat;

    partial void OnVideoFormatChanged(MediaOption<WebVideoFormat> value) => Save(s => s.Import.VideoFormat = value.Value);

    [ObservableProperty]
    private MediaOption<WebAudioFormat> _audioFormat;

    partial void OnAudioFormatChanged(MediaOption<WebAudioFormat> value) => Save(s => s.Import.AudioFormat = value.Value);

    [ObservableProperty]
    private MediaOption<MediaQuality> _importQuality;

    partial void OnImportQualityChanged(MediaOption<MediaQuality> value) => Save(s => s.Import.Quality = value.Value);

    [ObservableProperty]
    private bool _normalizeLoudness;

    /// <summary>
    /// A plain bool, so the value itself is stored rather than an option's Value.
    /// </summary>
    partial void OnNormalizeLoudnessChanged(bool value) => Save(s => s.Import.NormalizeLoudness = value);

    [ObservableProperty]
    private MediaOption<NarrationFormat> _narration;

    partial void OnNarrationChanged(MediaOption<NarrationFormat> value) => Save(s => s.Narration = value.Value);

    [ObservableProperty]
    private MediaOption<MediaQuality> _publishQuality;

    /// <summary>
    /// Publish quality uses the same Qualities list as import quality but is stored as a separate
    /// setting.
    /// </summary>
    partial void OnPublishQualityChanged(MediaOption<MediaQuality> value) => Save(s => s.PublishQuality = value.Value);
}
