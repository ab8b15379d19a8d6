using System.Globalization;
using System.Text;

namespace NortaRo.Core.Media.Imaging;

/// <summary>Foreground extraction seeded by an area and the author's keep and remove strokes. Local and deterministic.</summary>
public static class BackgroundRemoval
{
    /// <summary>
    /// The work copy's longer edge is at most this many pixels. A 1920×1080 image works at 160×90,
    /// and an image already smaller keeps its own size.
    /// </summary>
    public const int WorkEdge = 160;       // the solver runs on a small copy; the mask is interpolated back to the original's size
    public const int Clusters = 5;         // colour clusters per model
    /// <summary>
    /// On a 160×90 work image a stroke reaches 0.03 × 90 = 2.7 pixels. Segment never lets it fall
    /// below 1.5.
    /// </summary>
    public const double MarkRadius = 0.03; // a stroke's radius as a fraction of the work image's short edge
    public const int MaxMarks = 500;       // strokes of one kind beyond this are ignored

    private const int Rounds = 5; // refinement rounds of the two colour models

    /// <summary>The compact form a node persists in.</summary>
    public static BackgroundCut? Parse(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        // After the split, the first entry is always the area. The `k=` and `r=` segments may come
        // in any order, and any other segment is skipped.
        var parts = text.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var area = parts[0].Split(',');
        if (area.Length != 4)
        {
            return null;
        }

        var nums = new double[4];
        for (var i = 0; i < 4; i++)
        {
            if (!double.TryParse(area[i], NumberStyles.Float, CultureInfo.InvariantCulture, out nums[i]) || !double.IsFinite(nums[i]))
            {
                return null;
            }
        }

        var keep = new List<(double X, double Y)>();
        var remove = new List<(double X, double Y)>();
        foreach (var segment in parts.Skip(1))
        {
            // A repeated `k=` or `r=` segment adds to the same list, so the cap of MaxMarks counts
            // across both copies.
            var into = segment.StartsWith("k=", StringComparison.Ordinal) ? keep : segment.StartsWith("r=", StringComparison.Ordinal) ? remove : null;
            if (into is null)
            {
                continue;
            }

            foreach (var pair in segment[2..].Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                var p = pair.Split(',');
                // A pair that fails to parse, or is not finite, is dropped on its own and does not
                // fail the whole line. Coordinates are fractions of the image and are clamped into
                // 0..1.
                if (p.Length == 2 && double.TryParse(p[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x) && double.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y) && double.IsFinite(x) && double.IsFinite(y) && into.Count < MaxMarks)
                {
                    into.Add((Math.Clamp(x, 0, 1), Math.Clamp(y, 0, 1)));
                }
            }
        }

        // The area goes through WithArea, so its values are not stored raw. The base cut starts as
        // the whole image.
        return new BackgroundCut(0, 0, 1, 1, keep, remove).WithArea(nums[0], nums[1], nums[2], nums[3]);
    }

    /// <summary>One line: the area as `x,y,w,h`, then `;k=` keep strokes and `;r=` remove strokes, each a space-separated list of `x,y`. Values carry at most four decimal places.</summary>
    public static string Format(BackgroundCut cut)
    {
        ArgumentNullException.ThrowIfNull(cut);
        // The area comes first and is always written. Parse rejects a line whose first entry is
        // not four numbers.
        var sb = new StringBuilder(F(cut.X) + "," + F(cut.Y) + "," + F(cut.Width) + "," + F(cut.Height));
        if (cut.Keep.Count > 0)
        {
            // Strokes past MaxMarks are left out, since Parse and Paint would ignore them anyway.
            sb.Append(";k=").AppendJoin(' ', cut.Keep.Take(MaxMarks).Select(p => F(p.X) + "," + F(p.Y)));
        }

        if (cut.Remove.Count > 0)
        {
            sb.Append(";r=").AppendJoin(' ', cut.Remove.Take(MaxMarks).Select(p => F(p.X) + "," + F(p.Y)));
        }

        return sb.ToString();
    }

    /// <summary>
    /// The invariant culture keeps the decimal point a '.', which the ',' and ';' separators depend
    /// on. Rounding to four places means a Parse of this output can differ slightly from the cut it
    /// came from.
    /// </summary>
    private static string F(double v) => v.ToString("0.####", CultureInfo.InvariantCulture);

    /// <summary>A value per pixel in 0..1, where 0 is foreground and 1 is ground, in the pixel order of <paramref name="pixels"/>. The area and the strokes are the whole input.</summary>
    public static float[] Mask(ReadOnlySpan<byte> pixels, int width, int height, PixelOrder order, BackgroundCut cut)
    {
        ArgumentNullException.ThrowIfNull(cut);
        // The buffer holds four bytes per pixel, so a 10×10 image needs at least 400 bytes.
        if (width < 1 || height < 1 || pixels.Length < width * height * 4)
        {
            throw new ArgumentException("Pixel buffer too small.", nameof(pixels));
        }

        var w = Segment(pixels, width, height, order, cut);

        // Read the result at the original's resolution by bilinear interpolation on the work mask. A per-pixel lookup into the small mask would reproduce its blocks as a staircase edge.
        var ww = w.Width;
        var wh = w.Height;
        // Red and blue trade places between the two orders. Green sits at +1 and alpha at +3 in
        // both.
        int ri = order == PixelOrder.Rgba ? 0 : 2;
        int bi = order == PixelOrder.Rgba ? 2 : 0;
        var mask = new float[width * height];
        var sx = ww / (double)width;
        var sy = wh / (double)height;
        for (var y = 0; y < height; y++)
        {
            // This maps pixel centres to each other. Scaling 1920 down to 160 gives sx = 1/12, so
            // x = 6 lands at 0.0417 on the work grid. Clamping keeps the edge pixels inside the
            // grid.
            var wy = Math.Clamp((y + 0.5) * sy - 0.5, 0, wh - 1);
            var y0 = (int)wy;
            var y1 = Math.Min(wh - 1, y0 + 1);
            var ty = wy - y0;
            for (var x = 0; x < width; x++)
            {
                var wx = Math.Clamp((x + 0.5) * sx - 0.5, 0, ww - 1);
                var x0 = (int)wx;
                var x1 = Math.Min(ww - 1, x0 + 1);
                var tx = wx - x0;
                var fg = Lerp(Lerp(w.Fg[y0 * ww + x0], w.Fg[y0 * ww + x1], tx), Lerp(w.Fg[y1 * ww + x0], w.Fg[y1 * ww + x1], tx), ty);

                // Where the interpolated mask is clearly 0 or 1 it decides alone. In between, the pixel's own colour, measured against both models, is blended with the interpolated coverage and passed through a smooth step, which gives the edge its softness.
                double v;
                // Work-resolution Fg is stored as 0 or 1, so values strictly between these limits
                // appear only along an interpolated boundary.
                if (fg <= 0.02 || fg >= 0.98)
                {
                    v = fg >= 0.5 ? 1 : 0;
                }
                else
                {
                    var i = (y * width + x) * 4;
                    var px = (pixels[i + ri] / 255f, pixels[i + 1] / 255f, pixels[i + bi] / 255f);
                    var df = Nearest(w.FgModel, px);
                    var db = Nearest(w.BgModel, px);
                    // d grows towards 1 as the pixel's colour moves closer to the foreground
                    // model. When both distances are zero it is neutral at 0.5.
                    var d = df + db <= 1e-9 ? 0.5 : db / (df + db);
                    // The blend puts 0.4 weight on coverage and 0.6 on colour. For example, fg =
                    // 0.5 with d = 0.8 gives 0.68, and the smooth step turns that into about 0.88.
                    v = SmoothStep(0.25, 0.75, 0.4 * fg + 0.6 * d);
                }

                // v is 1 for foreground, and the mask is inverted so that 0 means foreground.
                mask[y * width + x] = (float)(1 - v);
            }
        }

        return mask;
    }

    /// <summary>The solver itself, at a small working resolution. Returns the labelling and the models so a caller testing the separation has the colours to measure between.</summary>
    public static WorkResult Segment(ReadOnlySpan<byte> pixels, int width, int height, PixelOrder order, BackgroundCut cut)
    {
        // Shrink the copy the solver runs on. The cost is per pixel per cluster per round, and the strokes place the mask no finer than this anyway.
        var scale = Math.Min(1.0, (double)WorkEdge / Math.Max(width, height));
        // Both work edges stay at least 1, so the working image is never empty.
        var ww = Math.Max(1, (int)Math.Round(width * scale));
        var wh = Math.Max(1, (int)Math.Round(height * scale));
        var n = ww * wh;
        var col = new (float R, float G, float B)[n];
        var alpha = new float[n];
        Downsample(pixels, width, height, order, ww, wh, col, alpha);

        // 0 = ground, 1 = foreground, 2 = undecided. Outside the area, and a mostly transparent pixel, is ground.
        var label = new byte[n];
        var left = cut.X * ww;
        var top = cut.Y * wh;
        var right = (cut.X + cut.Width) * ww;
        var bottom = (cut.Y + cut.Height) * wh;
        for (var y = 0; y < wh; y++)
        {
            for (var x = 0; x < ww; x++)
            {
                var px = x + 0.5;
                var py = y + 0.5;
                var i = y * ww + x;
                // The comparison uses pixel centres. A centre lying exactly on the area's border
                // counts as inside.
                label[i] = px < left || px > right || py < top || py > bottom || alpha[i] < 0.5f ? (byte)0 : (byte)2;
            }
        }

        var r = Math.Max(1.5, MarkRadius * Math.Min(ww, wh));
        // Remove strokes are painted first and keep strokes after them, so where the two overlap,
        // keep wins.
        Paint(label, ww, wh, cut.Remove, r, 0);
        Paint(label, ww, wh, cut.Keep, r, 1);

        var fg = new bool[n];
        for (var i = 0; i < n; i++)
        {
            fg[i] = label[i] == 1;
        }

        // Outside the area is ground. When the area covers the whole image there is none, so the image's border ring stands in for it, less any kept pixel.
        var background = Enumerable.Range(0, n).Where(i => label[i] == 0).ToList();
        // The border ring is used only when no pixel at all is ground. A single remove stroke
        // inside a full-image area is enough to skip it.
        if (background.Count == 0)
        {
            for (var y = 0; y < wh; y++)
            {
                for (var x = 0; x < ww; x++)
                {
                    if (x == 0 || y == 0 || x == ww - 1 || y == wh - 1)
                    {
                        if (label[y * ww + x] != 1)
                        {
                            background.Add(y * ww + x);
                        }
                    }
                }
            }
        }

        // The foreground model starts from the kept pixels and the central half of the area, which a loosely drawn area is least likely to mix with ground. If that is empty, the whole undecided area stands in.
        var fgSeed = new List<int>();
        for (var y = 0; y < wh; y++)
        {
            for (var x = 0; x < ww; x++)
            {
                var i = y * ww + x;
                if (label[i] == 1)
                {
                    fgSeed.Add(i);
                }
                else if (label[i] == 2 && x + 0.5 >= left + (right - left) * 0.25 && x + 0.5 <= right - (right - left) * 0.25 && y + 0.5 >= top + (bottom - top) * 0.25 && y + 0.5 <= bottom - (bottom - top) * 0.25)
                {
                    fgSeed.Add(i);
                }
            }
        }

        if (fgSeed.Count == 0)
        {
            fgSeed.AddRange(Enumerable.Range(0, n).Where(i => label[i] == 2));
        }

        var fgModel = KMeans(col, fgSeed);
        var bgModel = KMeans(col, background);

        // If either model is empty, because there is no seed or no ground, the rounds never run.
        // The undecided pixels then keep fg = false and become ground.
        for (var round = 0; round < Rounds && fgModel.Length > 0 && bgModel.Length > 0; round++)
        {
            for (var i = 0; i < n; i++)
            {
                if (label[i] == 2)
                {
                    fg[i] = Nearest(fgModel, col[i]) < Nearest(bgModel, col[i]);
                }
            }

            var fgSet = new List<int>();
            // The fixed ground, outside the area or removed, always feeds the ground model,
            // whatever the rounds decide.
            var bgSet = new List<int>(background);
            for (var i = 0; i < n; i++)
            {
                if (label[i] == 1 || (label[i] == 2 && fg[i]))
                {
                    fgSet.Add(i);
                }
                else if (label[i] == 2)
                {
                    bgSet.Add(i);
                }
            }

            // If every undecided pixel turns to ground, the models from the previous round are
            // kept.
            if (fgSet.Count == 0)
            {
                break;
            }

            fgModel = KMeans(col, fgSet);
            bgModel = KMeans(col, bgSet);
        }

        // Two rounds of majority smoothing on the undecided pixels, then drop small specks and fill small holes.
        Smooth(fg, label, ww, wh);
        Smooth(fg, label, ww, wh);
        DropSpecks(fg, label, ww, wh);
        // areaPixels is the area measured in work pixels. It is a float value and is not clipped
        // to the image.
        FillHoles(fg, label, ww, wh, (right - left) * (bottom - top));

        var result = new float[n];
        for (var i = 0; i < n; i++)
        {
            result[i] = fg[i] ? 1 : 0;
        }

        return new WorkResult(ww, wh, result, fgModel, bgModel);
    }

    private static void Downsample(ReadOnlySpan<byte> px, int w, int h, PixelOrder order, int ww, int wh, (float R, float G, float B)[] col, float[] alpha)
    {
        int ri = order == PixelOrder.Rgba ? 0 : 2;
        int bi = order == PixelOrder.Rgba ? 2 : 0;
        for (var yy = 0; yy < wh; yy++)
        {
            var y0 = (int)((long)yy * h / wh);
            // Each work pixel averages at least one source pixel. Using long in the product keeps
            // xx * w from overflowing on large images.
            var y1 = Math.Max(y0 + 1, (int)((long)(yy + 1) * h / wh));
            for (var xx = 0; xx < ww; xx++)
            {
                var x0 = (int)((long)xx * w / ww);
                var x1 = Math.Max(x0 + 1, (int)((long)(xx + 1) * w / ww));
                double r = 0, g = 0, b = 0, a = 0;
                for (var y = y0; y < y1; y++)
                {
                    for (var x = x0; x < x1; x++)
                    {
                        var i = (y * w + x) * 4;
                        r += px[i + ri];
                        g += px[i + 1];
                        b += px[i + bi];
                        a += px[i + 3];
                    }
                }

                var n = (y1 - y0) * (x1 - x0) * 255.0;
                col[yy * ww + xx] = ((float)(r / n), (float)(g / n), (float)(b / n));
                alpha[yy * ww + xx] = (float)(a / n);
            }
        }
    }

    private static void Paint(byte[] label, int ww, int wh, IReadOnlyList<(double X, double Y)> marks, double radius, byte value)
    {
        // The painted circle is tested against pixel centres within a square of this reach around
        // the stroke's centre.
        var reach = (int)Math.Ceiling(radius);
        foreach (var (mx, my) in marks.Take(MaxMarks))
        {
            var cx = mx * ww;
            var cy = my * wh;
            for (var y = Math.Max(0, (int)cy - reach); y <= Math.Min(wh - 1, (int)cy + reach); y++)
            {
                for (var x = Math.Max(0, (int)cx - reach); x <= Math.Min(ww - 1, (int)cx + reach); x++)
                {
                    var dx = x + 0.5 - cx;
                    var dy = y + 0.5 - cy;
                    if (dx * dx + dy * dy <= radius * radius)
                    {
                        label[y * ww + x] = value;
                    }
                }
            }
        }
    }

    /// <summary>K colours. Deterministic seeding (evenly spaced over a luma ordering) and a fixed number of assignment rounds, so the same input gives the same clusters.</summary>
    private static (float R, float G, float B)[] KMeans((float R, float G, float B)[] col, List<int> indices)
    {
        if (indices.Count == 0)
        {
            return [];
        }

        var k = Math.Min(Clusters, indices.Count);
        // Ties in luma are broken by index, so the order is the same for the same input. The seeds
        // are the middles of k equal slices of this order.
        var order = indices.OrderBy(i => 0.2126f * col[i].R + 0.7152f * col[i].G + 0.0722f * col[i].B).ThenBy(i => i).ToList();
        var mean = new (float R, float G, float B)[k];
        for (var c = 0; c < k; c++)
        {
            // Using k = min(Clusters, count) keeps every seed a different position in the order.
            mean[c] = col[order[(int)((c + 0.5) * order.Count / k)]];
        }

        var sum = new double[k * 3];
        var counts = new int[k];
        for (var round = 0; round < 10; round++)
        {
            Array.Clear(sum);
            Array.Clear(counts);
            foreach (var i in indices)
            {
                var best = 0;
                var bestD = double.MaxValue;
                for (var c = 0; c < k; c++)
                {
                    var d = Dist(mean[c], col[i]);
                    if (d < bestD)
                    {
                        bestD = d;
                        best = c;
                    }
                }

                sum[best * 3] += col[i].R;
                sum[best * 3 + 1] += col[i].G;
                sum[best * 3 + 2] += col[i].B;
                counts[best]++;
            }

            for (var c = 0; c < k; c++)
            {
                // A cluster left with no members keeps its previous mean.
                if (counts[c] > 0)
                {
                    mean[c] = ((float)(sum[c * 3] / counts[c]), (float)(sum[c * 3 + 1] / counts[c]), (float)(sum[c * 3 + 2] / counts[c]));
                }
            }
        }

        return mean;
    }

    // Weighted RGB distance plus a term for the differences between channels, so hue counts alongside brightness.
    private static double Dist((float R, float G, float B) a, (float R, float G, float B) b)
    {
        var dr = a.R - b.R;
        var dg = a.G - b.G;
        var db = a.B - b.B;
        // The trailing term grows with how unequal the channels are. Two greys of different
        // brightness differ only by their luma-weighted part.
        return 0.30 * dr * dr + 0.59 * dg * dg + 0.11 * db * db + 0.5 * ((dr - dg) * (dr - dg) + (dg - db) * (dg - db));
    }

    private static double Nearest((float R, float G, float B)[] model, (float R, float G, float B) c)
    {
        var best = double.MaxValue;
        foreach (var m in model)
        {
            best = Math.Min(best, Dist(m, c));
        }

        return best;
    }

    private static void Smooth(bool[] fg, byte[] label, int ww, int wh)
    {
        // Every vote reads the grid as it stood before this pass, so the pass gives the same
        // result whatever order it visits pixels in.
        var prev = (bool[])fg.Clone();
        for (var y = 0; y < wh; y++)
        {
            for (var x = 0; x < ww; x++)
            {
                var i = y * ww + x;
                if (label[i] != 2)
                {
                    continue;
                }

                var votes = 0;
                var total = 0;
                for (var dy = -1; dy <= 1; dy++)
                {
                    for (var dx = -1; dx <= 1; dx++)
                    {
                        var nx = x + dx;
                        var ny = y + dy;
                        if (nx < 0 || ny < 0 || nx >= ww || ny >= wh)
                        {
                            continue;
                        }

                        total++;
                        if (prev[ny * ww + nx])
                        {
                            votes++;
                        }
                    }
                }

                // The pixel's own vote counts, and a tie falls to ground. A border pixel has only
                // 6 or 4 voters.
                fg[i] = votes * 2 > total;
            }
        }
    }

    private static void DropSpecks(bool[] fg, byte[] label, int ww, int wh)
    {
        var (comp, sizes) = Components(fg, ww, wh, true);
        if (sizes.Count == 0)
        {
            return;
        }

        var largest = sizes.Max();

        // Keep components at least a quarter the size of the largest, and any that holds a kept pixel.
        var keep = sizes.Select(s => s * 4 >= largest).ToArray();
        for (var i = 0; i < fg.Length; i++)
        {
            // Only foreground components receive an id. A kept pixel always has fg set, so comp[i]
            // is never -1 here.
            if (label[i] == 1 && comp[i] >= 0)
            {
                keep[comp[i]] = true;
            }
        }

        for (var i = 0; i < fg.Length; i++)
        {
            if (fg[i] && label[i] != 1 && !keep[comp[i]])
            {
                fg[i] = false;
            }
        }
    }

    private static void FillHoles(bool[] fg, byte[] label, int ww, int wh, double areaPixels)
    {
        // A hole smaller than a twentieth of the area is a gap the classifier missed, and is filled.
        var (comp, sizes) = Components(fg, ww, wh, false);
        // A hole smaller than 5% of the area is filled. An area of 80×80 = 6400 fills any hole
        // under 320 pixels.
        var fill = sizes.Select(s => s < areaPixels * 0.05).ToArray();
        for (var y = 0; y < wh; y++)
        {
            for (var x = 0; x < ww; x++)
            {
                var i = y * ww + x;
                if (comp[i] < 0)
                {
                    continue;
                }

                // A hole that touches ground or the image edge stays open.
                if (label[i] == 0 || x == 0 || y == 0 || x == ww - 1 || y == wh - 1)
                {
                    fill[comp[i]] = false;
                }
            }
        }

        for (var i = 0; i < fg.Length; i++)
        {
            if (comp[i] >= 0 && fill[comp[i]])
            {
                fg[i] = true;
            }
        }
    }

    private static (int[] Comp, List<int> Sizes) Components(bool[] fg, int ww, int wh, bool value)
    {
        var comp = new int[fg.Length];
        // An id of -1 marks a pixel whose value differs from the one searched for.
        Array.Fill(comp, -1);
        var sizes = new List<int>();
        var stack = new Stack<int>();
        for (var start = 0; start < fg.Length; start++)
        {
            if (fg[start] != value || comp[start] >= 0)
            {
                continue;
            }

            var id = sizes.Count;
            var size = 0;
            comp[start] = id;
            stack.Push(start);
            while (stack.Count > 0)
            {
                var p = stack.Pop();
                size++;
                var x = p % ww;
                var y = p / ww;
                // The search uses 4-connectivity, so pixels touching only at a corner belong to
                // separate components.
                void Visit(int q)
                {
                    if (fg[q] == value && comp[q] < 0)
                    {
                        comp[q] = id;
                        stack.Push(q);
                    }
                }

                if (x > 0)
                {
                    Visit(p - 1);
                }

                if (x < ww - 1)
                {
                    Visit(p + 1);
                }

                if (y > 0)
                {
                    Visit(p - ww);
                }

                if (y < wh - 1)
                {
                    Visit(p + ww);
                }
            }

            sizes.Add(size);
        }

        return (comp, sizes);
    }

    private static double Lerp(double a, double b, double t) => a + (b - a) * t;

    /// <summary>Hermite smooth step of <paramref name="v"/> between <paramref name="e0"/> and <paramref name="e1"/>.</summary>
    private static double SmoothStep(double e0, double e1, double v)
    {
        var x = Math.Clamp((v - e0) / (e1 - e0), 0, 1);
        return x * x * (3 - 2 * x);
    }

    /// <summary>The labelling at work resolution and the two colour models it was decided with.</summary>
    public sealed record WorkResult(int Width, int Height, float[] Fg, (float R, float G, float B)[] FgModel, (float R, float G, float B)[] BgModel);
}
