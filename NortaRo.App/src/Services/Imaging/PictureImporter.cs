using NortaRo.Core;
using NortaRo.Core.Media.Imaging;
using NortaRo.Core.Model;
using System.IO;
using Serilog;
using System.Windows.Media.Imaging;

namespace NortaRo.App.Services.Imaging;

/// <summary>One picture that was brought into the project.</summary>
/// <param name="Message">What the import did to the picture; null when it came in as it was.</param>
public sealed record ImportedPicture(Asset Asset, string? Message);

/// <summary>
/// Brings any picture into the project, whatever its encoding.
/// </summary>
public static class PictureImporter
{
    /// <summary>The filter for an "open picture" dialog.</summary>
    public static string DialogFilter(bool includeSvg, bool withAllFiles = true)
    {
        // Camera RAW patterns come from the sniffer so the dialog lists the same extensions it
        // recognizes.
        var raw = string.Join(";", ImageFormatSniffer.RawExtensions.Select(e => "*" + e));
        return
            "Pictures|" + ImageFormatSniffer.DialogPattern(includeSvg) + "|" +
            "Photos (JPEG, HEIC, AVIF, WebP, camera RAW)|*.jpg;*.jpeg;*.heic;*.heif;*.avif;*.webp;" + raw + "|" +
            "Graphics (PNG, GIF, BMP, TIFF, PSD, TGA, ICO, EMF, WMF" + (includeSvg ? ", SVG" : string.Empty) + ")|" +
            "*.png;*.gif;*.bmp;*.dib;*.tif;*.tiff;*.psd;*.psb;*.tga;*.ico;*.emf;*.wmf" + (includeSvg ? ";*.svg" : string.Empty) +
            (withAllFiles ? "|All files|*.*" : string.Empty);
    }

    /// <summary>
    /// Builds a 360° picture's editor preview in the background, so it is ready when the editor
    /// asks for it. Pictures that are not equirectangular or are no wider than the preview are skipped.
    /// </summary>
    public static void WarmPanoramaPreview(ProjectDocument document, Asset asset, ImagingServices? services = null)
    {
        // The width check uses the service's preview width, so a picture no wider than that gains
        // nothing from a smaller preview.
        var panoramas = (services ?? ImagingServices.Current).Panoramas;
        if (!ImageSizing.IsEquirectangular(asset.PixelWidth, asset.PixelHeight) ||
            asset.PixelWidth <= panoramas.Options.PreviewWidth)
            return;
        // The path is resolved on the calling thread, before the background job reads it.
        var path = document.Assets.GetFilePath(asset);
        _ = Task.Run(() =>
        {
            try
            {
                panoramas.GetEditorPreview(path);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // The picture is already in the project, so nothing is lost except the head start.
                Log.Warning(ex, "360° preview of {File} failed", path);
            }
        });
    }

    /// <summary>Whether the file is a picture the importer takes: a known picture extension, or
    /// a file WPF's own decoder reads.</summary>
    public static bool IsPicture(string? path) =>
        path is not null && (ImageFormatSniffer.IsImportExtension(path) || File.Exists(path) && WpfCanDecode(path));

    /// <summary>
    /// Brings a picture into the project: converted where the import plan asks (a format browsers
    /// don't show, a turned or oversized photo), otherwise the file as it is.
    /// <paramref name="choosePage"/> picks the frame of a file with several (it gets their count).
    /// </summary>
    public static ImportedPicture Import(ProjectDocument document, string path, ImageImportPurpose purpose,
        Func<int, int?>? choosePage = null, ImagingServices? services = null)
    {
        services ??= ImagingServices.Current;
        // Probe answers null for a file it does not recognise as a picture.
        var info = services.Processor.Probe(path) ?? throw new ImageRejectedException("The file is not a picture.");
        var frame = info.FrameCount > 1 ? choosePage?.Invoke(info.FrameCount) ?? 0 : 0;
        var plan = ImageImportPlanner.Plan(info, purpose, services.Settings.ToImportSettings(), frame: frame);
        if (!plan.Convert || plan.Encode is not { } encode)
            return new ImportedPicture(AssetImport.ImportRaw(document, path), null);
        // The converted file keeps the picture's own name, in a folder of its own that is removed
        // once the copy is in the project.
        var dir = Path.Combine(Path.GetTempPath(), "NortaRo", "import-" + Guid.NewGuid().ToString("N"));
        var target = Path.Combine(dir, Path.GetFileNameWithoutExtension(path) + ImageFormatSniffer.Extension(encode.Format));
        try
        {
            Directory.CreateDirectory(dir);
            services.Processor.Convert(path, target, encode);
            return new ImportedPicture(AssetImport.ImportRaw(document, target), "Picture " + string.Join(", ", plan.Reasons) + ".");
        }
        finally
        {
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// Whether WPF's own decoder can read a frame of the file.
    /// </summary>
    private static bool WpfCanDecode(string path)
    {
        try
        {
            using var stream = File.OpenRead(path);
            // DelayCreation reads only the header, so a large picture is not fully decoded just to
            // see whether it can be read.
            var frame = BitmapFrame.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
            return frame.PixelWidth > 0;
        }
        catch (Exception ex) when (ex is NotSupportedException or System.IO.FileFormatException or IOException
                                       or ArgumentException or InvalidOperationException or System.Runtime.InteropServices.COMException)
        {
            return false;
        }
    }
}
