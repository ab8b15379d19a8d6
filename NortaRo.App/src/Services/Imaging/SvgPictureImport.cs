using NortaRo.Core.IO;
using NortaRo.Core.Media;
using NortaRo.Core.Model;
using System.Text;
using System.IO;

namespace NortaRo.App.Services.Imaging;

/// <summary>The result of taking a vector graphic into the project.</summary>
public sealed record SvgImportResult(Asset Asset, ImageObject Image, IReadOnlyList<string> Removed);

/// <summary>
/// Takes a vector graphic into the project as vector.
///
/// The file is scrubbed first by <see cref="SvgSanitizer"/>. The size is taken from the sanitized
/// document rather than from WPF's measurement, so the slide holds the graphic's own geometry.
/// </summary>
public static class SvgPictureImport
{
    /// <summary>
    /// The limit is 10,000,000 bytes on disk; a missing file throws rather than returning false.
    /// </summary>
    public static bool IsTooLarge(string path) => new FileInfo(path).Length > 10_000_000L;

    public static SvgImportResult Import(IAssetStore assets, string path, double slideWidth, double slideHeight, bool responsive)
    {
        // Sanitizing happens before anything is written into the project, and the width, height
        // and removed parts all come from it.
        var info = SvgSanitizer.Sanitize(File.ReadAllText(path));

        /*
         * The scrubbed markup, not the user's original file, is what goes through the asset
         * pipeline.
         */
        var temp = Path.Combine(Path.GetTempPath(), "NortaRo", "svg-" + Guid.NewGuid().ToString("N"));
        // A fresh GUID-named folder keeps the original file name for the asset without clashing
        // with other imports.
        Directory.CreateDirectory(temp);
        Asset asset;
        try
        {
            var scrubbed = Path.Combine(temp, Path.GetFileName(path));
            File.WriteAllText(scrubbed, info.Svg, new UTF8Encoding(false));
            asset = assets.Import(scrubbed);
        }
        finally
        {
            try
            {
                // The store is expected to have made its own copy by now, because the folder and
                // the scrubbed file are deleted whether or not the import worked.
                Directory.Delete(temp, true);
            }
            catch (IOException)
            {
                // a leftover in the temp folder is harmless
            }
        }

        // The rounded size of the sanitized document, not a WPF measurement, becomes the asset's
        // pixel size.
        asset.PixelWidth = (int)Math.Round(info.Width);
        asset.PixelHeight = (int)Math.Round(info.Height);
        var name = Path.GetFileNameWithoutExtension(path);
        return new SvgImportResult(asset, CreateImage(name, asset, info.Width, info.Height, slideWidth, slideHeight, responsive), info.Removed);
    }

    public static ImageObject CreateImage(string name, Asset asset, double width, double height, double slideWidth, double slideHeight, bool responsive)
    {
        var image = new ImageObject
        {
            Name = name,
            AssetId = asset.Id,
            Fit = MediaFit.Contain,
        };
        /*
         * The graphic is shrunk to at most 60% of the slide, never enlarged.
         */
        var fit = Math.Min(1d, Math.Min(slideWidth * 0.6 / width, slideHeight * 0.6 / height));
        // A zero or negative slide size would give a non-positive factor, so the graphic falls
        // back to its own size. For a 2000×1000 graphic on a 1280×720 slide the factor is min(1,
        // 768/2000, 432/1000) = 0.384, giving 768×384.
        if (fit <= 0) fit = 1;
        image.Width = Math.Round(width * fit);
        image.Height = Math.Round(height * fit);
        if (responsive)
            image.AspectRatio = Math.Round(width / height, 4);
        image.Accessibility.AltText = name;
        return image;
    }
}
