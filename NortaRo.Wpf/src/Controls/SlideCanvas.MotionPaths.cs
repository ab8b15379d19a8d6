/*
 * Draws and edits the motion paths of selected objects on the slide canvas. Path nodes are stored
 * as percentages of the slide size. PathShift, NodePoint and ToPct convert between those
 * percentages and slide coordinates, and ToSurface maps the result to the screen.
 * DrawMotionOverlay renders every path of the selected root objects plus any unfinished pen
 * stroke, and only the active path gets editable handles. On the mouse side, TryPenMouseDown
 * starts a pen stroke, and TryMotionMouseDown deletes or inserts nodes or starts a _motionDrag.
 * MotionDragMove replaces the path on every move, and MotionDragEnd seals the undo group and
 * raises AnimationEdited.
 */
using System.Collections.Immutable;
using NortaRo.Core.Animation;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace NortaRo.Wpf.Controls;

public partial class SlideCanvas
{
    /// <summary>
    /// The timer is created lazily on first use: 16 ms ticks at Render priority on this control's
    /// dispatcher, with the tick handler attached only once, at creation.
    /// </summary>
    private DispatcherTimer PreviewTimer
    {
        get
        {
            if (_previewTimerBacking == null)
            {
                _previewTimerBacking = new DispatcherTimer(DispatcherPriority.Render, Dispatcher)
                {
                    Interval = TimeSpan.FromMilliseconds(16),
                };
                _previewTimerBacking.Tick += OnPreviewTick;
            }
            return _previewTimerBacking;
        }
    }

    /// <summary>Raised after a motion-path edit commits (seals a merge group), so listeners
    /// that need the authoritative model can respond only once per completed drag.</summary>
    public event EventHandler? AnimationEdited;

    /// <summary>
    /// Matched against MotionPathSpec.Id to pick the path that shows handles and receives edits.
    /// </summary>
    private string? _activePathId;

    /// <summary>The motion path being edited.</summary>
    public string? ActivePathId
    {
        get => _activePathId;
        set
        {
            // Assigning the same value skips the redraw.
            if (_activePathId == value) return;
            _activePathId = value;
            _overlay.InvalidateVisual();
        }
    }

    private bool _pathDrawMode;
    /// <summary>Pen-draw mode for the active path.</summary>
    public bool PathDrawMode
    {
        get => _pathDrawMode;
        set
        {
            if (_pathDrawMode == value) return;
            _pathDrawMode = value;
            // Switching draw mode in either direction discards any unfinished pen stroke.
            _penPoints = null;
            _surface.Cursor = value ? System.Windows.Input.Cursors.Pen : null;
            _overlay.InvalidateVisual();
        }
    }

    /// <summary>The selected animatable object that owns motion paths, with its scene node.</summary>
    private (SlideObject Owner, SceneNode Node)? SingleAnimatable()
    {
        // Returns null unless exactly one object is selected and it maps to a Root-placed scene
        // node.
        if (Selection is not { Count: 1 } || Selection.Primary is not { } owner) return null;
        if (!_nodeMap.TryGetValue(owner, out var node) || node.Placement != PlacementKind.Root) return null;
        return (owner, node);
    }

    /// <summary>Display-only translation of a path's authored geometry onto the owner's current
    /// position: the whole shape rides on the live rect unless the path is relative, in which
    /// case the start node sits at its live position.</summary>
    private Vector PathShift(MotionPathSpec p, SceneNode n)
    {
        var center = new Point(n.Rect.X + n.Rect.Width / 2, n.Rect.Y + n.Rect.Height / 2);
        if (!p.Relative || p.Nodes.Count == 0)
            // Absolute (or empty): bbox center tracks the live rect.
            return new Vector(n.Rect.Width / 2, n.Rect.Height / 2);
        // For example, on a 1000×500 slide a relative path whose start node sits at (10%, 20%) is
        // at (100, 100). If the owner's center is (300, 250), the shift is (200, 150), so the
        // start node is drawn on the center.
        var start = p.Nodes[StartIndex(p)];
        return new Vector(center.X - start.X * _slideSize.Width / 100,
            center.Y - start.Y * _slideSize.Height / 100);
    }

    // Reversed paths start at the last node (PathSampler owns this rule).
    private static int StartIndex(MotionPathSpec p) => p.Reverse && !p.Closed ? p.Nodes.Count - 1 : 0;

    /// <summary>
    /// Percent to slide units: with a 1000-wide slide and a shift of 200, an X of 10% lands at 300.
    /// </summary>
    private Point NodePoint(MotionPathSpec p, SceneNode n, double xPct, double yPct)
    {
        var d = PathShift(p, n);
        return new Point(xPct * _slideSize.Width / 100 + d.X, yPct * _slideSize.Height / 100 + d.Y);
    }

    private (double X, double Y) ToPct(MotionPathSpec p, SceneNode n, Point slide)
    {
        var d = PathShift(p, n);
        // This is the inverse of NodePoint. Math.Max(1, …) keeps a zero slide size from dividing
        // by zero.
        return ((slide.X - d.X) * 100 / Math.Max(1, _slideSize.Width),
            (slide.Y - d.Y) * 100 / Math.Max(1, _slideSize.Height));
    }

    private List<Point> FlattenOnSlide(MotionPathSpec p, SceneNode n)
    {
        var d = PathShift(p, n);
        // The curve is sampled in slide units and then moved by the same shift used for the nodes,
        // so the curve and its handles line up.
        return PathSampler.Flatten(p.Nodes, p.Closed, _slideSize.Width, _slideSize.Height)
            .Select(pt => new Point(pt.x + d.X, pt.y + d.Y)).ToList();
    }

    private void DrawMotionOverlay(DrawingContext dc, Brush accent)
    {
        if (Selection is null) return;
        // All paths of all selected animatable objects (design state)
        foreach (var owner in Selection.Items)
        {
            // Objects with no paths, no scene node, or a non-Root placement are skipped.
            if (owner.Timeline.Paths.Count == 0 || !_nodeMap.TryGetValue(owner, out var node)
                || node.Placement != PlacementKind.Root) continue;
            foreach (var path in owner.Timeline.Paths)
            {
                // A path counts as active only under single selection, so a multi-selection shows
                // every path dimmed and without handles.
                var active = path.Id == _activePathId && Selection.Count == 1;
                DrawPath(dc, accent, path, node, active);
            }
        }
        // The pen stroke is previewed as an open, unfilled polyline once it has at least two
        // points.
        if (_penPoints is { Count: > 1 } pts)
        {
            var geo = new StreamGeometry();
            using (var ctx = geo.Open())
            {
                ctx.BeginFigure(ToSurface(pts[0]), false, false);
                ctx.PolyLineTo(pts.Skip(1).Select(ToSurface).ToList(), true, true);
            }
            geo.Freeze();
            dc.DrawGeometry(null, new Pen(accent, 2) { LineJoin = PenLineJoin.Round,
                StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, geo);
        }
    }

    private void DrawPath(DrawingContext dc, Brush accent, MotionPathSpec path, SceneNode node, bool active)
    {
        var pts = FlattenOnSlide(path, node);
        // A path that flattens to fewer than two samples draws nothing, which also guarantees that
        // pts[^2] below exists.
        if (pts.Count < 2) return;
        var geo = new StreamGeometry();
        using (var ctx = geo.Open())
        {
            ctx.BeginFigure(ToSurface(pts[0]), false, path.Closed);
            ctx.PolyLineTo(pts.Skip(1).Select(ToSurface).ToList(), true, true);
        }
        geo.Freeze();
        var pen = new Pen(accent, active ? 2 : 1.25) { DashStyle = new DashStyle(new[] { 5.0, 3.0 }, 0), LineJoin = PenLineJoin.Round };
        // This opacity covers the line, the start and end markers and the ghost, and is popped
        // right after the ghost.
        dc.PushOpacity(active ? 1 : 0.6);
        dc.DrawGeometry(null, pen, geo);

        // Reverse swaps which end gets the start dot and which gets the arrow.
        var start = ToSurface(path.Reverse ? pts[^1] : pts[0]);
        var end = ToSurface(path.Reverse ? pts[0] : pts[^1]);
        dc.DrawEllipse(s_pathStart, new Pen(Brushes.White, 1.5), start, 5, 5);
        // prev is the sample next to the end point, so the arrow follows the final segment's
        // direction.
        var prev = ToSurface(path.Reverse ? pts[Math.Min(1, pts.Count - 1)] : pts[^2]);
        var heading = end - prev;
        // The arrow is skipped when the last two samples nearly coincide, where normalizing would
        // give an unreliable direction.
        if (heading.Length > 1e-2)
        {
            heading.Normalize();
            var perp = new Vector(-heading.Y, heading.X);
            var tri = new StreamGeometry();
            using (var ctx = tri.Open())
            {
                // The arrow tip sits 4 ahead of the end point, and the base sits 8 behind it with
                // a half-width of 6.
                ctx.BeginFigure(end + heading * 4, true, true);
                ctx.LineTo(end - heading * 8 + perp * 6, true, false);
                ctx.LineTo(end - heading * 8 - perp * 6, true, false);
            }
            tri.Freeze();
            dc.DrawGeometry(s_pathEnd, new Pen(Brushes.White, 1), tri);
        }

        // Ghost of where the object lands at the end of the path.
        var s0 = path.Reverse ? pts[^1] : pts[0]; // live position of the displacement anchor
        var e0 = path.Reverse ? pts[0] : pts[^1];
        var c0 = new Point(node.Rect.X + node.Rect.Width / 2, node.Rect.Y + node.Rect.Height / 2);
        // A relative path moves the object by start-to-end. For example, s0 (100, 100) to e0 (300,
        // 150) offsets the ghost by (200, 50). An absolute path moves it by the end point minus
        // the object's current center.
        var d = path.Relative ? e0 - s0 : e0 - c0;
        var ghost = node.Rect;
        ghost.Offset(d.X, d.Y);
        dc.DrawRectangle(s_pathGhost, new Pen(s_pathEnd, 1) { DashStyle = DashStyles.Dot },
            ToSurface(ghost));
        dc.Pop();

        // Anchors and handles are drawn only for the active path.
        if (!active) return;
        var handlePen = new Pen(accent, 1);
        for (int i = 0; i < path.Nodes.Count; i++)
        {
            var n = path.Nodes[i];
            var anchor = ToSurface(NodePoint(path, node, n.X, n.Y));
            foreach (var (hx, hy) in new[] { (n.InDx, n.InDy), (n.OutDx, n.OutDy) })
            {
                // Handles whose offsets total under 1e-6 are treated as absent and not drawn.
                if (Math.Abs(hx) + Math.Abs(hy) < 1e-6) continue;
                var h = ToSurface(NodePoint(path, node, n.X + hx, n.Y + hy));
                dc.DrawLine(handlePen, anchor, h);
                dc.DrawEllipse(Brushes.White, handlePen, h, 3.5, 3.5);
            }
            // The locked start node of a relative path is filled with the start brush to set it
            // apart from the movable anchors.
            var isStart = path.Relative && i == StartIndex(path);
            dc.DrawRectangle(isStart ? s_pathStart : Brushes.White, handlePen,
                new Rect(anchor.X - 4.5, anchor.Y - 4.5, 9, 9));
        }
    }

    /// <summary>
    /// Nodes are scanned from last to first, so later nodes win on overlaps. The hit radius is 7
    /// screen units, and absent handles cannot be hit.
    /// </summary>
    private (int Index, PathPart Part)? HitPathNode(MotionPathSpec path, SceneNode node, Point screen)
    {
        // Topmost-first: the out handle, then the in handle, then the anchor itself
        for (int i = path.Nodes.Count - 1; i >= 0; i--)
        {
            var n = path.Nodes[i];
            if ((ToSurface(NodePoint(path, node, n.X + n.OutDx, n.Y + n.OutDy)) - screen).Length <= 7
                && Math.Abs(n.OutDx) + Math.Abs(n.OutDy) > 1e-6) return (i, PathPart.OutHandle);
            if ((ToSurface(NodePoint(path, node, n.X + n.InDx, n.Y + n.InDy)) - screen).Length <= 7
                && Math.Abs(n.InDx) + Math.Abs(n.InDy) > 1e-6) return (i, PathPart.InHandle);
            if ((ToSurface(NodePoint(path, node, n.X, n.Y)) - screen).Length <= 7) return (i, PathPart.Anchor);
        }
        return null;
    }

    private MotionPathSpec? ActivePath(SlideObject obj) => obj.Timeline.Paths.FirstOrDefault(p => p.Id == _activePathId);

    /// <summary>Pen-draw mouse-down; returns true when handled.</summary>
    private bool TryPenMouseDown(Point p, MouseButtonEventArgs e)
    {
        // Only a left press in draw mode starts a stroke.
        if (!_pathDrawMode || e.ChangedButton != MouseButton.Left) return false;
        // Draw mode is left if the selection no longer holds a single animatable object.
        if (SingleAnimatable() is null) { PathDrawMode = false; return false; } // path edit mode implies a selected animatable object
        _penPoints = [p];
        // Mouse capture keeps the stroke receiving moves even when the pointer leaves the surface.
        _surface.CaptureMouse();
        _overlay.InvalidateVisual();
        e.Handled = true;
        return true;
    }

    /// <summary>Plain-mode path gestures: drag an anchor/handle of the active path (Alt to move
    /// a handle on its own), Alt+click a node deletes it, Ctrl+click on the curve inserts a node.
    /// Returns true when handled.</summary>
    private bool TryMotionMouseDown(Point screen, Point p, MouseButtonEventArgs e)
    {
        if (SingleAnimatable() is not var (owner, node)) return false;
        var path = ActivePath(owner);
        if (path is null) return false;
        var hit = HitPathNode(path, node, screen);
        var mods = System.Windows.Input.Keyboard.Modifiers;
        if (hit is { } h)
        {
            // Alt+click on an anchor removes that node as one sealed undo step and notifies
            // listeners right away.
            if (mods.HasFlag(ModifierKeys.Alt) && h.Part == PathPart.Anchor)
            {
                Execute(AnimationCommands.ReplacePath(owner, path with
                {
                    Nodes = PathEditing.RemoveNode(path.Nodes, h.Index),
                }, "Delete Path Point"));
                Undo?.SealMerge();
                AnimationEdited?.Invoke(this, EventArgs.Empty);
                e.Handled = true;
                return true;
            }
            // The start anchor of a relative path is locked; returning false lets other handlers
            // take the click.
            if (path.Relative && h.Index == StartIndex(path) && h.Part == PathPart.Anchor) return false;
            Undo?.SealMerge(); // don't merge the edit into a preceding property change
            // Start keeps the path as it was at press time. Later moves look the path up by its Id
            // and fall back to Start.
            _motionDrag = new MotionDrag { Owner = owner, Node = node, Start = path, NodeIndex = h.Index, Part = h.Part };
            _surface.CaptureMouse();
            e.Handled = true;
            return true;
        }
        if (mods.HasFlag(ModifierKeys.Control))
        {
            var (xPct, yPct) = ToPct(path, node, p);
            // Returns the nearest segment and parameter in percent space; a negative seg means no
            // candidate was found.
            var (seg, t, _) = PathEditing.Nearest(path.Nodes, path.Closed, xPct, yPct, 32);
            if (seg >= 0)
            {
                // Only when the click actually lands on the curve (not just in the segment's
                // bounding region) — otherwise empty clicks would edit paths.
                var seg_ = PathSampler.Segments(path.Nodes, path.Closed)[seg];
                var on = NodePoint(path, node, PathSampler.Cubic(seg_.x0, seg_.c1x, seg_.c2x, seg_.x3, t),
                    PathSampler.Cubic(seg_.y0, seg_.c1y, seg_.c2y, seg_.y3, t));
                // The computed curve point must be within 9 screen units of the click.
                if ((ToSurface(on) - screen).Length <= 9)
                {
                    Execute(AnimationCommands.ReplacePath(owner, path with
                    {
                        Nodes = PathEditing.InsertNode(path.Nodes, path.Closed, seg, t),
                        Kind = MotionPathKind.EditedShape,
                    }, "Add Path Point"));
                    Undo?.SealMerge();
                    AnimationEdited?.Invoke(this, EventArgs.Empty);
                    e.Handled = true;
                    return true;
                }
            }
        }
        return false;
    }

    private void MotionDragMove(Point p)
    {
        if (_motionDrag is not { } d) return;
        // Each move replaces the path, so the current version is looked up by Id instead of
        // reusing Start.
        var path = d.Owner.Timeline.Paths.FirstOrDefault(x => x.Id == d.Start.Id) ?? d.Start;
        var (xPct, yPct) = ToPct(path, d.Node, p);
        // The last MoveHandle argument is true unless Alt is held or the path is a Line, which
        // matches the Alt gesture that moves one handle on its own.
        var shift = (System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Alt) == 0
            && path.Kind != MotionPathKind.Line;
        var nodes = d.Part switch
        {
            PathPart.Anchor => PathEditing.MoveAnchor(path.Nodes, d.NodeIndex, xPct, yPct),
            PathPart.OutHandle => PathEditing.MoveHandle(path.Nodes, d.NodeIndex, true, xPct, yPct, shift),
            _ => PathEditing.MoveHandle(path.Nodes, d.NodeIndex, false, xPct, yPct, shift),
        };
        d.Moved = true;
        // An edited point no longer follows a geometric definition
        Execute(AnimationCommands.ReplacePath(d.Owner, path with
        {
            Nodes = nodes,
            Kind = path.Kind == MotionPathKind.EditedShape ? path.Kind : MotionPathKind.EditedShape,
        }, EditPathDescription));
        _overlay.InvalidateVisual();
    }

    private void MotionDragEnd()
    {
        if (_motionDrag is null) return;
        // Clearing the drag first makes a repeated call a no-op.
        _motionDrag = null;
        _surface.ReleaseMouseCapture();
        // Sealing here closes the drag's undo group, so AnimationEdited fires once per completed
        // drag.
        Undo?.SealMerge();
        _overlay.InvalidateVisual();
        AnimationEdited?.Invoke(this, EventArgs.Empty);
    }

    private bool MotionHoverCursor(Point screen)
    {
        // In draw mode the pen cursor always wins, whatever is under the pointer.
        if (_pathDrawMode) { _surface.Cursor = System.Windows.Input.Cursors.Pen; return true; }
        if (SingleAnimatable() is not var (owner, node)) return false;
        var path = ActivePath(owner);
        if (path is null) return false;
        if (HitPathNode(path, node, screen) is { } h
            // The relative start node is locked in place: no move cursor on it.
            && (!path.Relative || h.Index != StartIndex(path) || h.Part != PathPart.Anchor))
        {
            _surface.Cursor = System.Windows.Input.Cursors.SizeAll;
            return true;
        }
        return false;
    }
}
