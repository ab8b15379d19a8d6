namespace NortaRo.Core.Diagrams;

/// <summary>
/// Geometry for Diagram lines: the triangular arrowhead at a line's end and
/// the line's own path.
/// </summary>
public static class DiagramGeometry
{
    /// <summary>
    /// This is the distance from the tip back to the base of the head, along the line.
    /// </summary>
    public const double ArrowLength = 9;

    /// <summary>
    /// Half the base width, so the head is 9 long and 9 wide.
    /// </summary>
    public const double ArrowHalfWidth = 4.5;

    /// <summary>
    /// The arrowhead triangle at the line's destination, or <c>null</c> for
    /// an un-arrowed or zero-length line.
    /// </summary>
    public static (double X, double Y)[]? ArrowHead(DiagramLine line)
    {
        if (!line.Arrow) return null;
        var dx = line.X2 - line.X1;
        var dy = line.Y2 - line.Y1;
        var len = Math.Sqrt(dx * dx + dy * dy);
        // A degenerate line has no direction, so it gets no head instead of NaN points.
        if (len < 1e-6) return null;
        var ux = dx / len;
        var uy = dy / len;
        var bx = line.X2 - ux * ArrowLength;
        var by = line.Y2 - uy * ArrowLength;
        // The base corners are offset along the perpendicular (-uy, ux); for a rightward line,
        // unit (1,0), the corners sit 4.5 above and below the base point.
        return [(line.X2, line.Y2), (bx - uy * ArrowHalfWidth, by + ux * ArrowHalfWidth),
            (bx + uy * ArrowHalfWidth, by - ux * ArrowHalfWidth)];
    }

    /// <summary>The arrowhead's path: <c>M x y L x y L x y Z</c>.</summary>
    public static string? ArrowHeadPath(DiagramLine line)
    {
        var h = ArrowHead(line);
        return h is null ? null
            : FormattableString.Invariant($"M{R(h[0].X)} {R(h[0].Y)}L{R(h[1].X)} {R(h[1].Y)}L{R(h[2].X)} {R(h[2].Y)}Z");
    }

    /// <summary>
    /// The line's own path: endpoint-to-endpoint, shortened at the end when
    /// the line carries an arrowhead so the stroke doesn't poke through the
    /// triangle's tip. The shortening applies only when the line is longer
    /// than its head.
    /// </summary>
    public static string LinePath(DiagramLine line)
    {
        var x2 = line.X2;
        var y2 = line.Y2;
        if (line.Arrow)
        {
            var dx = line.X2 - line.X1;
            var dy = line.Y2 - line.Y1;
            var len = Math.Sqrt(dx * dx + dy * dy);
            // The end pulls back by 8, one short of the head length, so the stroke tucks under the
            // triangle without leaving a gap. Lines at or below the head length are left whole.
            if (len > ArrowLength) { x2 -= dx / len * 8; y2 -= dy / len * 8; }
        }
        return FormattableString.Invariant($"M{R(line.X1)} {R(line.Y1)}L{R(x2)} {R(y2)}");
    }

    /// <summary>
    /// Two decimals keep the path strings short, and the invariant culture keeps a dot as the
    /// separator.
    /// </summary>
    private static double R(double v) => Math.Round(v, 2);
}
