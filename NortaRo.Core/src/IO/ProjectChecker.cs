using System.IO.Compression;
using System.Text;
using NortaRo.Core.IO.Parts;
using NortaRo.Core.IO.Zip;
using NortaRo.Core.Model;

namespace NortaRo.Core.IO;

/// <summary>
/// The result of examining a project file without trusting it: whether the zip can be read at all,
/// whether both table-of-contents copies parse and agree, and whether every part and media file is intact.
/// </summary>
public sealed class ProjectCheckReport
{
    private readonly List<ProjectCheckItem> _items = new();
    private readonly List<string> _damagedAssets = new();
    private readonly List<string> _damagedParts = new();
    private readonly List<string> _missingAssets = new();
    // file name in the package -> original (user-facing) file name.
    private readonly Dictionary<string, string> _names =
        new(StringComparer.OrdinalIgnoreCase);

    public required string Path { get; init; }

    /// <summary>False only when the package itself cannot be read (no table of contents can be
    /// found); problems about individual parts or media are reported with this set to true.</summary>
    public bool Readable { get; internal set; }

    /// <summary>Project format found: 1 for the old single-file format, 2 for the parts format.</summary>
    public int Format { get; internal set; }

    public int PartsChecked { get; internal set; }
    public int MediaFiles { get; internal set; }
    /// <summary>Media files that share one stored copy with an identical file.</summary>
    public int SharedMediaFiles { get; internal set; }
    public long MediaBytesChecked { get; internal set; }
    /// <summary>The table of contents copies disagree or one of them is damaged.</summary>
    public bool ManifestDamaged { get; internal set; }

    /// <summary>Messages in order: problems first, then notes.</summary>
    public IReadOnlyList<ProjectCheckItem> Items =>
        [.. _items.OrderByDescending(i => i.Severity)];

    /// <summary>Media file names (as referenced by the project) whose stored bytes are damaged.</summary>
    public IReadOnlyList<string> DamagedAssetFiles => _damagedAssets;
    /// <summary>Project-relative entry names of damaged parts.</summary>
    public IReadOnlyList<string> DamagedParts => _damagedParts;
    /// <summary>Media file names referenced by the project that have no stored copy at all.</summary>
    public IReadOnlyList<string> MissingAssetFiles => _missingAssets;

    /// <summary>True when the package cannot be read or something is wrong with its content.</summary>
    public bool HasProblems => !Readable ||
        _items.Any(i => i.Severity == CheckSeverity.Problem);

    /// <summary>The friendly name of a media file (falls back to the file name itself).</summary>
    public string DisplayName(string fileName) =>
        _names.TryGetValue(fileName, out var name) && !string.IsNullOrWhiteSpace(name)
            ? name
            : fileName;

    internal void SetName(string fileName, string? display)
    {
        // A null original name leaves any earlier mapping in place; DisplayName then also falls
        // back for blank names.
        if (display != null) _names[fileName] = display;
    }

    internal void Problem(string message) => _items.Add(new(CheckSeverity.Problem, message));
    internal void Note(string message) => _items.Add(new(CheckSeverity.Note, message));

    internal void DamagedAsset(string file)
    {
        // Names are deduplicated case-insensitively, matching how referenced names are
        // deduplicated. The other lists are not deduplicated.
        if (!_damagedAssets.Contains(file, StringComparer.OrdinalIgnoreCase))
            _damagedAssets.Add(file);
    }

    internal void DamagedPart(string part) => _damagedParts.Add(part);
    internal void MissingAsset(string file) => _missingAssets.Add(file);

    /// <summary>A one-line summary of what was examined.</summary>
    public string CheckedSummary()
    {
        var parts = PartsChecked == 1 ? "1 part (slides, masters and question banks)"
            : $"{PartsChecked} parts (slides, masters and question banks)";
        var media = MediaFiles == 1 ? "1 media file" : $"{MediaFiles} media files";
        var shared = SharedMediaFiles > 0
            ? $" ({SharedMediaFiles} stored once as a shared copy of identical media)" : "";
        return Format == 1
            ? $"Checked the project and {media}{shared}."
            : $"Checked the table of contents, {parts} and {media}{shared}.";
    }

    /// <summary>The full report text for a dialog.</summary>
    public string Describe()
    {
        var sb = new StringBuilder();
        var problems = _items.Where(i => i.Severity == CheckSeverity.Problem).ToList();
        var notes = _items.Where(i => i.Severity == CheckSeverity.Note).ToList();

        // HasProblems is also true for an unreadable package with no Problem items. In that case
        // the heading reads "0 problems".
        if (!HasProblems)
            sb.AppendLine("The project file is healthy: every part and media file is complete " +
                "and matches its checksum.");
        else
            sb.AppendLine(problems.Count == 1
                ? "The check found one problem in the project file:"
                : $"The check found {problems.Count} problems in the project file:");

        // Only the first 15 problems and 8 notes are listed, followed by a count of the rest,
        // which keeps the dialog short.
        foreach (var p in problems.Take(15))
            sb.Append("- ").AppendLine(p.Message);
        if (problems.Count > 15)
            sb.AppendLine($"- and {problems.Count - 15} more");

        if (notes.Count > 0)
        {
            sb.AppendLine();
            foreach (var n in notes.Take(8)) sb.Append("Note: ").AppendLine(n.Message);
            if (notes.Count > 8) sb.AppendLine($"Note: and {notes.Count - 8} more");
        }

        // The summary is only shown when the package was readable, because otherwise the counts
        // are all zero.
        if (Readable)
            sb.AppendLine().Append(CheckedSummary());

        return sb.ToString().TrimEnd();
    }
}

/// <summary>The outcome of rewriting a project's package from the open copy.</summary>
public sealed record ProjectRepairResult(
    ProjectCheckReport Before,
    ProjectCheckReport After,
    IReadOnlyList<string> RestoredMedia,
    IReadOnlyList<string> LostMedia)
{
    /// <summary>True when the file checks out healthy after repair.</summary>
    public bool Succeeded => !After.HasProblems;

    /// <summary>The report text for a dialog.</summary>
    public string Describe()
    {
        var sb = new StringBuilder();
        sb.AppendLine(Succeeded
            ? "The project file was repaired and checked again: it is healthy now."
            : "The project file was rewritten, but the check still finds problems:");

        // At most 10 remaining problems are listed. Restored and lost media are likewise capped at
        // 10 each, with no "more" line.
        if (!Succeeded)
            foreach (var p in After.Items.Where(i => i.Severity == CheckSeverity.Problem).Take(10))
                sb.Append("- ").AppendLine(p.Message);

        // Counts parts damaged before the repair. It says nothing about whether they were intact
        // after the repair.
        var partsKept = Before.DamagedParts.Count;
        if (partsKept > 0)
            sb.AppendLine().AppendLine(partsKept == 1
                ? "1 damaged part was written fresh from the open project."
                : $"{partsKept} damaged parts were written fresh from the open project.");
        if (Before.ManifestDamaged)
            sb.AppendLine("The table of contents and its second copy were written fresh.");
        foreach (var m in RestoredMedia.Take(10))
            sb.AppendLine($"Media file \"{Before.DisplayName(m)}\" was restored.");
        foreach (var m in LostMedia.Take(10))
            sb.AppendLine($"Media file \"{Before.DisplayName(m)}\" could not be restored (no" +
                " saved copy had it). Objects that use it show \"Media missing\"; replace it with" +
                " Find Missing Media.");

        return sb.ToString().TrimEnd();
    }
}

/// <summary>An opened project together with its media store and load report.</summary>
public sealed record ProjectOpenResult<TStore>(
    Model.Project Project,
    TStore Assets,
    ProjectLoadReport Report) where TStore : IAssetStore;

public static class ProjectChecker
{
    /// <summary>
    /// Examines the project at <paramref name="path"/>, modifying nothing but an interrupted save,
    /// which it undoes first as opening does: checks the
    /// zip structure, both table-of-contents copies, every part, and every media file's digest
    /// plus its zip checksum.
    /// </summary>
    public static ProjectCheckReport Check(string path, CancellationToken ct = default)
    {
        var full = System.IO.Path.GetFullPath(path);
        var report = new ProjectCheckReport { Path = full };

        if (!File.Exists(full))
        {
            report.Problem("The project file does not exist (it was moved or deleted).");
            return report;
        }
        if (File.Exists(PackageJournal.PathFor(full)))
        {
            // An interrupted save is undone before the package is read, as opening does.
            PackageJournal.Recover(full);
            report.Note(File.Exists(PackageJournal.PathFor(full))
                ? "A save was interrupted; NortaRo undoes it the next time the file is opened."
                : "A save was interrupted; it was undone, so the file is checked as its last complete save.");
        }

        ZipArchive zip;
        try
        {
            // Opened with ReadWrite and Delete sharing so that checking does not block an open
            // editor from saving or replacing the file.
            using var fs = new FileStream(full, FileMode.Open, FileAccess.Read,
                FileShare.ReadWrite | FileShare.Delete);
            // Touching Entries forces the central directory to be parsed inside this try, so a
            // corrupt zip surfaces here as InvalidDataException rather than later in CheckZip.
            try { zip = new ZipArchive(fs, ZipArchiveMode.Read); _ = zip.Entries.Count; }
            catch (InvalidDataException)
            {
                var backup = ProjectFile.BackupPathFor(full);
                report.Problem("The file is not a readable project package: its zip structure " +
                    "is damaged." + (File.Exists(backup)
                        ? $" Opening the project uses its previous good copy ({Path.GetFileName(backup)}) instead."
                        : " There is no previous good copy (.bak) next to it."));
                return report;
            }
            // The stream and the archive are both disposed here; the archive is only used inside
            // CheckZip.
            using (zip) CheckZip(zip, full, report, ct);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            report.Problem($"The file could not be read: {ex.Message}");
        }

        return report;
    }

    private static void CheckZip(ZipArchive zip, string full, ProjectCheckReport report,
        CancellationToken ct)
    {
        var limits = PackageLimits.Default;
        // Limit violations stop the check before any entry is decompressed.
        try { ProjectPackageReader.CheckLimits(zip, limits); }
        catch (ProjectFormatException ex) { report.Problem(ex.Message); return; }

        // ---- the table of contents copies --------------------------------------------------
        PackageManifest? primary = null;
        byte[]? primaryJson = null;
        byte[]? backupJson = null;
        string? primaryError = null;
        string? backupError = null;
        bool legacy = false;

        // The primary is handled first, so `primary ??=` prefers it whenever both copies parse.
        foreach (var (name, isBackup) in new[] { ("project.json", false), ("project.backup.json", true) })
        {
            var entry = zip.GetEntry(name);
            if (entry is null)
            {
                if (isBackup) backupError = "missing";
                else primaryError = "missing";
                continue;
            }
            try
            {
                var head = ProjectPackageReader.ReadJsonEntry(entry, limits);
                var manifest = ProjectPartAssembler.Parse(head);
                if (manifest is null)
                {
                    // Only the primary decides the legacy format; a backup that does not parse as
                    // a manifest is ignored rather than flagged.
                    if (!isBackup) legacy = true;       // single-file format
                    continue;
                }
                // The first readable copy wins, so a damaged primary still lets the backup
                // describe the parts and the report stays readable.
                primary ??= manifest;                   // any readable copy proves the format
                if (isBackup) backupJson = head; else primaryJson = head;
            }
            catch (Exception ex) when (ex is InvalidDataException or IOException or
                                        System.Text.Json.JsonException)
            {
                if (isBackup) backupError = ex.Message.TrimEnd('.');
                else primaryError = ex.Message.TrimEnd('.');
            }
        }

        if (legacy)
        {
            report.Format = 1;
            report.Note("The file uses the older single-file format. Saving converts it to the " +
                "current format (one part per slide, with checksums).");
        }
        else
        {
            report.Format = 2;
            if (primaryError != null)
            {
                report.ManifestDamaged = true;
                report.Problem(primary != null
                    ? $"The project's table of contents (project.json) is damaged ({primaryError}); its second copy is intact and was used."
                    : $"The project's table of contents (project.json) is damaged ({primaryError}) and so is its second copy.");
            }
            // A damaged backup is reported only when the primary is fine, since a damaged primary
            // already produced a problem above. The byte comparison runs only when both copies
            // were read.
            if (backupError != null && primaryError == null)
            {
                report.ManifestDamaged = true;
                report.Problem($"The second copy of the table of contents is damaged ({backupError}).");
            }
            else if (primaryJson is not null && backupJson is not null &&
                     !primaryJson.AsSpan().SequenceEqual(backupJson))
            {
                report.ManifestDamaged = true;
                report.Problem("The two copies of the table of contents differ.");
            }
            // With neither copy usable the package is unreadable: Readable stays false and no
            // further checks run.
            if (primary == null) return;
        }
        report.Readable = true;

        // ---- a loadable assembly -----------------------------------------------------------
        Model.Project? project = null;
        try
        {
            // Recovery sources, damaged-part fallback and the .bak file are all disabled so that
            // the check sees only this file's own content. A failure here is reported, but parts
            // and media are still checked from the manifest.
            project = ProjectPackageReader.Read(zip, full, ProjectSerializer.Default,
                new ProjectLoadOptions { UseDefaultRecoverySources = false,
                    KeepDamagedParts = false, FallBackToBackupFile = false })
                .Project;
        }
        catch (Exception ex) when (ex is ProjectFormatException or InvalidDataException or
                                    IOException or System.Text.Json.JsonException)
        {
            report.Problem($"The project could not be read: {ex.Message}");
        }
        if (project != null)
        {
            foreach (var asset in project.Assets.Where(a => !string.IsNullOrEmpty(a.FileName)))
                report.SetName(Path.GetFileName(asset.FileName), asset.OriginalName);
        }

        // ---- parts ----------------------------------------------------------------------------
        if (primary != null)
        {
            foreach (var placement in primary.Placements)
            {
                // Cancellation throws out of Check; the partial report is not returned.
                ct.ThrowIfCancellationRequested();
                report.PartsChecked++;
                var damage = ProjectPackageReader.CheckPart(zip, primary, placement, limits, out _);
                if (damage != null)
                {
                    var noun = placement.Kind switch
                    {
                        PartKind.Slide => "Slide",
                        PartKind.Master => "Slide master",
                        _ => "Question bank",
                    };
                    report.DamagedPart(placement.PartName);
                    // Unnamed parts are identified by their Id instead.
                    report.Problem($"{noun} \"{(string.IsNullOrWhiteSpace(placement.Name) ? placement.Id : placement.Name)}\" is damaged ({damage}).");
                }
            }
        }

        // ---- media ---------------------------------------------------------------------------
        // Which archive entry to read is the same mapping the loader uses (an identical file
        // is stored once); members keep their per-file checks below.
        var sharing = AssetTable.Usable(zip, primary?.AssetEntries);

        // Keyed by archive entry, not by media file name, so one damaged shared entry is reported
        // for every file that maps to it in the loop below.
        var realIssue = new Dictionary<string, string>(StringComparer.Ordinal);  // entry -> reason
        foreach (var e in zip.Entries)
        {
            // Skips entries outside assets/ and the bare "assets/" directory entry itself.
            if (!e.FullName.StartsWith("assets/", StringComparison.Ordinal) ||
                e.FullName.Length == "assets/".Length) continue;
            ct.ThrowIfCancellationRequested();
            // Shared entries can serve several media files; any one of them records the expected
            // SHA-256, so a digest mismatch is only judged when the mapping supplies one.
            var info = sharing.Values.FirstOrDefault(r => r.Entry == e.FullName);
            string? why;
            try
            {
                var (digest, crc) = AssetDigests.Read(e);
                report.MediaBytesChecked += digest.Length;
                // Checks run in order of severity of evidence: a length mismatch means a truncated
                // entry, then the zip CRC, then the project's own digest. The first failure is the
                // reason reported.
                why = digest.Length != e.Length
                    ? "it is truncated (wrong length)"
                    : crc != e.Crc32
                        ? "it fails its zip checksum"
                        : info is not null && info.Digest.Sha256 != digest.Sha256
                            ? "its checksum does not match"
                            : null;
            }
            catch (Exception ex) when (ex is InvalidDataException or IOException)
            {
                why = $"it could not be read: {ex.Message.TrimEnd('.')}";
            }
            if (why != null) realIssue[e.FullName] = why;
        }

        // Without a loadable project the referenced set is guessed from every stored asset entry
        // plus every mapped name. With a project, only files the project actually uses count, so
        // stray entries are neither counted nor reported.
        var referenced = project is null
            ? zip.Entries
                .Where(e => e.FullName.StartsWith("assets/", StringComparison.Ordinal) &&
                    e.FullName.Length > "assets/".Length)
                .Select(e => e.FullName["assets/".Length..])
                .Concat(sharing.Keys)
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList()
            : project.Assets.Where(a => !string.IsNullOrEmpty(a.FileName))
                .Select(a => Path.GetFileName(a.FileName))
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        report.MediaFiles = referenced.Count;

        foreach (var file in referenced)
        {
            var entry = sharing.TryGetValue(file, out var info) ? info.Entry : "assets/" + file;
            if (info?.IsShared == true) report.SharedMediaFiles++;
            // A missing entry is only a note, because the file was already absent when saved;
            // damage to a stored copy is a problem.
            if (zip.GetEntry(entry) == null)
            {
                report.MissingAsset(file);
                report.Note($"Media file \"{report.DisplayName(file)}\" is not in the project " +
                    "file (it was already missing when the project was saved). Use Find Missing " +
                    "Media to replace it.");
            }
            else if (realIssue.TryGetValue(entry, out var why))
            {
                report.DamagedAsset(file);
                report.Problem($"Media file \"{report.DisplayName(file)}\" is damaged ({why}).");
            }
        }
    }
}
