using System.Collections.Concurrent;
using System.Globalization;
using NortaRo.Core.Model;
using NortaRo.Core.Shapes;

namespace NortaRo.Core.Shapes.Icons;

/// <summary>
/// Icons in geometry space. Parsed outlines are cached per icon; scaling builds a transformed copy,
/// so the cached outline is never changed.
/// </summary>
public static class IconOutline
{
    public const double ReferenceSize = 64;
    public const double GridStrokeScale = 0.375;

    /// <summary>
    /// The live stroke of an icon whose stroke weight is given at <see cref="ReferenceSize"/>. At 64px this
    /// yields the weight unchanged; at any other size the stroke scales with the smaller extent of the icon.
    /// </summary>
    public static double DrawnStroke(double weight, double width, double height)
        => Math.Max(0, weight) * Math.Max(0, Math.Min(width, height)) / ReferenceSize;
    private static readonly ConcurrentDictionary<string, PathBuilder> Parsed = new();

    /// <summary>Path data in viewBox units.</summary>
    public static ShapePath Native(IconDefinition icon) => Parse(icon).Build(closed: false);

    /// <summary>Path data fitted and centred inside a width×height box, uniform scale only.</summary>
    public static ShapePath Build(IconDefinition icon, double width, double height)
    {
        // Scale comes from the shorter side, so a 100×50 box gives 50/24 ≈ 2.08 and the glyph
        // stays square; a negative extent clamps to scale 0.
        var scale = Math.Max(0, Math.Min(width, height)) / IconDefinition.Grid;
        // The leftover space is split evenly: in a 100×50 box the 50-unit glyph starts at x 25 and
        // y 0.
        var ox = (width - IconDefinition.Grid * scale) / 2;
        var oy = (height - IconDefinition.Grid * scale) / 2;
        // Transform yields a new builder, so the cached outline shared by every caller keeps its
        // viewBox coordinates.
        return Parse(icon).Transform(p => new PointD(ox + p.X * scale, oy + p.Y * scale)).Build(closed: false);
    }

    /// <summary>
    /// The bundled catalogue's entry for <c>iconId</c>, falling back to the star glyph, then to the first
    /// glyph, if the id is not shipped. Never null — an icon shape always has something to draw.
    /// </summary>
    public static IconDefinition Resolve(string? iconId, IIconSource? source = null)
    {
        source ??= IconLibrary.Default;
        // Falls through three levels: the requested id, then the star glyph, then the first icon;
        // an empty catalogue throws here.
        return (iconId is null ? null : source.Find(iconId)) ?? source.Find(IconLibrary.FallbackId) ?? source.Icons[0];
    }

    /// <summary>Stroke width in device pixels for a square icon of side <paramref name="size"/>: about 2 device px
    /// at the Lucide design grid, scaling linearly with the icon.</summary>
    public static double ProportionalStroke(double size)
        => Math.Round(Math.Max(0.5, size * IconDefinition.DesignStroke / IconDefinition.Grid), 2);

    /// <summary>
    /// The key includes the path data as well as the id, so two definitions sharing an id but drawn
    /// differently get separate cache entries.
    /// </summary>
    private static PathBuilder Parse(IconDefinition icon) =>
        Parsed.GetOrAdd(icon.Id + "|" + icon.PathData, _ => ParsePath(icon.PathData));

    // The starter set uses only M/L/C/Z, absolute. Anything else is a catalogue bug, so it fails loudly.
    public static PathBuilder ParsePath(string d)
    {
        var b = new PathBuilder();
        var i = 0;
        double Next()
        {
            while (i < d.Length && (d[i] == ' ' || d[i] == ',')) i++;
            // An empty run of number characters makes start equal i, which is reported as a bad
            // number rather than read as zero.
            var start = i;
            while (i < d.Length && (char.IsDigit(d[i]) || d[i] is '+' or '-' or '.' or 'E' or 'e')) i++;
            return start == i || !double.TryParse(d.AsSpan(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture, out var v)
                ? throw new FormatException($"Bad number at {start} in icon path.") : v;
        }
        while (i < d.Length)
        {
            // The index moves past the command letter before its operands are read, so the error
            // message reads d[i - 1].
            switch (d[i++])
            {
                // Arguments are evaluated left to right in C#, so the coordinates are consumed in
                // written order.
                case 'M': b.M(Next(), Next()); break;
                case 'L': b.L(Next(), Next()); break;
                case 'C': b.C(Next(), Next(), Next(), Next(), Next(), Next()); break;
                case 'Z': b.Z(); break;
                // Separators between commands are skipped here as well as inside Next.
                case ' ' or ',': break;
                default: throw new FormatException($"Unsupported command '{d[i - 1]}' in icon path.");
            }
        }
        return b;
    }
}

/// <summary>
/// The <see cref="IShapeGeometry"/> for <see cref="ShapeKind.Icon"/>. It has no adjusts or handles and
/// builds the fallback glyph of <see cref="IconLibrary.Default"/> into the <c>width</c>×<c>height</c> box.
/// </summary>
internal sealed class IconShapeGeometry : IShapeGeometry
{
    public ShapeKind Kind => ShapeKind.Icon;
    public string DisplayName => "Icon";
    public ShapeCategory Category => ShapeCategory.Basic;
    public bool IsClosed => false;

    public IReadOnlyList<AdjustDef> Adjusts => [];

    public IReadOnlyList<HandleDef> Handles => [];

    public double[] Resolve(IReadOnlyList<double> adjust) => [];

    /// <summary>
    /// The adjust list is ignored; this always draws the catalogue fallback glyph, never the icon
    /// stored on the shape.
    /// </summary>
    public ShapePath Build(double width, double height, IReadOnlyList<double> adjust)
        => IconOutline.Build(IconOutline.Resolve(null), width, height);
}

/// <summary>Applies a picked icon to a shape object.</summary>
public static class IconInsertion
{
    public const double Size = 64;

    /// <summary>
    /// The icon's stroke colour. Inheriting the document foreground (<c>@text</c>) re-reads the theme on every
    /// render, so a theme change is reflected without re-inserting.
    /// </summary>
    public const string DefaultColor = "@text";

    /// <summary>
    /// Turns the shape into a square icon of <see cref="Size"/> with no fill, stroked in
    /// <see cref="DefaultColor"/> at the proportional stroke, and uses the icon's name as its alt text.
    /// </summary>
    public static void Apply(ShapeObject o, IconDefinition icon)
    {
        o.Shape = ShapeKind.Icon;
        o.IconId = icon.Id;
        o.Width = o.Height = Size;
        o.AspectRatio = 1;
        o.Fill = null;
        o.Stroke = DefaultColor;
        // At Size 64 this stores 5.33.
        o.StrokeWidth = IconOutline.ProportionalStroke(Size);
        o.Accessibility.AltText = icon.Name;
    }
}
