using System.IO.Compression;
using NortaRo.Core.IO.Zip;

namespace NortaRo.Core.Model;

/// <summary>What a web package holds: the files taken and those left out (hidden, linked or
/// unsafe), as package-relative paths with '/'.</summary>
public sealed record WebPackageListing(IReadOnlyList<string> Files, IReadOnlyList<string> Skipped);

/// <summary>Brings a folder of HTML files into a project as one zipped package asset, which a
/// <see cref="WebObject"/> opens at its <see cref="WebObject.Entry"/>.</summary>
public static class WebPackageImport
{
    /// <summary>Zips the folder into a new asset of the document's store (not yet added to the
    /// project) and lists what it took.</summary>
    public static (Asset Asset, WebPackageListing Listing) Import(ProjectDocument document, string folder)
    {
        var root = new DirectoryInfo(Path.GetFullPath(folder));
        if (!root.Exists) throw new DirectoryNotFoundException($"The folder '{folder}' does not exist.");
        var files = new List<string>();
        var skipped = new List<string>();
        using var buffer = new MemoryStream();
        using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, leaveOpen: true))
            Add(zip, root, root.FullName, files, skipped);
        if (files.Count == 0) throw new InvalidDataException($"The folder '{folder}' holds no files to package.");
        buffer.Position = 0;
        var asset = document.Assets.Import(buffer, root.Name + ".zip");
        return (asset, new WebPackageListing(files, skipped));
    }

    /// <summary>The page to open: index.html (or .htm) at the top, else the shallowest page,
    /// else <see cref="WebObject.DefaultEntry"/>.</summary>
    public static string ChooseEntry(WebPackageListing listing)
    {
        var pages = listing.Files
            .Where(f => f.EndsWith(".html", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".htm", StringComparison.OrdinalIgnoreCase))
            .OrderBy(f => f.Count(c => c == '/')).ThenBy(f => f, StringComparer.OrdinalIgnoreCase).ToList();
        return pages.FirstOrDefault(f => f.Equals("index.html", StringComparison.OrdinalIgnoreCase))
            ?? pages.FirstOrDefault(f => f.Equals("index.htm", StringComparison.OrdinalIgnoreCase))
            ?? pages.FirstOrDefault()
            ?? WebObject.DefaultEntry;
    }

    private static void Add(ZipArchive zip, DirectoryInfo dir, string root, List<string> files, List<string> skipped)
    {
        foreach (var item in dir.EnumerateFileSystemInfos().OrderBy(i => i.Name, StringComparer.Ordinal))
        {
            var name = Path.GetRelativePath(root, item.FullName).Replace('\\', '/');
            // Hidden and linked items, and names that could leave the package, stay out.
            if (item.Name.StartsWith('.') || item.Attributes.HasFlag(FileAttributes.Hidden)
                || item.Attributes.HasFlag(FileAttributes.ReparsePoint) || WebPackage.SafeEntryPath(name) is null)
            {
                skipped.Add(name);
                continue;
            }
            if (item is DirectoryInfo sub)
            {
                Add(zip, sub, root, files, skipped);
                continue;
            }
            var entry = zip.CreateEntry(name, ZipFolder.LevelFor(item.FullName, CompressionLevel.Optimal));
            using (var src = File.OpenRead(item.FullName))
            using (var dst = entry.Open())
                src.CopyTo(dst);
            files.Add(name);
        }
    }
}
