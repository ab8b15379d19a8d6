using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// Resource-driven styling for composed controls, in two directions.
///
/// <see cref="Use"/> gives the control a TRACKING default: while the host provides the
/// palette it follows the theme live (<c>SetResourceReference</c> keeps a
/// <c>DynamicResource</c> alive), and only when the key is absent does it install a FROZEN
/// fallback — your choice, not ours, wins whenever it exists.
///
/// <see cref="Get"/> resolves a key eagerly and snapshots it. That is deliberate and needs a
/// word: it is for DESTINATIONS that rasterise a colour rather than bind it — a
/// <see cref="System.Windows.Media.DrawingImage"/> embedding an <c>SvgColourServer</c> holds
/// whatever string it was built with, and it cannot be rebuilt per theme because it is also
/// the document the preview and the render pipeline consume. Those re-render explicitly
/// rather than tracking, so a snapshot taken at that moment is the CORRECT colour, not a
/// stale one. Everywhere that can track should use <see cref="Use"/>; <see cref="Get"/> is
/// for the places that cannot, and it re-reads at each explicit re-render.
///
/// Keys match <c>Styles/Theme.Colours.xaml</c>; the fallbacks mirror its light values so a
/// control looks right even outside the application.
/// </summary>
internal static class ControlLook
{
    /// <summary>
    /// Frozen brushes can be shared by every control and across threads, which lets this one static
    /// table serve all callers.
    /// </summary>
    private static readonly Dictionary<string, Brush> s_fallback = new()
    {
        ["InputBackgroundBrush"] = Freeze(Colors.White),
        ["InputBorderBrush"] = Freeze(Color.FromRgb(0xCB, 0xD5, 0xE1)),
        ["InputHoverBorderBrush"] = Freeze(Color.FromRgb(0x94, 0xA3, 0xB8)),
        ["TextPrimaryBrush"] = Freeze(Color.FromRgb(0x1F, 0x29, 0x37)),
        ["TextSecondaryBrush"] = Freeze(Color.FromRgb(0x64, 0x74, 0x8B)),
        ["TextDisabledBrush"] = Freeze(Color.FromRgb(0xA0, 0xAE, 0xC0)),
        ["HoverBackgroundBrush"] = Freeze(Color.FromRgb(0xF1, 0xF5, 0xF9)),
        ["SelectedBackgroundBrush"] = Freeze(Color.FromRgb(0xDB, 0xEA, 0xFE)),
        ["SelectedBorderBrush"] = Freeze(Color.FromRgb(0x3B, 0x82, 0xF6)),
        ["AccentBrush"] = Freeze(Color.FromRgb(0x25, 0x63, 0xEB)),
        ["AccentForegroundBrush"] = Freeze(Colors.White),
        ["OverrideBrush"] = Freeze(Color.FromRgb(0x7C, 0x3A, 0xED)),
        ["PaneBackgroundBrush"] = Freeze(Color.FromRgb(0xF8, 0xFA, 0xFC)),
    };

    private static Brush Freeze(Color c)
    {
        var b = new SolidColorBrush(c);
        b.Freeze();
        return b;
    }

    /// <summary>Bind <paramref name="dp"/> to the resource, tracking theme live.</summary>
    public static void Use(FrameworkElement fe, DependencyProperty dp, string key)
    {
        // Only application-level resources are checked. A key that exists but holds something
        // other than a Brush counts as absent and gets the fallback.
        if (Application.Current?.TryFindResource(key) is Brush)
        {
            fe.SetResourceReference(dp, key);
            return;
        }
        // A key with no fallback leaves the property untouched, so it keeps its default or earlier
        // value.
        if (s_fallback.TryGetValue(key, out var b))
            fe.SetValue(dp, b);
    }

    public static void Use(FrameworkContentElement fe, DependencyProperty dp, string key)
    {
        if (Application.Current?.TryFindResource(key) is Brush)
        {
            fe.SetResourceReference(dp, key);
            return;
        }
        if (s_fallback.TryGetValue(key, out var b))
            fe.SetValue(dp, b);
    }

    /// <summary>
    /// The CURRENT value of a resource key, NOT something to bind — see the class doc for
    /// why the distinction is the whole API. Always resolves to a <see cref="Brush"/>.
    /// </summary>
    public static Brush Get(string key) =>
        Application.Current?.TryFindResource(key) as Brush
        ?? s_fallback.GetValueOrDefault(key, Brushes.Gray)!;

    /// <summary>
    /// Equality for the change-detection guards in the editors. Two nulls are equal; values
    /// that both read as numbers compare with a small relative tolerance, whatever their boxed
    /// type; anything else, enums included, compares by its text, ignoring case.
    /// </summary>
    public static bool SameValue(object? a, object? b)
    {
        if (a is null || b is null)
            return a is null && b is null;
        // The tolerance scales with the first argument and is at least absolute 0.0005. For
        // example, x=1000 allows a difference up to 0.5, while x=0.2 allows 0.0005. Numeric
        // strings also land here, so "1.0" equals 1.
        if (ToDouble(a) is double x && ToDouble(b) is double y)
            return System.Math.Abs(x - y) < 0.0005 * System.Math.Max(1, System.Math.Abs(x));
        return string.Equals(a.ToString(), b.ToString(), System.StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A boxed number, or a string in invariant numeric format, as a <c>double</c>;
    /// <c>null</c> for anything else.
    /// </summary>
    public static double? ToDouble(object? v) => v switch
    {
        double d => d,
        float f => f,
        int i => i,
        long l => l,
        decimal m => (double)m,
        string s when double.TryParse(s, System.Globalization.NumberStyles.Float,
                                       System.Globalization.CultureInfo.InvariantCulture, out var d) => d,
        _ => null,
    };
}
