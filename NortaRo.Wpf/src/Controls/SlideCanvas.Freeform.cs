/*
 * Edit mode for freeform shape points and the first pieces of freeform drawing on the slide
 * canvas. A mouse press is tested in priority order: the selected node's tangent handles, then any
 * node, then any segment. A hit starts a drag that captures the mouse and, on each move, rebuilds
 * the figures from a snapshot taken at the press and applies them as a command. Menu actions, the
 * segment-insert command and arrow-key nudges build new figure lists the same way and execute
 * them. SelectedPoint, _pointMenuSegment and _pointDrag link these paths and the overlay, and undo
 * seals mark where an edit step begins and ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using NortaRo.Core.Model;
using NortaRo.Core.Shapes;
using NortaRo.Wpf.Rendering;

namespace NortaRo.Wpf.Controls;

// Freeform point editing: click a point to show its bézier tangents as
// white/black handles, then drag a point or a handle. A right press prepares
// the point/segment menu: add a point or make a segment straight/curved on a
// segment; delete, smooth, straight, corner or open/close on a point; exit.
public partial class SlideCanvas : Control, IFreeformCanvas, IHotspotCanvas, IAnimationCanvas, IShapeDrawCanvas, ITableTarget, ITablePenTarget, ITextEditTarget
{
    // ---- point hit-testing

    private bool TryEditPointsMouseDown(Point screen, MouseButtonEventArgs e)
    {
        var shape = EditablePointsShape(false);
        // With no editable shape, edit mode is dropped and false is returned, so the press is not
        // claimed here.
        if (shape is null) { if (_editPointsMode) EditPointsMode = false; return false; }
        // f maps outline coordinates held in the figures to slide space, and PointScreen takes
        // them on to the screen, so every 6 px radius below is measured in screen pixels.
        var f = FreeformEdit.Frame.Of(shape);
        var figs = FiguresOf(shape);
        // The selected vertex's handles are checked first, ahead of the node loop.
        if (SelectedPoint is var (sf, sn)
            && sf < figs.Count && sn < figs[sf].Nodes.Count)
        {
            var n = figs[sf].Nodes[sn];
            // In and Out are optional, and out_ records which one was hit so the drag moves the
            // matching tangent (false = in, true = out).
            foreach (var pair in new[] { (out_: false, v: n.In), (out_: true, v: n.Out) })
            {
                if (pair.v == null) continue;
                var i = pair.v.Value;
                // Only a left press grabs a handle, so a right press near a handle falls through
                // to the node and segment tests.
                if (Dist(PointScreen(f, i), screen) <= 6
                    && e.ChangedButton == MouseButton.Left)
                {
                    BeginPointDrag(shape, sf, sn, pair.out_); e.Handled = true; return true;
                }
            }
        }
        // The first node within 6 px wins, scanning figures and then nodes in index order, so
        // overlapping nodes resolve to the earliest ones.
        for (int fi = 0; fi < figs.Count; fi++)
        {
            for (int ni = 0; ni < figs[fi].Nodes.Count; ni++)
            {
                if (Dist(PointScreen(f, figs[fi].Nodes[ni].P), screen) > 6) continue;
                SelectedPoint = (fi, ni);
                _overlay.InvalidateVisual();
                // Selection and redraw happen before the button check, so a right press still
                // selects the point the menu will act on.
                if (e.ChangedButton != MouseButton.Left) return false;   // right: menu only
                e.Handled = true;
                // Ctrl+left-click deletes at once, and the delete action reads the SelectedPoint
                // set just above.
                if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                { EditPointsAction("delete"); return true; }
                BeginPointDrag(shape, fi, ni, null);
                return true;
            }
        }
        // HitSegment gets the screen projection so its 6 px tolerance matches the node test, and
        // it yields the figure, segment index and a parameter t along the segment.
        var seg = FreeformEdit.HitSegment(figs,
            p => { var s = PointScreen(f, p); return new PointD(s.X, s.Y); },
            new PointD(screen.X, screen.Y), 6);
        if (seg is var (gi, gj, gt))
        {
            _pointMenuSegment = seg;
            if (e.ChangedButton != MouseButton.Left) return false;       // right: menu only
            e.Handled = true;
            // A left press on a segment inserts a point at t and drags it at once.
            // AddFreeformPoint leaves its undo step open and sealFirst is false, so the insertion
            // and the drag share one step.
            if (AddFreeformPoint(gi, gj, gt) is int added)
                BeginPointDrag(shape, gi, added, null, sealFirst: false);
            return true;
        }
        // Left-clicking empty space exits (right-click only opens the menu).
        if (e.ChangedButton == MouseButton.Left) EditPointsMode = false;
        return false;
    }

    // A right press prepares the point menu: a point under the cursor is
    // selected, otherwise the segment under it is remembered.
    private void EditPointsRightDown(Point screen)
    {
        // Unlike the left-press path, this never leaves edit mode or starts a drag. A node hit
        // clears the remembered segment; a miss keeps the selection and replaces the segment,
        // possibly with null.
        var shape = EditablePointsShape(false);
        if (shape is null) return;
        var f = FreeformEdit.Frame.Of(shape);
        var figs = FiguresOf(shape);
        for (int fi = 0; fi < figs.Count; fi++)
            for (int ni = 0; ni < figs[fi].Nodes.Count; ni++)
                if (Dist(PointScreen(f, figs[fi].Nodes[ni].P), screen) <= 6)
                {
                    SelectedPoint = (fi, ni); _pointMenuSegment = null; _overlay.InvalidateVisual();
                    return;
                }
        _pointMenuSegment = FreeformEdit.HitSegment(figs,
            p => { var s = PointScreen(f, p); return new PointD(s.X, s.Y); },
            new PointD(screen.X, screen.Y), 6);
    }

    /// <summary>
    /// handle is null for the node itself, otherwise it names the tangent. Start and Figures freeze
    /// the frame and figures at the press, so each move is computed from the original state instead
    /// of piling up on the last applied result.
    /// </summary>
    private void BeginPointDrag(ShapeObject s, int fig, int node, bool? handle, bool sealFirst = true)
    {
        // Seal the pre-drag state so the stroke's merges stop at the drag.
        if (sealFirst) Undo?.SealMerge();
        SelectedPoint = (fig, node);
        _pointDrag = new PointDrag
        {
            Shape = s, Start = FreeformEdit.Frame.Of(s),
            Figures = FiguresOf(s), Fig = fig, Node = node, Handle = handle,
        };
        // Capture keeps move and release events arriving when the cursor leaves the surface, and
        // PointDragEnd releases it.
        _surface.CaptureMouse();
        _overlay.InvalidateVisual();
    }

    // Drag the point or its tangent live; Shift constrains the offset
    // (45° for points, 15° for tangents).
    private bool PointDragMove(Point screen)
    {
        var d = _pointDrag;
        if (d is null) return false;
        // The cursor is mapped through the frame captured at the press, not the shape's current
        // frame.
        var to = ScreenToOutline(d.Start, screen);
        if ((Mods & ModifierKeys.Shift) != 0) to = ConstrainPointDrag(d, to);
        var figs = d.Handle is null
            ? FreeformEdit.MovePoint(d.Figures, d.Fig, d.Node, to)
            : FreeformEdit.MoveHandle(d.Figures, d.Fig, d.Node, d.Handle.Value, to);
        // Apply yields null when the figures bring no change, so a move that changes nothing
        // executes no command.
        var cmd = FreeformEdit.Apply(d.Shape, d.Start, figs);
        if (cmd is not null) Execute(cmd);
        _overlay.InvalidateVisual();
        return true;
    }

    // Angle-lock in slide space relative to the node (45° / 15° steps).
    private static PointD ConstrainPointDrag(PointDrag d, PointD to)
    {
        var n = d.Figures[d.Fig].Nodes[d.Node];
        // Node and target are both taken to slide space, so angle steps are measured on the slide.
        // For a tangent the origin is still the node's anchor.
        var origin = d.Start.ToSlide(n.P);
        var target = d.Start.ToSlide(to);
        var (dx, dy) = FreeformEdit.ConstrainOffset(
            target.X - origin.X, target.Y - origin.Y,
            stepDegrees: d.Handle is null ? 45 : 15,
            withChordSnap: d.Handle is null);
        return d.Start.ToOutline(new PointD(origin.X + dx, origin.Y + dy));
    }

    private bool PointDragEnd()
    {
        // Returns false when no drag is active, so the release is left to other handlers.
        if (_pointDrag is null) return false;
        _pointDrag = null;
        _surface.ReleaseMouseCapture();
        // Sealing closes the drag's undo step so a later edit does not merge into it.
        Undo?.SealMerge();
        _overlay.InvalidateVisual();
        return true;
    }

    // Cursor hints: point (move) before segment (cross).
    private bool EditPointsHoverCursor(Point screen)
    {
        var shape = EditablePointsShape(false);
        if (shape is null) return false;
        var f = FreeformEdit.Frame.Of(shape);
        var figs = FiguresOf(shape);
        // This follows the press path's order of node before segment, but it does not test tangent
        // handles.
        if (figs.SelectMany(g => g.Nodes)
            .Any(n => Dist(PointScreen(f, n.P), screen) <= 6))
        { _surface.Cursor = Cursors.SizeAll; return true; }
        if (FreeformEdit.HitSegment(figs,
            p => { var s = PointScreen(f, p); return new PointD(s.X, s.Y); },
            new PointD(screen.X, screen.Y), 6) != null)
        { _surface.Cursor = Cursors.Cross; return true; }
        return false;
    }

    // ---- commands

    // Move a point (handle == null) or an entry/exit tangent (false = in,
    // true = out). Coordinates are slide px.
    public bool MoveFreeformPoint(int fig, int node, Point slide, bool? handle = null)
    {
        var shape = EditablePointsShape(true); if (shape is null) return false;
        var f = FreeformEdit.Frame.Of(shape);
        // Slide px go to outline space through the current frame before anything moves.
        var o = f.ToOutline(new PointD(slide.X, slide.Y));
        var figs = handle is null
            ? FreeformEdit.MovePoint(FiguresOf(shape), fig, node, o)
            : FreeformEdit.MoveHandle(FiguresOf(shape), fig, node, handle.Value, o);
        return Run(shape, f, figs);
    }

    // Insert a new point on a picked segment at `t`; returns the new point's
    // index, or null when nothing changed.
    public int? AddFreeformPoint(int fig, int seg, double t)
    {
        var shape = EditablePointsShape(true); if (shape is null) return null;
        // np is the index of the inserted node within figure fig.
        var (figs, np) = FreeformEdit.AddPoint(FiguresOf(shape), fig, seg, t);
        // Passing seal false leaves the undo step open so a drag that follows merges into it, as
        // in the segment press.
        if (!Run(shape, FreeformEdit.Frame.Of(shape), figs, false)) return null;
        SelectedPoint = (fig, np);
        return np;
    }

    // Menu actions — "exit/add/delete/smooth/straight/corner/straightSegment/
    // curvedSegment/open/close".
    public bool EditPointsAction(string action)
    {
        // exit needs no shape, so it works even when the shape is gone.
        if (action == "exit") { EditPointsMode = false; return true; }
        var shape = EditablePointsShape(true); if (shape is null) return false;
        var f = FreeformEdit.Frame.Of(shape);
        var figs = FiguresOf(shape);
        // A SelectedPoint whose indexes lie past the current figures counts as no selection.
        var sel = SelectedPoint is var (a, b) && a < figs.Count && b < figs[a].Nodes.Count
            ? SelectedPoint : null;
        // The remembered segment is used while still valid. Otherwise the selected point's figure
        // gives the segment starting at that point, clamped to the last one, at t = 0.5. Example:
        // node 3 of an open four-node figure with 3 segments gives min(3, 2) = 2, so segment 2 at
        // t 0.5.
        var seg = _pointMenuSegment is var (sf, sj, _) && sf < figs.Count && sj < figs[sf].SegmentCount
            ? _pointMenuSegment
            : sel is var (pf, _) && figs[pf].SegmentCount > 0
                ? ((int, int, double)?)(pf, System.Math.Min(sel.Value.Item2, figs[pf].SegmentCount - 1), 0.5)
                : null;
        // Each guarded action yields null when its target is missing, so the method returns false
        // with no change. open and close fall back to figure 0, and close always passes 0 as the
        // node.
        List<FreeformFigure>? result = action switch
        {
            "add" when seg is var (i, j, t) => FreeformEdit.AddPoint(figs, i, j, t).Item1,
            "delete" when sel is var (i, j) => FreeformEdit.DeletePoint(figs, i, j),
            "smooth" when sel is var (i, j) => FreeformEdit.SetPointKind(figs, i, j, FreeformPointKind.Smooth),
            "straight" when sel is var (i, j) => FreeformEdit.SetPointKind(figs, i, j, FreeformPointKind.Straight),
            "corner" when sel is var (i, j) => FreeformEdit.SetPointKind(figs, i, j, FreeformPointKind.Corner),
            "straightSegment" when seg is var (i, j, _) => FreeformEdit.SetSegment(figs, i, j, curved: false),
            "curvedSegment" when seg is var (i, j, _) => FreeformEdit.SetSegment(figs, i, j, curved: true),
            "open" => FreeformEdit.SetClosed(figs, sel is var (i, _) ? i : 0, sel is var (_, j) ? j : 0, false),
            "close" => FreeformEdit.SetClosed(figs, sel is var (i, _) ? i : 0, 0, true),
            _ => null,
        };
        if (result is null || !Run(shape, f, result)) return false;
        // Delete clears the selection because the old index would now name another node; after
        // open, selection moves to node 0 of that figure.
        if (action == "delete") SelectedPoint = null;
        else if (action == "open" && sel is var (si, _)) SelectedPoint = (si, 0);
        return true;
    }

    private bool Run(ShapeObject s, FreeformEdit.Frame f, IReadOnlyList<FreeformFigure> figs,
        bool seal = true)
    {
        // A null command means nothing changed, and the caller gets false.
        var cmd = FreeformEdit.Apply(s, f, figs);
        if (cmd is null) return false;
        // Sealing before Execute keeps this change from merging into the edit before it.
        Undo?.SealMerge();
        Execute(cmd);
        // A sealed apply closes its undo step right away; an unsealed one
        // leaves it open so a following drag merges into it.
        if (seal) Undo?.SealMerge();
        _overlay.InvalidateVisual();
        return true;
    }

    // ---- keys (Shift = DividerHit px, Ctrl = half a px)

    private bool EditPointsKey(KeyEventArgs e)
    {
        // Keys are claimed only while an editable shape exists.
        if (EditablePointsShape(false) is null) return false;
        switch (e.Key)
        {
            case Key.Escape: EditPointsMode = false; return true;
            case Key.Back: case Key.Delete:
                if (SelectedPoint != null) { EditPointsAction("delete"); return true; }
                break;
            case Key.Left: case Key.Right: case Key.Up: case Key.Down:
                if (SelectedPoint != null)
                {
                    var mods = Mods;
                    // Shift steps by DividerHit and Ctrl by half a px, otherwise by 1, and Shift
                    // wins when both are held. Example: Ctrl+Left nudges by (-0.5, 0).
                    double step = (mods & ModifierKeys.Shift) != 0 ? DividerHit
                        : (mods & ModifierKeys.Control) != 0 ? 0.5 : 1;
                    NudgeFreeformPoint(e.Key == Key.Left ? -step : e.Key == Key.Right ? step : 0,
                        e.Key == Key.Up ? -step : e.Key == Key.Down ? step : 0);
                    return true;
                }
                break;
        }
        return false;
    }

    // Arrow keys nudge the selected point by `dx,dy` slide px (scaled by the
    // caller).
    public bool NudgeFreeformPoint(double dx, double dy)
    {
        var shape = EditablePointsShape(true); if (shape is null) return false;
        // Without a selection, or with indexes past the current figures, nothing moves.
        if (SelectedPoint is not var (fig, node)) return false;
        var f = FreeformEdit.Frame.Of(shape);
        var figs = FiguresOf(shape);
        if (fig >= figs.Count || node >= figs[fig].Nodes.Count) return false;
        // The offset is added in slide space and mapped back, so dx and dy stay in slide px
        // whatever the outline scale.
        var p = f.ToSlide(figs[fig].Nodes[node].P);
        var cmd = FreeformEdit.Apply(shape, f, FreeformEdit.MovePoint(figs, fig, node,
            f.ToOutline(new PointD(p.X + dx, p.Y + dy))));
        if (cmd is null) return false;
        // No seals are placed here, unlike Run, so successive nudges are left for the undo stack
        // to merge.
        Execute(cmd);
        _overlay.InvalidateVisual();
        return true;
    }

    // ---- overlay: dashed exterior, node squares, tangent lines/handles -----

    private void DrawEditPoints(DrawingContext dc, Brush accent)
    {
        var shape = EditablePointsShape(false);
        if (shape is null) return;
        var f = FreeformEdit.Frame.Of(shape);
        var figs = FiguresOf(shape);
        // One geometry holds every figure, and figures with no nodes are skipped because
        // BeginFigure needs a start point.
        var geo = new StreamGeometry();
        using (var ctx = geo.Open())
            foreach (var g in figs.Where(x => x.Nodes.Count > 0))
            {
                ctx.BeginFigure(PointScreen(f, g.Nodes[0].P), isFilled: false, isClosed: g.Closed);
                // The modulo wraps the closing segment of a closed figure back to node 0. A curved
                // segment takes p.Out and q.In as control points, and the ! asserts assume
                // IsCurved holds only when both are set.
                for (int i = 0; i < g.SegmentCount; i++)
                {
                    var p = g.Nodes[i]; var q = g.Nodes[(i + 1) % g.Nodes.Count];
                    if (g.IsCurved(i))
                        ctx.BezierTo(PointScreen(f, p.Out!.Value),
                            PointScreen(f, q.In!.Value), PointScreen(f, q.P), true, true);
                    else
                        ctx.LineTo(PointScreen(f, q.P), true, true);
                }
            }
        // Freezing makes the geometry read-only before it is drawn.
        geo.Freeze();
        dc.DrawGeometry(null, new Pen(Brushes.Red, 1) { DashStyle = DashStyles.Dash }, geo);

        // Tangent lines and handles are drawn before the node squares so the nodes sit on top.
        if (SelectedPoint is var (sf, sn) && sf < figs.Count && sn < figs[sf].Nodes.Count)
        {
            var n = figs[sf].Nodes[sn];
            var c = PointScreen(f, n.P);
            var pen = new Pen(accent, 1);
            foreach (var h in new[] { n.In, n.Out })
            {
                if (h == null) continue;
                var p = PointScreen(f, h.Value);
                dc.DrawLine(pen, c, p);
                dc.DrawRectangle(Brushes.White, new Pen(Brushes.Black, 1),
                    new Rect(p.X - 3.5, p.Y - 3.5, 7, 7));
            }
        }
        for (int fi = 0; fi < figs.Count; fi++)
            for (int ni = 0; ni < figs[fi].Nodes.Count; ni++)
            {
                var p = PointScreen(f, figs[fi].Nodes[ni].P);
                // The selected node is filled with the accent brush and the others with black.
                var sel = SelectedPoint is var (a, b) && a == fi && b == ni;
                dc.DrawRectangle(sel ? accent : Brushes.Black,
                    new Pen(Brushes.White, 1), new Rect(p.X - 4, p.Y - 4, 8, 8));
            }
    }

    // ---- freeform authoring

    public event EventHandler<FreeformDrawing>? FreeformDrawn;

    // Switching tools drops the current draft; any tool but None arms the pen
    // cursor and takes keyboard focus.
    public FreeformTool FreeformTool
    {
        get => _freeformTool;
        set
        {
            if (_freeformTool == value) return;
            // Mouse capture is released only if a trace was running. After that, every piece of
            // draft state is dropped, so no partial drawing carries over to the new tool.
            if (_freeformTracing) _surface.ReleaseMouseCapture();
            _freeformTool = value;
            _freeformPoints = null;
            _freeformCorners = null;
            _freeformCursor = null;
            _freeformPointer = null;
            _freeformTracing = false;
            _surface.Cursor = value != FreeformTool.None ? Cursors.Pen : null;
            if (value != FreeformTool.None) Focus();
            _overlay.InvalidateVisual();
        }
    }

    /// <summary>
    /// With no draft this returns an empty array, never null.
    /// </summary>
    public IReadOnlyList<Point> FreeformDraftPoints
        => (IReadOnlyList<Point>?)_freeformPoints ?? Array.Empty<Point>();

    // The cursor is over the draft's start point (needs at least three points).
    private bool NearFreeformStart(Point screen)
    {
        var pts = _freeformPoints;
        // At least three draft points are needed; the first is converted to surface coordinates
        // and must lie within 8 px of the cursor.
        return pts is { Count: >= 3 } && (ToSurface(pts[0]) - screen).Length <= 8;
    }
}
