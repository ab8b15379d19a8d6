namespace NortaRo.Core.Diagrams;

/// <summary>The colours one shape should actually wear, once <see cref="DiagramStyle"/> has decided
/// whether its body or its outline gets the accent. Null means "leave the element's own fill".</summary>
public sealed record DiagramPaintSet(string? Fill, string? Stroke, double StrokeWidth, string TextColor);

/// <summary>Resolves a <see cref="DiagramShape"/> to its paint for a given <see cref="DiagramStyle"/>.
/// Returns the design-palette tokens rather than CSS colours.</summary>
public static class DiagramPaint
{
    /// <summary>The token a structure's accent shape is drawn with.</summary>
    public static string Accent(int index) => "@accent" + (DiagramMetrics.Color(index) + 1);

    /// <summary>The matching text token for text drawn on a solid accent body.</summary>
    public static string OnAccent(int index) => "@onaccent" + (DiagramMetrics.Color(index) + 1);

    /// <summary>2 px keeps the figure legible at deck scale without competing with a heading.</summary>
    public const double OutlineWidth = 2;

    public const string TextColor = "@text";

    public static DiagramPaintSet Of(DiagramShape s, DiagramStyle style)
    {
        // A shape with no kind gets no fill or stroke, only the plain text token.
        if (s.Kind == null)
        {
            // No shape of its own: leave the element's fill and stroke untouched.
            return new(null, null, 0, TextColor);
        }

        // Text drawn off the body sits on the canvas, so the body takes the accent fill and the
        // text keeps the ordinary colour.
        if (!s.TextOnBody)
        {
            return new(Accent(s.ColorIndex), null, 0, TextColor);
        }

        // Filled style paints the body and switches text to the on-accent token for contrast;
        // otherwise only the outline is accented and the body keeps its own fill.
        return style == DiagramStyle.Filled
            ? new(Accent(s.ColorIndex), null, 0, OnAccent(s.ColorIndex))
            : new(null, Accent(s.ColorIndex), OutlineWidth, TextColor);
    }

    /// <summary>One accent tone per structural branch, not one for the whole diagram: the tones
    /// exist precisely so each branch reads differently.</summary>
    public static string Line(DiagramLine l) => Accent(l.ColorIndex);
}
