using System.Collections.Specialized;
using System.ComponentModel;
using System.Numerics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// The interactive slide surface: a scrollable, zoomable canvas that displays one slide
/// and routes pointer input to the editing tools.
/// </summary>
public partial class SlideCanvas : Control, IFreeformCanvas, IHotspotCanvas, IAnimationCanvas, IShapeDrawCanvas,
    ITableTarget, ITablePenTarget, ITextEditTarget
{
    /// <summary>
    /// The ACTIVE layer's own background, as one extra rectangle behind the whole surface.
    /// Null for the base layer, or when the active layer has no background.
    /// </summary>
    private Rectangle? LayerBackgroundVisual(Layer? layer, Project project, Size size)
    {
        if (layer is null || layer.IsBase || layer.Background is not { } chain) return null;
        var resolve = AssetPathResolver;
        var brush = chain.ToFillBrush(EffectiveTheme, resolve is null ? null : id =>
        {
            var asset = project.FindAsset(id);
            return asset is null ? null : resolve(asset);
        });
        if (brush is null) return null;
        // The rectangle is created once and reused across calls. It is excluded from hit testing
        // so that clicks reach objects.
        var visual = _set.LayerBackground ??= new Rectangle { IsHitTestVisible = false, Tag = "layerBackground" };
        visual.Fill = brush;
        visual.Width = size.Width;
        visual.Height = size.Height;
        Canvas.SetLeft(visual, 0);
        Canvas.SetTop(visual, 0);
        return visual;
    }

    /// <summary>The mounted layer-background rectangle, or null when none is mounted.</summary>
    public Rectangle? LayerBackgroundElement
    {
        // The rectangle may still exist after it has been removed from the layer, so membership is
        // checked as well.
        get { var v = _set.LayerBackground; return v is null || !_set.Layer.Children.Contains(v) ? null : v; }
    }

    private bool SameChildren(List<FrameworkElement> ordered)
    {
        var children = _set.Layer.Children;
        if (children.Count != ordered.Count) return false;
        // Reference identity, not equality, decides whether the mounted children match.
        for (var i = 0; i < ordered.Count; i++) if (!ReferenceEquals(children[i], ordered[i])) return false;
        return true;
    }

    private void UpdateSurface()
    {
        // The floor of 1 keeps later divisions and sizes positive before the first layout.
        var viewportW = Math.Max(1, _scroll.ActualWidth);
        var viewportH = Math.Max(1, _scroll.ActualHeight);
        // Use the real viewport extent when known (excludes the horizontal scrollbar)
        // so the slide actually centers in the usable area.
        var availW = _scroll.ViewportWidth > 0 ? Math.Min(_scroll.ViewportWidth, viewportW) : viewportW;
        var availH = _scroll.ViewportHeight > 0 ? Math.Min(_scroll.ViewportHeight, viewportH) : viewportH;

        if (IsZoomToFit && _slideSize.Width > 0 && _slideSize.Height > 0)
        {
            // Slide mode fits to the width only, leaving room for the vertical scrollbar.
            var width = Slide?.Mode == SlideLayoutMode.Responsive
                ? availW - SystemParameters.VerticalScrollBarWidth - 64 : availW - 64;
            var fit = Slide?.Mode == SlideLayoutMode.Responsive
                ? width / _slideSize.Width
                : Math.Min(width / _slideSize.Width, (availH - 64) / _slideSize.Height);
            // The fit is limited to 0.1–4.0, while manual zoom allows up to 8.0 in ZoomBy.
            fit = Math.Clamp(fit, 0.1, 4.0);
            // The small threshold avoids setting the same zoom again, which would trigger another
            // layout pass.
            if (Math.Abs(fit - Zoom) > 0.0001) SetCurrentValue(ZoomProperty, fit);
        }

        var z = Zoom;
        _scale.ScaleX = _scale.ScaleY = z;

        var scaledW = _slideSize.Width * z;
        var scaledH = _slideSize.Height * z;
        // The surface is the scaled slide plus padding, but never smaller than the
        // viewport — so when the slide fits, the surface is exactly viewport-sized
        // and the centering works out to pad on every side.
        var surfW = Math.Max(availW, scaledW + 2 * Pad);
        var surfH = Math.Max(availH, scaledH + 2 * Pad);
        _surface.Width = surfW;
        _surface.Height = surfH;

        // Horizontally the slide is centered on the surface. Vertically the offset is the lesser
        // of the surface centering and the viewport centering floored at Pad, which keeps a tall
        // slide at Pad from the top. Rounding keeps the page on whole pixels.
        _origin = new Point(Math.Round((surfW - scaledW) / 2), Math.Round(Math.Min((surfH - scaledH) / 2, Math.Max(Pad, (availH - scaledH) / 2))));
        // Slide mode always pins the page to the top padding instead of centering it vertically.
        if (Slide?.Mode == SlideLayoutMode.Responsive) _origin.Y = Pad;
        Canvas.SetLeft(_content, _origin.X);
        Canvas.SetTop(_content, _origin.Y);
        Canvas.SetLeft(_page, _origin.X);
        Canvas.SetTop(_page, _origin.Y);
        _page.Width = scaledW;
        _page.Height = scaledH;
        _page.Background = Slide is { } s && Project is { } p
            ? SlideRenderer.BackgroundBrush(s, p) : Brushes.White;
        _overlay.Width = surfW;
        _overlay.Height = surfH;
        _overlay.InvalidateVisual();

        UpdateRulers();
        if (_textEditObject is not null) PositionTextEditor();   // the in-place editor tracks its object through pan/zoom
        UpdateChoiceOutline();
        UpdateMarkerLabel();
    }

    private void UpdateRulers()
    {
        _hRuler.Update(_origin.X - _scroll.HorizontalOffset, Zoom, _slideSize.Width);
        _vRuler.Update(_origin.Y - _scroll.VerticalOffset, Zoom, _slideSize.Height);
    }

    private void UpdateRulerSelection()
    {
        var boxes = SelectedNodes().Select(n => TransformMath.RotatedBounds(n.Rect, n.Rotation)).ToList();
        if (boxes.Count == 0)
        {
            _hRuler.SetSelection(double.NaN, double.NaN);
            _vRuler.SetSelection(double.NaN, double.NaN);
            return;
        }
        var united = TransformMath.Union(boxes);
        _hRuler.SetSelection(united.Left, united.Right);
        _vRuler.SetSelection(united.Top, united.Bottom);
    }

    // ---- Zoom API ----

    public void ZoomToFit() => IsZoomToFit = true;

    public void ZoomIn() => ZoomBy(1.25, null);

    public void ZoomOut() => ZoomBy(0.8, null);

    public void SetZoom(double zoom)
    {
        IsZoomToFit = false;
        Zoom = zoom;
    }

    private void ZoomBy(double factor, Point? anchorViewport)
    {
        // Slide point under the cursor (or viewport center) should stay put.
        var anchor = anchorViewport ?? new Point(_scroll.ViewportWidth / 2, _scroll.ViewportHeight / 2);
        var surfacePoint = new Point(anchor.X + _scroll.HorizontalOffset, anchor.Y + _scroll.VerticalOffset);
        var slidePoint = ToSlide(surfacePoint);

        PulseInteractionCache();
        IsZoomToFit = false;
        // Each step multiplies the zoom, so ZoomIn then ZoomOut (1.25 × 0.8) returns exactly to
        // the start, unless a clamp at 0.1 or 8.0 was hit.
        Zoom = Math.Clamp(Zoom * factor, 0.1, 8.0);
        // Layout runs before and after the surface update so the viewport extent and the new
        // surface size are current before the scroll offsets are computed.
        _scroll.UpdateLayout();
        UpdateSurface();
        _scroll.UpdateLayout();

        // The anchor's slide point is mapped back through the new origin and zoom, and the scroll
        // is set so it lands under the same viewport position. Offsets are floored at 0 because
        // negative scroll offsets are not possible.
        var newSurfacePoint = ToSurface(slidePoint);
        _scroll.ScrollToHorizontalOffset(Math.Max(0, newSurfacePoint.X - anchor.X));
        _scroll.ScrollToVerticalOffset(Math.Max(0, newSurfacePoint.Y - anchor.Y));
    }

    private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        if ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == 0) return;
        e.Handled = true;
        // Each wheel notch zooms by 10%, and the inverse factor exactly undoes it.
        ZoomBy(e.Delta > 0 ? 1.1 : 1 / 1.1, e.GetPosition(_scroll));
    }

    // ---- Coordinate mapping ----

    public Point? PointToSlide(Point controlPoint)
    {
        var surface = TranslatePoint(controlPoint, _surface);
        return ToSlide(surface);
    }

    private Point ToSlide(Point surface) =>
        new((surface.X - _origin.X) / Zoom, (surface.Y - _origin.Y) / Zoom);

    private Point ToSurface(Point slide) =>
        new(_origin.X + slide.X * Zoom, _origin.Y + slide.Y * Zoom);

    private Rect ToSurface(Rect r) => new(ToSurface(r.TopLeft), new Size(r.Width * Zoom, r.Height * Zoom));

    public SceneNode? GetNode(SlideObject obj)
    {
        // A queued update or structure change must be realized before the lookup.
        FlushIfPending();
        return _nodeMap.GetValueOrDefault(obj);
    }

    // ---- Hit-testing ----

    /// <summary>Realizes a queued update or structure change.</summary>
    private void FlushIfPending()
    {
        if (_updateQueued || _structureDirty) FlushUpdate();
    }

    private IEnumerable<SceneNode> SelectedNodes()
    {
        if (Selection is null) yield break;
        foreach (var o in Selection.Items)
            if (_nodeMap.TryGetValue(o, out var n)) yield return n;
    }

    /// <summary>Only unlocked, non-root objects on <see cref="EffectiveActiveLayer"/> are
    /// hit-testable and selectable.</summary>
    private bool IsSelectable(SceneNode n) =>
        ReferenceEquals(n.Layer, EffectiveActiveLayer) && !n.Object.Locked && n.Placement != PlacementKind.Root;

    /// <summary>Topmost selectable object under a slide point.</summary>
    public SlideObject? HitTest(Point slidePoint)
    {
        FlushIfPending();
        // Three screen pixels expressed in slide units: at zoom 2 this is 1.5 slide units.
        var hitTolerance = 3.0 / Zoom;

        // Nodes are walked from last to first, so the topmost in paint order wins.
        for (var i = _nodes.Count - 1; i >= 0; i--)
        {
            var n = _nodes[i];
            if (!IsSelectable(n)) continue;
            // A node clipped away at the point is not a target.
            if (n.Clip is not null && (n.VisibleRect.IsEmpty || !n.Clip.Value.Contains(slidePoint))) continue;
            // Lines and connectors grab within a few pixels; other shapes keep the
            // fixed 3-unit tolerance.
            var tol = n.Object is ShapeObject { Shape: ShapeKind.Line or ShapeKind.Arrow or ShapeKind.StraightConnector or ShapeKind.ElbowConnector or ShapeKind.CurvedConnector }
                ? Math.Max(hitTolerance, 6.0 / Zoom) : hitTolerance;
            if (TransformMath.Contains(n.Rect, n.Rotation, slidePoint, tol))
                return n.Object;
        }
        return null;
    }

    // ---- Drag-and-drop authoring gestures ----

    /// <summary>The drag-drop part being dragged and whether it is being resized, or null.</summary>
    public (DragDropAreaEdit.Part Part, bool Resize)? DragDropDragging =>
        _dragDropDrag is { } d ? (d.Part, d.Resize) : null;

    public int? PairingItem => _pairDrag?.Item;

    // ---- Question gestures ----

    /// <summary>Subscribe a question's parts: hotspot questions delegate; drag-drop questions
    /// watch the spec, its items and targets (adds/removes refresh structure).</summary>
    private void SubscribeQuestionParts(QuizQuestionObject q, QuestionSpec spec,
        PropertyChangedEventHandler dirty)
    {
        if (q.QuestionType == QuestionType.Hotspot) { SubscribeHotspotQuestion(spec, dirty); return; }
        if (q.QuestionType != QuestionType.FreeformDragDrop) return;
        On(spec, dirty);
        // Adding or removing items or targets rebuilds structure, not just visuals.
        OnCollection(spec.DragItems, (_, _) => Structure());
        OnCollection(spec.DropTargets, (_, _) => Structure());
        var targetsChanged = new NotifyCollectionChangedEventHandler(
            (_, _) => dirty(spec, new PropertyChangedEventArgs(nameof(DragItem.TargetIds))));
        foreach (var d in spec.DragItems)
        {
            On(d, dirty);
            OnCollection(d.TargetIds, targetsChanged);
        }
        foreach (var t in spec.DropTargets) On(t, dirty);
    }

    /// <summary>The question of the given type whose parts can be edited at a slide point:
    /// the question hit there, else the single selected question. Null when it is locked,
    /// rotated, object-based, or not under the point.</summary>
    private QuizQuestionObject? QuestionPartsAt(Point p, QuestionType type)
    {
        if (Selection is null)
            return null;

        var obj = HitTest(p) as QuizQuestionObject;
        if (obj is null
            && Selection is { Count: 1 } selection
            && selection.Primary as QuizQuestionObject is { } selectedQuestion)
            obj = selectedQuestion;
        if (obj is not { } q)
            return null;

        if (q.QuestionType != type || q.Spec is null || q.Locked ||
            q.Rotation != 0 ||
            FreeformQuestion.IsObjectDragDrop(q) ||
            FreeformQuestion.IsObjectHotspot(q)) return null;
        // A question that is not selected only qualifies when a click would target it directly
        // rather than its enclosing group.
        if (!Selection.Contains(q) && !ReferenceEquals(GroupAwareTarget(q).Item1, q)) return null;
        // Only normally placed nodes qualify, and the point must lie inside the question's own
        // rectangle.
        return _nodeMap.TryGetValue(q, out var n) && n.Placement is PlacementKind.Normal && n.Rect.Contains(p) ? q : null;
    }

    /// <summary>A slide point in the question's drag-drop area units, with the area scale.</summary>
    private (double X, double Y, double Scale)? DragDropAreaPoint(QuizQuestionObject q, Point p)
    {
        if (!_nodeMap.TryGetValue(q, out var node)) return null;
        var area = DragDropVisual.Area(q, node.Rect.Width, EffectiveTheme);
        var scale = DragDropAreaEdit.Scale(q.Spec, node.Rect.Width);
        // Example: with the node at x=100, area.X=20 and scale 2, slide x=140 maps to area x=10.
        return ((p.X - node.Rect.X - area.X) / scale, (p.Y - node.Rect.Y - area.Y) / scale, scale);
    }

    private DragDropAreaEdit.Hit? DragDropHit(QuizQuestionObject q, Point p)
    {
        if (DragDropAreaPoint(q, p) is not var (x, y, scale)) return null;
        // Six screen pixels of tolerance, converted to area units.
        return DragDropAreaEdit.HitTest(q.Spec, x, y, 6 / (scale * Zoom));
    }

    /// <summary>The drag item whose pairing badge is under a surface point, or null.</summary>
    private int? BadgeAt(QuizQuestionObject q, Point screen)
    {
        // Items are walked from last to first so that where badges overlap, the later item wins.
        for (var i = q.Spec.DragItems.Count - 1; i >= 0; i--)
        {
            var part = new DragDropAreaEdit.Part(DragDropAreaEdit.PartKind.Item, i);
            // The badge is tested on screen: its 9-unit radius scales with zoom, plus a fixed 2
            // pixels of slack; at zoom 2 the grab radius is 20 pixels.
            if (DragDropPartRect(q, part) is not { } rect) continue;
            if ((ToSurface(DragDropVisual.BadgeCenter(rect)) - screen).Length <= 9 * Zoom + 2)
                return i;
        }
        return null;
    }

    /// <summary>The spec model behind a part — item or target by index.</summary>
    private static object? PartModel(QuestionSpec s, DragDropAreaEdit.Part part) => part.Kind switch
    {
        DragDropAreaEdit.PartKind.Item when part.Index < s.DragItems.Count => s.DragItems[part.Index],
        DragDropAreaEdit.PartKind.Target when part.Index < s.DropTargets.Count => s.DropTargets[part.Index],
        _ => null,
    };

    private static DragDropAreaEdit.Part? PartOf(QuestionSpec s, object? model) => model switch
    {
        DragItem d when s.DragItems.IndexOf(d) is var i and >= 0 => new(DragDropAreaEdit.PartKind.Item, i),
        NortaRo.Core.Model.DropTarget t when s.DropTargets.IndexOf(t) is var i and >= 0 => new(DragDropAreaEdit.PartKind.Target, i),
        _ => null,
    };

    private void SelectQuestionPart(QuizQuestionObject q, object? part)
    {
        // The question is reselected alone unless it is already the sole selection, so that the
        // sub-item applies to it.
        if (!(Selection?.Contains(q) ?? false) || Selection.Count != 1) Selection!.Select(q);
        Selection.SelectSubItem(part);
    }

    private bool TryDragDropPartMouseDown(Point screen, Point p, MouseButtonEventArgs e)
    {
        if (e.ChangedButton != MouseButton.Left || HitHandle(screen) != HandleKind.None) return false;
        if (TryHotspotQuestionMouseDown(screen, p, e)) return true;
        if (QuestionPartsAt(p, QuestionType.FreeformDragDrop) is not { } q) return false;
        var mods = Mods & (ModifierKeys.Control | ModifierKeys.Shift);
        // A pairing grab on the item's badge drags a line instead of the item.
        if ((mods & ModifierKeys.Shift) == 0 && BadgeAt(q, screen) is { } badgeItem)
        {
            e.Handled = true;
            SelectQuestionPart(q, q.Spec.DragItems[badgeItem]);     // the badge belongs to its item
            _pairDrag = new PairDrag { Question = q, Item = badgeItem, At = p };
            _surface.CaptureMouse();
            _overlay.InvalidateVisual();
            return true;
        }
        // Part drags start only with no Control or Shift held.
        if (mods is ModifierKeys.None && DragDropHit(q, p) is { } hit)
        {
            e.Handled = true;
            SelectQuestionPart(q, PartModel(q.Spec, hit.Part));
            BeginDragDropPartDrag(q, hit.Part, hit.Grip, p);
            return true;
        }
        return false;
    }

    private void BeginDragDropPartDrag(QuizQuestionObject q, DragDropAreaEdit.Part part, bool resize, Point startSlide)
    {
        // Sealing first keeps this drag's moves from merging into the previous undo step.
        Undo?.SealMerge();
        _dragDropDrag = new DragDropPartDrag
        {
            Question = q, Part = part, Resize = resize, StartSlide = startSlide,
            Start = DragDropAreaEdit.BoxOf(q.Spec, part)!.Value,
        };
        _surface.CaptureMouse();
        _overlay.InvalidateVisual();
    }

    private bool DragDropPartMove(Point p)
    {
        if (HotspotQuestionMove(p)) return true;
        if (_pairDrag is { } pair)                              // rubber-band line to the dragged item
        {
            pair.At = p;
            _surface.Cursor = System.Windows.Input.Cursors.Hand;
            _overlay.InvalidateVisual();
            return true;
        }
        // When the question's node is gone mid-drag, the move is still reported as handled so that
        // other tools do not act on it.
        if (_dragDropDrag is not { } drag || !_nodeMap.TryGetValue(drag.Question, out var node)) return _dragDropDrag is not null;
        var scale = DragDropAreaEdit.Scale(drag.Question.Spec, node.Rect.Width);
        // The offset is always measured from the drag start against the box saved at the start, so
        // each command recomputes from Start rather than adding deltas; rounding does not drift.
        var dx = (p.X - drag.StartSlide.X) / scale;            // cursor travel in area units
        var dy = (p.Y - drag.StartSlide.Y) / scale;
        var cmd = drag.Resize ? DragDropAreaEdit.Resize(drag.Question.Spec, drag.Part, drag.Start, dx, dy)
                              : DragDropAreaEdit.Move(drag.Question.Spec, drag.Part, drag.Start, dx, dy);
        if (cmd is not null) Execute(cmd);
        _overlay.InvalidateVisual();
        return true;
    }

    private bool DragDropPartEnd()
    {
        if (HotspotQuestionEnd()) return true;
        if (_pairDrag is { } pair)                              // release on a target (or empty: unpair)
        {
            _pairDrag = null;
            _surface.ReleaseMouseCapture();
            if (PairTargetAt(pair.Question, pair.At) is { } targetIndex)
            {
                var spec = pair.Question.Spec;
                var cmd = DragDropAreaEdit.SetPair(spec.DragItems[pair.Item],
                    targetIndex >= 0 ? spec.DropTargets[targetIndex].Id : null,
                    add: (Mods & ModifierKeys.Control) != 0);
                // Sealing on both sides makes the pairing its own undo step, separate from any
                // neighbouring edits.
                if (cmd is not null) { Undo?.SealMerge(); Execute(cmd); Undo?.SealMerge(); }
            }
            _overlay.InvalidateVisual();
            return true;
        }
        if (_dragDropDrag is null) return false;
        _dragDropDrag = null;
        _surface.ReleaseMouseCapture();
        // Sealing ends the merged run of move or resize commands, so the whole drag undoes as one
        // step.
        Undo?.SealMerge();
        _overlay.InvalidateVisual();
        return true;
    }

    /// <summary>The drop target under a slide point for pairing (topmost first), -1 over
    /// the empty area (unpair), or null outside the area.</summary>
    private int? PairTargetAt(QuizQuestionObject q, Point p)
    {
        if (DragDropAreaPoint(q, p) is not var (x, y, _)) return null;
        // Targets are walked from last to first so that the topmost of overlapping targets wins.
        for (var i = q.Spec.DropTargets.Count - 1; i >= 0; i--)
        {
            var r = DragDropAreaEdit.BoxOf(q.Spec, new(DragDropAreaEdit.PartKind.Target, i));
            if (r is { } rr && rr.Contains(x, y)) return i;
        }
        // Empty area = unpair.
        if (x >= 0 && y >= 0 && x <= q.Spec.AreaWidth && y <= q.Spec.AreaHeight) return -1;
        return null;
    }

    private bool DragDropPartHoverCursor(Point screen, Point p)
    {
        if (HitHandle(screen) != HandleKind.None) return false;
        if (HotspotQuestionHoverCursor(p)) return true;
        if (QuestionPartsAt(p, QuestionType.FreeformDragDrop) is not { } q) return false;
        if (BadgeAt(q, screen) is not null)
        {
            _surface.Cursor = System.Windows.Input.Cursors.Hand;
            return true;
        }
        if (DragDropHit(q, p) is not { } hit) return false;
        _surface.Cursor = hit.Grip ? System.Windows.Input.Cursors.SizeNWSE : System.Windows.Input.Cursors.SizeAll;
        return true;
    }
}
