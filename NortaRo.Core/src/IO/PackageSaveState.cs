using NortaRo.Core.IO.Parts;

namespace NortaRo.Core.IO;

/// <summary>
/// What the last save into a project directory left behind, kept so the next save can tell whether it
/// may reuse the previous package store instead of rewriting every part.
/// </summary>
public sealed class PackageSaveState
{
    /// <summary>
    /// How this project saves. <see cref="Reset"/> leaves it alone — it is configuration, not save state.
    /// </summary>
    public IncrementalSaveOptions Options { get; set; } = IncrementalSaveOptions.Default;

    /// <summary>
    /// The lock object for this state; Reset takes it, and other readers and writers of this state
    /// should take it too.
    /// </summary>
    internal object Gate { get; } = new();

    public string? Path { get; private set; }
    public long Length { get; private set; }
    public DateTime LastWriteUtc { get; private set; }

    public string? StoreRoot { get; private set; }

    /// <summary>
    /// The store bytes no part references any more.
    /// </summary>
    public long StaleBytes { get; private set; }

    /// <summary>
    /// What the last save produced. Null before the first.
    /// </summary>
    public PackageSaveResult? LastResult { get; internal set; }

    // The fingerprint of each file as it was last saved.
    readonly Dictionary<string, AssetFingerprint> _assets = new(StringComparer.Ordinal);

    // Part key → stored member name, for every part in the last state.
    readonly Dictionary<string, string> _parts = new(StringComparer.Ordinal);

    // Content digest per project file.
    readonly Dictionary<string, AssetDigest> _digests = new(StringComparer.Ordinal);

    /// <summary>
    /// Read-only views over the live dictionaries, so they change on the next Record or Reset.
    /// </summary>
    internal IReadOnlyDictionary<string, AssetFingerprint> Assets => _assets;

    internal IReadOnlyDictionary<string, string> Parts => _parts;

    internal IReadOnlyDictionary<string, AssetDigest> Digests => _digests;

    /// <summary>The recorded files with the given digest, in ordinal order.</summary>
    internal IEnumerable<string> EntriesWith(AssetDigest digest) =>
        _digests.Where(d => d.Value == digest).Select(d => d.Key).OrderBy(n => n, StringComparer.Ordinal);

    /// <summary>Forgets everything recorded by the last save.</summary>
    public void Reset()
    {
        // Every field is cleared under one lock, so a thread holding the same lock never sees a
        // half-cleared state.
        lock (Gate)
        {
            Path = null;
            StoreRoot = null;
            Length = 0;
            LastWriteUtc = default;
            StaleBytes = 0;
            _assets.Clear();
            _parts.Clear();
            _digests.Clear();
        }
    }

    /// <summary>
    /// True when the project file and store are the ones recorded and the file still has the recorded
    /// length and modification time.
    /// </summary>
    internal bool Matches(string fullPath, IAssetStore store)
    {
        // Paths are compared ignoring case, so two spellings of one path on a case-insensitive
        // file system still match.
        if (Path is null || !string.Equals(Path, fullPath, StringComparison.OrdinalIgnoreCase))
            return false;
        if (!string.Equals(StoreRoot, store.RootDirectory, StringComparison.OrdinalIgnoreCase))
            return false;

        // The length and write time are read again here, so a file changed after the save no
        // longer matches and reuse is refused.
        var info = new FileInfo(fullPath);
        return info.Exists && info.Length == Length && info.LastWriteTimeUtc == LastWriteUtc;
    }

    /// <summary>Records what a save left behind.</summary>
    internal void Record(string fullPath, string storeRoot, IReadOnlyDictionary<string, AssetFingerprint> assets,
        long staleBytes, IReadOnlyDictionary<string, string>? parts = null,
        IReadOnlyDictionary<string, AssetDigest>? digests = null)
    {
        // The fingerprint is read after the save has finished writing, so it matches what Matches
        // will later see. The file must exist: on a missing file, Length throws.
        var info = new FileInfo(fullPath);
        Path = fullPath;
        StoreRoot = storeRoot;
        Length = info.Length;
        LastWriteUtc = info.LastWriteTimeUtc;
        StaleBytes = staleBytes;

        // The maps are replaced, not merged, so entries from older saves cannot linger.
        _assets.Clear();
        foreach (var (name, fingerprint) in assets)
            _assets[name] = fingerprint;

        _parts.Clear();
        // Null parts or digests leave an empty map, so the next save finds nothing to reuse.
        if (parts is not null)
        {
            foreach (var (key, member) in parts)
                _parts[key] = member;
        }

        _digests.Clear();
        if (digests is not null)
        {
            foreach (var (name, digest) in digests)
                _digests[name] = digest;
        }
    }
}
