/*
 * Cuts one project JSON document into a manifest plus one file per slide, master and bank, working
 * on raw byte offsets so that text it does not cut keeps its exact bytes. Split first makes one
 * forward pass with Utf8JsonReader, recording a Group for each top-level masters or banks array
 * and for each slides array inside a scenes element. A second pass copies the bytes between groups
 * and swaps each group for a list of references. It then inserts format, parts and the optional
 * asset table just before the closing brace. ReadHeader supplies ids and preserved text, and
 * NameFor turns ids into unique file names.
 */
using System.Buffers;
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Text.Json;

namespace NortaRo.Core.IO.Parts;

/// <summary>A course package: its manifest and the files it was cut into.</summary>
internal sealed record SplitPackage(byte[] Manifest, IReadOnlyList<SplitPart> Parts);

/// <summary>
/// Cuts a project document into a package of small files by scanning its bytes.
/// The text outside the cut arrays is carried over unchanged.
/// </summary>
internal static class ProjectPartSplitter
{
    /// <summary>
    /// The course plus its scenes, masters and banks as separate files; null when
    /// the document cannot be cut.
    /// </summary>
    /// <param name="assetTable">Text appended after the parts list, before the closing brace.</param>
    public static SplitPackage? TrySplit(ReadOnlyMemory<byte> json, string? assetTable = null)
    {
        // Malformed JSON, wrong token types and the rejections in Split all surface as these
        // types, so they yield null; any other exception still propagates.
        try
        {
            return Split(json, assetTable);
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException or FormatException) { return null; }
    }

    /// <summary>Cuts the document; throws when it is not a complete project object.</summary>
    public static SplitPackage Split(ReadOnlyMemory<byte> json, string? assetTable = null)
    {
        var whole = json.Span;
        var reader = new Utf8JsonReader(whole, new JsonReaderOptions { MaxDepth = 256 });
        if (!reader.Read() || reader.TokenType != JsonTokenType.StartObject)
            throw new JsonException("Project JSON must be an object.");

        var groups = new List<Group>();
        // Offset just past the last property value; the manifest is inserted here, before the
        // closing brace.
        var end = -1;
        var closed = false;
        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndObject) { closed = true; break; }
            var propStart = (int)reader.TokenStartIndex;
            // The flags are taken while the reader is still on the property name.
            var isScenes = reader.ValueTextEquals("scenes"u8);
            var kind = reader.ValueTextEquals("masters"u8) ? PartKind.Master
                     : reader.ValueTextEquals("banks"u8) ? PartKind.Bank
                     : (PartKind?)null;
            // Such a document would end up with duplicate keys once the manifest is inserted.
            if (reader.ValueTextEquals("format"u8) || reader.ValueTextEquals("parts"u8))
                throw new JsonException("The project JSON already has package properties.");
            reader.Read();
            if (isScenes && reader.TokenType == JsonTokenType.StartArray)
            {
                while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
                {
                    // Non-object scene entries are skipped, whereas a non-object inside a slides,
                    // masters or banks array makes ReadGroup throw.
                    if (reader.TokenType != JsonTokenType.StartObject) { reader.Skip(); continue; }
                    while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
                    {
                        // A slides group starts at the "slides" name inside its scene, so only
                        // that member is replaced and the rest of the scene stays as written.
                        var memberStart = (int)reader.TokenStartIndex;
                        var isSlides = reader.ValueTextEquals("slides"u8);
                        reader.Read();
                        if (isSlides && reader.TokenType == JsonTokenType.StartArray)
                            groups.Add(ReadGroup(ref reader, memberStart, PartKind.Slide));
                        else reader.Skip();
                    }
                }
            }
            else if (kind is { } k && reader.TokenType == JsonTokenType.StartArray)
                groups.Add(ReadGroup(ref reader, propStart, k));
            else
                reader.Skip();
            // Every branch leaves the reader on the value's last token, so BytesConsumed is just
            // past the value.
            end = (int)reader.BytesConsumed;
        }
        // An empty object "{}" closes without any property, which leaves end at -1, so it is
        // rejected too.
        if (!closed || end < 0) throw new JsonException("Project JSON is incomplete.");

        var parts = new List<SplitPart>();
        var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var writer = new ArrayBufferWriter<byte>(Math.Max(4096, whole.Length / 8));
        var emitted = 0;
        foreach (var group in groups)
        {
            var span = group;
            // Groups were recorded in document order and never overlap, so emitted only moves
            // forward and each gap is copied once.
            writer.Write(whole.Slice(emitted, span.Start - emitted));
            Append(writer, "\"" + PartKey(span.Kind) + "\": [");
            var first = 0;
            foreach (var (itemStart, itemEnd) in span.Items)
            {
                // A slice of the caller's memory rather than a copy, unless preserved bytes
                // replace it below.
                var raw = json.Slice(itemStart, itemEnd - itemStart);
                var (id, name, stored) = ReadHeader(raw.Span);
                // Preserved text wins only when it parses to an object with the same id; both
                // lacking an id also counts as a match.
                if (stored is not null && ReadHeader(stored).Id == id) raw = stored;
                // parts.Count runs across all groups, so a fallback name reflects the object's
                // position in the whole package.
                var fileName = NameFor(span.Kind, id, used, parts.Count);
                parts.Add(new SplitPart(fileName, raw, PackageFormat.Sha256Hex(raw.Span)));
                // A missing id or name is written as an empty string.
                Append(writer, (first++ == 0 ? "\n" : ",\n") + "    { \"id\": " + Quote(id ?? "") + ", \"name\": " + Quote(name ?? "")
                    + ", \"part\": " + Quote(fileName) + " }");
            }
            Append(writer, span.Items.Count > 0 ? "\n  ]" : "]");
            emitted = span.End;
        }
        writer.Write(whole.Slice(emitted, end - emitted));
        var manifest = new StringBuilder();
        manifest.Append(",\n  \"format\": ").Append(2).Append(",\n  \"parts\": [");
        for (var i = 0; i < parts.Count; i++)
            manifest.Append(i == 0 ? "\n" : ",\n").Append("    { \"name\": ").Append(Quote(parts[i].Name))
                .Append(", \"sha256\": \"").Append(parts[i].Sha256).Append("\", \"length\": ").Append(parts[i].Bytes.Length).Append(" }");
        manifest.Append(parts.Count > 0 ? "\n  ]" : "]");
        // A null table appends nothing; otherwise its text follows "]" verbatim, so it needs its
        // own leading comma to keep the object valid JSON.
        manifest.Append(assetTable);
        Append(writer, manifest.ToString());
        // The closing brace and any bytes after it, which the reader never examined.
        writer.Write(whole[end..]);
        return new SplitPackage(writer.WrittenSpan.ToArray(), parts);
    }

    /// <summary>The property that lists a group's parts ("slideParts", …).</summary>
    internal static string PartKey(PartKind kind) =>
        kind == PartKind.Slide ? "slideParts" : kind == PartKind.Master ? "masterParts" : "bankParts";

    /// <summary>The property that holds a group's objects in the document.</summary>
    internal static string ArrayKey(PartKind kind) =>
        kind == PartKind.Slide ? "slides" : kind == PartKind.Master ? "masters" : "banks";

    /// <summary>Walks an array, pinning down where every element starts and ends.</summary>
    private static Group ReadGroup(ref Utf8JsonReader reader, int propStart, PartKind kind)
    {
        var items = new List<(int, int)>();
        while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
        {
            if (reader.TokenType != JsonTokenType.StartObject) throw new JsonException("A slide, master or bank is not an object.");
            var start = (int)reader.TokenStartIndex;
            reader.Skip();
            // After Skip, BytesConsumed is just past the element's closing brace, so each pair is
            // a start offset and an exclusive end.
            items.Add((start, (int)reader.BytesConsumed));
        }
        return new Group(propStart, (int)reader.BytesConsumed, kind, items);
    }

    /// <summary>Reads an object's id, name and preserved original text, if it has them.</summary>
    internal static (string? Id, string? Name, byte[]? Preserved) ReadHeader(ReadOnlySpan<byte> part)
    {
        var reader = new Utf8JsonReader(part, new JsonReaderOptions { MaxDepth = 256 });
        string? id = null, name = null;
        byte[]? preserved = null;
        if (!reader.Read() || reader.TokenType != JsonTokenType.StartObject) return (null, null, null);
        // Only top-level members are examined, because every other value is skipped whole; the
        // loop ends at the closing brace.
        while (reader.Read() && reader.TokenType == JsonTokenType.PropertyName)
        {
            // A non-string id or name leaves the field null, and preserved text is kept only when
            // it is a string that decodes as base64.
            if (reader.ValueTextEquals("id"u8)) { reader.Read(); if (reader.TokenType == JsonTokenType.String) id = reader.GetString(); else reader.Skip(); }
            else if (reader.ValueTextEquals("name"u8)) { reader.Read(); if (reader.TokenType == JsonTokenType.String) name = reader.GetString(); else reader.Skip(); }
            else if (reader.ValueTextEquals("cfPreservedPart"u8)) { reader.Read(); if (reader.TokenType == JsonTokenType.String && reader.TryGetBytesFromBase64(out var bytes)) preserved = bytes; else reader.Skip(); }
            else { reader.Read(); reader.Skip(); }
        }
        return (id, name, preserved);
    }

    /// <summary>A file name for an object, unique within the group's folder.</summary>
    private static string NameFor(PartKind kind, string? id, HashSet<string> used, int ordinal)
    {
        // Example: ids "intro", "intro", then an unsafe id at ordinal 2 give intro.json,
        // intro-2.json and n2.json under the kind's folder.
        var baseName = PackageFormat.IsIdSafe(id) ? id! : "n" + ordinal.ToString(CultureInfo.InvariantCulture);
        var name = PackageFormat.Folder(kind) + baseName + ".json";
        // Names are compared case-insensitively, and Add records a name only when it succeeds, so
        // suffixes count up from 2 until one is free.
        for (var n = 2; !used.Add(name); n++)
            name = PackageFormat.Folder(kind) + baseName + "-" + n.ToString(CultureInfo.InvariantCulture) + ".json";
        return name;
    }

    internal static string Quote(string? s) => "\"" + JsonEncodedText.Encode(s) + "\"";
    private static void Append(ArrayBufferWriter<byte> w, string s) => w.Write(Encoding.UTF8.GetBytes(s));

    /// <summary>
    /// Start and End are the byte bounds of the replaced property, and Items holds the byte range
    /// of each of its elements.
    /// </summary>
    private sealed record Group(int Start, int End, PartKind Kind, List<(int, int)> Items);
}
