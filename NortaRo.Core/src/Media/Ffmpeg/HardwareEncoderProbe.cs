using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>
/// Detects, verifies and records which H.264 encoder is usable, then remembers it.
///
/// Detection alone is not enough. An ffmpeg build can list an encoder that fails the moment it
/// is used, so each candidate is tried with a real encode and a playback of the result.
///
/// The verified answer is stored under a key supplied by the caller, so that a changed setup
/// is probed again instead of trusting an old answer.
/// </summary>
public sealed class HardwareEncoderProbe : IHardwareEncoderProbe
{
    /// <summary>Prefixed to the cache key so that answers from an older probe are not reused.</summary>
    public const string BlockVersion = "block2";

    /// <summary>Longest a single probe run may take. Anything longer is a hung driver.</summary>
    private static readonly TimeSpan ProbeTimeout = TimeSpan.FromSeconds(20);

    private readonly IFfmpegRunner _runner;
    private readonly string? _cacheFile;
    private readonly Func<CancellationToken, Task<string?>> _cacheKey;
    /// <summary>
    /// Returns null by default, which means no answer is ever loaded from or saved to the cache
    /// file.
    /// </summary>
    private string? _key;
    private readonly IReadOnlyList<HardwareVideoEncoder> _candidates;
    private readonly string _workDirectory;

    private readonly object _gate = new();
    /// <summary>
    /// Shared by every caller until it ends; a completed run is handed back again, so a probe that
    /// found nothing is not repeated until MarkBroken clears it.
    /// </summary>
    private Task<HardwareVideoEncoder>? _probe;
    private readonly HashSet<HardwareVideoEncoder> _broken = new();
    private HardwareVideoEncoder? _known;

    public HardwareEncoderProbe(
        IFfmpegRunner runner,
        string? cacheFile = null,
        Func<CancellationToken, Task<string?>>? cacheKey = null,
        IReadOnlyList<HardwareVideoEncoder>? candidates = null,
        string? workDirectory = null)
    {
        _runner = runner;
        _cacheFile = cacheFile;
        _cacheKey = cacheKey ?? (_ => Task.FromResult<string?>(null));
        _candidates = candidates ?? HardwareEncoderArgs.ProbeOrder;
        _workDirectory = workDirectory ?? Path.GetTempPath();
    }

    /// <summary>How many probes actually ran, for tests and for diagnostics.</summary>
    public int ProbeRuns { get; private set; }

    public TimeSpan? LastProbeTime { get; private set; }

    /// <summary>The answer already at hand, without probing. Null until a probe has answered.</summary>
    public HardwareVideoEncoder? Known
    {
        get { lock (_gate) return _known; }
    }

    public Task<HardwareVideoEncoder> GetAsync(CancellationToken ct = default)
    {
        lock (_gate)
        {
            // Cached after any finished probe, including a None answer, so later calls never start
            // a new probe.
            if (_known is { } known) return Task.FromResult(known);

            // One probe at a time even when batch workers all ask together, and a failed
            // probe is allowed to be asked again.
            if (_probe is null || _probe.IsCanceled || _probe.IsFaulted)
                _probe = Task.Run(() => ProbeAsync(CancellationToken.None), CancellationToken.None);
            return _probe.WaitAsync(ct);
        }
    }

    /// <summary>Encoders found broken at run time, for logging and tests.</summary>
    public IReadOnlyCollection<HardwareVideoEncoder> Broken
    {
        get { lock (_gate) return [.. _broken]; }
    }

    /// <summary>
    /// A pass that claimed one of these produced nothing usable. Remember it and take the
    /// next candidate; the whole point is that premium output keeps working silently.
    /// </summary>
    public void MarkBroken(HardwareVideoEncoder encoder)
    {
        // None is the software answer and is never held against anything.
        if (encoder == HardwareVideoEncoder.None) return;

        lock (_gate)
        {
            // A duplicate report changes nothing and does not rewrite the cache.
            if (!_broken.Add(encoder)) return;
            _known = null;
            // Clearing both makes the next GetAsync probe again, skipping every encoder in the
            // broken set.
            _probe = null;
        }

        // Whatever was cached was wrong, or we would not be here.
        Save(HardwareVideoEncoder.None, BrokenText());
    }

    private string? BrokenText()
    {
        // Sorted by enum value so the same set always writes the same text, e.g. "3,1" becomes
        // "1,3".
        lock (_gate) return _broken.Count == 0 ? null : string.Join(",", _broken.OrderBy(e => (int)e));
    }

    private async Task<HardwareVideoEncoder> ProbeAsync(CancellationToken ct)
    {
        string? key;
        try { key = await _cacheKey(ct).ConfigureAwait(false); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            key = null;
        }

        if (key is not null) key = BlockVersion + "|" + key;
        // Save reads this field, so MarkBroken before any probe has run saves nothing.
        _key = key;

        bool any;
        lock (_gate) any = _broken.Count > 0;

        // Once an encoder has failed at run time the cached answer cannot be trusted.
        if (!any && key is not null && Load(key) is { } cached)
        {
            lock (_gate) _known = cached;
            return cached;
        }

        lock (_gate) ProbeRuns++;

        var watch = Stopwatch.StartNew();
        var found = HardwareVideoEncoder.None;

        try
        {
            foreach (var candidate in _candidates)
            {
                ct.ThrowIfCancellationRequested();
                // A candidate that failed at run time is never retried within this instance.
                lock (_gate) { if (_broken.Contains(candidate)) continue; }
                if (await WorksAsync(candidate, ct).ConfigureAwait(false)) { found = candidate; break; }
            }
        }
        catch (FfmpegNotAvailableException) { return HardwareVideoEncoder.None; }

        LastProbeTime = watch.Elapsed;
        lock (_gate) _known = found;

        // Only worth remembering when the build could be identified at all.
        if (key is not null) Save(found, BrokenText());
        return found;
    }

    /// <summary>
    /// Runs a short test encode through the candidate and then plays the result back. The
    /// encoder counts as working only when both runs succeed.
    /// </summary>
    private async Task<bool> WorksAsync(HardwareVideoEncoder encoder, CancellationToken ct)
    {
        var source = Path.Combine(_workDirectory, $"clippath_probe_{Guid.NewGuid():N}.ts");
        var options = new FfmpegRunOptions
        {
            OperationTag = "encoder-probe",
            Timeout = ProbeTimeout,
        };
        try
        {
            var make = HardwareEncoderArgs.ProbeEncode(encoder, source);
            var made = await _runner.RunAsync(make, options, ct).ConfigureAwait(false);
            // Exit success alone is not trusted; the file must also exist.
            if (!made.Success || !File.Exists(source)) return false;

            ct.ThrowIfCancellationRequested();

            var play = HardwareEncoderArgs.ProbeDecode(source);
            var played = await _runner.RunAsync(play, options, ct).ConfigureAwait(false);
            return played.Success;
        }
        finally
        {
            // Runs on success, failure and cancellation so probe files do not pile up in the work
            // directory.
            try { if (File.Exists(source)) File.Delete(source); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        }
    }

    private sealed record CacheEntry(string Key, HardwareVideoEncoder Encoder, string? Broken, DateTime ProbedUtc);

    private HardwareVideoEncoder? Load(string key)
    {
        if (_cacheFile is null || !File.Exists(_cacheFile)) return null;
        try
        {
            var entry = JsonSerializer.Deserialize<CacheEntry>(File.ReadAllText(_cacheFile));
            // An unknown enum value from a hand-edited or newer file is treated as a miss.
            return entry is not null && entry.Key == key && Enum.IsDefined(entry.Encoder) ? entry.Encoder : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException) { return null; }
    }

    private void Save(HardwareVideoEncoder encoder, string? broken)
    {
        if (_cacheFile is null || _key is null) return;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_cacheFile))!);
            File.WriteAllText(_cacheFile, JsonSerializer.Serialize(
                new CacheEntry(_key, encoder, broken, DateTime.UtcNow)));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Best effort only. A cache that cannot be written must not fail the run.
        }
    }
}
