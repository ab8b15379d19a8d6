/*
 * Turns a zipped template package into a TemplatePackage plus a TemplateReport of warnings and
 * errors, refusing anything that breaks the format with a TemplateFormatException. Extract checks
 * every entry's path, size and compression ratio, then unzips the accepted entries into an
 * in-memory map of path to bytes. ParseManifest and the part readers work only from that map.
 * Unless ids are kept, all part JSON is passed to the sanitizer in one pass, and the resulting
 * old-to-new id map is applied to the manifest and asset ids. Slides are checked for scripts and
 * external links, assets and thumbnails are type-checked by content, and TemplateValidator runs
 * last, before the summary warnings are added.
 */
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;
using System.IO.Compression;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace NortaRo.Core.Templates;

/// <summary>Reads a template package back into a <see cref="TemplatePackage"/>,
/// validating and sanitising everything on the way in.</summary>
public static class TemplateReader
{
    /// <summary>The root files and folder prefixes a package may contain.
    /// Anything else is rejected.</summary>
    private static readonly HashSet<string> s_rootFiles = new(StringComparer.OrdinalIgnoreCase)
        { "manifest.json", "variants.json", "LICENSE.txt", "README.txt" };
    /// <summary>
    /// An entry is accepted only if it is one of the root files or lies under one of these folders
    /// with a non-empty name after the prefix.
    /// </summary>
    private static readonly string[] s_prefixes = ["themes/", "masters/", "samples/", "thumbs/", "assets/"];

    // ------------------------------------------------------------------

    public static TemplateReadResult Read(string path, TemplateReadOptions? options = null)
    {
        // The stream belongs to this overload and is disposed once the package has been read fully
        // into memory; FileShare.Read lets other readers open the file meanwhile.
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        return Read(stream, options);
    }

    /// <summary>Reads only <c>manifest.json</c> (for the gallery thumbnail grid,
    /// where nothing else is needed).</summary>
    public static TemplateManifest ReadManifest(Stream stream) => ParseManifest(Extract(stream, onlyManifest: true));

    // ------------------------------------------------------------------

    public static TemplateReadResult Read(Stream stream, TemplateReadOptions? options = null)
    {
        options ??= new TemplateReadOptions();
        var report = new TemplateReport();
        // Every entry is unzipped here, so all later steps read from memory; a missing manifest
        // fails in ParseManifest, before the manifest is indexed on the next lines.
        var entries = Extract(stream, onlyManifest: false);

        var manifest = ParseManifest(entries);
        // The manifest bytes are parsed a second time, only to learn the order of the part files.
        var partOrder = PartOrder(entries["manifest.json"]);

        // Stays empty when ids are kept, so Map then returns every id unchanged.
        Dictionary<string, string> idMap = new(); // old id -> new id, applied to every JSON file

        // --- Part files ---
        var themes = Part("themes/", k => !k.EndsWith("/order.json", StringComparison.Ordinal));
        var masters = Part("masters/", _ => true);
        var sample = Part("samples/", k => !k.EndsWith("/order.json", StringComparison.Ordinal));
        // These limits apply after the files have been parsed, so a malformed file fails first
        // with its own error.
        if (themes.Count > 12)
            throw new TemplateFormatException("The package has too many themes.");
        if (masters.Count > 20)
            throw new TemplateFormatException("The package has too many masters.");
        if (sample.Count > 200)
            throw new TemplateFormatException("The package has too many sample slides.");
        // The optional index files share JsonRead's limits; one that is present but unparsable
        // stops the whole read.
        var samplesOrder = entries.ContainsKey("samples/order.json") ? JsonRead("samples/order.json") : null;
        var variantsArray = entries.ContainsKey("variants.json") ? JsonRead("variants.json") : null;
        var assetsIndex = entries.ContainsKey("assets/index.json") ? JsonRead("assets/index.json") : null;
        if (!options.KeepIds)
        {
            // One pass over every JSON file, so references between files
            // stay consistent.
            var nodes = themes.Concat(masters).Concat(sample).Select(x => x.Node).ToList();
            if (samplesOrder is not null) nodes.Add(samplesOrder);
            if (variantsArray is not null) nodes.Add(variantsArray);
            if (assetsIndex is not null) nodes.Add(assetsIndex);
            // The map built here is used afterwards by Map to translate the default variant id and
            // asset ids, which are not among these nodes.
            idMap = TemplateSanitizer.RegenerateIds(nodes, options.NewId);
        }

        var package = new TemplatePackage
        {
            Manifest = manifest,
            LicenseText = entries.TryGetValue("LICENSE.txt", out var licenseBytes)
                ? Encoding.UTF8.GetString(licenseBytes) : null,
        };
        // Without this, the default variant would point at an id that no longer exists once ids
        // were regenerated.
        manifest.DefaultVariantId = manifest.DefaultVariantId is null ? null : Map(manifest.DefaultVariantId);

        foreach (var (path, node) in themes)
        {
            var theme = Deserialize<CourseTheme>(path, node);
            // Both flags are forced off for every imported theme, whatever the file says.
            theme.BuiltIn = false;
            theme.LegacyBound = false;
            package.Themes.Add(theme);
        }

        foreach (var (path, node) in masters)
        {
            var master = Deserialize<SlideMaster>(path, node);
            package.Masters.Add(master);
        }

        // The slides of the sample deck, in order, with their roles.
        var roles = new Dictionary<string, (string Kind, string? Group)>();
        // Null when the order file is missing or is not an array; every slide then has the role
        // content with no group.
        var roleArray = samplesOrder as JsonArray;
        if (roleArray is not null)
            foreach (var entry in roleArray.OfType<JsonObject>())
            {
                var id = Text(entry["id"]);
                // A repeated id overwrites its earlier role, and a missing or non-string kind
                // becomes content.
                if (id is not null) roles[id] = (Text(entry["kind"]) ?? "content", Text(entry["group"]));
            }

        var ordered = new List<(int Order, TemplateSample Sample)>();
        // A repeated id in the order file keeps the position of its last entry, like its role.
        var positions = roleArray is null ? new Dictionary<string, int>() : roleArray
            .OfType<JsonObject>().Select((o, i) => (Id: Text(o["id"]), i)).Where(x => x.Id is not null)
            .GroupBy(x => x.Id!).ToDictionary(g => g.Key, g => g.Last().i);
        // Slides missing from the order file get int.MaxValue; OrderBy is stable, so they follow
        // the listed ones in the order Part gave them.
        foreach (var (path, node) in sample)
        {
            var slide = Deserialize<Slide>(path, node);
            // Objects are counted on the slide as deserialised, before any scripts are stripped.
            if (slide.AllObjects().Count() > 2000)
                throw new TemplateFormatException($"'{path}' has too many objects.");
            // Scripts are counted even when kept, so the report always shows how many the package
            // held.
            var count = TemplateSanitizer.CountScripts(slide);
            if (count > 0)
            {
                report.ScriptActions += count;
                if (!options.KeepScripts) TemplateSanitizer.StripScripts(slide);
            }
            // Each address is reported once across all slides, however many slides link to it.
            foreach (var url in TemplateSanitizer.ExternalUrls(slide))
                if (!report.ExternalUrls.Contains(url)) report.ExternalUrls.Add(url);
            var role = roles.TryGetValue(slide.Id, out var r) ? r : ("content", null);
            ordered.Add((positions.TryGetValue(slide.Id, out var p) ? p : int.MaxValue,
                new TemplateSample { Slide = slide, Kind = role.Kind, Group = role.Group }));
        }
        package.Samples = ordered.OrderBy(x => x.Order).Select(x => x.Sample).ToList();

        // --- Variants and assets ---
        if (variantsArray is JsonArray v)
            foreach (var o in v.OfType<JsonObject>())
                package.Variants.Add(new TemplateVariant
                {
                    Id = Text(o["id"]) ?? Ids.New(),
                    Name = Cap(Text(o["name"]), 80, "Variant"),
                    ThemeId = Text(o["themeId"]) ?? "",
                    ThemeVariantId = Text(o["themeVariantId"]),
                    Mode = Text(o["mode"]) ?? "light",
                });

        // Asset metadata is looked up by file name ignoring case, and a later entry with the same
        // name replaces an earlier one.
        var index = new Dictionary<string, JsonObject>(StringComparer.OrdinalIgnoreCase);
        if (assetsIndex is JsonArray a)
            foreach (var o in a.OfType<JsonObject>())
                if (Text(o["fileName"]) is { } fn) index[fn] = o;

        // Assets are handled in ordinal path order, so their order in the package does not depend
        // on the order inside the zip.
        foreach (var entryPath in entries.Keys.Where(k => k.StartsWith("assets/", StringComparison.Ordinal)
            && k != "assets/index.json").OrderBy(k => k, StringComparer.Ordinal))
        {
            var name = entryPath["assets/".Length..];
            // Only flat files directly under assets/ become assets; deeper ones are skipped with a
            // warning, not an error.
            if (name.Contains('/')) { report.Warnings.Add($"Asset '{name}' is in a sub-folder and was ignored."); continue; }
            var ext = Path.GetExtension(name).ToLowerInvariant();
            if (!TemplateSanitizer.AssetExtensions.Contains(ext))
            {
                report.Warnings.Add($"Asset '{name}' has an unsupported type and was ignored.");
                continue;
            }
            var bytes = entries[entryPath];
            // A file whose content does not match its extension is reported as an error and left
            // out.
            if (!TemplateSanitizer.MagicMatches(ext, bytes))
            {
                report.Errors.Add($"Asset '{name}' does not look like a {ext} file.");
                continue;
            }
            if (ext == ".svg")
            {
                // SanitizeSvg returns null with a reason when the SVG cannot be used, and
                // otherwise the cleaned bytes plus the number of items it took out.
                var clean = TemplateSanitizer.SanitizeSvg(bytes, out var why, out var removed);
                if (clean is null)
                {
                    // A broken SVG is dropped.
                    report.Errors.Add($"Asset '{name}': {why}.");
                    continue;
                }
                if (removed > 0) report.Warnings.Add($"Asset '{name}': {removed} unsafe SVG item(s) were removed.");
                bytes = clean;
            }
            // meta stays null for an asset without an index entry, so its id and original name
            // fall back below.
            index.TryGetValue(name, out var meta);
            var (kind, contentType) = Asset.Classify(name);
            // A non-string "id" reads as null, so the asset then gets a fresh id.
            var originalId = Text(meta?["id"]);
            // Map returns the regenerated id when one exists, and otherwise the id unchanged,
            // which is always the case when ids are kept.
            var newId = originalId is null ? Ids.New() : Map(originalId);
            if (!options.KeepIds && originalId is null) newId = Ids.New();
            // With regenerated ids the stored name is built from the id; for example id k9 and
            // extension .png give k9.png, and AssetData is keyed by that same name.
            var storedName = options.KeepIds ? name : newId + ext;
            package.Assets.Add(new Asset
            {
                Id = newId,
                FileName = storedName,
                OriginalName = Cap(Text(meta?["originalName"]), 120, name),
                Kind = kind,
                ContentType = contentType,
                Size = bytes.Length,
            });
            package.AssetData[storedName] = bytes;
        }

        // Thumbnails are stored by their file name under thumbs/; unlike assets they are not
        // sorted first.
        foreach (var k in entries.Keys.Where(k => k.StartsWith("thumbs/", StringComparison.Ordinal)))
        {
            var name = k["thumbs/".Length..];
            // A thumbnail must be a flat .png whose content looks like PNG; anything else is only
            // warned about, not an error.
            if (name.Contains('/') || !name.EndsWith(".png", StringComparison.OrdinalIgnoreCase)
                || !TemplateSanitizer.MagicMatches(".png", entries[k]))
            {
                report.Warnings.Add($"Thumbnail '{name}' was ignored.");
                continue;
            }
            package.Thumbs[name] = entries[k];
        }

        // Validation sees the finished package, with ids translated and scripts already handled,
        // and adds its findings to the same report.
        TemplateValidator.Validate(package, report);

        // The script and link summaries are added after validation, so they come after its
        // messages in the warnings list.
        if (report.ScriptActions > 0)
            report.Warnings.Add(options.KeepScripts
                ? $"This template contains {report.ScriptActions} JavaScript action(s), which were kept."
                : $"This template contained {report.ScriptActions} JavaScript action(s); they were removed.");
        if (report.ExternalUrls.Count > 0)
            report.Warnings.Add($"This template links to {report.ExternalUrls.Count} external address(es).");
        return new TemplateReadResult(package, report);

        /// <summary>Reads and parses one JSON file out of <c>entries</c>.</summary>
        JsonNode JsonRead(string path)
        {
            try
            {
                // The limits match ParseManifest: depth at most 32, trailing commas allowed and
                // comments skipped; a file holding only the JSON null literal is refused as empty.
                return Materialize(JsonNode.Parse(entries[path], documentOptions: new JsonDocumentOptions
                {
                    MaxDepth = 32, AllowTrailingCommas = true,
                    CommentHandling = JsonCommentHandling.Skip,
                })) ?? throw new TemplateFormatException($"'{path}' is empty.");
            }
            catch (Exception ex) when (ex is JsonException or ArgumentException)
            {
                // The parser's message is kept so the user can see where the file broke.
                throw new TemplateFormatException($"'{path}' is not valid JSON ({ex.Message}).", ex);
            }
        }

        /// <summary>Reads every JSON file under <paramref name="prefix"/>, in
        /// the order the package's own index gave them (then in path order).</summary>
        List<(string Path, JsonNode Node)> Part(string prefix, Func<string, bool> filter) => entries.Keys
            .Where(k => k.StartsWith(prefix, StringComparison.Ordinal) && k.EndsWith(".json", StringComparison.Ordinal) && filter(k))
            .OrderBy(k => partOrder.TryGetValue(k, out var i) ? i : int.MaxValue)
            .ThenBy(k => k, StringComparer.Ordinal)
            .Select(k => (k, JsonRead(k)))
            .ToList();

        /// <summary>Translates an old id into its regenerated one; unknown ids
        /// stay as they are.</summary>
        string Map(string? id) => id is null ? "" : idMap.TryGetValue(id, out var mapped) ? mapped : id;
    }

    /// <summary>Reads the order of the part files recorded in the manifest;
    /// an unreadable manifest gives no order.</summary>
    private static Dictionary<string, int> PartOrder(byte[] manifest)
    {
        // Keys are full entry paths such as themes/<id>.json, mapped to their position in the
        // manifest's parts lists.
        var order = new Dictionary<string, int>(StringComparer.Ordinal);
        try
        {
            // These options allow no comments or trailing commas, so a manifest that uses them
            // still passes ParseManifest but gives an empty order here.
            if (JsonNode.Parse(manifest, documentOptions: new JsonDocumentOptions { MaxDepth = 32 }) is JsonObject root
                && root["parts"] is JsonObject parts)
                foreach (var group in new[] { "themes", "masters", "samples" })
                    if (parts[group] is JsonArray ids)
                        for (var i = 0; i < ids.Count; i++)
                            if (Text(ids[i]) is { } id) order[group + "/" + id + ".json"] = i;
        }
        catch (Exception ex) when (ex is JsonException or ArgumentException) { }
        // An empty order is not an error; Part then falls back to path order.
        return order;
    }

    /// <summary>Walks a parsed JSON tree so every child node is created
    /// before the tree is changed, and returns the same node.</summary>
    private static JsonNode? Materialize(JsonNode? node)
    {
        // Recursion depth is bounded because every caller parses with MaxDepth 32.
        if (node is JsonObject obj)
            foreach (var (k, v) in obj) Materialize(v);
        else if (node is JsonArray arr)
            foreach (var item in arr) Materialize(item);
        return node;
    }

    /// <summary>
    /// Only JSON strings are read; numbers, booleans, objects and arrays give null, just as a
    /// missing property does.
    /// </summary>
    private static string? Text(JsonNode? n) => n is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;

    /// <summary>Strings come from a file we did not produce, so they are
    /// capped, with a fallback for blank ones.</summary>
    private static string Cap(string? s, int max, string fallback) => string.IsNullOrWhiteSpace(s) ? fallback
        : s.Length <= max ? s : s[..max];

    // ------------------------------------------------------------------

    /// <summary>Reads the manifest and checks it says what it should.</summary>
    private static TemplateManifest ParseManifest(Dictionary<string, byte[]> entries)
    {
        // The manifest is the only required entry; every other root file may be absent.
        if (!entries.TryGetValue("manifest.json", out var bytes))
            throw new TemplateFormatException("The package has no manifest.json.");
        JsonObject? root;
        try
        {
            root = Materialize(JsonNode.Parse(bytes, documentOptions: new JsonDocumentOptions
            {
                MaxDepth = 32, AllowTrailingCommas = true,
                CommentHandling = JsonCommentHandling.Skip,
            })) as JsonObject;
        }
        catch (Exception ex) when (ex is JsonException or ArgumentException)
        {
            throw new TemplateFormatException("manifest.json is not valid JSON.", ex);
        }
        // The format marker must match exactly, case included, before the version is looked at.
        if (root is null || Text(root["format"]) != "cftemplate")
            throw new TemplateFormatException("This is not a NortaRo template.");
        // A version that is missing or not an integer counts as 0 and is refused as unsupported;
        // only 1 gets past the next two checks.
        var version = root["version"] is JsonValue v && v.TryGetValue<int>(out var n) ? n : 0;
        if (version < 1) throw new TemplateFormatException($"Unsupported template version {version}.");
        if (version > 1)
            throw new TemplateFormatException("This template was created by a newer version of NortaRo.");
        TemplateManifest manifest;
        try
        {
            // The manifest uses the writer's options, unlike part files, which go through the
            // project loader.
            manifest = root.Deserialize<TemplateManifest>(TemplateWriter.Json) ?? new TemplateManifest();
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException or NotSupportedException or FormatException)
        {
            throw new TemplateFormatException("manifest.json could not be read: " + ex.Message, ex);
        }
        // A model schema above 15 gets the same message as a newer package version.
        if (manifest.ModelSchema > 15)
            throw new TemplateFormatException("This template was created by a newer version of NortaRo.");
        manifest.Name = Cap(manifest.Name, 120, "Template");
        // Description and author are truncated but may stay empty, unlike the name, which falls
        // back to Template.
        manifest.Description = (manifest.Description ?? "").Length > 2000 ? manifest.Description![..2000] : manifest.Description ?? "";
        manifest.Author = (manifest.Author ?? "").Length > 120 ? manifest.Author![..120] : manifest.Author ?? "";
        // The first 16 entries are taken before blanks are dropped, so 16 categories of which 3
        // are blank leave 13.
        manifest.Categories = (manifest.Categories ?? []).Take(16).Select(c => Cap(c, 40, "")).Where(c => c.Length > 0).ToList();
        manifest.Tags = (manifest.Tags ?? []).Take(32).Select(c => Cap(c, 40, "")).Where(c => c.Length > 0).ToList();
        // A blank id is replaced with a fresh one; a longer id is cut to 64 characters.
        manifest.Id = Cap(manifest.Id, 64, Ids.New());
        return manifest;
    }

    /// <summary>Deserialises one part file, converting any failure (bad shape,
    /// an unknown enum, a null inside a non-null sub-object the declared model
    /// forbids) into a format error naming the file.</summary>
    internal static T Deserialize<T>(string path, JsonNode node)
    {
        // The node is turned back into text, so any changes made to it earlier, such as
        // regenerated ids, are what get deserialised.
        try
        {
            // Deserialised through the project loader rather than our own
            // options.
            return ProjectSerializer.DeserializeFragment<T>(node.ToJsonString());
        }
        catch (Exception ex) when (ex is JsonException or NotSupportedException or InvalidOperationException
            or ArgumentException or ProjectFormatException)
        {
            // Every listed failure becomes a format error naming the part file, so the caller sees
            // one exception type.
            throw new TemplateFormatException($"'{path}' could not be read: {ex.Message}", ex);
        }
    }

    /// <summary>Walks the central directory and extracts every entry, rejecting
    /// unexpected paths, duplicates, oversize entries and zip-bomb ratios along
    /// the way.</summary>
    private static Dictionary<string, byte[]> Extract(Stream stream, bool onlyManifest)
    {
        // Only the size is known to be bounded for a seekable stream; a pipe
        // is bounded by everything else below.
        if (stream.CanSeek && stream.Length > 64L << 20)
            throw new TemplateFormatException("The template file is too large.");
        // leaveOpen keeps the caller's stream alive when the archive is disposed at the end of the
        // using block.
        ZipArchive zip;
        try { zip = new ZipArchive(stream, ZipArchiveMode.Read, leaveOpen: true); }
        catch (Exception ex) when (ex is InvalidDataException or NotSupportedException or IOException)
        {
            throw new TemplateFormatException("This is not a template package (not a valid zip file).", ex);
        }
        using (zip)
        {
            IReadOnlyList<ZipArchiveEntry> listing;
            try
            {
                // The central directory is read here, not on first use, and a
                // damaged package must be refused rather than surfaced as an
                // uncaught internal error.
                listing = zip.Entries;
                // Reading Count makes the central directory load inside this try.
                _ = listing.Count;
            }
            catch (Exception ex) when (ex is InvalidDataException or IOException or NotSupportedException)
            {
                throw new TemplateFormatException("The package directory is damaged.", ex);
            }
            // The entry limit counts folder entries too, since it is checked before they are
            // skipped.
            if (listing.Count > 2000)
                throw new TemplateFormatException("The package has too many entries.");
            // Duplicate names are found ignoring case, so Manifest.json next to manifest.json is
            // refused.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            long declaredTotal = 0, declaredCompressed = 0;
            var result = new Dictionary<string, byte[]>(StringComparer.Ordinal);
            var selected = new List<(ZipArchiveEntry Entry, long Cap)>();
            foreach (var entry in listing)
            {
                var name = entry.FullName;
                // Unsafe paths throw; folder entries are skipped before the duplicate and size
                // checks.
                if (CheckPathOrThrow(name)) continue; // folder entries carry no data
                if (!seen.Add(name)) throw new TemplateFormatException($"Duplicate entry '{name}'.");
                var known = s_rootFiles.Contains(name) || s_prefixes.Any(p => name.StartsWith(p, StringComparison.Ordinal) && name.Length > p.Length);
                if (!known) throw new TemplateFormatException($"Unexpected entry '{name}'.");
                if (!name.Contains('/') && !s_rootFiles.Contains(name)) throw new TemplateFormatException($"Unexpected entry '{name}'.");
                // Caps are 4 MiB for .json and .txt files, 2 MiB for other files under thumbs/,
                // and 32 MiB for anything else; a .json under thumbs/ gets the 4 MiB cap.
                var cap = name.EndsWith(".json", StringComparison.Ordinal) || name.EndsWith(".txt", StringComparison.Ordinal) ? 4L << 20
                    : name.StartsWith("thumbs/", StringComparison.Ordinal) ? 2L << 20
                    : 32L << 20;
                if (entry.Length > cap) throw new TemplateFormatException($"Entry '{name}' is too large.");
                // Only entries over 1 MiB are checked; for example 2 MiB declared over 10 KiB
                // compressed gives 2097152 / 10240 = 204, which is refused.
                if (entry.Length > 1 << 20 && entry.CompressedLength > 0 && entry.Length / entry.CompressedLength > 100)
                    throw new TemplateFormatException($"Entry '{name}' has a suspicious compression ratio.");
                // The totals use declared sizes; the true sizes are checked while reading below.
                declaredTotal += entry.Length; declaredCompressed += entry.CompressedLength;
                if (declaredTotal > 256L << 20)
                    throw new TemplateFormatException("The package expands to too much data.");
                selected.Add((entry, cap));
            }
            // Only checked on a sizeable total: small files alone can
            // compress far beyond the ratio.
            if (declaredTotal > 4 << 20 && declaredCompressed > 0 && declaredTotal / declaredCompressed > 100)
                throw new TemplateFormatException("The package has a suspicious compression ratio.");
            // Counts bytes actually read across all entries, since the declared sizes may be
            // wrong.
            var total = 0L;
            foreach (var (entry, cap) in selected)
            {
                // A manifest-only read still runs every check above on the whole listing but
                // unzips just the manifest.
                if (onlyManifest && entry.FullName != "manifest.json") continue;
                try
                {
                    using var entryStream = entry.Open();
                    using var ms = new MemoryStream();
                    // Reading in chunks lets the loop stop an entry as soon as it passes its cap,
                    // instead of unzipping all of it first.
                    var buffer = new byte[81920];
                    int read;
                    while ((read = entryStream.Read(buffer)) > 0)
                    {
                        ms.Write(buffer, 0, read); total += read;
                        // The entry's own cap and the 256 MiB package limit both apply to real
                        // bytes, so an entry that expands beyond its declared size is stopped
                        // mid-read.
                        if (ms.Length > cap || total > 256L << 20)
                            throw new TemplateFormatException($"Entry '{entry.FullName}' is larger than it declares.");
                    }
                    // Keys keep the entry's exact case, and later lookups into this map are
                    // ordinal.
                    result[entry.FullName] = ms.ToArray();
                }
                catch (Exception ex) when (ex is InvalidDataException or IOException or NotSupportedException or InvalidOperationException)
                {
                    // Damage found while unzipping is turned into a format error naming the entry.
                    throw new TemplateFormatException($"Entry '{entry.FullName}' is damaged.", ex);
                }
            }
            // Holds every accepted file entry, or only the manifest on a manifest-only read.
            return result;
        }
    }

    /// <summary>Refuses unsafe or malformed entry paths.</summary>
    /// <param name="name">The entry path to check.</param>
    /// <returns><c>true</c> if the path is a folder entry rather than a file.</returns>
    /// <exception cref="TemplateFormatException">The path is unsafe or malformed.</exception>
    private static bool CheckPathOrThrow(string name)
    {
        // CheckPath returns null for an acceptable path and otherwise the reason text that goes
        // into the message.
        var reason = TemplateSanitizer.CheckPath(name);
        // Long names are cut to 60 characters so a crafted path cannot fill the message.
        if (reason is not null) throw new TemplateFormatException($"Entry '{(name.Length > 60 ? name[..60] : name)}' {reason}.");
        // A trailing slash is what marks a folder entry.
        return name.EndsWith('/');
    }
}
