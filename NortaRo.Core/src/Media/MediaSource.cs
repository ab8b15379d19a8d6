using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Core.Media;

/// <summary>Where a media object's file is, wherever it is used.</summary>
public static class MediaSource
{
    /// <returns>
    /// The file's path, or null if the object points at no file of the project or the file
    /// is missing from the store.
    /// </returns>
    public static string? ResolvePath(Project project, IAssetStore assets, MediaObject media)
    {
        Asset? asset = media.AssetId is { } id ? project.FindAsset(id) : null;
        // An asset entry whose file is missing from the store gives null, the same as no asset at
        // all.
        return asset != null && assets.Exists(asset) ? assets.GetFilePath(asset) : null;
    }
}
