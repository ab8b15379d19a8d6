using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Unicode;
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Shapes;

namespace NortaRo.Core.Model;

/// <summary>
/// The values both marker hosts agree on. These match the marker experience that already
/// exists in start.html and the panorama tutorial, so a preserved marker keeps its shape.
/// </summary>
public static class MarkerDefaults
{
    /// <summary>
    /// Default label box size; Place and Label clamp any stored size through ClampSide before using
    /// it.
    /// </summary>
    public const double LabelWidth = 260;
    public const double LabelHeight = 150;
    public const double MinLabel = 80;

    public const double MaxLabel = 1200;

    public const double Gap = 18;
    /// <summary>
    /// Default offset centres the 260-wide label over the dot: -130 is half the width, and -184 is
    /// the 150 height plus a gap above it.
    /// </summary>
    public const double LabelX = -130, LabelY = -184;

    /// <summary>Right of the dot and roughly level with it.</summary>
    public const double SideLabelX = 34, SideLabelY = -75;

    /// <summary>
    /// Font sizes and outline width for the note; EmptyBody uses BodySize so a new body matches the
    /// default.
    /// </summary>
    public const double TitleSize = 18, BodySize = 14, OutlineWidth = 1.5;
    public const string Fill = "#FFFFFF", Outline = "#5B6472", IconColor = "#2B7DE9";
    public const string DarkText = "#1F2937", LightText = "#FFFFFF";

    /// <summary>Contrast floor for the composited fill behind text.</summary>
    public const double MinTextContrast = 3;

    /// <summary>
    /// Prompt text for a marker whose title or body is still empty.
    /// </summary>
    public const string TitlePlaceholder = "Click to add title";
    public const string BodyPlaceholder = "Click to add description";

    /// <summary>IMarkerContent property names to preserved model properties.</summary>
    public static string ModelProperty(IMarkerContent m, string contractName) => (m, contractName) switch
    {
        (MarkerObject, "Body") => nameof(MarkerObject.Content),
        (MarkerObject, "IconKey") => nameof(MarkerObject.Icon),
        (MarkerObject, "IconColor") => nameof(MarkerObject.Fill),
        (PanoramaHotspot, "Title") => nameof(PanoramaHotspot.Label),
        (PanoramaHotspot, "IconKey") => nameof(PanoramaHotspot.Glyph),
        (Model3DHotspot, "Title") => nameof(Model3DHotspot.Label),
        (Model3DHotspot, "IconKey") => nameof(Model3DHotspot.Glyph),
        _ => contractName
    };

    /// <summary>
    /// The text colour to keep the note readable against <paramref name="fill"/>: null when
    /// the user's own note text already validates, otherwise dark or, when needed, white.
    /// </summary>
    public static string? AutoTextColor(string? fill, string themeText)
    {
        // An unparseable fill or theme colour yields null, so the caller keeps the text colour it
        // already has.
        if (!ColorValue.TryParse(fill, out var fr, out var fgc, out var fb, out var fa)
            || !ColorValue.TryParse(themeText, out var tr, out var tg, out var tb, out _))
            return null;
        // The fill is composited over white first, so a half-transparent fill is judged by the
        // colour it actually shows.
        var composite = ColorMath.Over(fr, fgc, fb, fa, (255, 255, 255));
        return ColorMath.ContrastRatio((tr, tg, tb), composite) >= MinTextContrast
            ? null
            : ColorMath.ContrastRatio((31, 41, 55), composite) >= ColorMath.ContrastRatio((255, 255, 255), composite)
                ? DarkText : LightText;
    }

    /// <summary>
    /// Out-of-range or non-finite sizes become 80..1200; NaN or infinity falls to the 80 minimum.
    /// </summary>
    public static double ClampSide(double v) => double.IsFinite(v) ? Math.Clamp(v, MinLabel, MaxLabel) : MinLabel;

    /// <summary>
    /// Offsets are limited to ±4000 and a non-finite offset becomes 0, which keeps a corrupt value
    /// from pushing the label off the page.
    /// </summary>
    public static double ClampOffset(double v) => double.IsFinite(v) ? Math.Clamp(v, -4000, 4000) : 0;

    /// <summary>An empty note body in the marker's body size.</summary>
    public static RichText EmptyBody() => RichText.FromPlain("", BodySize);

    /// <summary>
    /// A body that holds only whitespace counts as empty.
    /// </summary>
    public static bool HasBody(this IMarkerContent m) => !string.IsNullOrWhiteSpace(m.Body?.PlainText);

    /// <summary>
    /// Copies every IMarkerContent property by reflection, so a property added to the interface is
    /// copied without changing this method.
    /// </summary>
    public static void CopyTo(this IMarkerContent from, IMarkerContent to)
    {
        foreach (var name in PropertyNames)
        {
            var property = typeof(IMarkerContent).GetProperty(name)!;
            property.SetValue(to, property.GetValue(from));
        }
    }

    /// <summary>
    /// Read once from the interface; a property that lacks a public setter on the target would make
    /// CopyTo throw.
    /// </summary>
    public static IReadOnlyList<string> PropertyNames { get; } =
        typeof(IMarkerContent).GetProperties().Select(p => p.Name).ToList();
}

public static class MarkerLayout
{
    /// <summary>
    /// dx and dy pick the side: positive places the label after the dot, negative before it, zero
    /// centres it. Example: w=260, radius=10, dx=-1 gives gap 28 and x = -288.
    /// </summary>
    public static (double X, double Y) Place(double w, double h, double radius, int dx, int dy)
    {
        w = MarkerDefaults.ClampSide(w);
        h = MarkerDefaults.ClampSide(h);
        // The radius is floored at 4, so a tiny dot still leaves at least a 22 gap.
        var gap = Math.Max(4, radius) + MarkerDefaults.Gap;
        var x = dx > 0 ? gap : dx < 0 ? -gap - w : -w / 2;
        var y = dy > 0 ? gap : dy < 0 ? -gap - h : -h / 2;
        return (x, y);
    }
}
