using System.Globalization;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace NortaRo.Core.Media.Imaging;

/// <summary>
/// A picture's look, as a key and a per‑pixel transform: brightness, contrast,
/// recolour, colour key, sharpen, blur, artistic effect, saturation, temperature
/// and background cut. <see cref="Key"/> names the look for caching, and
/// <see cref="Apply(Span{byte}, int, int, PixelOrder)"/> runs it over RGBA or BGRA
/// buffers. <see cref="IsPixelIdentity"/> holds when applying it changes nothing.
/// </summary>
public sealed partial record PictureAdjust
{
    public PictureAdjust(double Brightness, double Contrast,
        Model.ImageRecolor Recolor, string? TintColor,
        string? TransparentColor, double Sharpen, double Blur,
        Model.ArtisticEffect Artistic = Model.ArtisticEffect.None, double ArtisticAmount = 0,
        double KeyTolerance = 10.0, double KeyFeather = 0,
        (double X, double Y)? KeySeed = null,
        double Saturation = 100, double Temperature = 6500, string? Background = null)
    {
        this.Brightness = Brightness;
        this.Contrast = Contrast;
        this.Recolor = Recolor;
        this.TintColor = TintColor;
        this.TransparentColor = TransparentColor;
        this.Sharpen = Sharpen;
        this.Blur = Blur;
        this.Artistic = Artistic;
        this.ArtisticAmount = ArtisticAmount;
        this.KeyTolerance = KeyTolerance;
        this.KeyFeather = KeyFeather;
        this.KeySeed = KeySeed;
        this.Saturation = Saturation;
        this.Temperature = Temperature;
        this.Background = Background;
    }

    public double Brightness { get; init; }

    public double Contrast { get; init; }

    public Model.ImageRecolor Recolor { get; init; }

    public string? TintColor { get; init; }

    public string? TransparentColor { get; init; }

    public double Sharpen { get; init; }

    public double Blur { get; init; }

    public Model.ArtisticEffect Artistic { get; init; }

    public double ArtisticAmount { get; init; }

    public double KeyTolerance { get; init; }

    public double KeyFeather { get; init; }

    public (double X, double Y)? KeySeed { get; init; }

    public double Saturation { get; init; }

    public double Temperature { get; init; }

    /// <summary>
    /// Where the picture stops. Inert by default, so <see cref="NeedsBaking"/> and
    /// <see cref="Key"/> are unchanged for a picture that never had a background
    /// taken off it.
    /// </summary>
    public string? Background { get; init; }

    /// <summary>The neutral saturation and temperature.</summary>
    public const double DefaultSaturation = 100.0;
    public const double DefaultTemperature = 6500.0;

    /// <summary>The span of the temperature slider.</summary>
    public const double MinTemperature = 4700.0;
    public const double MaxTemperature = 11200.0;

    /// <summary>
    /// The fixed‑colour key's reach per channel, on the 0–1 scale, used while the
    /// key's tolerance is left at its default.
    /// </summary>
    public const double TransparentTolerance = 0.1;

    /// <summary>The tolerance a key begins at.</summary>
    public const double DefaultKeyTolerance = 10.0;

    /// <summary>
    /// Feather's cap as a share of the frame's shorter edge, reached at a feather
    /// of 100.
    /// </summary>
    public const double MaxFeatherFraction = 0.03;

    /// <summary>
    /// The colour temperature's per‑channel multipliers. 6500 K is exactly neutral;
    /// any other value is a black body normalised against 6500 K.
    /// </summary>
    public static (double R, double G, double B) TemperatureGains(double kelvin)
    {
        // Exactly neutral returns unit gains. This way 6500 K is an exact identity, free of the
        // fit's rounding.
        if (Math.Abs(kelvin - DefaultTemperature) < 1e-6)
        {
            return (1, 1, 1);
        }

        var baseline = BlackBody(DefaultTemperature);
        // The fit is only defined over 1000–40000 K, so the input is clamped to that range first.
        var (r, g, b) = BlackBody(Math.Clamp(kelvin, 1000, 40000));
        // Each gain is the ratio of the 6500 K colour to the target colour, so a warmer target
        // lowers blue relative to red, and a cooler target does the opposite.
        double scale = baseline.R / r, gainG = baseline.G / g, gainB = baseline.B / b;

        // Normalised: unity on the hottest axis so nothing clips past 1.0.
        double peak = Math.Max(scale, Math.Max(gainG, gainB));
        return (scale / peak, gainG / peak, gainB / peak);
    }

    /// <summary>A black-body colour fit, 1000–40000 K, as 0–1 channels.</summary>
    public static (double R, double G, double B) BlackBody(double kelvin)
    {
        double t = kelvin / 100;
        double r, g;
        if (t <= 66)
        {
            r = 1;
            g = (99.47 * Math.Log(t) - 161.12) / 255;
        }
        else
        {
            r = 329.7 * Math.Pow(t - 60, -0.1332) / 255;
            g = 288.12 * Math.Pow(t - 60, -0.0755) / 255;
        }
        // Blue is 1 at or above 6600 K and 0 at or below 1900 K, with a log curve in between. The
        // t − 10 term stays positive because t > 19 on that branch.
        double b = t >= 66 ? 1 : t <= 19 ? 0
            : (138.52 * Math.Log(t - 10) - 305.04) / 255;
        // The floor of .001 keeps every channel above zero, since TemperatureGains divides by
        // these values.
        return (Math.Clamp(r, .001, 1), Math.Clamp(g, .001, 1), Math.Clamp(b, .001, 1));
    }

    /// <summary>The look of <paramref name="image"/>, taken from its own settings.</summary>
    public static PictureAdjust From(Model.ImageObject image, Func<string, string?>? resolveColor = null)
        => From(image, (Model.PictureLook?)null, resolveColor);

    /// <summary>
    /// The look of <paramref name="image"/>, with <paramref name="look"/> standing in
    /// for its own when given. Colours pass through <paramref name="resolveColor"/>
    /// and are normalised to #RRGGBB.
    /// </summary>
    public static PictureAdjust From(Model.ImageObject image, Model.PictureLook? look, Func<string, string?>? resolveColor = null)
    {
        string? Resolve(string? u) => u is null ? null : Hex(resolveColor?.Invoke(u) ?? u);

        ArgumentNullException.ThrowIfNull(image);
        // Without an explicit look, the image's own settings are used.
        look ??= Model.PictureLook.Of(image);

        // A tint with no colour named falls back to #4472C4.
        string? tint = look.Recolor == Model.ImageRecolor.Tint ? Resolve(look.RecolorColor) ?? "#4472C4" : null;
        // A seed is kept only for a contiguous key with both coordinates present. Otherwise the
        // key applies to matching pixels anywhere in the frame.
        bool keyed = image.TransparentColor is not null;
        (double X, double Y)? seed = keyed && image.TransparentContiguous
            && image.TransparentSeedX is double sx && image.TransparentSeedY is double sy
            ? (sx, sy) : null;

        return new PictureAdjust(
            look.Brightness, look.Contrast, look.Recolor, tint,
            Resolve(image.TransparentColor), image.Sharpen, look.Blur,
            image.Artistic,
            image.Artistic == Model.ArtisticEffect.None ? 0 : ArtisticEffects.Effective(image.ArtisticAmount),
            keyed ? image.TransparentTolerance : DefaultKeyTolerance,
            keyed ? image.TransparentFeather : 0,
            seed,
            look.Saturation, look.ColorTemperature,
            BackgroundRemoval.Parse(image.BackgroundRemoval) is { } cut ? BackgroundRemoval.Format(cut) : null);
    }

    /// <summary>True when applying this look leaves every pixel as it was.</summary>
    public bool IsPixelIdentity => Brightness == 0 && Contrast == 0
        && Recolor == Model.ImageRecolor.None && TransparentColor is null && Sharpen == 0
        && Artistic == Model.ArtisticEffect.None && !HasColorChange && Background is null;

    /// <summary>True when saturation or temperature differ from neutral.</summary>
    public bool HasColorChange => Math.Abs(Saturation - DefaultSaturation) > 1e-9
        || Math.Abs(Temperature - DefaultTemperature) > 1e-6;

    /// <summary>True when the look has to be baked into a bitmap.</summary>
    public bool NeedsBaking => Recolor is Model.ImageRecolor.BlackAndWhite or Model.ImageRecolor.Tint
        || TransparentColor is not null || Sharpen > 0 || Artistic != Model.ArtisticEffect.None
        || HasColorChange || Background is not null;

    /// <summary>True when the look can make pixels transparent.</summary>
    public bool ProducesAlpha => TransparentColor is not null
        || Recolor == Model.ImageRecolor.Washout || Background is not null;

    /// <summary>
    /// The look's identity: two looks with the same key render the same pixels.
    /// </summary>
    public string Key
    {
        get
        {
            string s = FormattableString.Invariant(
                $"b{Brightness:0.#}c{Contrast:0.#}r{(int)Recolor}{TintColor}t{TransparentColor}s{Sharpen:0.#}{(Artistic == 0 ? "" : $"a{(int)Artistic}x{ArtisticAmount:0.#}")}{KeyPart}{ColorPart}{BackgroundPart}");
            // The '#' is stripped from every colour in the key, so "#4472C4" contributes "4472C4".
            return s.Replace("#", "", StringComparison.Ordinal);
        }
    }

    /// <summary>
    /// Temperature is written to whole kelvin. Two looks that differ by less than 0.5 K share a
    /// key.
    /// </summary>
    private string ColorPart => HasColorChange
        ? FormattableString.Invariant($"u{Saturation:0.#}k{Temperature:0}") : "";

    /// <summary>
    /// The background text goes in as a hash of eight hex digits, so the key stays short however
    /// long the description is.
    /// </summary>
    private string BackgroundPart => Background is null ? ""
        : "g" + StableHash(Background).ToString("x8", CultureInfo.InvariantCulture);

    /// <summary>FNV‑1a over the text's characters, the same in every process.</summary>
    private static uint StableHash(string text)
    {
        // FNV‑1a 32‑bit offset basis and prime. string.GetHashCode is randomised per process, so
        // it could not give a key that is stable across runs.
        uint hash = 2166136261;
        foreach (char c in text)
        {
            hash ^= c;
            // Wraparound on overflow is part of the hash, so the multiply is unchecked.
            hash = unchecked(hash * 16777619);
        }
        return hash;
    }

    /// <summary>
    /// The colour key's tolerance, feather and seed, when any of them differ from a
    /// plain colour key.
    /// </summary>
    private string KeyPart => TransparentColor is null
        || (KeyTolerance == DefaultKeyTolerance && KeyFeather == 0 && KeySeed is null) ? "" : FormattableString.Invariant(
            $"k{KeyTolerance:0.#}f{KeyFeather:0.#}{(KeySeed is { } s ? $"p{s.X:0.###}_{s.Y:0.###}" : "")}");

    /// <summary>
    /// Whether the colour key needs a mask over the whole frame — a flood fill from
    /// the seed, or a feather that blurs the cut — rather than a per‑pixel test.
    /// </summary>
    public bool KeyNeedsMask => TransparentColor is not null
        && (KeySeed is not null || KeyFeather > 0);

    /// <summary>
    /// The whole frame: background cut and colour key mask taken from the picture
    /// as given, then the artistic effect, then the per‑pixel colour pass.
    /// </summary>
    public void Apply(Span<byte> pixels, int width, int height, PixelOrder order)
    {
        var background = BackgroundRemoval.Parse(Background);
        // With no seeded or feathered key, no key under an effect and no background cut, no frame
        // mask is needed, and the key runs as the per‑pixel test inside ApplyCore.
        bool keyUnderEffect = TransparentColor is not null && Artistic != Model.ArtisticEffect.None;
        if (!KeyNeedsMask && !keyUnderEffect && background is null)
        {
            ArtisticEffects.Apply(pixels, width, height, order, Artistic, ArtisticAmount);
            Apply(pixels, order);
            return;
        }
        // The background is where the background is *before* the frame is drawn:
        // an effect that lifted the edge afterwards would break exactly what it
        // needed to, so the mask is taken of the picture as given.
        var background_mask = background is null ? null
            : BackgroundRemoval.Mask(pixels, width, height, order, background);

        // The mask is of the picture as given — BEFORE the frame is drawn, since an
        // effect that changed the colours would change what counted as background.
        float[]? mask = KeyNeedsMask || keyUnderEffect ? TransparencyMask(pixels, width, height, order) : null;

        // The effect runs after both masks are taken and before the colour pass.
        ArtisticEffects.Apply(pixels, width, height, order, Artistic, ArtisticAmount);

        // The colour pass runs with the colour key off: the mask IS the cut, and the
        // matrix's hard clip would undo the feather.
        ApplyCore(pixels, order, useKey: mask is null);
        // This loop assumes pixels holds at least width × height four‑byte pixels. The masks are
        // indexed per pixel, not per byte.
        for (int p = 0; p < width * height; p++)
        {
            // Two cuts, one survivor: the picture's colour key and its background
            // are independent judgements about the same pixel, and a pixel survives
            // only if it is kept by both.
            float keep = (1f - (mask?[p] ?? 0)) * (1f - (background_mask?[p] ?? 0));
            if (keep < 1)
            {
                // Alpha is scaled rather than set, so a pixel that was already part‑transparent
                // stays proportionally so. Only the alpha byte changes.
                pixels[p * 4 + 3] = (byte)Math.Round(pixels[p * 4 + 3] * keep);
            }
        }
    }

    /// <summary>
    /// The default tolerance of 10 maps to TransparentTolerance (0.1 per channel). Any other value
    /// is read as a percentage, so 25 gives 0.25. The tiny epsilon keeps a channel that sits
    /// exactly on the boundary inside the key despite floating‑point rounding.
    /// </summary>
    private double Tolerance => KeyTolerance == DefaultKeyTolerance ? TransparentTolerance
        : Math.Clamp(KeyTolerance, 0, 100) / 100.0 + 1e-9;

    /// <summary>
    /// KeyFeather as the blur radius a frame of real size uses. 0 is the hard cut;
    /// the rest is a share of the picture's shorter edge, up to
    /// <see cref="MaxFeatherFraction"/>, and never narrower than a single pixel.
    /// </summary>
    public int FeatherRadius(int width, int height) => KeyFeather <= 0 ? 0
        : Math.Max(1, (int)Math.Round(Math.Clamp(KeyFeather, 0, 100) / 100.0 * MaxFeatherFraction * Math.Min(width, height)));

    /// <summary>
    /// A box blur of <paramref name="m"/>, in place — separable, so
    /// <paramref name="r"/> changes the cost linearly rather than quadratically.
    /// It turns a hard edge of a mask into a ramp of even width. Edge pixels repeat
    /// rather than falling off the end, so a cut that reaches the frame's border
    /// does not feather into nothing.
    /// </summary>
    private static void BoxBlur(float[] m, int w, int h, int r)
    {
        // One scratch line, long enough for a row or a column, is reused by both passes.
        var tmp = new float[Math.Max(w, h)];
        for (int y = 0; y < h; y++)
        {
            BlurLine(m, y * w, 1, w, r, tmp);
        }
        for (int x = 0; x < w; x++)
        {
            BlurLine(m, x, w, h, r, tmp);
        }
    }

    /// <summary>
    /// One running sum per line, so cost is independent of the radius: add the
    /// pixel entering the window, drop the one leaving it, and read the mean off.
    /// </summary>
    private static void BlurLine(float[] m, int start, int step, int len, int r, float[] tmp)
    {
        double sum = 0;
        // This primes the window centred on index 0. Indices before the start clamp to the first
        // element, so the edge value is counted r extra times rather than counted as zero.
        for (int i = -r; i <= r; i++)
        {
            sum += m[start + Math.Clamp(i, 0, len - 1) * step];
        }
        for (int i = 0; i < len; i++)
        {
            // The mean is written to tmp and not back into m, because later windows in the same
            // line still read the unblurred values.
            tmp[i] = (float)(sum / (2 * r + 1));
            // The next window is formed only after the current mean is stored: add the element at
            // i + r + 1 and drop the one at i − r, both clamped to the line.
            sum += m[start + Math.Clamp(i + r + 1, 0, len - 1) * step]
                 - m[start + Math.Clamp(i - r, 0, len - 1) * step];
        }
        for (int i = 0; i < len; i++)
        {
            m[start + i * step] = tmp[i];
        }
    }

    public void Apply(Span<byte> pixels, PixelOrder order)
    {
        ApplyCore(pixels, order, useKey: true);
    }

    private void ApplyCore(Span<byte> pixels, PixelOrder order, bool useKey)
    {
        // Pixels are read four bytes at a time, so a partial pixel at the end is rejected rather
        // than overrunning the span.
        if (pixels.Length % 4 != 0)
        {
            throw new ArgumentException("Four bytes per pixel expected.", nameof(pixels));
        }

        // Red is byte 2 in BGRA order.
        int r = order == PixelOrder.Bgra8 ? 2 : 0, b = order == PixelOrder.Bgra8 ? 0 : 2;
        // Brightness 100 gives a gain of 1.7, and −100 gives 0.3. Contrast −100 makes cut 0, which
        // flattens every channel to 0.5. Contrast 100 doubles each channel's distance from 0.5.
        double gain = 1 + Brightness / 100.0 * 0.7;
        double cut = 1 + Contrast / 100.0;

        // The key is one colour, but a real picture's backdrop is not one value —
        // shading, a render's own dither, JPEG noise. Tolerance is how far a pixel
        // may drift and still go out together.
        (double r, double g, double b)? key = useKey && TransparentColor is string t ? ParseHex(t) : null;
        double tol = Tolerance;
        // A tint with no colour named uses #4472C4.
        (double r, double g, double b) tint = TintColor is { } hTint ? ParseHex(hTint) : (0.27, 0.45, 0.77);

        // Saturation 0–400 becomes a factor of 0–4. Zero gives pure luma, and 200 doubles each
        // channel's distance from luma.
        var saturation = Math.Clamp(Saturation, 0, 400) / DefaultSaturation;
        var temperature = TemperatureGains(Temperature);
        // Tuple equality compares each gain exactly. Only the exact neutral short‑circuit yields
        // (1, 1, 1) and skips the multiply.
        bool tempered = temperature != (1, 1, 1);

        for (int i = 0; i < pixels.Length; i += 4)
        {
            double rr = pixels[i + r] / 255.0, gg = pixels[i + 1] / 255.0, bb = pixels[i + b] / 255.0;
            double a = pixels[i + 3] / 255.0;

            // The key is tested on the pixel as it arrives, before brightness, contrast or colour
            // change, so those sliders do not move what counts as the key colour.
            if (key is (double kr, double kg, double kb)
                && Math.Abs(rr - kr) <= tol && Math.Abs(gg - kg) <= tol && Math.Abs(bb - kb) <= tol)
            {
                a = 0;
            }

            if (gain != 1) { rr *= gain; gg *= gain; bb *= gain; }
            if (cut != 1) { rr = (rr - 0.5) * cut + 0.5; gg = (gg - 0.5) * cut + 0.5; bb = (bb - 0.5) * cut + 0.5; }
            rr = Math.Clamp(rr, 0, 1); gg = Math.Clamp(gg, 0, 1); bb = Math.Clamp(bb, 0, 1);

            if (saturation != 1)
            {
                var lum = Luma(rr, gg, bb);
                rr = Math.Clamp(lum + (rr - lum) * saturation, 0, 1);
                gg = Math.Clamp(lum + (gg - lum) * saturation, 0, 1);
                bb = Math.Clamp(lum + (bb - lum) * saturation, 0, 1);
            }

            if (tempered)
            {
                // After normalisation every gain is at most 1, so this cannot push a channel above
                // 1.
                rr *= temperature.R; gg *= temperature.G; bb *= temperature.B;
            }

            switch (Recolor)
            {
                case Model.ImageRecolor.Grayscale:
                {
                    var l = Luma(rr, gg, bb); rr = gg = bb = l; break;
                }
                case Model.ImageRecolor.Sepia:
                {
                    var nr = 0.5144 * rr + 0.6152 * gg + 0.1512 * bb;
                    var ng = 0.2792 * rr + 0.7488 * gg + 0.1344 * bb;
                    var nb = 0.2176 * rr + 0.4272 * gg + 0.3048 * bb;
                    // The sepia weights sum to more than 1 for red and green, so those results are
                    // capped at 1. All inputs are non‑negative, so no lower clamp is needed.
                    rr = Math.Min(1, nr); gg = Math.Min(1, ng); bb = Math.Min(1, nb);
                    break;
                }
                case Model.ImageRecolor.Washout:
                    // Washout changes only alpha, to 45% of the incoming value. This is why it
                    // counts under ProducesAlpha.
                    a *= 0.45; break;
                case Model.ImageRecolor.BlackAndWhite:
                {
                    // Bitonal threshold at 0.5.
                    var l = Luma(rr, gg, bb) >= 0.5 ? 1.0 : 0; rr = gg = bb = l; break;
                }
                case Model.ImageRecolor.Tint:
                {
                    // Dark half ramps from black to the tint, light half from the
                    // tint to white.
                    var l = Luma(rr, gg, bb);
                    // For example, a luma of 0.25 gives half the tint colour, and a luma of 0.75
                    // gives the tint halfway to white.
                    if (l < 0.5) { rr = tint.r * (l * 2); gg = tint.g * (l * 2); bb = tint.b * (l * 2); }
                    else { var m = (l - 0.5) * 2; rr = tint.r + (1 - tint.r) * m; gg = tint.g + (1 - tint.g) * m; bb = tint.b + (1 - tint.b) * m; }
                    break;
                }
                default: break;    // no recolour
            }

            // Every channel is within 0–1 by this point, so the byte casts cannot wrap.
            pixels[i + r] = (byte)Math.Round(rr * 255);
            pixels[i + 1] = (byte)Math.Round(gg * 255);
            pixels[i + b] = (byte)Math.Round(bb * 255);
            pixels[i + 3] = (byte)Math.Round(a * 255);
        }
    }

    private static double Luma(double r, double g, double b) => .2126 * r + .7152 * g + .0722 * b;

    private static string? Hex(string? c)
    {
        // Normalised to upper-case #RRGGBB so colours compare literally.
        if (c is null || c.Length < 7 || c[0] != '#' || !int.TryParse(c.AsSpan(1, 6),
            NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _))
        {
            return null;
        }
        // Anything after the six hex digits, such as an alpha pair, is dropped.
        return c[..7].ToUpperInvariant();
    }

    /// <summary>Unquantised 0–1 channels.</summary>
    private static (double R, double G, double B) ParseHex(string hex)
    {
        // This expects '#' followed by six hex digits. Colours coming through From have already
        // been normalised by Hex.
        int v = int.Parse(hex.AsSpan(1, 6), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        return ((v >> 16 & 0xFF) / 255.0, (v >> 8 & 0xFF) / 255.0, (v & 0xFF) / 255.0);
    }

    public void Deconstruct(out double Brightness, out double Contrast,
        out Model.ImageRecolor Recolor, out string? TintColor,
        out string? TransparentColor, out double Sharpen, out double Blur,
        out Model.ArtisticEffect Artistic, out double ArtisticAmount,
        out double KeyTolerance, out double KeyFeather,
        out (double X, double Y)? KeySeed,
        out double Saturation, out double Temperature, out string? Background)
    {
        Brightness = this.Brightness;
        Contrast = this.Contrast;
        Recolor = this.Recolor;
        TintColor = this.TintColor;
        TransparentColor = this.TransparentColor;
        Sharpen = this.Sharpen;
        Blur = this.Blur;
        Artistic = this.Artistic;
        ArtisticAmount = this.ArtisticAmount;
        KeyTolerance = this.KeyTolerance;
        KeyFeather = this.KeyFeather;
        KeySeed = this.KeySeed;
        Saturation = this.Saturation;
        Temperature = this.Temperature;
        Background = this.Background;
    }
}
