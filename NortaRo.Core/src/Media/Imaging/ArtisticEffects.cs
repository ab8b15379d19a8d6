namespace NortaRo.Core.Media.Imaging;

using NortaRo.Core.Model;

/// <summary>
/// Makes a photo read as artistic illustration — pencil sketch, line
/// drawing, watercolor, "paint" (cartoon), glowing edges, posterize,
/// mosaic, emboss.
/// </summary>
/// <remarks>
/// One amount (1…100, default 50) drives every mode, so the
/// caller's single slider works on any of them.
/// </remarks>
public static class ArtisticEffects
{
    // ---- The knob -----------------------------------------------------

    /// <summary>The amount before the caller has set one.</summary>
    public const double DefaultAmount = 50;

    /// <summary><paramref name="amount"/> made usable: clamped
    /// to the 1…100 slider range (0 or less is the unset sentinel, so it
    /// takes <see cref="DefaultAmount"/>).</summary>
    public static double Effective(double amount) =>
        amount > 0 ? Math.Clamp(amount, 1, 100) : DefaultAmount;

    // ---- Application ---------------------------------------------------

    /// <summary>Effect-replaces <paramref name="pixels"/> in place. A no-op
    /// for <see cref="ArtisticEffect.None"/>.</summary>
    public static void Apply(
        Span<byte> pixels, int width, int height, PixelOrder order,
        ArtisticEffect effect, double amount)
    {
        // Nothing to do for an empty image, so the pixel-length check below is skipped too.
        if (effect == ArtisticEffect.None || width < 1 || height < 1)
        {
            return;
        }
        // Each pixel is four bytes, and the alpha byte at offset 3 is never read or written, so
        // transparency survives every effect.
        if (pixels.Length < width * height * 4)
        {
            throw new ArgumentException("Four bytes per pixel expected.", nameof(pixels));
        }

        double a = Effective(amount) / 100;
        // Red sits at offset 0 for Rgba, otherwise at 2; blue takes the other one, and green is
        // always at 1.
        int ri = order == PixelOrder.Rgba ? 0 : 2, bi = 2 - ri;
        int count = width * height;
        // For example, a 2000×1000 photo gives steps = 2000, so E(0.0012) is a 2-pixel edge step.
        int steps = Math.Max(width, height); // blur/step radii scale with
                                             // size, so one amount looks the
                                             // same on any photo

        // Work on float copies of the three channels.
        var r = new float[count]; var g = new float[count]; var b = new float[count];
        for (int i = 0; i < count; i++)
        {
            r[i] = pixels[i * 4 + ri] / 255f;
            g[i] = pixels[i * 4 + 1] / 255f;
            b[i] = pixels[i * 4 + bi] / 255f;
        }

        switch (effect)
        {
            case ArtisticEffect.PencilSketch:
            {
                // Pencil strokes are dark marks on a paper-white ground:
                // color-dodge the inverted blurred photo over the original
                // gray, then let the amount choose how dark the pencil goes.
                var y = Luma(r, g, b);
                var inv = new float[count];
                for (int i = 0; i < count; i++) inv[i] = 1 - y[i];
                Blur(inv, width, height, E(0.002 + 0.008 * a));
                for (int i = 0; i < count; i++)
                {
                    // This is a color dodge: gray divided by the inverse of the blurred negative.
                    // The 1e-3 floor avoids dividing by zero where the blur is fully white, and
                    // the cap keeps paper at 1.
                    float d = Math.Min(1f, y[i] / Math.Max(1e-3f, 1 - inv[i]));
                    // Raising to a power of 1 to 3 pulls mid-grays down while leaving white (1)
                    // white.
                    d = MathF.Pow(d, 1 + (float)a * 2); // stronger = darker pencil
                    r[i] = g[i] = b[i] = d;
                }
                break;
            }

            case ArtisticEffect.LineDrawing:
            {
                // Black edges on white. The threshold drops as the amount
                // rises, so fainter edges are inked too.
                var edge = Edges(Luma(r, g, b), width, height, E(0.0012));
                // At amount 1 the threshold is about 0.347, and at 100 it is 0.05.
                float thresh = 0.35f - 0.30f * (float)a;
                for (int i = 0; i < count; i++)
                {
                    // The ramp runs over a quarter unit, so an edge 0.25 above the threshold inks
                    // fully black.
                    float ink = 1 - Math.Clamp((edge[i] - thresh) * 4, 0, 1);
                    r[i] = g[i] = b[i] = ink;
                }
                break;
            }

            case ArtisticEffect.GlowEdges:
            {
                // Neon edges over black: the edges are lifted by a gain
                // that grows with the amount, tinted by the photo's hue.
                var edge = Edges(Luma(r, g, b), width, height, E(0.0012));
                Blur(edge, width, height, E(0.0015)); // a touch of glow
                float gain = 2f + 6f * (float)a;
                for (int i = 0; i < count; i++)
                {
                    float glow = Math.Clamp(edge[i] * gain, 0, 1);
                    float max = Math.Max(r[i], Math.Max(g[i], b[i]));
                    // Dividing by the brightest channel scales it to 1, leaving only the hue for
                    // the glow to carry. Near-black pixels keep a factor of 1.
                    float hue = max > 1e-3f ? 1 / max : 1f; // keep hue, drop shading
                    // The 0.25 term whitens strong glow so that edges read as light even on dark
                    // hues.
                    r[i] = Math.Clamp(r[i] * hue * glow + glow * 0.25f, 0, 1);
                    g[i] = Math.Clamp(g[i] * hue * glow + glow * 0.25f, 0, 1);
                    b[i] = Math.Clamp(b[i] * hue * glow + glow * 0.25f, 0, 1);
                }
                break;
            }

            case ArtisticEffect.Posterize:
            {
                // At amount 50 this gives 5 levels; at 100 it gives 2. The floor of 2 keeps
                // Quantize from dividing by zero.
                int levels = Math.Max(2, (int)Math.Round(8 - 6 * a));
                Quantize(r, levels); Quantize(g, levels); Quantize(b, levels);
                break;
            }

            case ArtisticEffect.Watercolor:
            {
                // Soft pours of color: wash the flood areas (hard blur so
                // the blobs are big), quantize them into flat fields, then
                // let the outlines come through as a light ink wash over
                // the paper — the watercolor rendering mode.
                int wash = E(0.003 + 0.006 * a);
                Blur(r, width, height, wash); Blur(g, width, height, wash); Blur(b, width, height, wash);
                // The floor of 3 levels keeps some gradation in the washes even at full amount.
                int lv = Math.Max(3, (int)Math.Round(10 - 6 * a));
                Quantize(r, lv); Quantize(g, lv); Quantize(b, lv);
                // A second, light blur softens the hard steps left by quantizing before the
                // outlines are taken.
                Blur(r, width, height, E(0.0015)); Blur(g, width, height, E(0.0015)); Blur(b, width, height, E(0.0015));
                var outline = Edges(Luma(r, g, b), width, height, E(0.0015));
                for (int i = 0; i < count; i++)
                {
                    // The ink is capped at 0.35, so outlines only darken color by up to 35% and
                    // are never black.
                    float ink = 1 - Math.Clamp(outline[i] * 1.5f, 0, 0.35f);
                    r[i] = Lighten(r[i]) * ink; g[i] = Lighten(g[i]) * ink; b[i] = Lighten(b[i]) * ink;
                }
                break;
            }

            case ArtisticEffect.Cartoon:
            {
                // Flat painted color under dark outline keys — the "paint"
                // mode: softened fields, posterized, edges inked in.
                int soften = E(0.002 + 0.004 * a);
                Blur(r, width, height, soften); Blur(g, width, height, soften); Blur(b, width, height, soften);
                int lv = Math.Max(3, (int)Math.Round(9 - 5 * a));
                Quantize(r, lv); Quantize(g, lv); Quantize(b, lv);
                var edge = Edges(Luma(r, g, b), width, height, E(0.0012));
                for (int i = 0; i < count; i++)
                {
                    // Edges below 0.12 are left uninked, and full black is reached at 0.32.
                    float ink = Math.Clamp((edge[i] - 0.12f) * 5, 0, 1);
                    r[i] *= 1 - ink; g[i] *= 1 - ink; b[i] *= 1 - ink;
                }
                break;
            }

            case ArtisticEffect.Mosaic:
            {
                // The minimum of 2 makes sure a cell always averages more than one pixel.
                int cell = E(0.008 + 0.04 * a, min: 2);
                for (int y0 = 0; y0 < height; y0 += cell)
                for (int x0 = 0; x0 < width; x0 += cell)
                {
                    // Cells on the right and bottom borders are clipped, so n counts only the real
                    // pixels and is never zero.
                    int xe = Math.Min(width, x0 + cell), ye = Math.Min(height, y0 + cell);
                    double sr = 0, sg = 0, sb = 0; int n = 0;
                    for (int y = y0; y < ye; y++)
                        for (int x = x0; x < xe; x++)
                        { int p = y * width + x; sr += r[p]; sg += g[p]; sb += b[p]; n++; }
                    float mr = (float)(sr / n), mg = (float)(sg / n), mb = (float)(sb / n);
                    for (int y = y0; y < ye; y++)
                        for (int x = x0; x < xe; x++)
                        { int p = y * width + x; r[p] = mr; g[p] = mg; b[p] = mb; }
                }
                break;
            }

            case ArtisticEffect.Emboss:
            {
                var y = Luma(r, g, b);
                int off = E(0.0015);
                float gain = 1.5f + 4 * (float)a;
                var e2 = new float[count];
                for (int yy = 0; yy < height; yy++)
                    for (int x0 = 0; x0 < width; x0++)
                    {
                        // This samples diagonal neighbours off pixels apart, clamped at the
                        // borders, so the light appears to come from the top-left.
                        float up = y[Math.Max(0, yy - off) * width + Math.Max(0, x0 - off)];
                        float dn = y[Math.Min(height - 1, yy + off) * width + Math.Min(width - 1, x0 + off)];
                        // Flat areas map to mid-gray 0.5, and slopes push toward black or white.
                        e2[yy * width + x0] = Math.Clamp(0.5f + (dn - up) * gain, 0, 1);
                    }
                for (int i = 0; i < count; i++) r[i] = g[i] = b[i] = e2[i];
                break;
            }
        }

        for (int i = 0; i < count; i++)
        {
            // Only the color channels are written back; alpha is left as it was.
            pixels[i * 4 + ri] = ToByte(r[i]);
            pixels[i * 4 + 1] = ToByte(g[i]);
            pixels[i * 4 + bi] = ToByte(b[i]);
        }

        // An effect's pixel offsets and kernel radii, scaled by the photo's
        // longer edge so the amount slider behaves the same at every
        // resolution.
        int E(double fraction, int min = 1) => Math.Max(min, (int)Math.Round(steps * fraction));
    }

    /// <summary>
    /// Clamping comes first because effects such as GlowEdges can overshoot 0…1 before the cast.
    /// </summary>
    private static byte ToByte(float v) => (byte)Math.Round(Math.Clamp(v, 0, 1) * 255);

    /// <summary>Soft whites for watercolor: keeps a hint of ink everywhere.</summary>
    private static float Lighten(float v) => 0.08f + 0.92f * v;

    // ---- The pixel algorithms (pure, separable box blurs) ---------------

    private static float[] Luma(float[] r, float[] g, float[] b)
    {
        var y = new float[r.Length];
        for (int i = 0; i < y.Length; i++)
            y[i] = 0.2126f * r[i] + 0.7152f * g[i] + 0.0722f * b[i];
        return y;
    }

    private static void Quantize(float[] c, int levels)
    {
        int max = levels - 1;
        // Clamping before rounding keeps every value on one of the levels grid points between 0
        // and 1. Levels must be at least 2, or max is 0.
        for (int i = 0; i < c.Length; i++) c[i] = MathF.Round(Math.Clamp(c[i], 0, 1) * max) / max;
    }

    /// <summary>Sobel gradient magnitude (≈0–1) of luminance, taken between
    /// pixels <paramref name="step"/> apart, after a light pre-blur so the
    /// edges are clean lines rather than pixel zigzag.</summary>
    private static float[] Edges(float[] y, int w, int h, int step)
    {
        // This works on a copy, because the caller's luma is reused afterwards in some effects.
        var work = (float[])y.Clone();
        Blur(work, w, h, step); // widens each derivative to span its gap
        var edge = new float[work.Length];
        for (int yy = 0; yy < h; yy++)
        {
            // Rows are clamped at the top and bottom, so border pixels repeat their nearest row
            // instead of reading outside the array.
            int u = Math.Max(0, yy - step) * w, c = yy * w, d = Math.Min(h - 1, yy + step) * w;
            for (int x = 0; x < w; x++)
            {
                int l = Math.Max(0, x - step), r = Math.Min(w - 1, x + step);
                float gx = work[d + r] + 2 * work[c + r] + work[u + r]
                         - (work[d + l] + 2 * work[c + l] + work[u + l]);
                float gy = work[d + l] + 2 * work[d + x] + work[d + r]
                         - (work[u + l] + 2 * work[u + x] + work[u + r]);
                // Each Sobel sum can reach 4 on a black-to-white step, so dividing by 4 brings the
                // result to about 0–1. Diagonals can go somewhat higher.
                edge[c + x] = MathF.Sqrt(gx * gx + gy * gy) / 4; // sobel max 4
            }
        }
        return edge;
    }

    /// <summary>Three separable box passes ≈ a Gaussian (good enough for
    /// drawing purposes, and fast: O(pixels) per pass).</summary>
    public static void Blur(float[] c, int w, int h, int radius)
    {
        // A radius of 0 would be a 1-wide box, which does nothing, so it returns early.
        if (radius < 1) return;
        var tmp = new float[c.Length];
        for (int pass = 0; pass < 3; pass++)
        {
            BoxH(c, tmp, w, h, radius);
            // Each pass goes c to tmp horizontally and then back to c vertically, so the result
            // ends in c.
            BoxV(tmp, c, w, h, radius);
        }
    }

    private static void BoxH(float[] src, float[] dst, int w, int h, int r)
    {
        float norm = 1f / (2 * r + 1);
        for (int y = 0; y < h; y++)
        {
            int row = y * w;
            float acc = 0;
            // This primes a running sum over the window centred on x = 0, with out-of-range taps
            // clamped to the edge pixel.
            for (int d = -r; d <= r; d++) acc += src[row + Math.Clamp(d, 0, w - 1)];
            for (int x = 0; x < w; x++)
            {
                dst[row + x] = acc * norm;
                // The sliding window adds the next sample and drops the oldest, both edge-clamped,
                // so each pixel costs O(1) whatever the radius.
                acc += src[row + Math.Min(w - 1, x + r + 1)] - src[row + Math.Max(0, x - r)];
            }
        }
    }

    private static void BoxV(float[] src, float[] dst, int w, int h, int r)
    {
        float norm = 1f / (2 * r + 1);
        for (int x = 0; x < w; x++)
        {
            float acc = 0;
            for (int d = -r; d <= r; d++) acc += src[Math.Clamp(d, 0, h - 1) * w + x];
            for (int y = 0; y < h; y++)
            {
                dst[y * w + x] = acc * norm;
                acc += src[Math.Min(h - 1, y + r + 1) * w + x] - src[Math.Max(0, y - r) * w + x];
            }
        }
    }

    /// <summary>The picker's options, in presentation order.</summary>
    public static IReadOnlyList<(ArtisticEffect Value, string Label)> All { get; } =
    [
        (ArtisticEffect.PencilSketch, "Pencil Sketch"),
        (ArtisticEffect.LineDrawing, "Line Drawing"),
        (ArtisticEffect.Watercolor, "Watercolor"),
        (ArtisticEffect.Cartoon, "Paint (Cartoon)"),
        (ArtisticEffect.GlowEdges, "Glowing Edges"),
        (ArtisticEffect.Posterize, "Posterize"),
        (ArtisticEffect.Mosaic, "Mosaic"),
        (ArtisticEffect.Emboss, "Emboss"),
    ];
}
