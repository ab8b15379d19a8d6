using NortaRo.Core.Export;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;
using NortaRo.Wpf.Rendering;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace NortaRo.Wpf.Export;

/// <summary>
/// Renders one or more slide objects as they appear on the slide into a picture
/// of their own bounding box (another pixel-perfect adapter over
/// <see cref="SlideRenderer"/>).
/// </summary>
/// <remarks>
/// Like <see cref="SlideImageExporter"/> this lives in Wpf (renderer-parity) and
/// lets rendering exceptions through for the caller to handle. The objects are rendered onto
/// a transparent background at slide scale, grouped objects keeping their
/// relative positions.
/// </remarks>
public static class ObjectPictureRenderer
{
    /// <summary>PNG bytes plus the slide-space bounds they depict; <c>null</c> for empty/degenerate input.</summary>
    /// <remarks>
    /// <para>
    /// The bitmap is always produced at <b>96 DPI</b>:
    /// <paramref name="scale"/> multiplies into pixel geometry, not into DPI, so the pixel size stays
    /// consistent with what is actually rendered even if <paramref name="scale"/> goes fractional.
    /// </para>
    /// <para>
    /// The surface is clipped to its bounds, so any overspill of an object past its stated geometry is
    /// cut off rather than drawn off-canvas.
    /// </para>
    /// </remarks>
    /// <remarks>
    /// The slide-geometry floors below (<c>width &lt; 1 || height &lt; 1</c>) are about <b>authored slide
    /// space</b>, not device pixels, so they are independent of <paramref name="scale"/> and need no change
    /// at a fractional scale.
    /// </remarks>
    public static (byte[] Png, Rect Bounds, int Width, int Height)? Render(
        Project project,
        Slide? sourceSlide,
        IReadOnlyList<SlideObject> objects,
        Func<Asset, string?> assetPath,
        double scale = 2.0)
    {
        if (objects.Count == 0)
            return null;

        double minX = objects.Min(o => o.X), minY = objects.Min(o => o.Y);
        // Negative widths and heights count as zero, so a flipped or empty object cannot shrink
        // the bounds.
        double maxX = objects.Max(o => o.X + Math.Max(0.0, o.Width)), maxY = objects.Max(o => o.Y + Math.Max(0.0, o.Height));
        // A selection that is less than one slide unit wide or tall yields null rather than an
        // empty picture.
        if (maxX - minX < 1 || maxY - minY < 1)
            return null;

        var bounds = new Rect(minX, minY, maxX - minX, maxY - minY);
        var work = Slide.CreateFixed("picture");
        work.Background = "transparent";
        // Clones are added rather than the originals, so the source slide's objects are not
        // reparented or changed.
        foreach (var clone in ModelCloner.CloneObjects(objects))
            work.BaseLayer.Objects.Add(clone);

        // The picture depicts what the audience sees, so resolve the theme the viewer
        // resolves, from the source slide when there is one.
        var theme = ThemeView.ForSlide(project, sourceSlide ?? work);
        var overlay = SlideRenderer.Render(work, new RenderContext
        {
            Project = project,
            AssetPath = assetPath,
            ShowContainerOutlines = false,
            GhostHiddenObjects = false, // bounded to the geometry; hidden objects stay out of it
            Theme = theme,
        });
        overlay.Background = Brushes.Transparent;
        // The slide canvas itself is left unclipped; the surface below crops it to the bounds.
        overlay.ClipToBounds = false;

        // Rounding up and flooring at 1 keep the full bounds in the picture at a fractional scale.
        // For example, a width of 100.3 at scale 2 gives 201 pixels.
        int widthPx = (int)Math.Max(1.0, Math.Ceiling(bounds.Width * scale));
        int heightPx = (int)Math.Max(1.0, Math.Ceiling(bounds.Height * scale));
        // The translate is applied before the scale, so the bounds' top-left lands at pixel (0,0).
        overlay.RenderTransform = new TransformGroup
        {
            Children =
            {
                new TranslateTransform(-bounds.X, -bounds.Y),
                new ScaleTransform(scale, scale),
            },
        };
        // A fresh Canvas is the RenderTargetBitmap target.
        var surface = new Canvas { Width = widthPx, Height = heightPx, ClipToBounds = true, Background = Brushes.Transparent };
        surface.Children.Add(overlay);
        // Measure, Arrange and UpdateLayout are called because a Canvas that is never displayed
        // has no layout until these calls run. Without them, RenderTargetBitmap would capture
        // nothing.
        surface.Measure(new Size(widthPx, heightPx));
        surface.Arrange(new Rect(0, 0, widthPx, heightPx));
        surface.UpdateLayout();

        var bitmap = new RenderTargetBitmap(widthPx, heightPx, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(surface);
        bitmap.Freeze();
        return (SlideImageExporter.Encode(bitmap, ImageFormat.Png), bounds, widthPx, heightPx);
    }
}
