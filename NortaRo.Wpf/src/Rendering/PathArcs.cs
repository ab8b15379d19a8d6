using NortaRo.Core.Shapes;

namespace NortaRo.Wpf.Rendering;

/// <summary>Elliptical arcs (as a path's arc segment gives them) as cubic Bézier pieces.</summary>
public static class PathArcs
{
    /// <summary>
    /// The arc from <paramref name="start"/> to <paramref name="end"/> on an ellipse of radii
    /// <paramref name="rx"/>, <paramref name="ry"/> turned by <paramref name="rotation"/> degrees,
    /// as cubic pieces of at most a quarter turn each: (first control, second control, end point).
    /// Radii too small to reach are scaled up; a zero radius gives a straight line.
    /// </summary>
    public static IEnumerable<(PointD C1, PointD C2, PointD End)> ToCubics(PointD start, PointD end,
        double rx, double ry, double rotation, bool largeArc, bool clockwise)
    {
        if (start == end) yield break;
        rx = Math.Abs(rx);
        ry = Math.Abs(ry);
        if (rx < 1e-12 || ry < 1e-12)
        {
            yield return (start, end, end);
            yield break;
        }
        double phi = rotation * Math.PI / 180, cos = Math.Cos(phi), sin = Math.Sin(phi);
        // The chord's midpoint in the ellipse's own axes.
        double dx = (start.X - end.X) / 2, dy = (start.Y - end.Y) / 2;
        double x1 = cos * dx + sin * dy, y1 = -sin * dx + cos * dy;
        double reach = x1 * x1 / (rx * rx) + y1 * y1 / (ry * ry);
        if (reach > 1)
        {
            var k = Math.Sqrt(reach);
            rx *= k;
            ry *= k;
        }
        double num = rx * rx * ry * ry - rx * rx * y1 * y1 - ry * ry * x1 * x1;
        double den = rx * rx * y1 * y1 + ry * ry * x1 * x1;
        double coef = Math.Sqrt(Math.Max(0, num / den)) * (largeArc == clockwise ? -1 : 1);
        double cx1 = coef * rx * y1 / ry, cy1 = -coef * ry * x1 / rx;
        double cx = cos * cx1 - sin * cy1 + (start.X + end.X) / 2;
        double cy = sin * cx1 + cos * cy1 + (start.Y + end.Y) / 2;

        static double Angle(double ux, double uy, double vx, double vy)
        {
            return Math.Atan2(ux * vy - uy * vx, ux * vx + uy * vy);
        }
        double theta = Angle(1, 0, (x1 - cx1) / rx, (y1 - cy1) / ry);
        double delta = Angle((x1 - cx1) / rx, (y1 - cy1) / ry, (-x1 - cx1) / rx, (-y1 - cy1) / ry);
        if (!clockwise && delta > 0) delta -= 2 * Math.PI;
        else if (clockwise && delta < 0) delta += 2 * Math.PI;

        int pieces = Math.Max(1, (int)Math.Ceiling(Math.Abs(delta) / (Math.PI / 2) - 1e-9));
        double step = delta / pieces;
        double t = 4.0 / 3 * Math.Tan(step / 4);
        PointD On(double a) => new(cx + rx * Math.Cos(a) * cos - ry * Math.Sin(a) * sin,
                                   cy + rx * Math.Cos(a) * sin + ry * Math.Sin(a) * cos);
        PointD Tangent(double a) => new(-rx * Math.Sin(a) * cos - ry * Math.Cos(a) * sin,
                                        -rx * Math.Sin(a) * sin + ry * Math.Cos(a) * cos);
        for (int i = 0; i < pieces; i++)
        {
            double a0 = theta + i * step, a1 = a0 + step;
            PointD p0 = On(a0), p1 = i == pieces - 1 ? end : On(a1);
            PointD d0 = Tangent(a0), d1 = Tangent(a1);
            yield return (new PointD(p0.X + t * d0.X, p0.Y + t * d0.Y), new PointD(p1.X - t * d1.X, p1.Y - t * d1.Y), p1);
        }
    }
}
