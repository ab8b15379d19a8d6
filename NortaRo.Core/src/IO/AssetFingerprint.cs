namespace NortaRo.Core.IO;

/// <summary>
/// The size and modification time of a project asset file.
/// </summary>
public readonly record struct AssetFingerprint(long Length, DateTime LastWriteUtc)
{
    /// <summary>
    /// The fingerprint of a file, or null when it does not exist.
    /// </summary>
    public static AssetFingerprint? Of(string path)
    {
        // FileInfo reads the file when it is created, so a file missing at that moment yields null
        // rather than an exception.
        var info = new FileInfo(path);
        // Length and write time say whether the file may have changed, and they cost no content
        // read; a copy with the same size and time counts as unchanged.
        return info.Exists ? new AssetFingerprint(info.Length, info.LastWriteTimeUtc) : null;
    }
}
