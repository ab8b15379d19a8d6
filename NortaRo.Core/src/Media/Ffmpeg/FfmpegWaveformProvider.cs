using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>
/// Reduces ffmpeg's raw mono `-f s16le - pipe:1` output to a small peaks array with a chunked accumulator:
/// <see cref="Add"/> runs inside ffmpeg's stdout read callback, so it processes the raw byte chunks as they arrive and
/// keeps only the reduced peaks - never the whole PCM stream. Pure and testable.
/// </summary>
public sealed class PeakAccumulator
{
    /// <summary>Mono 48 kHz => 80 samples per peak = 600 peaks per second.</summary>
    public const int SamplesPerPeak = 80;

    private readonly List<float> _peaks = new();
    private int _inWindow;
    private float _windowMax;
    /// <summary>
    /// -1 means no byte is held. A held byte is 0..255, so any non-negative value is a real pending
    /// byte.
    /// </summary>
    private int _pendingByte = -1;

    /// <summary>
    /// Copy of the peaks seen so far, including a trailing partial window.
    /// </summary>
    public float[] Snapshot()
    {
        var current = new List<float>(_peaks);
        // A clip shorter than one window (under 80 samples) still yields a single peak this way,
        // not an empty array.
        if (_inWindow > 0) current.Add(_windowMax);
        return current.ToArray();
    }

    /// <summary>
    /// Consumes a chunk of raw PCM bytes from ffmpeg's stdout. Works directly on the byte chunk (no float array), so memory
    /// stays bounded regardless of file length; it carries an odd trailing byte in <see cref="_pendingByte"/> so a sample
    /// split across chunks is still read correctly.
    /// </summary>
    public void Add(ReadOnlySpan<byte> bytes)
    {
        int i = 0;
        if (_pendingByte >= 0 && bytes.Length > 0)
        {
            // The held byte is the low half and the new chunk's first byte the high half, since
            // s16le is little-endian. Example: a 5-byte chunk gives two samples and holds byte 4,
            // and the next chunk's byte 0 completes the third sample.
            AddSample(unchecked((short)(_pendingByte | (bytes[0] << 8)))); // finish the sample split across the buffer boundary
            _pendingByte = -1;
            i = 1;
        }
        // The condition needs two bytes, so a lone trailing byte is never read as a sample.
        while (i + 1 < bytes.Length)
        {
            AddSample(BinaryPrimitives.ReadInt16LittleEndian(bytes[i..]));
            i += 2;
        }
        // At most one byte can be left here, because the loop consumed every complete pair.
        if (i < bytes.Length) _pendingByte = bytes[i];
    }

    private void AddSample(short s)
    {
        // Dividing by 32768 maps the sample magnitude onto 0..1, the range the timeline draws.
        float normalised = Math.Abs((int)s) / 32768f;
        if (normalised > _windowMax) _windowMax = normalised;
        if (++_inWindow >= SamplesPerPeak)
        {
            _peaks.Add(_windowMax);
            // Resetting both fields keeps each peak scoped to its own 80-sample window.
            _windowMax = 0;
            _inWindow = 0;
        }
    }

    /// <summary>Resamples a fine peak array down to a display width: each output bucket takes the max of its source span, so the waveform looks denser, not interpolated.</summary>
    public static float[] Resample(float[] fine, int buckets)
    {
        // Zero or negative widths become 1, so the output array is never empty.
        buckets = Math.Max(1, buckets);
        var outArr = new float[buckets];
        // An empty input gives all-zero buckets of the requested width, not null.
        if (fine.Length == 0) return outArr;
        for (int i = 0; i < buckets; i++)
        {
            // The long arithmetic keeps i * fine.Length from overflowing int. Example: 10 fine
            // peaks into 4 buckets gives the spans [0,2), [2,5), [5,7) and [7,10).
            int from = (int)((long)i * fine.Length / buckets);
            // When buckets outnumber fine peaks, the span is forced to at least one entry.
            // Example: 3 peaks into 6 buckets repeats each source peak twice.
            int to = Math.Max(from + 1, (int)((long)(i + 1) * fine.Length / buckets));
            float max = 0;
            for (int k = from; k < Math.Min(to, fine.Length); k++)
            {
                if (fine[k] > max) max = fine[k];
            }
            outArr[i] = max;
        }
        return outArr;
    }
}

/// <summary>
/// Peaks for the timeline waveform, decoded by ffmpeg (any container libavformat reads). Result is cached two ways:
/// a small in-memory cache for the between-drags case, and a disk cache keyed by
/// `SHA-256(path | size | mtime)` so reopening a course is instant. Decode runs are capped with <see cref="DecodeTimeout"/>
/// so a corrupt input can't wedge the timeline.
/// </summary>
public sealed class FfmpegWaveformProvider : IWaveformProvider
{
    /// <summary>Hard cap on a single decode.</summary>
    public static readonly TimeSpan DecodeTimeout = TimeSpan.FromMinutes(5);

    /// <summary>Small in-memory cache - the timeline asks for the same file repeatedly during a drag; more entries would leak memory on long sessions.</summary>
    private const int MaxMemoryEntries = 16;

    private readonly IFfmpegRunner _runner;
    private readonly string? _cacheDirectory;
    private readonly ConcurrentDictionary<string, float[]> _memory = new(StringComparer.Ordinal);

    /// <summary>
    /// Constructor: <paramref name="runner"/> decodes the fine peaks; <paramref name="cacheDirectory"/> is the disk-cache
    /// folder (<c>null</c> = memory-only, used by tests so concurrent runs can't trample each other's cache and so we
    /// don't litter the user's filesystem with test artefacts).
    /// </summary>
    public FfmpegWaveformProvider(IFfmpegRunner runner, string? cacheDirectory = null)
    {
        _runner = runner;
        _cacheDirectory = cacheDirectory;
    }

    /// <summary>
    /// Returns <paramref name="buckets"/> normalised peaks, memory cache first, then disk cache, then a fresh decode.
    /// </summary>
    public async Task<float[]?> GetPeaksAsync(string path, int buckets, CancellationToken ct = default)
    {
        // A missing file returns null before any cache lookup, so a deleted file never serves
        // stale peaks.
        if (!File.Exists(path)) return null;
        // The key changes whenever size or mtime changes, so an edited file is decoded again
        // rather than read from cache.
        string key = CacheKey(path);

        if (!_memory.TryGetValue(key, out float[]? fine))
        {
            // The disk cache is tried before ffmpeg. When both give null, nothing is cached, so
            // the next call tries the decode again.
            fine = ReadDiskCache(key) ?? await DecodeAsync(path, ct).ConfigureAwait(false);
            if (fine is null) return null;
            // When full, the whole cache is dropped at once, and the entry below then starts it
            // again.
            if (_memory.Count >= MaxMemoryEntries) _memory.Clear(); // crude eviction is fine at this size
            _memory[key] = fine;
        }

        // The cache holds the fine array, and Resample builds a new array per call. Different
        // widths share one entry, and callers never get the cached array itself.
        return PeakAccumulator.Resample(fine, buckets);
    }

    // ffmpeg, not us, is the reader: `-f s16le - pipe:1` streams raw mono PCM to stdout with no temp file, and the
    // Func<Stream,...> StdoutReader hook lets us drain that stdout through a chunked accumulator so the whole PCM stream is
    // never held in memory. The reader keeps only the reduced peaks.
    private async Task<float[]?> DecodeAsync(string path, CancellationToken ct)
    {
        // Created per decode, because the stdout callback captures it and fills it while ffmpeg
        // runs.
        var accumulator = new PeakAccumulator();

        FfmpegRunResult result;
        try
        {
            result = await _runner.RunAsync(
                FfmpegArgs.WaveformPcm(path),
                new FfmpegRunOptions
                {
                    Timeout = DecodeTimeout,
                    StderrCap = 4096,
                    StdoutReader = async (stream, token) =>
                    {
                        // One 64 KiB buffer per decode. Only the bytes read in each pass are
                        // handed to the accumulator.
                        var chunk = new byte[64 * 1024];
                        int read;
                        while ((read = await stream.ReadAsync(chunk, token).ConfigureAwait(false)) > 0)
                        {
                            accumulator.Add(chunk.AsSpan(0, read));
                        }
                    }
                },
                ct).ConfigureAwait(false);
        }
        catch (FfmpegNotAvailableException)
        {
            // Host opens without ffmpeg. The timeline shows an empty waveform until ffmpeg becomes available.
            return null;
        }
        catch (FfmpegFailedException)
        {
            // Unreadable file / corrupt stream.
            return null;
        }
        // A non-zero exit or a timeout discards even the peaks already accumulated, so a partial
        // waveform is never cached.
        if (!result.Success) return null;

        var fine = accumulator.Snapshot();
        // No samples at all returns null and writes nothing, which lets CompositeWaveformProvider
        // fall through.
        if (fine.Length == 0) return null;
        WriteDiskCache(CacheKey(path), fine);
        return fine;
    }

    internal static string CacheKey(string path)
    {
        var fi = new FileInfo(path);
        // The path is lower-cased so case variants of one path share a key. Ticks use UTC, so a
        // time-zone change does not alter the key.
        string basis = $"{fi.FullName.ToLowerInvariant()}|{fi.Length}|{fi.LastWriteTimeUtc.Ticks}";
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(basis));
        // SHA-256 gives 64 hex characters, and keeping the first 32 yields a 128-bit file name.
        return Convert.ToHexString(hash)[..32];
    }

    private float[]? ReadDiskCache(string key)
    {
        if (_cacheDirectory is null) return null;
        try
        {
            string file = Path.Combine(_cacheDirectory, key + ".peaks");
            if (!File.Exists(file)) return null;
            byte[] bytes = File.ReadAllBytes(file);
            // An empty or truncated file (length not a multiple of 4) counts as a miss and leads
            // to a fresh decode.
            if (bytes.Length == 0 || bytes.Length % sizeof(float) != 0) return null;
            var peaks = new float[bytes.Length / sizeof(float)];
            // The raw float layout mirrors WriteDiskCache, which copies the same array bytes
            // without a header.
            Buffer.BlockCopy(bytes, 0, peaks, 0, bytes.Length);
            return peaks;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null; // unreadable cache file - decode afresh and overwrite it.
        }
    }

    private void WriteDiskCache(string key, float[] peaks)
    {
        if (_cacheDirectory is null) return; // memory-only (tests / hosts that opt out of the disk cache)
        try
        {
            // CreateDirectory does nothing when the folder already exists, so calling it on every
            // write is harmless.
            Directory.CreateDirectory(_cacheDirectory);
            var bytes = new byte[peaks.Length * sizeof(float)];
            Buffer.BlockCopy(peaks, 0, bytes, 0, bytes.Length);
            // WriteAllBytes replaces any existing entry for the key.
            File.WriteAllBytes(Path.Combine(_cacheDirectory, key + ".peaks"), bytes);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Can't write a cache entry (IO, or the directory is owned elsewhere) - don't fail the caller.
        }
    }
}

/// <summary>
/// Decodes the waveform with a fast provider first, falling back to a general one, so a file the fast path can't
/// read still gets its waveform.
/// </summary>
public sealed class CompositeWaveformProvider : IWaveformProvider
{
    private readonly IWaveformProvider _fast;
    private readonly IWaveformProvider _general;

    /// <summary>Assembles the fast-then-general chain.</summary>
    public CompositeWaveformProvider(IWaveformProvider fast, IWaveformProvider general)
    {
        _fast = fast;
        _general = general;
    }

    /// <summary>
    /// Tries the fast provider and uses its peaks when it produces any; otherwise defers to the general one for that file.
    /// A provider signals a decode it did not handle by returning <c>null</c>, so the chain falls through on exactly that.
    /// </summary>
    public async Task<float[]?> GetPeaksAsync(string path, int buckets, CancellationToken ct = default)
    {
        // A non-null result from the fast provider ends the chain, even when it is all zeros.
        // Cancellation thrown here propagates, and the general provider is not tried.
        float[]? peaks = await _fast.GetPeaksAsync(path, buckets, ct).ConfigureAwait(false);
        return peaks ?? await _general.GetPeaksAsync(path, buckets, ct).ConfigureAwait(false);
    }
}
