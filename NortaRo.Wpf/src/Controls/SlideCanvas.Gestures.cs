/*
 * Routes pointer movement and release on the slide surface through a fixed priority chain of
 * mode-specific handlers (zoom area, background removal, guides, hotspots, freeform and shape
 * drawing, point edits, crop, table, divider, motion, pen, shapes, 3D models), and falls back to
 * the general selection gesture held in _gesture. A Pending gesture becomes a move or flow drag
 * through StartDrag once the pointer has travelled 3 screen pixels; later moves update it and
 * EndGesture clears it. Moves are recomputed each time from the rects captured at drag start plus
 * the total pointer offset, snapped against targets gathered by PrepareSnap. PositionWrites and
 * SizeWrites turn rects back into stored property values. Undo merging is sealed both when a drag
 * starts and when it ends.
 */
using System.Windows;
using System.Windows.Input;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Layout;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// The slide editing surface: pointer gestures for hovering, selecting, moving and snapping slide objects.
/// </summary>
public partial class SlideCanvas : System.Windows.Controls.Control, IFreeformCanvas, IHotspotCanvas, IAnimationCanvas, IShapeDrawCanvas, ITableTarget, ITablePenTarget, ITextEditTarget
{
    /// <summary>
    /// Group wrapper among <paramref name="g0"/>'s ancestor groups: the outermost group that is neither
    /// selected nor holds a selected object, paired with the nearest selected group above it; if every
    /// group on the way is selected, the outermost selected one paired with the object itself
    /// (null as second item for a plain object).
    /// </summary>
    private (SlideObject, SlideObject?) GroupAwareTarget(SlideObject? g0)
    {
        // With no selection model, group awareness is skipped and the clicked object itself is the
        // target.
        if (g0 == null || Selection == null) return (g0!, null);
        var groups = new List<ContainerObject>();
        // Walks up the scene tree through _nodeMap; Insert(0) leaves the list ordered outermost
        // group first.
        for (var n = _nodeMap.GetValueOrDefault(g0)?.Parent; n != null; n = _nodeMap.GetValueOrDefault(n)?.Parent)
        {
            if (n.IsGroup) groups.Insert(0, n);
        }
        if (groups.Count == 0) return (g0, null);
        ContainerObject? outer = null;
        foreach (var grp in groups)
        {
            if (Selection.Contains(grp)) outer = grp;
            else if (!Selection.Items.Any(s => !ReferenceEquals(s, grp) && grp.SelfAndDescendants().Contains(s)))
            {
                return outer != null ? (outer, grp) : (grp, null);
            }
        }
        // Only reached when every ancestor group is selected or holds a selection, so the pick
        // drills down to the clicked object.
        return outer != null && !ReferenceEquals(outer, g0) ? (outer, g0) : (g0, null);
    }

    private void OnSurfaceMouseMove(object sender, MouseEventArgs e)
    {
        // sp is in surface (screen) pixels and p in slide units; thresholds and hit tests on
        // handles use sp, geometry uses p.
        var sp = PointerOnSurface(e);
        var p = ToSlide(sp);
        // Rulers and listeners track the pointer before any handler can claim the move.
        _hRuler.SetMarker(p.X);
        _vRuler.SetMarker(p.Y);
        PointerPositionChanged?.Invoke(this, p);
        // Each handler returns true when its mode owns this move; the order decides which mode
        // wins when several could respond.
        if (ZoomAreaMouseMove(sp)) return;
        if (BackgroundRemovalMouseMove(sp)) return;
        if (GuideDragMove(p)) return;
        if (HotspotMouseMove(p)) return;
        if (FreeformMouseMove(p)) return;
        if (ShapeDrawMouseMove(p)) return;
        if (PointDragMove(sp)) return;
        if (HotspotPointDragMove(p)) return;
        if (DragDropPartMove(p)) return;
        if (_cropDrag != null)
        {
            CropDragMove(p);
            return;
        }
        if (TablePenMove(p)) return;
        if (_tableDrag != null)
        {
            TableDragMove(p);
            return;
        }
        if (_divDrag != null)
        {
            DividerDragMove(p);
            return;
        }
        if (_motionDrag != null)
        {
            MotionDragMove(p);
            return;
        }
        if (_penPoints != null)
        {
            PenMove(p);
            return;
        }
        if (_shapeDrag != null)
        {
            ShapeDragMove(p);
            return;
        }
        if (_modelDrag != null)
        {
            Model3DDragTo(sp);
            return;
        }
        if (_hotspotDrag is not null)
        {
            Model3DHotspotDragTo(sp);
            return;
        }
        // Cursor-only hover feedback (no gesture in flight).
        if (_gesture == null && _pointDrag == null && EditPointsHoverCursor(sp)) return;
        if (_gesture == null && HotspotPointHoverCursor(sp)) return;
        if (_gesture == null && DragDropPartHoverCursor(sp, p)) return;
        if (_gesture == null && StructureHoverCursor(sp)) return;
        if (_gesture == null && (MotionHoverCursor(sp) || ShapeHoverCursor(sp))) return;
        if (_pictureColorPick)
        {
            _surface.Cursor = Cursors.Cross;
            return;
        }
        // A selection handle under the pointer takes precedence over 3D model hover cursors.
        if (_gesture == null && HitHandle(sp) == HandleKind.None && (Model3DHotspotHoverCursor(sp) || Model3DHoverCursor(sp))) return;
        if (_gesture == null && _cropDrag == null && CropHoverCursor(sp, p)) return;
        if (_gesture == null && TablePenHoverCursor(p)) return;
        if (_gesture == null && TableHoverCursor(p)) return;
        if (_gesture == null && GuideHoverCursor(sp, p)) return;
        var g = _gesture;
        if (g == null)
        {
            // Idle hover: a handle under the pointer sets its resize or rotate cursor and
            // suppresses object hover highlighting.
            var hk = HitHandle(sp);
            _surface.Cursor = hk == HandleKind.None ? null : CursorFor(hk);  // hovering a selection handle shows it
            var hit = hk == HandleKind.None ? HitTest(p) : null;
            SetHover(hit == null ? null : _nodeMap.GetValueOrDefault(hit));
            return;
        }
        // A non-null SimulatedLeftButtonPressed overrides the real button state; if the button is
        // up, the release was never seen, so the gesture is finished here as if released.
        if (!(SimulatedLeftButtonPressed ?? e.LeftButton == MouseButtonState.Pressed))
        {
            EndGesture(cancel: false);
            return;
        }
        switch (g.Kind)
        {
            case GestureKind.Pending:
                // Movements under 3 screen pixels stay a click; a Pending gesture without a click
                // target never becomes a drag.
                if ((sp - g.StartScreen).Length < 3 || g.ClickTarget == null) break;
                StartDrag(g);
                if (g.Kind == GestureKind.Move) BeginInteractionCache();
                // StartDrag leaves the kind Pending when it has nothing to drag (root, locked or
                // empty selection), so the click is kept.
                if (g.Kind == GestureKind.Pending) break;
                UpdateEditButton();
                // Re-entering with the new kind applies this first movement at once instead of
                // waiting for the next event.
                OnSurfaceMouseMove(sender, e);
                break;
            case GestureKind.Marquee:
                // The marquee spans from the drag start to the pointer; the selection is rebuilt
                // each time as the base set plus current hits, so shrinking the marquee drops
                // objects again.
                g.Marquee = new Rect(g.StartSlide, p);
                Selection?.Set(g.MarqueeBase.Concat(MarqueeHits(g.Marquee)));
                _overlay.InvalidateVisual();
                break;
            case GestureKind.Move:
                DoMove(g, p);
                break;
            case GestureKind.Resize:
                DoResize(g, p);
                break;
            case GestureKind.Rotate:
                DoRotate(g, p);
                break;
            case GestureKind.FlowDrag:
                DoFlowDrag(g, p);
                break;
        }
    }

    private void OnSurfaceMouseUp(object sender, MouseButtonEventArgs e)
    {
        // Releases are offered to the mode handlers in the same order as moves; whichever ends a
        // mode marks the event handled.
        if (ZoomAreaMouseUp(PointerOnSurface(e))) { e.Handled = true; return; }
        if (BackgroundRemovalMouseUp()) { e.Handled = true; return; }
        if (GuideDragEnd(ToSlide(PointerOnSurface(e)))) { e.Handled = true; return; }
        if (HotspotMouseUp()) { e.Handled = true; return; }
        if (FreeformMouseUp(ToSlide(PointerOnSurface(e)))) { e.Handled = true; return; }
        if (ShapeDrawMouseUp(ToSlide(PointerOnSurface(e)))) { e.Handled = true; return; }
        if (PointDragEnd()) { e.Handled = true; return; }
        if (HotspotPointDragEnd()) { e.Handled = true; return; }
        if (DragDropPartEnd()) { e.Handled = true; return; }
        if (_cropDrag != null)
        {
            CropDragEnd();
            e.Handled = true;
            return;
        }
        if (TablePenUp()) { e.Handled = true; return; }
        if (_tableDrag != null)
        {
            EndTableDrag();
            e.Handled = true;
            return;
        }
        if (_divDrag != null)
        {
            EndDividerDrag();
            e.Handled = true;
            return;
        }
        if (_motionDrag != null)
        {
            MotionDragEnd();
            e.Handled = true;
            return;
        }
        if (_penPoints != null)
        {
            PenEnd();
            e.Handled = true;
            return;
        }
        if (_shapeDrag != null)
        {
            ShapeDragEnd();
            e.Handled = true;
            return;
        }
        if (_modelDrag != null)
        {
            EndModel3DDrag();
            e.Handled = true;
            return;
        }
        if (_hotspotDrag is not null)
        {
            EndModel3DHotspotDrag();
            e.Handled = true;
            return;
        }
        var g = _gesture;
        if (g == null) return;
        var sp = PointerOnSurface(e);
        var p = ToSlide(sp);
        // A plain click (no drag, no drill-down) may open text editing instead of changing the
        // selection.
        if (g.Kind == GestureKind.Pending && g.DrillTarget == null && TryBeginTextEditFromClick(g, sp))
        {
            EndGesture(cancel: false);
            e.Handled = true;
            return;
        }
        // A copy-click that never moved becomes a selection toggle, removing an already selected
        // object.
        if (g.Kind == GestureKind.Pending && g.CopyDrag)
        {
            if (g.ClickWasSelected && g.ClickTarget is { } obj) Selection?.Toggle(obj);
        }
        else
        {
            // Without a drag, a pending drill-down target is selected, or clicking one member of a
            // multi-selection narrows the selection to it.
            if (g.Kind == GestureKind.Pending && g.DrillTarget is { } route && Selection != null)
                Selection.Select(route);
            else if (g.Kind == GestureKind.Pending && g.ClickTarget is { } cand && g.ClickWasSelected && Selection is { Count: > 1 })
                Selection.Select(cand);                                                                  // single-select the candidate
        }
        // A flow drag always completes at its drop marker; a move completes only when DoMove found
        // a different container for a single static item.
        if (g.Kind == GestureKind.FlowDrag)
            CompleteFlowDrop(g, p);                                                                 // drop marker was the target
        else if (g.Kind == GestureKind.Move && _drop != null && g.Items.Count == 1)                               // single static child dropped on another container → move into it
            CompleteFlowDrop(g, p);
        // The gesture is closed before text editing resumes so the editor starts from a settled
        // selection.
        EndGesture(cancel: false);
        ResumeTextEditAfterGesture();
        e.Handled = true;
    }

    private void EndGesture(bool cancel)
    {
        var g = _gesture;
        if (g == null) return;
        // The flag stays set for the whole teardown and is reset in finally even if a step throws.
        _endingGesture = true;
        try
        {
            // Copy drags run in a transaction: cancelling rolls the duplicates back and reselects
            // the originals, finishing commits them as one step.
            if (g.CopyTransaction is { } tx)
            {
                g.CopyTransaction = null;
                if (cancel) { tx.Rollback(); Selection?.Set(g.CopySources); }                              // abort: duplicates gone, originals selected
                else tx.Commit();
            }
            else if (cancel && g.Executed && Undo is { CanUndo: true })
                Undo.Undo();                                                        // abort the drag
            Undo?.SealMerge();
            _gesture = null;
            EndInteractionCache();
            // Snap guides, spacing marks, drop target and ghost belong to the gesture and are
            // cleared before the overlay is redrawn.
            _guides = []; _spacings = []; _drop = null; _ghost = null;
            if (_surface.IsMouseCaptured) _surface.ReleaseMouseCapture();
            _overlay.InvalidateVisual();
            UpdateEditButton();
        }
        finally { _endingGesture = false; }
    }

    /// <summary>
    /// Ends any gesture in flight without undoing edits it already applied; does nothing when there
    /// is none.
    /// </summary>
    private void CancelGestureSilently()
    {
        if (_gesture == null) return;
        EndGesture(cancel: false);
    }

    private void SetHover(SceneNode? n)
    {
        // Compared by reference so the overlay is redrawn only when the hovered node actually
        // changes.
        if (ReferenceEquals(n, _hover)) return;
        _hover = n;
        _overlay.InvalidateVisual();
    }

    private void StartDrag(Gesture g)
    {
        if (g.ClickTarget == null || !_nodeMap.TryGetValue(g.ClickTarget, out var primary)) return;
        // Flow-placed objects are reordered, not positioned, so they drag alone without snapping
        // or multi-selection.
        if (primary.Placement == PlacementKind.Flow)
        {
            g.Kind = GestureKind.FlowDrag;
            g.Items = [new GestureItem { Node = primary, Rect0 = primary.Rect }];
            Undo?.SealMerge();
            return;
        }
        // The root node cannot be dragged; the gesture stays Pending.
        if (primary.Placement == PlacementKind.Root) return;
        // Only selected nodes sharing the primary's placement kind and not locked move together.
        var sel = SelectedNodes().Where(n => n.Placement == primary.Placement && !n.Object.Locked).ToList();
        // Descendants of a selected group are dropped, since moving the group already moves them;
        // otherwise they would be offset twice.
        sel = sel.Where(n => !sel.Any(o => !ReferenceEquals(o, n) && o.Object is ContainerObject c && c.SelfAndDescendants().Contains(n.Object))).ToList();   // drop descendants of a selected group
        if (sel.Count == 0) return;
        // Copy-drag needs absolute placement, an undo stack and a duplicate callback; otherwise it
        // falls back to an ordinary move.
        if (g.CopyDrag && primary.Placement == PlacementKind.Absolute && Undo != null && DuplicateInPlace is { } dup)
        {
            g.CopyTransaction = Undo.BeginTransaction("Copy by Drag");
            g.CopySources = [.. sel.Select(n => n.Object)];
            var created = dup([.. sel.Select(n => n.Object)]);
            // Flushing builds scene nodes for the duplicates so they can be looked up in _nodeMap.
            FlushUpdate();
            // The duplicates replace the drag set only if each one has a node and their count
            // equals the originals; otherwise the copy is rolled back and the originals move.
            if (created?.Select(c => _nodeMap.GetValueOrDefault(c)).ToList() is { Count: var n } cn && n == sel.Count && cn.All(x => x != null))
                sel = cn!;
            else { g.CopyTransaction.Rollback(); g.CopyTransaction = null; FlushUpdate(); }
        }
        g.Kind = GestureKind.Move;
        g.Items = sel.Select(n => new GestureItem { Node = n, Rect0 = n.Rect }).ToList();
        // Snapping works on the union of the rotated bounds of all dragged items, not on each
        // item.
        g.Group0 = TransformMath.Union(sel.Select(n => TransformMath.RotatedBounds(n.Rect, n.Rotation)));
        Undo?.SealMerge();
        PrepareSnap(sel.Select(i => i.Object), primary);
    }

    private void PrepareSnap(IEnumerable<SlideObject> moving, SceneNode reference)
    {
        // Every moved object and all its descendants, compared by reference, are excluded from
        // snap targets so nothing snaps to itself.
        var mov = new HashSet<SlideObject>(moving.SelectMany(m => m.SelfAndDescendants()), ReferenceEqualityComparer.Instance);
        _snap.Clear();
        // The threshold is 6 screen pixels expressed in slide units: at Zoom 2 it is 3 units.
        _snap.Threshold = 6 / Zoom;
        _snap.GridSize = GridSize;
        // Grid snapping applies only to absolutely placed objects.
        _snap.SnapToGrid = SnapToGrid && reference.Placement == PlacementKind.Absolute;
        _snap.SnapToObjects = SnapToObjects;
        // Absolute objects snap to the slide edges and editor guides; others snap to the edges of
        // their parent box.
        if (reference.Placement == PlacementKind.Absolute)
            _snap.AddRect(new Rect(0, 0, _slideSize.Width, _slideSize.Height));
        if (reference.Placement == PlacementKind.Absolute) AddGuideSnapLines();             // editor guides
        else _snap.AddRect(reference.ParentBox);                                            // flow/static: the parent box
        foreach (var n in _nodes)
        {
            if (mov.Contains(n.Object) || n.Placement == PlacementKind.Root) continue;      // skip everything of the moved group
            // Candidates come from the reference node's layer or the base layer only.
            if (!ReferenceEquals(n.Layer, reference.Layer) && !n.Layer.IsBase) continue;    // same layer or the base layer only
            _snap.AddObject(TransformMath.RotatedBounds(n.Rect, n.Rotation));
        }
    }

    private void DoMove(Gesture g, Point p)
    {
        // The offset is measured from the drag start, not the previous move, so each move rebuilds
        // positions from Rect0 and rounding never accumulates.
        var dx = p.X - g.StartSlide.X;
        var dy = p.Y - g.StartSlide.Y;
        if ((Mods & ModifierKeys.Shift) != 0)
        {
            // Shift keeps only the larger axis: dx 10, dy 4 moves horizontally only; on a tie dx
            // is zeroed.
            if (Math.Abs(dx) > Math.Abs(dy)) dy = 0; else dx = 0;
        }
        var target = new Rect(g.Group0.X + dx, g.Group0.Y + dy, g.Group0.Width, g.Group0.Height);
        // Alt disables snapping and clears its guides.
        if ((Mods & ModifierKeys.Alt) == 0)
        {
            var snap = _snap.SnapMove(target);
            // The snap shift of the group bounds is added to the offset; a target X of 98 snapped
            // to 100 adds 2 to dx.
            dx += snap.Rect.X - target.X;
            dy += snap.Rect.Y - target.Y;
            _guides = snap.Guides;
            _spacings = snap.Spacings;
        }
        else
        {
            _guides = [];
            _spacings = [];
        }
        var writes = new List<PropertyWrite>();
        var connectorSources = new List<(SlideObject Object, Rect Slide, double Rotation)>();
        foreach (var it in g.Items)
        {
            var r = it.Rect0;
            r.Offset(dx, dy);
            writes.AddRange(PositionWrites(it.Node, r));
            connectorSources.Add((it.Node.Object, r, it.Node.Rotation));
        }
        // Connectors attached to moved objects are updated in the same batch, so position and
        // connector changes form one command.
        writes.AddRange(ConnectorWritesFor(connectorSources));
        Execute(new PropertyBatchCommand("Move", writes), g);
        _drop = null;
        // Re-parenting is only offered for a single statically placed item, and only when the
        // container under the pointer differs from its current parent.
        if (g.Items.Count == 1 && g.Items[0].Node.Placement == PlacementKind.Static)
        {
            var t = FindDropTarget(p, g.Items[0].Node.Object);
            if (t != null && !ReferenceEquals(t.Container, g.Items[0].Node.Parent)) _drop = t;
        }
        _overlay.InvalidateVisual();
    }

    private IEnumerable<PropertyWrite> PositionWrites(SceneNode n, Rect r)
    {
        var o = n.Object;
        // Writes are tagged with the current breakpoint and the object's state.
        var bp = WriteBreakpoint;
        var st = WriteStateFor(o);
        switch (n.Placement)
        {
            // Absolute positions are stored in slide units, rounded to 2 decimals.
            case PlacementKind.Absolute:
                yield return EditorCommands.Write(o, nameof(SlideObject.X), Round(r.X), bp, st);
                yield return EditorCommands.Write(o, nameof(SlideObject.Y), Round(r.Y), bp, st);
                break;
            case PlacementKind.Static:
                var box = n.ParentBox;
                var m = n.Props.Margin;
                // Static positions are stored as a percent of the parent box after removing its
                // origin and the margin: box X 100, width 400, margin 10, rect X 210 gives 25. A
                // zero-size axis writes nothing; other placements write nothing at all.
                if (box.Width > 0) yield return EditorCommands.Write(o, nameof(SlideObject.X), Round((r.X - box.X - m.Left) / box.Width * 100, 3), bp, st);
                if (box.Height > 0) yield return EditorCommands.Write(o, nameof(SlideObject.Y), Round((r.Y - box.Y - m.Top) / box.Height * 100, 3), bp, st);
                break;
        }
    }

    /// <summary>
    /// Turns a sized rect back into the stored size values. A percent-mode axis stays a percent of the
    /// parent box; any other mode is switched to fixed and gets the rect's extent.
    /// </summary>
    private IEnumerable<PropertyWrite> SizeWrites(SceneNode n, Rect r, bool width, bool height)
    {
        var o = n.Object;
        var bp = WriteBreakpoint;
        var st = WriteStateFor(o);
        var box = n.ParentBox;
        // Absolute objects always store plain sizes, whatever their size modes.
        if (n.Placement == PlacementKind.Absolute)
        {
            if (width) yield return EditorCommands.Write(o, nameof(SlideObject.Width), Round(r.Width), bp, st);
            if (height) yield return EditorCommands.Write(o, nameof(SlideObject.Height), Round(r.Height), bp, st);
            yield break;
        }
        if (width)
        {
            // Example: a percent-mode width of 100 in a 400-wide box writes 25; with a zero-width
            // box the axis falls through to fixed mode.
            if (n.Props.WidthMode == SizeMode.Percent && box.Width > 0)
                yield return EditorCommands.Write(o, nameof(SlideObject.Width), Round(r.Width / box.Width * 100, 3), bp, st);
            else
            {
                // The mode is written before the value only when it actually changes.
                if (n.Props.WidthMode != SizeMode.Fixed) yield return EditorCommands.Write(o, nameof(SlideObject.WidthMode), SizeMode.Fixed, bp, st);
                yield return EditorCommands.Write(o, nameof(SlideObject.Width), Round(r.Width), bp, st);
            }
        }
        if (height)
        {
            if (n.Props.HeightMode == SizeMode.Percent && box.Height > 0)
                yield return EditorCommands.Write(o, nameof(SlideObject.Height), Round(r.Height / box.Height * 100, 3), bp, st);
            else
            {
                if (n.Props.HeightMode != SizeMode.Fixed) yield return EditorCommands.Write(o, nameof(SlideObject.HeightMode), SizeMode.Fixed, bp, st);
                yield return EditorCommands.Write(o, nameof(SlideObject.Height), Round(r.Height), bp, st);
            }
        }
    }

    /// <summary>
    /// Math.Round with a digit count rounds midpoints to even.
    /// </summary>
    private static double Round(double v, int digits = 2) => Math.Round(v, digits);
}
