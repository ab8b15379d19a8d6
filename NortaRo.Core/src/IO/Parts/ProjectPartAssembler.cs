/*
 * Reads a project manifest with a forward-only UTF-8 JSON reader, collecting the part table, asset
 * entries and the byte ranges of every slideParts, masterParts and bankParts array. Parse records
 * where each root property's name and value start and end, and uses those offsets to decide how
 * the package properties (format, parts, assetEntries) are cut out. Assemble takes the same bytes
 * Parse saw, since every offset indexes into them, splices resolved items into each array range,
 * drops or nulls the removal ranges and copies everything else unchanged.
 */
using System.Buffers;
using System.Buffers.Text;
using System.Text;
using System.Text.Json;
using NortaRo.Core.Resources;
using NortaRo.Core.Model.Resources;
using NortaRo.Core.Model;

namespace NortaRo.Core.IO.Parts;

internal sealed class PackageManifest
{
    // Parsed project.json preserving exact byte ranges of slideParts/masterParts/bankParts
    // values. Reassembly emits ranges byte-for-byte.
    public int Format { get; init; }
    public int SchemaVersion { get; init; }
    public required Dictionary<string, PartInfo> Parts { get; init; }
    public required List<Group> Groups { get; init; }          // extracted part arrays
    // Spans of the manifest to drop, flagged whether a "null" token must be emitted in place.
    public required List<(int Start, int End, bool Nullify)> Removals { get; init; }

    /// <summary>
    /// Start is the offset of the array's key and End the offset just past its closing bracket, so
    /// Assemble rewrites the key along with the array.
    /// </summary>
    internal sealed record Group(int Start, int End, PartKind Kind, List<PartPlacement> Items);

    /// <summary>
    /// Flattens the groups in the order they were met in the manifest.
    /// </summary>
    public IEnumerable<PartPlacement> Placements => Groups.SelectMany(g => g.Items);

    public Dictionary<string, AssetEntryInfo> AssetEntries { get; init; } = new(StringComparer.OrdinalIgnoreCase);
}

internal static class ProjectPartAssembler
{
    public static PackageManifest Parse(ReadOnlySpan<byte> manifest)
    {
        var reader = new Utf8JsonReader(manifest, new JsonReaderOptions
        {
            MaxDepth = 64, AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip
        });
        if (!reader.Read() || reader.TokenType != JsonTokenType.StartObject)
            throw new JsonException("project.json must contain a JSON object.");
        // Offset just past the opening brace; it is the PrevValueEnd of the first property, which
        // is how a property with no preceding comma is recognised later.
        var start = (int)reader.BytesConsumed;
        int? format = null;
        int schemaVersion = 0;
        var parts = new Dictionary<string, PartInfo>(StringComparer.Ordinal);
        var assetEntries = new Dictionary<string, AssetEntryInfo>(StringComparer.OrdinalIgnoreCase);
        var groups = new List<PackageManifest.Group>();
        var props = new List<RootProp>();
        var prevEnd = start;
        var complete = false;
        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndObject) { complete = true; break; }
            var nameStart = (int)reader.TokenStartIndex;
            // Only property names reach here: every branch of the switch consumes the whole value
            // before the next Read.
            var name = reader.GetString() ?? "";
            reader.Read();
            var valueStart = (int)reader.TokenStartIndex;
            switch (name)
            {
                case "format": if (reader.TokenType != JsonTokenType.Number || !reader.TryGetInt32(out var f)) throw new JsonException("\"format\" must be a number."); format = f; break;
                // A missing, non-numeric or out-of-range schemaVersion leaves 0 rather than
                // failing, unlike format.
                case "schemaVersion": if (reader.TokenType == JsonTokenType.Number && reader.TryGetInt32(out var sv)) schemaVersion = sv; break;
                case "parts": ReadPartTable(ref reader, parts); break;
                case "assetEntries":
                {
                    // A repeated assetEntries key replaces earlier entries, so the last occurrence
                    // wins.
                    assetEntries.Clear();
                    AssetTable.Read(ref reader, assetEntries);
                    break;
                }
                case "scenes":
                    // Peek inside scenes[] for array-valued owner keys.
                    if (reader.TokenType != JsonTokenType.StartArray) { reader.Skip(); break; }
                    while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
                    {
                        if (reader.TokenType != JsonTokenType.StartObject) { reader.Skip(); continue; }
                        while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
                        {
                            var k = (int)reader.TokenStartIndex;
                            var isKey = reader.ValueTextEquals("slideParts"u8);
                            reader.Read();
                            // The group starts at the slideParts key inside the scene object, not
                            // at the root scenes property, so one manifest can yield a slide group
                            // per scene.
                            if (isKey) groups.Add(ReadStubs(ref reader, k, PartKind.Slide));
                            else reader.Skip();
                        }
                    }
                    break;
                case "masterParts": groups.Add(ReadStubs(ref reader, nameStart, PartKind.Master)); break;
                case "bankParts": groups.Add(ReadStubs(ref reader, nameStart, PartKind.Bank)); break;
                default: reader.Skip(); break;
            }
            var end = (int)reader.BytesConsumed;
            // PrevValueEnd is the end of the previous property's value, so the range PrevValueEnd
            // to ValueEnd covers the separating comma plus this property.
            props.Add(new RootProp(name, nameStart, valueStart, end, prevEnd));
            prevEnd = end;
        }
        if (!complete) throw new JsonException("project.json is incomplete.");
        if (format is not { } fmt) return null!;
        var removals = new List<(int, int, bool)>();
        int total = props.Count;
        int k2 = 0;
        // Counts the unbroken run of package properties at the end of the root object, e.g. a,
        // format, parts gives 2.
        for (; k2 < total && IsPackageProp(props[total - 1 - k2].Name); k2++) { }
        var package = props.Skip(total - k2).ToList();
        // The trailing run can be cut as one block only if it holds at least format and parts
        // without duplicates, is preceded by at least one other property, and no format or parts
        // appears earlier.
        bool exact = k2 >= 2 && k2 < total
            && package.Select(p => p.Name).Distinct().Count() == k2
            && package.Any(p => p.Name == "format") && package.Any(p => p.Name == "parts");
        var manifestProps = props.Take(total - k2).All(p => p.Name is not ("format" or "parts"));
        if (exact && manifestProps)
        {
            // Exact split: cut the package properties trailing the manifest.
            removals.Add((props[total - k2].PrevValueEnd, props[total - 1].ValueEnd, false));
            // An assetEntries placed before the package properties is removed as well.
            foreach (var p in props.Take(total - k2).Where(p => p.Name == "assetEntries"))
                removals.Add(p.PrevValueEnd > start
                    ? (p.PrevValueEnd, p.ValueEnd, false)
                    : (p.ValueStart, p.ValueEnd, true));
            // Asset entries are kept only when the cut block ends with assetEntries; otherwise the
            // parsed table is discarded.
            if (props[total - 1].Name != "assetEntries")
                assetEntries.Clear();
        }
        else
        {
            // Without a clean trailing block, every package property keeps its name and gets null
            // as its value, so no comma handling is needed.
            foreach (var p in props.Where(p => IsPackageProp(p.Name)))
                removals.Add((p.ValueStart, p.ValueEnd, true));
            assetEntries.Clear();
        }
        return new PackageManifest
        {
            Format = fmt, SchemaVersion = schemaVersion, Parts = parts, Groups = groups,
            Removals = removals, AssetEntries = assetEntries
        };
    }

    static bool IsPackageProp(string name) => name is "format" or "parts" or "assetEntries";

    static void ReadPartTable(ref Utf8JsonReader reader, Dictionary<string, PartInfo> parts)
    {
        if (reader.TokenType != JsonTokenType.StartArray) throw new JsonException("\"parts\" must be an array.");
        while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
        {
            if (reader.TokenType != JsonTokenType.StartObject) throw new JsonException("A part table row is not an object.");
            string? name = null, sha = null;
            long length = -1;
            while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
            {
                var key = reader.GetString();
                reader.Read();
                switch (key)
                {
                    case "name": if (reader.TokenType == JsonTokenType.String) name = reader.GetString(); else reader.Skip(); break;
                    case "sha256": if (reader.TokenType == JsonTokenType.String) sha = reader.GetString(); else reader.Skip(); break;
                    case "length": if (reader.TokenType == JsonTokenType.Number) reader.TryGetInt64(out length); else reader.Skip(); break;
                    default: reader.Skip(); break;
                }
            }
            // Rows lacking a string name, a string sha256 or a non-negative length are dropped
            // silently; a repeated name overwrites the earlier row, and the hash is stored
            // lower-cased.
            if (name is not null && sha is not null && length >= 0) parts[name] = new PartInfo(name, sha.ToLowerInvariant(), length);
        }
    }

    static PackageManifest.Group ReadStubs(ref Utf8JsonReader reader, int propStart, PartKind kind)
    {
        if (reader.TokenType != JsonTokenType.StartArray) throw new JsonException($"\"{ProjectPartSplitter.PartKey(kind)}\" must be an array.");
        var items = new List<PartPlacement>();
        while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
        {
            if (reader.TokenType != JsonTokenType.StartObject) throw new JsonException("A part stub is not an object.");
            string? id = null, owner = null, part = null;
            while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
            {
                var key = reader.GetString();
                reader.Read();
                switch (key)
                {
                    case "id": if (reader.TokenType == JsonTokenType.String) id = reader.GetString(); else reader.Skip(); break;
                    case "name": if (reader.TokenType == JsonTokenType.String) owner = reader.GetString(); else reader.Skip(); break;
                    case "part": if (reader.TokenType == JsonTokenType.String) part = reader.GetString(); else reader.Skip(); break;
                    default: reader.Skip(); break;
                }
            }
            items.Add(new PartPlacement(kind,
                string.IsNullOrEmpty(id) ? Ids.New() : id!, owner ?? "", part ?? ""));
        }
        return new PackageManifest.Group(propStart, (int)reader.BytesConsumed, kind, items);
    }

    public static byte[] Assemble(
        ReadOnlySpan<byte> manifestBytes,
        PackageManifest manifest,
        Func<PartPlacement, ReadOnlyMemory<byte>> resolve)
    {
        var edits = new List<(int Start, int End, Action<ArrayBufferWriter<byte>> Replacement)>();
        foreach (var group in manifest.Groups)
        {
            // The replacement writes the key through ArrayKey and joins the resolved item bytes
            // with commas, writing each as given without checking it.
            edits.Add((group.Start, group.End, w =>
            {
                Append(w, "\"" + ProjectPartSplitter.ArrayKey(group.Kind) + "\": [");
                for (int i = 0; i < group.Items.Count; i++)
                {
                    if (i > 0) Append(w, ",");
                    var raw = resolve(group.Items[i]);
                    w.Write(raw.Span);
                }
                Append(w, "]");
            }));
        }
        foreach (var (rs, re, nullify) in manifest.Removals)
        {
            // Deleting a range emits nothing; nullified ranges emit the literal null in place of
            // the value.
            if (nullify) edits.Add((rs, re, w => Append(w, "null")));
            else edits.Add((rs, re, _ => { }));
        }
        // Edits must be applied in offset order because the output is produced in one
        // left-to-right copy.
        edits.Sort((a, b) => a.Start.CompareTo(b.Start));

        // Only an initial capacity; the writer grows as needed.
        var output = new ArrayBufferWriter<byte>((manifestBytes.Length * 4) + 4096);
        int cursor = 0;
        foreach (var (start, end, replacement) in edits)
        {
            // A range starting before the previous edit's end would duplicate or lose bytes, so it
            // is rejected instead.
            if (start < cursor) throw new JsonException("Overlapping manifest sections.");
            output.Write(manifestBytes.Slice(cursor, start - cursor));
            replacement(output);
            // Bytes between edits are copied verbatim, which preserves the original formatting and
            // comments outside the rewritten ranges.
            cursor = end;
        }
        output.Write(manifestBytes.Slice(cursor));
        return output.WrittenSpan.ToArray();
    }

    static void Append(ArrayBufferWriter<byte> w, string s) => w.Write(Encoding.UTF8.GetBytes(s));

    sealed record RootProp(string Name, int NameStart, int ValueStart, int ValueEnd, int PrevValueEnd);
}
