using System.IO.Compression;
using NortaRo.Core.Model;

namespace NortaRo.Core.IO.Zip;

/// <summary>Zips a folder, storing already-compressed media as is.</summary>
public static class ZipFolder
{
    /// <summary>The level for one file: pictures, audio and video are stored without
    /// compression (as a project save does); anything else gets <paramref name="level"/>.</summary>
    public static CompressionLevel LevelFor(string path, CompressionLevel level)
    {
        var (kind, _) = Asset.Classify(Path.GetFileName(path));
        return kind is AssetKind.Image or AssetKind.Audio or AssetKind.Video ? CompressionLevel.NoCompression : level;
    }

    /// <summary>Writes every file under <paramref name="folder"/> into a new zip at
    /// <paramref name="zipPath"/>, with folder-relative names using '/'.</summary>
    public static void Create(string folder, string zipPath, CompressionLevel level, CancellationToken ct = default)
    {
        var root = Path.GetFullPath(folder);
        using var fs = new FileStream(zipPath, FileMode.CreateNew, FileAccess.Write, FileShare.None);
        using var zip = new ZipArchive(fs, ZipArchiveMode.Create);
        foreach (var file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories).Order(StringComparer.Ordinal))
        {
            ct.ThrowIfCancellationRequested();
            var name = Path.GetRelativePath(root, file).Replace('\\', '/');
            var entry = zip.CreateEntry(name, LevelFor(file, level));
            entry.LastWriteTime = File.GetLastWriteTime(file);
            using var src = File.OpenRead(file);
            using var dst = entry.Open();
            src.CopyTo(dst);
        }
    }
}
