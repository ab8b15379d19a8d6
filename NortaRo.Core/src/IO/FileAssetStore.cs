using System;
using System.IO;
using NortaRo.Core.Media;
using NortaRo.Core.Model;

namespace NortaRo.Core.IO {
    /// <summary>A writable folder of course media, imported one file at a time.</summary>
    public sealed class FileAssetStore : IAssetStore, IDisposable {
        readonly bool _ownsDirectory;

        public FileAssetStore(string? directory = null) {
            // Only a folder this store made for itself is deleted on Dispose; a folder given by
            // the caller is left alone.
            _ownsDirectory = directory is null;
            // A fresh id per store keeps two open editors from sharing or deleting each other's
            // media.
            directory ??= Path.Combine(Path.GetTempPath(), "NortaRo", "work", Ids.New(), "assets");
            RootDirectory = directory;
            Directory.CreateDirectory(RootDirectory);
        }

        public string RootDirectory { get; }

        public string GetFilePath(Asset asset) => Path.Combine(RootDirectory, SafeName(asset.FileName));
        public bool Exists(Asset asset) => !string.IsNullOrEmpty(asset.FileName) && File.Exists(GetFilePath(asset));
        public Stream OpenRead(Asset asset) => File.OpenRead(GetFilePath(asset));

        /// <summary>Import a media file. The asset's project-relative path is its <see cref="Asset.FileName"/>.</summary>
        public Asset Import(string sourcePath) {
            using var file = File.OpenRead(sourcePath);
            return Import(file, Path.GetFileName(sourcePath));
        }

        /// <summary>Import from a stream; the name decides kind and content type.</summary>
        public Asset Import(Stream data, string originalName) {
            ArgumentNullException.ThrowIfNull(data);
            var (kind, type) = Asset.Classify(originalName);
            var asset = new Asset { OriginalName = originalName, Kind = kind, ContentType = type };
            // The stored name comes from the asset id, not the original name, so two imports of
            // "photo.png" never collide.
            asset.FileName = asset.Id + Path.GetExtension(originalName).ToLowerInvariant();
            var destination = GetFilePath(asset);
            // SVG is text that can carry script, so it is rewritten through the sanitizer rather
            // than copied byte for byte.
            if (Path.GetExtension(originalName).Equals(".svg", StringComparison.OrdinalIgnoreCase)) {
                string text;
                using (var reader = new StreamReader(data, System.Text.Encoding.UTF8, true, 1024, leaveOpen: true))
                    text = reader.ReadToEnd();
                try {
                    // UTF-8 without a byte order mark, whatever encoding the source used.
                    File.WriteAllText(destination, SvgSanitizer.Sanitize(text).Svg,
                        new System.Text.UTF8Encoding(false));
                } catch (InvalidDataException ex) {
                    // Reported as an IOException, so callers catching I/O failures of an import
                    // also catch a rejected SVG.
                    throw new IOException($"The SVG file is not usable: {ex.Message}", ex);
                }
            } else {
                using var output = File.Create(destination);
                data.CopyTo(output);
            }
            // Size is read from the stored file, which for an SVG is the sanitized text and can
            // differ from the source.
            asset.Size = new FileInfo(destination).Length;
            return asset;
        }

        /// <summary>Write one file under a name already chosen unique (the save pipeline's own arithmetic).</summary>
        internal string Write(string fileName, Stream data) {
            string target = Path.Combine(RootDirectory, SafeName(fileName));
            using (var output = File.Create(target)) data.CopyTo(output);
            return target;
        }

        public void Dispose() {
            if (!_ownsDirectory) return;
            try {
                var parent = Directory.GetParent(RootDirectory)?.FullName;
                // Removes the parent, the per-store id folder, not just "assets", so the whole
                // temporary work folder goes.
                if (parent is not null && Directory.Exists(parent)) Directory.Delete(parent, recursive: true);
            } catch (IOException) {
                // Temporary media should never block closing the editor.
            } catch (UnauthorizedAccessException) {
                // A file held by another process is a cleanup failure, not a project failure.
            }
        }

        internal static string SafeName(string fileName) {
            // Only the last path segment is kept, so a name like "../x.png" becomes "x.png" inside
            // the root.
            var name = Path.GetFileName(fileName ?? string.Empty);
            if (string.IsNullOrEmpty(name) || name is "." or ".." || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                throw new InvalidDataException($"Invalid asset file name '{fileName}'.");
            return name;
        }
    }

    public static class AssetStoreExtensions {
        public static byte[] ReadAllBytes(this IAssetStore store, Asset asset) {
            ArgumentNullException.ThrowIfNull(store);
            using var stream = store.OpenRead(asset);
            using MemoryStream memory = stream.CanSeek ? new MemoryStream(checked((int)stream.Length)) : new MemoryStream();
            stream.CopyTo(memory);
            return memory.ToArray();
        }

        /// <summary>An asset's bytes, discarded after one read on a store that keeps only the current slide's.</summary>
        public static Stream OpenReadOnce(this IAssetStore store, Asset asset) {
            ArgumentNullException.ThrowIfNull(store);
            return store is PackageAssetStore package ? package.OpenReadOnce(asset) : store.OpenRead(asset);
        }
    }
}
