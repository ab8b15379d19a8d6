using System.Security.Cryptography;
using System.Text;

namespace NortaRo.Core.Media.Imaging;

/// <summary>
/// Immutable result of deriving an app-owned display variant from one immutable source image.
/// </summary>
/// <param name="Path">Derived image path. The path is never the original import source.</param>
/// <param name="Width">Output pixel width.</param>
/// <param name="Height">Output pixel height.</param>
/// <param name="FromCache">Whether the result came from the immutable variant cache.</param>
public sealed record PanoramaVariant(string Path, int Width, int Height, bool FromCache);

/// <summary>
/// Derives source-backed JPEG display variants for panorama preview and export without mutating sources.
/// Cache and temp files live under <c>NortaRo/panorama-previews</c> in the OS temporary directory.
/// </summary>
public sealed class PanoramaVariantService : IPanoramaVariantService
{
    /// <summary>
    /// Appears in every cache file name; changing it leaves earlier previews unused.
    /// </summary>
    internal const string CacheVersion = "p1";

    private readonly IImageProcessor _processor;
    private readonly string _cacheDirectory;

    public PanoramaVariantService(
        IImageProcessor processor,
        string? cacheDirectory = null,
        PanoramaVariantOptions? options = null)
    {
        _processor = processor ?? throw new ArgumentNullException(nameof(processor));
        _cacheDirectory = cacheDirectory
            ?? Path.Combine(Path.GetTempPath(), "NortaRo", "panorama-previews");
        Options = options ?? new PanoramaVariantOptions();
    }

    public PanoramaVariantOptions Options { get; }

    /// <summary>Cache directory (under the OS temp root) where editor-preview variants are stored.</summary>
    public string CacheDirectory => _cacheDirectory;

    public PanoramaVariant? GetEditorPreview(string sourcePath, CancellationToken cancellationToken = default)
    {
        ImageInfo info;
        try
        {
            info = _processor.Probe(sourcePath);
        }
        catch (ImageRejectedException)
        {
            return null;
        }

        // A source no wider than the preview width needs no variant; null tells the caller to show
        // the original.
        if (info is null || info.DisplayWidth <= Options.PreviewWidth)
        {
            return null;
        }

        string fileKey;
        using (var stream = File.OpenRead(sourcePath))
        {
            // Hashing the bytes, not the path, makes a renamed or copied source reuse its preview,
            // while an edited file gets a new key.
            fileKey = Convert.ToHexString(SHA256.HashData(stream));
        }

        Directory.CreateDirectory(_cacheDirectory);

        // The key covers content, target width and CacheVersion, so changing PreviewWidth or
        // bumping CacheVersion misses old entries instead of reusing them.
        var cachedPath = Path.Combine(
            _cacheDirectory,
            $"{fileKey[..40]}-{Options.PreviewWidth}-{CacheVersion}.jpg");
        // Cache hits report sizes computed from the probe rather than read from the cached file,
        // so they must match what Convert produces for the same width.
        var (expectedWidth, expectedHeight) = ImageSizing.FitWithin(
            info.DisplayWidth, info.DisplayHeight, Options.PreviewWidth, 0);
        if (File.Exists(cachedPath))
        {
            return new PanoramaVariant(cachedPath, expectedWidth, expectedHeight, FromCache: true);
        }

        // A unique suffix per call keeps concurrent conversions of the same source from writing
        // into one temp file.
        var tempPath = cachedPath + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            var result = _processor.Convert(
                sourcePath,
                tempPath,
                new ImageEncodeOptions
                {
                    Format = ImageEncodeFormat.Jpeg,
                    Quality = Options.PreviewQuality,
                    MaxWidth = Options.PreviewWidth,
                    AutoOrient = true,
                    StripMetadata = true
                },
                cancellationToken);

            // The move runs only after Convert returns, so the cache path never holds a partly
            // written file; a concurrent writer of the same key just replaces an equal result.
            File.Move(tempPath, cachedPath, overwrite: true);
            return new PanoramaVariant(cachedPath, result.Width, result.Height, FromCache: false);
        }
        catch (ImageRejectedException)
        {
            // Corrupt sources fail soft: the caller falls back to the original file.
            return null;
        }
        finally
        {
            // Runs after a successful move too, when the temp file is already gone, so the delete
            // only acts after a failed or cancelled conversion.
            TryDelete(tempPath);
        }
    }

    public PanoramaVariant? CreateVariant(
        string sourcePath,
        string targetPath,
        int maxWidth,
        ImageEncodeFormat format,
        int quality,
        CancellationToken cancellationToken = default)
    {
        ImageInfo info;
        try
        {
            info = _processor.Probe(sourcePath);
        }
        catch (ImageRejectedException)
        {
            return null;
        }

        // A non-positive maxWidth or an already small enough source yields null, so the caller
        // exports the original instead of a copy.
        if (info is null || maxWidth <= 0 || info.DisplayWidth <= maxWidth)
        {
            return null;
        }

        try
        {
            var result = _processor.Convert(
                sourcePath,
                targetPath,
                new ImageEncodeOptions
                {
                    Format = format,
                    Quality = quality,
                    MaxWidth = maxWidth,
                    AutoOrient = true,
                    StripMetadata = true
                },
                cancellationToken);
            return new PanoramaVariant(targetPath, result.Width, result.Height, FromCache: false);
        }
        catch (ImageRejectedException)
        {
            return null;
        }
    }

    private static void TryDelete(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Best-effort cleanup of temp files; a stale temp file is harmless.
        }
    }
}
