/*
 * Turns pointer drags on the editor canvas into undoable model edits for resizing, dragging line
 * endpoints, rotating, marquee selection and dropping into flow containers, and works out where
 * selection handles sit. The drag handlers mostly work from the gesture's drag-start snapshot
 * (Group0, Rect0, Rotation0, Center0, StartSlide) rather than from earlier moves. They derive new
 * rects or angles from the pointer, optionally snap them, and send every resulting write as one
 * PropertyBatchCommand through Execute, which flags the gesture as executed. Flow drags only
 * update the ghost and drop target while moving. CompleteFlowDrop, on pointer-up, undoes any
 * executed Move batch and then applies the reorder inside a transaction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// The editor canvas. Resolves a <see cref="NortaRo.Core.Model.Slide"/> at the current breakpoint
/// into a <see cref="SceneNode"/> scene, renders it, and builds the editing overlay (selection handles,
/// hotspot borders, symbol glyphs).
/// </summary>
public partial class SlideCanvas : Control, IFreeformCanvas, IHotspotCanvas, IAnimationCanvas, IShapeDrawCanvas, ITableTarget, ITablePenTarget, ITextEditTarget
{
    /// <summary>Runs a model command through the undo manager, skipping empty batches, and marks the
    /// gesture as having executed.</summary>
    private void Execute(IModelCommand cmd, Gesture? g = null)
    {
        // With no undo manager nothing is applied, and the gesture's Executed flag is left
        // unchanged.
        if (Undo == null) return;
        // A batch with no writes is not pushed, so a drag that changed nothing adds no undo entry.
        if (cmd is PropertyBatchCommand b && b.Count == 0) return;
        Undo.Execute(cmd);
        // CompleteFlowDrop reads this flag to decide whether a Move batch must be undone before it
        // reorders.
        if (g != null) g.Executed = true;
        FlushUpdate();
    }

    /// <summary>
    /// The result depends only on Group0, the handle and the current pointer, never on earlier
    /// moves of the same drag.
    /// </summary>
    private void DoResize(Gesture g, Point p)
    {
        if (g.Items.Count == 0) return;
        // A lone line or arrow is edited by its endpoints instead of its box.
        if (g.Items.Count == 1 && IsStraightLine(g.Items[0].Node))
        {
            DoLineEnd(g, p);
            return;
        }
        var mods = Mods;
        // Shift keeps the aspect ratio, and so does a single selected object whose LockAspectRatio
        // is set; this flag is ignored when several objects are selected.
        bool keepAspect = (mods & ModifierKeys.Shift) != 0 || (g.Items.Count == 1 && g.Items[0].Node.Object.LockAspectRatio);
        bool fromCenter = (mods & ModifierKeys.Control) != 0;
        bool snap = (mods & ModifierKeys.Alt) == 0;

        var edges = TransformMath.EdgesOf(g.Handle);
        double angle = g.Rotation0;
        // The same value 4 is the minimum width and height that aspect-kept snapping accepts
        // below.
        var resized = TransformMath.Resize(g.Group0, angle, g.Handle, p, keepAspect, fromCenter, 4);
        // The angle is compared exactly, so a box rotated even 0.1° is resized without snapping.
        if (snap && !keepAspect && TransformMath.NormalizeAngle(angle) == 0)
        {
            if (g.Items.Count == 1) PrepareSnap([g.Items[0].Node.Object], g.Items[0].Node);
            else PrepareSnap(g.Items.Select(i => i.Node.Object), g.Items[0].Node);
            var sr = _snap.SnapResize(resized, edges);
            resized = sr.Rect;
            _guides = sr.Guides;
        }
        else if (snap && keepAspect && g.Items.Count == 1 && TransformMath.NormalizeAngle(angle) == 0)
        {
            // Locked-aspect resize snaps too, keeping the ratio; a snapped rect below the minimum size is dropped.
            PrepareSnap([g.Items[0].Node.Object], g.Items[0].Node);
            var sa = _snap.SnapResizeKeepingAspect(g.Group0, resized, edges);
            // A snapped rect smaller than 4 in either dimension is discarded, yet its guides are
            // still shown.
            if (sa.Rect.Width >= 4 && sa.Rect.Height >= 4)
                resized = sa.Rect;
            _guides = sa.Guides;
        }
        else _guides = Array.Empty<SnapGuide>();
        // This is true when the handle touches the left or right edge, or when the aspect is
        // locked, because then both axes change. For example, the Top handle without Shift gives
        // writeLeft false and writeTop true.
        bool writeLeft = edges.HasFlag(RectEdges.Left) || edges.HasFlag(RectEdges.Right) || keepAspect;
        bool writeTop = edges.HasFlag(RectEdges.Top) || edges.HasFlag(RectEdges.Bottom) || keepAspect;
        var writes = new List<PropertyWrite>();
        if (g.Items.Count == 1)
        {
            var n = g.Items[0].Node;
            // Only root and absolute nodes get X/Y writes, because their container places flow
            // nodes.
            if (n.Placement == PlacementKind.Root || n.Placement == PlacementKind.Absolute)
                writes.AddRange(PositionWrites(n, resized));
            writes.AddRange(SizeWrites(n, resized, writeLeft, writeTop));
            // Connector writes use the node's current rotation and go in the same batch, so they
            // undo together with the resize.
            writes.AddRange(ConnectorWritesFor(new[] { (n.Object, resized, n.Rotation) }));
        }
        else
        {
            // Multi-select: map every item's rect through the group transform. Flow items keep their
            // position — their container places them. The whole set is one undo batch.
            var connectorRects = new List<(SlideObject, Rect, double)>();
            foreach (var item in g.Items)
            {
                // Each item keeps its relative place and size within the group as the group box
                // goes from Group0 to resized.
                var r = TransformMath.MapRect(item.Rect0, g.Group0, resized);
                if (item.Node.Placement == PlacementKind.Root || item.Node.Placement == PlacementKind.Absolute)
                    writes.AddRange(PositionWrites(item.Node, r));
                writes.AddRange(SizeWrites(item.Node, r, writeLeft, writeTop));
                connectorRects.Add((item.Node.Object, r, item.Rotation0));
            }
            writes.AddRange(ConnectorWritesFor(connectorRects));
        }
        Execute(new PropertyBatchCommand("Resize", writes), g);
        _overlay.InvalidateVisual();
    }

    /// <summary>An absolutely placed line or arrow shape, which resizes by its endpoints.</summary>
    private static bool IsStraightLine(SceneNode n)
        => n.Placement == PlacementKind.Absolute && n.Object is ShapeObject { Shape: ShapeKind.Line or ShapeKind.Arrow };

    /// <summary>A straight line resizes by its endpoint ("接続線") rather than by its shape box:
    /// dragging an end handle moves that end, keeping the other fixed, so the line's direction — not
    /// just its length — follows the pointer.</summary>
    private void DoLineEnd(Gesture g, Point p)
    {
        var node = g.Items[0].Node;
        var r = g.Group0;
        var c = TransformMath.Center(r);
        // The Left handle is the line's from end; any other handle moves the to end.
        bool isFrom = g.Handle == HandleKind.Left;
        // The fixed end is the opposite side's midpoint of the drag-start box, rotated about that
        // box's center by the starting rotation.
        Point fixedEnd = TransformMath.Rotate(TransformMath.HandlePoint(r, isFrom ? HandleKind.Right : HandleKind.Left), c, g.Rotation0);
        Point movingEnd = p;
        _guides = Array.Empty<SnapGuide>();
        if ((Mods & ModifierKeys.Alt) == 0)
        {
            PrepareSnap([node.Object], node);
            // The moving end snaps while the fixed end is passed alongside it.
            var snapped = _snap.SnapPoint(p, fixedEnd);
            movingEnd = snapped.Item1;
            _guides = snapped.Item2;
        }
        // Shift is applied after snapping and clears the guides, so the 45° constraint overrides
        // any snap.
        if ((Mods & ModifierKeys.Shift) != 0)
        {
            movingEnd = ConstrainTo45(fixedEnd, movingEnd);
            _guides = Array.Empty<SnapGuide>();
        }
        Point from = isFrom ? movingEnd : fixedEnd;
        Point to = isFrom ? fixedEnd : movingEnd;
        double dx = to.X - from.X, dy = to.Y - from.Y;
        double length = Math.Max(1.0, Math.Sqrt(dx * dx + dy * dy));
        // Atan2 gives degrees in (-180, 180], which are lifted into [0, 360). For example, from
        // (0,0) to (0,10) gives 90°.
        double newAngle = Math.Atan2(dy, dx) * 180.0 / Math.PI;
        if (newAngle < 0) newAngle += 360.0;
        // The box is centered on the midpoint, its width is the length and its height is kept, so
        // rotating it by newAngle puts its ends at from and to. For example, from (0,0) to (10,0)
        // with height 4 gives the rect (0, -2, 10, 4).
        var rr = new Rect((from.X + to.X - length) / 2.0, (from.Y + to.Y - r.Height) / 2.0, length, r.Height);
        var obj = node.Object;
        var writes = new List<PropertyWrite>
        {
            EditorCommands.Write(obj, nameof(SlideObject.X), Round(rr.X, 2), WriteBreakpoint, WriteStateFor(obj)),
            EditorCommands.Write(obj, nameof(SlideObject.Y), Round(rr.Y, 2), WriteBreakpoint, WriteStateFor(obj)),
            EditorCommands.Write(obj, nameof(SlideObject.Width), Round(rr.Width, 2), WriteBreakpoint, WriteStateFor(obj)),
            EditorCommands.Write(obj, nameof(SlideObject.Rotation), Round(newAngle % 360.0, 2), WriteBreakpoint, WriteStateFor(obj)),
        };
        Execute(new PropertyBatchCommand("Resize", writes), g);
        _overlay.InvalidateVisual();
    }

    private void DoRotate(Gesture g, Point p)
    {
        if (g.Items.Count > 1) { DoRotateMany(g, p); return; }
        // With no items, nothing is rotated.
        if (g.Items.Count != 1) return;
        var node = g.Items[0].Node;
        // Shift passes a 15° step to AngleTo; otherwise the angle is free.
        int step = (Mods & ModifierKeys.Shift) != 0 ? 15 : 0;
        double a = TransformMath.AngleTo(g.Center0, p, step);
        // Without Shift, angles within 3° of a right angle snap to it. For example, 88.5 becomes
        // 90 and 358 becomes 360 and then 0.
        if (step == 0)
            foreach (double snap in new[] { 0.0, 90, 180, 270, 360 })
                if (Math.Abs(a - snap) < 3.0) a = snap % 360.0;

        var writes = new List<PropertyWrite> { EditorCommands.Write(node.Object, nameof(SlideObject.Rotation), Round(a, 1), WriteBreakpoint, WriteStateFor(node.Object)) };
        // Connectors use the node's current rect together with the new rounded angle.
        writes.AddRange(ConnectorWritesFor(new[] { (node.Object, node.Rect, Round(a, 1)) }));
        Execute(new PropertyBatchCommand("Rotate", writes), g);
        _overlay.InvalidateVisual();
    }

    /// <summary>Multi-rotate swings every item its own angle about the group's center; Shift snaps 15° increments.</summary>
    private void DoRotateMany(Gesture g, Point p)
    {
        // If any item is not absolutely placed, the whole multi-rotation is cancelled.
        if (g.Items.Any(i => i.Node.Placement != PlacementKind.Absolute)) return;
        // The delta is measured from the drag-start pointer, so grabbing the handle causes no
        // jump. For example, a pointer that starts at 90° and is now at 120° gives d = 30.
        double d = TransformMath.AngleTo(g.Center0, p, 0) - TransformMath.AngleTo(g.Center0, g.StartSlide, 0);
        if ((Mods & ModifierKeys.Shift) != 0)
            d = Math.Round(d / 15.0) * 15.0;
        else
            foreach (double snap in new[] { -360.0, -270, -180, -90, 0, 90, 180, 270, 360 })
                if (Math.Abs(d - snap) < 3.0) d = snap;

        var writes = new List<PropertyWrite>();
        var connectorRects = new List<(SlideObject, Rect, double)>();
        foreach (var item in g.Items)
        {
            var c0 = TransformMath.Center(item.Rect0);
            // Only each item's center orbits the group center; the rect is translated, and its
            // size is kept.
            var c1 = TransformMath.Rotate(c0, g.Center0, d);
            var r1 = item.Rect0;
            r1.Offset(c1.X - c0.X, c1.Y - c0.Y);
            // Each item adds the shared delta to its own starting rotation, for example 20 + 30 =
            // 50.
            double ang = Round(TransformMath.NormalizeAngle(item.Rotation0 + d), 1);
            writes.AddRange(PositionWrites(item.Node, r1));
            writes.Add(EditorCommands.Write(item.Node.Object, nameof(SlideObject.Rotation), ang, WriteBreakpoint, WriteStateFor(item.Node.Object)));
            connectorRects.Add((item.Node.Object, r1, ang));
        }
        writes.AddRange(ConnectorWritesFor(connectorRects));
        Execute(new PropertyBatchCommand("Rotate", writes), g);
        _overlay.InvalidateVisual();
    }

    /// <summary>Objects a marquee selects: all intersecting nodes of the shallowest overlapped depth,
    /// so rubber-band never reaches into containers (16A).</summary>
    private IEnumerable<SlideObject> MarqueeHits(Rect marquee)
    {
        // A node counts only when its rotated bounds lie fully inside the marquee; a partial
        // overlap does not select it.
        var hits = _nodes.Where(n => IsSelectable(n) && marquee.Contains(TransformMath.RotatedBounds(n.Rect, n.Rotation))).ToList();
        if (hits.Count == 0) return Array.Empty<SlideObject>();
        // If the marquee encloses a container and its child, only the container is returned; if it
        // encloses two siblings but not their parent, both siblings are returned.
        int minDepth = hits.Min(n => n.Depth);
        return hits.Where(n => n.Depth == minDepth).Select(n => n.Object);
    }

    /// <summary>Update the flow drop ghost + ghosting + indicator (real insertion happens on pointer-up).</summary>
    private void DoFlowDrag(Gesture g, Point p)
    {
        var item = g.Items[0];
        // This is the grab offset from the item's top-left at drag start, so the ghost stays under
        // the grab point.
        var origin = g.StartSlide - item.Rect0.TopLeft;
        _ghost = new Rect(p - origin, item.Rect0.Size);
        _drop = FindDropTarget(p, item.Node.Object);
        _overlay.InvalidateVisual();
    }

    private DropTarget? FindDropTarget(Point p, SlideObject dragged)
    {
        var activeLayer = EffectiveActiveLayer;
        // The dragged object and its descendants are excluded by reference, so an object cannot be
        // dropped into itself.
        var dragSet = new HashSet<SlideObject>(dragged.SelfAndDescendants(), ReferenceEqualityComparer.Instance);
        // The scan runs from the end of _nodes, and the first container that qualifies wins.
        for (int k = _nodes.Count - 1; k >= 0; k--)
        {
            var n = _nodes[k];
            if (n.Object is not ContainerObject c || dragSet.Contains(c) || n.Layer != activeLayer || c.Locked || !n.Rect.Contains(p)) continue;
            // A static container takes the drop at index -1 with no indicator; CompleteFlowDrop
            // then positions the object by fraction.
            if (n.Props.Mode == ContainerMode.Static) return new DropTarget(c, n, -1, null);
            // The dragged object is left out, so indices are computed as if it had already been
            // removed.
            var kids = c.Children.Where(o => o != dragged).ToList();
            bool horizontal = n.Props.Direction == LayoutDirection.Row;
            double gap = n.Props.Gap;
            foreach (var child in kids)
            {
                // Children with no scene node, or whose node belongs to another parent, are
                // skipped.
                if (!_nodeMap.TryGetValue(child, out var cn) || cn.Parent != c) continue;
                var r = cn.Rect;
                // In a row, the pointer is before a child when it is above the child's top, or
                // within its height and left of its midline. In a column, it is before a child
                // when it is above the child's midline.
                bool before = horizontal ? p.Y < r.Top || (p.Y <= r.Bottom && p.X < r.Left + r.Width / 2) : p.Y < r.Top + r.Height / 2;
                if (before)
                {
                    // The indicator is a 3-unit bar centered half a gap, at least 2, before the
                    // child. For example, a gap of 10 puts it at Left - 5 - 1.5.
                    var indicator = horizontal
                        ? new Rect(r.Left - Math.Max(2, gap / 2) - 1.5, r.Top, 3, r.Height)
                        : new Rect(r.Left, r.Top - Math.Max(2, gap / 2) - 1.5, r.Width, 3);
                    return new DropTarget(c, n, kids.IndexOf(child), indicator);
                }
            }
            var last = kids.Select(k2 => _nodeMap.GetValueOrDefault(k2)).LastOrDefault(kn => kn != null && kn.Parent == c);
            Rect ind;
            // In an empty container, the indicator sits at the container's start.
            if (last == null)
            {
                ind = horizontal
                    ? new Rect(n.ParentBoxOf(c).Left + 2, n.Rect.Top + 4, 3, Math.Max(8, n.Rect.Height - 8))
                    : new Rect(n.Rect.Left + 4, n.Rect.Top + 6, Math.Max(8, n.Rect.Width - 8), 3);
            }
            else
            {
                ind = horizontal
                    ? new Rect(last.Rect.Right + Math.Max(2, gap / 2) - 1.5, last.Rect.Top, 3, last.Rect.Height)
                    : new Rect(last.Rect.Left, last.Rect.Bottom + Math.Max(2, gap / 2) - 1.5, last.Rect.Width, 3);
            }
            // When the pointer is past every child, the drop appends at kids.Count.
            return new DropTarget(c, n, kids.Count, ind);
        }
        // Null means no eligible container lies under the pointer.
        return null;
    }

    /// <summary>Pointer-up inside a flow: reorder with undo; container → slot additionally sets X/Y to the
    /// drop fraction inside the box. Own batch — position is absolute, not composable with a prior Move.</summary>
    private void CompleteFlowDrop(Gesture g, Point p)
    {
        var drop = _drop;
        if (drop == null || Undo == null || Slide == null || g.Items.Count != 1) return;
        var node = g.Items[0].Node;
        var obj = node.Object;
        try
        {
            // The Move batch this drag already pushed is undone first, so only the reorder and the
            // position remain.
            if (g.Kind == GestureKind.Move && g.Executed)
            {
                Undo.Undo();
                g.Executed = false;
            }
            // The reorder and the position writes share one transaction, so a single undo reverses
            // the whole drop.
            using (Undo.BeginTransaction("Move " + obj.Name))
            {
                bool sameParent = node.Parent == drop.Container;
                // A drop into the object's own static container (same parent, index -1) only
                // rewrites its position.
                if (!sameParent || drop.Index >= 0)
                {
                    int target = drop.Index;
                    if (sameParent && target < 0) target = drop.Container.Children.Count - 1;
                    Undo.Execute(ModelCommands.MoveObject(Slide, obj, drop.Container.Children, target));
                }
                if (drop.ContainerNode.Props.Mode == ContainerMode.Static)
                {
                    var cb = drop.ContainerNode.ParentBoxOf(drop.Container);
                    // This is the pointer minus the grab offset, which gives the object's new
                    // top-left.
                    var origin = p - (g.StartSlide - g.Items[0].Rect0.TopLeft);
                    var bp = WriteBreakpoint;
                    var writes = new List<PropertyWrite>();
                    if (cb.Width > 0)
                        writes.Add(EditorCommands.Write(obj, nameof(SlideObject.X), Round((origin.X - cb.X) / cb.Width * 100.0, 3), bp, null));
                    // A box with zero size on an axis gets no write on that axis, which avoids
                    // dividing by zero.
                    if (cb.Height > 0)
                        writes.Add(EditorCommands.Write(obj, nameof(SlideObject.Y), Round((origin.Y - cb.Y) / cb.Height * 100.0, 3), bp, null));
                    if (writes.Count > 0) Undo.Execute(new PropertyBatchCommand("Position", writes));
                }
            }
        }
        catch (InvalidOperationException) { }
        Selection?.Select(obj);
    }

    /// <summary>Handle positions for the current selection in surface coordinates, plus a flag set when
    /// a single object owns them. Null in point-edit mode or when nothing selectable is selected.</summary>
    private (List<(HandleKind Kind, Point Center)> Handles, bool LinePatch)? CurrentHandles()
    {
        if (EditPointsMode) return null;
        // Root nodes never get handles.
        var targets = SelectedNodes().Where(n => n.Placement != PlacementKind.Root && IsSelectable(n)).ToList();
        if (targets.Count == 0) return null;
        var hs = new List<(HandleKind, Point)>();
        if (targets.Count == 1)
        {
            var n = targets[0];
            var r = ToSurface(n.Rect);
            var c = TransformMath.Center(r);
            // A line gets just the Left and Right endpoint handles that DoLineEnd expects.
            if (IsStraightLine(n))
            {
                hs.Add((HandleKind.Left, TransformMath.Rotate(TransformMath.HandlePoint(r, HandleKind.Left), c, n.Rotation)));
                hs.Add((HandleKind.Right, TransformMath.Rotate(TransformMath.HandlePoint(r, HandleKind.Right), c, n.Rotation)));
                return (hs, true);
            }
            // A flow-placed container with a role gets no rotate handle, and one with the Row role
            // gets only the Top and Bottom handles.
            bool flowRow = n.Placement == PlacementKind.Flow && n.Object is ContainerObject cc && cc.Role != ContainerRole.None;
            bool cardRow = flowRow && ((ContainerObject)n.Object).Role == ContainerRole.Row;
            foreach (var kind in TransformMath.ResizeHandles)
            {
                if (cardRow && kind is not (HandleKind.Top or HandleKind.Bottom)) continue; // rows resize in height only
                hs.Add((kind, TransformMath.Rotate(TransformMath.HandlePoint(r, kind), c, n.Rotation)));
            }
            if (!flowRow)
                hs.Add((HandleKind.Rotate, TransformMath.Rotate(new Point(r.Left + r.Width / 2, r.Top - RotateHandleOffset), c, n.Rotation)));
            return (hs, true);
        }
        else
        {
            // With several objects, the handles sit unrotated on the union of their rotated
            // bounds.
            var box = ToSurface(TransformMath.Union(targets.Select(n => TransformMath.RotatedBounds(n.Rect, n.Rotation))));
            foreach (var kind in TransformMath.ResizeHandles)
                hs.Add((kind, TransformMath.HandlePoint(box, kind)));
            // The rotate handle appears only when every target is absolute, which matches the
            // guard in DoRotateMany.
            if (targets.All(n => n.Placement == PlacementKind.Absolute))
                hs.Add((HandleKind.Rotate, new Point(box.Left + box.Width / 2, box.Top - RotateHandleOffset)));
        }
        return (hs, false);
    }
}
