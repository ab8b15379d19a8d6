using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using NortaRo.Core.IO;

namespace NortaRo.Core.Templates;

/// <summary>
/// Serialises a <see cref="TemplatePackage"/> into the <c>.cftemplate</c>
/// bundle with a deterministic ZIP layout: fixed epoch timestamps, indented
/// JSON text and a content hash over every part except the manifest, so the
/// same template design exports byte-identically on every machine.
/// </summary>
public static class TemplateWriter
{
    /// <summary>
    /// The file extension of a course-design template bundle.
    /// </summary>
    public const string Extension = ".cftemplate";

    /// <summary>
    /// The package as the exact part map the ZIP is built from
    /// (part path -> bytes), ordinal-sorted by part path: themes, masters,
    /// samples, variants, assets, thumbnails, an optional licence and the
    /// manifest. The content hash stored in the manifest covers every part
    /// except <c>manifest.json</c> itself.
    /// </summary>
    public static SortedDictionary<string, byte[]> BuildEntries(TemplatePackage pkg)
    {
        // Ordinal ordering fixes both the ZIP entry order and the hash input order, so the output
        // doesn't depend on culture or insertion order.
        var entries = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
        // UTF-8 without a byte-order mark, so no BOM bytes enter the parts or the hash.
        byte[] Utf8(string text) => new UTF8Encoding(false).GetBytes(text);

        foreach (var t in pkg.Themes)
            entries["themes/" + t.Id + ".json"] = Utf8(ProjectSerializer.SerializeFragment(t));
        foreach (var m in pkg.Masters)
            entries["masters/" + m.Id + ".json"] = Utf8(ProjectSerializer.SerializeFragment(m));

        foreach (var s in pkg.Samples)
            entries["samples/" + s.Slide.Id + ".json"] = Utf8(ProjectSerializer.SerializeFragment(s.Slide));
        // Sample files sort by slide id in the part map, so the capture order, kind and group
        // survive only in this list.
        var order = new JsonArray();
        foreach (var s in pkg.Samples)
            order.Add(new JsonObject
            {
                ["id"] = s.Slide.Id, ["kind"] = s.Kind, ["group"] = s.Group,
            });
        entries["samples/order.json"] = Utf8(order.ToJsonString(Json));

        entries["variants.json"] = Utf8(JsonSerializer.Serialize(pkg.Variants, Json));

        var assets = new JsonArray();
        // Assets are sorted by file name, so the index doesn't depend on the order the package
        // holds them in.
        foreach (var a in pkg.Assets.OrderBy(a => a.FileName, StringComparer.Ordinal))
        {
            assets.Add(new JsonObject
            {
                ["id"] = a.Id, ["fileName"] = a.FileName,
                ["originalName"] = a.OriginalName,
                ["kind"] = a.Kind.ToString(), ["contentType"] = a.ContentType,
            });
            // An asset with no bytes in AssetData still gets an index row but no file part.
            if (pkg.AssetData.TryGetValue(a.FileName, out var data))
                entries["assets/" + a.FileName] = data;
        }
        entries["assets/index.json"] = Utf8(assets.ToJsonString(Json));

        foreach (var (name, data) in pkg.Thumbs)
            entries["thumbs/" + name] = data;
        // A blank or whitespace-only licence writes no LICENSE.txt part, so it doesn't change the
        // hash either.
        if (!string.IsNullOrWhiteSpace(pkg.LicenseText))
            entries["LICENSE.txt"] = Utf8(pkg.LicenseText!);

        // The content hash covers every part written so far, in path order:
        // each entry's UTF-8 path followed by its bytes.
        using (var hash = SHA256.Create())
        {
            // Path and bytes are fed back to back with no separator, so the hash tells apart
            // content order but not where a path ends and its data starts.
            foreach (var (path, bytes) in entries)
            {
                hash.TransformBlock(Encoding.UTF8.GetBytes(path), 0,
                    Encoding.UTF8.GetByteCount(path), null, 0);
                hash.TransformBlock(bytes, 0, bytes.Length, null, 0);
            }
            // The empty final block finishes the digest; Hash is only set after this call.
            hash.TransformFinalBlock([], 0, 0);
            // The hash is set on the manifest before it is serialised, and manifest.json is added
            // only afterwards, so the manifest never hashes itself.
            pkg.Manifest.ContentHash = Convert.ToHexString(hash.Hash!).ToLowerInvariant();
        }

        // This overwrites whatever schema number the caller set on the manifest.
        pkg.Manifest.ModelSchema = 15;
        // The manifest goes through a JsonNode round trip so fixed keys can be added on top of the
        // serialised properties.
        var manifest = JsonNode.Parse(JsonSerializer.Serialize(pkg.Manifest, Json))!
            .AsObject();
        manifest["format"] = "cftemplate";
        manifest["orientation"] = "responsive";
        // These id lists follow the package's own order, not the sorted part map.
        manifest["parts"] = new JsonObject
        {
            ["themes"] = new JsonArray(pkg.Themes.Select(t => (JsonNode)t.Id).ToArray()),
            ["masters"] = new JsonArray(pkg.Masters.Select(x => (JsonNode)x.Id).ToArray()),
            ["samples"] = new JsonArray(pkg.Samples.Select(x => (JsonNode)x.Slide.Id).ToArray()),
        };
        entries["manifest.json"] = Utf8(manifest.ToJsonString(Json));
        return entries;
    }

    /// <summary>Writes the package as a <c>.cftemplate</c> ZIP.</summary>
    public static void Write(TemplatePackage pkg, Stream output)
    {
        var entries = BuildEntries(pkg);
        using var zip = new ZipArchive(output, ZipArchiveMode.Create, leaveOpen: true);
        foreach (var (path, bytes) in entries)
        {
            // Entries are written in ordinal path order, so manifest.json lands among the other
            // parts rather than first or last.
            var entry = zip.CreateEntry(path, CompressionLevel.Optimal);
            // A fixed timestamp keeps the ZIP headers the same between exports; the local clock
            // would otherwise change the bytes.
            entry.LastWriteTime = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
            using var stream = entry.Open();
            stream.Write(bytes);
        }
    }

    /// <summary>Writes the package via a temporary file to <paramref name="path"/>.</summary>
    public static void Write(TemplatePackage pkg, string path)
    {
        // The output goes to a sibling .tmp file first, so a failed write leaves any existing file
        // at path untouched.
        var temp = path + ".tmp";
        // The stream is closed before the move, so the ZIP central directory is flushed and the
        // file handle released.
        using (var stream = File.Create(temp))
            Write(pkg, stream);
        File.Move(temp, path, overwrite: true);
    }

    /// <summary>Serialises the package to ZIP bytes.</summary>
    public static byte[] ToBytes(TemplatePackage pkg)
    {
        // The archive is disposed inside Write, which completes the ZIP before ToArray reads the
        // bytes.
        using var stream = new MemoryStream();
        Write(pkg, stream);
        return stream.ToArray();
    }

    /// <summary>
    /// Changing any of these options changes the part bytes and therefore the content hash.
    /// </summary>
    internal static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
        Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() },
    };
}
