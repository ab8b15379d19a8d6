using System.Collections.Concurrent;
using System.Globalization;
using NortaRo.Core;
using NortaRo.Core.IO;
using NortaRo.Core.Media.Imaging;
using NortaRo.Core.Model;

namespace NortaRo.Publish;

/// <summary>
/// Resizes published, inserted pictures to the size they are actually shown at, re-encodes them and
/// writes the result to a cache outside the project.
/// </summary>
public static partial class ImageOptimization
{
    /// <summary>Cache-key version. Raise it whenever the optimiser changes what comes out for the same inputs.</summary>
    internal const string CacheVersion = "i1";

    private const string KeepMarkerExtension = ".keep";

    /// <summary>
    /// Optimise the pictures in <paramref name="assets"/> into the returned rebind table, together with a
    /// summary and the messages collected on the way.
    /// </summary>
    public static async Task<ImageOptimizationResult> OptimizeAsync(Project project, IReadOnlyList<Asset> assets,
        IAssetStore store, PublishImageOptions options, IProgress<double>? progress, CancellationToken ct)
    {
        var files = new Dictionary<string, OptimizedImage>(StringComparer.Ordinal);
        var messages = new List<string>();
        var none = new ImageOptimizationSummary(0, 0, 0, 0, 0);

        if (!options.IsActive)
        {
            return new ImageOptimizationResult(files, none, messages, null);
        }

        var processor = options.Processor;
        // Only images whose file exists in the store and has a supported extension are counted, so
        // progress is measured against this list.
        var candidates = assets.Where(a => a.Kind == AssetKind.Image && store.Exists(a) && IsCandidate(a.FileName)).ToList();
        if (candidates.Count == 0)
        {
            return new ImageOptimizationResult(files, none, messages, null);
        }

        var cache = options.CacheDirectory
                    ?? Path.Combine(Path.GetTempPath(), "NortaRo", "publish-images");
        Directory.CreateDirectory(cache);

        var display = options.ResizeToDisplaySize
            ? ImageDisplaySizes.Compute(project, options.MaxViewportWidth, options.MaxViewportHeight)
            : null;

        // Pictures used by a panorama are flagged, so the per-picture step can treat them apart.
        var panoramaIds = project.AllSlidesAndBankSlides().SelectMany(s => s.AllObjects())
            .OfType<PanoramaObject>().Select(p => p.AssetId).Where(id => !string.IsNullOrEmpty(id)).ToHashSet(StringComparer.Ordinal);

        // Limits how many pictures are encoded at once; a setting of zero or below still allows
        // one job.
        using var gate = new SemaphoreSlim(Math.Max(1, options.ParallelJobs));
        var lockObj = new object();
        int done = 0;
        long before = 0, after = 0;
        int optimized = 0, reused = 0, considered = 0;

        async Task One(Asset asset)
        {
            await gate.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                Source source() => new(() => store.OpenRead(asset), Path.GetExtension(asset.FileName));
                var o = OptimizeOne(asset, source(), cache, options, processor, display, panoramaIds.Contains(asset.Id), ct);
                // Jobs run in parallel, so all shared counters, the message list and the
                // dictionary are updated under this one lock.
                lock (lockObj)
                {
                    if (o.Message != null)
                    {
                        messages.Add(o.Message);
                    }

                    // Skipped pictures count towards progress but not in the summary totals.
                    if (o.Skipped)
                    {
                        return;
                    }

                    considered++;
                    var original = o.OriginalBytes;
                    before += original;
                    if (o.Image is { } image)
                    {
                        files[asset.Id] = image;
                        // Counts the cached file's size when one was produced; an entry with no
                        // path adds the original size, so it saves nothing in the totals.
                        after += image.Path != null ? new FileInfo(image.Path).Length : original;
                        if (image.Path != null)
                        {
                            optimized++;
                        }
                    }
                    else
                    {
                        after += original;
                    }

                    if (o.FromCache)
                    {
                        reused++;
                    }
                }
            }
            finally
            {
                gate.Release();
                // Progress is reported in finally, so a failed picture still advances it; the
                // count reaches candidates.Count, giving 1.0.
                progress?.Report(Interlocked.Increment(ref done) / (double)candidates.Count);
            }
        }

        await Task.WhenAll(candidates.Select(a => Task.Run(() => One(a), ct)).ToList()).ConfigureAwait(false);

        var summary = new ImageOptimizationSummary(considered, optimized, reused, before, after);
        if (considered > 0)
        {
            // The summary goes first, ahead of any messages from individual pictures.
            messages.Insert(0, summary.ToString());
        }

        // Only probe for AVIF when something will actually be embedded as one.
        var avifProbe = files.Values.Any(f => f.AvifPath != null) ? AvifProbe(processor, cache) : null;
        return new ImageOptimizationResult(files, summary, messages, avifProbe);
    }

    /// <summary>Whether the file's extension is one of the picture formats the optimiser takes on.</summary>
    public static bool IsCandidate(string fileName)
    {
        switch (Path.GetExtension(fileName).ToLowerInvariant())
        {
            case ".png":
            case ".jpg":
            case ".jpeg":
            case ".bmp":
            case ".tif":
            case ".tiff":
            case ".webp":
            case ".avif":
                return true;
            default:
                return false;
        }
    }

    /// <summary>Content-addressed name, so an unchanged source is never re-encoded across publishes.</summary>
    public static string CacheName(string contentHash, string settingsKey, string extension) =>
        $"{contentHash[..Math.Min(40, contentHash.Length)]}-{settingsKey}-{CacheVersion}{extension.ToLowerInvariant()}";

    private static (string Hash, long Length) HashAndLength(Stream s)
    {
        using var hash = System.Security.Cryptography.IncrementalHash.CreateHash(System.Security.Cryptography.HashAlgorithmName.SHA256);
        // Reads in 64 KiB blocks, so large pictures are hashed without loading them whole; the
        // length comes from the same pass.
        var buffer = new byte[1 << 16];
        long length = 0;
        int read;
        while ((read = s.Read(buffer, 0, buffer.Length)) > 0)
        {
            hash.AppendData(buffer, 0, read);
            length += read;
        }

        return (Convert.ToHexString(hash.GetHashAndReset()), length);
    }

    private static bool IsWebFormat(ImageFormatKind f) =>
        f is ImageFormatKind.Jpeg or ImageFormatKind.Png or ImageFormatKind.Gif or ImageFormatKind.WebP or ImageFormatKind.Avif;

    /// <summary>
    /// Invariant culture and lower case keep the key the same on every machine, for example
    /// "webp-q80-1920x1080-s".
    /// </summary>
    private static string Key(ImageEncodeFormat format, int quality, int maxW, int maxH, bool strip) =>
        string.Create(CultureInfo.InvariantCulture, $"{format}-q{quality}-{maxW}x{maxH}-{(strip ? "s" : "k")}").ToLowerInvariant();

    private static (string? Path, bool FromCache, string? Message) Produce(IImageProcessor processor, Source source,
        string cache, string hash, string key, string ext, ImageEncodeOptions encode, long compareWith, Asset asset, CancellationToken ct)
    {
        var output = Path.Combine(cache, CacheName(hash, key, ext));
        var keepMarker = output + KeepMarkerExtension;

        if (File.Exists(output))
        {
            var size = new FileInfo(output).Length;
            // A cached output is used only when it is still smaller than the size it must beat;
            // otherwise the asset is reported as taken from the cache with no replacement.
            return (size < compareWith ? output : null, true, null);
        }

        // A keep marker records that encoding did not shrink this source with these settings, so
        // the encode is skipped. When the limit is long.MaxValue the marker is ignored and the
        // file is produced anyway.
        if (File.Exists(keepMarker) && compareWith != long.MaxValue)
        {
            return (null, true, null);
        }

        // Encoding goes to a unique temp name and is moved into place only once it is complete, so
        // a crashed or concurrent publish never leaves a partial file under the cached name.
        var temp = Path.Combine(cache, "tmp-" + Guid.NewGuid().ToString("N") + ext);
        try
        {
            processor.Convert(source.Open, source.Extension, temp, encode, ct);
            var size = new FileInfo(temp).Length;
            // An output of equal or larger size is discarded, because publishing it would not save
            // anything.
            if (size >= compareWith)
            {
                File.Delete(temp);
                File.WriteAllBytes(keepMarker, Array.Empty<byte>());
                return (null, false, null);
            }

            // Overwrite allows for another job with the same hash and key finishing first; both
            // results come from the same inputs.
            File.Move(temp, output, overwrite: true);
            return (output, false, null);
        }
        catch (ImageRejectedException e)
        {
            TryDelete(temp);
            // Left untouched. Never remembered as "keep", so the decision is simply repeated next publish.
            return (null, false, $"Picture '{asset.OriginalName}' could not be optimised and was published as it is: {e.Message}");
        }
        catch
        {
            TryDelete(temp);
            throw;
        }
    }

    /// <summary>
    /// A tiny AVIF as a data URI, encoded once and kept in the cache; null when it cannot be produced.
    /// </summary>
    private static string? AvifProbe(IImageProcessor processor, string cache)
    {
        // A 1x1 PNG is encoded to AVIF the first time; later publishes reuse the cached result.
        var input = Path.Combine(cache, "probe-1x1.png");
        var output = Path.Combine(cache, "probe-1x1-" + CacheVersion + ".avif");
        try
        {
            if (!File.Exists(output))
            {
                // The input is rewritten whenever the output is missing, so a lost probe file is
                // regenerated.
                File.WriteAllBytes(input, Convert.FromBase64String(
                    "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));
                processor.Convert(input, output, new ImageEncodeOptions { Format = ImageEncodeFormat.Avif, Quality = 50 }, default);
            }

            var bytes = File.ReadAllBytes(output);
            return "data:image/avif;base64," + Convert.ToBase64String(bytes);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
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
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // Best effort: a leftover temp file in the cache directory is harmless.
        }
    }

    private sealed record Outcome(OptimizedImage? Image, string? Message, bool FromCache, bool Skipped = false, long OriginalBytes = 0);

    private sealed record Source(Func<Stream> Open, string Extension);
}
