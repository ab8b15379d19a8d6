/*
 * Compresses the video and audio assets that exist in the store and have a supported extension,
 * and returns a map from asset Id to the compressed file path plus a list of user messages. Assets
 * left out of the map keep their stored bytes. Each candidate runs as its own task, but a
 * semaphore caps how many run at once. Results are cached by the SHA-256 of the source bytes, so
 * identical content is transcoded once per quality. The shared dictionary, message list, byte
 * counters and progress array are guarded by one lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using NortaRo.Core.IO;
using NortaRo.Core.Media.Ffmpeg;
using NortaRo.Core.Model;

namespace NortaRo.Publish;

/// <summary>Shrinks video and audio assets before they are packaged. Files that cannot be read or
/// compressed keep their original bytes.</summary>
public static class MediaCompression
{
    /// <summary>Bumped when the transcode settings change, so older caches are rebuilt.</summary>
    internal const string CacheVersion = "v1";
    /// <summary>
    /// Suffix of an empty marker file written when a transcode was not smaller than its source, so
    /// later runs skip that content at that quality.
    /// </summary>
    private const string KeepMarkerExtension = ".keep";

    /// <summary>
    /// When options are inactive or nothing qualifies, both the map and the message list come back
    /// empty.
    /// </summary>
    public static async Task<MediaCompressionResult> CompressAsync(
        IReadOnlyList<Asset> assets,
        IAssetStore store,
        PublishMediaOptions options,
        IProgress<double>? progress,
        CancellationToken ct)
    {
        var messages = new List<string>();
        var files = new Dictionary<string, string>(StringComparer.Ordinal);

        if (!options.IsActive)
        {
            return new MediaCompressionResult(files, messages);
        }

        var candidates = assets
            .Where(a => a.Kind is AssetKind.Video or AssetKind.Audio && store.Exists(a) && IsSupported(a.FileName))
            .ToList();

        if (candidates.Count == 0)
        {
            return new MediaCompressionResult(files, messages);
        }

        var cache = options.CacheDirectory ?? Path.Combine(Path.GetTempPath(), "NortaRo", "publish-cache");
        Directory.CreateDirectory(cache);

        // Math.Max keeps at least one slot, so a ParallelJobs of zero or less still lets work
        // proceed.
        var gate = new SemaphoreSlim(Math.Max(1, options.ParallelJobs));
        // Overall progress is the mean of per-candidate fractions; with 4 candidates, one done and
        // one at 0.5, it is 1.5 / 4 = 0.375.
        var fractions = new double[candidates.Count];
        var lockObj = new object();
        long originalBytes = 0;
        long savedBytes = 0;
        int reused = 0;

        void ReportOverall(int index, double fraction)
        {
            double total;
            lock (lockObj)
            {
                fractions[index] = fraction;
                total = fractions.Sum() / fractions.Length;
            }

            progress?.Report(total);
        }

        var tasks = candidates.Select((asset, index) => Task.Run(async () =>
        {
            await gate.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                var source = store.GetFilePath(asset);
                var outcome = await CompressOneAsync(asset, source, cache, options, f => ReportOverall(index, f), ct)
                    .ConfigureAwait(false);

                // Tasks finish concurrently and Dictionary and List are not thread-safe, so every
                // update goes through the lock.
                lock (lockObj)
                {
                    if (outcome.Message is not null)
                    {
                        messages.Add(outcome.Message);
                    }

                    if (outcome.Path is not null)
                    {
                        files[asset.Id] = outcome.Path;
                        // Sizes are read from disk for cache hits too. Saved bytes are the source
                        // length minus the compressed length.
                        originalBytes += new FileInfo(source).Length;
                        savedBytes += new FileInfo(source).Length - new FileInfo(outcome.Path).Length;
                        if (outcome.FromCache)
                        {
                            reused++;
                        }
                    }
                }
            }
            finally
            {
                gate.Release();
                // Runs after success, skip or failure, so each candidate's fraction ends at 1 and
                // the overall figure can reach 1.
                ReportOverall(index, 1);
            }
        }, ct)).ToList();

        await Task.WhenAll(tasks).ConfigureAwait(false);

        if (files.Count > 0)
        {
            // A summary goes first only when something was compressed; for example, 3,145,728
            // saved bytes print as "3.0 MB smaller".
            messages.Insert(0,
                $"Media: {files.Count} of {candidates.Count} file(s) compressed ({options.Quality}), " +
                $"{savedBytes / 1024.0 / 1024.0:0.0} MB smaller" +
                (reused > 0 ? $", {reused} reused from the cache." : "."));
        }

        return new MediaCompressionResult(files, messages);
    }

    /// <summary>
    /// Lowercasing makes the check case-insensitive; a name without an extension yields an empty
    /// string and is rejected.
    /// </summary>
    public static bool IsSupported(string fileName)
    {
        var extension = Path.GetExtension(fileName).ToLowerInvariant();
        return extension is ".mp4" or ".m4v" or ".webm" or ".mp3" or ".m4a" or ".ogg";
    }

    /// <summary>
    /// A 64-character SHA-256 hex string is cut to 40 characters. Including CacheVersion means a
    /// new version no longer matches old entries.
    /// </summary>
    public static string CacheName(string contentHash, MediaQuality quality, string extension)
        => $"{contentHash[..Math.Min(40, contentHash.Length)]}-{quality}-{CacheVersion}{extension.ToLowerInvariant()}";

    private static async Task<Outcome> CompressOneAsync(
        Asset asset,
        string source,
        string cache,
        PublishMediaOptions options,
        Action<double> report,
        CancellationToken ct)
    {
        var extension = Path.GetExtension(asset.FileName);

        string hash;
        await using (var stream = File.OpenRead(source))
        {
            hash = Convert.ToHexString(await SHA256.HashDataAsync(stream, ct).ConfigureAwait(false));
        }

        var target = Path.Combine(cache, CacheName(hash, options.Quality, extension));
        var keep = target + KeepMarkerExtension;

        if (File.Exists(target))
        {
            return new Outcome(target, null, FromCache: true);
        }

        // The marker records an earlier result that was not smaller: no path and no message. The
        // reused counter only counts outcomes with a path, so it ignores this case.
        if (File.Exists(keep))
        {
            return new Outcome(null, null, FromCache: true);
        }

        var info = await options.Probe.ProbeAsync(source, ct).ConfigureAwait(false);

        if (info is null)
        {
            // A probe result of null leaves the asset unchanged and adds a notice.
            return new Outcome(null, $"Media '{asset.OriginalName}' could not be read and was published as it is.", false);
        }

        // A GUID-based name keeps parallel jobs from colliding, and writing inside the cache
        // directory keeps the later move within that directory.
        var temp = Path.Combine(cache, "tmp-" + Guid.NewGuid().ToString("N") + extension);

        try
        {
            var succeeded = await options.Transcoder.CompressAsync(source, temp, options.Quality, info, new Progress<double>(report), ct)
                .ConfigureAwait(false);

            if (!succeeded)
            {
                return new Outcome(null, null, FromCache: false);
            }

            // Output that is not smaller is discarded and marked with a keep file, so the source
            // is published unchanged.
            if (new FileInfo(temp).Length >= new FileInfo(source).Length)
            {
                File.Delete(temp);
                await File.WriteAllBytesAsync(keep, [], ct).ConfigureAwait(false);
                return new Outcome(null, null, FromCache: false);
            }

            // The cache name appears only after a finished transcode. Overwrite covers two assets
            // with identical content finishing at the same time.
            File.Move(temp, target, overwrite: true);
            return new Outcome(target, null, FromCache: false);
        }
        catch (FfmpegFailedException ex)
        {
            TryDelete(temp);
            return new Outcome(null, $"Media '{asset.OriginalName}' could not be compressed and was published as it is: {ex.Message}", false);
        }
        catch
        {
            TryDelete(temp);
            throw;
        }
    }

    /// <summary>
    /// Best-effort removal: I/O and access errors are swallowed so cleanup never hides the original
    /// exception.
    /// </summary>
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
        }
    }

    /// <summary>
    /// A non-null Path means publish the compressed file; Message is an optional notice; FromCache
    /// marks a result found from an earlier run.
    /// </summary>
    private sealed record Outcome(string? Path, string? Message, bool FromCache);
}
