using System.Collections.Concurrent;
using System.IO.Compression;
using System.Security.Cryptography;
using NortaRo.Core.IO.Parts;
using NortaRo.Core.Model;

namespace NortaRo.Core.IO;

/// <summary>
/// The project's own media stash, kept <i>inside</i> the project package in its
/// <c>assets/</c> section, so a project moves around as one self-contained file.
/// </summary>
/// <remarks>
/// <para><b>How it works</b>: a package is opened by reading <i>only</i> its archive index, a
/// table of the <c>assets/</c> entries with their lengths and digests. An entry's bytes stay
/// in the package until something asks for the file by name, which materializes it into the
/// scratch folder and verifies it on the way out.</para>
///
/// <para><b>Failures</b>: a missing entry is <see cref="FileNotFoundException"/>; a length or
/// checksum mismatch, or a zip/Deflate read failure, is reported through
/// <see cref="IntegrityProblem"/>, after the recovery sources have been asked for a verified
/// copy. A materialization that fails mid-way never leaves a truncated file behind as the
/// real asset.</para>
///
/// <para><b>Concurrency</b>: everything that changes the store's state goes through one lock
/// (<c>_gate</c>) over small maps; the long operations run outside it, each under its own
/// per-name gate, and re-check the state afterwards, so two readers racing on one entry
/// inflate it once and the late one finds it resident.</para>
/// </remarks>
public sealed class PackageAssetStore : IAssetStore, IDisposable
{
    // Stand-in last-modified time for the fingerprints of entries served out of the package.
    public static readonly DateTime PackageStamp = DateTime.MinValue;

    /// <remarks>
    /// A record only because that is the least noisy way to spell a small immutable triple; the
    /// store replaces entries under <c>_gate</c> and never publishes one.
    /// </remarks>
    private sealed record PendingEntry(
        string Entry,        // package entry path
        long Length,         // uncompressed length recorded by the index
        AssetDigest? Digest);// null = no recorded digest: zip CRC check only

    private readonly FileAssetStore _work = new(null);
    private readonly object _gate = new();
    // Entries still served out of the package, with their recorded digests where known, so
    // stored bytes are never served or copied unchecked: a bit-flip in a Deflate stream can
    // pass the zip's own CRC unnoticed.
    private readonly Dictionary<string, PendingEntry> _pending = new(StringComparer.OrdinalIgnoreCase);
    // Entries already materialized, keyed by asset name: the file's fingerprint at extraction.
    private readonly Dictionary<string, AssetFingerprint> _extracted = new(StringComparer.OrdinalIgnoreCase);
    // … and their digests, for copies-in and fresh answers.
    private readonly Dictionary<string, AssetDigest> _digests = new(StringComparer.OrdinalIgnoreCase);
    // Resident answers already judged: materialized entries and verified pending entries alike.
    private readonly HashSet<string> _verified = new(StringComparer.OrdinalIgnoreCase);
    private readonly List<AssetIntegrityProblem> _problems = [];
    // Index tables recorded for other package files, adopted when a save rebases onto one.
    private readonly Dictionary<string, IReadOnlyList<AssetEntryInfo>> _savedTables =
        new(StringComparer.OrdinalIgnoreCase);
    // Per-name gates: every waiter gets the per-name holder and de-dupes on re-check, so the
    // object can never be swapped out from under a waiter.
    private readonly ConcurrentDictionary<string, object> _fileLocks =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Additional recovery sources, consulted after the defaults
    /// (<see cref="AssetRecovery.DefaultSources"/>) when an entry fails its integrity check.
    /// </summary>
    public List<IAssetRecoverySource> ExtraRecoverySources { get; } = [];

    private PackageAssetStore(string packagePath)
    {
        this.PackagePath = packagePath;
    }

    public string PackagePath { get; private set; }
    public int PendingCount
    {
        get
        {
            lock (this._gate)
                return this._pending.Count;
        }
    }

    /// <summary>Extracted entries currently on disk.</summary>
    public int ExtractedCount
    {
        get
        {
            lock (this._gate)
                return this._extracted.Count;
        }
    }

    /// <summary>Pending entries whose package entry path is not the default
    /// <c>assets/</c> layout path.</summary>
    public int SharedCount
    {
        get
        {
            lock (this._gate)
                return this._pending.Count(p => !string.Equals(
                    p.Value.Entry, "assets/" + p.Key, StringComparison.OrdinalIgnoreCase));
        }
    }
    public IReadOnlyList<AssetIntegrityProblem> Problems
    {
        get
        {
            lock (this._gate)
                return [.. this._problems];
        }
    }
    public event EventHandler<AssetIntegrityProblem>? IntegrityProblem;

    public string RootDirectory => this._work.RootDirectory;

    /// <summary>
    /// Index the package's asset entries without unpacking them. Their bytes stay in the
    /// package until something asks for the file by name, which materializes (and verifies)
    /// it on the way out.
    /// </summary>
    internal static PackageAssetStore Index(string packagePath, ZipArchive zip,
        IReadOnlyDictionary<string, AssetEntryInfo>? table = null)
    {
        PackageAssetStore store = new(packagePath);
        Dictionary<string, AssetEntryInfo> tbl = AssetTable.Usable(zip, table);
        foreach (ZipArchiveEntry entry in zip.Entries)
        {
            // This skips the bare "assets/" directory entry, whose name after the prefix would be
            // empty.
            if (!entry.FullName.StartsWith("assets/", StringComparison.Ordinal) ||
                entry.FullName.Length == "assets/".Length)
            {
                continue;
            }

            string name = FileAssetStore.SafeName(entry.FullName["assets/".Length..]);
            // Only a non-shared table row vouches for an assets/ entry's digest.
            AssetDigest? digest = tbl.TryGetValue(name, out AssetEntryInfo info) && !info.IsShared
                ? info.Digest
                : null;
            store._pending[name] = new PendingEntry(entry.FullName, entry.Length, digest);
        }

        // Shared entries the table records under their own entry path are indexed too, so
        // they stay reachable.
        foreach (AssetEntryInfo info in tbl.Values.Where(i => i.IsShared))
        {
            // An entry actually found under assets/ takes precedence over a shared row for the
            // same name.
            if (!store._pending.ContainsKey(info.File))
                store._pending[info.File] = new PendingEntry(info.Entry, info.Length, info.Digest);
        }
        // Recorded digests are seeded so `TryKnownDigest` can answer for pending entries before
        // any read.
        foreach ((string n, PendingEntry p) in store._pending)
            if (p.Digest is { } d)
                store._digests[n] = d;
        return store;
    }

    public string GetFilePath(Asset asset)
    {
        // The path is computed before materializing and returned even if the entry turned out
        // damaged. The file there is then a restored copy or absent.
        string path = this._work.GetFilePath(asset);
        this.Materialize(FileAssetStore.SafeName(asset.FileName));
        return path;
    }

    public bool Exists(Asset asset)
    {
        if (string.IsNullOrEmpty(asset.FileName))
        {
            return false;
        }

        lock (this._gate)
            if (this._pending.ContainsKey(FileAssetStore.SafeName(asset.FileName)))
                return true;
        return this._work.Exists(asset);
    }

    /// <summary>
    /// Open a read-only stream over an asset's bytes. A pending entry is verified first (a
    /// damaged one is reported and recovered, and the read falls back to the scratch folder),
    /// then streamed straight off the package. The returned stream owns its own archive handle
    /// and disposes it with itself; concurrent opens each bring their own.
    /// </summary>
    public Stream OpenRead(Asset asset)
    {
        string name = FileAssetStore.SafeName(asset.FileName);
        // Non-pending names are either extracted or never came from the package, so the scratch
        // folder answers them.
        if (!this.IsPending(name))
        {
            return this._work.OpenRead(asset);
        }

        // A failure mid-check is one the caller must learn of: consumers without a
        // materialize step would otherwise see a short stream that merely reads as a
        // broken media type, with no report and no recovery attempt.
        this.EnsureVerified(name);
        PendingEntry? pending;
        lock (this._gate)
            this._pending.TryGetValue(name, out pending);
        if (pending is null)
        {
            return this._work.OpenRead(asset); // quarantined by the check above
        }

        // The stream is opened per call with `FileShare.Read`, so concurrent opens and checks can
        // share the package file.
        FileStream fs = new(this.PackagePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        try
        {
            // With `leaveOpen: false`, disposing the archive also closes `fs`. The returned stream
            // disposes the archive, which gives the caller ownership of the file handle.
            ZipArchive zip = new(fs, ZipArchiveMode.Read, leaveOpen: false);
            ZipArchiveEntry? raw = zip.GetEntry(pending.Entry);
            if (raw is null)
            {
                zip.Dispose();
                throw new FileNotFoundException($"The asset '{name}' is missing from the project package.", name);
            }

            // Deliberately unchecked: the consumer may well only read a prefix (the media sniff
            // needs a few bytes), which would trip a per-stream length/hash check spuriously.
            return new OwnerStream(raw.Open(), zip);
        }
        catch (InvalidDataException ex)
        {
            fs.Dispose();
            throw new IOException($"The project package could not be read: {ex.Message}", ex);
        }
        catch
        {
            fs.Dispose();
            throw;
        }
    }

    /// <summary>
    /// An asset's bytes for one whole read, such as a save copying them into the new package: a
    /// pending entry is streamed straight off the package without being extracted and is checked
    /// as it is read (<see cref="CheckingStream"/>); anything else is served as by <see cref="OpenRead"/>.
    /// </summary>
    public Stream OpenReadOnce(Asset asset)
    {
        string name = FileAssetStore.SafeName(asset.FileName);
        PendingEntry? pending;
        bool verified;
        lock (this._gate)
        {
            this._pending.TryGetValue(name, out pending);
            verified = this._verified.Contains(name);
        }
        if (pending is null || verified)
        {
            return this.OpenRead(asset);
        }

        FileStream fs = new(this.PackagePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        try
        {
            ZipArchive zip = new(fs, ZipArchiveMode.Read, leaveOpen: false);
            ZipArchiveEntry? raw = zip.GetEntry(pending.Entry);
            if (raw is null)
            {
                zip.Dispose();
                throw this.Damaged(name, pending, "it is missing from the package");
            }
            return new CheckingStream(raw.Open(), zip, this, name, pending);
        }
        catch (InvalidDataException ex)
        {
            fs.Dispose();
            throw new IOException($"The project package could not be read: {ex.Message}", ex);
        }
        catch
        {
            fs.Dispose();
            throw;
        }
    }

    public Asset Import(string sourcePath) => this._work.Import(sourcePath);
    public Asset Import(Stream data, string originalName) => this._work.Import(data, originalName);

    /// <summary>
    /// Length recorded by the package index for a pending asset, without materializing
    /// the payload just to ask.
    /// </summary>
    public long? PackedLength(Asset asset)
    {
        if (string.IsNullOrEmpty(asset.FileName))
            return null;
        lock (this._gate)
            return this._pending.TryGetValue(FileAssetStore.SafeName(asset.FileName), out PendingEntry pending)
                ? pending.Length
                : null;
    }

    private bool IsPending(string name)
    {
        lock (this._gate)
            return this._pending.ContainsKey(name);
    }

    /// <summary>Per-name gate holder.</summary>
    private object LockFor(string name) => this._fileLocks.GetOrAdd(name, _ => new object());

    /// <summary>
    /// Fingerprint of an asset as served from the package, without reading its bytes: a
    /// pending entry, or a materialized entry whose file is unchanged since extraction.
    /// </summary>
    public AssetFingerprint? TryPackageFingerprint(Asset asset)
    {
        if (string.IsNullOrEmpty(asset.FileName))
            return null;
        string name = FileAssetStore.SafeName(asset.FileName);
        lock (this._gate)
        {
            if (this._pending.TryGetValue(name, out PendingEntry pending))
                return new AssetFingerprint(pending.Length, PackageStamp);
            // A materialized entry keeps the package stamp only while its file is byte-for-byte
            // unchanged by length and stamp since extraction. After an edit, null is returned.
            if (this._extracted.TryGetValue(name, out AssetFingerprint extracted) &&
                AssetFingerprint.Of(Path.Combine(this.RootDirectory, name)) == extracted)
                return new AssetFingerprint(extracted.Length, PackageStamp);
        }
        return null;
    }

    /// <summary>
    /// The bytes' digest <i>if known</i> without reading them: pending entries carry the
    /// recorded or verified one, materialized entries keep theirs while the file is unchanged.
    /// </summary>
    public AssetDigest? TryKnownDigest(Asset asset)
    {
        if (string.IsNullOrEmpty(asset.FileName))
            return null;
        string name = FileAssetStore.SafeName(asset.FileName);
        lock (this._gate)
        {
            if (!this._digests.TryGetValue(name, out AssetDigest digest))
                return null;
            if (this._pending.ContainsKey(name))
                return digest;
            if (this._extracted.TryGetValue(name, out AssetFingerprint extracted) &&
                AssetFingerprint.Of(Path.Combine(this.RootDirectory, name)) == extracted)
                return digest;
        }
        return null;
    }

    /// <summary>
    /// Digest of an asset's current stored bytes, reusing recorded ones: pending entries are
    /// verified through the zip reader (a damaged one is reported and recovered first), loose
    /// files are hashed.
    /// </summary>
    internal AssetDigest DigestOf(Asset asset)
    {
        // The fast path needs no read. A pending entry without a known digest gets one from the
        // verification pass below.
        if (this.TryKnownDigest(asset) is { } known)
            return known;
        string name = FileAssetStore.SafeName(asset.FileName);
        if (this.IsPending(name))
        {
            this.EnsureVerified(name);
            if (this.TryKnownDigest(asset) is { } fresh)
                return fresh;
        }
        // This is reached for loose files, and for pending entries quarantined by the check above,
        // whose restored copy (if any) is hashed.
        return AssetDigests.OfFile(Path.Combine(this.RootDirectory, name));
    }

    /// <summary>
    /// Force evaluation of a pending entry's integrity and, if it is damaged, report + recover
    /// it. <b>Reads on the caller's thread</b>. Returns <c>false</c> when the entry turned out
    /// damaged (the problem is already reported).
    /// </summary>
    public bool EnsureVerified(string fileName)
    {
        string name = FileAssetStore.SafeName(fileName);
        // Lock order is always the per-name gate first and `_gate` second, never the reverse.
        // `_gate` is only held for short map updates, so the entry read below runs without
        // blocking other names.
        lock (this.LockFor(name))
        {
            PendingEntry pending;
            lock (this._gate)
            {
                // Nothing to do when the name is no longer pending (already materialized or
                // quarantined) or was already judged. Both count as success here, because a
                // damaged outcome was reported when it happened.
                if (!this._pending.TryGetValue(name, out pending!) || this._verified.Contains(name))
                    return true;
            }
            (AssetDigest digest, string? problem) = this.CheckEntry(pending, copyTo: null);
            if (problem is null)
            {
                lock (this._gate)
                {
                    this._verified.Add(name);
                    this._digests[name] = digest;
                }
                return true;
            }
            this.HandleDamage(name, pending, problem);
            return false;
        }
    }

    /// <summary>A streamed pass finished clean: the entry is marked verified with its digest,
    /// along with any other pending name on the same package entry and digest.</summary>
    private void MarkChecked(string name, PendingEntry p, AssetDigest digest)
    {
        lock (this._gate)
        {
            // Only the pending entry this pass answered — never one a concurrent import
            // or replacement has since put under the same name.
            if (!this._pending.TryGetValue(name, out PendingEntry? cur) || cur != p)
                return;
            this._verified.Add(name);
            this._digests[name] = digest;
            foreach ((string other, PendingEntry e) in this._pending)
                if (e.Entry == p.Entry && e.Digest == digest)
                    this._verified.Add(other);
        }
    }

    /// <summary>A streamed pass found damage: report and recover it if the entry is still the
    /// current, unverified one (a stale decision is not this pass's to answer), and return the
    /// exception for the reader.</summary>
    private AssetDamagedException Damaged(string name, PendingEntry p, string problem)
    {
        lock (this.LockFor(name))
        {
            bool current;
            lock (this._gate)
                current = this._pending.TryGetValue(name, out PendingEntry now) && now == p &&
                    !this._verified.Contains(name);
            if (current)
                this.HandleDamage(name, p, problem);
        }
        // The exception is returned even when the damage was not this pass's to report, so the
        // reader still sees its own read fail.
        return new AssetDamagedException(name, problem);
    }

    /// <summary>Forget that an asset was verified, so it is checked again before it is
    /// trusted; a materialized entry also drops its recorded digest.</summary>
    public void Recheck(string fileName)
    {
        string name = FileAssetStore.SafeName(fileName);
        lock (this._gate)
        {
            this._verified.Remove(name);
            // Only a materialized entry loses its digest. A pending one keeps the recorded digest,
            // so the next check still has something to compare against.
            if (this._extracted.Remove(name))
                this._digests.Remove(name);
        }
    }

    /// <summary>
    /// Stream one entry through integrity checking — to <paramref name="copyTo"/> when given
    /// (materialization into the work directory) or discarding when null (the pre-check).
    /// Checks the length, the recorded digest, and the zip CRC for entries without one.
    /// Returns <c>(digest, problem)</c> — digest only meaningful on success.
    /// </summary>
    private (AssetDigest Digest, string? Problem) CheckEntry(PendingEntry p, string? copyTo)
    {
        try
        {
            using FileStream source = new(this.PackagePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using ZipArchive zip = new(source, ZipArchiveMode.Read);
            ZipArchiveEntry? entry = zip.GetEntry(p.Entry);
            if (entry is null)
                return (default, "it is missing from the file");

            (AssetDigest digest, uint crc) = AssetDigests.Read(entry, copyTo, p.Digest is null);
            // The length must match both the archive's own header and the table's record. A table
            // claiming 100 bytes for an entry that inflates to 90 fails here even if the CRC
            // agrees.
            if (digest.Length != entry.Length || digest.Length != p.Length)
                return (digest, "it is truncated (wrong length)");
            if (p.Digest is { } expected && expected.Sha256 != digest.Sha256)
                return (digest, "its checksum does not match");
            // The CRC is consulted only without a recorded digest. With one, the SHA-256
            // comparison above is the stronger check.
            if (p.Digest is null && crc != entry.Crc32)
                return (digest, "it fails its zip checksum");
            return (digest, null);
        }
        catch (Exception ex) when (ex is InvalidDataException or IOException or UnauthorizedAccessException)
        {
            // The trailing period is trimmed so the message reads as a clause inside the longer
            // problem text.
            return (default, $"it could not be read: {ex.Message.TrimEnd('.')}");
        }
    }

    /// <summary>
    /// Report a damaged entry, ask the recovery sources for a verified copy, and drop the
    /// entry from the package index so the caller falls through to its missing/placeholder
    /// path.
    /// </summary>
    private void HandleDamage(string name, PendingEntry p, string problem)
    {
        string dest = Path.Combine(this.RootDirectory, name);
        string? restoredFrom = null;
        // Sources are tried in order, defaults before `ExtraRecoverySources`, and the first
        // verified copy wins.
        foreach (IAssetRecoverySource source in this.RecoverySources())
        {
            try
            {
                // A restored file counts only if it exists and, when a digest was recorded, hashes
                // to it. Without a recorded digest any restored file is accepted.
                if (source.TryRestore(name, p.Digest?.Sha256, dest) && File.Exists(dest) &&
                    (p.Digest is null || AssetDigest.OfFile(dest) == p.Digest))
                {
                    restoredFrom = source.Label;
                    break;
                }
            }
            catch (Exception ex) when (ex is IOException or InvalidDataException
                or UnauthorizedAccessException or System.Text.Json.JsonException)
            {
                // One source failing to read never stops the remaining searches.
            }
            // This is reached only when the source did not produce an accepted copy (the success
            // path breaks out first). It clears whatever that source left at `dest` before the
            // next one writes there.
            TryDelete(dest); // a partial/unverified copy never becomes the runtime asset
        }

        AssetIntegrityProblem found = new(name, problem, restoredFrom);
        lock (this._gate)
        {
            // Removing the name from `_pending` is what sends later reads to the scratch folder,
            // where a restored copy or nothing is found.
            this._pending.Remove(name);
            this._verified.Remove(name);
            this._digests.Remove(name);
            this._problems.Add(found);
        }
        // The event is raised after `_gate` is released, so handlers can call back into the store
        // without deadlocking on it.
        this.IntegrityProblem?.Invoke(this, found);
    }

    private IEnumerable<IAssetRecoverySource> RecoverySources() =>
        AssetRecovery.DefaultSources(this.PackagePath).Concat(this.ExtraRecoverySources);

    private static void TryDelete(string path)
    {
        try
        {
            if (File.Exists(path))
                File.Delete(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Best effort.
        }
    }

    /// <summary>
    /// Extract every pending entry whose name <i>isn't</i> in <paramref name="keep"/>. A
    /// package that no longer exists on disk is quarantined like any damaged entry.
    /// </summary>
    public void MaterializeExcept(IEnumerable<string> keep)
    {
        HashSet<string> keepSet = new(keep, StringComparer.OrdinalIgnoreCase);
        List<string> names;
        // The names are snapshotted because `Materialize` removes from `_pending` while this loop
        // runs.
        lock (this._gate)
            names = this._pending.Keys.Where(n => !keepSet.Contains(n)).ToList();
        foreach (string name in names)
        {
            // Each name re-checks its pending state under its own gate, so a name already handled
            // by a concurrent reader is a no-op.
            this.Materialize(name);
        }
    }

    public void MaterializeAll() => this.MaterializeExcept(Array.Empty<string>());

    /// <summary>
    /// Retarget the still-pending archive reads at the package a save just wrote: entries
    /// named in <paramref name="written"/> now live in the <i>new</i> file, so any later read
    /// must go there; every other pending entry is materialized first.
    /// </summary>
    public void Rebase(string newPackagePath, IEnumerable<string> written)
    {
        string full = Path.GetFullPath(newPackagePath);
        if (string.Equals(full, this.PackagePath, StringComparison.OrdinalIgnoreCase))
        {
            return; // no new file this save
        }

        // Pending entries the new file does not carry are pulled out while the old archive
        // still exists.
        this.MaterializeExcept(written);

        lock (this._gate)
        {
            // From here on every pending read opens the new file. That is why entries it does not
            // carry were extracted first.
            this.PackagePath = full;
            // If a table was recorded for the new file, its entry paths are adopted too.
            this._savedTables.TryGetValue(full, out IReadOnlyList<AssetEntryInfo>? read);
            this.Remap(read);
            // Tables recorded for other files are dropped once one has been adopted.
            this._savedTables.Clear();
        }
    }

    /// <summary>
    /// File <paramref name="fullPath"/> was just read or written under this store, and its
    /// index said <paramref name="rows"/>. For the package itself this rewrites its
    /// still-pending entries to the recorded paths; for any other file the table is held
    /// until a save rebases onto it.
    /// </summary>
    internal void AdoptSaved(string fullPath, IReadOnlyList<AssetEntryInfo>? rows)
    {
        lock (this._gate)
        {
            // Paths are compared case-insensitively, matching the name maps' comparers.
            if (string.Equals(fullPath, this.PackagePath, StringComparison.OrdinalIgnoreCase))
            {
                this.Remap(rows);
                return;
            }
            // A session full of Save-As/Export-As must not hold a full index of every file
            // it ever wrote.
            if (this._savedTables.Count > 8)
                this._savedTables.Clear();
            this._savedTables[fullPath] = rows!;
        }
    }

    /// <summary>Rewrite every still-pending entry to the entry path the given table
    /// recorded. A name the table does not know (or null: no table read) gets the
    /// default <c>assets/</c> layout path.</summary>
    private void Remap(IReadOnlyList<AssetEntryInfo>? rows)
    {
        Dictionary<string, AssetEntryInfo> tbl = new(StringComparer.OrdinalIgnoreCase);
        if (rows is not null)
            foreach (AssetEntryInfo r in rows)
                tbl[r.File] = r;
        foreach (string n in this._pending.Keys.ToList())
        {
            PendingEntry p = this._pending[n];
            // A name found in the table takes that row's entry, length and digest. Otherwise it
            // keeps its length and digest but moves to the default path, e.g. "a.png" becomes
            // "assets/a.png".
            this._pending[n] = tbl.TryGetValue(n, out AssetEntryInfo r)
                ? new PendingEntry(r.Entry, r.Length, r.Digest)
                : new PendingEntry("assets/" + n, p.Length, p.Digest);
            // A digest that arrives with the new row refreshes the known digest. A row without one
            // leaves any earlier digest in place.
            if (this._pending[n].Digest is { } d)
                this._digests[n] = d;
        }
    }

    private void Materialize(string name)
    {
        lock (this.LockFor(name))
        {
            PendingEntry p;
            lock (this._gate)
            {
                if (!this._pending.TryGetValue(name, out p!))
                    return; // another winner materialized or quarantined it
            }
            string dest = Path.Combine(this.RootDirectory, name);
            (AssetDigest digest, string? problem) = this.CheckEntry(p, dest);
            if (problem is not null)
            {
                // Deletion must happen before `HandleDamage`, since recovery sources restore into
                // this same path.
                TryDelete(dest);
                this.HandleDamage(name, p, problem);
                return;
            }
            lock (this._gate)
            {
                // The fingerprint is taken after the write completes. Later fingerprint and digest
                // answers are valid only while the file still matches it.
                if (AssetFingerprint.Of(dest) is { } fp)
                    this._extracted[name] = fp;
                this._digests[name] = digest;
                this._verified.Add(name);
                // The entry leaves `_pending` only after the digest and verified state are
                // recorded, so no reader sees the name as neither pending nor known.
                this._pending.Remove(name);
            }
        }
    }

    public void Dispose()
    {
        this._work.Dispose();
    }

    /// <summary>
    /// A pass-through read stream that verifies its entry as it is consumed: the length and
    /// the recorded SHA-256. A read failure is reported the moment it surfaces; the length and
    /// digest are judged at end of stream. Disposal never throws: a stream abandoned before
    /// its end simply leaves the entry unchecked.
    /// </summary>
    private sealed class CheckingStream : Stream
    {
        private Stream? _inner;
        private IDisposable? _owner;
        private PackageAssetStore? _store;
        private string? _name;
        private PendingEntry _entry;
        private readonly IncrementalHash _hash;
        private long _read;
        private bool _done;

        public CheckingStream(Stream inner, IDisposable owner, PackageAssetStore store,
            string name, PendingEntry entry)
        {
            this._inner = inner;
            this._owner = owner;
            this._store = store;
            this._name = name;
            this._entry = entry;
            this._hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => this._entry.Length;
        public override long Position
        {
            get => this._read;
            set => throw new NotSupportedException();
        }

        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count) =>
            this.Read(buffer.AsSpan(offset, count));

        public override int Read(Span<byte> buffer)
        {
            // Once the end or a failure has been judged, further reads return 0. The verdict and
            // report are never repeated.
            if (this._done || buffer.IsEmpty)
            {
                return 0;
            }

            int n;
            try
            {
                n = this._inner!.Read(buffer);
            }
            catch (Exception ex) when (ex is InvalidDataException or IOException)
            {
                // This is set before reporting, so a retried read on this stream does not report
                // the same damage twice.
                this._done = true;
                throw this._store!.Damaged(this._name!, this._entry, $"it could not be read: {ex.Message.TrimEnd('.')}");
            }

            if (n > 0)
            {
                this._hash.AppendData(buffer[..n]);
                this._read += n;
                return n;
            }

            this._done = true;
            // The hash covers exactly the bytes handed to the reader, so the digest length equals
            // `_read`.
            AssetDigest digest = new(Convert.ToHexStringLower(this._hash.GetHashAndReset()), this._read);
            if (this._read != this._entry.Length)
                throw this._store!.Damaged(this._name!, this._entry, "it is truncated (wrong length)");
            if (this._entry.Digest is { } expected && expected.Sha256 != digest.Sha256)
                throw this._store!.Damaged(this._name!, this._entry, "its checksum does not match");
            // Only a stream read to its end reaches this point. A stream disposed early leaves the
            // entry unverified.
            this._store!.MarkChecked(this._name!, this._entry, digest);
            return 0;
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The inner entry stream is disposed before the archive that owns it.
                this._inner!.Dispose();
                this._owner!.Dispose();
                this._hash.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>A pass-through read stream that disposes the package archive with itself.</summary>
    private sealed class OwnerStream : Stream
    {
        private Stream? _inner;
        private IDisposable? _owner;

        public OwnerStream(Stream inner, IDisposable owner)
        {
            this._inner = inner;
            this._owner = owner;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => this._inner!.Length;

        public override long Position
        {
            get => this._inner!.Position;
            set => throw new NotSupportedException();
        }

        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count) => this._inner!.Read(buffer, offset, count);
        public override int Read(Span<byte> buffer) => this._inner!.Read(buffer);

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._inner!.Dispose();
                this._owner!.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
