/*
 * Draws a hotspot question and exposes the same geometry through static helpers, so other code can
 * find where each part lands. The measure and paint passes both go through Picture, which places
 * the picture box under the height DragDropVisual gives the prompt, so the measured height and the
 * painted layout agree. RegionRect maps a region's 0–1 coordinates into that box, and OutlineOf
 * maps polygon points, also 0–1, into the region's rect. An over-slide question has no prompt and
 * no picture; its box is the whole object, drawn as a dashed outline.
 */
using System.Windows;
using System.Windows.Media;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;

namespace NortaRo.Wpf.Rendering;

/// <summary>
/// Draws a "click the hotspots" question for the static renderer: the prompt, the picture, and every
/// region on it — correct ones in green, wrong ones in red, each with its label. An over-slide check
/// draws only its outline.
/// </summary>
public sealed class HotspotVisual : FrameworkElement
{
    private static readonly Typeface s_face = new("Segoe UI");
    /// <summary>
    /// Frozen once and shared by every instance; the per-region brushes in OnRender are built on
    /// each pass because their colour depends on the region.
    /// </summary>
    private static readonly Brush s_blank = Frozen(Color.FromRgb(0xE2, 0xE8, 0xF0));
    private static readonly Brush s_overFill = Frozen(Color.FromArgb(0x10, 0x25, 0x63, 0xEB));
    private static readonly Pen s_overPen = FrozenPen(Color.FromRgb(0x25, 0x63, 0xEB));
    private static readonly Color s_good = Color.FromRgb(0x16, 0xA3, 0x4A);
    private static readonly Color s_bad = Color.FromRgb(0xDC, 0x26, 0x26);

    private readonly QuizQuestionObject _q;
    private readonly ImageSource? _image;
    /// <summary>
    /// The picture's pixel size from PictureSize; (0, 0) means there is no usable asset, which
    /// OnRender paints as a rounded blank placeholder.
    /// </summary>
    private readonly (double W, double H) _size;
    private readonly Theme? _theme;

    public HotspotVisual(QuizQuestionObject q, ImageSource? image,
        (double W, double H) pictureSize, Theme? theme = null)
    {
        _q = q; _image = image; _size = pictureSize; _theme = theme;
        SnapsToDevicePixels = true;
    }

    public static (double W, double H) PictureSize(QuizQuestionObject q, Project? project)
    {
        string? id = q.Spec?.ImageAssetId;
        var asset = id is null ? null : project?.FindAsset(id);
        // A missing spec, image id, project or asset, or a zero dimension, all give (0, 0).
        return asset is { PixelWidth: > 0, PixelHeight: > 0 }
            ? (asset.PixelWidth, asset.PixelHeight)
            : (0, 0);
    }

    /// <summary>The picture's box inside the question, below the prompt.</summary>
    public static Rect Picture(QuizQuestionObject q, double objectWidth, (double W, double H) size, Theme? theme = null)
    {
        // A check over the whole slide fills the question from its top-left, at its full height.
        if (q.Spec is { OverSlide: true })
        {
            // At least 1 high, so a zero-height question still gives a non-empty box to scale
            // regions into.
            return new Rect(0, 0, objectWidth, Math.Max(1, q.Height));
        }

        var b = HotspotAreaEdit.Picture(objectWidth, DragDropVisual.PromptHeight(q, objectWidth, theme), size.W, size.H);
        return new Rect(b.X, b.Y, b.Width, b.Height);
    }

    /// <summary>The drawn rect of region <paramref name="index"/> — its normalised geometry inside the
    /// picture box. <c>null</c> when the question has no spec or the region is out of range.</summary>
    public static Rect? RegionRect(QuizQuestionObject q, double objectWidth, (double W, double H) size, int index, Theme? theme = null)
    {
        var spec = q.Spec;
        if (spec is null || index < 0 || index >= spec.Regions.Count)
        {
            return null;
        }
        Rect p = Picture(q, objectWidth, size, theme);
        HotspotRegion r = spec.Regions[index];
        return new Rect(p.X + r.X * p.Width, p.Y + r.Y * p.Height, r.Width * p.Width, r.Height * p.Height);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        // An unbounded width falls back to 600. A normal question adds 16 below the picture; an
        // over-slide one adds nothing.
        double w = double.IsInfinity(availableSize.Width) ? 600 : availableSize.Width;
        return new Size(w, Picture(_q, w, _size, _theme).Bottom + (_q.Spec?.OverSlide == true ? 0 : 16));
    }

    protected override void OnRender(DrawingContext dc)
    {
        // A normal question is skipped below 32 wide, but an over-slide one only at zero width.
        if (ActualWidth <= (_q.Spec?.OverSlide == true ? 0 : 32))
        {
            return;
        }

        bool overSlide = _q.Spec?.OverSlide == true;
        double dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;
        if (!overSlide)
        {
            DragDropVisual.DrawPrompt(dc, _q, ActualWidth, _theme, dpi);
        }

        Rect p = Picture(_q, ActualWidth, _size, _theme);
        // An over-slide check draws an outline instead of the picture.
        if (overSlide)
        {
            dc.DrawRectangle(s_overFill, s_overPen, p);
        }
        else if (_size.W > 0 && _image is not null)
        {
            dc.DrawImage(_image, p);
        }
        else
        {
            // With a known size but no image the box keeps square corners; with no size it gets
            // corners of radius 8.
            dc.DrawRoundedRectangle(s_blank, null, p, _size.W > 0 ? 0 : 8, _size.W > 0 ? 0 : 8);
        }

        var spec = _q.Spec;
        if (spec is null)
        {
            return;
        }

        // Regions and labels that reach past the picture are cut at its edge; the matching Pop
        // follows the loop.
        dc.PushClip(new System.Windows.Media.RectangleGeometry(p));
        for (int i = 0; i < spec.Regions.Count; i++)
        {
            HotspotRegion r = spec.Regions[i];
            // This cannot be null here, because the spec is non-null and i is within Regions.
            Rect box = RegionRect(_q, ActualWidth, _size, i, _theme)!.Value;
            Color col = r.IsCorrect ? s_good : s_bad;
            var fill = new SolidColorBrush(Color.FromArgb(0x38, col.R, col.G, col.B));
            var pen = new Pen(new SolidColorBrush(col), 2);

            // A polygon of three or more points wins over Shape; otherwise the shape picks ellipse
            // or rectangle inside the same box.
            if (OutlineOf(r, box) is { } outline)
            {
                dc.DrawGeometry(fill, pen, outline);
            }
            else if (r.Shape == HotspotShape.Ellipse)
            {
                dc.DrawEllipse(fill, pen,
                    new Point(box.X + box.Width / 2, box.Y + box.Height / 2), box.Width / 2, box.Height / 2);
            }
            else
            {
                dc.DrawRectangle(fill, pen, box);
            }

            // The region's label, one line, cut at the region's width.
            var prompt = new FormattedText((r.IsCorrect ? "✓ " : "✗ ") + r.Label,
                System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                s_face, 13, pen.Brush, dpi)
            {
                MaxTextWidth = Math.Max(1, box.Width - 6),
                MaxLineCount = 1,
                Trimming = TextTrimming.CharacterEllipsis,
            };

            // A white backing keeps the label readable on any picture.
            dc.DrawRectangle(Brushes.White, null,
                new Rect(box.X + 3, box.Y + 3, prompt.Width + 4, prompt.Height));
            // The text sits 2 right of its white backing, which is 4 wider than the text, so it
            // has 2 spare on each side.
            dc.DrawText(prompt, new Point(box.X + 5, box.Y + 3));
        }
        dc.Pop();
    }

    /// <summary>
    /// Each point is scaled into box, so with box (60, 90, 100, 20) the point (0.5, 1) lands at
    /// (110, 110). The figure is closed and filled. Fewer than three points, or none, give null,
    /// and the caller then falls back to Shape.
    /// </summary>
    public static Geometry? OutlineOf(HotspotRegion region, Rect box)
    {
        if (region.Polygon is not { Count: >= 3 } pts)
        {
            return null;
        }
        var geo = new StreamGeometry();
        using (var ctx = geo.Open())
        {
            ctx.BeginFigure(new Point(box.X + pts[0].X * box.Width, box.Y + pts[0].Y * box.Height), true, true);
            for (int i = 1; i < pts.Count; i++)
            {
                ctx.LineTo(new Point(box.X + pts[i].X * box.Width, box.Y + pts[i].Y * box.Height), true, true);
            }
        }
        geo.Freeze();
        return geo;
    }

    private static Pen FrozenPen(Color c)
    {
        // A 1-pixel dashed pen, used here for the over-slide outline.
        var p = new Pen(new SolidColorBrush(c), 1) { DashStyle = DashStyles.Dash };
        p.Freeze();
        return p;
    }

    private static Brush Frozen(Color c)
    {
        var b = new SolidColorBrush(c);
        b.Freeze();
        return b;
    }
}
