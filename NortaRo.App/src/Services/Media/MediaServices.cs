using System.IO;
using NortaRo.App.Services.Graphics;
using NortaRo.Core.Jobs;
using NortaRo.Core.Media;
using NortaRo.Core.Media.Captions;
using NortaRo.Core.Media.Ffmpeg;
using Serilog;

namespace NortaRo.App.Services.Media;

/// <summary>Where the media editor puts its caches and its ffmpeg binary.</summary>
public sealed class MediaSettings
{
    public string? FfmpegPath { get; set; }
    public MediaImportSettings Import { get; set; } = new();

    /// <summary>The editor's own tuning, kept apart from the import rules.</summary>
    public MediaEditorSettings Editor { get; set; } = new();

    /// <summary>
    /// Defaults to Mp3 when the settings file has no value.
    /// </summary>
    public NarrationFormat Narration { get; set; } = NarrationFormat.Mp3;

    /// <summary>The encode the publisher bakes a video script down to.</summary>
    public MediaQuality PublishQuality { get; set; }

    /// <summary>Whether the media settings page opens with its advanced part shown.</summary>
    public bool ShowAdvancedMediaSettings { get; set; }
}

/// <summary>
/// The media editor's own tuning, persisted beside the rest of its settings: how long a run of
/// unchanging frames counts as dead, and how long an inter-sentence gap is called a pause.
/// </summary>
public sealed class MediaEditorSettings
{
    /// <summary>The shortest run of unchanging frames the stillness pass will call dead air.</summary>
    public double StillMinSeconds { get; set; } = 2;

    /// <summary>How much change a frame may show and still count as still.</summary>
    public int StillTolerance { get; set; } = 1;

    /// <summary>Pauses claimed longer than this are trimmed down to it, not removed.</summary>
    public double PauseLongest { get; set; } = 1.0;

    /// <summary>How aggressively the pause pass trims.</summary>
    public int PauseLevel { get; set; } = 1;
}

/// <summary>
/// Loads the settings once at construction; every change goes through Current and is written back
/// by Save.
/// </summary>
public sealed class MediaSettingsStore
{
    private readonly string _path;

    public MediaSettingsStore(string? path = null)
    {
        _path = path ?? Path.Combine(App.DataDirectory, "media-settings.json");
        Current = JsonSettingsFile.Load<MediaSettings>(_path, "media settings");
    }

    public MediaSettings Current { get; }

    public void Save() => JsonSettingsFile.Save(_path, Current, "media settings");
}

/// <summary>
/// The whole media pipeline in one place: ffmpeg, probing, transcoding, thumbnails, caches,
/// and the background-job queue. Built once at startup.
/// </summary>
public sealed class MediaServices
{
    /// <summary>
    /// Built on first use with the default settings file, unless Use has installed another instance
    /// first.
    /// </summary>
    private static readonly Lazy<MediaServices> Shared = new(() => new MediaServices(new MediaSettingsStore()));
    private static MediaServices? _override;

    public MediaServices(MediaSettingsStore store, IFfmpegLocator? locator = null, string? cacheDirectory = null)
    {
        Store = store;
        // A locator passed in is used as given; only the default one picks up the saved ffmpeg
        // path.
        Locator = locator ?? new FfmpegLocator { UserPath = store.Current.FfmpegPath };
        var ffmpeg = new FfmpegRunner(Locator);
        EncoderProbe = new HardwareEncoderProbe(
            ffmpeg,
            Path.Combine(cacheDirectory ?? Path.Combine(App.DataDirectory, "cache"), "gpu-encoder.json"),
            EncoderCacheKeyAsync);
        // The enabled flag is a delegate, so turning GPU acceleration on or off takes effect on
        // the next job without rebuilding the runner.
        var accelerated = new HardwareAcceleratedFfmpegRunner(ffmpeg, EncoderProbe, () => GraphicsAcceleration.Enabled);
        accelerated.FellBack += (_, error) =>
            Log.Warning("GPU video encoding failed, the job was redone on the CPU: {Error}", error);
        // Shares this probe with the graphics settings, so both read the same cached encoder
        // result.
        GraphicsAcceleration.EncoderProbe = EncoderProbe;
        Runner = accelerated;
        Probe = new FfmpegMediaProbe(Runner);
        Transcoder = new FfmpegMediaTranscoder(Runner);
        Thumbnails = new FfmpegThumbnailExtractor(Runner);
        SpeechDetector = new FfmpegSpeechDetector(Runner);

        var waveformDir = Path.Combine(cacheDirectory ?? Path.Combine(App.DataDirectory, "cache"), "waveforms");
        var ffmpegWaveform = new FfmpegWaveformProvider(Runner, waveformDir);
        // The WAV reader is tried first for the ordinary waveform; the fine waveform puts the
        // ffmpeg provider first. Both use one waveform cache directory.
        Waveform = new CompositeWaveformProvider(
            new WavWaveformProvider(),
            ffmpegWaveform);
        FineWaveform = new CompositeWaveformProvider(
            ffmpegWaveform,
            new WavWaveformProvider());

        Jobs = new BackgroundJobs();
        Ingest = new MediaIngestService(Probe, Transcoder, Jobs);
        AssetFolder = Path.Combine(cacheDirectory ?? Path.Combine(App.DataDirectory, "cache"), "media-assets");
    }

    /// <summary>Where the editors save the pictures they make (a video's poster).</summary>
    public string AssetFolder { get; }

    /// <summary>
    /// An instance installed through Use takes priority over the lazy default, so the whole app
    /// resolves the same services.
    /// </summary>
    public static MediaServices Current => _override ?? Shared.Value;

    public static void Use(MediaServices services) => _override = services;

    public MediaSettingsStore Store { get; }
    public MediaSettings Settings => Store.Current;

    public IFfmpegLocator Locator { get; }
    public IHardwareEncoderProbe EncoderProbe { get; }

    private async Task<string?> EncoderCacheKeyAsync(CancellationToken ct)
    {
        var info = await Locator.GetAsync(ct).ConfigureAwait(false);
        // No key means the encoder probe has nothing to match against; a missing binary never
        // reuses a cached result.
        if (info is null || !File.Exists(info.Path)) return null;

        var file = new FileInfo(info.Path);
        // A different ffmpeg file, size, timestamp, version or primary adapter gives a new key, so
        // a changed binary or GPU is probed again.
        return string.Join('|',
            info.Path,
            file.Length,
            file.LastWriteTimeUtc.Ticks,
            info.Version,
            GraphicsAcceleration.PrimaryAdapterName());
    }

    public IFfmpegRunner Runner { get; }
    public IMediaProbe Probe { get; }
    public IMediaTranscoder Transcoder { get; }
    public IThumbnailExtractor Thumbnails { get; }
    public ISpeechDetector SpeechDetector { get; }
    public IWaveformProvider Waveform { get; }
    public IWaveformProvider FineWaveform { get; }
    public IBackgroundJobs Jobs { get; }
    public MediaIngestService Ingest { get; }

    /// <summary>The first lookup of the ffmpeg binary.</summary>
    public Task<FfmpegInfo?> InitializeLookupAsync() => Locator.GetAsync();

    /// <summary>Checks a path as an ffmpeg without saving it or changing the active one.</summary>
    public Task<FfmpegInfo?> TestFfmpegPathAsync(string? path) =>
        string.IsNullOrWhiteSpace(path) || Locator is not FfmpegLocator locator
            ? Task.FromResult<FfmpegInfo?>(null) : locator.TestAsync(path);

    public async Task<FfmpegInfo?> SetFfmpegPathAsync(string? path)
    {
        // Blank input clears the user path, leaving the locator to search on its own.
        Settings.FfmpegPath = string.IsNullOrWhiteSpace(path) ? null : path.Trim();
        Locator.UserPath = Settings.FfmpegPath;
        Store.Save();
        // The setting is saved before the refresh, so the new path is kept even if no ffmpeg is
        // found there.
        return await Locator.RefreshAsync().ConfigureAwait(false);
    }
}
