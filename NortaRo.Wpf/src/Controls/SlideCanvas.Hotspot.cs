using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;
using NortaRo.Wpf.Rendering;

namespace NortaRo.Wpf.Controls;

/// <summary>Hotspot editing on the canvas: drawing a freeform hotspot outline
/// point by point, editing the points of a selected freeform hotspot, and
/// drawing, moving and resizing the areas of a hotspot question on its picture.</summary>
public partial class SlideCanvas
{
    // --- Freeform hotspot drawing ---------------------------------------

    private bool HotspotKeyDown(Key key)
    {
        if (!_hotspotDrawMode) return false;
        switch (key)
        {
            // Close the shape (at least a triangle needed); done.
            case Key.Enter:
                FinishHotspot();
                return true;
            case Key.Back: // drop the last point
                // The key is handled even when the list is empty, so Backspace never reaches other
                // canvas handlers while drawing.
                if (_hotspotPoints is { Count: > 0 } pts) pts.RemoveAt(pts.Count - 1);
                _overlay.InvalidateVisual();
                return true;
            case Key.Escape:                       // leave draw mode, keep area tool
                HotspotDrawMode = false;
                return true;
        }
        return false;
    }

    /// <summary>Ends the outline being drawn, if it has enough points.</summary>
    public void FinishHotspot()
    {
        // Fewer than three points leaves draw mode on, so Enter is ignored until a triangle
        // exists. A copy of the list is handed out, so later edits to _hotspotPoints don't reach
        // the handler.
        if (_hotspotPoints is not { Count: >= 3 } pts) return;
        HotspotDrawMode = false;
        FreeformHotspotDrawn?.Invoke(this, pts.ToList());
    }

    /// <summary>The in-progress outline (points + rubber band), in surface pixels.</summary>
    private void DrawHotspotDraft(DrawingContext dc, Brush accent)
    {
        if (!_hotspotDrawMode || _hotspotPoints is not { Count: > 0 } scenePts) return;
        var surface = scenePts.Select(ToSurface).ToList();
        var geom = new StreamGeometry();
        using (var c = geom.Open())
        {
            c.BeginFigure(surface[0], isFilled: true, isClosed: false);
            // The figure is left open here because the closing edge is only implied by the close
            // marker.
            if (surface.Count > 1) c.PolyLineTo(surface.Skip(1).ToList(), true, true);
        }
        geom.Freeze();
        var fill = new SolidColorBrush(Color.FromArgb(40, 0x22, 0xC5, 0x5E));
        fill.Freeze();
        dc.DrawGeometry(fill, new Pen(accent, 1.5) { LineJoin = PenLineJoin.Round }, geom);
        if (_hotspotCursor is { } cursor)
        {
            // rubber band — dropped while a traced stroke follows the mouse
            if (!_hotspotTracing)
                dc.DrawLine(new Pen(accent, 1) { DashStyle = DashStyles.Dash },
                    surface[^1], ToSurface(cursor));
        }
        // close marker: the first point, filled once the cursor could close the shape
        bool near = surface.Count >= 3 && _hotspotCursor is { } at
                    && (ToSurface(at) - surface[0]).Length <= 8;
        dc.DrawEllipse(near ? accent : Brushes.White, new Pen(accent, 1.5), surface[0], 4.5, 4.5);
    }

    // --- Freeform hotspot points (the question part, in edit mode) -------

    /// <summary>The selected freeform hotspot whose polygon can be edited:
    /// one object, not locked, not drawn on the layout, not drawing.</summary>
    private HotspotObject? EditableFreeformHotspot()
    {
        // At least three points are required, which also lets DrawHotspotPoints index pts[0]
        // safely.
        if (_hotspotDrawMode || Selection is not { Count: 1 } sel
            || sel.Primary is not HotspotObject h
            || h.Polygon is not { Count: >= 3 } || sel.Primary.Locked) return null;
        // Only hotspots placed on the slide are editable. Ones fixed on the layout are drawn
        // elsewhere and can't have their points moved here.
        return _nodeMap.TryGetValue(h, out var node)
               && node.Placement == PlacementKind.Root ? h : null;
    }

    /// <summary>The polygon's handles as screen-space points (scaled + rotated
    /// with the object, like the outline they draw).</summary>
    private List<(double X, double Y)> HotspotScreenPoints(HotspotObject h) =>
        HotspotPointEdit.SlidePoints(HotspotPointEdit.Frame.Of(h), h.Polygon!)
            .Select(p => ToSurface(new Point(p.X, p.Y)))
            .Select(s => (s.X, s.Y))
            .ToList();

    /// <summary>A click on a freeform hotspot's handle (start the move), a
    /// Ctrl-click on its outline (insert a point there) or a Ctrl-click on a
    /// handle (its removal).</summary>
    private bool TryHotspotPointMouseDown(Point screen, Point p, MouseButtonEventArgs e)
    {
        if (e.ChangedButton != MouseButton.Left || EditableFreeformHotspot() is not { } h) return false;
        var pts = HotspotScreenPoints(h);
        bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
        // A handle hit wins over an edge hit, so Ctrl-click on a vertex removes it instead of
        // inserting a point beside it.
        if (HotspotPointEdit.HitPoint(pts, (screen.X, screen.Y), HotspotPointHit) is int index)
        {
            e.Handled = true;
            if (ctrl) RemoveHotspotPoint(h, index);
            else BeginHotspotPointDrag(h, index);
            return true;
        }
        if (ctrl && HotspotPointEdit.HitEdge(pts, (screen.X, screen.Y), HotspotPointHit) is var (at, tx, ty))
        {
            e.Handled = true;
            // The insert and the drag that follows make one undo step.
            if (InsertHotspotPoint(h, at, ToSlide(new Point(tx, ty))))
                BeginHotspotPointDrag(h, at, sealFirst: false);
            return true;
        }
        return false;
    }

    private void BeginHotspotPointDrag(HotspotObject h, int index, bool sealFirst = true)
    {
        // Sealing before a new drag starts keeps its moves from merging into whatever undo step
        // came before.
        if (sealFirst) Undo?.SealMerge();
        var frame = HotspotPointEdit.Frame.Of(h);
        _hotspotPointDrag = new HotspotPointDrag
        {
            Hotspot = h,
            Start = frame,
            StartLocal = HotspotPointEdit.LocalPoints(frame, h.Polygon!),
            Index = index,
        };
        _surface.CaptureMouse();
    }

    private bool HotspotPointDragMove(Point p)
    {
        if (_hotspotPointDrag is not { } d) return false;
        if (HotspotPointEdit.MovePoint(d.Hotspot, d.Start, d.StartLocal, d.Index, (p.X, p.Y))
            is { } cmd) Execute(cmd);
        _overlay.InvalidateVisual();
        return true;
    }

    private bool HotspotPointDragEnd()
    {
        if (_hotspotPointDrag is null) return false;
        _hotspotPointDrag = null;
        _surface.ReleaseMouseCapture();
        Undo?.SealMerge();                    // a whole drag = one undo step
        _overlay.InvalidateVisual();
        return true;
    }

    private bool HotspotPointHoverCursor(Point screen)
    {
        if (EditableFreeformHotspot() is not { } h) return false;
        var pts = HotspotScreenPoints(h);
        bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
        if (HotspotPointEdit.HitPoint(pts, (screen.X, screen.Y), HotspotPointHit) is not null)
        {
            // The cursor shows what a click would do: No means remove, SizeAll means move. This
            // mirrors TryHotspotPointMouseDown.
            _surface.Cursor = ctrl ? Cursors.No : Cursors.SizeAll;
            return true;
        }
        if (ctrl && HotspotPointEdit.HitEdge(pts, (screen.X, screen.Y), HotspotPointHit) is not null)
        {
            _surface.Cursor = Cursors.Cross;
            return true;
        }
        return false;
    }

    /// <summary>Moves one point of a freeform hotspot as one undo step.
    /// Returns false when there is no polygon or no move results.</summary>
    public bool MoveHotspotPoint(HotspotObject h, int index, Point to)
    {
        if (h.Polygon is not { } pts) return false;
        var frame = HotspotPointEdit.Frame.Of(h);
        var cmd = HotspotPointEdit.MovePoint(h, frame, HotspotPointEdit.LocalPoints(frame, pts),
            index, (to.X, to.Y));
        if (cmd is null) return false;
        // Sealing on both sides keeps a single move from merging with earlier or later edits.
        Undo?.SealMerge();
        Execute(cmd);
        Undo?.SealMerge();
        return true;
    }

    /// <summary>Inserts a point at <paramref name="insertAt"/>, placed at the
    /// slide point <paramref name="at"/>; false when no point can go there.</summary>
    public bool InsertHotspotPoint(HotspotObject h, int insertAt, Point at)
    {
        var cmd = HotspotPointEdit.InsertPoint(h, insertAt, (at.X, at.Y));
        if (cmd is null) return false;
        Undo?.SealMerge();
        Execute(cmd);
        _overlay.InvalidateVisual();
        return true;
    }

    /// <summary>Removes a point (ctrl-click on a handle); false when the
    /// point can't be removed.</summary>
    public bool RemoveHotspotPoint(HotspotObject h, int index)
    {
        var cmd = HotspotPointEdit.RemovePoint(h, index);
        if (cmd is null) return false;
        Undo?.SealMerge();
        Execute(cmd);
        Undo?.SealMerge();
        _overlay.InvalidateVisual();
        return true;
    }

    /// <summary>A freeform polygon's handles, over the overlay.</summary>
    private void DrawHotspotPoints(DrawingContext dc, Brush accent)
    {
        if (EditableFreeformHotspot() is not { } h) return;
        var pts = HotspotScreenPoints(h).Select(p => new Point(p.X, p.Y)).ToList();
        var geom = new StreamGeometry();
        using (var c = geom.Open())
        {
            c.BeginFigure(pts[0], isFilled: false, isClosed: true);
            c.PolyLineTo(pts.Skip(1).ToList(), true, true);
        }
        geom.Freeze();
        dc.DrawGeometry(null, new Pen(accent, 1) { DashStyle = DashStyles.Dash }, geom);
        var handle = new Pen(accent, 1.25);
        foreach (var p in pts)
            dc.DrawRectangle(Brushes.White, handle,
                new Rect(p.X - 3.5, p.Y - 3.5, 7, 7));
    }

    // --- Question hotspot editor (area + picture, this editor only) -------

    /// <summary>The area drag in progress: the area's index and whether it
    /// resizes; null otherwise.</summary>
    public (int Index, bool Resize)? HotspotAreaDragging => _hotspotAreaDrag is { } d
        ? (d.Index, d.Resize) : null;

    /// <summary>Subscribes a question's spec for the editor's dirty flag and
    /// repaints: attributes on the spec and its regions, and structure
    /// recomputation when the region list changes.</summary>
    private void SubscribeHotspotQuestion(QuestionSpec spec, PropertyChangedEventHandler dirty)
    {
        On(spec, dirty);
        OnCollection(spec.Regions, (_, _) => Structure());
        // Regions added later are not subscribed here. Structure() runs on collection changes and
        // is expected to handle them.
        foreach (var r in spec.Regions) On(r, dirty);
    }

    /// <summary>The question's picture on the slide (frame + offset), or null.</summary>
    public Rect? HotspotPictureRect(QuizQuestionObject q)
    {
        if (!_nodeMap.TryGetValue(q, out var node)) return null;
        var image = HotspotVisual.Picture(q, node.Rect.Width,
            HotspotVisual.PictureSize(q, Project), EffectiveTheme);
        image.Offset(node.Rect.X, node.Rect.Y);
        return image;
    }

    /// <summary>One area of the question, on the slide (null when the picture
    /// is not up).</summary>
    public Rect? HotspotAreaRect(QuizQuestionObject q, int index)
    {
        if (HotspotPictureRect(q) is not { } image || q.Spec is not { } spec
            || index < 0 || index >= spec.Regions.Count) return null;
        var r = spec.Regions[index];
        return new Rect(image.X + r.X * image.Width, image.Y + r.Y * image.Height,
            r.Width * image.Width, r.Height * image.Height);
    }

    private (double X, double Y)? HotspotFraction(QuizQuestionObject q, Point p)
    {
        var image = HotspotPictureRect(q);
        return image is not { Width: > 0, Height: > 0 }
            ? default((double, double)?)
            : ((p.X - image.Value.X) / image.Value.Width, (p.Y - image.Value.Y) / image.Value.Height);
    }

    /// <summary>The area under a slide point, and whether its grip was hit;
    /// null when there is none.</summary>
    private HotspotAreaEdit.Hit? HotspotAreaAt(QuizQuestionObject q, Point p) =>
        HotspotPictureRect(q) is { Width: > 0, Height: > 0 } image
        && HotspotFraction(q, p) is { } n
            ? HotspotAreaEdit.HitTest(q.Spec!, n.X, n.Y, 6 / Zoom / image.Width,
                6 / Zoom / image.Height)
            : default;

    /// <summary>Without modifiers, grabs the area under the point (move, or
    /// resize by its grip); on the selected question's picture, starts a new
    /// area — Alt traces a freeform one. Ctrl leaves the click alone.</summary>
    private bool TryHotspotQuestionMouseDown(Point screen, Point p, MouseButtonEventArgs e)
    {
        if (QuestionPartsAt(p, QuestionType.Hotspot) is not { } q
            || HotspotFraction(q, p) is not var (fx, fy)) return false;
        var spec = q.Spec!;
        // Alt is masked out here, so Alt only picks trace over box for a new area and never blocks
        // grabbing an existing one.
        var mods = Mods & (ModifierKeys.Shift | ModifierKeys.Control);
        if ((mods & ModifierKeys.Control) != 0) return false;
        // Existing areas can be grabbed on any hotspot question under the point. Starting a new
        // area needs the question to be the only selection and the click to be inside the picture
        // (0..1).
        if (mods == ModifierKeys.None &&
            HotspotAreaAt(q, p) is { } hit)
        {
            e.Handled = true;
            SelectQuestionPart(q, spec.Regions[hit.Index]);
            Undo?.SealMerge();
            _hotspotAreaDrag = new HotspotAreaDrag
            {
                Question = q,
                Index = hit.Index,
                Resize = hit.Grip,
                Start = HotspotAreaEdit.BoxOf(spec.Regions[hit.Index]),
                StartFraction = (fx, fy),
                At = (fx, fy),
            };
            _surface.CaptureMouse();
            _overlay.InvalidateVisual();
            return true;
        }
        if (Selection is not { Count: 1 } sel || !ReferenceEquals(Selection.Primary, q)
            || fx is < 0 or > 1 || fy is < 0 or > 1) return false;
        e.Handled = true;
        // Clearing the sub-item means no earlier area stays selected while a new one is being
        // drawn.
        Selection.SelectSubItem(null);
        _hotspotAreaDrag = new HotspotAreaDrag
        {
            Question = q,
            Index = -1,
            Resize = false,
            Start = default,
            StartFraction = (fx, fy),
            At = (fx, fy),
            Trace = ((Mods & ModifierKeys.Alt) != 0) ? [(fx, fy)] : null,
        };
        _surface.CaptureMouse();
        _overlay.InvalidateVisual();
        return true;
    }

    private bool HotspotQuestionMove(Point p)
    {
        if (_hotspotAreaDrag is not { } d) return false;
        // Once the picture has no size, the last good position is kept. The drag and its capture
        // stay live, so releasing the button still ends it cleanly.
        if (HotspotFraction(d.Question, p) is not { } f) return true;   // off the slide, the drag holds still
        d.At = f;
        // Trace points are clamped into the picture, but At is not, so a box may be dragged past
        // the edge and left for Add to handle.
        d.Trace?.Add((Math.Clamp(f.X, 0, 1), Math.Clamp(f.Y, 0, 1)));
        if (d.Index >= 0)
        {
            var region = d.Question.Spec!.Regions[d.Index];
            // Deltas are always taken from the starting fraction against the saved Start box,
            // never step by step. This way rounding or clamping can't build up over a long drag.
            double dx = f.X - d.StartFraction.X, dy = f.Y - d.StartFraction.Y;
            var cmd = d.Resize
                ? HotspotAreaEdit.Resize(region, d.Start, dx, dy,
                    MinFraction(d.Question).X, MinFraction(d.Question).Y)
                : HotspotAreaEdit.Move(region, d.Start, dx, dy);
            if (cmd is not null) Execute(cmd);
        }
        _overlay.InvalidateVisual();
        return true;
    }

    /// <summary>The smallest area fraction: six screen pixels across.</summary>
    private (double X, double Y) MinFraction(QuizQuestionObject q) =>
        HotspotPictureRect(q) is { Width: > 0, Height: > 0 } image
            ? (6 / Zoom / image.Width, 6 / Zoom / image.Height)
            : (0.01, 0.01);

    private bool HotspotQuestionEnd()
    {
        if (_hotspotAreaDrag is not { } d) return false;
        _hotspotAreaDrag = null;
        _surface.ReleaseMouseCapture();
        // Index -1 marks a new area that exists only as a draft until release. Only here is an add
        // command executed, so a click with no movement can be turned down by Add or AddFreeform.
        if (d.Index < 0)
        {
            var spec = d.Question.Spec!;
            var min = MinFraction(d.Question);
            if (d.Trace is { } trace)
            {
                // A freeform stroke.
                var image = HotspotPictureRect(d.Question) ?? new Rect();
                if (HotspotAreaEdit.AddFreeform(spec, trace,
                        image.Width * Zoom, image.Height * Zoom, min.X, min.Y) is { } freeform)
                {
                    Undo?.SealMerge();
                    Execute(freeform);
                    // The newly added area is the last region, so selecting index ^1 selects it.
                    Selection?.SelectSubItem(spec.Regions[^1]);
                }
            }
            else
            {
                var shape = (Mods & ModifierKeys.Shift) != 0 ? HotspotShape.Ellipse : HotspotShape.Rectangle;
                if (HotspotAreaEdit.Add(spec, d.StartFraction, d.At, shape, min.X, min.Y) is { } cmd)
                {
                    Undo?.SealMerge();
                    Execute(cmd);
                    Selection?.SelectSubItem(spec.Regions[^1]);
                }
            }
        }
        // The drag runs Execute on every mouse move. Sealing here folds all of those into one undo
        // step, and so does sealing on mouse-down at line 309.
        Undo?.SealMerge();                  // a whole drag = one undo step
        _overlay.InvalidateVisual();
        return true;
    }

    private bool HotspotQuestionHoverCursor(Point p)
    {
        if (QuestionPartsAt(p, QuestionType.Hotspot) is not { } q) return false;
        if (HotspotAreaAt(q, p) is { } hit)
        {
            _surface.Cursor = hit.Grip ? Cursors.SizeNWSE : Cursors.SizeAll;
            return true;
        }
        if (Selection is { Count: 1 } sel && ReferenceEquals(Selection.Primary, q)
            && HotspotFraction(q, p) is var (fx, fy) && fx is >= 0 and <= 1 && fy is >= 0 and <= 1)
        {
            _surface.Cursor = (Mods & ModifierKeys.Alt) != 0 ? Cursors.Pen : Cursors.Cross;
            return true;
        }
        return false;
    }

    private bool NudgeHotspotArea(QuizQuestionObject q, HotspotRegion region, double dx, double dy)
    {
        if (HotspotPictureRect(q) is not { Width: > 0, Height: > 0 } image) return false;
        // The nudge is in slide units, turned into picture fractions. For example, 1 unit on a
        // 200-wide picture moves by 0.005.
        var cmd = HotspotAreaEdit.Move(region, HotspotAreaEdit.BoxOf(region),
            dx / image.Width, dy / image.Height);
        if (cmd is not null) Execute(cmd);
        _overlay.InvalidateVisual();
        return true;
    }
}
