using System.Globalization;

namespace NortaRo.Core.Media.Editing;

/// <summary>
/// An area of the picture blurred for a stretch of the video — a license
/// key, a stray tray notification, a face asked not to be shown, a name
/// covered before anything else.
///
/// <para>Positions are fractions of the picture, not pixels, so a region
/// keeps covering the same window at any size: the pixel rectangle is
/// worked out where it is rendered, against the dimensions actually known
/// there.</para>
/// </summary>
public sealed record BlurRegion(
    double Start, double End, double X, double Y, double Width, double Height,
    bool Pixelate = false)
{
    /// <summary>Whether <paramref name="t"/> (output seconds) is inside the stretch.</summary>
    public bool IsActive(double t) => t >= Start && t <= End;
}

/// <summary>
/// The filter graph for blurred areas, and the clamping that keeps one
/// built on a different machine drawing where it was put.
/// </summary>
public static class VideoBlur
{
    /// <summary>Smallest area a region may cover. Smaller and it blurs to nothing.</summary>
    public const double MinSize = 0.02;

    /// <summary>Shortest stretch worth covering — a fifth of a second.</summary>
    public const double MinLength = 0.20;

    /// <summary>Most regions at once; past this the graph is slow and the picture is mostly noise.</summary>
    public const int MaxRegions = 20;

    /// <summary>The size of a pixelated block, as a fraction of the picture's height.</summary>
    public const double BlockFraction = 0.02;

    /// <summary>
    /// A region's area as fractions of the picture: centred on
    /// (<paramref name="centreX"/>, <paramref name="centreY"/>) and kept
    /// inside the picture, so "this area" is one gesture on the preview.
    /// </summary>
    public static BlurRegion Around(double start, double end, double centreX, double centreY,
        double width = 0.30, double height = 0.12, bool pixelate = false)
    {
        // Size is clamped first so the position clamp below has a valid upper bound of 1 - size.
        width = Math.Clamp(width, MinSize, 1);
        height = Math.Clamp(height, MinSize, 1);
        // A centre of 0.9 with width 0.3 gives X 0.75 rather than 0.75 + overflow: the area is
        // pushed back inside, not cut short.
        return new BlurRegion(start, end,
            X: Math.Clamp(centreX - width / 2, 0, 1 - width),
            Y: Math.Clamp(centreY - height / 2, 0, 1 - height),
            width, height, pixelate);
    }

    /// <summary>
    /// Regions as the renderer reads them: what a hand-edited file or an
    /// older program leaves — a stretch that does not run forwards, an
    /// area off the picture or the wrong way round, something on where it
    /// cannot be seen — is repaired rather than refused.
    /// </summary>
    public static IReadOnlyList<BlurRegion> Normalize(IEnumerable<BlurRegion> regions) =>
        [
            .. regions
                .Where((r) => r is not null
                    && new[] { r.Start, r.End, r.X, r.Y, r.Width, r.Height }.All(double.IsFinite))
                .Select((r) =>
                {
                    // Width and height are clamped before X and Y, as the position limits depend
                    // on them.
                    var width = Math.Clamp(r.Width, MinSize, 1);
                    var height = Math.Clamp(r.Height, MinSize, 1);
                    return r with
                    {
                        Start = Math.Max(0, r.Start),
                        X = Math.Clamp(r.X, 0, 1 - width),
                        Y = Math.Clamp(r.Y, 0, 1 - height),
                        Width = width,
                        Height = height,
                    };
                })
                .Where((r) => r.End - r.Start >= MinLength)
                .OrderBy((r) => r.Start)
                .Take(MaxRegions),
        ];

    /// <summary>
    /// The area of <paramref name="r"/> in pixels at a picture of the given
    /// size, clamped to even dimensions that fit the picture — the blurred
    /// part is overlaid back at this offset, so its edge is a hard rectangle.
    /// </summary>
    public static (int X, int Y, int Width, int Height) Pixels(BlurRegion r, int width, int height)
    {
        // Rounds to the nearest even pixel: 37.4 becomes 38, as chroma subsampled formats need
        // even sizes.
        static int Even(double v) => (int)Math.Round(v / 2) * 2;
        // At least 8 pixels and at most the picture's size rounded down to even.
        var w = Math.Clamp(Even(r.Width * width), 8, width & ~1);
        var h = Math.Clamp(Even(r.Height * height), 8, height & ~1);
        // Offset is kept so the area stays on the picture; Math.Max guards against a negative
        // upper bound.
        var x = Math.Clamp(Even(r.X * width), 0, Math.Max(0, width - w));
        var y = Math.Clamp(Even(r.Y * height), 0, Math.Max(0, height - h));
        return (x, y, w, h);
    }

    /// <summary>
    /// The blur radius, in pixels of the region's own size — the same look
    /// at any picture size. Plain box blur repeated: no FFmpeg filter needed
    /// beyond what every build has, and three passes is enough to hide a
    /// face or type while keeping the shape of what is behind it.
    /// </summary>
    public static int Radius(int w, int h)
        => Math.Clamp(Math.Min(w, h) / 6, 2, Math.Max(2, Math.Min(w, h) / 4 - 1));

    /// <summary>
    /// An FFmpeg <c>-filter_complex</c> that blurs each region over its
    /// stretch and overlays it back where it was.
    ///
    /// <para>Each region is cropped, blurred and overlaid back between the
    /// times — <c>enable</c> on the overlay, so outside the stretch the
    /// picture is untouched frame for frame.</para>
    ///
    /// <para>Null when there is nothing to do. The default box blur uses
    /// <see cref="Radius"/>; pixelate scales the area down into blocks of
    /// 2% of the picture's height, at least four pixels, and back up.</para>
    /// </summary>
    public static string? Filter(IReadOnlyList<BlurRegion> regions, int width, int height)
    {
        var kept = Normalize(regions);
        // Pictures under 16 pixels on a side get no filter, along with an empty region list.
        if (kept.Count == 0 || width < 16 || height < 16) { return null; }
        var chains = new List<string>();
        for (var n = 0; n < kept.Count; n++)
        {
            var r = kept[n];
            var (px, py, pw, ph) = Pixels(r, width, height);
            var blur = r.Pixelate
                ? $"scale={Math.Max(1, pw / Math.Max(4, (int)Math.Round(height * 0.02)))}"
                + $":{Math.Max(1, ph / Math.Max(4, (int)Math.Round(height * 0.02)))}:flags=area"
                + $",scale={pw}:{ph}:flags=neighbor"
                : $"boxblur=luma_radius={Radius(pw, ph)}:luma_power=3"
                + $":chroma_radius={Math.Max(1, Radius(pw, ph) / 2)}:chroma_power=3";
            // One source broadcast to as many blurred crops as there are
            // regions, each overlaid back in turn; a frame with no region
            // on it is passed through the overlays untouched.
            chains.Add($"split[bm{n}][bc{n}];[bc{n}]crop={pw}:{ph}:{px}:{py},{blur}[bb{n}];"
                + $"[bm{n}][bb{n}]overlay={px}:{py}:enable='between(t,{F(r.Start)},{F(r.End)})'");
        }
        // Chains are joined with commas, so each split takes the previous overlay's output and
        // regions stack in order.
        return string.Join(",", chains);
    }

    /// <summary>Seconds for the command, in the same invariant form the
    /// pauses filter writes them in, so both read on every machine.</summary>
    private static string F(double v) => v.ToString("0.###", CultureInfo.InvariantCulture);
}
