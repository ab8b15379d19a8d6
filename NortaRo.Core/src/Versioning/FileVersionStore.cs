/*
 * Keeps a project's version history on disk as deduplicated snapshots: each version is a zip
 * archive under versions holding the project JSON, an asset manifest and metadata, while each
 * asset content is stored once under blobs, named by its uppercase SHA-256 hex. Create copies and
 * hashes assets into blobs first and writes the archive last; LoadAsync and LoadProject read an
 * archive back. Delete and ApplyRetention remove archives, then sweep blobs that no archive on
 * disk still lists. An id-sorted metadata list and a per-file hash cache are shared state, and
 * every method that changes archives, blobs or these caches holds _gate.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using NortaRo.Core.IO;
using NortaRo.Core.IO.Parts;
using NortaRo.Core.Model;

namespace NortaRo.Core.Versioning;

public sealed class FileVersionStore : IVersionStore
{
    public const string FolderSuffix = ".history";

    private const string VersionsFolder = "versions";
    private const string BlobsFolder = "blobs";
    private const string VersionExtension = ".cfv";
    private const string MetaEntry = "meta.json";
    private const string ProjectEntry = "project.json";
    private const string AssetsEntry = "assets.json";

    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading, and the manifest and meta
    /// entries are both written and read with these same options.
    /// </summary>
    private static readonly JsonSerializerOptions s_json = new(JsonSerializerDefaults.Web);

    private readonly string _root;
    /// <summary>
    /// Null until EnsureCache first runs; afterwards kept sorted by id and changed only under
    /// _gate, so it matches the archives this store has written or removed.
    /// </summary>
    private List<VersionInfo>? _cache;
    private readonly object _gate = new();
    /// <summary>
    /// Keyed by the asset's safe name, case-insensitively; holds the length and last-write ticks
    /// seen when the content was hashed, so an unchanged file skips rehashing. It is touched only
    /// from StoreBlob, under _gate.
    /// </summary>
    private readonly Dictionary<string, (long Length, long TicksUtc, string Sha256)> _hashCache =
        new(StringComparer.OrdinalIgnoreCase);

    public FileVersionStore(string historyDirectory)
    {
        // Made absolute once, so Folder and every combined path stay valid if the working
        // directory changes later.
        _root = Path.GetFullPath(historyDirectory);
    }

    /// <summary>The sibling folder keeping a project's history.</summary>
    public static string HistoryFolderFor(string projectPath) =>
        Path.GetFullPath(projectPath) + FolderSuffix;

    public string Folder => _root;

    private string VersionPath(string id) => Path.Combine(_root, VersionsFolder, id + VersionExtension);
    private string BlobPath(string hash) => Path.Combine(_root, BlobsFolder, hash);

    /// <summary>
    /// Path of the stored blob with the given SHA-256 hash, or null when there is none.
    /// </summary>
    public string? FindBlob(string sha256)
    {
        // Only exactly 64 hex characters pass, so the name handed to Path.Combine can hold no
        // separator or dot segment.
        if (string.IsNullOrEmpty(sha256) || sha256.Length != 64
            || !sha256.All(Uri.IsHexDigit))
        {
            return null;
        }
        // Blobs are named with Convert.ToHexString, which is uppercase, so a lowercase query such
        // as "ab12…" is looked up as "AB12…".
        var path = BlobPath(sha256.ToUpperInvariant());
        return File.Exists(path) ? path : null;
    }

    /// <summary>Content hash for a packed asset name.</summary>
    public string? FindAssetHash(string fileName)
    {
        // Newest version that still holds this media file; version ids sort in
        // time. An unreadable archive is skipped.
        foreach (var version in List().OrderByDescending(v => v.Id, StringComparer.Ordinal))
        {
            try
            {
                // Each archive is opened in turn until a match is found, so a miss costs one open
                // per version.
                using var zip = ZipFile.OpenRead(VersionPath(version.Id));
                using var assets = zip.GetEntry(AssetsEntry)?.Open();
                if (assets is null) continue;
                var entries = JsonSerializer.Deserialize<List<AssetEntry>>(assets, s_json) ?? [];
                var hit = entries.FirstOrDefault(e =>
                    string.Equals(e.FileName, fileName, StringComparison.OrdinalIgnoreCase));
                if (hit is not null) return hit.Hash;
            }
            catch (Exception ex) when (ex is IOException or InvalidDataException
                or System.Text.Json.JsonException or UnauthorizedAccessException)
            {
                // A damaged version is ignored.
            }
        }
        // No readable version lists the name.
        return null;
    }

    public IReadOnlyList<VersionInfo> List()
    {
        // Returns a copy, so callers can enumerate it while another thread changes the cache.
        lock (_gate) return [.. EnsureCache()];
    }

    private List<VersionInfo> EnsureCache()
    {
        // The caller must hold _gate, since the list is built and later changed in place.
        if (_cache is not null) return _cache;
        _cache = [];
        var dir = Path.Combine(_root, VersionsFolder);
        if (Directory.Exists(dir))
        {
            foreach (var file in Directory.EnumerateFiles(dir, "*.cfv"))
            {
                var meta = ReadMeta(file);
                // Archives without readable metadata are left out of the list but stay on disk,
                // and their blobs still count as referenced.
                if (meta is not null) _cache.Add(meta);
            }
        }
        // Ids start with a fixed-width timestamp, so ordinal order is creation order.
        _cache.Sort((a, b) => string.CompareOrdinal(a.Id, b.Id));
        return _cache;
    }

    private static VersionInfo? ReadMeta(string file)
    {
        try
        {
            using var zip = ZipFile.OpenRead(file);
            using var stream = zip.GetEntry(MetaEntry)?.Open();
            // A missing meta entry gives null, as does JSON that deserializes to null.
            return stream is null ? null : JsonSerializer.Deserialize<VersionInfo>(stream, s_json);
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException
            or System.Text.Json.JsonException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    // ------------------------------------------------------------------
    // Write path
    // ------------------------------------------------------------------

    public Task<VersionInfo> CreateAsync(
        VersionSnapshot snapshot,
        IAssetStore assets,
        string note,
        bool automatic,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        ArgumentNullException.ThrowIfNull(assets);
        // The lock is held from the first blob to the finished archive, so a Delete or retention
        // pass cannot collect the new version's blobs before the archive that lists them exists.
        return Task.Run(() => { lock (_gate) return Create(snapshot, assets, note, automatic, ct); }, ct);
    }

    /// <summary>Runs under <c>_gate</c>, which <see cref="CreateAsync"/> holds, as does <see cref="StoreBlob"/>.</summary>
    private VersionInfo Create(
        VersionSnapshot snapshot, IAssetStore assets, string note, bool automatic, CancellationToken ct)
    {
        var entries = new List<AssetEntry>();
        // SizeBytes is the logical size: project JSON bytes plus every listed asset's bytes, even
        // when a blob was reused. Example: 2,000 bytes of JSON and assets of 500 and 300 bytes
        // give 2,800.
        long size = Encoding.UTF8.GetByteCount(snapshot.ProjectJson);

        Directory.CreateDirectory(Path.Combine(_root, BlobsFolder));
        Directory.CreateDirectory(Path.Combine(_root, VersionsFolder));

        foreach (var asset in snapshot.Assets)
        {
            ct.ThrowIfCancellationRequested();
            // Assets the store no longer has are skipped, yet AssetCount below still counts every
            // asset in the snapshot.
            if (!assets.Exists(asset)) continue;
            (string Hash, long Bytes) stored;
            try
            {
                stored = StoreBlob(assets, asset, ct);
            }
            catch (AssetDamagedException)
            {
                // The asset is retried once if it still exists; a second AssetDamagedException
                // propagates and no archive is written.
                if (!assets.Exists(asset)) continue;
                stored = StoreBlob(assets, asset, ct);
            }
            var (hash, bytes) = stored;
            entries.Add(new AssetEntry(asset.FileName, hash));
            size += bytes;
        }

        var now = DateTime.UtcNow;
        // The timestamp is 18 characters, so ids sort by time in ordinal order, and the suffix
        // from Ids.New() separates versions made in the same millisecond.
        var id = now.ToString("yyyyMMddTHHmmssfff")
            + "-" + Model.Ids.New()[..4];
        var info = new VersionInfo(
            Id: id,
            CreatedUtc: now,
            Note: note?.Trim() ?? string.Empty,
            IsAutomatic: automatic,
            Title: snapshot.Title,
            SlideCount: snapshot.SlideCount,
            AssetCount: snapshot.Assets.Count,
            SizeBytes: size,
            ContentHash: snapshot.ComputeHash());

        // Written to a temporary file first, then moved into place.
        var file = VersionPath(id);
        var temp = file + ".tmp";
        try
        {
            using (var stream = new FileStream(temp, FileMode.Create, FileAccess.Write))
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
            {
                WriteText(zip, ProjectEntry, snapshot.ProjectJson, CompressionLevel.Optimal);
                WriteText(zip, AssetsEntry, JsonSerializer.Serialize(entries, s_json), CompressionLevel.Fastest);
                WriteText(zip, MetaEntry, JsonSerializer.Serialize(info, s_json), CompressionLevel.Fastest);
            }
            // The archive appears under its real name only when fully written, so List, Load and
            // the blob sweep never meet a half-written version.
            File.Move(temp, file, overwrite: true);
        }
        finally
        {
            // Runs when writing or moving failed, so no stray .tmp archive is left in versions.
            if (File.Exists(temp)) File.Delete(temp);
        }

        var cache = EnsureCache();
        // A cache not loaded yet reads this version from disk now that the file is in place, so
        // it is added only once.
        if (!cache.Any(v => v.Id == id))
        {
            cache.Add(info);
            // Re-sorting keeps the ordering EnsureCache set up, which List and retention rely on.
            cache.Sort((a, b) => string.CompareOrdinal(a.Id, b.Id));
        }
        return info;
    }

    private static void WriteText(ZipArchive zip, string name, string text, CompressionLevel level)
    {
        var entry = zip.CreateEntry(name, level);
        // UTF-8 without a byte order mark; disposing the writer flushes the text and closes the
        // entry before the next entry is created.
        using var writer = new StreamWriter(entry.Open(), new UTF8Encoding(false));
        writer.Write(text);
    }

    /// <returns>Blob hash (uppercase) and the stored byte count.</returns>
    private (string Hash, long Bytes) StoreBlob(IAssetStore assets, Asset asset, CancellationToken ct)
    {
        // A file unchanged since it was last hashed reuses that hash.
        var fingerprint = ProjectFile.FingerprintOf(assets, asset);
        var safeName = FileAssetStore.SafeName(asset.FileName);
        string? known = null;
        // When the hash comes from the hash cache, the byte count is the fingerprint length; with
        // no fingerprint it is 0.
        long bytes = fingerprint?.Length ?? 0;
        // Example: a cached entry (1,000 bytes, ticks T) is reused only while the file still
        // reports 1,000 bytes and ticks T; any change in either forces a full read.
        if (fingerprint is { } current
            && _hashCache.TryGetValue(safeName, out var cached)
            && cached.Length == current.Length
            && cached.TicksUtc == current.LastWriteUtc.Ticks)
        {
            known = cached.Sha256;
        }
        // An asset store that already knows this content's hash gives it back
        // without a second read.
        if (known is null && AssetDigests.TryKnown(assets, asset) is { } digest)
        {
            known = digest.Sha256.ToUpperInvariant();
            bytes = digest.Length;
        }
        // A known hash whose blob was swept falls through to a fresh copy.
        if (known is not null && File.Exists(BlobPath(known)))
        {
            return (known, bytes);   // identical content already stored — no copy
        }

        // The random suffix keeps concurrent copies apart, and ".tmp-" in the name makes
        // CollectGarbage skip it.
        var temp = Path.Combine(_root, BlobsFolder, "copy.tmp-" + Model.Ids.New()[..6]);
        try
        {
            string hash;
            long stored;
            using (var source = assets.OpenReadOnce(asset))
            using (var dest = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None, 64 * 1024))
            {
                var buffer = new byte[128 * 1024];
                using var hasher = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
                long total = 0;
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Checked after each read, so cancellation stops within one 128 KB chunk and
                    // the finally removes the partial copy.
                    ct.ThrowIfCancellationRequested();
                    hasher.AppendData(buffer, 0, read);
                    dest.Write(buffer, 0, read);
                    total += read;
                }
                hash = Convert.ToHexString(hasher.GetHashAndReset());
                // The cache is refreshed only for content hashed here, not for a known hash whose
                // blob had to be restored.
                if (known is null && fingerprint is { } fp)
                {
                    _hashCache[safeName] = (fp.Length, fp.LastWriteUtc.Ticks, hash);
                }
                stored = total;
            }

            var blob = BlobPath(hash);
            // When a blob with this hash already exists it holds the same content, so it is kept
            // and the temp copy is deleted in the finally.
            if (!File.Exists(blob)) File.Move(temp, blob, overwrite: true);
            return (hash, stored);
        }
        finally
        {
            if (File.Exists(temp)) File.Delete(temp);
        }
    }

    public Task<(Project, FileAssetStore)> LoadAsync(string id, CancellationToken ct = default)
    {
        return Task.Run(() =>
        {
            var file = VersionPath(id);
            // A missing archive throws, unlike LoadProject, which returns null.
            if (!File.Exists(file)) throw new KeyNotFoundException($"Version '{id}' does not exist.");

            // Temporary store holding the version's media.
            var store = new FileAssetStore(null);
            try
            {
                using var zip = ZipFile.OpenRead(file);
                using (var stream = (zip.GetEntry(ProjectEntry)
                        ?? throw new ProjectFormatException("The version has no project.json.")).Open())
                {
                    var project = ProjectSerializer.Default.Deserialize(stream);
                    using (var manifest = zip.GetEntry(AssetsEntry)?.Open())
                    {
                        // A missing manifest loads the project with no media.
                        var entries = manifest is null
                            ? [] : JsonSerializer.Deserialize<List<AssetEntry>>(manifest, s_json) ?? [];
                        foreach (var entry in entries)
                        {
                            ct.ThrowIfCancellationRequested();
                            var blob = BlobPath(entry.Hash);
                            // Assets whose blob is gone are skipped silently, so a loaded version
                            // can lack media.
                            if (!File.Exists(blob)) continue;
                            using var blobStream = File.OpenRead(blob);
                            store.Write(entry.FileName, blobStream);
                        }
                    }
                    return (project, store);
                }
            }
            catch
            {
                store.Dispose();
                throw;
            }
        }, ct);
    }

    /// <summary>
    /// Project only, no asset extraction; null when the version is missing or unreadable.
    /// </summary>
    public Project? LoadProject(string id)
    {
        var file = VersionPath(id);
        if (!File.Exists(file)) return null;
        try
        {
            using var zip = ZipFile.OpenRead(file);
            using var stream = zip.GetEntry(ProjectEntry)?.Open();
            // A missing project entry gives null; exceptions other than the four listed below
            // propagate.
            return stream is null ? null : ProjectSerializer.Default.Deserialize(stream);
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException
            or ProjectFormatException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    public void SetNote(string id, string note)
    {
        lock (_gate)
        {
            var cache = EnsureCache();
            var index = cache.FindIndex(v => v.Id == id);
            // An unknown id throws before the archive is opened.
            if (index < 0) throw new KeyNotFoundException($"Version '{id}' does not exist.");
            var updated = cache[index] with { Note = note.Trim() };

            using (var zip = ZipFile.Open(VersionPath(id), ZipArchiveMode.Update))
            {
                // The old meta entry is deleted before the new one is written, so the archive
                // holds one meta.json.
                zip.GetEntry(MetaEntry)?.Delete();
                WriteText(zip, MetaEntry, JsonSerializer.Serialize(updated, s_json), CompressionLevel.Fastest);
            }
            // The cache changes only after the archive update succeeds, so a failed write leaves
            // it as it was.
            cache[index] = updated;
        }
    }

    public void Delete(string id)
    {
        lock (_gate)
        {
            var file = VersionPath(id);
            // A missing file is not an error, and the blob sweep runs even when the id was
            // unknown.
            if (File.Exists(file)) File.Delete(file);
            EnsureCache().RemoveAll(v => v.Id == id);
            CollectGarbage();
        }
    }

    /// <returns>Number of versions the rules removed.</returns>
    public int ApplyRetention(VersionSettings settings, DateTime nowUtc)
    {
        ArgumentNullException.ThrowIfNull(settings);
        // Ordered oldest first, so Take below picks the oldest surplus versions.
        var automatic = List().Where(v => v.IsAutomatic).OrderBy(v => v.Id, StringComparer.Ordinal).ToList();
        var doomed = new HashSet<string>(StringComparer.Ordinal);

        // Named versions are never candidates.
        if (settings.MaxAgeDays > 0)
        {
            // Strictly older than MaxAgeDays; a zero or negative setting turns this rule off.
            foreach (var version in automatic.Where(v => nowUtc - v.CreatedUtc > TimeSpan.FromDays(settings.MaxAgeDays)))
                doomed.Add(version.Id);
        }
        if (settings.MaxAutomaticVersions > 0)
        {
            var surviving = automatic.Where(v => !doomed.Contains(v.Id)).ToList();
            // Counts only versions the age rule spared. Example: automatic versions A to E, oldest
            // first, with A too old and a limit of 2: B, C, D and E remain, 4 − 2 = 2, so B and C
            // join A and 3 is returned.
            foreach (var version in surviving.Take(Math.Max(0, surviving.Count - settings.MaxAutomaticVersions)))
                doomed.Add(version.Id);
        }
        if (doomed.Count == 0) return 0;

        lock (_gate)
        {
            foreach (var id in doomed)
            {
                var file = VersionPath(id);
                if (File.Exists(file)) File.Delete(file);
            }
            // The cache is pruned after the files are gone so that it matches the versions folder.
            EnsureCache().RemoveAll(v => doomed.Contains(v.Id));
            CollectGarbage();
        }
        return doomed.Count;
    }

    /// <summary>
    /// Removes blobs no remaining version refers to.
    /// </summary>
    private void CollectGarbage()
    {
        var blobs = Path.Combine(_root, BlobsFolder);
        if (!Directory.Exists(blobs)) return;

        // Case-insensitive, so manifest hashes match blob file names whatever their letter case.
        var referenced = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var versions = Path.Combine(_root, VersionsFolder);
        if (Directory.Exists(versions))
        {
            // References are read from the archives on disk, not from the cache, so archives the
            // cache leaves out still protect their blobs.
            foreach (var file in Directory.EnumerateFiles(versions, "*.cfv"))
            {
                try
                {
                    using var zip = ZipFile.OpenRead(file);
                    using var stream = zip.GetEntry(AssetsEntry)?.Open();
                    if (stream is null) continue;
                    foreach (var entry in JsonSerializer.Deserialize<List<AssetEntry>>(stream, s_json) ?? [])
                        referenced.Add(entry.Hash);
                }
                catch (Exception ex) when (ex is IOException or InvalidDataException or JsonException)
                {
                    return; // an unreadable version keeps everything: better to hoard than to lose
                }
            }
        }

        foreach (var blob in Directory.EnumerateFiles(blobs))
        {
            var name = Path.GetFileName(blob);
            // Blob copies are staged in this folder as "copy.tmp-…" until they are moved into
            // place. A copy made by another store or program on this folder does not hold this
            // lock, so half-written copies must be skipped.
            if (name.Contains(".tmp-", StringComparison.Ordinal)) continue;
            if (referenced.Contains(name)) continue;
            // A blob that cannot be deleted now is kept, and a later sweep tries again.
            try { File.Delete(blob); } catch (IOException) { /* pinned; next sweep */ }
        }
    }

    /// <summary>Asset manifest entry: original file name → content hash.</summary>
    private sealed record AssetEntry(string FileName, string Hash);
}
