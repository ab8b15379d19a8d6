using System.Globalization;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Shapes;

/// <summary>
/// Edit Points logic for freeform paths. It parses a path into figures of anchors with handles
/// and point kinds, edits anchors, handles and segments, and writes the result back to the shape
/// through its outline envelope.
/// </summary>
public static class FreeformEdit
{
    /// <summary>The name of this edit, given to the command it produces.</summary>
    public const string Description = "Edit Points";

    private const double Eps = 1e-6;

    /// <summary>
    /// Reads a path into figures. A closing anchor that repeats the start is folded into it, and
    /// each anchor's kind is inferred from its handles.
    /// </summary>
    public static List<FreeformFigure> Parse(string d)
    {
        var figures = new List<FreeformFigure>();
        List<FreeformNode>? nodes = null;
        void Close(bool closed)
        {
            // An empty or missing figure is dropped, so a stray Z or a move with nothing after it
            // adds no figure.
            if (nodes is null || nodes.Count == 0) { nodes = null; return; }
            // Only a closed figure folds its end into its start, and only when the two lie within
            // 1e-3; an open figure that happens to end on its start keeps both anchors.
            if (closed && nodes.Count > 1 && Near(nodes[^1].P, nodes[0].P))
            {
                // The repeated closing anchor carries the last segment's incoming handle; moving
                // it onto the start keeps the closing curve when that anchor is dropped.
                nodes[0] = nodes[0] with { In = nodes[^1].In };
                nodes.RemoveAt(nodes.Count - 1);
            }
            figures.Add(new FreeformFigure(nodes.Select(Infer).ToList(), closed));
            nodes = null;
        }

        foreach (var c in PathBuilder.Parse(d, 1, 1).Build(false).Commands)
        {
            switch (c.Op)
            {
                case 'M':
                    Close(false);
                    nodes = [new FreeformNode(c.Points[0])];
                    break;
                case 'L':
                    (nodes ??= [new FreeformNode(c.Points[0])]).Add(new FreeformNode(c.Points[0]));
                    break;
                case 'C':
                    nodes ??= [new FreeformNode(c.Points[2])];
                    // The curve's first control point is the previous anchor's outgoing handle,
                    // and its second one is the new anchor's incoming handle.
                    nodes[^1] = nodes[^1] with { Out = c.Points[0] };
                    nodes.Add(new FreeformNode(c.Points[2], In: c.Points[1]));
                    break;
                case 'Z':
                    Close(true);
                    break;
            }
        }
        // Flushes the last figure when the path ends without a close.
        Close(false);
        return figures;
    }

    /// <summary>
    /// Writes every figure as its own subpath: a move to its first anchor, a line or curve per
    /// segment, and a close for a closed figure.
    /// </summary>
    public static string Write(IReadOnlyList<FreeformFigure> figures)
    {
        var sb = new System.Text.StringBuilder();
        void Add(char op, params PointD[] pts)
        {
            if (sb.Length > 0) sb.Append(' ');
            sb.Append(op);
            foreach (var p in pts) sb.Append(' ').Append(N(p.X)).Append(' ').Append(N(p.Y));
        }
        foreach (var f in figures.Where(f => f.Nodes.Count > 0))
        {
            Add('M', f.Nodes[0].P);
            for (int i = 0; i < f.SegmentCount; i++)
            {
                var a = f.Nodes[i];
                var b = f.Nodes[(i + 1) % f.Nodes.Count];
                // A straight closing segment is left to Z; a curved closing segment still needs
                // its own C before the Z.
                bool closing = f.Closed && i == f.Nodes.Count - 1;
                // IsCurved is expected to hold only when both handles exist, which the non-null
                // assertions rely on.
                if (f.IsCurved(i)) Add('C', a.Out!.Value, b.In!.Value, b.P);
                else if (!closing) Add('L', b.P);
            }
            if (f.Closed) sb.Append(" Z");
        }
        return sb.ToString();
    }

    private static FreeformNode Infer(FreeformNode n)
    {
        if (n.In is not { } inP || n.Out is not { } outP) return n with { Kind = FreeformPointKind.Corner };
        double ix = inP.X - n.P.X, iy = inP.Y - n.P.Y;
        double ox = outP.X - n.P.X, oy = outP.Y - n.P.Y;
        double il = Math.Sqrt(ix * ix + iy * iy), ol = Math.Sqrt(ox * ox + oy * oy);
        if (il < Eps || ol < Eps) return n with { Kind = FreeformPointKind.Corner };
        // Cross product over both lengths gives the sine of the angle between the handles; 0.01 is
        // roughly half a degree off a straight line.
        double sin = Math.Abs(ix * oy - iy * ox) / (il * ol);
        // Handles on the same side (dot product zero or positive) or not nearly opposite make a
        // corner; only opposed, collinear handles count as smooth or symmetric.
        if (ix * ox + iy * oy >= 0 || sin >= 0.01) return n with { Kind = FreeformPointKind.Corner };
        // Lengths within 1% of the longer one count as equal, so handles of 10 and 10.05 read as
        // Smooth and 10 and 12 as Straight.
        return n with { Kind = Math.Abs(il - ol) < 0.01 * Math.Max(il, ol) ? FreeformPointKind.Smooth : FreeformPointKind.Straight };
    }

    // ---- one edit of one anchor ---------------------------------------------

    /// <summary>An edit returns a new list of figures with a new node list for the edited figure, so undo snapshots and shared references stay untouched. <c>edit</c> works on this figure's node list in place.</summary>
    private static List<FreeformFigure> Change(IReadOnlyList<FreeformFigure> figs, int fig,
        Action<List<FreeformNode>> edit)
    {
        var all = figs.ToList();
        var nodes = figs[fig].Nodes.ToList();
        edit(nodes);
        all[fig] = figs[fig] with { Nodes = nodes };
        return all;
    }

    /// <summary>Dragging an anchor moves its handles with it.</summary>
    public static List<FreeformFigure> MovePoint(IReadOnlyList<FreeformFigure> figs,
        int fig, int node, PointD to) => Change(figs, fig, nodes =>
    {
        FreeformNode n = nodes[node];
        double dx = to.X - n.P.X, dy = to.Y - n.P.Y;
        PointD? M(PointD? p) => p is { } v ? new PointD(v.X + dx, v.Y + dy) : null;
        nodes[node] = n with { P = to, In = M(n.In), Out = M(n.Out) };
    });

    /// <summary>
    /// Dragging one handle repositions it; on a smooth or symmetric anchor the opposite handle
    /// turns to stay collinear, and on a smooth one it also takes the dragged handle's length.
    /// </summary>
    public static List<FreeformFigure> MoveHandle(IReadOnlyList<FreeformFigure> figs,
        int fig, int node, bool outHandle, PointD to) => Change(figs, fig, nodes =>
    {
        FreeformNode n = nodes[node];
        PointD? other = outHandle ? n.In : n.Out;
        PointD? opp = other;
        if (other is { } o && n.Kind != FreeformPointKind.Corner)
        {
            double dx = to.X - n.P.X, dy = to.Y - n.P.Y;
            double len = Math.Sqrt(dx * dx + dy * dy);
            // A Smooth anchor mirrors the dragged length; a Straight one keeps the opposite
            // handle's own length and only turns it.
            double r = n.Kind == FreeformPointKind.Smooth ? len : Dist(o, n.P);
            // A handle dropped onto its anchor has no direction, so the opposite handle is left
            // where it was.
            opp = len < Eps ? o : new PointD(n.P.X - dx / len * r, n.P.Y - dy / len * r);
        }
        nodes[node] = outHandle ? n with { Out = to, In = opp } : n with { In = to, Out = opp };
    });

    /// <summary>Splits a segment at <paramref name="t"/>; a curved segment is subdivided by de Casteljau so the curve is unchanged and the new anchor is smooth, a straight one gets a corner.</summary>
    public static (List<FreeformFigure>, int) AddPoint(IReadOnlyList<FreeformFigure> figs,
        int fig, int seg, double t)
    {
        // The new anchor always goes at seg + 1, also on a closing segment, where it lands after
        // the last anchor.
        int newNode = seg + 1;
        var all = Change(figs, fig, nodes =>
        {
            FreeformNode a = nodes[seg];
            int bi = (seg + 1) % nodes.Count;
            FreeformNode b = nodes[bi];
            // The clamp keeps the new anchor off either end, so it never lands on an existing
            // anchor.
            t = Math.Clamp(t, 0.01, 0.99);
            // The curve is split only when both of its handles exist; otherwise the split point
            // lies on the chord.
            if (a.Out is { } oa && b.In is { } ib)
            {
                var na = Lerp(a.P, oa, t);
                var m = Lerp(oa, ib, t);
                var nb = Lerp(ib, b.P, t);
                // Second and third de Casteljau levels: na and nb become the outer handles, nam
                // and nbm the new anchor's handles, and point lies on the curve at t.
                var nam = Lerp(na, m, t);
                var nbm = Lerp(m, nb, t);
                var point = Lerp(nam, nbm, t);
                nodes[seg] = a with { Out = na };
                nodes[bi] = b with { In = nb };
                nodes.Insert(newNode, new FreeformNode(point, nam, nbm, FreeformPointKind.Smooth));
            }
            else
            {
                nodes.Insert(newNode, new FreeformNode(Lerp(a.P, b.P, t)));
            }
        });
        return (all, newNode);
    }

    public static List<FreeformFigure>? DeletePoint(IReadOnlyList<FreeformFigure> figs, int fig, int node)
    {
        var f = figs[fig];
        // A closed figure keeps at least three anchors and an open one at least two; below that
        // the deletion is refused with null.
        if (f.Nodes.Count <= (f.Closed ? 3 : 2)) return null;
        return Change(figs, fig, n => n.RemoveAt(node));
    }

    /// <summary>Straightens a segment by dropping both of its handles, or curves a straight one by placing its handles a third of the way along the chord from each end.</summary>
    public static List<FreeformFigure> SetSegment(IReadOnlyList<FreeformFigure> figs,
        int fig, int seg, bool curved) => Change(figs, fig, nodes =>
    {
        int next = (seg + 1) % nodes.Count;
        FreeformNode a = nodes[seg], b = nodes[next];
        if (!curved)
        {
            nodes[seg] = a with { Out = null, Kind = FreeformPointKind.Corner };
            nodes[next] = b with { In = null, Kind = FreeformPointKind.Corner };
        }
        else if (a.Out is null || b.In is null)
        {
            nodes[seg] = a with { Out = Lerp(a.P, b.P, 1.0 / 3) };
            nodes[next] = b with { In = Lerp(a.P, b.P, 2.0 / 3) };
        }
    });

    /// <summary>
    /// Retypes an anchor. The tangent comes from its own two handles, else from the chord between
    /// its neighbours, else from whichever handle or neighbour it has. A smooth anchor gets the
    /// mean of its two handle lengths; a missing handle starts a third of the way to its
    /// neighbour.
    /// </summary>
    public static List<FreeformFigure> SetPointKind(IReadOnlyList<FreeformFigure> figs,
        int fig, int node, FreeformPointKind kind) => Change(figs, fig, f =>
    {
        FreeformNode n = f[node];
        if (kind == FreeformPointKind.Corner) { f[node] = n with { Kind = kind }; return; }
        int count = f.Count;
        bool closed = figs[fig].Closed;
        // A neighbour exists on both sides in a closed figure, and at the ends of an open figure
        // only on the inner side.
        PointD? prev = node > 0 || closed ? f[(node - 1 + count) % count].P : null;
        PointD? next = node < count - 1 || closed ? f[(node + 1) % count].P : null;
        double tx, ty;
        if (n.In is { } i0 && n.Out is { } o0) { tx = o0.X - i0.X; ty = o0.Y - i0.Y; }
        else if (prev is { } tp0 && next is { } tn0) { tx = tn0.X - tp0.X; ty = tn0.Y - tp0.Y; }
        else if (n.Out is { } to) { tx = to.X - n.P.X; ty = to.Y - n.P.Y; }
        else if (n.In is { } ti0) { tx = n.P.X - ti0.X; ty = n.P.Y - ti0.Y; }
        else if (next is { } tn1) { tx = tn1.X - n.P.X; ty = tn1.Y - n.P.Y; }
        else if (prev is { } tp1) { tx = n.P.X - tp1.X; ty = n.P.Y - tp1.Y; }
        else { return; }
        double tl = Math.Sqrt(tx * tx + ty * ty);
        // A zero-length tangent (coincident handles or neighbours) gives no direction, so the
        // anchor is left unchanged.
        if (tl < Eps) return;
        tx /= tl; ty /= tl;
        double lIn = n.In is { } li ? Dist(li, n.P) : (prev is { } p3 ? Dist(p3, n.P) / 3.0 : 0);
        double lOut = n.Out is { } lo ? Dist(lo, n.P) : (next is { } n2 ? Dist(n2, n.P) / 3.0 : 0);
        // Smooth takes the mean length; Straight keeps each side's own length and only aligns the
        // directions.
        if (kind == FreeformPointKind.Smooth) lIn = lOut = (lIn + lOut) / 2;
        f[node] = n with
        {
            Kind = kind,
            In = prev is not null || n.In is not null ? new PointD(n.P.X - tx * lIn, n.P.Y - ty * lIn) : null,
            Out = next is not null || n.Out is not null ? new PointD(n.P.X + tx * lOut, n.P.Y + ty * lOut) : null,
        };
        // A newly handled side needs the neighbour's end of the segment too, or it stays straight.
        if (prev is not null && f[(node - 1 + count) % count].Out is null)
            f[(node - 1 + count) % count] = f[(node - 1 + count) % count] with { Out = Lerp(f[(node - 1 + count) % count].P, n.P, 1.0 / 3) };
        // The neighbour's new handle sits a third of the way toward this anchor, matching the
        // placement SetSegment uses.
        if (next is not null && f[(node + 1) % count].In is null)
            f[(node + 1) % count] = f[(node + 1) % count] with { In = Lerp(f[(node + 1) % count].P, n.P, 1.0 / 3) };
    });

    /// <summary>Closes an open figure, or opens a closed one at <paramref name="node"/>, which then becomes both its first and its last anchor.</summary>
    public static List<FreeformFigure>? SetClosed(IReadOnlyList<FreeformFigure> figs, int fig, int node, bool closed)
    {
        var f = figs[fig];
        // Asking for the state the figure already has returns null, so no empty change is
        // produced.
        if (f.Closed == closed) return null;
        var all = figs.ToList();
        // Closing keeps every anchor; the segment from the last anchor back to the first simply
        // becomes part of the figure.
        if (closed) { all[fig] = f with { Closed = true }; return all; }
        int n = f.Nodes.Count;
        // Rotates the anchors so the opening anchor comes first, then repeats it at the end as a
        // copy. With anchors A B C D opened at C, the result is C D A B C.
        var nodes = Enumerable.Range(0, n).Select(k => f.Nodes[(node + k) % n]).ToList();
        var start = nodes[0];
        nodes[0] = start with { In = null, Kind = FreeformPointKind.Corner };
        nodes.Add(start with { Out = null, Kind = FreeformPointKind.Corner });
        all[fig] = new FreeformFigure(nodes, false);
        return all;
    }

    // ---- commit ---------------------------------------------------------------

    /// <summary>
    /// Writes the edited path back: the frame is refitted to the path's bounds, and the outline
    /// is the path shifted to its own origin with those bounds as its envelope.
    /// </summary>
    public static PropertyBatchCommand? Apply(ShapeObject shape, Frame start, IReadOnlyList<FreeformFigure> figures)
    {
        // A figure of fewer than two anchors has no segment; when every figure is like that there
        // is nothing to write.
        if (figures.All(f => f.Nodes.Count < 2)) return null;
        var d = Write(figures);
        var b = PathBuilder.Parse(d, 1, 1).Build(true).Bounds;
        // A path at most 0.5 across in both directions is refused; otherwise each side is raised
        // to at least 0.5, so a flat line still gets a usable envelope.
        if (b.Width <= 0.5 && b.Height <= 0.5) return null;
        b = new RectD(b.X, b.Y, Math.Max(b.Width, 0.5), Math.Max(b.Height, 0.5));
        // The outline is stored at its own origin, so its envelope starts at 0,0 with the width
        // and height of b.
        string unit = Write(figures.Select(f => f with
        {
            Nodes = f.Nodes.Select(n => Shift(n, -b.X, -b.Y)).ToList(),
        }).ToList());
        // Refit keeps the shape where it was on the slide while its frame grows or shrinks around
        // the edited path.
        var frame = start.Refit(b);
        return new PropertyBatchCommand(Description,
        [
            EditorCommands.Write(shape, nameof(ShapeObject.X), Math.Round(frame.X, 3), Breakpoint.Desktop),
            EditorCommands.Write(shape, nameof(ShapeObject.Y), Math.Round(frame.Y, 3), Breakpoint.Desktop),
            EditorCommands.Write(shape, nameof(ShapeObject.Width), Math.Round(frame.Width, 3), Breakpoint.Desktop),
            EditorCommands.Write(shape, nameof(ShapeObject.Height), Math.Round(frame.Height, 3), Breakpoint.Desktop),
            ShapeCommands.PlainWrite(shape, nameof(ShapeObject.Freeform),
                new FreeformOutline(unit, Math.Round(b.Width, 3), Math.Round(b.Height, 3))),
        ]);
    }

    /// <summary>The screen frame of a shape together with its outline envelope; it maps an outline point to the slide and back.</summary>
    public readonly record struct Frame(double X, double Y, double Width, double Height,
        double Rotation, bool FlipH, bool FlipV, double OutlineWidth, double OutlineHeight)
    {
        public static Frame Of(ShapeObject s) => new(s.X, s.Y, s.Width, s.Height, s.Rotation,
            s.FlipH, s.FlipV,
            s.Freeform is { Width: > 0 } f0 ? f0.Width : Math.Max(1, s.Width),
            s.Freeform is { Height: > 0 } f1 ? f1.Height : Math.Max(1, s.Height));

        /// <summary>
        /// An envelope with no size scales by 1, so there is no division by zero.
        /// </summary>
        private double Sx => OutlineWidth > Eps ? Width / OutlineWidth : 1;
        private double Sy => OutlineHeight > Eps ? Height / OutlineHeight : 1;

        /// <summary>
        /// The slide point of a unit-outline point: scale it out to the frame's size, place it
        /// about the frame centre, mirror it, turn it by the shape's own angle.
        /// </summary>
        public PointD ToSlide(PointD p)
        {
            // Coordinates are taken about the frame centre, so mirroring and rotation both pivot
            // on the centre.
            double lx = p.X * Sx - Width / 2, ly = p.Y * Sy - Height / 2;
            if (FlipH) lx = -lx;
            if (FlipV) ly = -ly;
            double r = Rotation * Math.PI / 180, cos = Math.Cos(r), sin = Math.Sin(r);
            return new PointD(X + Width / 2 + lx * cos - ly * sin, Y + Height / 2 + lx * sin + ly * cos);
        }

        /// <summary>The unit-outline point of a slide point: the backward half of <see cref="ToSlide"/>.</summary>
        public PointD ToOutline(PointD p)
        {
            double r = Rotation * Math.PI / 180, cos = Math.Cos(r), sin = Math.Sin(r);
            double dx = p.X - X - Width / 2, dy = p.Y - Y - Height / 2;
            // Applies the inverse rotation, by -Rotation, before undoing the mirror: the reverse
            // order of ToSlide.
            double lx = dx * cos + dy * sin, ly = -dx * sin + dy * cos;
            if (FlipH) lx = -lx;
            if (FlipV) ly = -ly;
            return new PointD((lx + Width / 2) / Sx, (ly + Height / 2) / Sy);
        }

        /// <summary>
        /// The frame that holds the outline-space box <paramref name="r"/>: its centre mapped to
        /// the slide, its size scaled by this frame, and the box's own size as the new envelope.
        /// </summary>
        public Frame Refit(RectD r)
        {
            var c = ToSlide(new PointD(r.X + r.Width / 2, r.Y + r.Height / 2));
            // The new frame keeps the old scale. A box half the envelope's width with Sx = 2 gives
            // a frame as wide as the envelope.
            double w = r.Width * Sx, h = r.Height * Sy;
            return this with
            {
                X = c.X - w / 2, Y = c.Y - h / 2, Width = w, Height = h,
                OutlineWidth = r.Width, OutlineHeight = r.Height,
            };
        }
    }

    /// <summary>
    /// Snaps an offset to the nearest direction that is a multiple of
    /// <paramref name="stepDegrees"/>. With <paramref name="withChordSnap"/> the offset is projected
    /// onto that direction; otherwise it keeps its own length.
    /// </summary>
    public static (double Dx, double Dy) ConstrainOffset(double dx, double dy, double stepDegrees,
        bool withChordSnap)
    {
        double len = Math.Sqrt(dx * dx + dy * dy);
        if (len < Eps || stepDegrees <= 0) return (dx, dy);
        double step = stepDegrees * Math.PI / 180;
        // Rounds the angle to the nearest step. With a 45° step, an offset at 50° snaps to 45°.
        double angle = Math.Round(Math.Atan2(dy, dx) / step) * step;
        var (sin, cos) = Math.SinCos(angle);
        // When projecting, the length becomes the component of the offset along the snapped
        // direction, which can be negative or shorter than the original.
        double along = withChordSnap ? dx * cos + dy * sin : len;
        double rx = along * cos, ry = along * sin;
        // Tiny leftovers from sin and cos, such as cos 90°, are set to exactly 0 so a snapped
        // offset stays purely horizontal or vertical.
        return (Math.Abs(rx) < 1e-9 ? 0 : rx, Math.Abs(ry) < 1e-9 ? 0 : ry);
    }

    /// <summary>Flattens one segment through <paramref name="map"/>, each point with the parameter it stands for: a straight segment as its two ends, a curve as evenly spaced samples. Drawing and the hit test share this sampling, so what is drawn is what is picked.</summary>
    public static IEnumerable<(PointD P, double T)> SegmentSamples(FreeformFigure f, int seg,
        Func<PointD, PointD> map)
    {
        FreeformNode a = f.Nodes[seg];
        FreeformNode b = f.Nodes[(seg + 1) % f.Nodes.Count];
        if (!f.IsCurved(seg))
        {
            yield return (map(a.P), 0);
            yield return (map(b.P), 1);
            yield break;
        }
        const int steps = 24;
        for (int s = 0; s <= steps; s++)
        {
            double t = (double)s / steps;
            yield return (map(Cubic(a.P, a.Out!.Value, b.In!.Value, b.P, t)), t);
        }
    }

    /// <returns>The segment's figure and index and the nearest parameter, for what a click picks up.</returns>
    public static (int Fig, int Seg, double T)? HitSegment(IReadOnlyList<FreeformFigure> figs,
        Func<PointD, PointD> map, PointD p, double radius)
    {
        (int Fig, int Seg, double T)? best = null;
        // Only hits within radius count, and with <= a later segment wins a tie at the same
        // distance.
        double bestDist = radius;
        for (int fi = 0; fi < figs.Count; fi++)
        {
            for (int i = 0; i < figs[fi].SegmentCount; i++)
            {
                var pts = SegmentSamples(figs[fi], i, map).ToList();
                for (int s = 0; s + 1 < pts.Count; s++)
                {
                    var (a, ta) = pts[s];
                    var (b, tb) = pts[s + 1];
                    double dx = b.X - a.X, dy = b.Y - a.Y, len2 = dx * dx + dy * dy;
                    // Finds the nearest point on this sampled piece; a piece of zero length is
                    // measured from its start.
                    double u = len2 < 1e-12 ? 0 : Math.Clamp(((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2, 0, 1);
                    double d = Dist(new PointD(a.X + u * dx, a.Y + u * dy), p);
                    // Maps the position inside the piece back to the segment's parameter, which
                    // AddPoint can then use.
                    if (d <= bestDist) { bestDist = d; best = (fi, i, ta + u * (tb - ta)); }
                }
            }
        }
        return best;
    }

    private static PointD Cubic(PointD a, PointD b, PointD c, PointD d, double t)
    {
        double u = 1 - t;
        return new PointD(u * u * u * a.X + 3 * u * u * t * b.X + 3 * u * t * t * c.X + t * t * t * d.X,
                          u * u * u * a.Y + 3 * u * u * t * b.Y + 3 * u * t * t * c.Y + t * t * t * d.Y);
    }

    private static FreeformNode Shift(FreeformNode n, double dx, double dy)
    {
        PointD? S(PointD? p) => p is { } v ? new PointD(v.X + dx, v.Y + dy) : null;
        return n with { P = new PointD(n.P.X + dx, n.P.Y + dy), In = S(n.In), Out = S(n.Out) };
    }

    private static PointD Lerp(PointD a, PointD b, double t) => new(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);

    private static double Dist(PointD a, PointD b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

    private static bool Near(PointD a, PointD b) => Dist(a, b) < 1e-3;

    /// <summary>
    /// Values under 0.0005 in size become 0, so -0 and tiny rounding noise are never written;
    /// output always uses the invariant culture's '.' decimal point.
    /// </summary>
    private static string N(double v) =>
        (Math.Abs(v) < 0.0005 ? 0 : Math.Round(v, 3)).ToString("0.###", CultureInfo.InvariantCulture);

    // ---- convert: seed a freeform path from any shape ------------------------------------------

    /// <summary>A shape that can be edited as points: a closed library shape that is neither an icon nor a connector.</summary>
    public static bool CanEdit(SlideObject o) => o is ShapeObject s
        && s.Shape != ShapeKind.Icon && !ShapeLibrary.IsConnector(s.Shape)
        && ShapeLibrary.Get(s.Shape).IsClosed;

    /// <summary>
    /// Seeds a shape's path from its own outline and makes it a <see cref="ShapeKind.Freeform"/>,
    /// clearing its adjustment and fixing its height. Returns null for a shape that can't be
    /// edited or that already has a freeform outline.
    /// </summary>
    public static IModelCommand? ConvertToFreeform(ShapeObject s)
    {
        // A shape that is already a freeform with an outline is left alone, so converting again
        // would not overwrite its edits.
        if (!CanEdit(s) || s.Shape == ShapeKind.Freeform && s.Freeform is not null) return null;
        // The envelope is at least 1 in each direction, the same fallback Frame.Of uses when there
        // is no outline.
        var outline = new FreeformOutline(ShapeOutlines.Of(s, s.Width, s.Height).D,
            Math.Round(Math.Max(1, s.Width), 3), Math.Round(Math.Max(1, s.Height), 3));
        return new PropertyBatchCommand("Convert to Freeform",
        [
            ShapeCommands.PlainWrite(s, nameof(ShapeObject.Freeform), outline),
            ShapeCommands.PlainWrite(s, nameof(ShapeObject.Shape), ShapeKind.Freeform),
            ShapeCommands.PlainWrite(s, nameof(ShapeObject.Adjust), null),
            EditorCommands.Write(s, nameof(ShapeObject.HeightMode), SizeMode.Fixed, Breakpoint.Desktop),
        ]);
    }
}
