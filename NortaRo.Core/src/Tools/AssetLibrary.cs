using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Core.Tools;

public sealed record AssetLibraryItem(
    Asset Asset,
    IReadOnlyList<string> Locations,
    bool ReferencedElsewhere)
{
    /// <summary>Where the asset is referenced, each reference named — the
    /// dialog's detail list; <see cref="Locations"/> is the place-only view of
    /// the same references.</summary>
    public IReadOnlyList<AssetPlace> Places { get; init; } =
        Locations.Select(l => new AssetPlace(l, null)).ToList();

    /// <summary>
    /// When there is no original name, the stored file name is used instead.
    /// </summary>
    public string Name => Asset.OriginalName.Length > 0 ? Asset.OriginalName : Asset.FileName;

    public bool IsUnused => Locations.Count == 0 && !ReferencedElsewhere;

    /// <summary>
    /// An asset with no known location but whose id appears elsewhere in the project reads "used",
    /// without a count.
    /// </summary>
    public string UsageText => IsUnused
        ? "unused"
        : Locations.Count switch { 0 => "used", 1 => "used once", var n => $"used {n} times" };

    public string Details
    {
        get
        {
            long size = Asset.Size;
            // Sizes under 1 MB show whole kilobytes, never below 1, so 500 bytes reads "1 KB" and
            // 1,572,864 bytes reads "1.5 MB".
            string text = size >= 1024 * 1024 ? $"{size / 1024.0 / 1024.0:0.0} MB" : $"{Math.Max(1L, size / 1024)} KB";
            // Pixel width wins over duration, so a video with known dimensions shows its size in
            // pixels rather than its length.
            return Asset switch
            {
                { PixelWidth: > 0 } =>
                    $"{text} · {Asset.PixelWidth}×{Asset.PixelHeight}",
                { DurationSeconds: > 0.0 } =>
                    $"{text} · {TimeSpan.FromSeconds(Math.Round(Asset.DurationSeconds)):m\\:ss}",
                _ => text,
            };
        }
    }
}

/// <summary>
/// Where the course uses its media: which places refer to each asset, and
/// the commands for the library operations on them.
/// </summary>
public static class AssetLibrary
{
    /// <summary>Every asset of the project with its references. An asset whose
    /// id turns up in the project JSON beyond those reference locations is
    /// marked as used even where its location is not known; the occurrences in
    /// the asset's own JSON are factored out before that count is made, so an
    /// asset is not "used" merely for being in the list.</summary>
    public static IReadOnlyList<AssetLibraryItem> Items(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);

        var places = AssetReferenceScanner.Scan(project)
            .GroupBy(r => r.AssetId, StringComparer.Ordinal)
            .ToDictionary(
                g => g.Key,
                g => (IReadOnlyList<AssetPlace>)g
                    .DistinctBy(r => r.Location)
                    .Select(r => new AssetPlace(r.Location, r.Place))
                    .ToList(),
                StringComparer.Ordinal);
        string json = ProjectSerializer.SerializeFragmentCompact(project);
        return project.Assets.Select(a =>
        {
            // The asset's own serialized entry also contains its id. Those occurrences are
            // subtracted so that being listed in the library does not count as a use.
            int own = Count(ProjectSerializer.SerializeFragmentCompact(a), a.Id);
            bool elsewhere = Count(json, a.Id) > own;
            var assetPlaces = places.GetValueOrDefault(a.Id) ?? [];
            // Elsewhere is only set when the scanner found no location for the id. It flags uses
            // that cannot be placed, and does not add to the known ones.
            return new AssetLibraryItem(a, assetPlaces.Select(p => p.Location).ToList(),
                elsewhere && !places.ContainsKey(a.Id)) { Places = assetPlaces };
        }).ToList();
    }

    /// <summary>Narrow to a kind and/or a search term, optionally to the
    /// unused assets only.</summary>
    public static IReadOnlyList<AssetLibraryItem> Filter(
        IEnumerable<AssetLibraryItem> items, AssetKind? kind, string? search, bool unusedOnly = false) =>
        items.Where(i => (kind == null || i.Asset.Kind == kind)
            && (string.IsNullOrWhiteSpace(search) || i.Name.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase))
            && (!unusedOnly || i.IsUnused)).ToList();

    /// <summary>Order for a browser list of assets; any other sort keeps the
    /// list in its own order.</summary>
    public static IReadOnlyList<AssetLibraryItem> Sort(
        IEnumerable<AssetLibraryItem> items, AssetSort sort) => sort switch
        {
            AssetSort.Name => items.OrderBy(i => i.Name, StringComparer.CurrentCultureIgnoreCase).ToList(),
            AssetSort.Kind => items.OrderBy(i => i.Asset.Kind).ThenBy(i => i.Name, StringComparer.CurrentCultureIgnoreCase).ToList(),
            AssetSort.Size => items.OrderByDescending(i => i.Asset.Size).ToList(),
            AssetSort.Uses => items.OrderByDescending(i => i.Locations.Count + (i.ReferencedElsewhere ? 1 : 0)).ToList(),
            _ => items.ToList(),
        };

    /// <summary>Remove the pictures, videos and sounds nothing uses; one
    /// undoable step, or null when every such asset is used.</summary>
    public static IModelCommand? RemoveUnused(Project project)
    {
        // Only pictures, videos and sounds are removed. Unused assets of any other kind stay.
        var unused = Items(project).Where(i => i.IsUnused && i.Asset.Kind is AssetKind.Image or AssetKind.Video or AssetKind.Audio)
            .Select(i => i.Asset).ToList();
        if (unused.Count == 0) return null;
        // All removals form one composite, so a single undo restores every removed asset.
        return new CompositeCommand(
            unused.Count == 1 ? "Remove " + unused[0].OriginalName : $"Remove {unused.Count} Unused Media Files",
            unused.Select(a => (IModelCommand)new RemoveItemCommand<Asset>(project.Assets, a, "Remove unused media")));
    }

    /// <summary>Rename the asset; the name is what the course calls the file,
    /// the extension kept. Null at no change.</summary>
    public static IModelCommand? Rename(Asset asset, string? name)
    {
        ArgumentNullException.ThrowIfNull(asset);
        string? next = name?.Trim();
        // A blank name, or one equal to the current name after trimming, yields no command.
        if (string.IsNullOrEmpty(next) || next == asset.OriginalName)
            return null;
        // An extension is appended only when the typed name has none. Renaming "clip.mp4" to
        // "Intro" gives "Intro.mp4", while a typed extension is kept as typed.
        if (Path.GetExtension(next).Length == 0)
            next += Path.GetExtension(asset.OriginalName);
        return SetPropertyCommand.Create(asset, nameof(Asset.OriginalName), next, "Rename Media");
    }

    /// <summary>The name the asset goes by when exported: the original name
    /// where there is one, with its characters that are no file names replaced
    /// by underscores, and the stored name's extension.</summary>
    public static string ExportFileName(Asset asset)
    {
        ArgumentNullException.ThrowIfNull(asset);
        string original = asset.OriginalName.Length > 0 ? asset.OriginalName : asset.FileName;
        // The extension comes from the stored file, since that is the format actually written, and
        // falls back to the original name's extension.
        string extension = Path.GetExtension(asset.FileName);
        if (extension.Length == 0) extension = Path.GetExtension(original);
        char[] invalid = Path.GetInvalidFileNameChars();
        // Characters invalid in file names are replaced before the extension is stripped. Trailing
        // dots and spaces are then trimmed. If nothing is left, a name for the kind is used
        // instead.
        string cleaned = Path.GetFileNameWithoutExtension(new string(original
            .Select(c => Array.IndexOf(invalid, c) >= 0 ? '_' : c).ToArray())).Trim().TrimEnd('.');
        if (cleaned.Length == 0) cleaned = asset.Kind switch
        {
            AssetKind.Image => "picture",
            AssetKind.Video => "video",
            AssetKind.Audio => "audio",
            _ => "file",
        };
        return cleaned + extension;
    }

    /// <summary>Export the asset's file to the named file.</summary>
    public static void Export(IAssetStore store, Asset asset, string destination)
    {
        ArgumentNullException.ThrowIfNull(store);
        ArgumentNullException.ThrowIfNull(asset);
        if (!store.Exists(asset))
            throw new FileNotFoundException("The file of " + (asset.OriginalName.Length > 0 ? asset.OriginalName : asset.FileName) + " is missing.");
        string full = Path.GetFullPath(destination);
        // The comparison ignores case. When exporting onto the store's own file, it returns
        // without copying, so the source is never truncated by creating the destination.
        if (string.Equals(full, Path.GetFullPath(store.GetFilePath(asset)), StringComparison.OrdinalIgnoreCase))
            return;
        Directory.CreateDirectory(Path.GetDirectoryName(full)!);
        // Copy aside first, so an error in the middle leaves the destination untouched.
        string temp = full + ".cf-export";
        using (Stream source = store.OpenRead(asset))
        using (FileStream to = File.Create(temp))
            source.CopyTo(to);
        // The move replaces any existing file at the destination only once the copy has completed.
        File.Move(temp, full, overwrite: true);
    }

    /// <summary>A new object for the asset, as placing it on a slide makes:
    /// a picture sized to fit within 60 % of the slide, a video given the
    /// picture's proportions, each keeping the picture's aspect ratio; its
    /// alternative text from the asset's name. Null for a kind of asset no
    /// object holds.</summary>
    public static SlideObject? CreateObject(Project project, Asset asset, IEnumerable<SlideObject> existing)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(asset);
        string title = Path.GetFileNameWithoutExtension(asset.OriginalName.Length > 0 ? asset.OriginalName : asset.FileName);
        // The name is made unique among the given objects, starting from the file name without its
        // extension.
        string name = ObjectKinds.NextName(title, existing);
        switch (asset.Kind)
        {
            case AssetKind.Image:
                var image = new ImageObject
                {
                    Name = name,
                    AssetId = asset.Id,
                    Fit = MediaFit.Contain,
                    Width = 320,
                    Height = 240,
                };
                if (asset.PixelWidth > 0 && asset.PixelHeight > 0)
                {
                    // The scale is capped at 1, so a small picture is never enlarged. Example: on
                    // a 960×540 slide, a 2000×1000 picture gets min(576/2000, 324/1000) = 0.288
                    // and is placed at 576×288.
                    double scale = Math.Min(1,
                        Math.Min(project.SlideWidth * 0.6 / asset.PixelWidth, project.SlideHeight * 0.6 / asset.PixelHeight));
                    // Both sides are rounded and kept at least 1, so a very thin picture still
                    // gets a visible object.
                    image.Width = Math.Max(1, Math.Round(asset.PixelWidth * scale));
                    image.Height = Math.Max(1, Math.Round(asset.PixelHeight * scale));
                    // The ratio is rounded to four decimals. For example, 1920×1080 gives 1.7778.
                    image.AspectRatio = Math.Round((double)asset.PixelWidth / asset.PixelHeight, 4);
                }
                image.Accessibility.AltText = title;
                return image;
            case AssetKind.Video:
                var video = new VideoObject
                {
                    Name = name,
                    AssetId = asset.Id,
                    Width = 640,
                    Height = 360,
                };
                if (asset.PixelWidth > 0 && asset.PixelHeight > 0)
                {
                    // The width stays 640 and only the height follows the picture. For example,
                    // 1920×1080 gives a height of 360.
                    video.Height = Math.Round(video.Width * asset.PixelHeight / asset.PixelWidth);
                    video.AspectRatio = Math.Round((double)asset.PixelWidth / asset.PixelHeight, 4);
                }
                video.Accessibility.AltText = title;
                return video;
            case AssetKind.Audio:
                return new AudioObject
                {
                    Name = name,
                    AssetId = asset.Id,
                    Width = 300,
                    Height = 40,
                    AutoPlay = false,
                    Accessibility = { AltText = title },
                };
            default:
                return null;
        }
    }

    /// <summary>
    /// Counts non-overlapping ordinal occurrences. The search resumes after each match.
    /// </summary>
    private static int Count(string text, string value)
    {
        int count = 0, at = text.IndexOf(value, StringComparison.Ordinal);
        while (at >= 0) { count++; at = text.IndexOf(value, at + value.Length, StringComparison.Ordinal); }
        return count;
    }
}
