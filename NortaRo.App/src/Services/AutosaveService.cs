using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using NortaRo.Core;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using Microsoft.Extensions.Logging;
using Dispatcher = System.Windows.Threading.Dispatcher;
using DispatcherPriority = System.Windows.Threading.DispatcherPriority;
using DispatcherTimer = System.Windows.Threading.DispatcherTimer;

namespace NortaRo.App.Services;

/// <summary>
/// Keeps a safety copy of the project in appdata so unsaved work survives a crash.
///
/// The copy is a real saved project (same package format) kept under a session name of its own:
/// the working project is never touched, so it cannot be left half written or later mistaken
/// for a file you saved. When a document is no longer dirty the copy is cleared again.
/// </summary>
public sealed class AutosaveService : IDisposable
{
    private readonly ILogger _log;
    private DispatcherTimer? _timer;
    private string? _lastHash;
    private WeakReference<ProjectDocument>? _lastDoc;
    private long _lastEditCount;
    private bool _saving;
    /// <summary>Bumped when a copy is discarded so a save in flight cannot bring it back.</summary>
    private int _generation;
    /// <summary>The session id, fixed at construction: process id plus a random part.</summary>
    private readonly string _session = $"{Environment.ProcessId}-{Guid.NewGuid():N}"[..20];

    /// <summary>The packer's own record of what inside the copy is unchanged, kept between passes
    /// and reset whenever the copy is discarded.</summary>
    private readonly PackageSaveState _packageState = new() { Options = IncrementalSaveOptions.Default with { KeepBackup = false } };

    public AutosaveService(string directory, ILogger<AutosaveService> log)
    {
        Directory = directory;
        _log = log;
    }

    public string Directory { get; }

    /// <summary>The last failure; only the first of a run of failures is reported.</summary>
    public string? LastError { get; private set; }

    public void Start(Func<ProjectDocument?> current, TimeSpan interval)
    {
        _timer?.Stop();
        _timer = new DispatcherTimer(DispatcherPriority.Background) { Interval = interval };
        _timer.Tick += async (_, _) => await SaveNowAsync(current());
        _timer.Start();
    }

    /// <returns>True when a copy was actually written.</returns>
    public async Task<bool> SaveNowAsync(ProjectDocument? doc)
    {
        // A tick that fires while a write is still awaiting is dropped rather than queued, so two
        // passes never write the same package or share the incremental state at once.
        if (_saving) return false;
        // Nothing unsaved means nothing worth keeping, so a clean or absent document also clears
        // any copy left from earlier edits.
        if (doc is null || !doc.IsDirty)
        {
            Discard();
            return false;
        }
        var editCount = doc.EditCount;
        // Cheap early out before serializing: same live document, same edit count and the package
        // still on disk. The weak reference keeps a closed document collectable.
        if (_lastHash is not null && _lastDoc?.TryGetTarget(out var lastDoc) == true && ReferenceEquals(lastDoc, doc) && editCount == _lastEditCount && File.Exists(PackagePath)) return false;

        _saving = true;
        try
        {
            var generation = _generation;
            var json = doc.SerializeForSave();
            // Hashing runs off the dispatcher; the serialized bytes are hashed, so edits that were
            // undone give the same hash and skip the write.
            var hash = await Task.Run(() => Convert.ToHexString(SHA256.HashData(json)));
            if (hash == _lastHash && File.Exists(PackagePath))
            {
                Remember(doc, editCount);
                return false;
            }
            // A Discard during the await bumps the generation; writing now would bring back a copy
            // that was just cleared.
            if (generation != _generation) return false;

            System.IO.Directory.CreateDirectory(Directory);
            // The description is written before the package so a crash mid-write still leaves a
            // json naming this process, which FindRecoverable can find.
            await WriteMetaAsync(new Meta(doc.FilePath, doc.Project.Title, DateTime.UtcNow, Environment.ProcessId));

            // The package format, with the incremental state kept between passes so unchanged
            // content need not be written again.
            await ProjectFile.SaveJsonAsync(json, doc.Project.Assets.ToList(), doc.Assets, PackagePath, _packageState);
            // Discard may have run while the package was being written; that write is undone here
            // instead of being left behind.
            if (generation != _generation)
            {
                Discard();
                return false;
            }
            // Written again after the package so SavedAt reflects when the copy became complete.
            await WriteMetaAsync(new Meta(doc.FilePath, doc.Project.Title, DateTime.UtcNow, Environment.ProcessId));

            _lastHash = hash;
            Remember(doc, editCount);
            _log.LogDebug("Autosaved {Title} to {Path}", doc.Project.Title, PackagePath);
            // Only a change from failing to working raises Recovered; ordinary successes stay
            // quiet.
            if (LastError is not null)
            {
                LastError = null;
                _log.LogInformation("Autosave works again");
                Recovered?.Invoke();
            }
            return true;
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            // Says so once when the copy stops (repeats are only logged) and again when it works.
            var first = LastError is null;
            // Set before the check so LastError always holds the latest message, while the shell
            // is told only on the first failure.
            LastError = ex.Message;
            if (first)
            {
                _log.LogWarning(ex, "Autosave failed");
                Failed?.Invoke("Autosave failed, so there is no safety copy of your recent changes: " + ex.Message.TrimEnd('.') + ". Save your work (Ctrl+S).");
            }
            else _log.LogDebug(ex, "Autosave failed again");
            return false;
        }
        finally
        {
            _saving = false;
        }
    }

    /// <summary>Raised on the dispatcher when a copy cannot be written, so the shell can put it in plain words.</summary>
    public event Action<string>? Failed;

    /// <summary>Raised on the dispatcher when copies work again after failing.</summary>
    public event Action? Recovered;

    private async Task WriteMetaAsync(Meta meta)
    {
        // Written to a temp file and moved over, so a reader never sees a half-written
        // description.
        var temp = MetaPath + ".tmp";
        await File.WriteAllTextAsync(temp, JsonSerializer.Serialize(meta));
        File.Move(temp, MetaPath, overwrite: true);
    }

    private void Remember(ProjectDocument doc, long editCount)
    {
        _lastDoc = new WeakReference<ProjectDocument>(doc);
        _lastEditCount = editCount;
    }

    /// <summary>
    /// Deletes this run's copy and forgets it, so the next one writes afresh.
    /// </summary>
    public void Discard()
    {
        // Runs first so any save in flight sees the change at its next generation check.
        _generation++;
        _lastHash = null;
        _lastDoc = null;
        // The incremental record describes the deleted package; keeping it would let the next pass
        // skip content that is no longer on disk.
        _packageState.Reset();
        TryDelete(PackagePath);
        TryDelete(MetaPath);
    }

    /// <summary>
    /// Where this session's copy and its description are kept.
    /// </summary>
    private string PackagePath => Path.Combine(Directory, _session + ".cfproj");
    private string MetaPath => Path.Combine(Directory, _session + ".json");

    /// <summary>Copies left behind by runs that died without saying so, minus the ones another
    /// live copy of this program is still working on.</summary>
    public IReadOnlyList<RecoveryItem> FindRecoverable()
    {
        var items = new List<RecoveryItem>();
        if (!System.IO.Directory.Exists(Directory)) return items;
        foreach (var meta in System.IO.Directory.EnumerateFiles(Directory, "*.json"))
        {
            try
            {
                var file = Path.ChangeExtension(meta, ".cfproj");
                // This run's own copy is never offered back to itself.
                if (string.Equals(meta, MetaPath, StringComparison.OrdinalIgnoreCase)) continue;
                var info = JsonSerializer.Deserialize<Meta>(File.ReadAllText(meta));
                // A copy whose process is still running belongs to another open session and is
                // left alone.
                if (info is not null && IsAlive(info.ProcessId)) continue;
                // A description without its package, or one that deserializes to null, is cleaned
                // up; a package without a description is never listed.
                if (info is not null && File.Exists(file))
                    items.Add(new RecoveryItem(file, info.OriginalPath, info.Title, info.SavedAt));
                else TryDelete(meta);
            }
            catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
            {
                _log.LogWarning(ex, "Unreadable autosave {File}", meta);
            }
        }
        return items.OrderByDescending(i => i.SavedAt).ToList();
    }

    /// <summary>
    /// Autosave copies whose original is the given project file, newest first.
    /// </summary>
    public IReadOnlyList<RecoveryItem> FindCopiesOf(string originalPath)
    {
        var items = new List<RecoveryItem>();
        if (!System.IO.Directory.Exists(Directory)) return items;
        // Both sides are made full paths so relative and absolute spellings of the same file
        // match; comparison ignores case.
        var full = Path.GetFullPath(originalPath);
        foreach (var meta in System.IO.Directory.EnumerateFiles(Directory, "*.json"))
        {
            try
            {
                var file = Path.ChangeExtension(meta, ".cfproj");
                // Unlike FindRecoverable, copies of live sessions, this one included, are listed
                // here too.
                if (!File.Exists(file)) continue;
                var info = JsonSerializer.Deserialize<Meta>(File.ReadAllText(meta));
                if (info?.OriginalPath is { } path && string.Equals(Path.GetFullPath(path), full, StringComparison.OrdinalIgnoreCase))
                    items.Add(new RecoveryItem(file, info.OriginalPath, info.Title, info.SavedAt));
            }
            catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
            {
                _log.LogDebug(ex, "Unreadable autosave {File}", meta);
            }
        }
        return items.OrderByDescending(i => i.SavedAt).ToList();
    }

    public static void Delete(RecoveryItem item)
    {
        TryDelete(item.ProjectPath);
        TryDelete(Path.ChangeExtension(item.ProjectPath, ".json"));
    }

    private static bool IsAlive(int pid)
    {
        // A reused or current process id must not hide leftovers, so the current process never
        // counts as another live session.
        if (pid == Environment.ProcessId) return false; // this run is not another live session
        try
        {
            using var process = Process.GetProcessById(pid);
            // The name check stops an unrelated process that inherited the dead run's id from
            // keeping its copy hidden.
            return !process.HasExited && process.ProcessName.StartsWith("NortaRo", StringComparison.OrdinalIgnoreCase);
        }
        catch (ArgumentException) { return false; }
        catch (InvalidOperationException) { return false; }
    }

    private static void TryDelete(string path)
    {
        try
        {
            // Missing files are not an error; failures are swallowed because cleanup is best
            // effort.
            if (File.Exists(path)) File.Delete(path);
        }
        catch (IOException) { } // still open somewhere: the next sweep retries
        catch (UnauthorizedAccessException) { }
    }

    public void Dispose() => _timer?.Stop();

    private sealed record Meta(string? OriginalPath, string Title, DateTime SavedAt, int ProcessId);
}
