using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;

namespace NortaRo.Core.Media.Lottie;

/// <summary>Lottie → vector frame. Renders shape layers (<c>ty 4</c>), solid layers (<c>ty 1</c>) and
/// precomps (<c>ty 0</c>): compositions and parenting follow the spec, and each animatable property is
/// sampled at the requested frame. Other layer kinds (text, image, null), expressions and track mattes
/// are not drawn.</summary>
public static class LottieFrameRenderer
{
    private const int MaxDepth = 8;
    private const int MaxItems = 5000;
    private const int MaxLayerVisits = 50000;
    private const double Kappa = 0.5522847498;

    // Layers visited during the current Render call, across every nested composition.
    [ThreadStatic]
    private static int layerVisits;

    /// <summary>Draw items at <paramref name="fraction"/> (0..1) of the composition's play range,
    /// back-to-front.</summary>
    public static IReadOnlyList<LottieDrawItem> RenderAt(string json, double fraction)
    {
        LottieInfo info = LottieImport.Parse(json);
        double clamped = Math.Clamp(double.IsNaN(fraction) ? 0 : fraction, 0, 1);
        // The last playable frame is OutPoint - 1, so fraction 1 maps there; e.g. InPoint 0,
        // OutPoint 60, fraction 0.5 gives frame 29.5. A range shorter than one frame collapses to
        // InPoint.
        return Render(json, info.InPoint + clamped * Math.Max(0, info.OutPoint - info.InPoint - 1));
    }

    public static IReadOnlyList<LottieDrawItem> Render(string json, double frame)
    {
        if (JsonNode.Parse(json) is not JsonObject root || root["layers"] is not JsonArray layers)
        {
            return [];
        }

        var assets = new Dictionary<string, JsonArray>(StringComparer.Ordinal);
        if (root["assets"] is JsonArray assetList)
        {
            foreach (var asset in assetList.OfType<JsonObject>())
            {
                string? assetId = Str(asset["id"]);
                if (assetId is not null && asset["layers"] is JsonArray childLayers)
                {
                    assets[assetId] = childLayers;
                }
            }
        }

        var drawItems = new List<LottieDrawItem>();
        // The visit counter is per thread and reset per call, so the budget covers one render
        // including every nested precomp, and concurrent renders on other threads do not share it.
        layerVisits = 0;
        RenderLayers(layers, frame, Matrix.Identity, 1, assets, drawItems, 0);
        // Layers are collected front-to-back in array order; reversing once here, after all
        // nesting, yields back-to-front painter order for the whole tree.
        drawItems.Reverse(); // The spec renders the first layer on top.
        return drawItems;
    }

    /// <summary>Draws layers in array order; <see cref="Render"/> reverses the result. <paramref name="outer"/> and
    /// <paramref name="opacity"/> carry the precomp transform/opacity into nested layers; precomps shift
    /// their time by <c>st</c> and scale it by the <c>sr</c> speed. Layers parent their object transforms through
    /// the <c>ind</c>/<c>parent</c> spec hierarchy before combining with the precomp matrix; layer kinds
    /// other than shapes/solids/precomps are skipped.</summary>
    private static void RenderLayers(JsonArray layers, double frame, Matrix outer, double opacity,
        Dictionary<string, JsonArray> assets, List<LottieDrawItem> output, int depth)
    {
        // Depth and visit limits bound work when precomps reference each other in a cycle or fan
        // out widely; hitting either silently truncates the output instead of failing.
        if (depth > MaxDepth || layerVisits > MaxLayerVisits)
        {
            return;
        }

        // Parent lookup by layer index spans layers in the same composition.
        var byIndex = new Dictionary<double, JsonObject>();
        foreach (var layer in layers.OfType<JsonObject>())
        {
            if (LottieImport.Num(layer["ind"]) is { } ind)
            {
                byIndex[ind] = layer;
            }
        }

        foreach (var layer in layers.OfType<JsonObject>())
        {
            // The visit count is incremented even for layers that are then skipped, so hidden or
            // out-of-range layers still consume the budget.
            if (output.Count > MaxItems || ++layerVisits > MaxLayerVisits)
            {
                return;
            }

            if (Bool(layer["hd"]) || (LottieImport.Num(layer["td"]) is { } td && td > 0))
            {
                continue; // Hidden layers and track matte sources are not drawn.
            }

            double ip = LottieImport.Num(layer["ip"]) ?? double.NegativeInfinity;
            double op = LottieImport.Num(layer["op"]) ?? double.PositiveInfinity;
            // The in point is inclusive and the out point exclusive; a layer with ip 0 and op 30
            // draws on frame 29.9 but not 30. Missing bounds mean always visible.
            if (frame < ip || frame >= op)
            {
                continue;
            }

            int type = (int)(LottieImport.Num(layer["ty"]) ?? -1);
            if (type is 0 or 1 or 4)
            {
                // The precomp matrix is applied outside the parent chain, so parenting stays
                // inside one composition's coordinate space.
                Matrix m = outer * LayerMatrix(layer, frame, byIndex, 0);
                double layerOpacity = opacity * Opacity(layer["ks"], frame);
                // Opacity multiplies down the nesting; a fully transparent layer also skips its
                // precomp children.
                if (layerOpacity <= 0)
                {
                    continue;
                }

                switch (type)
                {
                    case 4 when layer["shapes"] is JsonArray shapes:
                        RenderShapes(shapes, frame, m, layerOpacity, output, 0);
                        break;

                    // Solid: filled inner rectangle renders only when nonzero ("sw"/"sh" on the solid layer).
                    case 1:
                        // The negated comparisons also reject NaN sizes; a solid without a colour
                        // string draws nothing.
                        if ((LottieImport.Num(layer["sw"]) is not { } sw || !(sw > 0))
                            || (LottieImport.Num(layer["sh"]) is not { } sh || !(sh > 0))
                            || Str(layer["sc"]) is not { } scHex)
                        {
                            break;
                        }

                        // The rectangle is centred on (sw/2, sh/2) so it spans 0..sw and 0..sh in
                        // layer space before the layer matrix.
                        output.Add(new LottieDrawItem(RectPath(m, sw / 2, sh / 2, sw, sh, 0),
                            NormalizeHex(scHex), layerOpacity, 0, false));
                        break;

                    // Precomp: inner comp draws along with this layer's parenting/opacity; `st` at
                    // layer start, optionally accelerated by `sr`.
                    case 0:
                        if (Str(layer["refId"]) is { } refId && assets.TryGetValue(refId, out var inner))
                        {
                            double precompStart = LottieImport.Num(layer["st"]) ?? 0;
                            // Non-positive or missing speed falls back to 1 so the division below
                            // never hits zero or flips time.
                            double speed = LottieImport.Num(layer["sr"]) is { } sr && sr > 0 ? sr : 1;
                            // Inner time is (frame - st) / sr; e.g. frame 40, st 10, sr 2 samples
                            // the inner comp at frame 15.
                            RenderLayers(inner, (frame - precompStart) / speed, m, layerOpacity, assets, output, depth + 1);
                        }

                        break;
                }
            }
        }
    }

    /// <summary>Composition-space transform for this layer, with every ancestor through the parent chain into
    /// account — the spec composes child-before-parent matrices (<c>T_parent * my matrix</c>), so a
    /// parented layer's object transform expands by its resolved parent chain.</summary>
    private static Matrix LayerMatrix(JsonObject layer, double frame, Dictionary<double, JsonObject> byIndex, int depth)
    {
        Matrix self = Transform(layer["ks"] as JsonObject, frame);
        if (depth < MaxDepth
            && LottieImport.Num(layer["parent"]) is { } parent && byIndex.TryGetValue(parent, out JsonObject? parentLayer)
            && !ReferenceEquals(parentLayer, layer))
        {
            // Parent first, then self: the child's own transform is applied to points before the
            // parent's.
            return LayerMatrix(parentLayer, frame, byIndex, depth + 1) * self;
        }
        return self;
    }

    // ----------------------------------------------------------------- shapes

    /// <summary>Groups nested (<c>gr</c>→<c>it</c>) and walks shape items in order so the spec's
    /// later <c>fl</c>/<c>gf</c>/<c>st</c>/<c>gs</c> siblings fill or stroke every path earlier items
    /// returned.</summary>
    private static List<string> RenderShapes(JsonArray items, double frame, Matrix m, double opacity,
        List<LottieDrawItem> output, int depth)
    {
        var paths = new List<string>();
        if (depth > MaxDepth)
        {
            return paths;
        }

        // The group's last transform item applies to every shape in the group.
        if (items.OfType<JsonObject>().LastOrDefault(i => Str(i["ty"]) == "tr") is { } tr)
        {
            m *= Transform(tr, frame);
            opacity *= Opacity(tr, frame);
        }

        foreach (var item in items.OfType<JsonObject>())
        {
            // Checked per item so a single deeply grouped layer cannot exceed the item cap by
            // much.
            if (output.Count > MaxItems)
            {
                break;
            }

            if (Bool(item["hd"]))
            {
                continue;
            }

            switch (Str(item["ty"]))
            {
                case "gr" when item["it"] is JsonArray inner:
                    // Paths from a child group are returned upward, so a fill after the group also
                    // paints the group's shapes.
                    paths.AddRange(RenderShapes(inner, frame, m, opacity, output, depth + 1));
                    break;

                case "sh" when Path(item["ks"], frame, m) is { } path:
                    paths.Add(path);
                    break;

                case "rc":
                    Point size = Vec(item["s"], frame);
                    var center = Vec(item["p"], frame);
                    paths.Add(RectPath(m, center.X, center.Y, size.X, size.Y, Scalar(item["r"], frame)));
                    break;

                case "el":
                    Point diameter = Vec(item["s"], frame);
                    var axisCenter = Vec(item["p"], frame);
                    paths.Add(EllipsePath(m, axisCenter.X, axisCenter.Y, diameter.X / 2, diameter.Y / 2));
                    break;

                // Fills and strokes with no preceding path are ignored by the guard, falling
                // through the switch.
                case "fl" when paths.Count > 0:
                case "gf" when paths.Count > 0:
                    string? fillHex = Str(item["ty"]) == "fl" ? Color(item["c"], frame) : GradientFirst(item, frame);
                    // Item opacity defaults to 100 percent when absent and multiplies with the
                    // group and layer opacity.
                    double fillOpacity = opacity * Scalar(item["o"], frame, 100) / 100;
                    if (!(fillOpacity > 0))
                    {
                        break;
                    }

                    // Lottie's fill-rule field `r` = 2 marks even-odd winding; `1` (nonzero) and the default are both
                    // nonzero, so only a literal 2 selects even-odd.
                    output.Add(new LottieDrawItem(string.Join(" ", paths), fillHex, fillOpacity, 0,
                        LottieImport.Num(item["r"]) is 2));
                    break;

                case "st" when paths.Count > 0:
                case "gs" when paths.Count > 0:
                    string? strokeHex = Str(item["ty"]) == "st" ? Color(item["c"], frame) : GradientFirst(item, frame);
                    double strokeOpacity = opacity * Scalar(item["o"], frame, 100) / 100;
                    // Width scales by the matrix's area scale, so a 2-unit stroke under a 50
                    // percent uniform scale becomes 1.
                    double width = Scalar(item["w"], frame) * m.Scale; // Width is in the group's coordinate space.
                    if (!(strokeOpacity > 0) || !(width > 0))
                    {
                        break;
                    }

                    output.Add(new LottieDrawItem(string.Join(" ", paths), strokeHex, strokeOpacity, width, false));
                    break;
            }
        }

        return paths;
    }

    private static string? Path(JsonNode? prop, double frame, Matrix m)
    {
        if (prop is not JsonObject o)
        {
            return null;
        }

        // A static shape is an object under "k"; a keyframed one is an array whose first entry is
        // an object.
        JsonObject? data = o["k"] is JsonObject static0 ? static0
            : o["k"] is JsonArray kfs && kfs.Count > 0 && kfs[0] is JsonObject ? PathAt(kfs, frame) : null;

        JsonNode? points = data?["v"];
        if (points is not JsonArray v || v.Count == 0)
        {
            return null;
        }

        var i = data!["i"] as JsonArray;
        var ot = data["o"] as JsonArray;
        bool closed = Bool(data["c"]);

        Point P(int idx) => Pt(v[idx]);

        var sb = new StringBuilder();
        Append(sb, 'M', m.Apply(P(0)));
        int n = v.Count;
        // An open path with n vertices has n - 1 segments; a closed one has n, the last wrapping
        // to vertex 0.
        for (int k = 0; k < (closed ? n : n - 1); k++)
        {
            // Closed paths wrap the last segment back to the first vertex.
            int j = (k + 1) % n;
            // Tangents are offsets relative to their vertex: the out tangent leaves vertex k and
            // the in tangent arrives at vertex j.
            Point c1 = P(k) + Tangent(ot, k), c2 = P(j) + Tangent(i, j);
            sb.Append(" C");
            AppendPt(sb, m.Apply(c1));
            AppendPt(sb, m.Apply(c2));
            AppendPt(sb, m.Apply(P(j)));
        }

        if (closed)
        {
            sb.Append(" Z");
        }

        return sb.ToString();
    }

    /// <summary>Linear interpolation between the bracketing keyframes' shape states (in/out tangents
    /// included); falls back to the held shape otherwise.</summary>
    private static JsonObject? PathAt(JsonArray kfs, double frame)
    {
        var (a, b, t) = Bracket(kfs, frame);
        JsonObject? from = First(a?["s"]) as JsonObject ?? First(a?["e"]) as JsonObject;
        if (from is null && a is not null && kfs.IndexOf(a) is > 0 and var ai && kfs[ai - 1] is JsonObject prev)
        {
            from = First(prev["e"]) as JsonObject ?? First(prev["s"]) as JsonObject;
        }
        // When the next keyframe has no start shape, the current keyframe's end shape serves as
        // the target.
        JsonObject? to = b is null ? null : First(b["s"]) as JsonObject ?? First(a?["e"]) as JsonObject;
        if (from is null)
        {
            return to;
        }

        if (to is null || t <= 0)
        {
            return from;
        }

        int? fromCount = (from["v"] as JsonArray)?.Count;
        int? toCount = (to["v"] as JsonArray)?.Count;
        // Morphing requires equal vertex counts; otherwise the shape holds at the earlier keyframe
        // until the next one is reached.
        if (fromCount != toCount) // Vertex counts have to match; keep the current shape otherwise.
        {
            return from;
        }

        JsonArray Mix(string key)
        {
            var a0 = from[key] as JsonArray;
            var b1 = to[key] as JsonArray;
            var result = new JsonArray();
            if (a0 is null)
            {
                return result;
            }

            for (int k = 0; k < a0.Count; k++)
            {
                Point fromPoint = Pt(a0[k]);
                // A shorter target tangent list keeps the source point for the missing entries
                // rather than failing.
                Point toPoint = b1 is not null && k < b1.Count ? Pt(b1[k]) : fromPoint;
                result.Add(new JsonArray
                {
                    (JsonNode)(fromPoint.X + (toPoint.X - fromPoint.X) * t),
                    fromPoint.Y + (toPoint.Y - fromPoint.Y) * t
                });
            }
            return result;
        }

        return new JsonObject
        {
            ["v"] = Mix("v"),
            ["i"] = Mix("i"),
            ["o"] = Mix("o"),
            ["c"] = Bool(from["c"])
        };
    }

    private static JsonNode? First(JsonNode? n) => n is JsonArray a && a.Count > 0 ? a[0] : n;

    private static string RectPath(Matrix m, double cx, double cy, double w, double h, double r)
    {
        double x0 = cx - w / 2, y0 = cy - h / 2, x1 = cx + w / 2, y1 = cy + h / 2;
        // The radius is clamped to half the shorter side, so an oversized radius gives a capsule
        // and a negative one a sharp rectangle.
        r = Math.Clamp(r, 0, Math.Min(w, h) / 2);
        var sb = new StringBuilder();
        if (r <= 0)
        {
            Append(sb, 'M', m.Apply(new Point(x0, y0)));
            Append(sb, 'L', m.Apply(new Point(x1, y0)));
            Append(sb, 'L', m.Apply(new Point(x1, y1)));
            Append(sb, 'L', m.Apply(new Point(x0, y1)));
            sb.Append(" Z");
            return sb.ToString();
        }

        // 0.4477152502 is 1 - Kappa, placing the control points so each corner approximates a
        // quarter circle.
        double k = r * 0.4477152502; // Control point distance from the corner: r * (1 - Kappa).
        Append(sb, 'M', m.Apply(new Point(x0 + r, y0)));
        Append(sb, 'L', m.Apply(new Point(x1 - r, y0)));
        Curve(sb, m, new Point(x1 - k, y0), new Point(x1, y0 + k), new Point(x1, y0 + r));
        Append(sb, 'L', m.Apply(new Point(x1, y1 - r)));
        Curve(sb, m, new Point(x1, y1 - k), new Point(x1 - k, y1), new Point(x1 - r, y1));
        Append(sb, 'L', m.Apply(new Point(x0 + r, y1)));
        Curve(sb, m, new Point(x0 + k, y1), new Point(x0, y1 - k), new Point(x0, y1 - r));
        Append(sb, 'L', m.Apply(new Point(x0, y0 + r)));
        Curve(sb, m, new Point(x0, y0 + k), new Point(x0 + k, y0), new Point(x0 + r, y0));
        sb.Append(" Z");
        return sb.ToString();
    }

    private static string EllipsePath(Matrix m, double cx, double cy, double rx, double ry)
    {
        // Kappa is the standard cubic Bezier factor for approximating a quarter circle, used on
        // each axis separately.
        double kx = rx * Kappa, ky = ry * Kappa;
        var sb = new StringBuilder();
        Append(sb, 'M', m.Apply(new Point(cx, cy - ry)));
        Curve(sb, m, new Point(cx + kx, cy - ry), new Point(cx + rx, cy - ky), new Point(cx + rx, cy));
        Curve(sb, m, new Point(cx + rx, cy + ky), new Point(cx + kx, cy + ry), new Point(cx, cy + ry));
        Curve(sb, m, new Point(cx - kx, cy + ry), new Point(cx - rx, cy + ky), new Point(cx - rx, cy));
        Curve(sb, m, new Point(cx - rx, cy - ky), new Point(cx - kx, cy - ry), new Point(cx, cy - ry));
        sb.Append(" Z");
        return sb.ToString();
    }

    private static void Curve(StringBuilder sb, Matrix m, Point c1, Point c2, Point end)
    {
        sb.Append(" C");
        AppendPt(sb, m.Apply(c1));
        AppendPt(sb, m.Apply(c2));
        AppendPt(sb, m.Apply(end));
    }

    private static void Append(StringBuilder sb, char cmd, Point p)
    {
        if (sb.Length > 0)
        {
            sb.Append(' ');
        }

        sb.Append(cmd);
        AppendPt(sb, p);
    }

    private static void AppendPt(StringBuilder sb, Point p) => sb.Append(' ').Append(Fmt(p.X)).Append(',').Append(Fmt(p.Y));

    /// <summary>
    /// Non-finite coordinates become 0 so one bad value cannot corrupt the path string; output is
    /// culture-invariant with at most two decimals, e.g. 3.14159 becomes 3.14.
    /// </summary>
    private static string Fmt(double v) => Math.Round(double.IsFinite(v) ? v : 0, 2).ToString("0.##", CultureInfo.InvariantCulture);

    // ----------------------------------------------------------------- properties

    /// <summary><c>{a,p,s,r/rz}</c> → matrix. <c>p</c> may be split (<c>s: true</c> with <c>x</c>/<c>y</c>).</summary>
    private static Matrix Transform(JsonObject? ks, double frame)
    {
        if (ks is null)
        {
            return Matrix.Identity;
        }

        Point anchor = Vec(ks["a"], frame);
        Point position;
        if (ks["p"] is JsonObject pos && Bool(pos["s"]))
        {
            position = new Point(Scalar(pos["x"], frame), Scalar(pos["y"], frame));
        }
        else
        {
            position = Vec(ks["p"], frame);
        }

        // Scale is in percent with a default of 100, so a missing or empty value leaves geometry
        // unscaled.
        Point scale = ks["s"] is null ? new Point(100, 100) : Vec(ks["s"], frame, 100);
        double rotation = Scalar(ks["r"] ?? ks["rz"], frame);

        // Points are moved by the anchor first, then scaled, rotated and finally positioned;
        // changing this order changes the pivot.
        return Matrix.Translate(position.X, position.Y)
             * Matrix.Rotate(rotation)
             * Matrix.Scaling(scale.X / 100, scale.Y / 100)
             * Matrix.Translate(-anchor.X, -anchor.Y);
    }

    private static double Opacity(JsonNode? ks, double frame) => ks is not JsonObject k || k["o"] is null
        ? 1
        : Math.Clamp(Scalar(k["o"], frame, 100) / 100, 0, 1);

    private static double Scalar(JsonNode? prop, double frame, double fallback = 0)
    {
        double[] v = Values(prop, frame);
        return v.Length == 0 ? fallback : v[0];
    }

    private static Point Vec(JsonNode? prop, double frame, double fallback = 0)
    {
        double[] v = Values(prop, frame);
        return v.Length switch
        {
            0 => new Point(fallback, fallback),
            1 => new Point(v[0], v[0]),
            _ => new Point(v[0], v[1])
        };
    }

    private static string? Color(JsonNode? prop, double frame)
    {
        double[] v = Values(prop, frame);
        if (v.Length < 3)
        {
            return "#000000";
        }

        // If any channel exceeds 1 the colour is taken as 0..255 already; otherwise 0..1 channels
        // are multiplied by 255, e.g. 0.5 becomes 128.
        int scale = v.Take(3).Any(c => c > 1) ? 1 : 255; // 0..1 → 0..255.
        int C(double c) => (int)Math.Round(Math.Clamp(c * scale, 0, 255));
        return $"#{C(v[0]):X2}{C(v[1]):X2}{C(v[2]):X2}";
    }

    /// <summary>Color of the first gradient stop. <c>g.k</c> is
    /// <c>[offset, r1,g1,b1, offset, r2,g2,b2,...]</c> with 0..1 channels.</summary>
    private static string GradientFirst(JsonObject item, double frame)
    {
        double[] k = Values((item["g"] as JsonObject)?["k"], frame);
        // Fewer than four numbers cannot hold an offset plus three channels, so black is returned.
        if (k.Length < 4)
        {
            return "#000000";
        }

        static int C(double c) => (int)Math.Round(Math.Clamp(c, 0, 1) * 255);
        return $"#{C(k[1]):X2}{C(k[2]):X2}{C(k[3]):X2}";
    }

    /// <summary>Reads a static or keyframed property: static numbers as-is, arrays interpolate linearly
    /// between the bracketing keyframes (holds handled via <c>h</c>).</summary>
    internal static double[] Values(JsonNode? prop, double frame)
    {
        var k = prop is JsonObject o ? o["k"] : prop;
        switch (k)
        {
            case JsonValue:
                return LottieImport.Num(k) is { } single ? [single] : [];
            case JsonArray arr when arr.Count > 0 && arr[0] is JsonObject:
                var (a, b, t) = Bracket(arr, frame);
                double[] fromValues = Nums(a?["s"]);
                if (fromValues.Length == 0)
                {
                    fromValues = Nums(a?["e"]);
                }

                if (fromValues.Length == 0 && a is not null && arr.IndexOf(a) is > 0 and var ai && arr[ai - 1] is JsonObject prev)
                {
                    fromValues = Nums(prev["e"]) is { Length: > 0 } prevEnd ? prevEnd : Nums(prev["s"]);
                }

                double[] toValues = b is null ? [] : Nums(b["s"]);
                if (toValues.Length == 0 && a is not null)
                {
                    toValues = Nums(a["e"]);
                }

                // Mismatched lengths, a hold or the last keyframe return the earlier value
                // unchanged.
                if (toValues.Length == 0 || t <= 0 || toValues.Length != fromValues.Length)
                {
                    return fromValues.Length > 0 ? fromValues : toValues;
                }

                var result = new double[fromValues.Length];
                for (int i = 0; i < fromValues.Length; i++)
                {
                    result[i] = fromValues[i] + (toValues[i] - fromValues[i]) * t;
                }

                return result;

            default:
                return Nums(k);
        }
    }

    /// <summary>Bracketing keyframes for <paramref name="frame"/> and the local progress across them.</summary>
    private static (JsonObject? From, JsonObject? To, double T) Bracket(JsonArray kfs, double frame)
    {
        var list = kfs.OfType<JsonObject>().ToList();
        if (list.Count == 0)
        {
            return (null, null, 0);
        }

        int index = 0;
        // Picks the last keyframe whose time is at or before the frame; this assumes keyframes are
        // in time order, and a frame before the first keyframe keeps index 0.
        for (int i = 0; i < list.Count; i++)
        {
            if ((LottieImport.Num(list[i]["t"]) ?? 0) <= frame)
            {
                index = i;
            }
        }

        var from = list[index];
        // Before the first keyframe, on a hold flag, or at the last keyframe the value is held
        // with no target.
        if (index + 1 >= list.Count || frame < (LottieImport.Num(from["t"]) ?? 0) || (LottieImport.Num(from["h"]) ?? 0) > 0)
        {
            return (from, null, 0);
        }

        var to = list[index + 1];
        double fromTime = LottieImport.Num(from["t"]) ?? 0,
            toTime = LottieImport.Num(to["t"]) ?? fromTime;
        // Progress is linear; e.g. keyframes at 10 and 20 with frame 15 give t = 0.5. Equal or
        // reversed times give 0.
        return (from, to, toTime > fromTime ? Math.Clamp((frame - fromTime) / (toTime - fromTime), 0, 1) : 0);
    }

    private static double[] Nums(JsonNode? n) => n switch
    {
        JsonArray a => a.Select(x => LottieImport.Num(x) ?? 0).ToArray(),
        JsonValue => LottieImport.Num(n) is { } x ? [x] : [],
        _ => []
    };

    private static Point Pt(JsonNode? n) => n is JsonArray a && a.Count >= 2
        ? new Point(LottieImport.Num(a[0]) ?? 0, LottieImport.Num(a[1]) ?? 0)
        : default;

    private static string? Str(JsonNode? n) => n is JsonValue v && v.TryGetValue(out string? s) ? s : null;

    /// <summary>
    /// Accepts JSON booleans or numbers, with any positive number counting as true.
    /// </summary>
    private static bool Bool(JsonNode? n) => n is JsonValue v && (v.TryGetValue(out bool b) ? b : (LottieImport.Num(v) ?? 0) > 0);

    /// <summary>
    /// Only "#RRGGBB" strings are accepted; any other form becomes black.
    /// </summary>
    private static string NormalizeHex(string hex) => hex.Length == 7 && hex[0] == '#' ? hex.ToUpperInvariant() : "#000000";

    /// <summary>Tangent offset of vertex <paramref name="idx"/>; missing data is treated as <c>[0,0]</c>.</summary>
    private static Point Tangent(JsonArray? arr, int idx) => arr is null || idx >= arr.Count ? default : Pt(arr[idx]);

    /// <summary>2D affine transform `[a b c d tx ty]` for points (x,y) → (a·x + c·y + tx, b·x + d·y + ty).</summary>
    private readonly record struct Matrix(double A, double B, double C, double D, double E, double F)
    {
        public static Matrix Identity => new(1, 0, 0, 1, 0, 0);

        public static Matrix Translate(double x, double y) => new(1, 0, 0, 1, x, y);

        public static Matrix Scaling(double x, double y) => new(x, 0, 0, y, 0, 0);

        /// <summary>Lottie rotation is in degrees clockwise (screen-space y down).</summary>
        public static Matrix Rotate(double degrees)
        {
            double r = degrees * Math.PI / 180;
            // With y pointing down, positive degrees turn clockwise on screen.
            return new Matrix(Math.Cos(r), Math.Sin(r), -Math.Sin(r), Math.Cos(r), 0, 0);
        }

        /// <summary>Applies <paramref name="n"/> first, then <paramref name="m"/> (Lottie's <c>T_after * ...</c>
        /// ordering — group transform sits outside the path it moves).</summary>
        public static Matrix operator *(Matrix m, Matrix n) =>
            new(m.A * n.A + m.C * n.B, m.B * n.A + m.D * n.B,
                m.A * n.C + m.C * n.D, m.B * n.C + m.D * n.D,
                m.A * n.E + m.C * n.F + m.E, m.B * n.E + m.D * n.F + m.F);

        public Point Apply(Point p) => new(A * p.X + C * p.Y + E, B * p.X + D * p.Y + F);

        /// <summary>Rough geometric scale for converting a stroke width into this matrix's coordinate
        /// frame — shapes scale stroke widths along with their geometry.</summary>
        public double Scale => Math.Sqrt(Math.Abs(A * D - B * C));
    }

    private readonly record struct Point(double X, double Y)
    {
        public static Point operator +(Point a, Point b) => new(a.X + b.X, a.Y + b.Y);
    }
}
