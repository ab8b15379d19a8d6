using NortaRo.Core.Model;
using static NortaRo.Core.Shapes.PathBuilder;

namespace NortaRo.Core.Shapes;

/// <summary>
/// The MVP basic shapes: geometry, adjustments and control handles. Every callback must be deterministic
/// and finite for any in-range adjustment, since they drive both the 2D render and the 3D vertices.
/// </summary>
internal static class ShapeDefinitions
{
    private const double Pi = Math.PI;

    private static AdjustDef A(string name, double def, double min, double max) => new(name, def, min, max);

    /// <summary>An X-axis handle bound to an adjustment slot scaled by a basis axis.</summary>
    private static HandleDef HX(string name, int i, double yFrac, Func<double, double, double> basis) =>
        new(name,
            (w, h, a) => new PointD(a[i] * basis(w, h), yFrac * h),
            (w, h, a, p) =>
            {
                var n = (double[])a.Clone();
                // The 1e-6 floor stops a zero-size box from dividing by zero when a handle is
                // dragged. The result is not clamped to the adjustment's range.
                n[i] = p.X / Math.Max(1e-6, basis(w, h));
                return n;
            });

    /// <summary>A Y-axis handle bound to an adjustment slot scaled by a basis axis.</summary>
    private static HandleDef HY(string name, int i, double xFrac, Func<double, double, double> basis) =>
        new(name,
            (w, h, a) => new PointD(xFrac * w, a[i] * basis(w, h)),
            (w, h, a, p) =>
            {
                var n = (double[])a.Clone();
                n[i] = p.Y / Math.Max(1e-6, basis(w, h));
                return n;
            });

    /// <summary>A 2D handle bound to two independent adjustment slots (callout tail).</summary>
    private static HandleDef H2(string name, int ix, int iy) =>
        new(name,
            (w, h, a) => new PointD(a[ix] * w, a[iy] * h),
            (w, h, a, p) =>
            {
                var n = (double[])a.Clone();
                n[ix] = p.X / Math.Max(1e-6, w);
                n[iy] = p.Y / Math.Max(1e-6, h);
                return n;
            });

    private static double W(double w, double h) => w;
    private static double Hh(double w, double h) => h;
    private static double Min(double w, double h) => Math.Min(w, h);

    private static ParametricShape S(ShapeKind k, string name, ShapeCategory c, AdjustDef[] adj,
        Func<double, double, double[], PathBuilder> b, params HandleDef[] handles) =>
        new(k, name, c, true, adj, b, handles);

    /// <summary>An open (stroke-only) shape.</summary>
    private static ParametricShape Open(ShapeKind k, string name, ShapeCategory c, AdjustDef[] adj,
        Func<double, double, double[], PathBuilder> b, params HandleDef[] handles) =>
        new(k, name, c, false, adj, b, handles);

    // ------------------------------------------------------------------ catalog

    /// <summary>Every shipped shape.</summary>
    public static IEnumerable<IShapeGeometry> CreateAll()
    {
        var basic = ShapeCategory.Basic;

        yield return S(ShapeKind.Rectangle, "Rectangle", basic, Array.Empty<AdjustDef>(),
            (w, h, a) => new PathBuilder().Rect(0, 0, w, h));

        yield return S(ShapeKind.RoundedRectangle, "Rounded Rectangle", basic, new[] { A("Radius", 0.15, 0, 0.5) },
            (w, h, a) => new PathBuilder().RoundRect(0, 0, w, h, a[0] * Math.Min(w, h)),
            HX("Radius", 0, 0, Min));

        yield return S(ShapeKind.Ellipse, "Oval", basic, Array.Empty<AdjustDef>(),
            (w, h, a) => new PathBuilder().Ellipse(w / 2, h / 2, w / 2, h / 2), Array.Empty<HandleDef>());
        yield return S(ShapeKind.Triangle, "Triangle", basic, new[] { A("Apex", 0.5, 0, 1) },
            (w, h, a) => new PathBuilder().Polygon((a[0] * w, 0), (w, h), (0, h)),
            HX("Apex", 0, 0, W));

        yield return S(ShapeKind.RightTriangle, "Right Triangle", basic, Array.Empty<AdjustDef>(),
            (w, h, a) => new PathBuilder().Polygon((0, 0), (0, h), (w, h)), Array.Empty<HandleDef>());
        yield return S(ShapeKind.Diamond, "Diamond", basic, Array.Empty<AdjustDef>(),
            (w, h, a) => new PathBuilder().Polygon((w / 2, 0), (w, h / 2), (w / 2, h), (0, h / 2)), Array.Empty<HandleDef>());
        yield return S(ShapeKind.Parallelogram, "Parallelogram", basic, new[] { A("Slant", 0.25, 0, 0.9) },
            (w, h, a) => new PathBuilder().Polygon((a[0] * w, 0), (w, 0), (w - a[0] * w, h), (0, h)),
            HX("Slant", 0, 0, W));

        yield return S(ShapeKind.Trapezoid, "Trapezoid", basic, new[] { A("Inset", 0.25, 0, 0.49) },
            (w, h, a) => new PathBuilder().Polygon((a[0] * w, 0), (w - a[0] * w, 0), (w, h), (0, h)),
            HX("Inset", 0, 0, W));

        yield return S(ShapeKind.Pentagon, "Pentagon", basic, Array.Empty<AdjustDef>(),
            (w, h, a) => RegularPolygon(5).FitTo(w, h), Array.Empty<HandleDef>());
        yield return S(ShapeKind.Hexagon, "Hexagon", basic, new[] { A("Inset", 0.25, 0, 0.49) },
            (w, h, a) => new PathBuilder().Polygon(
                (a[0] * w, 0), (w - a[0] * w, 0), (w, h / 2), (w - a[0] * w, h), (a[0] * w, h), (0, h / 2)),
            HX("Inset", 0, 0, W));

        yield return S(ShapeKind.Octagon, "Octagon", basic, new[] { A("Corner", 0.29, 0, 0.5) },
            (w, h, a) =>
            {
                // The corner cut is measured on the short side so the corners stay at 45°. The
                // default 0.29 is close to a regular octagon in a square, since 1/(2 + √2) ≈
                // 0.293.
                var k = a[0] * Math.Min(w, h);
                return new PathBuilder().Polygon(
                    (k, 0), (w - k, 0), (w, k), (w, h - k),
                    (w - k, h), (k, h), (0, h - k), (0, k));
            },
            HX("Corner", 0, 0, Min));

        yield return S(ShapeKind.Donut, "Donut", basic, new[] { A("Thickness", 0.25, 0.05, 0.49) },
            (w, h, a) =>
            {
                var t = a[0] * Math.Min(w, h);
                return new PathBuilder()
                    .Ellipse(w / 2, h / 2, w / 2, h / 2)
                    .Ellipse(w / 2, h / 2, Math.Max(0.01, w / 2 - t), Math.Max(0.01, h / 2 - t), true);
            },
            new HandleDef("Thickness",
                (w, h, a) => new PointD(a[0] * Math.Min(w, h), h / 2),
                (w, h, a, p) =>
                {
                    var n = (double[])a.Clone();
                    n[0] = p.X / Math.Max(1e-6, Math.Min(w, h));
                    return n;
                }));

        yield return S(ShapeKind.Heart, "Heart", basic, Array.Empty<AdjustDef>(),
            (w, h, a) => new PathBuilder()
                .M(0.5, 1.0)
                .C(0.10, 0.72, -0.02, 0.40, 0.12, 0.20)
                .C(0.24, 0.00, 0.45, 0.05, 0.50, 0.25)
                .C(0.55, 0.05, 0.76, 0.00, 0.88, 0.20)
                .C(1.02, 0.40, 0.90, 0.72, 0.50, 1.00)
                .Z()
                .FitTo(w, h), Array.Empty<HandleDef>());

        yield return S(ShapeKind.Lightning, "Lightning Bolt", basic, Array.Empty<AdjustDef>(),
            (w, h, a) => new PathBuilder().Polygon(
                (0.45, 0), (0.15, 0.55), (0.40, 0.55), (0.25, 1), (0.80, 0.40), (0.52, 0.40), (0.75, 0))
                .FitTo(w, h), Array.Empty<HandleDef>());

        yield return S(ShapeKind.Cross, "Cross", basic, new[] { A("Arm", 0.33, 0, 0.5) },
            (w, h, a) =>
            {
                var t = a[0] * Math.Min(w, h);
                return new PathBuilder().Polygon(
                    (t, 0), (w - t, 0), (w - t, t), (w, t), (w, h - t), (w - t, h - t),
                    (w - t, h), (t, h), (t, h - t), (0, h - t), (0, t), (t, t));
            },
            HX("Arm", 0, 0, Min));

        yield return S(ShapeKind.Frame, "Frame", basic, new[] { A("Thickness", 0.12, 0.02, 0.45) },
            (w, h, a) =>
            {
                var t = a[0] * Math.Min(w, h);
                return new PathBuilder()
                    .Rect(0, 0, w, h)
                    .Rect(t, t, Math.Max(0.01, w - 2 * t), Math.Max(0.01, h - 2 * t), true);
            },
            HX("Thickness", 0, 0.5, Min));

        yield return S(ShapeKind.Cloud, "Cloud", basic, Array.Empty<AdjustDef>(),
            (w, h, a) => CloudBody(10).FitTo(w, h), Array.Empty<HandleDef>());

        // -------- brackets & braces (open stroke-only paths with one rounding adjustment) --------
        yield return Open(ShapeKind.LeftBracket, "Left Bracket", basic, new[] { A("Round", 0.2, 0, 0.5) },
            (w, h, a) =>
            {
                // Clamping the arc radius to the width stops the arcs from reaching past the
                // horizontal ends once Round × h exceeds w.
                var r = Math.Min(a[0] * h, w);               // Arc radius, clamped to the width,
                return new PathBuilder()                     // so a large Round adj can't reorder the small arcs.
                    .M(w, 0).L(r, 0).Q(0, 0, 0, r)
                    .L(0, h - r).Q(0, h, r, h).L(w, h);
            }, HY("Round", 0, 0, Hh));
        yield return Open(ShapeKind.RightBracket, "Right Bracket", basic, new[] { A("Round", 0.2, 0, 0.5) },
            (w, h, a) =>
            {
                var s = Math.Min(a[0] * h, w);
                return new PathBuilder()
                    .M(0, 0).L(w - s, 0).Q(w, 0, w, s)
                    .L(w, h - s).Q(w, h, w - s, h).L(0, h);
            }, HY("Round", 0, 1, Hh));
        yield return Open(ShapeKind.LeftBrace, "Left Brace", basic, new[] { A("Curve", 0.17, 0, 0.25) },
            (w, h, a) => Brace(w, h, a[0]), HY("Curve", 0, 0.5, Hh));
        yield return Open(ShapeKind.RightBrace, "Right Brace", basic, new[] { A("Curve", 0.17, 0, 0.25) },
            (w, h, a) => Brace(w, h, a[0]).Transform(p => new PointD(w - p.X, p.Y)),
            HY("Curve", 0, 0.5, Hh));

        foreach (var s in MoreBasicShapes()) yield return s;
        foreach (var s in EquationShapes()) yield return s;

        // BlockArrows (the ppt block-arrow family): one shaft adjustment (thickness) + one head
        // adjustment (length). Default orientation is rightArrow (shaft along +X, head at the right end,
        // full height); left/up/down and the two-headed variants derive by orienting / mirroring.
        var blocks = ShapeCategory.BlockArrows;
        yield return Block(ShapeKind.RightArrowBlock, "Right Arrow", blocks, Orient.Right);
        yield return Block(ShapeKind.LeftArrowBlock, "Left Arrow", blocks, Orient.Left);
        yield return Block(ShapeKind.UpArrowBlock, "Up Arrow", blocks, Orient.Up);
        yield return Block(ShapeKind.DownArrowBlock, "Down Arrow", blocks, Orient.Down);
        yield return DoubleBlock(ShapeKind.LeftRightArrowBlock, "Left-Right Arrow", blocks, Orient.Right);
        yield return DoubleBlock(ShapeKind.UpDownArrowBlock, "Up-Down Arrow", blocks, Orient.Up);

        // Chevron (ppt) with its own point-tip adjustment (about the middle of the right edge).
        yield return S(ShapeKind.Chevron, "Chevron", blocks, new[] { A("Point", 0.5, 0, 1) },
            (w, h, a) =>
            {
                // The tip depth is tied to the height, not the width, so the point keeps its angle
                // as the box stretches. The 0.9 × w cap leaves a sliver of body; the handle getter
                // applies the same clamp so it stays on the shape.
                var t = Math.Min(a[0] * h, w * 0.9);
                return new PathBuilder().Polygon((0, 0), (w - t, 0), (w, h / 2), (w - t, h), (0, h), (t, h / 2));
            },
            new HandleDef("Point", (w, h, a) => new PointD(w - Math.Min(a[0] * h, w * 0.9), 0),
                (w, h, a, p) => { var n = (double[])a.Clone(); n[0] = (w - p.X) / Math.Max(1e-6, h); return n; }));

        // Pentagon arrow (ppt): a square left body with a triangular tip at the middle of the right edge.
        yield return S(ShapeKind.HomePlate, "Pentagon Arrow", blocks, new AdjustDef[] { A("Point", 0.5, 0, 1) },
            (w, h, a) =>
            {
                var t = Math.Min(a[0] * h, w * 0.9);
                return new PathBuilder().Polygon((0, 0), (w - t, 0), (w, h / 2), (w - t, h), (0, h));
            },
            new HandleDef("Point", (w, h, a) => new PointD(w - Math.Min(a[0] * h, w * 0.9), 0),
                (w, h, a, p) => { var n = (double[])a.Clone(); n[0] = (w - p.X) / Math.Max(1e-6, h); return n; }));

        // Flowchart: the common task shapes. ppt names them flowChartX; here they're FlowX.
        var flow = ShapeCategory.Flowchart;
        yield return S(ShapeKind.FlowProcess, "Process", flow, Array.Empty<AdjustDef>(),
            (w, h, a) => new PathBuilder().Rect(0, 0, w, h));
        yield return S(ShapeKind.FlowAlternateProcess, "Alternate Process", flow, Array.Empty<AdjustDef>(),
            (w, h, a) => new PathBuilder().RoundRect(0, 0, w, h, Math.Min(w, h) * 0.17));
        yield return S(ShapeKind.FlowDecision, "Decision", flow, Array.Empty<AdjustDef>(),
            (w, h, a) => new PathBuilder().Polygon((w / 2, 0), (w, h / 2), (w / 2, h), (0, h / 2)));
        yield return S(ShapeKind.FlowData, "Data", flow, Array.Empty<AdjustDef>(),
            (w, h, a) => new PathBuilder().Polygon((w * 0.2, 0), (w, 0), (w * 0.8, h), (0, h)));
        yield return S(ShapeKind.FlowTerminator, "Terminator", flow, Array.Empty<AdjustDef>(),
            (w, h, a) => new PathBuilder().RoundRect(0, 0, w, h, h / 2));
        yield return S(ShapeKind.FlowPredefinedProcess, "Predefined Process", flow, Array.Empty<AdjustDef>(),
            // A rectangle with a vertical inner rule 12.5% in from each side (ppt's flowChartPredefinedProcess).
            (w, h, a) => new PathBuilder().Rect(0, 0, w, h).M(w * 0.125, 0).L(w * 0.125, h).M(w * 0.875, 0).L(w * 0.875, h));
        yield return S(ShapeKind.FlowDocument, "Document", flow, Array.Empty<AdjustDef>(),
            // A rectangle whose bottom edge is a wave (flowChartDocument).
            (w, h, a) => new PathBuilder().M(0, 0).L(w, 0).L(w, h * 0.85)
                .C(w * 0.8, h * 0.95, w * 0.65, h * 0.95, w * 0.5, h * 0.85)
                .C(w * 0.35, h * 0.75, w * 0.2, h * 0.75, 0, h * 0.9).Z());
        yield return S(ShapeKind.FlowConnector, "Connector", flow, Array.Empty<AdjustDef>(),
            (w, h, a) => new PathBuilder().Ellipse(w / 2, h / 2, w / 2, h / 2));
        yield return S(ShapeKind.FlowManualInput, "Manual Input", flow, Array.Empty<AdjustDef>(),
            // A wedge: the top edge slopes up from the left to the upper-right (flowChartManualInput).
            (w, h, a) => new PathBuilder().Polygon((0, h * 0.2), (w, 0), (w, h), (0, h)));
        yield return S(ShapeKind.FlowDelay, "Delay", flow, Array.Empty<AdjustDef>(),
            // Flat left edge, a rounded right half.
            (w, h, a) => new PathBuilder().M(0, 0).L(w / 2, 0)
                .Arc(w / 2, h / 2, w / 2, h / 2, -Math.PI / 2, Math.PI / 2).L(0, h).Z());
        yield return S(ShapeKind.FlowDatabase, "Database", flow, Array.Empty<AdjustDef>(),
            // A cylinder body (top and bottom half-ellipses with ry = h/8) plus the front arc of the top cap.
            (w, h, a) => { var ry = h * 0.125; return new PathBuilder()
                .M(0, ry).Arc(w / 2, ry, w / 2, ry, Math.PI, 2 * Math.PI)   // top cap
                .L(w, h - ry)
                .Arc(w / 2, h - ry, w / 2, ry, 0, Math.PI)               // bottom
                .Z()
                .M(w, ry).Arc(w / 2, ry, w / 2, ry, 0, Math.PI); });     // front arc of the top cap, right→left.
        yield return S(ShapeKind.FlowOffPage, "Off-page Connector", flow, Array.Empty<AdjustDef>(),
            (w, h, a) => new PathBuilder().Polygon((0, 0), (w, 0), (w, h * 0.8), (w / 2, h), (0, h * 0.8)));

        // Stars & banners
        var stars = ShapeCategory.StarsBanners;
        yield return Star(ShapeKind.Star4, "4-Point Star", 4, 0.350);
        yield return Star(ShapeKind.Star5, "5-Point Star", 5, 0.382);
        yield return Star(ShapeKind.Star6, "6-Point Star", 6, 0.5);
        yield return Star(ShapeKind.Star8, "8-Point Star", 8, 0.6);
        yield return Star(ShapeKind.Burst, "Burst", 12, 0.78);

        yield return S(ShapeKind.Wave, "Wave", stars, Array.Empty<AdjustDef>(),
            (w, h, a) => new PathBuilder().M(0, 0.1 * h)
                .C(0.17 * w, -0.05 * h, 0.33 * w, 0.25 * h, 0.50 * w, 0.10 * h)
                .C(0.67 * w, -0.05 * h, 0.83 * w, 0.25 * h, 1.0 * w, 0.10 * h)
                .L(w, 0.9 * h)
                .C(0.83 * w, 1.05 * h, 0.67 * w, 0.75 * h, 0.50 * w, 0.9 * h)
                .C(0.33 * w, 1.05 * h, 0.17 * w, 0.75 * h, 0, 0.9 * h).Z());
        yield return S(ShapeKind.Banner, "Banner", stars, new[] { A("Notch", 0.1, 0, 0.4) },
            (w, h, a) => new PathBuilder().Polygon((0, 0), (w, 0), (w - a[0] * w, h / 2), (w, h), (0, h), (a[0] * w, h / 2)),
            HX("Notch", 0, 0.5, W));

        // Callouts: rectangle body + anchored tail; the cloud callout adds trail bubbles.
        var call = ShapeCategory.Callouts;
        var tip = new[] { A("Tail X", 0.2, -1, 2), A("Tail Y", 1.3, -1, 2.5) };
        yield return S(ShapeKind.CalloutRect, "Rectangular Callout", call, tip,
            (w, h, a) => RectCallout(w, h, 0, new PointD(a[0] * w, a[1] * h)), H2("Tail", 0, 1));
        yield return S(ShapeKind.CalloutRounded, "Rounded Callout", call, tip,
            (w, h, a) => RectCallout(w, h, Math.Min(w, h) * 0.15, new PointD(a[0] * w, a[1] * h)), H2("Tail", 0, 1));
        yield return S(ShapeKind.CalloutOval, "Oval Callout", call, tip,
            (w, h, a) => OvalCallout(w, h, new PointD(a[0] * w, a[1] * h)), H2("Tail", 0, 1));
        yield return S(ShapeKind.CalloutCloud, "Cloud Callout", call,
            new[] { A("Tail X", 0.2, -1, 2), A("Tail Y", 1.25, -1, 2.5) },
            (w, h, a) => CloudCallout(w, h, new PointD(a[0] * w, a[1] * h)), H2("Tail", 0, 1));
        // Lines
        var lines = ShapeCategory.Lines;
        yield return Open(ShapeKind.Line, "Line", lines, Array.Empty<AdjustDef>(),
            (w, h, a) => new PathBuilder().M(0, h / 2).L(w, h / 2));
        yield return Open(ShapeKind.Arrow, "Arrow", lines, Array.Empty<AdjustDef>(),
            (w, h, a) => new PathBuilder().M(0, h / 2).L(w, h / 2));
        yield return Open(ShapeKind.StraightConnector, "Straight Connector", lines, Array.Empty<AdjustDef>(),
            (w, h, a) => new PathBuilder().M(0, 0).L(w, h));
        yield return Open(ShapeKind.ElbowConnector, "Elbow Connector", lines, new[] { A("Bend", 0.5, -0.5, 1.5) },
            (w, h, a) => new PathBuilder().M(0, 0).L(a[0] * w, 0).L(a[0] * w, h).L(w, h), HX("Bend", 0, 0.5, W));
        yield return Open(ShapeKind.CurvedConnector, "Curved Connector", lines, new[] { A("Bend", 0.5, 0, 1) },
            (w, h, a) => new PathBuilder().M(0, 0).C(a[0] * w, 0, (1 - a[0]) * w, h, w, h), HX("Bend", 0, 0.5, W));
    }
    // ---------------------------------------------------------------- more basic shapes

    /// <summary>The remaining basic shapes (teardrop, folded corner, can, cube, smiley face, sun, moon, no-symbol).</summary>
    private static IEnumerable<IShapeGeometry> MoreBasicShapes()
    {
        var basic = ShapeCategory.Basic;

        // A square top-right corner; the rest of the outline is an elliptical arc.
        yield return S(ShapeKind.Teardrop, "Teardrop", basic, Array.Empty<AdjustDef>(), (w, h, a) =>
            new PathBuilder()
                .M(w / 2, 0).L(w, 0).L(w, h / 2)
                .Arc(w / 2, h / 2, w / 2, h / 2, 0, 3 * Math.PI / 2)
                .Z());

        // A rectangle with its bottom-right corner folded in (a dog-ear).
        yield return S(ShapeKind.FoldedCorner, "Folded Corner", basic, new[] { A("Fold", 0.17, 0.02, 0.5) },
            (w, h, a) =>
            {
                var f = a[0] * Math.Min(w, h);
                return new PathBuilder()
                    .Polygon((0, 0), (w, 0), (w, h - f), (w - f, h), (0, h)) // the rectangle, cut at the bottom-right
                    .Polygon((w, h - f), (w - f, h), (w - 0.8 * f, h - 0.8 * f)); // the folded-over triangle
            }, HX("Fold", 0, 0, Min));

        // A drum: a rectangle with a half-ellipse cap top and bottom (arc radius = half the cap height).
        yield return S(ShapeKind.Can, "Can", basic, new[] { A("Top", 0.25, 0.02, 0.9) }, (w, h, a) =>
        {
            // The cap's vertical radius is half of the Top fraction of the height. The default
            // 0.25 gives caps one eighth of the height deep.
            var s = a[0] * h / 2;
            return new PathBuilder()
                .M(0, s).Arc(w / 2, s, w / 2, s, Math.PI, 2 * Math.PI)  // top cap
                .L(w, h - s).Arc(w / 2, h - s, w / 2, s, 0, Math.PI)    // bottom cap
                .Z()
                .M(w, s).Arc(w / 2, s, w / 2, s, 0, Math.PI);           // the top lip of the cap, for the outline
        });

        // A cube: a front face plus its top and right walls.
        yield return S(ShapeKind.Cube, "Cube", basic, new[] { A("Depth", 0.25, 0.02, 0.9) }, (w, h, a) =>
        {
            // Depth is measured on the short side, so the top and right walls keep a 45° slant
            // whatever the box's proportions.
            var d = a[0] * Math.Min(w, h);
            return new PathBuilder()
                .Rect(0, d, w - d, h - d)                               // the front face
                .Polygon((0, d), (d, 0), (w, 0), (w - d, d))            // the top wall
                .Polygon((w - d, d), (w, 0), (w, h - d), (w - d, h));   // the right wall
        }, HX("Depth", 0, 0, Min));

        // Head, eyes and mouth.
        yield return S(ShapeKind.SmileyFace, "Smiley Face", basic, Array.Empty<AdjustDef>(), (w, h, a) =>
            new PathBuilder().Ellipse(w / 2, h / 2, w / 2, h / 2)                        // head
                .Ellipse(0.35 * w, 0.37 * h, 0.055 * w, 0.065 * h, true)                // left eye
                .Ellipse(0.65 * w, 0.37 * h, 0.055 * w, 0.065 * h, true)                // right eye
                .M(0.28 * w, 0.62 * h).C(0.40 * w, 0.84 * h, 0.60 * w, 0.84 * h, 0.72 * w, 0.62 * h)   // mouth: down, to the right
                .C(0.60 * w, 0.75 * h, 0.40 * w, 0.75 * h, 0.28 * w, 0.62 * h).Z());  // ...then back up to the start

        // A sun: a core disc with eight triangular rays around it, each starting just outside the core.
        yield return S(ShapeKind.Sun, "Sun", basic, new[] { A("Core", 0.25, 0.1, 0.35) }, (w, h, a) =>
        {
            static PointD P(double r, double angle, double w, double h) =>
                new(w / 2.0 + r * w * Math.Cos(angle), h / 2.0 + r * h * Math.Sin(angle));
            var b = new PathBuilder().Ellipse(w / 2, h / 2, a[0] * w, a[0] * h);
            // Rays start 0.07 of the box beyond the core radius and their tips reach 0.5, the box
            // edge. Each base spans ±0.17 rad around the ray's angle.
            double ray = a[0] + 0.07;
            for (int i = 0; i < 8; i++)
            {
                double angle = i * Math.PI / 4;
                var t1 = P(ray, angle - 0.17, w, h); var mid = P(0.5, angle, w, h); var t2 = P(ray, angle + 0.17, w, h);
                b.Polygon((t1.X, t1.Y), (mid.X, mid.Y), (t2.X, t2.Y));
            }
            return b;
        });

        // A crescent: the outer half-ellipse, then back along an inner one.
        yield return S(ShapeKind.Moon, "Moon", basic, new[] { A("Thickness", 0.5, 0.1, 0.9) }, (w, h, a) =>
            new PathBuilder()
                .Arc(w, h / 2, w, h / 2, 3 * Math.PI / 2, Math.PI / 2, true)
                .Arc(w, h / 2, w * (1 - a[0]), h / 2, Math.PI / 2, 3 * Math.PI / 2)
                .Z(), HX("Thickness", 0, 0.5, W));

        // A prohibition sign: a circle with two inner arcs leaving a diagonal slash, built around the origin
        // and then rotated 45° and mapped into the box.
        yield return S(ShapeKind.NoSymbol, "No Symbol", basic, new[] { A("Thickness", 0.18, 0.05, 0.4) }, (w, h, a) =>
        {
            // Works on a unit circle. r is the inner ring's radius, and dOff is the angular
            // half-width of the slash at that radius: asin(half the thickness / r). The Clamp
            // keeps Asin in its domain; with th = 0.18, r = 0.82 and dOff = asin(0.11), about
            // 0.110 rad.
            double th = a[0], r = 1 - th, dOff = Math.Asin(Math.Clamp(a[0] / 2 / r, 0, 1));
            var b = new PathBuilder().Ellipse(0, 0, 1, 1)                   // outer circle
                .Arc(0, 0, r, r, Math.PI - dOff, dOff, true).Z()
                .Arc(0, 0, r, r, 2 * Math.PI - dOff, Math.PI + dOff, true).Z();
            double cos = Math.Cos(Math.PI / 4);
            // Rotates by 45° and maps [-1, 1] onto the box in one step, so the slash runs corner
            // to corner and the ring fills w by h. For example, the point (1, 0) lands at ((1 +
            // 0.707) w / 2, (1 + 0.707) h / 2).
            return b.Transform(p => new PointD((1 + cos * (p.X - p.Y)) * w / 2, (1 + cos * (p.X + p.Y)) * h / 2));
        });
    }
    // ---------------------------------------------------------------- equation shapes

    /// <summary>The six equation shapes, mirroring ppt's mathPlus/mathMinus/mathMultiply/mathDivide/mathEqual/mathNotEqual.</summary>
    private static IEnumerable<IShapeGeometry> EquationShapes()
    {
        var eq = ShapeCategory.Equation;
        var thick = new[] { A("Thickness", 0.24, 0.05, 0.45) };

        yield return S(ShapeKind.MathPlus, "Plus", eq, thick,
            (w, h, a) => Plus(w, h, a[0] * Math.Min(w, h) / 2));
        yield return S(ShapeKind.MathMinus, "Minus", eq, thick, (w, h, a) =>
        {
            double t = a[0] * Math.Min(w, h) / 2;
            return new PathBuilder().Rect(0.1 * w, h / 2 - t, w * 0.8, 2 * t);
        });
        yield return S(ShapeKind.MathMultiply, "Multiply", eq, thick, (w, h, a) =>
        {
            // Two crossing bars: an uninset cross drawn in a unit square, rotated 45° about its centre,
            // then fit into a box inset 10% from each side.
            double c = Math.Cos(Math.PI / 4);
            // Plus with inset 0 fills the unit square. The rotation about (0.5, 0.5) pushes its
            // arm ends outside that square, and FitTo rescales the rotated bounds into 80% of the
            // box before the 10% shift.
            return Plus(1, 1, a[0] / 2, 0).Transform(p => new PointD(0.5 + c * (p.X - p.Y), c * (p.X + p.Y - 1) + 0.5))
                .FitTo(w * 0.8, h * 0.8).Transform(q => new PointD(q.X + 0.1 * w, q.Y + 0.1 * h));
        });
        yield return S(ShapeKind.MathDivide, "Division", eq, thick, (w, h, a) =>
        {
            double t = a[0] * Math.Min(w, h) / 2;
            // The dot radius follows the bar thickness but is capped at 10% of the height. The gap
            // is capped so that bar, gap and dot stay inside the top and bottom 10% inset; the
            // inner Max stops the cap going negative on very thick bars.
            double dotR = Math.Min(t * 1.2, h * 0.1), dotGap = Math.Min(Math.Max(dotR * 0.6, h * 0.05), Math.Max(0, h * 0.4 - t - 2 * dotR));
            return new PathBuilder()
                .Rect(0.1 * w, h / 2 - t, w * 0.8, 2 * t)
                .Ellipse(w / 2, h / 2 - t - dotGap - dotR, dotR, dotR)
                .Ellipse(w / 2, h / 2 + t + dotGap + dotR, dotR, dotR);
        });
        yield return S(ShapeKind.MathEqual, "Equal", eq, thick, (w, h, a) =>
            EqualBars(w, h, a[0] * Math.Min(w, h) / 2, 0.1));
        yield return S(ShapeKind.MathNotEqual, "Not Equal", eq, thick, (w, h, a) =>
        {
            double t = a[0] * Math.Min(w, h) / 2;
            // The slash half-width is kept within 12% of the width so the sloped bar stays narrow
            // even when the equal bars are thick.
            double barT = Math.Min(t, 0.12 * w);
            var b = EqualBars(w, h, t, 0.1);
            // A sloped bar through the two bars' middle, like a "/" drawn across a "=".
            double x1 = 0.66 * w - barT, x2 = 0.66 * w + barT, x3 = 0.34 * w + barT, x4 = 0.34 * w - barT;
            b.Polygon((x1, 0.1 * h), (x2, 0.1 * h), (x3, 0.9 * h), (x4, 0.9 * h));
            return b;
        });
    }

    private static PathBuilder Plus(double w, double h, double t, double inset = 0.1)
    {
        // Caps the half-thickness at the distance from the centre to the inset, so the arms can
        // never invert. With w = h = 1 and inset 0.1, t is at most 0.4.
        double cx = w / 2, cy = h / 2; double ix = inset * w, iy = inset * h; t = Math.Min(t, Math.Min(cx - ix, cy - iy));
        return new PathBuilder().Polygon(
            (cx - t, iy), (cx + t, iy), (cx + t, cy - t), (w - ix, cy - t), (w - ix, cy + t),
            (cx + t, cy + t), (cx + t, h - iy), (cx - t, h - iy), (cx - t, cy + t), (ix, cy + t), (ix, cy - t), (cx - t, cy - t));
    }
    private static PathBuilder EqualBars(double w, double h, double t, double inset)
    {
        // Shrinks t so that both bars plus the gap fit in the inset height. The 0.25 floor keeps a
        // visible bar on tiny boxes. With h = 100 and inset 0.1, t is at most (80 - gap) / 4.
        double gap = Math.Max(t * 0.8, h * 0.05); t = Math.Max(0.25, Math.Min(t, (h * (1 - 2 * inset) - gap) / 4));
        return new PathBuilder().Rect(inset * w, h / 2 - gap / 2 - 2 * t, w * (1 - 2 * inset), 2 * t)
            .Rect(inset * w, h / 2 + gap / 2, w * (1 - 2 * inset), 2 * t);
    }
    private static PathBuilder RegularPolygon(int n)
    {
        var pts = Enumerable.Range(0, n).Select(i => { double a = -Math.PI / 2 + 2 * Math.PI * i / n; return (Math.Cos(a), Math.Sin(a)); }).ToArray();
        return new PathBuilder().Polygon(pts);
    }

    /// <summary>Circle-ish bumps around a centre; the outer envelope is a cloud.</summary>
    private static PathBuilder CloudBody(int bumps)
    {
        PointD P(int i) => new(Math.Cos(2 * Math.PI * i / bumps), Math.Sin(2 * Math.PI * i / bumps));
        var b = new PathBuilder();
        var p0 = P(0); b.M(p0.X, p0.Y);
        for (int i = 0; i < bumps; i++)
        {
            var q = P(i); var r = P(i + 1);
            const double R = 1.32;
            // Both control points are pushed out 1.32× along the rays to the two neighbouring
            // anchor points. That bulges each arc beyond the unit circle into a bump; FitTo then
            // scales the whole envelope, bumps included, into the box.
            b.C(q.X * R, q.Y * R, r.X * R, r.Y * R, r.X, r.Y);
        }
        return b.Z();
    }

    private static PathBuilder Brace(double w, double h, double curve)
    {
        // The curl length is capped at a quarter of the height, so the two curls on each half
        // never overlap the middle point at h/2.
        double c = Math.Min(curve * h, h / 4);
        return new PathBuilder().M(w, 0).Q(w / 2, 0, w / 2, c)
            .L(w / 2, h / 2 - c).Q(w / 2, h / 2, 0, h / 2)
            .Q(w / 2, h / 2, w / 2, h / 2 + c)
            .L(w / 2, h - c).Q(w / 2, h, w, h);
    }

    private static PathBuilder RectCallout(double w, double h, double r, PointD tip)
    {
        r = Math.Clamp(r, 0, Math.Min(w, h) / 2);
        // Places the tail tip in a frame normalised to the body: -1 to 1 spans the box on each
        // axis. A tip strictly inside the body (both values under 1 in magnitude) gets no tail at
        // all.
        double nx = (tip.X - w / 2) / Math.Max(1e-6, w / 2), ny = (tip.Y - h / 2) / Math.Max(1e-6, h / 2);
        if (Math.Abs(nx) < 1 && Math.Abs(ny) < 1) return new PathBuilder().RoundRect(0, 0, w, h, r);
        // The tail leaves from whichever side the tip is further out along, in normalised terms. A
        // tie goes to the left or right side. For tip (1.5w, 0.6h), nx = 2 and ny = 0.2, so the
        // tail uses the right edge.
        char side = Math.Abs(nx) >= Math.Abs(ny) ? (nx > 0 ? 'R' : 'L') : (ny > 0 ? 'B' : 'T');
        bool horizontalSide = side is 'B' or 'T'; // tail base lies on the bottom/top edge
        // The tail base is 30% of the short side, shrunk so it fits between the corner arcs. With
        // w = 100, h = 40 and r = 6, that is min(12, 40 - 12) = 12 on a vertical side.
        double edgeLen = horizontalSide ? w : h, baseW = Math.Max(0, Math.Min(Math.Min(w, h) * 0.3, edgeLen - 2 * r));
        // Slides the tail base along its edge toward the tip but keeps it clear of the corner
        // arcs. The outer Max keeps the upper bound from dropping below the lower one, so Clamp
        // never throws when the edge is shorter than the base plus both corners.
        double edge = Math.Clamp(horizontalSide ? tip.X : tip.Y, r + baseW / 2, Math.Max(r + baseW / 2, edgeLen - r - baseW / 2));
        // Walks the outline clockwise and splices the tail into whichever edge was chosen. The
        // base endpoints are ordered to follow that direction on each side, so the outline never
        // folds back on itself.
        var b = new PathBuilder().M(r, 0); // the top edge up to the corner-radius arc start
        if (side == 'T') b.L(edge - baseW / 2, 0).L(tip.X, tip.Y).L(edge + baseW / 2, 0);
        b.L(w - r, 0); if (r > 0) b.Arc(w - r, r, r, r, -Math.PI / 2, 0);
        if (side == 'R') b.L(w, edge - baseW / 2).L(tip.X, tip.Y).L(w, edge + baseW / 2);
        b.L(w, h - r); if (r > 0) b.Arc(w - r, h - r, r, r, 0, Math.PI / 2);
        if (side == 'B') b.L(edge + baseW / 2, h).L(tip.X, tip.Y).L(edge - baseW / 2, h);
        b.L(r, h); if (r > 0) b.Arc(r, h - r, r, r, Math.PI / 2, Math.PI);
        if (side == 'L') b.L(0, edge + baseW / 2).L(tip.X, tip.Y).L(0, edge - baseW / 2);
        b.L(0, r); if (r > 0) b.Arc(r, r, r, r, Math.PI, 3 * Math.PI / 2);
        return b.Z();
    }

    private static PathBuilder OvalCallout(double w, double h, PointD tip)
    {
        double a = w / 2, b = h / 2, cx = a, cy = b;
        double nx = (tip.X - cx) / Math.Max(1e-6, a), ny = (tip.Y - cy) / Math.Max(1e-6, b);
        if (nx * nx + ny * ny <= 1) return new PathBuilder().Ellipse(cx, cy, a, b);
        double baseAngle = Math.Atan2(ny, nx);
        // Leaves a 0.6 rad gap facing the tip; the two gap ends are joined through the tip point.
        // A tip on or inside the ellipse gets the plain oval with no tail.
        var pb = new PathBuilder().Arc(cx, cy, a, b, baseAngle + 0.3, baseAngle - 0.3 + 2 * Math.PI, true); // the body, open toward the tail
        return pb.L(tip.X, tip.Y).Z();
    }

    private static PathBuilder CloudCallout(double w, double h, PointD tip)
    {
        var pb = CloudBody(10).FitTo(w, h);
        // Trail ellipses from the body out to the tip, shrinking toward it: 6%, 4.2%, 3% of the short side.
        double cx = w / 2, cy = h / 2, nx = (tip.X - cx) / Math.Max(1e-6, cx), ny = (tip.Y - cy) / Math.Max(1e-6, cy);
        // The 1.2 threshold (a little beyond the unit ellipse) hides the trail while the tip sits
        // within or just past the body's edge. Bubbles sit at 78%, 90% and 100% of the way from
        // the centre, so the last one is centred exactly on the tip.
        if (nx * nx + ny * ny <= 1.2) return pb;
        var tgts = new[] { 0.78, 0.9, 1.0 };
        var sizes = new[] { 0.06, 0.042, 0.03 };
        for (int i = 0; i < 3; i++)
            pb.Ellipse(cx + (tip.X - cx) * tgts[i], cy + (tip.Y - cy) * tgts[i], Math.Min(w, h) * sizes[i], Math.Min(w, h) * sizes[i]);
        return pb;
    }
    private static ParametricShape Star(ShapeKind kind, string name, int points, double inner)
    {
        HandleDef handle = new("Inner radius",
            (w, h, a) => Calc(points, a[0], w, h).Item3,
            (w, h, a, p) =>
            {
                // Calc returns the unit star's centre o mapped into the box, together with the
                // scale factors. Dividing the drag offset by sx and sy undoes a non-square box, so
                // the distance becomes the inner-radius ratio in unit-circle space. The ratio is
                // not clamped here.
                var (_, o, _, sx, sy) = Calc(points, a[0], w, h);
                double inX = (p.X - o.X) / sx, inY = (p.Y - o.Y) / sy;
                var n = (double[])a.Clone();
                n[0] = Math.Sqrt(inX * inX + inY * inY);
                return n;
            });
        return new ParametricShape(kind, name, ShapeCategory.StarsBanners, true,
            new[] { A("Inner radius", inner, 0.1, 0.95) },
            (w, h, a) => Calc(points, a[0], w, h).Item1, new[] { handle });

        static (PathBuilder, PointD, PointD, double, double) Calc(int points, double ratio, double w, double h)
        {
            var pts = new List<(double, double)>();
            for (int i = 0; i < points * 2; i++)
            {
                // Even indices are outer tips at radius 1 and odd ones are inner at the ratio. The
                // start angle of -π/2 puts the first tip straight up; a 5-point star has 10
                // vertices spaced 36° apart.
                double r = i % 2 == 0 ? 1.0 : ratio, ang = -Math.PI / 2 + i * Math.PI / points;
                pts.Add((r * Math.Cos(ang), r * Math.Sin(ang)));
            }
            var pb = new PathBuilder().Polygon(pts.ToArray());
            // The unit star's bounds are not symmetric; for odd point counts the bottom sits above
            // y = 1. The handle position therefore has to be scaled with these same bounds,
            // matching FitTo, or the handle would drift off the inner vertex.
            var bb = Bounds(pb.Build(true).Commands);
            double sx = w / Math.Max(1e-9, bb.Width), sy = h / Math.Max(1e-9, bb.Height);
            PointD P(double x, double y) => new((x - bb.X) * sx, (y - bb.Y) * sy);
            // Item3 is the first inner vertex (i = 1), the point the inner-radius handle tracks.
            // Item2 is the mapped centre, which the drag math measures from.
            return (pb.FitTo(w, h), P(0, 0), P(pts[1].Item1, pts[1].Item2), sx, sy);
        }
    }
    // ---------------------------------------------------------------- block arrows

    private enum Orient { Right, Left, Up, Down } // Up/Down use swapped width/height in the canonical frame.

    /// <summary>(canonicalW, canonicalH) for the shape's canonical (right-pointing) geometry given its actual box and orientation, so one set of coordinates below serves all four.</summary>
    private static (double w, double h) Canon(Orient o, double w, double h) =>
        o is Orient.Up or Orient.Down ? (h, w) : (w, h);
    /// <summary>Maps a point from canonical (right) coordinates back to the actual box.</summary>
    private static PointD ToBox(Orient o, double w, double h, PointD p) => o switch
    {
        Orient.Left => new PointD(w - p.X, p.Y),
        Orient.Up => new PointD(p.Y, h - p.X),
        Orient.Down => new PointD(w - p.Y, p.X),
        _ => p,
    };
    /// <summary>
    /// Exact inverse of ToBox for each orientation, so a handle dragged in the real box converts
    /// back to canonical coordinates. Left is its own inverse. Up and Down swap roles; for Up,
    /// ToBox sends canonical (2, 1) in a box of height 10 to (1, 8), and FromBox sends (1, 8) back
    /// to (2, 1).
    /// </summary>
    private static PointD FromBox(Orient o, double w, double h, PointD p) => o switch
    {
        Orient.Left => new PointD(w - p.X, p.Y),
        Orient.Up => new PointD(h - p.Y, p.X),      // inverse of ToBox's Up: (q.X, q.Y) = (p.Y, h - p.X) ⇒ p = (h - q.Y, q.X)
        Orient.Down => new PointD(p.Y, w - p.X),    // inverse of ToBox's Down
        _ => p,
    };

    /// <summary>
    /// The single-headed block-arrow family: one shaft adjustment (thickness, 0–1 of the cross-section) and
    /// one head adjustment (length, relative to the cross-section). A 7-vertex polygon: shaft along the
    /// canonical right arrow, head flaring out to the tip, oriented by the given orientation.
    /// </summary>
    private static ParametricShape Block(ShapeKind kind, string name, ShapeCategory cat, Orient o)
    {
        // The shaft handle sits on the shaft's top edge midway along the shaft; the head handle sits at the
        // head's base on the top edge.
        HandleDef hShaft = new("Shaft",
            (w, h, a) => { var (cw, ch) = Canon(o, w, h); return ToBox(o, w, h, new((cw - Math.Min(a[1] * ch, cw)) / 2, ch * (1 - a[0]) / 2)); },
            (w, h, a, p) => { var (_, ch) = Canon(o, w, h); var c = FromBox(o, w, h, p); var n = (double[])a.Clone(); n[0] = 1 - 2 * c.Y / Math.Max(1e-6, ch); return n; });
        // The head handle sits at the head's base on the canonical top edge (y = 0). Dragging sets
        // Head = (cw - x) / ch. In a 100x40 right arrow, dropping it at x = 80 gives Head = 0.5,
        // which the body clamps so the head never exceeds the full canonical length.
        HandleDef hHead = new("Head",
            (w, h, a) => { var (cw, ch) = Canon(o, w, h); return ToBox(o, w, h, new(cw - Math.Min(a[1] * ch, cw), 0)); },
            (w, h, a, p) => { var (cw, ch) = Canon(o, w, h); var c = FromBox(o, w, h, p); var n = (double[])a.Clone(); n[1] = (cw - c.X) / Math.Max(1e-6, ch); return n; });

        return new ParametricShape(kind, name, cat, true,
            new[] { A("Shaft", 0.5, 0.1, 0.95), A("Head", 0.5, 0.05, 2.0) },
            (w, h, a) =>
            {
                var (cw, ch) = Canon(o, w, h);
                // The head length is capped at the canonical width so the base x never goes
                // negative. The shaft inset t is half the leftover cross-section: with ch = 40 and
                // Shaft = 0.5, t = 10 and b = 30.
                double hx = Math.Min(a[1] * ch, cw), t = ch * (1 - a[0]) / 2, b = ch - t;
                return new PathBuilder()
                    .Polygon((0, t), (cw - hx, t), (cw - hx, 0), (cw, ch / 2), (cw - hx, ch), (cw - hx, b), (0, b))
                    .Transform(p => ToBox(o, w, h, p));
            }, hShaft, hHead);
    }

    /// <summary>The two-headed counterpart (PowerPoint's leftRightArrow / upDownArrow): same shaft+head
    /// adjustments, but flared at both ends; each head is at most half the length. Canonical orientation
    /// is horizontal (leftRightArrow); orientation Up gives the vertical upDownArrow.</summary>
    private static ParametricShape DoubleBlock(ShapeKind kind, string name, ShapeCategory cat, Orient o)
    {
        // The shaft handle stays at the canonical midpoint because the two-headed arrow is
        // symmetric. Only its vertical offset carries the value: Shaft = 1 - 2y / ch, so y = 0
        // gives 1 and y = ch / 2 gives 0.
        HandleDef hShaft = new("Shaft",
            (w, h, a) => { var (cw, ch) = Canon(o, w, h); return ToBox(o, w, h, new(cw / 2, ch * (1 - a[0]) / 2)); },
            (w, h, a, p) => { var (_, ch) = Canon(o, w, h); var c = FromBox(o, w, h, p); var n = (double[])a.Clone(); n[0] = 1 - 2 * c.Y / Math.Max(1e-6, ch); return n; });
        // Same mapping as the single arrow, but the body clamps the head to half the length, so a
        // Head value beyond cw / 2 / ch moves nothing. In a 100x40 box that limit is 1.25, and the
        // Head adjustment can go as high as 1.5.
        HandleDef hHead = new("Head",
            (w, h, a) => { var (cw, ch) = Canon(o, w, h); return ToBox(o, w, h, new(cw - Math.Min(a[1] * ch, cw / 2), 0)); },
            (w, h, a, p) => { var (cw, ch) = Canon(o, w, h); var c = FromBox(o, w, h, p); var n = (double[])a.Clone(); n[1] = (cw - c.X) / Math.Max(1e-6, ch); return n; });

        return new ParametricShape(kind, name, cat, true,
            new[] { A("Shaft", 0.5, 0.1, 0.95), A("Head", 0.5, 0.05, 1.5) },
            (w, h, a) =>
            {
                var (cw, ch) = Canon(o, w, h);
                // Each head is capped at half the length so the two bases never cross. With cw =
                // 100, ch = 40 and Head = 1.5, hx = min(60, 50) = 50, and the shaft shrinks to
                // zero length.
                double hx = Math.Min(a[1] * ch, cw / 2), t = ch * (1 - a[0]) / 2, b = ch - t;
                return new PathBuilder()
                    .Polygon((hx, 0), (hx, t), (cw - hx, t), (cw - hx, 0), (cw, ch / 2),
                             (cw - hx, ch), (cw - hx, b), (hx, b), (hx, ch), (0, ch / 2))
                    .Transform(p => ToBox(o, w, h, p));
            }, hShaft, hHead);
    }
}
