using System.Globalization;

namespace NortaRo.Core.Media.Editing;

/// <summary>
/// One cinematic zoom: over <paramref name="Start"/>-<paramref name="End"/> (seconds
/// of the source) the square window with top-left corner (<paramref name="X"/>,
/// <paramref name="Y"/>) and side <paramref name="Width"/>, fractions of the source,
/// is enlarged to fill the frame, <see cref="Zoom"/> times; the edges ease over
/// <see cref="ZoomPan.EaseSeconds"/>, and away from every region the edit plays
/// unchanged, at 100%.
/// </summary>
public sealed record ZoomRegion(double Start, double End, double X, double Y, double Width)
{
    /// <summary>
    /// A region centred where asked for, pulled away from the borders far enough
    /// that the visible frame, <c>1/zoom</c> of each side, stays on the picture.
    /// </summary>
    public static ZoomRegion Around(double start, double end, double centreX, double centreY, double zoom)
    {
        // A non-finite zoom falls back to 2×; zoom 4 gives a side of 0.25.
        var width = 1.0 / Math.Clamp(double.IsFinite(zoom) ? zoom : 2.0, ZoomPan.MinZoom, ZoomPan.MaxZoom);
        return new(start, end,
                   Math.Clamp(centreX - width / 2, 0, 1 - width),
                   Math.Clamp(centreY - width / 2, 0, 1 - width), width);
    }

    /// <summary>The enlargement the region shows in between its edges.</summary>
    public double Zoom => Width > 0 ? 1.0 / Width : 1.0;
    /// <summary>
    /// Windows are square in source fractions, so Width serves both axes.
    /// </summary>
    public double CentreX => X + Width / 2;
    public double CentreY => Y + Width / 2;
}

/// <summary>
/// Pan and zoom over an edited result, in positions of the source. The
/// preview and the export compute the same window, so the preview shows what
/// the product file will.
/// </summary>
public static class ZoomPan
{
    public const double MinZoom = 1.1;
    public const double MaxZoom = 5.0;

    /// <summary>Over how long the picture eases into and out of a zoom.</summary>
    public const double EaseSeconds = 0.5;

    /// <summary>The shortest zoom kept; anything briefer is a slip of the mouse.</summary>
    public const double MinLength = 0.3;

    /// <summary>
    /// The usable zooms: finite, ordered, each starting no earlier than the
    /// previous one ends and at least <see cref="MinLength"/> seconds long.
    /// The zoom is clamped too, so a value a file was written with outside the
    /// range cannot break the picture.
    /// </summary>
    public static IReadOnlyList<ZoomRegion> Normalize(IEnumerable<ZoomRegion> regions)
    {
        var accepted = new List<ZoomRegion>();

        // Regions with any non-finite field are dropped before ordering, since NaN would break the
        // sort and every clamp.
        foreach (var r in regions.Where(r => r != null && double.IsFinite(r.Start) && double.IsFinite(r.End)
                                                        && double.IsFinite(r.X) && double.IsFinite(r.Y) && double.IsFinite(r.Width))
                                 .OrderBy(r => r.Start))
        {
            // The side is held to 1/5-1/1.1, that is 0.2 to about 0.909.
            var width = Math.Clamp(r.Width, 1.0 / MaxZoom, 1.0 / MinZoom);
            // An overlapping region is trimmed to start where the previous accepted one ends, then
            // dropped if under 0.3 s remains.
            var start = Math.Max(Math.Max(0, r.Start), accepted.Count > 0 ? accepted[^1].End : 0);
            if (r.End - start < MinLength) continue;

            accepted.Add(new ZoomRegion(start, r.End,
                Math.Clamp(r.X, 0, 1 - width), Math.Clamp(r.Y, 0, 1 - width), width));
        }

        return accepted;
    }

    /// <summary>
    /// How much a zoom is applied at the instant: its ease-in, its full strength
    /// in between, its ease-out.
    /// </summary>
    public static double Amount(ZoomRegion r, double t)
    {
        // A region shorter than 1 s eases over half its length, so it never sits at full strength.
        var ease = Math.Min(EaseSeconds, (r.End - r.Start) / 2);
        if (ease <= 0) return 0;
        return Math.Clamp(Math.Min((t - r.Start) / ease, (r.End - t) / ease), 0, 1);
    }

    /// <summary>
    /// The visible window at an instant as fractions of the source - its top
    /// left corner and its extent - composed from every zoom, each weighted by
    /// how far it is applied at the instant.
    /// </summary>
    public static (double X, double Y, double Extent) Window(IReadOnlyList<ZoomRegion> regions, double t)
    {
        double x = 0, y = 0, extent = 1;
        // Normalising here means preview and Filter weigh the same regions.
        foreach (var r in Normalize(regions))
        {
            var amount = Amount(r, t);
            x += amount * r.X;
            y += amount * r.Y;
            // Regions never overlap after Normalize, so at most one contributes at an instant and
            // the extent stays within its side and 1.
            extent -= amount * (1 - r.Width);
        }

        return (x, y, extent);
    }

    /// <summary>
    /// Scale and offset that show the visible window in a frame of
    /// <c>frameWidth</c>×<c>frameHeight</c>; without a zoom, (1, 0, 0).
    /// </summary>
    public static (double Scale, double OffsetX, double OffsetY) View(
        IReadOnlyList<ZoomRegion> regions, double t, double frameWidth, double frameHeight)
    {
        var (x, y, extent) = Window(regions, t);

        // Returns the identity when nothing is zoomed, and guards the division against a zero or
        // negative extent.
        if (extent is <= 0 or >= 1 - 1e-9) return (1, 0, 0);

        // Extent 0.5 gives scale 2; a window at x 0.25 shifts the frame by half its width.
        var scale = 1 / extent;
        return (scale, -x * frameWidth * scale, -y * frameHeight * scale);
    }

    /// <summary>
    /// The region moved without changing its size, kept within the source.
    /// </summary>
    public static ZoomRegion Move(ZoomRegion r, double dx, double dy) => r with
    {
        X = Math.Clamp(r.X + dx, 0, 1 - r.Width),
        Y = Math.Clamp(r.Y + dy, 0, 1 - r.Width)
    };

    /// <summary>
    /// The region resized by dragging a corner to the point (px, py) of the
    /// source while the opposite corner (anchorX, anchorY) stays where it was.
    /// The size is clamped to the zoom range and to what fits the source.
    /// </summary>
    public static ZoomRegion Resize(ZoomRegion r, double anchorX, double anchorY, double px, double py)
    {
        // The drag direction picks which side of the anchor the window grows toward.
        var left = px < anchorX;
        var top = py < anchorY;
        // At most what either axis leaves from the anchor.
        var fits = Math.Min(left ? anchorX : 1 - anchorX, top ? anchorY : 1 - anchorY);
        var width = Math.Max(Math.Abs(px - anchorX), Math.Abs(py - anchorY));
        // The fit limit is floored at 1/MaxZoom, so near a border the minimum size wins and the
        // x/y clamps below move the window inward instead.
        width = Math.Min(Math.Clamp(width, 1.0 / MaxZoom, 1.0 / MinZoom), Math.Max(fits, 1.0 / MaxZoom));

        var x = Math.Clamp(left ? anchorX - width : anchorX, 0, 1 - width);
        var y = Math.Clamp(top ? anchorY - width : anchorY, 0, 1 - width);
        return r with { X = x, Y = y, Width = width };
    }

    /// <summary>
    /// The ffmpeg <c>zoompan</c> filter that renders the zooms into a frame of
    /// <paramref name="width"/>×<paramref name="height"/> at
    /// <paramref name="fps"/>, or null when there is nothing to zoom. Each
    /// region's weight is an expression of the frame's source instant.
    /// </summary>
    public static string? Filter(IReadOnlyList<ZoomRegion> regions, int width, int height, double fps)
    {
        var r = Normalize(regions);
        // zoompan needs at least a 2×2 output.
        if (r.Count == 0 || width < 2 || height < 2) return null;

        // This is the expression form of Window: the extent 1 minus each weight times (1 - side).
        var span = string.Concat(r.Select(r => $"-{Weight(r)}*{F(1 - r.Width)}"));
        var x = $"{string.Join("+", r.Select(r => $"{Weight(r)}*{F(r.X)}"))}";
        var y = $"{string.Join("+", r.Select(r => $"{Weight(r)}*{F(r.Y)}"))}";
        var rate = double.IsFinite(fps) && fps > 0 ? fps : 25;
        // The output size is rounded down to even, which the common ffmpeg pixel formats require.
        return $"zoompan=z='1/({1}{span})':x='iw*({x})':y='ih*({y})':d=1:s={width & ~1}x{height & ~1}:fps={F(rate)}";
    }

    /// <summary>
    /// Invariant culture keeps decimal points in the filter regardless of the user's locale.
    /// </summary>
    private static string F(double v) => v.ToString("0.######", CultureInfo.InvariantCulture);

    internal static string Weight(ZoomRegion r)
    {
        var fade = Math.Min(EaseSeconds, (r.End - r.Start) / 2);
        // it is the frame's input time, so this is Amount written as an ffmpeg expression.
        return $"clip(min((it-{F(r.Start)})/{F(fade)},({F(r.End)}-it)/{F(fade)}),0,1)";
    }
}
