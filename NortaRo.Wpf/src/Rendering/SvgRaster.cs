/*
 * Rasterizes an SVG file to a frozen WPF bitmap, returning null for unreadable or unrenderable
 * input. The markup passes through SvgSanitizer first, is drawn by the Svg library into a
 * System.Drawing bitmap, and reaches WPF as an in-memory PNG.
 */
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NortaRo.Core.Media;
using Svg;

namespace NortaRo.Wpf.Rendering;

public static class SvgRaster
{
    public const int MaxSide = 1600;

    public static BitmapSource? Render(string path, int maxSide = MaxSide)
    {
        try
        {
            var info = SvgSanitizer.Sanitize(File.ReadAllText(path));
            // The longer side is fitted to maxSide but never enlarged more than 4x: a 200×100
            // image with maxSide 1600 gets scale 4 and renders at 800×400.
            double scale = Math.Min(4, maxSide / Math.Max(info.Width, info.Height));
            int w = Math.Clamp((int)Math.Round(info.Width * scale), 1, maxSide);
            int h = Math.Clamp((int)Math.Round(info.Height * scale), 1, maxSide);
            var doc = SvgDocument.FromSvg<SvgDocument>(info.Svg);
            if (doc is null) return null;
            using var bmp = doc.Draw(w, h);
            if (bmp is null) return null;
            using var ms = new MemoryStream();
            bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            ms.Position = 0;
            var img = new BitmapImage();
            img.BeginInit();
            // OnLoad decodes during EndInit, so the memory stream can be disposed on return;
            // Freeze then lets the bitmap be used from other threads.
            img.CacheOption = BitmapCacheOption.OnLoad;
            img.StreamSource = ms;
            img.EndInit();
            img.Freeze();
            return img;
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException
            or UnauthorizedAccessException or ArgumentException
            or InvalidOperationException or System.Xml.XmlException
            or NotSupportedException or System.Runtime.InteropServices.ExternalException
            or OutOfMemoryException)
        { return null; }
    }
}
