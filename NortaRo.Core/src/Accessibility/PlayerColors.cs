using NortaRo.Core.Model;

namespace NortaRo.Core.Accessibility;

/// <summary>
/// The readable colours of the player's own chrome — chiefly the tabs, which are a course's own
/// wayfinding on every page. The author's colours are resolved through the theme, and the
/// built-in light or dark colours fill in whatever the author has left unset.
/// </summary>
public static class PlayerColors
{
    /// <summary>The built-in chrome colours for a course whose author has chosen nothing.</summary>
    public const string LightBackground = "#F8FAFC";
    /// <summary>
    /// Dark text and the dark background share one value, so each theme mirrors the other.
    /// </summary>
    public const string LightText = "#0F172A";
    public const string DarkBackground = "#0F172A";
    public const string DarkText = "#E2E8F0";

    /// <summary>The fill wherever no accent is set.</summary>
    public const string DefaultAccent = "#2563EB";

    /// <summary>The colour the chrome paints behind itself: the author's, resolved, or the
    /// built-in light or dark background.</summary>
    public static string? Background(Project p) => p.Theme.ResolveColor(p.Player.ChromeBackground)
        ?? (p.Player.DarkChrome ? DarkBackground : LightBackground);

    /// <summary>The foreground that actually paints on <see cref="Background"/>: the author's,
    /// resolved, or the built-in light or dark text.</summary>
    public static string Text(Project p) => p.Theme.ResolveColor(p.Player.ChromeText)
        ?? (p.Player.DarkChrome ? DarkText : LightText);

    /// <summary>The accent, resolved: the author's accent, else the theme's first accent, else
    /// the built-in blue.</summary>
    public static string Accent(Project p) => p.Theme.ResolveColor(p.Player.AccentColor)
        ?? p.Theme.ResolveColor("@accent1") ?? DefaultAccent;

    /// <summary>The ratio of two colours, in the palette's own terms.</summary>
    public static double? Contrast(Project p, string a, string b)
    {
        // A name is resolved through the theme first; if that gives null, the string is parsed as
        // a literal colour. Alpha is ignored here.
        if (!ColorValue.TryParse(p.Theme.ResolveColor(a) ?? a, out var ar, out var ag, out var ab, out _)
            || !ColorValue.TryParse(p.Theme.ResolveColor(b) ?? b, out var br, out var bg, out var bb, out _))
            return null;
        return ColorMath.ContrastRatio((ar, ag, ab), (br, bg, bb));
    }

    /// <summary>The foreground where the accent falls short of the three-to-one a user interface
    /// element is required against the background (SC 1.4.11), so the focus ring stays visible;
    /// <c>null</c> where the accent serves.</summary>
    public static string? FocusRing(Project p)
        => Contrast(p, Accent(p), Background(p)) is < 3.0 ? Text(p) : null;

    /// <summary>The content of a filled accent control — a slider's knob, a switch's thumb, a
    /// checkbox's mark: black where white does not reach 4.5 against the accent and black reads
    /// better, otherwise <c>null</c> for the default.</summary>
    public static string? AccentText(Project p)
    {
        var accent = Accent(p);
        // Black is chosen only when white fails 4.5 and black beats it. An unparseable accent
        // yields null.
        return Contrast(p, accent, "#FFFFFF") is { } white && white < 4.5
            && Contrast(p, accent, "#000000") is { } black && black > white ? "#000000"
            : null;
    }

    /// <summary>The author's own ink where it reads against the colour behind it, and otherwise
    /// the nearest shade that does — so text set over an image the author has to make readable
    /// (WCAG 1.4.3) is made readable without repainting the design.
    ///
    /// <para>The nearest is found by walking the ink in tenths toward whichever of black and white
    /// contrasts the most against the background, and taking the first shade that reads; the
    /// endpoint itself when none does.</para></summary>
    public static (byte R, byte G, byte B) ReadableInk((byte R, byte G, byte B) background, (byte R, byte G, byte B) preferred, double minRatio = 4.5)
    {
        // Rounds half up. For example from 100 toward 0 at step 3: 100 − 30 = 70.
        static byte Mix(byte from, byte to, int step) =>
            (byte)Math.Floor(from + (to - from) * step / 10.0 + 0.5);
        if (ColorMath.ContrastRatio(preferred, background) >= minRatio) return preferred;
        var black = ((byte)0, (byte)0, (byte)0);
        var white = ((byte)255, (byte)255, (byte)255);
        // Ties go to black.
        var endpoint = ColorMath.ContrastRatio(black, background) >= ColorMath.ContrastRatio(white, background) ? black : white;
        // Walk by integer steps toward the endpoint and return at the first shade that clears the
        // ratio: a floating-point `t += 0.1` accumulates its own error and can stop a hair short
        // where a full step would reach within tolerance.
        for (var step = 1; step <= 10; step++)
        {
            var candidate = (Mix(preferred.R, endpoint.Item1, step),
                             Mix(preferred.G, endpoint.Item2, step),
                             Mix(preferred.B, endpoint.Item3, step));
            if (ColorMath.ContrastRatio(candidate, background) >= minRatio) return candidate;
        }
        // Reached only when even the pure endpoint misses the ratio; it is then the best contrast
        // available.
        return endpoint;
    }

    /// <summary>The same over an opaque backing, as the literal that will actually be painted on
    /// it, or <c>null</c> when either colour cannot be parsed.</summary>
    public static string? ReadableInk(string background, string preferred, double minRatio = 4.5, string? under = "#FFFFFF")
    {
        if (!ColorValue.TryParse(background, out var br, out var bg, out var bb, out var ba)) return null;
        if (!ColorValue.TryParse(preferred, out var fr, out var fg, out var fb, out _)) return null;
        // A translucent background is composited over the backing; if that backing is missing or
        // unparseable, white is used.
        var backing = ba != 255 && ColorValue.TryParse(under, out var ur, out var ug, out var ub, out _) ? (ur, ug, ub) : ((byte)255, (byte)255, (byte)255);
        var over = ba == 255 ? (br, bg, bb) : ColorMath.Over(br, bg, bb, ba, backing);
        var (r, g, b) = ReadableInk(over, (fr, fg, fb), minRatio);
        // The result is always fully opaque, whatever alpha the preferred colour had.
        return ColorValue.Format(r, g, b, 255);
    }
}
