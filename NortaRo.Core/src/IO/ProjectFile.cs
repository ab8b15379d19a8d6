using System.IO.Compression;
using NortaRo.Core.IO.Parts;
using NortaRo.Core.IO.Zip;
using NortaRo.Core.Model;

namespace NortaRo.Core.IO;

/// <summary>Reads and writes the project zip: a manifest plus <c>assets/</c>.</summary>
public static class ProjectFile
{
    /// <summary>File extension used by the Save/Open dialogs.</summary>
    public const string Extension = ".cfproj";

    /// <summary>Save/Open dialog filter.</summary>
    public const string DialogFilter = "NortaRo project (*.cfproj)|*.cfproj";

    public const string ProjectEntry = "project.json";
    public const string AssetsFolder = "assets/";

    /// <summary>Whether identical media may share one entry; set per thread.</summary>
    [ThreadStatic] static bool t_noSharing;
    internal static bool ShareIdenticalMedia { get => !t_noSharing; set => t_noSharing = !value; }

    /// <summary>File extension of the pre-save backup kept beside the project.</summary>
    public const string BackupSuffix = ".bak";

    /// <summary>Where <paramref name="projectPath"/>'s save backup lives.</summary>
    public static string BackupPathFor(string projectPath) => Path.GetFullPath(projectPath) + BackupSuffix;

    /// <summary>Saves project JSON + all assets.</summary>
    public static void Save(
        Project project,
        IAssetStore assets,
        string path,
        ProjectSerializer? serializer = null)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(assets);
        // Synchronous Save does no incremental reuse: the whole archive is rewritten and verified.
        SaveCore((serializer ?? ProjectSerializer.Default).SerializeUtf8(project), project.Assets.ToList(),
            assets, path, state: null);
    }

    /// <summary>
    /// Saves a project to <paramref name="path"/>'s package. When <paramref name="state"/> matches the
    /// file on disk, changed media is appended and unchanged media is reused; otherwise the whole
    /// archive is written and verified before it replaces the file.
    /// </summary>
    public static PackageSaveResult Save(
        Project project,
        IAssetStore assets,
        string path,
        PackageSaveState state,
        ProjectSerializer? serializer = null)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(assets);
        ArgumentNullException.ThrowIfNull(state);

        var json = (serializer ?? ProjectSerializer.Default).SerializeUtf8(project);
        return SaveCore(json, project.Assets.ToList(), assets, path, state);
    }

    static PackageSaveResult SaveCore(
        byte[] json, IReadOnlyList<Asset> assetList, IAssetStore assets, string path,
        PackageSaveState? state)
    {
        var full = Path.GetFullPath(path);
        // The store reads from the package about to be replaced: copy out every referenced asset first.
        if (assets is PackageAssetStore materialized && string.Equals(materialized.PackagePath, full, StringComparison.OrdinalIgnoreCase))
        {
            materialized.MaterializeExcept(
                assetList.Where(a => !string.IsNullOrEmpty(a.FileName)).Select(a => FileAssetStore.SafeName(a.FileName!)));
        }

        PackageSaveResult result;
        PackageContent? content = null;

        if (state is not null)
        {
            lock (state.Gate)
            {
                PackageSaveResult? fast = null;
                // The fast path runs only when the state still describes this exact file and
                // store. Otherwise, or when TryAppend returns null, the whole archive is
                // rewritten.
                if (state.Options.Enabled && state.Matches(full, assets))
                {
                    // Reuse is decided against the entry digests the state recorded for this file.
                    content = PackageContent.From(json, AssetPlan.Build(assetList, assets, state.EntriesWith));
                    // A null result means appending was not possible. It is not an error; the full
                    // rewrite below covers it.
                    fast = PackageAppender.TryAppend(content, assets, full, state);
                }
                (result, content) = fast is not null
                    ? (fast, content!)
                    : RewriteChecked(json, assetList, assets, full, state, state.Options.KeepBackup);
                // LastResult is set while Gate is still held, so another save sharing this state
                // never sees a result from a save that has not finished.
                state.LastResult = result;
            }
        }
        else
        {
            (result, content) = RewriteChecked(json, assetList, assets, full, state: null, keepBackup: false);
        }

        // The saved package is now the store's source.
        if (assets is PackageAssetStore opened)
            opened.AdoptSaved(full, content.Rows);
        return result;
    }

    /// <summary>
    /// Rewrites the whole package, planning afresh and retrying when an asset proves damaged.
    /// The retries are bounded by the asset count.
    /// </summary>
    static (PackageSaveResult Result, PackageContent Content) RewriteChecked(
        byte[] json, IReadOnlyList<Asset> assetList, IAssetStore assets, string full,
        PackageSaveState? state, bool keepBackup)
    {
        // Each pass re-plans from scratch, so an asset found damaged in the previous pass can be
        // planned differently. Retries stop once the count of failed passes reaches the asset
        // count, and the next AssetDamagedException is then thrown to the caller.
        for (var excluded = 0; ; excluded++)
        {
            var content = PackageContent.From(json, AssetPlan.Build(assetList, assets));
            try
            {
                return (Rewrite(content, assets, full, state, keepBackup), content);
            }
            catch (AssetDamagedException) when (excluded < assetList.Count)
            {
                continue;
            }
        }
    }

    static PackageSaveResult Rewrite(PackageContent content, IAssetStore assets, string full, PackageSaveState? state, bool keepBackup)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(full)!);
        // The random suffix means two saves to the same path never open the same temp file.
        // FileMode.CreateNew then fails rather than overwrite a temp file that happens to exist
        // already.
        var temp = full + ".tmp-" + Ids.New()[..8];
        var fingerprints = new Dictionary<string, AssetFingerprint>(StringComparer.Ordinal);
        var digests = new Dictionary<string, AssetDigest>(StringComparer.Ordinal);
        try
        {
            // FileShare.None keeps other processes out of the temp file until it has been verified
            // and moved.
            using (var fs = new FileStream(temp, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                // leaveOpen keeps fs alive after the archive is disposed. Disposing the archive
                // writes the central directory, so the flush below must come after it to reach the
                // disk.
                using (var zip = new ZipArchive(fs, ZipArchiveMode.Create, leaveOpen: true))
                {
                    WriteEntry(zip, ProjectEntry, content.Manifest, CompressionLevel.Optimal);
                    foreach (var part in content.Parts)
                        WriteEntry(zip, part.Name, part.Bytes.Span, CompressionLevel.Optimal);

                    foreach (var owner in content.Assets.Owners)
                    {
                        var a = owner.Asset;
                        var entryName = owner.Entry;
                        if (FingerprintOf(assets, a) is { } fp) fingerprints[entryName] = fp;
                        digests[entryName] = owner.Digest;
                        // Already-compressed media is stored as is.
                        var level = a.Kind is AssetKind.Image or AssetKind.Audio or AssetKind.Video
                            ? CompressionLevel.NoCompression
                            : CompressionLevel.Optimal;
                        var entry = zip.CreateEntry(entryName, level);
                        using var src = assets.OpenReadOnce(a);
                        using var dst = entry.Open();
                        src.CopyTo(dst);
                    }
                    // A split project also keeps a copy of its manifest.
                    if (content.IsSplit)
                        WriteEntry(zip, "project.backup.json", content.Manifest, CompressionLevel.Optimal);
                }
                // The data is forced to disk before the verify and the move, so a crash cannot
                // leave a replaced file whose contents were never written.
                fs.Flush(flushToDisk: true);
            }

            // Verify reopens the temp file from disk and checks it, so a bad write fails here,
            // while the original file is still untouched.
            Verify(temp, content, content.Assets.Owners.Select(o => o.Entry));

            // Any interrupted-save journal for this path is settled before the swap.
            PackageJournal.Recover(full);
            ReplaceKeepingBackup(temp, full, keepBackup);
            // State is recorded only once the save has landed, so a failed save never leaves it
            // believing a write that did not happen.
            state?.Record(full, assets.RootDirectory, fingerprints, 0,
                content.Parts.ToDictionary(p => p.Name, p => p.Sha256, StringComparer.Ordinal),
                content.IsSplit ? digests : null);
            // The first field is false because this path rewrites the whole file rather than
            // appending. The zero counts match that.
            return new PackageSaveResult(false, new FileInfo(full).Length, 0, 0);
        }
        catch
        {
            state?.Reset();
            throw;
        }
        finally
        {
            // The temp file is removed on success too: after a successful move it no longer exists
            // at this path, so the check simply skips.
            if (File.Exists(temp)) File.Delete(temp);
        }
    }

    static void WriteEntry(ZipArchive zip, string name, ReadOnlySpan<byte> bytes, CompressionLevel level)
    {
        using var dst = zip.CreateEntry(name, level).Open();
        dst.Write(bytes);
    }

    internal static void Verify(string path, PackageContent content, IEnumerable<string> assetEntries)
    {
        using var fs = File.OpenRead(path);
        Verify(fs, content, assetEntries);
    }

    /// <summary>Checks the package in <paramref name="package"/>, which is left open.</summary>
    internal static void Verify(Stream package, PackageContent content, IEnumerable<string> assetEntries)
    {
        try
        {
            using var zip = new ZipArchive(package, ZipArchiveMode.Read, leaveOpen: true);
            var limits = PackageLimits.Default;
            // The manifest must match byte for byte. Split parts are compared by SHA-256, and
            // asset entries are only checked for being present.
            if (!ProjectPackageReader.ReadJsonEntry(
                    zip.GetEntry(ProjectEntry) ?? throw new InvalidDataException($"{ProjectEntry} is missing."), limits)
                .AsSpan().SequenceEqual(content.Manifest))
                throw new InvalidDataException($"{ProjectEntry} differs.");
            foreach (var part in content.Parts)
            {
                if (PackageFormat.Sha256Hex(ProjectPackageReader.ReadJsonEntry(
                        zip.GetEntry(part.Name) ?? throw new InvalidDataException($"{part.Name} is missing."), limits)) != part.Sha256)
                    throw new InvalidDataException($"{part.Name} differs.");
            }
            foreach (var e in assetEntries)
                _ = zip.GetEntry(e) ?? throw new InvalidDataException($"{e} is missing.");
        }
        catch (InvalidDataException ex)
        {
            // Each verification failure is turned into an IOException. The message says the
            // original file was left as it was, which holds because verification runs before
            // ReplaceKeepingBackup.
            throw new IOException("The saved file did not verify, so the original was left as it was: " + ex.Message, ex);
        }
    }

    /// <summary>Backoff between attempts to replace the destination.</summary>
    static readonly int[] SwapRetryDelaysMs = [50, 100, 200, 400, 800];

    /// <summary>
    /// Told the attempt number before each backoff delay, so a caller can show that the replace is
    /// being retried rather than frozen. Async-local, so it follows the save onto the thread pool.
    /// </summary>
    internal static readonly AsyncLocal<Action<int>?> SwapRetrying = new();

    /// <summary>
    /// Moves <paramref name="temp"/> over <paramref name="full"/>, retrying while the destination is
    /// held. <paramref name="keepBackup"/> leaves the previous file at <c>path + <see cref="BackupSuffix"/></c>.
    /// </summary>
    static void ReplaceKeepingBackup(string temp, string full, bool keepBackup)
    {
        // There are at most six attempts: one initial try and one retry after each of the five
        // delays. The waits total 1550 ms.
        for (var attempt = 0; ; attempt++)
        {
            try { ReplaceOnce(temp, full, keepBackup); return; }
            catch (Exception ex) when (ex is (IOException or UnauthorizedAccessException) && attempt < SwapRetryDelaysMs.Length && File.Exists(temp))
            {
                // A scanner or indexer can hold the destination for a moment. Back off and retry
                // while the verified temp still exists.
                SwapRetrying.Value?.Invoke(attempt);
                // Each retry needs the temp file to still exist. If an earlier partial fallback
                // has already moved it, the retry cannot use it, so the error is thrown.
                Thread.Sleep(SwapRetryDelaysMs[attempt]);
            }
        }
    }

    static void ReplaceOnce(string temp, string full, bool keepBackup)
    {
        if (!File.Exists(full)) { File.Move(temp, full); return; }

        if (!keepBackup)
        {
            File.Move(temp, full, overwrite: true);
            return;
        }

        var backup = full + BackupSuffix;
        try
        {
            // The destination is replaced and its previous version lands at `backup`.
            File.Replace(temp, full, backup, ignoreMetadataErrors: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or PlatformNotSupportedException)
        {
            // Some file systems refuse the swap: fall back to two plain moves, as long as both
            // files are still there.
            if (!File.Exists(temp) || !File.Exists(full)) throw;
            // The old file is moved to the backup before the new file is moved in. If the second
            // move fails, the previous version survives at the backup path.
            File.Move(full, backup, overwrite: true);
            File.Move(temp, full);
        }
    }

    /// <summary>
    /// Fingerprint of an asset's file, or null when there is none. A package store answers for its
    /// archived members itself.
    /// </summary>
    internal static AssetFingerprint? FingerprintOf(IAssetStore store, Asset asset)
    {
        // A package store that reports its own fingerprint is used first. Otherwise the
        // fingerprint comes from the file the package store has materialized under its root.
        if (store is PackageAssetStore packed && packed.TryPackageFingerprint(asset) is { } fingerprint) return fingerprint;
        return AssetFingerprint.Of(store is PackageAssetStore pkg
            ? Path.Combine(pkg.RootDirectory, FileAssetStore.SafeName(asset.FileName!))
            : store.GetFilePath(asset));
    }

    /// <summary>Opens with assets left in place, read on demand from the package. <paramref name="options"/>/<paramref name="serializer"/> default when <see langword="null"/>.</summary>
    public static ProjectOpenResult<PackageAssetStore> OpenLazy(string path, PackageSaveState? state = null, ProjectLoadOptions? options = null, ProjectSerializer? serializer = null)
        => OpenWithFallback(path, state, options, serializer, OpenLazyCore);

    /// <summary>Opens with every asset extracted into a file store. Same arguments as <see cref="OpenLazy"/>.</summary>
    public static ProjectOpenResult<FileAssetStore> OpenExtracted(string path, PackageSaveState? state = null, ProjectLoadOptions? options = null, ProjectSerializer? serializer = null)
        => OpenWithFallback(path, state, options, serializer, OpenExtractedCore);

    delegate ProjectOpenResult<T> OpenCore<T>(string readPath, string reportPath,
        PackageSaveState? state, ProjectLoadOptions options, ProjectSerializer serializer)
        where T : IAssetStore;

    // A save a crash interrupted is settled before the file is read. A damaged file falls back to
    // its backup, reported under the original path.
    static ProjectOpenResult<T> OpenWithFallback<T>(string path, PackageSaveState? state, ProjectLoadOptions? options, ProjectSerializer? serializer, OpenCore<T> core)
        where T : IAssetStore
    {
        var full = Path.GetFullPath(path);
        options ??= ProjectLoadOptions.Default;
        serializer ??= ProjectSerializer.Default;
        // A half-finished save is resolved before the file is opened, so the read never sees a
        // torn state.
        PackageJournal.Recover(full);
        // State is cleared before opening. If the open fails, the state then does not describe a
        // file that was not read.
        state?.Reset();
        try
        {
            return core(full, full, state, options, serializer);
        }
        catch (ProjectFormatException ex) when (!ex.IsNewerVersion && options.FallBackToBackupFile
            && File.Exists(full + BackupSuffix))
        {
            // When the backup is damaged too, the primary's error is the one reported.
            ProjectOpenResult<T> result;
            try
            {
                // The backup is read with null state, so save state never points at the .bak file.
                // Fallback is turned off for this read so the backup does not look for its own
                // backup.
                result = core(full + BackupSuffix, full, null,
                    options with { FallBackToBackupFile = false }, serializer);
            }
            catch (ProjectFormatException)
            {
                // This rethrows the primary file's exception, so that error is what gets reported.
                throw ex;
            }
            result.Report.RestoredFromBackup = full + BackupSuffix;
            return result;
        }
    }

    static ZipArchive OpenZip(FileStream fs)
    {
        ZipArchive? zip = null;
        try
        {
            zip = new ZipArchive(fs, ZipArchiveMode.Read);
            // Reading the entries makes a damaged central directory fail here.
            _ = zip.Entries.Count;
            return zip;
        }
        catch (InvalidDataException ex)
        {
            zip?.Dispose();
            throw new ProjectFormatException("The file is not a NortaRo project package (its zip directory is damaged).", ex);
        }
    }

    /// <summary>Opens the package and indexes its assets in place; nothing holds the file afterwards.</summary>
    static ProjectOpenResult<PackageAssetStore> OpenLazyCore(string readPath, string reportPath, PackageSaveState? state, ProjectLoadOptions options, ProjectSerializer serializer)
    {
        var info = new FileInfo(readPath);
        (long Length, DateTime Stamp) identity = info.Exists ? (info.Length, info.LastWriteTimeUtc) : default;
        using var fs = File.OpenRead(readPath);
        using var zip = OpenZip(fs);
        var result = ProjectPackageReader.Read(zip, reportPath, serializer, options);

        var store = PackageAssetStore.Index(readPath, zip, result.AssetEntries);
        store.ExtraRecoverySources.AddRange(options.ExtraAssetSources);
        if (state is not null)
        {
            // Each archived asset is fingerprinted by its entry's length and the package stamp.
            var fingerprints = new Dictionary<string, AssetFingerprint>(StringComparer.Ordinal);
            foreach (var e in zip.Entries)
            {
                // The folder entry itself, "assets/" with nothing after it, is skipped.
                if (e.FullName.StartsWith(AssetsFolder, StringComparison.Ordinal) && e.FullName.Length > AssetsFolder.Length)
                    fingerprints[e.FullName] = new AssetFingerprint(e.Length, PackageAssetStore.PackageStamp);
            }
            // Only record when the file is still the one that was read.
            var fresh = new FileInfo(readPath);
            // If another process rewrote the file during the open, recording would tie the state
            // to bytes that were never read. A later incremental save would then append to the
            // wrong file.
            if (fresh.Exists && (fresh.Length, fresh.LastWriteTimeUtc) == identity)
                state.Record(readPath, store.RootDirectory, fingerprints, 0,
                    result.VerifiedParts, EntryDigests(zip, result.AssetEntries));
        }
        return new(result.Project, store, result.Report);
    }

    /// <summary>Extracts every asset into a new file store; the store is disposed if the open fails.</summary>
    static ProjectOpenResult<FileAssetStore> OpenExtractedCore(string readPath, string reportPath, PackageSaveState? state, ProjectLoadOptions options, ProjectSerializer serializer)
    {
        var store = new FileAssetStore(null);
        try
        {
            var fingerprints = new Dictionary<string, AssetFingerprint>(StringComparer.Ordinal);
            var info = new FileInfo(readPath);
            (long Length, DateTime Stamp) identity = info.Exists ? (info.Length, info.LastWriteTimeUtc) : default;
            ProjectPackageReader.Result result;
            Dictionary<string, AssetDigest> digests;
            using (var fs = File.OpenRead(readPath))
            using (var zip = OpenZip(fs))
            {
                result = ProjectPackageReader.Read(zip, reportPath, serializer, options);
                digests = EntryDigests(zip, result.AssetEntries);
                ExtractAll(zip, store, result, readPath, options, fingerprints);
            }
            if (state is not null)
            {
                // Only record when the file is still the one that was read.
                var fresh = new FileInfo(readPath);
                if (fresh.Exists && (fresh.Length, fresh.LastWriteTimeUtc) == identity)
                    state.Record(readPath, store.RootDirectory, fingerprints, 0, result.VerifiedParts, digests);
            }
            return new(result.Project, store, result.Report);
        }
        catch
        {
            // The temporary extracted store is disposed when the open fails, and the state is
            // reset so it does not describe a half-loaded file.
            store.Dispose();
            state?.Reset();
            throw;
        }
    }

    /// <summary>Digest per usable asset entry, keyed by entry name.</summary>
    static Dictionary<string, AssetDigest> EntryDigests(ZipArchive zip, IReadOnlyDictionary<string, AssetEntryInfo> table)
    {
        var digests = new Dictionary<string, AssetDigest>(StringComparer.Ordinal);
        foreach (var row in AssetTable.Usable(zip, table).Values)
            digests[row.Entry] = row.Digest;
        return digests;
    }

    static void ExtractAll(ZipArchive zip, FileAssetStore store, ProjectPackageReader.Result result, string readPath, ProjectLoadOptions options, IDictionary<string, AssetFingerprint> fingerprints)
    {
        var rows = AssetTable.Usable(zip, result.AssetEntries);
        // Entry name to extracted file, so shared entries can be copied from it.
        var extracted = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var entry in zip.Entries)
        {
            // Only members under assets/ are extracted, and the bare folder entry is skipped.
            if (!entry.FullName.StartsWith(AssetsFolder, StringComparison.Ordinal) || entry.FullName.Length == AssetsFolder.Length) continue;
            var name = FileAssetStore.SafeName(entry.FullName[AssetsFolder.Length..]);
            var target = Path.Combine(store.RootDirectory, name);

            // With a recorded digest the member is checked against it; without one, against its zip CRC.
            AssetDigest? recorded = rows.TryGetValue(name, out var row) && !row.IsShared ? row.Digest : null;

            string? damage;
            try
            {
                var (check, crc) = AssetDigests.Read(entry, target, recorded is null);
                // The length check comes first. A truncated member is reported as truncated, even
                // if its checksum would also fail.
                damage = check.Length != entry.Length ? "it is truncated (wrong length)"
                    : (recorded, crcFails: crc != entry.Crc32) switch
                    {
                        ({ } digest, _) when check.Sha256 != digest.Sha256 => "its checksum does not match",
                        (null, true) => "it fails its zip checksum",
                        _ => null,
                    };
            }
            catch (Exception ex) when (ex is InvalidDataException or IOException)
            {
                damage = "it could not be read: " + ex.Message.TrimEnd('.');
            }
            // A damaged member that cannot be restored is left out of the extracted map. Shared
            // rows that point at it then try restoring on their own.
            if (damage is not null
                && !RestoreAsset(name, recorded?.Sha256, target, damage, readPath, options, result.Report))
                continue;

            extracted[entry.FullName] = target;
            if (AssetFingerprint.Of(target) is { } fp) fingerprints[entry.FullName] = fp;
        }
        // Shared media: copy from the extracted entry, or restore it when that is missing.
        foreach (var row in rows.Values.Where(r => r.IsShared))
        {
            var target = Path.Combine(store.RootDirectory, row.File);
            // A file that already exists is either the member itself or an earlier restore, so it
            // is not overwritten.
            if (File.Exists(target)) continue;
            if (extracted.TryGetValue(row.Entry, out var rooted))
                File.Copy(rooted, target, overwrite: true);
            else
                RestoreAsset(row.File, row.Sha256, target, "the media it shares is damaged", readPath, options, result.Report);
        }
    }

    /// <summary>
    /// Replaces one damaged extracted asset from the recovery sources in turn. With a known
    /// <paramref name="sha256"/> a restored copy is kept only when it matches; a rejected copy is
    /// deleted. The outcome is added to <paramref name="report"/>.
    /// </summary>
    static bool RestoreAsset(string name, string? sha256, string target, string problem, string readPath,
        ProjectLoadOptions options, ProjectLoadReport report)
    {
        // The damaged file is removed first, so a source that fails can never leave the bad copy
        // looking restored.
        if (File.Exists(target)) File.Delete(target);
        foreach (var source in (options.UseDefaultRecoverySources ? AssetRecovery.DefaultSources(readPath) : Enumerable.Empty<IAssetRecoverySource>())
            .Concat(options.ExtraAssetSources))
        {
            try
            {
                if (source.TryRestore(name, sha256, target) && File.Exists(target)
                    && (sha256 is null || AssetDigest.OfFile(target).Sha256 == sha256))
                {
                    report.Add(new AssetIntegrityProblem(name, problem, source.Label));
                    return true;
                }
            }
            catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException) { }
            // A rejected or partial copy is deleted before the next source is tried, so each
            // source starts from an empty target.
            if (File.Exists(target)) File.Delete(target);
        }
        // Reaching this line means no source succeeded. The problem is still reported, with a null
        // source.
        report.Add(new AssetIntegrityProblem(name, problem, null));
        return false;
    }

    /// <summary>Reads only the project from the archive, extracting no assets.</summary>
    public static Project LoadProjectOnly(string path)
    {
        using var fs = File.OpenRead(path);
        using var zip = OpenZip(fs);
        // All recovery and fallback is turned off, so this read only reads and never restores,
        // falls back or drops damaged parts.
        var options = new ProjectLoadOptions { UseDefaultRecoverySources = false, KeepDamagedParts = false, FallBackToBackupFile = false };
        return ProjectPackageReader.Read(zip, Path.GetFullPath(path), ProjectSerializer.Default, options).Project;
    }

    /// <summary>Opens lazily and returns the project with its package-backed store.</summary>
    public static (Project Project, PackageAssetStore Assets) LoadLazy(
        string path, PackageSaveState? state = null, ProjectSerializer? serializer = null)
    {
        var result = OpenLazy(path, state, serializer: serializer);
        return (result.Project, result.Assets);
    }

    /// <summary>Reads the package off the calling thread — unzipping a media-heavy project takes long enough to freeze the UI.</summary>
    public static Task<(Project Project, PackageAssetStore Assets)> LoadLazyAsync(
        string path, PackageSaveState state, CancellationToken ct = default)
        => Task.Run(() => LoadLazy(path, state), ct);

    /// <summary>Opens <paramref name="path"/> with every asset extracted.</summary>
    public static (Project Project, FileAssetStore Assets) Load(string path, ProjectSerializer? serializer = null)
        => Load(path, state: null, serializer);

    public static (Project Project, FileAssetStore Assets) Load(
        string path, PackageSaveState? state, ProjectSerializer? serializer = null)
    {
        var result = OpenExtracted(path, state, serializer: serializer);
        return (result.Project, result.Assets);
    }

    /// <summary>Saves the project off the calling thread. Clone <paramref name="project"/> first for a snapshot that stays consistent while it is being written.</summary>
    public static Task SaveAsync(
        Project project,
        IAssetStore assets,
        string path,
        CancellationToken ct = default)
    {
        // The project is serialized on the calling thread. Later edits to the project therefore
        // cannot change the JSON that gets written, although the asset files are still read in the
        // background.
        var json = ProjectSerializer.Default.SerializeUtf8(project);
        var assetList = project.Assets.ToList();
        return Task.Run(() => SaveCore(json, assetList, assets, path, state: null), ct);
    }

    /// <summary>
    /// Saves <paramref name="utf8Json"/> in the background with <paramref name="state"/>'s package
    /// reuse — the stateful synchronous overload, moved off the calling thread.
    /// </summary>
    public static Task<PackageSaveResult> SaveJsonAsync(
        byte[] utf8Json, IReadOnlyList<Asset> assetList, IAssetStore assets, string path,
        PackageSaveState state, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(utf8Json);
        ArgumentNullException.ThrowIfNull(state);
        return Task.Run(() => SaveCore(utf8Json, assetList, assets, path, state), ct);
    }

    /// <summary>UTF-8 without a byte-order mark.</summary>
    static readonly System.Text.UTF8Encoding s_utf8 = new(encoderShouldEmitUTF8Identifier: false);

    /// <summary>Saves a serialized project string off the calling thread.</summary>
    public static Task SaveJsonAsync(
        string json,
        IReadOnlyList<Asset> assetList,
        IAssetStore assets,
        string path,
        CancellationToken ct = default)
        => Task.Run(() => SaveCore(s_utf8.GetBytes(json), assetList, assets, path, state: null), ct);

    /// <summary>
    /// Saves a serialized project string off the calling thread, sharing <paramref name="state"/>
    /// so unchanged media is not rewritten.
    /// </summary>
    public static Task<PackageSaveResult> SaveJsonAsync(
        string json,
        IReadOnlyList<Asset> assetList,
        IAssetStore assets,
        string path,
        PackageSaveState state,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(state);
        return Task.Run(() => SaveCore(s_utf8.GetBytes(json), assetList, assets, path, state), ct);
    }

    /// <summary>Opens <paramref name="path"/> without blocking the calling thread.</summary>
    public static Task<(Project Project, FileAssetStore Assets)> LoadAsync(string path, CancellationToken ct = default)
        => Task.Run(() => Load(path), ct);

    /// <summary>Opens <paramref name="path"/> off the calling thread, leaving <paramref name="state"/> recorded for the file actually read.</summary>
    public static Task<(Project Project, FileAssetStore Assets)> LoadAsync(
        string path, PackageSaveState state, CancellationToken ct = default)
        => Task.Run(() => Load(path, state), ct);

    /// <summary>What one save writes: the manifest, its split parts and the planned assets.</summary>
    internal sealed record PackageContent(byte[] Manifest, IReadOnlyList<SplitPart> Parts, bool IsSplit, AssetPlan Assets)
    {
        public static PackageContent From(byte[] json, AssetPlan assets)
        {
            var split = ProjectPartSplitter.TrySplit(json, AssetTable.ToJson(assets.Rows));
            if (split is null)
                return new PackageContent(json, Array.Empty<SplitPart>(), false, assets.WithoutSharing());
            return new PackageContent(split.Manifest, split.Parts, true, assets);
        }

        /// <summary>The asset table rows, for a split project only.</summary>
        public IReadOnlyList<AssetEntryInfo>? Rows => IsSplit ? Assets.Rows : null;
    }
}
