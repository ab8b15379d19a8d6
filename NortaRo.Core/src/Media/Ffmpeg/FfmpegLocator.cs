using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace NortaRo.Core.Media.Ffmpeg;

// Anything that prints "ffmpeg version X" counts as working, anything else does not; a probe that throws means the
// candidate is skipped.
public sealed partial class FfmpegLocator : IFfmpegLocator
{
    public static readonly TimeSpan VersionTimeout = TimeSpan.FromSeconds(10);

    private readonly string? _appBase;
    private readonly Func<string?> _pathVariable;
    private readonly Func<string, CancellationToken, Task<string?>> _versionProbe;
    private readonly SemaphoreSlim _gate = new(1, 1);
    private string? _userPath;
    private bool _resolved;

    public event EventHandler? Changed;

    // Defaults: the running application's directory, the PATH variable and real process probing.
    public FfmpegLocator(string? appBaseDirectory = null, Func<string?>? pathVariable = null,
        Func<string, CancellationToken, Task<string?>>? versionProbe = null)
    {
        _appBase = appBaseDirectory ?? AppContext.BaseDirectory;
        _pathVariable = pathVariable ?? (() => Environment.GetEnvironmentVariable("PATH"));
        _versionProbe = versionProbe ?? FfmpegProcess.ReadVersionLineAsync;
    }

    // Changing the value clears the current result at once and makes the next GetAsync resolve again.
    public string? UserPath
    {
        get => _userPath;
        set
        {
            var next = string.IsNullOrWhiteSpace(value) ? null : value.Trim();
            // Ordinal comparison, so a change of case alone still counts as a new path and
            // triggers re-resolution.
            if (string.Equals(next, _userPath, StringComparison.Ordinal)) return;
            _userPath = next;
            _resolved = false;
            // Cleared before the event so handlers already see no current binary.
            Current = null;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public FfmpegInfo? Current { get; private set; }

    public async Task<FfmpegInfo?> GetAsync(CancellationToken ct = default) =>
        _resolved ? Current : await RefreshAsync(ct).ConfigureAwait(false);

    public async Task<FfmpegInfo?> RefreshAsync(CancellationToken ct = default)
    {
        // Only one resolution runs at a time; a second caller waits and then probes again itself.
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            FfmpegInfo? found = null;
            foreach (var candidate in FfmpegCandidates.Enumerate(_userPath, _appBase, _pathVariable()))
            {
                // Missing files are skipped before probing, so no process is started for the many
                // PATH folders without ffmpeg.
                if (!File.Exists(candidate.Path)) continue;
                var info = await ValidateAsync(candidate.Path, candidate.Source, ct).ConfigureAwait(false);
                if (info != null) { found = info; break; }
            }
            // Changed fires only when the record differs by value, so a repeat refresh that finds
            // the same binary stays quiet.
            var changed = !Equals(found, Current);
            Current = found;
            _resolved = true;
            if (changed) Changed?.Invoke(this, EventArgs.Empty);
            return found;
        }
        finally { _gate.Release(); }
    }

    // Checks a single path (a file or a folder holding the executable); a bad file gives null rather than an
    // exception. Unlike RefreshAsync it never touches Current.
    public Task<FfmpegInfo?> TestAsync(string path, CancellationToken ct = default)
    {
        var trimmed = path.Trim().Trim('"');
        if (Directory.Exists(trimmed)) trimmed = Path.Combine(trimmed, FfmpegCandidates.ExecutableName);
        // The full path is stored so the result does not depend on the working directory later on.
        return !File.Exists(trimmed) ? Task.FromResult<FfmpegInfo?>(null) : ValidateAsync(Path.GetFullPath(trimmed), FfmpegSource.UserSetting, ct);
    }

    private async Task<FfmpegInfo?> ValidateAsync(string path, FfmpegSource source, CancellationToken ct)
    {
        string? line;
        try { line = await _versionProbe(path, ct).ConfigureAwait(false); }
        catch (OperationCanceledException) { throw; }
        catch { return null; }
        var version = ParseVersionLine(line);
        // line is non-null here because ParseVersionLine returns null for a null line.
        return version == null ? null : new FfmpegInfo(path, version, source, line!);
    }

    // "ffmpeg version 6.1.1-3ubuntu5 Copyright ..." - the version is the first token after "version";
    // "ffprobe version ..." is accepted too.
    public static string? ParseVersionLine(string? line)
    {
        if (line == null) return null;
        var match = VersionLine().Match(line);
        return match.Success ? match.Groups[1].Value : null;
    }

    /// <summary>
    /// Anchored at the start, so a line that merely mentions "ffmpeg version" further in is
    /// rejected.
    /// </summary>
    [GeneratedRegex(@"^\s*ff(?:mpeg|probe) version\s+(\S+)", RegexOptions.IgnoreCase)]
    private static partial Regex VersionLine();
}
