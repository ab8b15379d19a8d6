/*
 * Turns a version snapshot into a zip package and turns a package back into a project folder.
 * Inspect finds the project's assets that the store lacks and every external file with whether it
 * exists. Packaging builds on that: the project is staged as a file, then the project, the present
 * linked files and any published output are copied into a temporary zip with a SHA-256 per entry,
 * and manifest.json is written last. Unpacking reads that manifest first, extracts the entries
 * that stay inside the target folder, reports entries whose hashes differ, and repoints the
 * project's external references at the extracted copies.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using NortaRo.Core.IO;
using NortaRo.Core.IO.Zip;
using NortaRo.Core.Jobs;
using NortaRo.Core.Model;
using NortaRo.Core.Tools;
using NortaRo.Core.Versioning;

namespace NortaRo.Core.Packaging;

/// <summary>
/// Builds and opens course packages.
///
/// A package contains the project file, every linked file that exists and, when
/// asked for, the published output. What is missing is recorded in the manifest
/// at packaging time.
/// </summary>
public sealed class ProjectPackager : IProjectPackager
{
    /// <summary>Folder inside a package holding linked assets.</summary>
    public const string LinkedFolder = "linked/";

    /// <summary>Folder inside a package holding published output.</summary>
    public const string PublishedFolder = "published/";

    /// <summary>
    /// Checks a snapshot before it is packaged: the assets the store lacks and
    /// every external file, with whether it exists.
    /// </summary>
    public PackageInventory Inspect(VersionSnapshot snapshot, IAssetStore assets)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        ArgumentNullException.ThrowIfNull(assets);

        // The model is needed only to list missing assets; external references are read from the
        // raw JSON instead.
        var project = ProjectSerializer.Default.Deserialize(snapshot.ProjectJson);
        var missing = MissingAssets(project, assets);

        // Files that do not exist stay in the list, marked false, so the inventory covers both
        // present and missing ones.
        var external = ExternalReferences.Find(snapshot.ProjectJson)
            .Select(p => new ExternalFile(p, File.Exists(ExternalReferences.ToFilePath(p))))
            .ToList();

        return new PackageInventory(missing, external);
    }

    /// <summary>The kept assets a project needs that the store does not contain.</summary>
    public static IReadOnlyList<MissingAsset> MissingAssets(Model.Project project, IAssetStore assets)
    {
        // Counts references per asset id, so each missing asset carries how many places use it; an
        // asset with no reference gets 0 from GetValueOrDefault.
        var uses = AssetReferenceScanner.Scan(project)
            .GroupBy(r => r.AssetId)
            .ToDictionary(g => g.Key, g => g.Count());

        // Only assets listed in the project's asset collection are checked; a referenced id absent
        // from that list is never reported.
        return project.Assets
            .Where(a => !assets.Exists(a))
            .Select(a => new MissingAsset(a.Id, a.OriginalName, a.Kind, uses.GetValueOrDefault(a.Id)))
            .ToList();
    }

    /// <inheritdoc />
    public Task<PackageManifest> PackageAsync(PackageRequest request,
        IJobContext? job = null, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // The token is also given to Task.Run, so a token already cancelled stops the work before
        // it starts.
        return Task.Run(() => PackageCoreAsync(request, job, ct), ct);
    }

    private static async Task<PackageManifest> PackageCoreAsync(PackageRequest request, IJobContext? job, CancellationToken ct)
    {
        var snapshot = request.Snapshot;
        // The core is static, so a new instance is made to reach the instance method Inspect.
        var inventory = new ProjectPackager().Inspect(snapshot, request.Assets);

        var manifest = new PackageManifest
        {
            CreatedUtc = DateTime.UtcNow,
            Title = snapshot.Title,
            SlideCount = snapshot.SlideCount,
            ProjectFile = $"{SafeFileName(request.ProjectName)}.cfproj",
            MissingAssets = inventory.MissingAssets.Select(m => m.Name).ToList(),
            MissingExternal = inventory.MissingExternal.Select(f => f.Path).ToList(),
        };

        // Published output, if asked for and present.
        var publishedFiles = request.PublishedFolder is { } folder && Directory.Exists(folder)
            ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
            : [];

        var presentExternal = inventory.ExternalFiles.Where(f => f.Exists).ToList();
        // One step for the project plus one per file: with 2 linked and 3 published files, total
        // is 6 and the project step reports 1/6. Writing the manifest is not a step, so progress
        // reaches 1.0 before it is written.
        var total = 1 + presentExternal.Count + publishedFiles.Length;
        var done = 0;
        void Step(string message)
        {
            job?.SetMessage(message);
            job?.Report(++done / (double)total);
            // Besides the token passed into each copy, cancellation is checked after every
            // finished step.
            ct.ThrowIfCancellationRequested();
        }

        var output = Path.GetFullPath(request.OutputPath);
        Directory.CreateDirectory(Path.GetDirectoryName(output)!);
        // The archive is written under a unique name beside the output, so an existing package is
        // replaced only by a finished one.
        var temp = output + ".tmp-" + Ids.New()[..8];
        // Derived from the temporary name so the finally block can find and delete it.
        var stagedProject = temp + ".cfproj";

        try
        {
            await ProjectFile.SaveJsonAsync(snapshot.ProjectJson, snapshot.Assets, request.Assets,
                stagedProject, ct).ConfigureAwait(false);

            // CreateNew fails if the temporary file already exists. The archive is disposed before
            // the stream, which writes the zip's central directory while the stream is still open.
            await using (var fs = new FileStream(temp, FileMode.CreateNew, FileAccess.Write, FileShare.None, 81920, useAsync: true))
            using (var zip = new ZipArchive(fs, ZipArchiveMode.Create, leaveOpen: true))
            {
                // The project itself is stored without compression.
                await AddFileAsync(zip, stagedProject, manifest.ProjectFile, "project",
                    manifest, CompressionLevel.NoCompression, ct).ConfigureAwait(false);
                Step("Project");

                // Case-insensitive, so two linked files both named a.png from different folders
                // become linked/a.png and linked/a-2.png.
                var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var ext in presentExternal)
                {
                    var full = ExternalReferences.ToFilePath(ext.Path);
                    var entryName = LinkedFolder + Unique(usedNames, Path.GetFileName(full));
                    await AddFileAsync(zip, full, entryName, "linked", manifest,
                        ZipFolder.LevelFor(full, CompressionLevel.Optimal), ct).ConfigureAwait(false);
                    // Unpack uses this map from the original reference path to the entry name to
                    // rewrite references.
                    manifest.Linked.Add(new LinkedFileMap(ext.Path, entryName));
                    Step(Path.GetFileName(full));
                }

                foreach (var file in publishedFiles)
                {
                    // Zip entry names use forward slashes, so Windows separators in the relative
                    // path are converted.
                    var relative = Path.GetRelativePath(request.PublishedFolder!, file).Replace('\\', '/');
                    await AddFileAsync(zip, file, PublishedFolder + relative, "published", manifest,
                        ZipFolder.LevelFor(file, CompressionLevel.Optimal), ct).ConfigureAwait(false);
                    Step(relative);
                }
                manifest.HasPublishedOutput = publishedFiles.Length > 0;

                // Written after all files, so its Files list holds every other entry;
                // manifest.json itself is never listed there.
                var manifestEntry = zip.CreateEntry("manifest.json", CompressionLevel.Optimal);
                await using (var ms = manifestEntry.Open())
                    await JsonSerializer.SerializeAsync(ms, manifest, s_json, ct).ConfigureAwait(false);
            }

            // Runs only after the archive and stream are disposed, so the package is complete when
            // it appears at the output path.
            File.Move(temp, output, overwrite: true);
        }
        finally
        {
            // A half-written package is worse than none.
            if (File.Exists(temp)) File.Delete(temp);
            if (File.Exists(stagedProject)) File.Delete(stagedProject);
        }

        return manifest;
    }

    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading; the same options are used to
    /// write and to read manifests.
    /// </summary>
    private static readonly JsonSerializerOptions s_json = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
    };

    private static async Task AddFileAsync(ZipArchive zip, string source, string entryName,
        string role, PackageManifest manifest, CompressionLevel level, CancellationToken ct)
    {
        // The hash is taken over the source bytes as read, not the compressed data, so it matches
        // what Unpack hashes after extraction.
        var entry = zip.CreateEntry(entryName, level);
        await using var src = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, useAsync: true);
        using var sha = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);

        await using (var dst = entry.Open())
        {
            var buffer = new byte[81920];
            int n;
            while ((n = await src.ReadAsync(buffer, ct).ConfigureAwait(false)) > 0)
            {
                sha.AppendData(buffer, 0, n);
                await dst.WriteAsync(buffer.AsMemory(0, n), ct).ConfigureAwait(false);
            }
        }

        // The hash is stored as uppercase hex; HashMatches compares ignoring case.
        manifest.Files.Add(new PackageFile(entryName, src.Length, Convert.ToHexString(sha.GetHashAndReset()), role));
    }

    /// <summary>
    /// The suffix counter restarts from the original name: if a.png and a-2.png are taken, a-2.png
    /// is rejected and a-3.png is added.
    /// </summary>
    private static string Unique(HashSet<string> used, string fileName)
    {
        var candidate = fileName;
        var n = 2;
        while (!used.Add(candidate))
            candidate = $"{Path.GetFileNameWithoutExtension(fileName)}-{n++}{Path.GetExtension(fileName)}";
        return candidate;
    }

    /// <summary>
    /// Each invalid character becomes '_' and the result is trimmed, so "A/B" becomes "A_B"; a name
    /// that ends up empty yields "project".
    /// </summary>
    private static string SafeFileName(string name)
    {
        var invalid = Path.GetInvalidFileNameChars();
        var safe = new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray()).Trim();
        return safe.Length == 0 ? "project" : safe;
    }

    // ---------------------------------------------------------------- unpack

    /// <inheritdoc />
    public Task<UnpackResult> UnpackAsync(string packagePath, string targetFolder,
        IJobContext? job = null, CancellationToken ct = default)
        => Task.Run(() => Unpack(packagePath, targetFolder, job, ct), ct);

    /// <summary>
    /// The archive is read synchronously; UnpackAsync only moves this work off the caller's thread.
    /// </summary>
    private static UnpackResult Unpack(string packagePath, string targetFolder, IJobContext? job, CancellationToken ct)
    {
        using var zip = ZipFile.OpenRead(packagePath);

        var entry = zip.GetEntry("manifest.json")
                    ?? throw new ProjectFormatException("This is not a NortaRo package (manifest.json is missing).", null);
        PackageManifest manifest;
        using (var s = entry.Open())
            manifest = JsonSerializer.Deserialize<PackageManifest>(s, s_json)
                       ?? throw new ProjectFormatException("The package manifest is empty.", null);

        if (manifest.Format != "nortaro-package")
            throw new ProjectFormatException("This is not a NortaRo package.", null);
        // Only a higher version is rejected; version 1 and lower are accepted.
        if (manifest.Version > 1)
            throw new ProjectFormatException("The package was made by a newer NortaRo.", null);

        // Made absolute so the containment checks below compare full paths.
        var root = Path.GetFullPath(targetFolder);
        Directory.CreateDirectory(root);

        var changed = new List<string>();
        var done = 0;

        // An empty Name marks a directory entry; those and the manifest are not written as files.
        foreach (var e in zip.Entries.Where(e => e.Name.Length > 0 && e.FullName != "manifest.json"))
        {
            ct.ThrowIfCancellationRequested();

            // Zip-slip: an entry naming ../../somewhere must not walk out.
            var dest = Path.GetFullPath(Path.Combine(root, e.FullName));
            // An entry resolving outside the root, or to the root itself, is skipped without being
            // reported.
            if (!dest.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                continue;

            Directory.CreateDirectory(Path.GetDirectoryName(dest)!);
            using (var src = e.Open())
            using (var dst = File.Create(dest))
                src.CopyTo(dst);

            // Only entries recorded in the manifest are checked; an entry it does not list is
            // extracted without any check.
            var recorded = manifest.Files.FirstOrDefault(f => f.Path == e.FullName);
            if (recorded is not null && !HashMatches(dest, recorded.Sha256))
                changed.Add(e.FullName);

            // The denominator counts all entries, including the manifest and directories, so
            // progress may end below 1.0; Max guards against dividing by zero.
            job?.Report(++done / (double)System.Math.Max(1, zip.Entries.Count));
        }

        // The manifest's project name faces the same containment rule as entries; an escaping or
        // absent file throws.
        var project = Path.GetFullPath(Path.Combine(root, manifest.ProjectFile));
        if (!project.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)
            || !File.Exists(project))
            throw new ProjectFormatException("The package has no project file.", null);

        // The project's external references are pointed at the unpacked copies.
        if (manifest.Linked.Count > 0)
            PointExternalReferencesAt(project, root, manifest);

        // Depends only on the manifest flag; whether the folder was actually extracted is not
        // checked.
        var published = manifest.HasPublishedOutput
            ? Path.Combine(root, PublishedFolder.TrimEnd('/'))
            : null;

        return new UnpackResult(project, manifest, changed, published);
    }

    private static bool HashMatches(string path, string expected)
    {
        // Re-reads the extracted file, so the hash reflects what was written to disk.
        using var fs = File.OpenRead(path);
        return string.Equals(Convert.ToHexString(SHA256.HashData(fs)), expected, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The project is loaded, serialized, rewritten so each original path (matched ignoring case)
    /// points to the absolute path of its extracted copy, then saved over the same file.
    /// </summary>
    private static void PointExternalReferencesAt(string projectPath, string root, PackageManifest manifest)
    {
        var (project, store) = ProjectFile.Load(projectPath);
        // The store stays open until the rewritten project has been saved with it.
        using (store)
        {
            var json = ProjectSerializer.Default.Serialize(project);
            var map = manifest.Linked.ToDictionary(l => l.Original,
                l => Path.GetFullPath(Path.Combine(root, l.Packaged)), StringComparer.OrdinalIgnoreCase);
            var rewritten = ExternalReferences.Rewrite(json, map);
            ProjectFile.Save(ProjectSerializer.Default.Deserialize(rewritten), store, projectPath);
        }
    }
}
