/*
 * Builds vector paths command by command and can also read them from a space- or comma-separated
 * SVG path string. Each drawing call appends a command to a shared list and moves the pen, and Z
 * returns the pen to the last M point. Quadratics and arcs are turned into cubics as they are
 * added, so only M, L, C and Z are ever stored. Build then writes the list as path text with
 * three-decimal numbers and computes bounds by sampling each curve.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace NortaRo.Core.Shapes;

/// <summary>
/// Chainable construction of <see cref="ShapePath"/> geometries in a nominal coordinate
/// space (typically 0..100 on each axis). Also the SVG path micro-parser the gallery uses.
/// Internal SVG operators: M, L, C, Z (quadratics and elliptic arcs are normalized
/// to cubics at construction — rendering needs M/L/C/Z only).
/// </summary>
public sealed class PathBuilder
{
    /// <summary>
    /// Number of sample points per cubic in Bounds. The bounds follow sampled curve points rather
    /// than control points, so they are tight but approximate.
    /// </summary>
    private const int FlattenSteps = 24;
    private readonly List<PathCmd> _cmds = new();
    /// <summary>
    /// Current end point, which each drawing call updates and which Q uses as its first point.
    /// </summary>
    private PointD _pen;
    /// <summary>
    /// Start of the current subpath, set by M and restored to the pen by Z.
    /// </summary>
    private PointD _start;
    public PointD Pen => _pen;

    public PathBuilder M(double x, double y)
    {
        _pen = _start = new PointD(x, y);
        _cmds.Add(new PathCmd('M', new[] { _pen }));
        return this;
    }

    public PathBuilder L(double x, double y)
    {
        _pen = new PointD(x, y);
        _cmds.Add(new PathCmd('L', new[] { _pen }));
        return this;
    }

    public PathBuilder C(double x1, double y1, double x2, double y2, double x, double y)
    {
        _pen = new PointD(x, y);
        _cmds.Add(new PathCmd('C', new[] { new PointD(x1, y1), new PointD(x2, y2), _pen }));
        return this;
    }

    /// <summary>True quadratic -> exact cubic conversion.</summary>
    public PathBuilder Q(double cx, double cy, double x, double y)
    {
        var p0 = _pen;
        // Each cubic control point lies two thirds of the way from an end point toward the
        // quadratic control point. For example, from pen (0,0) with control (30,60) to (90,0), the
        // controls are (20,40) and (50,40).
        return C(p0.X + 2.0 / 3 * (cx - p0.X), p0.Y + 2.0 / 3 * (cy - p0.Y),
                 x + 2.0 / 3 * (cx - x), y + 2.0 / 3 * (cy - y), x, y);
    }

    public PathBuilder Z()
    {
        _cmds.Add(new PathCmd('Z', System.Array.Empty<PointD>()));
        _pen = _start;
        return this;
    }

    public PathBuilder Polygon(params (double x, double y)[] pts)
    {
        // Needs at least one point, because pts[0] is read unconditionally.
        M(pts[0].x, pts[0].y);
        for (var i = 1; i < pts.Length; i++)
            L(pts[i].x, pts[i].y);
        return Z();
    }

    /// <summary>Arc from angle a0 to a1 (radians, standard math orientation) approximated by cubics.</summary>
    public PathBuilder Arc(double cx, double cy, double rx, double ry, double a0, double a1, bool moveTo = false)
    {
        var start = new PointD(cx + rx * System.Math.Cos(a0), cy + ry * System.Math.Sin(a0));
        // Without moveTo, an L joins the current pen to the arc start so the outline stays
        // connected.
        if (moveTo) M(start.X, start.Y); else L(start.X, start.Y);
        var sweep = a1 - a0;
        // Splits the sweep into pieces of at most a quarter turn each. The 1e-9 stops an exact π/2
        // from rounding up to two pieces, and a full circle (2π) gives 4.
        var segs = System.Math.Max(1, (int)System.Math.Ceiling(System.Math.Abs(sweep) / (System.Math.PI / 2) - 1e-9));
        var step = sweep / segs;
        // Standard handle length for a cubic arc of angle step. For step = π/2, k = 4/3·tan(π/8) ≈
        // 0.5523.
        var k = 4.0 / 3 * System.Math.Tan(step / 4);
        for (var i = 0; i < segs; i++)
        {
            var t0 = a0 + i * step;
            var t1 = t0 + step;
            var c0 = System.Math.Cos(t0); var s0 = System.Math.Sin(t0);
            var c1 = System.Math.Cos(t1); var s1 = System.Math.Sin(t1);
            // Each control point is the end point pushed along the tangent by k, scaled per axis
            // by rx and ry.
            C(cx + rx * (c0 - k * s0), cy + ry * (s0 + k * c0),
              cx + rx * (c1 + k * s1), cy + ry * (s1 - k * c1),
              cx + rx * c1, cy + ry * s1);
        }
        return this;
    }

    public PathBuilder Ellipse(double cx, double cy, double rx, double ry, bool reverse = false)
    {
        // Start at top, go around; reverse = CCW for an inner subpath (punched holes).
        var a0 = -System.Math.PI / 2;
        // A negative sweep traces the same ellipse with the opposite winding.
        return Arc(cx, cy, rx, ry, a0, a0 + (reverse ? -2 : 2) * System.Math.PI, moveTo: true).Z();
    }

    public PathBuilder Rect(double x, double y, double w, double h, bool reverse = false)
    {
        // The reverse variant visits the corners in the opposite order, giving the opposite
        // winding.
        return reverse
            ? Polygon((x, y), (x, y + h), (x + w, y + h), (x + w, y))
            : Polygon((x, y), (x + w, y), (x + w, y + h), (x, y + h));
    }

    public PathBuilder RoundRect(double x, double y, double w, double h, double r)
    {
        // Keeps the radius small enough that the corners cannot overlap. For w = 40, h = 20 and r
        // = 15, the radius becomes 10.
        r = System.Math.Clamp(r, 0, System.Math.Min(w, h) / 2);
        if (r < 1e-6) return Rect(x, y, w, h);
        M(x + r, y);
        L(x + w - r, y);
        // Each corner arc begins exactly where the preceding straight edge ended, so the L that
        // Arc adds has zero length.
        Arc(x + w - r, y + r, r, r, -System.Math.PI / 2, 0);
        L(x + w, y + h - r);
        Arc(x + w - r, y + h - r, r, r, 0, System.Math.PI / 2);
        L(x + r, y + h);
        Arc(x + r, y + h - r, r, r, System.Math.PI / 2, System.Math.PI);
        L(x, y + r);
        Arc(x + r, y + r, r, r, System.Math.PI, 3 * System.Math.PI / 2);
        return Z();
    }

    /// <summary>Apply an affine point map to every coordinate, returning a new (unbuilt) builder.</summary>
    public PathBuilder Transform(System.Func<PointD, PointD> map)
    {
        // Only the commands are copied. The new builder's pen and start point keep their defaults.
        var dst = new PathBuilder();
        foreach (var c in _cmds)
            dst._cmds.Add(c with { Points = c.Points.Select(map).ToList() });
        return dst;
    }

    public PathBuilder FitTo(double w, double h)
    {
        var bb = Bounds(_cmds);
        // A zero-width or zero-height axis keeps scale 1 to avoid dividing by zero.
        var sx = bb.Width > 1e-9 ? w / bb.Width : 1;
        var sy = bb.Height > 1e-9 ? h / bb.Height : 1;
        // Moves the bounds' top-left corner to the origin and stretches to w×h. With bounds x
        // 10..60 and w = 100, sx = 2, so x = 35 maps to 50.
        return Transform(p => new PointD((p.X - bb.X) * sx, (p.Y - bb.Y) * sy));
    }

    // ---------------- SVG "d" parser (subset: M L Q C Z) ----------------

    public static PathBuilder Parse(string d, double sx = 1, double sy = 1)
    {
        var b = new PathBuilder();
        // Operators must be separate tokens, and only the absolute uppercase forms are recognised.
        var tokens = d.Split(new[] { ' ', ',', '\t', '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
        int i = 0;

        while (i < tokens.Length)
        {
            switch (tokens[i++])
            {
                case "M":
                    // A missing or unparsable coordinate ends parsing and returns whatever has
                    // been built so far.
                    if (!TwoF(out var mx, out var my)) return b; b.M(mx, my); break;
                case "L":
                    if (!TwoF(out var lx, out var ly)) return b; b.L(lx, ly); break;
                case "Q":
                    if (!TwoF(out var qx, out var qy) || !TwoF(out var qtx, out var qty)) return b;
                    b.Q(qx, qy, qtx, qty); break;
                case "C":
                    if (!TwoF(out var c1x, out var c1y) || !TwoF(out var c2x, out var c2y) || !TwoF(out var cex, out var cey)) return b;
                    b.C(c1x, c1y, c2x, c2y, cex, cey); break;
                case "Z":
                    b.Z(); break;
                default:
                    // Any unrecognised token, including relative lowercase commands, also stops
                    // parsing at that point.
                    return b;
            }
        }
        return b;

        bool TwoF(out double x, out double y)
        {
            x = y = 0;
            // On failure, i is not advanced. The parse has already stopped, so this does not
            // matter.
            if (i + 1 >= tokens.Length || !double.TryParse(tokens[i], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                || !double.TryParse(tokens[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                return false;
            i += 2;
            // Scaling is applied per coordinate, so Q's pen-based conversion sees already-scaled
            // values.
            x *= sx; y *= sy;
            return true;
        }
    }

    // ---------------- Build ----------------

    public ShapePath Build(bool closed = true)
    {
        var sb = new StringBuilder();
        foreach (var c in _cmds)
        {
            if (sb.Length > 0) sb.Append(' ');
            sb.Append(c.Op);
            for (var k = 0; k < c.Points.Count; k++)
                sb.Append(' ').Append(Num(c.Points[k].X)).Append(' ').Append(Num(c.Points[k].Y));
        }
        // Copies the command list so later builder calls do not alter the returned path.
        return new ShapePath(sb.ToString(), _cmds.ToList(), Bounds(_cmds), closed);
    }

    /// <summary>
    /// Rounds to at most three decimals and sends tiny magnitudes to 0 so no "-0" appears. For
    /// example, 12.34567 becomes "12.346".
    /// </summary>
    private static string Num(double v) => (System.Math.Abs(v) < 0.0005 ? 0 : v).ToString("0.###", CultureInfo.InvariantCulture);

    public static RectD Bounds(IReadOnlyList<PathCmd> cmds)
    {
        var minX = double.MaxValue; var minY = double.MaxValue; var maxX = double.MinValue; var maxY = double.MinValue;
        void Add(double x, double y) { minX = System.Math.Min(minX, x); minY = System.Math.Min(minY, y); maxX = System.Math.Max(maxX, x); maxY = System.Math.Max(maxY, y); }

        // A C before any M or L is measured from (0,0).
        var prev = new PointD();
        foreach (var cmd in cmds)
            switch (cmd.Op)
            {
                case 'M':
                case 'L':
                    prev = cmd.Points[0];
                    Add(prev.X, prev.Y);
                    break;
                case 'C':
                    // Sampling starts at t = 1/24 because the curve's start point was already
                    // added.
                    for (var s = 1; s <= FlattenSteps; s++)
                    {
                        var t = s / (double)FlattenSteps;
                        Add(Cubic(prev.X, cmd.Points[0].X, cmd.Points[1].X, cmd.Points[2].X, t),
                            Cubic(prev.Y, cmd.Points[0].Y, cmd.Points[1].Y, cmd.Points[2].Y, t));
                    }
                    prev = cmd.Points[2];
                    break;
            }
        // An empty list or one with only Z leaves the minimum above the maximum and yields an
        // empty rectangle.
        return minX > maxX ? new RectD(0, 0, 0, 0) : new RectD(minX, minY, maxX - minX, maxY - minY);
    }

    private static double Cubic(double p0, double p1, double p2, double p3, double t)
    {
        var u = 1 - t;
        return u * u * u * p0 + 3 * u * u * t * p1 + 3 * u * t * t * p2 + t * t * t * p3;
    }
}
