/*
 * Previews the box of a Shapes-tab drag and lets a single selected, unlocked root shape be edited
 * by dragging its adjust handles or, for connectors, its endpoints. A mouse-down within 8 surface
 * pixels of a handle records a ShapeDrag and captures the mouse. Each move then executes a command
 * and redraws the overlay. Releasing the drag frees the capture and seals the undo merge, so the
 * whole gesture becomes one undo step. Hit-testing, hover cursors and the overlay all place
 * handles from the scene node's rendered rect.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Shapes;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;
using WpfColor = System.Windows.Media.Color;
using WpfPoint = System.Windows.Point;

namespace NortaRo.Wpf.Controls;

public partial class SlideCanvas : Control, IFreeformCanvas, IHotspotCanvas, IAnimationCanvas, IShapeDrawCanvas,
                                 ITableTarget, ITablePenTarget, ITextEditTarget
{
    /// <summary>
    /// Returns true only when the key was consumed (Esc), so modifier keys still reach other
    /// handlers after the preview is refreshed.
    /// </summary>
    private bool ShapeDrawKeyDown(Key key)
    {
        if (_shapeDrawTool is null) return false;
        // Esc returns to Select.
        if (key == Key.Escape) { ShapeDrawTool = null; return true; }
        // A modifier changes the constrained box without any mouse move, so the guides are
        // recomputed and the overlay redrawn here rather than on the next move.
        if (key is Key.LeftCtrl or Key.RightCtrl or Key.LeftShift or Key.RightShift or Key.LeftAlt or Key.RightAlt)
        {
            if (_shapeDrawStart is { } a && _shapeDrawPointer is { } m)
                _guides = DrawnBox(a, m).Guides;                 // Ctrl/Shift move the far corner
            _overlay.InvalidateVisual();
        }
        return false;
    }

    /// <summary>The proposed box for a Shapes-tab drag from <c>start</c> to the snapped
    /// pointer: <see cref="ModifierKeys.Shift"/> constrains the far corner (45° for lines,
    /// a square otherwise), <see cref="ModifierKeys.Control"/> draws from the centre.</summary>
    private (Rect Box, WpfPoint Start, WpfPoint End, IReadOnlyList<SnapGuide> Guides) DrawnBox(
        WpfPoint start, WpfPoint pointer)
    {
        var mods = Mods;
        // The far corner is snapped first; the Shift constraint below then works on the snapped
        // point.
        var (end, guides) = SnapDrawPoint(pointer, start);
        var line = _shapeDrawTool?.Line ?? false;
        if ((mods & ModifierKeys.Shift) != 0)
        {
            var snapped = end;                                   // remember the snap for constraint
            if (line) end = ConstrainTo45(start, end);
            else
            {
                // Square case, worked: start (10,10), snapped end (40,25) gives side 30 and end
                // (40,40); end (0,25) gives side 15 and end (-5,25), keeping the drag's direction
                // on each axis.
                var side = Math.Max(Math.Abs(end.X - start.X), Math.Abs(end.Y - start.Y));
                end = new(start.X + (end.X >= start.X ? side : -side), start.Y + (end.Y >= start.Y ? side : -side));
            }
            // Drop the guides the constraint moved off: the survivors are the lines the
            // constrained end actually sits on.
            guides = guides
                .Where(g => Math.Abs((g.Vertical ? end.X : end.Y) - (g.Vertical ? snapped.X : snapped.Y)) < 0.01)
                .ToList();
        }
        // Runs after the Shift constraint, so a square stays square: start (10,10), end (40,40)
        // becomes start (-20,-20), a 60×60 box centred on the original press point.
        if ((mods & ModifierKeys.Control) != 0) start = new(2 * start.X - end.X, 2 * start.Y - end.Y);
        return (new Rect(start, end), start, end, guides);
    }

    /// <summary>
    /// Draws in surface coordinates, converting slide points with ToSurface; nothing is drawn until
    /// a start and a pointer both exist.
    /// </summary>
    private void DrawShapeDraft(DrawingContext dc, Brush accent)
    {
        if (_shapeDrawTool is not { } tool || _shapeDrawStart is not { } start
            || _shapeDrawPointer is not { } pointer) return;
        var (box, a, b, _) = DrawnBox(start, pointer);
        var line = new Pen(accent, 1.5) { LineJoin = PenLineJoin.Round };
        // Line tools with no shape kind, or a plain Line/Arrow kind, preview as a straight segment
        // between the constrained endpoints rather than a box.
        if (tool.Line && tool.Kind is null or ShapeKind.Line or ShapeKind.Arrow)
        {
            dc.DrawLine(line, ToSurface(a), ToSurface(b));
            return;
        }
        var box1 = new Rect(ToSurface(box.TopLeft), ToSurface(box.BottomRight));
        // The 1-pixel minimum keeps a zero-size box from having its outline built; such boxes fall
        // through to the bare rectangle.
        if (tool.Kind is { } kind && box1.Width >= 1 && box1.Height >= 1)
        {
            var ghost = new ShapeObject { Shape = kind };
            ghost.Width = box.Width; ghost.Height = box.Height;
            // Rect always normalises the box, so for line tools the flips carry the drag
            // direction: dragging left or up mirrors the outline.
            ghost.FlipH = tool.Line && b.X < a.X; ghost.FlipV = tool.Line && b.Y < a.Y;
            try
            {
                // The outline is built at the box's slide size, then transformed in order: flip
                // about the box centre in slide units, scale by Zoom, translate to the surface
                // top-left. The flip must come before the zoom because its centre is given in
                // unscaled units.
                var geo = Geometry.Parse("F1 " + ShapeOutlines.Of(ghost, box.Width, box.Height).D).Clone();
                var flip = new TransformGroup();
                if (ghost.FlipH || ghost.FlipV)
                    flip.Children.Add(new ScaleTransform(ghost.FlipH ? -1 : 1, ghost.FlipV ? -1 : 1,
                        box.Width / 2, box.Height / 2));
                flip.Children.Add(new ScaleTransform(Zoom, Zoom));
                flip.Children.Add(new TranslateTransform(box1.X, box1.Y));
                geo.Transform = flip;
                dc.DrawGeometry(null, line, geo);
                // Non-line tools also get a dashed bounding box around the outline.
                if (!tool.Line)
                    dc.DrawRectangle(null, new Pen(accent, 1) { DashStyle = DashStyles.Dash }, box1);
            }
            catch (FormatException) { dc.DrawRectangle(null, line, box1); }   // degenerate outline: bare box
        }
        else dc.DrawRectangle(null, line, box1);
    }

    // === Shape-edit gestures: adjust handles + connector endpoints ========================

    private (ShapeObject Shape, SceneNode Node)? SingleShape()
    {
        // Handles exist only for exactly one selected shape whose node is placed at the root; any
        // other placement returns null, so no handles are drawn or hit.
        if (Selection is not { Count: 1 } || Selection.Primary is not ShapeObject s) return null;
        return _nodeMap.TryGetValue(s, out var n) && n.Placement == PlacementKind.Root ? (s, n) : null;
    }

    /// <summary>Slide positions of a shape's adjust handles, placed from the node's rendered
    /// rect, rotation and flip.</summary>
    private IReadOnlyList<(int Handle, WpfPoint P)> AdjustHandlePoints(ShapeObject s, SceneNode n)
    {
        var geo = ShapeLibrary.Get(s.Shape);
        var list = new List<(int, WpfPoint)>();
        // A connector whose geometry has no handles yields an empty list.
        if (ShapeLibrary.IsConnector(s.Shape) && geo.Handles.Count == 0) return list;
        var w = n.Rect.Width; var h = n.Rect.Height;
        var adjust = AdjustValues(s, geo, w, h);
        for (var i = 0; i < geo.Handles.Count; i++)
        {
            // The position is computed in the unrotated local box; ToSlide then applies the node's
            // rotation and flip.
            var p = geo.Handles[i].Position(w, h, adjust);
            var q = ConnectionSites.ToSlide(Proxy(s, n), p);      // rotation/flip
            list.Add((i, new WpfPoint(q.X, q.Y)));
        }
        return list;
    }

    /// <summary>
    /// A throwaway shape carrying the node's rendered rect and rotation, so slide/local conversions
    /// match what is on screen.
    /// </summary>
    private static ShapeObject Proxy(ShapeObject s, SceneNode n) => new()
    {
        X = n.Rect.X, Y = n.Rect.Y, Width = n.Rect.Width, Height = n.Rect.Height,
        Rotation = n.Rotation, FlipH = s.FlipH, FlipV = s.FlipV, Shape = s.Shape,
    };

    /// <summary>Adjust values resolved for hit-testing/positioning, substituting the
    /// CornerRadius fraction for an unset rounded-rect adjust (CornerRadius wins).</summary>
    private static double[] AdjustValues(ShapeObject s, IShapeGeometry geo, double w, double h)
    {
        var adjust = geo.Resolve(s.Adjust);
        if (s.Shape == ShapeKind.RoundedRectangle)
        {
            // The shorter side, at least 1, so a zero-size shape cannot divide by zero. Example:
            // w=200, h=100, CornerRadius 20 gives m=100 and adjust[0]=0.2; with no CornerRadius,
            // RoundedRadiusFraction is used.
            var m = Math.Max(1, Math.Min(w, h));
            adjust[0] = (s.CornerRadius > 0 ? s.CornerRadius : m * RoundedRadiusFraction) / m;
        }
        return adjust;
    }

    private bool TryShapeEditMouseDown(WpfPoint screen, WpfPoint p, MouseButtonEventArgs e)
    {
        // Returns true when a drag was started; locked shapes get no edit gestures.
        if (SingleShape() is not var (s, n) || s.Locked) return false;
        // Connector endpoints take precedence over adjust handles.
        if (ShapeLibrary.IsConnector(s.Shape))
        {
            // Endpoints come from WithBox, which carries the rect and flips but not rotation.
            var (start, end) = ConnectorRouter.Endpoints(WithBox(s, n));
            foreach (var (isStart, pt) in new[] { (true, start), (false, end) })
                if ((ToSurface(new Point(pt.X, pt.Y)) - screen).Length <= 8)
                {
                    // Sealing first keeps this gesture's commands from merging into the preceding
                    // edit.
                    Undo?.SealMerge();
                    _shapeDrag = new ShapeDrag { Shape = s, Node = n, Kind = ShapeDragKind.ConnectorEnd, Start = isStart };
                    // Capture keeps moves arriving when the pointer leaves the surface mid-drag.
                    _surface.CaptureMouse();
                    e.Handled = true;
                    return true;
                }
        }
        foreach (var (i, pt) in AdjustHandlePoints(s, n))
            if ((ToSurface(pt) - screen).Length <= 8)
            {
                Undo?.SealMerge();
                _shapeDrag = new ShapeDrag { Shape = s, Node = n, Kind = ShapeDragKind.Adjust, Handle = i };
                _surface.CaptureMouse();
                e.Handled = true;
                return true;
            }
        return false;
    }

    private static ShapeObject WithBox(ShapeObject s, SceneNode n) => new()
    {
        Shape = s.Shape, X = n.Rect.X, Y = n.Rect.Y, Width = n.Rect.Width, Height = n.Rect.Height,
        FlipH = s.FlipH, FlipV = s.FlipV,
    };

    /// <summary>Handle hover: cross over a connector end, grab-hand over an adjust handle.</summary>
    private bool ShapeHoverCursor(WpfPoint screen)
    {
        // Uses the same 8-pixel radius and connector-first order as the mouse-down, so the cursor
        // shows what a press would grab.
        if (SingleShape() is not var (s, n) || s.Locked) return false;
        if (ShapeLibrary.IsConnector(s.Shape))
        {
            var (start, end) = ConnectorRouter.Endpoints(WithBox(s, n));
            if ((ToSurface(new Point(start.X, start.Y)) - screen).Length <= 8
                || (ToSurface(new Point(end.X, end.Y)) - screen).Length <= 8)
            { _surface.Cursor = Cursors.Cross; return true; }
        }
        if (AdjustHandlePoints(s, n).Any(h => (ToSurface(h.P) - screen).Length <= 8))
        { _surface.Cursor = Cursors.Hand; return true; }
        return false;
    }

    private void ShapeDragMove(WpfPoint p)
    {
        if (_shapeDrag is not { } d) return;
        if (d.Kind == ShapeDragKind.Adjust) AdjustMove(d, p);
        else ConnectorEndMove(d, p);
        // Both move paths execute a command, so the overlay is redrawn on every move.
        _overlay.InvalidateVisual();          // eager overlay update: never lag behind the shape
    }

    private void AdjustMove(ShapeDrag d, WpfPoint p)
    {
        var s = d.Shape;
        var geo = ShapeLibrary.Get(s.Shape);
        var n = d.Node;
        var w = n.Rect.Width; var h = n.Rect.Height;
        // The pointer is taken into the shape's unrotated local frame before the handle turns it
        // into new adjust values.
        var local = ConnectionSites.ToLocal(Proxy(s, n), new(p.X, p.Y));
        var adjust = AdjustValues(s, geo, w, h);
        var next = geo.Handles[d.Handle].Apply(w, h, adjust, local);
        // Clamp and round each adjust value.
        var rounded = new double[next.Length];
        // Each value is clamped to its adjust's range and rounded to 4 decimals.
        for (var i = 0; i < next.Length; i++) rounded[i] = Math.Round(geo.Adjusts[i].Clamp(next[i]), 4);
        if (s.Shape == ShapeKind.RoundedRectangle)
        {
            // Rounded rect's handle drives CornerRadius.
            var radius = Math.Round(rounded[0] * Math.Max(1, Math.Min(w, h)), 1);
            Execute(new PropertyBatchCommand("Adjust Shape", [ShapeCommands.PlainWrite(s, nameof(ShapeObject.CornerRadius), radius)]));
        }
        else Execute(ShapeCommands.SetAdjust(s, rounded));
    }

    private void ConnectorEndMove(ShapeDrag d, WpfPoint p)
    {
        var end = p;
        // Glue is cleared on every move, so an end dragged away from a site comes loose.
        d.Glue = null;
        d.GlueTarget = null;
        // Holding Alt skips gluing and leaves the end exactly at the pointer.
        if (Slide is not null && (Keyboard.Modifiers & ModifierKeys.Alt) == 0)
        {
            // Dividing by Zoom keeps the capture radius the same size on screen at any zoom.
            var radius = GlueRadiusPx / Zoom;
            foreach (var node in _nodes)
            {
                if (node.Object is not { } other || other == d.Shape
                    || node.Placement != PlacementKind.Root) continue;
                // Lines, arrows and connectors are never glue targets.
                if (other is not ShapeObject target || target.Shape is ShapeKind.Line or ShapeKind.Arrow
                    || ShapeLibrary.IsConnector(target.Shape)) continue;
                var probe = new ShapeObject { X = node.Rect.X, Y = node.Rect.Y, Width = node.Rect.Width,
                    Height = node.Rect.Height, Rotation = node.Rotation, FlipH = other.FlipH,
                    FlipV = other.FlipV };
                // The first node in _nodes with a site inside the radius wins; later nodes are not
                // checked.
                if (ConnectionSites.Nearest(probe, new(p.X, p.Y), radius) is { } site)
                {
                    var q = ConnectionSites.OnSlide(probe, site);
                    end = new WpfPoint(q.X, q.Y);                  // the end rides the perimeter
                    d.Glue = new ConnectorEnd(other.Id, site);
                    d.GlueTarget = other;
                    break;
                }
            }
        }
        // A null glue moves the end freely and leaves it unattached.
        Execute(ShapeCommands.MoveConnectorEnd(d.Shape, d.Start, new(end.X, end.Y), d.Glue));
    }

    private void ShapeDragEnd()
    {
        // Nothing happens when no drag is active, so a stray release cannot seal the undo merge.
        if (_shapeDrag is null) return;
        _shapeDrag = null;
        _surface.ReleaseMouseCapture();
        Undo?.SealMerge();                    // one gesture = one undo step (coalescing key + merge)
        _overlay.InvalidateVisual();
    }

    private void DrawShapeEditOverlay(DrawingContext dc, Brush accent)
    {
        if (SingleShape() is not var (s, n)) return;
        var ring = new Pen(Brushes.Black, 1);
        foreach (var (_, pt) in AdjustHandlePoints(s, n))
        {
            var sp = ToSurface(pt);
            var d = new StreamGeometry();
            using (var gc = d.Open())
            {
                // Each adjust handle is a diamond with a 6-pixel half-diagonal in surface pixels,
                // so it keeps its size at any zoom.
                gc.BeginFigure(new(sp.X, sp.Y - 6), true, true);
                gc.LineTo(new(sp.X + 6, sp.Y), true, false);
                gc.LineTo(new(sp.X, sp.Y + 6), true, false);
                gc.LineTo(new(sp.X - 6, sp.Y), true, false);
            }
            d.Freeze();
            dc.DrawGeometry(s_adjustFill, ring, d);
        }
        if (!ShapeLibrary.IsConnector(s.Shape)) return;
        var (a, b) = ConnectorRouter.Endpoints(WithBox(s, n));
        foreach (var (isStart, pt) in new[] { (true, a), (false, b) })
        {
            // An endpoint is filled with the glue brush when the model records a connection at
            // that end.
            var glued = isStart ? s.StartConnection is not null : s.EndConnection is not null;
            dc.DrawEllipse(glued ? s_glueBrush : Brushes.White, new Pen(accent, 1.5),
                ToSurface(new Point(pt.X, pt.Y)), 5.5, 5.5);
        }
        // During an endpoint drag, candidate targets show their four connection sites.
        if (_shapeDrag is { Kind: ShapeDragKind.ConnectorEnd } drag)
            foreach (var target in _nodes.Where(x => x.Object is ShapeObject o && o != s
                && o is not { Shape: ShapeKind.Line or ShapeKind.Arrow } && !ShapeLibrary.IsConnector(o.Shape)))
            {
                var probe = new ShapeObject { X = target.Rect.X, Y = target.Rect.Y, Width = target.Rect.Width,
                    Height = target.Rect.Height, Rotation = target.Rotation, FlipH = target.Object.FlipH,
                    FlipV = target.Object.FlipV };
                // Sites are shown for the current glue target and for any target whose rect
                // contains the mouse.
                if (!ReferenceEquals(drag.GlueTarget, target.Object) && !ToSurface(target.Rect).Contains(Mouse.GetPosition(_surface))) continue;
                for (var i = 0; i < 4; i++)
                {
                    var pt = ConnectionSites.OnSlide(probe, i);
                    // The site the end is glued to is drawn larger and filled.
                    var hot = ReferenceEquals(drag.GlueTarget, target.Object) && drag.Glue?.Site == i;
                    dc.DrawEllipse(hot ? s_glueBrush : Brushes.White, new Pen(s_glueBrush, 1.5),
                        ToSurface(new Point(pt.X, pt.Y)), hot ? 6 : 4, hot ? 6 : 4);
                }
            }
    }
}
