using System.IO.Compression;
using NortaRo.Core.Model;

namespace NortaRo.Publish;

/// <summary>The files a web package put into the course, and the entries it left out as unsafe.</summary>
public sealed record WebPackageContents(IReadOnlyList<string> Files, IReadOnlyList<string> Skipped);

/// <summary>Unpacking a web object's HTML package (a zip) into the published course.</summary>
public static class WebPackageExtraction
{
    extension(WebPackage)
    {
        /// <summary>
        /// Writes every entry of the zip in <paramref name="zip"/> under <paramref name="destination"/>. An entry whose
        /// path could leave the folder (see <see cref="WebPackage.SafeEntryPath"/>) is skipped and named in
        /// <see cref="WebPackageContents.Skipped"/>; the files are listed relative to the folder, with '/' separators.
        /// </summary>
        public static WebPackageContents Extract(Stream zip, string destination)
        {
            var files = new List<string>();
            var skipped = new List<string>();
            using var archive = new ZipArchive(zip, ZipArchiveMode.Read, leaveOpen: true);
            foreach (var entry in archive.Entries)
            {
                // Folder entries carry no content; their files bring the folders along.
                if (entry.FullName.EndsWith('/') || entry.FullName.EndsWith('\\'))
                {
                    continue;
                }

                var path = WebPackage.SafeEntryPath(entry.FullName);
                if (path is null || !PackageIntegrity.IsSafePath(path))
                {
                    skipped.Add(entry.FullName);
                    continue;
                }

                var target = Path.Combine(destination, path.Replace('/', Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                entry.ExtractToFile(target, overwrite: true);
                files.Add(path);
            }

            return new WebPackageContents(files, skipped);
        }
    }
}
