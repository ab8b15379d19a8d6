/*
 * Defines the package's part-naming rules, size limits and records, plus hashing and index helpers
 * for embedded assets. PackageFormat checks part names and ids against fixed patterns and hashes
 * bytes to lowercase hex. AssetDigest streams data through SHA-256 and counts its bytes.
 * AssetTable writes asset rows as a JSON fragment and reads them back, dropping malformed rows.
 * Usable then keeps the rows whose zip entry exists with the recorded length.
 */
using System.Buffers;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace NortaRo.Core.IO.Parts;

public static class PackageFormat
{
    public const int Version = 2;
    public const string ManifestCopyEntry = "project.backup.json";
    public const string PreservedPartKey = "cfPreservedPart";

    /// <summary>
    /// A name needs one of three folders and a 1–80 character stem of letters, digits, underscore
    /// or hyphen, then ".json". For example, "slides/intro_1.json" matches, but "slides/a/b.json"
    /// does not, because a slash cannot appear in the stem.
    /// </summary>
    private static readonly Regex s_partName =
        new(@"^(slides|masters|banks)/[A-Za-z0-9_\-]{1,80}\.json$", RegexOptions.Compiled | RegexOptions.CultureInvariant);
    private static readonly Regex s_idSafe = new(@"^[A-Za-z0-9_\-]{1,64}$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Every kind other than Slide and Master maps to the banks folder.
    /// </summary>
    public static string Folder(PartKind kind) => kind switch
    {
        PartKind.Slide => "slides/",
        PartKind.Master => "masters/",
        _ => "banks/",
    };
    public static bool IsValidPartName(string name) => name is not null && s_partName.IsMatch(name);
    internal static bool IsIdSafe(string id) => id is not null && s_idSafe.IsMatch(id);

    public static string Sha256Hex(ReadOnlySpan<byte> data) => Convert.ToHexStringLower(SHA256.HashData(data));
}
public sealed record PackageLimits
{
    public static PackageLimits Default { get; } = new();
    public int MaxEntries { get; init; } = 100_000;
    /// <summary>
    /// The shifts give 512 MiB here, 64 GiB for the total and 8 MiB for the ratio threshold.
    /// </summary>
    public long MaxJsonEntryBytes { get; init; } = 512L << 20;
    public long MaxTotalUncompressedBytes { get; init; } = 64L << 30;
    public double MaxCompressionRatio { get; init; } = 1000.0;
    public long RatioCheckMinBytes { get; init; } = 8L << 20;
    public int MaxPartDepth { get; init; } = 56;
}
public sealed record PartInfo(string Name, string Sha256, long Length);
public sealed record PartPlacement(PartKind Kind, string Id, string Name, string PartName);
/// <summary>Lower-cased content hash plus byte length: one embedded asset's identity.</summary>
public readonly record struct AssetDigest(string Sha256, long Length)
{
    /// <summary>The stream is consumed to its end and left open.</summary>
    public static AssetDigest Compute(Stream source, CancellationToken ct = default)
    {
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        // 128 << 10 is 131072 bytes. The pool may hand back a larger array, so reads use
        // buffer.Length.
        var buffer = ArrayPool<byte>.Shared.Rent(128 << 10);
        long length = 0;
        try
        {
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                // Cancellation is checked after each read, before that chunk is hashed.
                ct.ThrowIfCancellationRequested();
                hash.AppendData(buffer, 0, read);
                length += read;
            }
        }
        finally { ArrayPool<byte>.Shared.Return(buffer); }
        return new AssetDigest(Convert.ToHexStringLower(hash.GetHashAndReset()), length);
    }
    public static AssetDigest OfFile(string path, CancellationToken ct = default)
    {
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 1 << 16);
        return Compute(stream, ct);
    }
}
/// <summary>One embedded-asset blob as the index records it.</summary>
public sealed record AssetEntryInfo(string File, string Entry, string Sha256, long Length)
{
    /// <summary>
    /// With file "a.png", the entry "assets/a.png" is not shared, while "assets/b.png" is. The
    /// comparison is ordinal, so a difference in case alone also counts as shared.
    /// </summary>
    public bool IsShared => !string.Equals(Entry, "assets/" + File, StringComparison.Ordinal);
    public AssetDigest Digest => new(Sha256, Length);
}
internal static class AssetTable
{
    public const string Key = "assetEntries";
    public static string ToJson(IReadOnlyList<AssetEntryInfo> rows)
    {
        // An empty list adds nothing to the output. Otherwise the fragment begins with a comma, so
        // it must follow an existing property inside an open object.
        if (rows.Count == 0) return string.Empty;
        var sb = new StringBuilder().Append(",\n  \"").Append(Key).Append("\": [");
        for (int i = 0; i < rows.Count; i++)
        {
            var r = rows[i];
            sb.Append(i == 0 ? "\n" : ",\n").Append("    { \"file\": ").Append(ProjectPartSplitter.Quote(r.File))
              .Append(", \"entry\": ").Append(ProjectPartSplitter.Quote(r.Entry))
              .Append(", \"sha256\": \"").Append(r.Sha256).Append("\", \"length\": ").Append(r.Length).Append(" }");
        }
        return sb.Append("\n  ]").ToString();
    }
    public static void Read(ref Utf8JsonReader reader, Dictionary<string, AssetEntryInfo> rows)
    {
        // A value that is not an array is skipped whole, leaving rows untouched.
        if (reader.TokenType != JsonTokenType.StartArray) { reader.Skip(); return; }
        while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
        {
            if (reader.TokenType != JsonTokenType.StartObject) { reader.Skip(); continue; }
            string? file = null, entry = null, sha = null; long length = -1;
            while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
            {
                // The current token is taken as a property name, and Read then moves the reader
                // onto its value.
                string key = reader.GetString()!; reader.Read();
                switch (key)
                {
                    case "file" when reader.TokenType == JsonTokenType.String: file = reader.GetString(); break;
                    case "entry" when reader.TokenType == JsonTokenType.String: entry = reader.GetString(); break;
                    case "sha256" when reader.TokenType == JsonTokenType.String: sha = reader.GetString(); break;
                    case "length" when reader.TokenType == JsonTokenType.Number: reader.TryGetInt64(out length); break;
                    // Unknown keys, and known keys whose value has the wrong token type, are
                    // skipped.
                    default: reader.Skip(); break;
                }
            }
            // A row is kept only with all four fields, safe file and entry names, and exactly 64
            // hex digits.
            if (file is null || entry is null || sha is null || length < 0
                || !IsSafeFile(file) || !IsValidEntry(entry) || sha.Length != 64 || !sha.All(Uri.IsHexDigit))
                continue;
            // A later row for the same file replaces an earlier one. The hash is lowercased to
            // match what AssetDigest.Compute produces.
            rows[file] = new AssetEntryInfo(file, entry, sha.ToLowerInvariant(), length);
        }
    }
    public static bool IsValidEntry(string entry)
        => entry is not null && entry.StartsWith("assets/", StringComparison.Ordinal) && IsSafeFile(entry["assets/".Length..]);

    public static bool IsSafeFile(string file)
    {
        if (string.IsNullOrEmpty(file)) return false;
        // A name passes only when SafeName returns it unchanged. An InvalidDataException from
        // SafeName counts as unsafe.
        try { return FileAssetStore.SafeName(file) == file; } catch (InvalidDataException) { return false; }
    }

    public static Dictionary<string, AssetEntryInfo> Usable(ZipArchive zip, IReadOnlyDictionary<string, AssetEntryInfo>? rows)
    {
        // Keys are case-insensitive here, so input files that differ only in case collapse into a
        // single row.
        var result = new Dictionary<string, AssetEntryInfo>(StringComparer.OrdinalIgnoreCase);
        if (rows is null) return result;
        foreach (var (file, row) in rows)
        {
            var entry = zip.GetEntry(row.Entry);
            // The zip entry's uncompressed length must equal the recorded length, or the row is
            // dropped.
            if (entry is not null && entry.Length == row.Length) result[file] = row;
        }
        return result;
    }
}
