using System.Globalization;
using System.IO.Compression;
using System.Text.Json;
using NortaRo.Core.IO.Parts;
using NortaRo.Core.Versioning;

namespace NortaRo.Core.IO;

/// <summary>
/// A folder of saved versions, as the version store lays one out. The bytes are read straight from a
/// version's recorded asset identity, so the copy is of exactly the media the project referred to.
/// </summary>
public sealed class HistoryAssetSource : IAssetRecoverySource {
    private readonly string folder;

    public HistoryAssetSource(string historyFolder) => folder = historyFolder;

    public string Label => "version history";

    public bool TryRestore(string fileName, string? sha256, string destinationPath) {
        if (!Directory.Exists(folder)) return false;
        var store = new FileVersionStore(folder);
        // With no hash given, the version store is asked which hash it recorded for this file
        // name.
        var hash = sha256 ?? store.FindAssetHash(fileName);
        if (hash is null) return false;
        var blob = store.FindBlob(hash);
        if (blob is null) return false;
        // Overwrites whatever sits at the destination, so a failed check below leaves nothing
        // behind.
        File.Copy(blob, destinationPath, overwrite: true);
        // A copy that is not the asset the project asked for is worse than no copy at all: it would
        // be taken for progress, and the project would refuse to open over it afterwards.
        if (sha256 is not null && AssetDigest.OfFile(destinationPath).Sha256 != sha256) {
            File.Delete(destinationPath);
            return false;
        }
        return true;
    }
}

/// <summary>
/// Another course package, such as the previous good copy next to the damaged one. Only entries the
/// asset table or the asset folder name are considered; a copy whose length, checksum or digest does
/// not match is deleted and the next candidate is tried.
/// </summary>
public sealed class PackageAssetSource : IAssetRecoverySource {
    private readonly string packagePath;

    public PackageAssetSource(string packagePath, string label) {
        this.packagePath = packagePath;
        Label = label;
    }

    public string Label { get; }

    public bool TryRestore(string fileName, string? sha256, string destinationPath) {
        if (!File.Exists(packagePath)) return false;
        using var zip = ZipFile.OpenRead(packagePath);
        // A package whose table could not be read still gets its asset folder tried, through the
        // fixed candidate below.
        var rows = AssetTable.Usable(zip, ReadTable(zip));
        var candidates = new List<(string Entry, string? Sha256)>();
        // Order of trust: the table's own row for this name, then any row with the wanted hash,
        // then the bare folder entry.
        if (rows.TryGetValue(fileName, out var own)) candidates.Add((own.Entry, own.Sha256));
        if (sha256 is not null) candidates.AddRange(rows.Values
            .Where(r => r.Sha256 == sha256).Select(r => (r.Entry, r.Sha256)));
        candidates.Add(($"assets/{fileName}", null));
        // Distinct drops repeats, so the same entry with the same expected hash is read only once.
        foreach (var candidate in candidates.Distinct()) {
            if (zip.GetEntry(candidate.Item1) is not ZipArchiveEntry entry) continue;
            // Reads the entry straight into the destination file while measuring it, so a mismatch
            // has to be deleted.
            try {
                var (digest, crc) = AssetDigests.Read(entry, destinationPath, true);
                if (digest.Length == entry.Length && crc == entry.Crc32
                    && (sha256 is null || digest.Sha256 == sha256)
                    && (candidate.Sha256 is null || digest.Sha256 == candidate.Sha256)) return true;
            } catch (Exception ex) when (ex is InvalidDataException or IOException) {
                // This entry is of no help; the next one may be.
            }
            File.Delete(destinationPath);
        }
        return false;
    }

    private static Dictionary<string, AssetEntryInfo>? ReadTable(ZipArchive zip) {
        // The back copy too, so a package whose text survived is used for its assets as well.
        foreach (var file in new[] { "project.json", "project.backup.json" }) {
            try {
                var entry = zip.GetEntry(file);
                if (entry is null) continue;
                var manifest = ProjectPartAssembler.Parse(ProjectPackageReader.ReadJsonEntry(entry, PackageLimits.Default));
                return manifest?.AssetEntries;
            } catch (Exception ex) when (ex is InvalidDataException or IOException or JsonException) {
                // This copy is of no help; the next one may be.
            }
        }
        return null;
    }
}

/// <summary>Where an asset can still be had from, and the order of asking.</summary>
public static class AssetRecovery {
    /// <summary>
    /// The places to ask for a package's assets, in order: the project's version history, then the
    /// previous good copy of the package.
    /// </summary>
    public static IEnumerable<IAssetRecoverySource> DefaultSources(string packagePath) {
        var full = Path.GetFullPath(packagePath);
        // A ".bak" path resolves to the project it backs up, so its history folder is still found.
        var project = full.EndsWith(".bak", StringComparison.OrdinalIgnoreCase)
            ? full[..^".bak".Length] : full;
        var history = FileVersionStore.HistoryFolderFor(project);
        if (Directory.Exists(history)) yield return new HistoryAssetSource(history);
        // A backup has no backup of its own, so only the history is offered for it.
        var previous = full.EndsWith(".bak", StringComparison.OrdinalIgnoreCase)
            ? null : ProjectFile.BackupPathFor(full);
        if (previous is not null && File.Exists(previous))
            yield return new PackageAssetSource(previous,
                string.Format(CultureInfo.CurrentCulture, "the previous good copy ({0})", Path.GetFileName(previous)));
    }
}
