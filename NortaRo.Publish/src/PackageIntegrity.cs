using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace NortaRo.Publish;

/// <summary>
/// The checksum manifest of a publish folder (and of a publish zip).
///
/// Every export writes <c>cf-integrity.json</c>: one entry per file with its
/// size and sha256, so a delivered package can be checked against what was
/// written, and a file changed on disk right after writing is reported as a
/// publish error.
/// </summary>
public static class PackageIntegrity
{
    /// <summary>The manifest file name.</summary>
    public const string FileName = "cf-integrity.json";

    /// <summary>The format version of the manifest.</summary>
    public const int Format = 1;

    /// <summary>
    /// Write the manifest of a folder: sha256 and size of every file.
    /// Workers are capped at half the cores (at most 4). If
    /// <paramref name="expected"/> is given, the disk is compared against it
    /// file by file - the first mismatch is a publish error (a freshly written
    /// file that is already changed means something still holds the folder).
    /// </summary>
    public static IReadOnlyList<Entry> Write(
        string folder,
        IReadOnlyDictionary<string, string>? expected = null,
        CancellationToken ct = default)
    {
        var broken = new List<Entry>();
        var files = new List<(string Path, string Rel)>();
        // Ordinal order makes the manifest's key order the same on every run and every system,
        // whatever the directory listing order.
        foreach (var f in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
        {
            var rel = Path.GetRelativePath(folder, f).Replace('\\', '/');
            // The manifest is rewritten below, so an older copy of it must not hash itself into
            // the new list.
            if (rel == FileName) continue;
            // Any unsafe name stops the whole publish before a single file is hashed.
            CheckSafePath(rel);
            files.Add((f, rel));
        }
        var hashes = new string[files.Count];
        // Each worker writes only its own slot of the array, so no lock is needed and the results
        // keep the sorted file order.
        RunParallel(files.Count, ct, i => hashes[i] = HashFile(files[i].Path));
        for (var i = 0; i < files.Count; i++)
        {
            var (f, rel) = files[i];
            var h = hashes[i];
            // A file missing from expected is not checked; only a file present in both with a
            // different hash fails the publish.
            if (expected != null
                && expected.TryGetValue(rel, out var exp)
                && !string.Equals(exp, h, StringComparison.Ordinal))
            {
                throw new PublishVerificationException(
                    $"Publishing failed: '{rel}' on disk is not what was written (the disk, a sync tool or an antivirus may have changed it). Publish again, or choose another output folder.");
            }
            // The size is read after hashing, so a file that changes between the two steps can get
            // a size and hash that disagree.
            broken.Add(new Entry(rel, new FileInfo(f).Length, h));
        }
        var filesNode = new JsonObject();
        foreach (var e in broken)
        {
            filesNode[e.Path] = new JsonObject { ["size"] = e.Size, ["sha256"] = e.Sha256 };
        }
        var doc = new JsonObject
        {
            ["format"] = Format,
            ["generator"] = "NortaRo",
            ["algorithm"] = "sha256",
            ["files"] = filesNode,
        };
        // UTF-8 without a BOM and a trailing newline, so the file reads as plain JSON text to
        // other tools.
        File.WriteAllText(
            Path.Combine(folder, FileName),
            doc.ToJsonString(new JsonSerializerOptions { WriteIndented = true }) + "\n",
            new UTF8Encoding(false));
        return broken;
    }

    /// <summary>
    /// Read a folder's manifest (<c>null</c> if there is none, so the caller
    /// can refuse in a single message).
    /// </summary>
    public static IReadOnlyList<Entry>? Read(string folder)
    {
        var path = Path.Combine(folder, FileName);
        return File.Exists(path) ? Parse(File.ReadAllText(path)) : null;
    }

    /// <summary>Parse a manifest. Throws when it is not one.</summary>
    public static IReadOnlyList<Entry> Parse(string json)
    {
        try
        {
            // A document that is not JSON, has no "files" object or has a malformed entry all end
            // as InvalidDataException below.
            var doc = JsonNode.Parse(json)?["files"]?.AsObject()
                ?? throw new InvalidDataException("The integrity manifest has no file list.");
            return doc.Select(p => new Entry(
                p.Key,
                p.Value!["size"]!.GetValue<long>(),
                p.Value!["sha256"]!.GetValue<string>())).ToList();
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException or NullReferenceException or FormatException)
        {
            throw new InvalidDataException("The integrity manifest cannot be read: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Check a folder against its manifest, comparing sizes and sha256
    /// (a missing manifest, every unsafe path, every missing/damaged/changed
    /// file and every file not in the manifest are all reported).
    /// </summary>
    public static IReadOnlyList<string> VerifyFolder(string folder, CancellationToken ct = default)
        => VerifyFolder(folder, checkContent: true, ct);

    /// <inheritdoc cref="VerifyFolder(string, CancellationToken)"/>
    /// <param name="checkContent">
    /// Compare sha256 as well as size. Pass <c>false</c> for the fast check,
    /// which reads only file sizes.
    /// </param>
    public static IReadOnlyList<string> VerifyFolder(string folder, bool checkContent, CancellationToken ct = default)
    {
        var manifest = Read(folder);
        if (manifest == null)
        {
            return ["cf-integrity.json is missing."];
        }
        var problems = new List<string>();
        var listed = new HashSet<string>(StringComparer.Ordinal);
        foreach (var e in manifest)
        {
            ct.ThrowIfCancellationRequested();
            listed.Add(e.Path);
            // A manifest path is never joined onto the folder before this check, so ".." or an
            // absolute name cannot reach outside it.
            if (!IsSafePath(e.Path))
            {
                problems.Add($"'{e.Path}' is not a safe package path.");
                continue;
            }
            var full = Path.Combine(folder, e.Path.Replace('/', Path.DirectorySeparatorChar));
            if (!File.Exists(full))
            {
                problems.Add($"'{e.Path}' is missing.");
                continue;
            }
            // The size is compared first, so a wrong length is reported without reading the file;
            // the fast check stops there.
            if (new FileInfo(full).Length != e.Size
                || (checkContent && HashFile(full) != e.Sha256))
            {
                problems.Add($"'{e.Path}' is damaged or was changed.");
            }
        }
        // Extra files are matched against every manifest path, unsafe ones too, so a listed but
        // unsafe file is not reported a second time as unlisted.
        foreach (var f in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
        {
            var rel = Path.GetRelativePath(folder, f).Replace('\\', '/');
            if (rel != FileName && !listed.Contains(rel))
            {
                problems.Add($"'{rel}' is not in the integrity manifest.");
            }
        }
        return problems;
    }

    /// <summary>
    /// Check a publish zip against its manifest. Hashes run in parallel over
    /// chunks of the entries; each worker opens the zip on its own.
    /// </summary>
    public static IReadOnlyList<string> VerifyZip(string zipPath, CancellationToken ct = default)
    {
        using var zip = ZipFile.OpenRead(zipPath);
        var problems = new List<string>();
        var byName = new Dictionary<string, ZipArchiveEntry>(StringComparer.Ordinal);
        foreach (var entry in zip.Entries)
        {
            // Folder entries end in '/' and are checked without it; they are never added to
            // byName, so they are never reported as unlisted.
            if (!IsSafePath(entry.FullName.TrimEnd('/')))
            {
                problems.Add($"Zip entry '{entry.FullName}' has an unsafe name.");
            }
            else if (!entry.FullName.EndsWith('/') && !byName.TryAdd(entry.FullName, entry))
            {
                problems.Add($"Zip entry '{entry.FullName}' is there twice.");
            }
        }
        if (!byName.TryGetValue(FileName, out var manifestEntry))
        {
            problems.Add("The zip has no cf-integrity.json.");
            return problems;
        }
        IReadOnlyList<Entry> manifest;
        using (var reader = new StreamReader(manifestEntry.Open()))
        {
            // A manifest that cannot be parsed throws here and is not added to the problem list.
            manifest = Parse(reader.ReadToEnd());
        }
        var listed = new HashSet<string>(StringComparer.Ordinal) { FileName };
        // Distinct stops a path listed twice from being hashed twice; both listings are still
        // compared below.
        var presentEntries = manifest.Where(e => byName.ContainsKey(e.Path))
            .Select(e => e.Path).Distinct(StringComparer.Ordinal).ToList();
        var hashes = new Dictionary<string, (long Size, string Sha256)>(StringComparer.Ordinal);
        var chunks = presentEntries
            .Chunk(Math.Max(1, (presentEntries.Count + HashWorkers * 4 - 1) / (HashWorkers * 4))).ToList();
        RunParallel(chunks.Count, ct, c =>
        {
            // Each worker opens its own ZipArchive, because one archive cannot be read from
            // several threads at once.
            using var z = ZipFile.OpenRead(zipPath);
            var local = new List<(string Name, long Size, string Sha256)>();
            foreach (var name in chunks[c])
            {
                ct.ThrowIfCancellationRequested();
                var entry = z.GetEntry(name)!;
                // The entry's size comes from the central directory.
                using var s = entry.Open();
                // The size compared is the central-directory length, not the number of bytes read
                // from the stream.
                local.Add((name, entry.Length, Convert.ToHexString(SHA256.HashData(s)).ToLowerInvariant()));
            }
            // All of a chunk's results go in under a single lock, not one lock per entry.
            lock (hashes)
            {
                foreach (var (name, size, sha) in local)
                {
                    hashes[name] = (size, sha);
                }
            }
        });
        foreach (var e in manifest)
        {
            listed.Add(e.Path);
            if (!hashes.TryGetValue(e.Path, out var h))
            {
                problems.Add($"'{e.Path}' is missing from the zip.");
            }
            else if (h.Size != e.Size || h.Sha256 != e.Sha256)
            {
                problems.Add($"'{e.Path}' in the zip is damaged.");
            }
        }
        // The manifest itself is in listed from the start, so it is never reported as unlisted.
        problems.AddRange(byName.Keys.Where(k => !listed.Contains(k)).Select(k => $"Zip entry '{k}' is not in the integrity manifest."));
        return problems;
    }

    /// <summary>
    /// Whether a manifest path may be written on every supported system
    /// (Windows, Linux and macOS): relative, at most 240 characters, with no
    /// "..", ':', backslash, control characters, Windows-reserved or device names.
    /// </summary>
    public static bool IsSafePath(string path)
    {
        if (string.IsNullOrEmpty(path) || path.Length > 240 || path[0] == '/' || path.Contains('\\') || path.Contains(':'))
        {
            return false;
        }
        foreach (var part in path.Split('/'))
        {
            // Windows drops trailing dots and spaces, so such names could clash with another file
            // or not match on verify.
            if (part.Length == 0 || part == "." || part == ".." || part.EndsWith('.') || part.EndsWith(' '))
            {
                return false;
            }
            // Every character the Windows API forbids (control chars and
            // <>:"/\|?*) must be refused here, or Windows rejects the exact
            // same package on write and verify.
            if (part.Any(c => char.IsControl(c) || c is '"' or '*' or '<' or '>' or '?' or '|'))
            {
                return false;
            }
            // Windows reserves a device name with any extension too, so "con.txt" and "nul.tar.gz"
            // are refused as well.
            var stem = part.Split('.')[0].ToUpperInvariant();
            if (stem is "CON" or "PRN" or "AUX" or "NUL"
                || (stem.Length == 4 && (stem.StartsWith("COM", StringComparison.Ordinal) || stem.StartsWith("LPT", StringComparison.Ordinal)) && char.IsAsciiDigit(stem[3])))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Half the processor count, kept between 1 and 4. For example, 2 cores give 1 worker and 16
    /// cores give 4.
    /// </summary>
    private static int HashWorkers => Math.Clamp(Environment.ProcessorCount / 2, 1, 4);

    /// <summary>
    /// Run <paramref name="body"/> over <paramref name="count"/> items with a
    /// bounded degree of parallelism.
    /// </summary>
    private static void RunParallel(int count, CancellationToken ct, Action<int> body)
    {
        // With nothing to do, no worker is started.
        if (count == 0) return;
        try
        {
            Parallel.For(0, count, new ParallelOptions { MaxDegreeOfParallelism = HashWorkers, CancellationToken = ct }, body);
        }
        catch (AggregateException ex) when (ex.InnerExceptions.Count > 0)
        {
            // Surface the real error instead of the wrapper.
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerExceptions[0]).Throw();
            // Never reached, because the line above always throws; it is there only because the
            // compiler needs the catch to end.
            throw;
        }
    }

    private static string HashFile(string file)
    {
        // FileShare.Read allows other readers while hashing but fails if another process has the
        // file open for writing.
        using var s = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read, 64 * 1024, FileOptions.SequentialScan);
        return Convert.ToHexString(SHA256.HashData(s)).ToLowerInvariant();
    }

    private static void CheckSafePath(string rel)
    {
        if (!IsSafePath(rel))
        {
            throw new PublishVerificationException(
                $"Publishing failed: the package file name '{rel}' is not safe for a zip or an LMS (no '..', ':', '\\', control characters or reserved names). Rename the file in the project.");
        }
    }

    /// <summary>One package file: relative path, exact size and sha256.</summary>
    public sealed record Entry(string Path, long Size, string Sha256);

    /// <summary>The sha256 of a byte array, the same way the files do.</summary>
    public static string Hash(byte[] bytes)
        => Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();
}
