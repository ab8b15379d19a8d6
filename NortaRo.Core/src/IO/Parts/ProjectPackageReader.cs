using NortaRo.Core.IO.Zip;
using NortaRo.Core.Model;
using NortaRo.Core.Versioning;
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Text.Json;

namespace NortaRo.Core.IO.Parts;

/// <summary>Reads a part package, repairing parts that are damaged or newer.</summary>
internal static class ProjectPackageReader
{
    /// <summary>What was read, and which SHA-256 each verified part had: the save path reuses one written by an earlier save. Carries
    /// assets the package listed that could not be opened, so a save puts them back as they were rather than dropping them.</summary>
    internal sealed record Result(Project Project, ProjectLoadReport Report, Dictionary<string, string> VerifiedParts)
    {
        /// <summary>
        /// This defaults to empty, so a format-1 result carries no asset entries.
        /// </summary>
        public IReadOnlyDictionary<string, AssetEntryInfo> AssetEntries { get; init; } = new Dictionary<string, AssetEntryInfo>();
    }

    public static Result Read(ZipArchive zip, string fullPath, ProjectSerializer serializer, ProjectLoadOptions options)
    {
        PackageLimits limits = options.Limits;
        CheckLimits(zip, limits);

        ProjectLoadReport report = new();
        List<Damaged> damaged = new();
        Dictionary<string, string> verified = new(StringComparer.Ordinal);

        byte[]? manifestBytes = null;
        PackageManifest? manifest = null;
        string? manifestProblem = null;

        // project.json is tried first and project.backup.json only after it; the loop stops at the
        // first manifest that parses and passes CheckVersion, so the backup is never read when
        // project.json is good.
        foreach ((string name, bool copy) in new[] { ("project.json", false), ("project.backup.json", true) })
        {
            ZipArchiveEntry? entry = zip.GetEntry(name);
            if (entry is null)
            {
                if (!copy) { manifestProblem = "The package has no project.json."; }
                continue;
            }

            byte[]? raw = null;
            try
            {
                raw = ReadJsonEntry(entry, limits);
                ReadOnlySpan<byte> bytes = StripBom(raw);
                PackageManifest? candidate = ProjectPartAssembler.Parse(bytes);
                if (candidate is null)
                {
                    // Not a format-2 index. If this is the project, it is the old single-file format.
                    if (!copy)
                    {
                        report.Format = 1;
                        using MemoryStream s = new(raw, writable: false);
                        // A format-1 project returns here with an empty verified map and no part
                        // checks, because it has no parts. The old-format reading is only tried
                        // for project.json, never for the backup copy.
                        return new Result(serializer.Deserialize(s), report, verified);
                    }

                    continue;
                }

                // A newer format or schema throws an exception this catch does not handle, so the
                // load stops instead of falling back to the backup copy.
                CheckVersion(candidate, serializer);
                manifest = candidate;
                // These are the bytes with any byte order mark removed, copied out of the span,
                // because the span cannot outlive this loop.
                manifestBytes = bytes.ToArray();
                // This tells the report whether the index came from project.backup.json rather
                // than project.json.
                report.ManifestFromCopy = copy;
                break;
            }
            catch (Exception ex) when (ex is JsonException or InvalidDataException or IOException or InvalidOperationException)
            {
                // ??= keeps the first problem found, so a failing backup does not overwrite the
                // message about project.json.
                manifestProblem ??= "project.json is damaged: " + ex.Message;
                damaged.Add(new Damaged(name, raw, ex.Message));
                continue;
            }
        }

        if (manifest is null || manifestBytes is null) { throw new ProjectFormatException(manifestProblem ?? "The package has no readable project.json."); }
        report.Format = manifest.Format;

        // The recovery sources (which read raw bytes out of other files) are only gathered if something is actually damaged.
        Dictionary<PartPlacement, ReadOnlyMemory<byte>> chosen = new(ReferenceEqualityComparer.Instance);
        HashSet<PartPlacement> repaired = new(ReferenceEqualityComparer.Instance);
        List<IPartRecoverySource>? sourceList = null;
        foreach (PartPlacement pl in manifest.Placements)
        {
            string? problem = CheckPart(zip, manifest, pl, limits, out byte[]? raw);
            if (problem is null)
            {
                chosen[pl] = raw!;
                // The hash is recorded only for a part that passed every check, so a save never
                // reuses the hash of a repaired part.
                verified[pl.PartName] = manifest.Parts[pl.PartName].Sha256;
                continue;
            }

            damaged.Add(new Damaged(pl.PartName, raw, problem));
            // The sources are built once, on the first damaged part, and shared by every later
            // one.
            sourceList ??= Sources(fullPath, options);
            // A damaged part is replaced by a saved copy, or by a placeholder.
            (byte[] selected, string origin) = Recover(pl, sourceList, limits);
            chosen[pl] = selected;
            repaired.Add(pl);
            report.Add(new PartRepair(pl.Kind, pl.Id, DisplayName(pl), pl.PartName, problem, origin, false));
        }

        Project project;
        try
        {
            project = Deserialize(serializer, Assemble(manifestBytes, manifest, chosen));
        }
        catch (ProjectFormatException ex) when (!ex.IsNewerVersion)
        {
            // A schema building block made with a newer version. It is kept as far as it can be, unchanged; only what would
            // leave this building block unusable is replaced by a placeholder, one at a time so the rest of the part is spared.
            List<PartPlacement> unreadable = FindUnreadable(serializer, manifestBytes, manifest, chosen, repaired);
            // If no single part is to blame, the original exception is rethrown with its stack.
            if (unreadable.Count == 0) { throw; }
            foreach (PartPlacement pl in unreadable)
            {
                // The part's current bytes are copied so they can be kept with the damaged parts
                // and carried inside the placeholder.
                byte[] current = chosen[pl].ToArray();
                damaged.Add(new Damaged(pl.PartName, current, "not readable by this version"));
                chosen[pl] = Placeholder(pl, current);
                report.Add(new PartRepair(pl.Kind, pl.Id, DisplayName(pl), pl.PartName,
                    "not readable by this version of NortaRo", "a placeholder", true));
                // The hash is dropped because the placeholder's bytes differ from what the index
                // listed, so the next save must write this part again.
                verified.Remove(pl.PartName);
            }
            project = Deserialize(serializer, Assemble(manifestBytes, manifest, chosen));
        }

        if (damaged.Count > 0 && options.KeepDamagedParts)
        {
            report.RecoveredFolder = KeepDamaged(fullPath, damaged, report);
        }

        return new Result(project, report, verified) { AssetEntries = manifest.AssetEntries };
    }

    private static string DisplayName(PartPlacement pl) => !string.IsNullOrWhiteSpace(pl.Name) ? pl.Name! : pl.Id;

    private static void CheckVersion(PackageManifest m, ProjectSerializer serializer)
    {
        if (m.Format > 2)
        {
            throw new ProjectFormatException(
                $"This project was saved by a newer version of NortaRo (package format {m.Format}; supported 2). Please update NortaRo to open it.")
            { IsNewerVersion = true };
        }

        if (m.SchemaVersion > serializer.CurrentVersion)
        {
            throw new ProjectFormatException(
                $"This project was saved by a newer version of NortaRo (schema {m.SchemaVersion}; supported {serializer.CurrentVersion}). Please update NortaRo to open it.")
            { IsNewerVersion = true };
        }
    }

    /// <summary>Refuses a file that is too large, has too many entries, or is far more compressed than plausible (a "zip bomb").</summary>
    internal static void CheckLimits(ZipArchive zip, PackageLimits limits)
    {
        if (zip.Entries.Count > limits.MaxEntries)
        {
            throw new ProjectFormatException($"The file has {zip.Entries.Count:N0} entries, more than a NortaRo project may have ({limits.MaxEntries:N0}). It was not opened.");
        }

        long total = 0;
        foreach (ZipArchiveEntry entry in zip.Entries)
        {
            // Entry lengths are summed from the zip headers. ReadJsonEntry later checks that each
            // entry really holds that many bytes, so a false header cannot get past both checks.
            total += entry.Length;
            if (total > limits.MaxTotalUncompressedBytes)
            {
                throw new ProjectFormatException("The file would unpack to more data than a NortaRo project may hold. It was not opened.");
            }

            // Only entries larger than RatioCheckMinBytes are checked. Such an entry is refused if
            // its compressed length is zero or less, or if the ratio exceeds the limit. For
            // example, with a limit of 100, a 10 MB entry stored in 50 KB has a ratio of 200 and
            // is refused.
            if (entry.Length > limits.RatioCheckMinBytes && (entry.CompressedLength <= 0 || (double)entry.Length / entry.CompressedLength > limits.MaxCompressionRatio))
            {
                throw new ProjectFormatException($"The entry '{entry.FullName}' is compressed suspiciously well (a \"zip bomb\"). The file was not opened.");
            }
        }
    }

    /// <summary>
    /// Reads a JSON entry whole and checks it, so the reader never parses an unbounded stream (which could grow without limit),
    /// whatever the entry's header claims.
    /// </summary>
    internal static byte[] ReadJsonEntry(ZipArchiveEntry entry, PackageLimits limits)
    {
        if (entry.Length > limits.MaxJsonEntryBytes)
        {
            throw new InvalidDataException($"{entry.FullName} is larger than {limits.MaxJsonEntryBytes / (1024 * 1024)} MB.");
        }

        // This allocation is bounded because the header length was checked against
        // MaxJsonEntryBytes just above.
        byte[] buffer = new byte[entry.Length];
        using (Stream s = entry.Open())
        {
            // ReadExactly throws if the stream ends early, so a short entry fails here as an IO
            // error.
            s.ReadExactly(buffer);
            // One more byte being readable means the data runs past the header length.
            if (s.Read(stackalloc byte[1]) != 0) { throw new InvalidDataException($"{entry.FullName} is longer than its zip header says."); }
        }

        // The CRC check catches corruption of the stored data even when the length is right.
        if (Crc32.Compute(buffer) != entry.Crc32) { throw new InvalidDataException($"{entry.FullName} fails its zip checksum."); }
        return buffer;
    }

    /// <summary>Hand-written JSON may carry a UTF-8 byte order mark, which <c>JsonDocument</c> rejects, whereas a JSON stream reader strips it.</summary>
    private static ReadOnlySpan<byte> StripBom(byte[] bytes)
        => bytes.AsSpan().StartsWith(new byte[] { 0xEF, 0xBB, 0xBF }) ? bytes.AsSpan(3) : bytes;

    /// <summary>Why a part entry cannot be used, or null if it can. Checks the part table entry first, then the file itself.</summary>
    internal static string? CheckPart(ZipArchive zip, PackageManifest manifest, PartPlacement pl, PackageLimits limits, out byte[]? raw)
    {
        raw = null;
        if (!PackageFormat.IsValidPartName(pl.PartName)) { return "its name in the file is invalid"; }
        if (!manifest.Parts.TryGetValue(pl.PartName, out PartInfo info)) { return "it is not listed in the part table"; }

        ZipArchiveEntry? entry = zip.GetEntry(pl.PartName);
        if (entry is null) { return "it is missing from the file"; }

        try { raw = ReadJsonEntry(entry, limits); }
        catch (Exception ex) when (ex is InvalidDataException or IOException) { return "it could not be read: " + ex.Message.TrimEnd('.'); }

        // The length is compared before hashing, which is cheaper, and it tells a truncated part
        // apart from an altered one.
        if (raw.Length != info.Length) { return "it is truncated or out of date (wrong length)"; }
        if (!string.Equals(PackageFormat.Sha256Hex(raw), info.Sha256, StringComparison.Ordinal)) { return "its checksum does not match"; }
        // A part must be a single JSON object that stays within MaxPartDepth; trailing commas and
        // comments are accepted here.
        if (!IsJsonObject(raw, limits.MaxPartDepth, out string? id)) { return "it is not valid JSON"; }
        if (id != pl.Id) { return "it belongs to a different element"; }

        return null;
    }

    /// <summary>Whether <paramref name="json"/> is a JSON object, and its id if it has one. Guards against JSON that is too deep.</summary>
    internal static bool IsJsonObject(ReadOnlySpan<byte> json, int maxDepth, out string? id)
    {
        id = null;
        try
        {
            Utf8JsonReader reader = new(json, new JsonReaderOptions { MaxDepth = maxDepth, AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            if (!reader.Read() || reader.TokenType != JsonTokenType.StartObject) { return false; }
            while (reader.Read())
            {
                // Only an id at depth 1 counts, so an "id" inside a nested object never names the
                // part. If the id appears more than once, the last string value wins.
                if (reader.CurrentDepth == 1 && reader.TokenType == JsonTokenType.PropertyName && reader.ValueTextEquals("id"u8))
                {
                    reader.Read();
                    // An id whose value is not a string leaves id null, so the part then fails the
                    // id comparison.
                    if (reader.TokenType == JsonTokenType.String) { id = reader.GetString(); }
                }
            }
            return true;
        }
        catch (JsonException) { return false; }
    }

    /// <summary>The sources, freshest named first: the project's own version history, then the pre-save backup, then the caller's.</summary>
    private static List<IPartRecoverySource> Sources(string fullPath, ProjectLoadOptions options)
    {
        List<IPartRecoverySource> sources = new();

        if (options.UseDefaultRecoverySources)
        {
            string history = FileVersionStore.HistoryFolderFor(fullPath);
            if (Directory.Exists(history))
            {
                FileVersionStore store = new(history);
                // Only the three entries with the highest Id in ordinal order are used, on the
                // assumption that a higher id means a newer entry. Each one is loaded only when
                // Recover asks it for a part.
                foreach (VersionInfo v in store.List().OrderByDescending(v => v.Id, StringComparer.Ordinal).Take(3))
                {
                    sources.Add(new ProjectRecoverySource("version history (" + v.CreatedUtc.ToLocalTime().ToString("g", CultureInfo.CurrentCulture) + ")",
                        () => store.LoadProject(v.Id)));
                }
            }

            string backup = ProjectFile.BackupPathFor(fullPath);
            // The backup is listed after the version history, so it is tried only when the history
            // entries lack a usable copy.
            if (File.Exists(backup)) { sources.Add(new ProjectRecoverySource("the previous good copy (" + Path.GetFileName(backup) + ")", () => ProjectFile.LoadProjectOnly(backup))); }
        }

        sources.AddRange(options.ExtraSources);
        return sources;
    }

    /// <summary>The first usable copy of a part, or a placeholder if there is none. The second item names where it came from.</summary>
    private static (byte[] Bytes, string Origin) Recover(PartPlacement pl, List<IPartRecoverySource> sources, PackageLimits limits)
    {
        foreach (IPartRecoverySource source in sources)
        {
            byte[]? candidate;
            try
            {
                candidate = source.TryGetPart(pl.Kind, pl.Id);
            }
            catch (Exception ex) when (ex is IOException or JsonException or InvalidDataException or NotSupportedException or InvalidOperationException)
            {
                // A source that fails is skipped, and the next one is tried.
                continue;
            }

            // A copy is used only if it is a JSON object whose top-level id equals the placement's
            // id. A copy belonging to another element is passed over.
            if (candidate is not null && IsJsonObject(candidate, limits.MaxPartDepth, out string? id) && id == pl.Id)
            {
                return (candidate, source.Label);
            }
        }

        return (Placeholder(pl, null), "a placeholder (no saved copy had it)");
    }

    /// <summary>A minimal object of the part's own kind, holding its name and id so the references to it still make sense and the fault can be seen.</summary>
    internal static byte[] Placeholder(PartPlacement pl, byte[]? preserve)
    {
        // Kept whole, byte for byte, when a newer build wrote it: the copy that goes back to disk owes
        // users content they cannot reach, so it is carried rather than replaced by a note about it.
        Dictionary<string, JsonElement>? carried = null;
        if (preserve is not null)
        {
            using JsonDocument doc = JsonDocument.Parse("\"" + Convert.ToBase64String(preserve) + "\"");
            carried = new Dictionary<string, JsonElement>(StringComparer.Ordinal) { ["cfPreservedPart"] = doc.RootElement.Clone() };
        }

        string name = DisplayName(pl);
        string text;
        switch (pl.Kind)
        {
            case PartKind.Slide:
                // A slide placeholder falls back to "Recovered slide" when the placement has no
                // name; masters and banks use DisplayName instead.
                Slide slide = Slide.CreateFixed(string.IsNullOrWhiteSpace(pl.Name) ? "Recovered slide" : pl.Name!);
                slide.Id = pl.Id;
                slide.ExtensionData = carried;
                string note = preserve is null
                    ? "This slide could not be recovered.\nIt was damaged in the file and no saved copy had it. Its name and links were kept; rebuild its content here."
                    : "This slide was made with a newer version of NortaRo.\nIt is kept unchanged and saved back as it was. Open the project in the newer version to edit it.";
                slide.BaseLayer.Objects.Add(new TextBoxObject { Name = "Recovery note", X = 80, Y = 80, Width = 800, Height = 200, Text = RichText.FromPlain(note) });
                text = ProjectSerializer.SerializeFragment(slide);
                break;
            case PartKind.Master:
                text = ProjectSerializer.SerializeFragment(new SlideMaster { Id = pl.Id, Name = name, ExtensionData = carried });
                break;
            // Every kind other than Slide and Master becomes a QuestionBank placeholder.
            default:
                text = ProjectSerializer.SerializeFragment(new QuestionBank { Id = pl.Id, Name = name, ExtensionData = carried });
                break;
        }
        return Encoding.UTF8.GetBytes(text);
    }

    private static byte[] Assemble(byte[] manifestBytes, PackageManifest manifest, Dictionary<PartPlacement, ReadOnlyMemory<byte>> chosen)
        => ProjectPartAssembler.Assemble(manifestBytes, manifest, pl => chosen[pl]);

    private static Project Deserialize(ProjectSerializer serializer, byte[] json) => serializer.DeserializeUtf8(json);

    /// <summary>
    /// The building blocks the schema cannot read: those that looked proper when saved, but without which the project does not read.
    /// If the project does not read even when every block is replaced by a placeholder, the fault is not in a block and none is named.
    /// </summary>
    private static List<PartPlacement> FindUnreadable(ProjectSerializer serializer, byte[] manifestBytes, PackageManifest manifest,
        Dictionary<PartPlacement, ReadOnlyMemory<byte>> chosen, HashSet<PartPlacement> repaired)
    {
        // First every block is replaced by a placeholder; then the undamaged blocks are put back to find which ones fail.
        Dictionary<PartPlacement, ReadOnlyMemory<byte>> stand = new(ReferenceEqualityComparer.Instance);
        // This baseline replaces repaired parts by plain placeholders too, so the search only
        // judges the undamaged parts.
        foreach (PartPlacement pl in manifest.Placements) { stand[pl] = Placeholder(pl, null); }

        // If even an all-placeholder project fails to read, the fault is in the index or
        // elsewhere, and the empty list makes Read rethrow.
        if (!Opens(stand)) { return new List<PartPlacement>(); }
        List<PartPlacement> bad = new();

        // Parts already repaired are left out of the search; their recovered content is not tested
        // here.
        List<PartPlacement> undamaged = manifest.Placements.Where(pl => !repaired.Contains(pl)).ToList();
        if (undamaged.Count > 0) { Split(undamaged); }
        return bad;

        bool Opens(Dictionary<PartPlacement, ReadOnlyMemory<byte>> map)
        {
            try
            {
                Deserialize(serializer, Assemble(manifestBytes, manifest, map));
                return true;
            }
            catch (ProjectFormatException)
            {
                return false;
            }
        }

        // Adds to the bad list the blocks in group that keep the project from reading, when put back among the placeholders.
        void Split(List<PartPlacement> group)
        {
            Dictionary<PartPlacement, ReadOnlyMemory<byte>> map = new(stand, ReferenceEqualityComparer.Instance);
            foreach (PartPlacement pl in group) { map[pl] = chosen[pl]; }
            // A group that reads along with the placeholders is kept whole and is not split
            // further.
            if (Opens(map)) { return; }

            if (group.Count == 1) { bad.Add(group[0]); return; }

            // Half at a time, so the good block is put back where that works, and only the bad ones are replaced.
            int half = group.Count / 2;
            Split(group.GetRange(0, half));
            Split(group.GetRange(half, group.Count - half));
        }
    }

    /// <summary>Keeps the damaged parts as they were on disk, beside the project, so nothing is lost outright.</summary>
    private static string? KeepDamaged(string fullPath, List<Damaged> damaged, ProjectLoadReport report)
    {
        try
        {
            string folder = fullPath + ".recovered";
            // The timestamp has one-second resolution, so two repairs within the same second write
            // into the same folder.
            string stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture);
            string target = Path.Combine(folder, stamp);
            Directory.CreateDirectory(target);

            StringBuilder log = new();
            log.AppendLine($"NortaRo repaired {Path.GetFileName(fullPath)} on {DateTime.Now:F}.").AppendLine();
            foreach (Damaged d in damaged)
            {
                string safe = SafeFileName(d.Name);
                // An entry whose bytes could not be read gets only a log line, not a file.
                if (d.Bytes is not null) { File.WriteAllBytes(Path.Combine(target, safe), d.Bytes); }
                log.AppendLine($"{d.Name}: {d.Problem}{(d.Bytes is null ? " (no bytes could be read)" : " -> " + safe)}");
            }

            log.AppendLine();
            foreach (PartRepair repair in report.Repairs) { log.AppendLine(repair.Message); }
            File.WriteAllText(Path.Combine(target, "report.txt"), log.ToString(), new UTF8Encoding(false));
            return target;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    private static string SafeFileName(string entryName)
    {
        // Any character other than an ASCII letter, a digit, '-', '.' or '_' becomes '_', and
        // leading dots are stripped so no hidden file or ".." results. For example, "slides/a
        // b.json" becomes "slides_a_b.json".
        string clean = new string(entryName.Select(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '.' or '_' ? c : '_').ToArray()).TrimStart('.');
        // An empty result becomes "part.bin", and names are cut to 120 characters. Two entries can
        // therefore map to the same file, and the later write replaces the earlier one.
        return string.IsNullOrEmpty(clean) ? "part.bin" : (clean.Length > 120 ? clean[..120] : clean);
    }

    /// <summary>A damaged entry's name, and whatever bytes could be read for it.</summary>
    private sealed record Damaged(string Name, byte[]? Bytes, string Problem);
}
