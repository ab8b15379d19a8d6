using NortaRo.Core;
using NortaRo.Core.Media.Imaging;
using NortaRo.Publish;
using NortaRo.Wpf;
using System.Collections.Concurrent;
using System.IO;
using Serilog;
using System.Windows;
using MagickImageProcessor = NortaRo.Imaging.Magick.MagickImageProcessor;

namespace NortaRo.App.Services.Imaging;

/// <summary>
/// The user's imaging settings: for bringing a picture in, and for publishing the project.
/// </summary>
public sealed class ImagingSettings
{
    /// <summary>Whether a picture bigger than <see cref="ImportMaxLongEdge"/> is shrunk when it is brought in.</summary>
    public bool DownscaleLargePictures { get; set; } = true;

    /// <summary>The longest edge a picture is allowed to keep when downscaling is on.</summary>
    public int ImportMaxLongEdge { get; set; } = 4096;

    /// <summary>The quality preset used when the project is published.</summary>
    public ImageQualityPreset PublishQuality { get; set; }

    /// <summary>The percentage used by the custom quality preset when publishing.</summary>
    public int PublishCustomQuality { get; set; } = 80;

    /// <summary>Whether publishing shrinks images to the size they are shown at in the course.</summary>
    public bool PublishResizeToDisplay { get; set; }

    /// <summary>Whether published images have their metadata removed.</summary>
    public bool PublishStripMetadata { get; set; } = true;

    /// <summary>The format published images are written in.</summary>
    public ImageOutputFormat PublishFormat { get; set; }

    /// <summary>The same settings expressed the way the importer wants them.</summary>
    public ImageImportSettings ToImportSettings() => new()
    {
        DownscaleLargePictures = DownscaleLargePictures,
        MaxLongEdge = Math.Max(256, ImportMaxLongEdge),
    };
}

/// <summary>
/// The imaging stack of the running application.
/// </summary>
public sealed class ImagingServices
{
    /// <summary>
    /// Set through Current so a test or the start-up code can swap in its own stack before the
    /// default is first built.
    /// </summary>
    private static ImagingServices? s_current;
    private readonly string _settingsPath;

    public ImagingServices(IImageProcessor processor, IPanoramaVariantService panoramas, string? settingsPath = null)
    {
        Processor = processor;
        Panoramas = panoramas;
        // Without an explicit path the settings live next to the other application data, so tests
        // can pass a temporary file instead.
        _settingsPath = settingsPath ?? Path.Combine(App.DataDirectory, "imaging-settings.json");
        // Loading happens once here; later edits change Settings in memory and reach the file only
        // when Save is called.
        Settings = JsonSettingsFile.Load<ImagingSettings>(_settingsPath, "imaging settings");
    }

    /// <summary>The live application instance, built with <see cref="CreateDefault"/> on first use.</summary>
    public static ImagingServices Current
    {
        // Lazily built and not locked, so two threads racing on the first read can each build a
        // stack and one wins.
        get => s_current ??= CreateDefault();
        set => s_current = value;
    }

    /// <summary>Where derived pictures are kept.</summary>
    public static string CacheDirectory => Path.Combine(App.DataDirectory, "cache");

    public IImageProcessor Processor { get; }

    public IPanoramaVariantService Panoramas { get; }

    /// <summary>The persisted imaging settings.</summary>
    public ImagingSettings Settings { get; }

    /// <summary>
    /// Writes the current in-memory settings over the file, so callers change Settings first and
    /// then save.
    /// </summary>
    public void Save() => JsonSettingsFile.Save(_settingsPath, Settings, "imaging settings");

    /// <summary>
    /// The options the editor and the preview hand to the publish pipeline.
    ///
    /// Stripping metadata and the mobile panorama variants are off here.
    /// </summary>
    public PublishImageOptions CreatePreviewImageOptions() => new()
    {
        Processor = Processor,
        StripMetadata = false,
        PanoramaMobileVariants = false,
        CacheDirectory = Path.Combine(CacheDirectory, "publish-images"),
    };

    /// <summary>The preview options of the current imaging stack.</summary>
    public static PublishImageOptions PreviewImageOptions() => Current.CreatePreviewImageOptions();

    /// <summary>
    /// Both the processor and the panorama service share one MagickImageProcessor, and the panorama
    /// previews go to their own folder under the cache.
    /// </summary>
    public static ImagingServices CreateDefault()
    {
        var processor = new MagickImageProcessor();
        var panoramas = new PanoramaVariantService(processor, Path.Combine(CacheDirectory, "panorama-previews"));
        return new ImagingServices(processor, panoramas);
    }
}

/// <summary>
/// The editor's 360° previews, built in the background and remembered per file version.
/// </summary>
public sealed class PanoramaPreviewCache
{
    private readonly IPanoramaVariantService _service;
    /// <summary>
    /// Keyed by full path, length and last write time, so an edited file gets a fresh preview
    /// instead of a stale one. An empty string marks a picture whose preview could not be made.
    /// </summary>
    private readonly ConcurrentDictionary<(string Path, long Length, DateTime Written), string> _ready = new();
    /// <summary>
    /// Marks previews being built, so repeated refreshes start at most one background job per file
    /// version.
    /// </summary>
    private readonly ConcurrentDictionary<(string Path, long Length, DateTime Written), byte> _pending = new();

    public PanoramaPreviewCache(IPanoramaVariantService service) => _service = service;

    /// <summary>The preview for a picture, or <c>null</c> until it exists.</summary>
    public string? TryGet(string path)
    {
        // A bad path, a missing file or a denied folder all mean there is no preview yet, never an
        // exception for the caller.
        FileInfo file;
        try
        {
            file = new FileInfo(path);
            if (!file.Exists) return null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            return null;
        }

        var key = (file.FullName, file.Length, file.LastWriteTimeUtc);
        // A cached path whose file has since been deleted from the cache also counts as not ready,
        // but the entry stays, so it is not rebuilt.
        if (_ready.TryGetValue(key, out var found))
            return found.Length == 0 || !File.Exists(found) ? null : found;

        // Only the first caller for a key starts the job; later callers get null until the result
        // lands in _ready.
        if (_pending.TryAdd(key, 0))
            _ = Task.Run(() =>
            {
                try
                {
                    var variant = _service.GetEditorPreview(file.FullName);
                    // A null variant is stored as empty, so a picture that gets no preview is not
                    // retried on every refresh.
                    _ready[key] = variant?.Path ?? string.Empty;
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    // Leave the picture unshown rather than retrying on every refresh.
                    _ready[key] = string.Empty;
                    Log.Warning(ex, "360° preview of {File} failed", file.FullName);
                }
                finally
                {
                    // Removed after _ready is written, so a caller never sees neither set and
                    // starts a second job.
                    _pending.TryRemove(key, out _);
                }
            });
        // The first call always returns null; the editor sees the preview on a later refresh.
        return null;
    }
}
