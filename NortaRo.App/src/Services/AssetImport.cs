using System.Windows.Media.Imaging;
using NortaRo.App.Services.Imaging;
using NortaRo.Core;
using NortaRo.Core.Media;
using NortaRo.Core.Media.Imaging;
using NortaRo.Core.Model;

namespace NortaRo.App.Services;

/// <summary>
/// Brings an image on disk into the package and reports what the editor needs: the
/// asset to reference, and its decoded pixel size — before any aspect adjustment, so "original
/// size" is the real size. SVGs report no pixel size here.
/// </summary>
public static class AssetImport
{
    /// <summary>Imports a file: pictures through the picture import pipeline, anything else
    /// verbatim.</summary>
    public static Asset Import(ProjectDocument document, string path)
    {
        // Pictures go through the import pipeline; non-picture assets
        // (audio, video, packages) stay verbatim.
        if (PictureImporter.IsPicture(path))
            return PictureImporter.Import(document, path, ImageImportPurpose.Generic).Asset;
        // Anything the picture importer does not claim is stored as-is.
        return ImportRaw(document, path);
    }

    /// <summary>The verbatim import: the file added as-is, and its pixel size when it decodes.</summary>
    public static Asset ImportRaw(ProjectDocument document, string path)
    {
        // The file is in the package before any decoding, so a file that fails to decode is still
        // imported.
        var asset = document.Assets.Import(path);
        // Only raster images get a pixel size; SVG has no intrinsic pixel grid here, and non-image
        // assets return unchanged.
        if (asset.Kind != AssetKind.Image || asset.ContentType == "image/svg+xml")
            return asset;
        try
        {
            // The size is read from the packaged copy, not the source path, so it describes
            // exactly what the asset references.
            using var stream = File.OpenRead(document.Assets.GetFilePath(asset));
            // DelayCreation avoids decoding the pixels; PixelWidth and PixelHeight come from the
            // frame's header, which is all that is read before the stream is disposed.
            var frame = BitmapFrame.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
            asset.PixelWidth = frame.PixelWidth;
            asset.PixelHeight = frame.PixelHeight;
        }
        catch (Exception ex) when (ex is NotSupportedException or System.IO.FileFormatException or IOException or ArgumentException or InvalidOperationException)
        {
            // A decode failure leaves the asset without a pixel size; the imported asset is
            // still returned.
        }
        // The pixel size stays unset when the image could not be decoded.
        return asset;
    }
}
