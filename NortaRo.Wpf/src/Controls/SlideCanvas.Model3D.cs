using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Models3D;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;

namespace NortaRo.Wpf.Controls;

public partial class SlideCanvas
{
    // ---------------------------------------------------------------- Model3D gestures

    /// <summary>The single selected Model3DObject and its scene node, or null.</summary>
    private (Model3DObject Model, SceneNode Node)? SingleModel()
    {
        // Locked models and models without an asset get no handles or hotspots at all. The node
        // must also be present in _nodeMap.
        if (Selection is not { Count: 1 } || Selection.Primary is not Model3DObject m
            || m.Locked || m.AssetId == null)
            return null;
        return _nodeMap.TryGetValue(m, out var n) ? (m, n) : null;
    }

    /// <summary>The node's centre handle point, in screen coordinates.</summary>
    private Point Model3DCenter(SceneNode n) => TransformMath.Center(ToSurface(n.Rect));

    /// <summary>
    ///     The zoom handle's centre, in screen coordinates: just inside the box's
    ///     right-middle edge, turned with the box.
    /// </summary>
    private Point ZoomHandlePoint(SceneNode n)
    {
        var r = ToSurface(n.Rect);
        var p = new Point(r.Right - 16, TransformMath.Center(r).Y);
        // The rotation is skipped when it is zero; otherwise the point is turned about the box
        // centre so the handle follows a rotated frame.
        return n.Rotation == 0
            ? p
            : new RotateTransform(n.Rotation, TransformMath.Center(r).X, TransformMath.Center(r).Y).Transform(p);
    }

    /// <summary>Which Model3D handle the point (screen) is over, if any.</summary>
    private Model3DHandle HitModel3D(Point screen)
    {
        var t = SingleModel();
        if (t == null)
            return Model3DHandle.None;
        // Zoom is tested before Rotate and Pan, so it wins where the handles overlap; its 11 px
        // hit radius is a little larger than the 9 px circle drawn for it.
        if (Model3DPanZoom && (ZoomHandlePoint(t.Value.Node) - screen).Length <= 11)
            return Model3DHandle.Zoom;
        if ((Model3DCenter(t.Value.Node) - screen).Length <= Model3DHandleRadius)
            return Model3DHandle.Rotate;
        // Pan & Zoom: pull the model by its face — the whole box, handles aside.
        if (Model3DPanZoom && InsideRotated(t.Value.Node, screen))
            return Model3DHandle.Pan;
        return Model3DHandle.None;
    }

    /// <summary>Whether the point (screen) is inside the node's rotated rect.</summary>
    private bool InsideRotated(SceneNode n, Point screen)
    {
        var r = ToSurface(n.Rect);
        if (n.Rotation == 0)
            return r.Contains(screen);
        var c = TransformMath.Center(r);
        // The screen point is rotated the opposite way, into the box's unrotated frame, so an
        // axis-aligned Contains check is enough.
        var p = new RotateTransform(-n.Rotation, c.X, c.Y).Transform(screen);
        return r.Contains(p);
    }

    /// <summary>Mouse-down hook: begin a Model3D gesture when the point hits a handle.</summary>
    private bool TryModel3DMouseDown(Point screen, MouseButtonEventArgs e)
    {
        // A resize handle wins
        if (HitHandle(screen) != HandleKind.None)
            return false;
        var kind = HitModel3D(screen);
        if (kind == Model3DHandle.None)
            return false;
        BeginModel3DDrag(kind, screen);
        _surface.CaptureMouse();
        e.Handled = true;
        return true;
    }

    /// <summary>
    ///     Start a rotate, pan or zoom gesture as though the named handle had been pressed
    ///     at the given screen point.
    /// </summary>
    public bool BeginModel3DDrag(Model3DHandle kind, Point screen)
    {
        if (kind == Model3DHandle.None || SingleModel() is not (var m, var n))
            return false;
        // Seal before the gesture so its SetView or Tumble commands never merge into the preceding
        // undo step; EndModel3DDrag seals again so the whole drag becomes one step.
        Undo?.SealMerge();
        _modelDrag = new ModelDrag { Model = m, Node = n, Kind = kind, Start = screen, View0 = m.GetView() };
        // Interactive gesture: the renderer draws this one model live
        Model3DVisuals.Interacting = m;
        return true;
    }

    /// <summary>Mouse-move hook: update the in-flight gesture from screen space.</summary>
    public void Model3DDragTo(Point screen)
    {
        if (_modelDrag is not { } d)
            return;
        var dx = screen.X - d.Start.X;
        var dy = screen.Y - d.Start.Y;
        if (d.Node.Rotation != 0)
        {
            // Dragging across a rotated object moves the model the way you push it
            var local = new RotateTransform(-d.Node.Rotation).Transform(new Point(dx, dy));
            dx = local.X;
            dy = local.Y;
        }
        var r = ToSurface(d.Node.Rect);
        switch (d.Kind)
        {
            case Model3DHandle.Rotate:
                // Every move rebuilds the command from View0 and the total drag offset, not from
                // the previous move, so the view never drifts by accumulating per-move deltas.
                Execute(Model3DCommands.Tumble(d.Model, d.View0, dx, dy), null);
                break;
            case Model3DHandle.Pan:
                // Pan by the drag's fraction of the box
                var panned = d.View0;
                // Pan is a fraction of the box: dragging 100 px across a 200 px-wide box adds 0.5
                // to PanX. The Max(1, …) guard stops a zero-width box from dividing by zero.
                panned.PanX = d.View0.PanX + dx / Math.Max(1, r.Width);
                panned.PanY = d.View0.PanY + dy / Math.Max(1, r.Height);
                Execute(Model3DCommands.SetView(d.Model, panned, "Pan & Zoom 3D Model"), null);
                break;
            case Model3DHandle.Zoom:
            {
                // Up zooms in, down out — exponential in the drag, clamped to 0.2–5.
                var zoom = Math.Clamp(d.View0.Zoom * Math.Exp(-dy / 150.0), 0.2, 5);
                var z = d.View0;
                // Zoom is rounded to three decimals before it is stored.
                z.Zoom = Math.Round(zoom, 3);
                Execute(Model3DCommands.SetView(d.Model, z, "Pan & Zoom 3D Model"), null);
                break;
            }
        }
        _overlay.InvalidateVisual();
    }

    /// <summary>Mouse-up hook: end the gesture and seal its undo step.</summary>
    public void EndModel3DDrag()
    {
        if (_modelDrag is not { } d)
            return;
        _modelDrag = null;
        // Only clear Interacting if it still points at this gesture's model, so a different model
        // made live in the meantime is left alone; MarkDirty redraws the model once the live
        // rendering ends.
        if (ReferenceEquals(Model3DVisuals.Interacting, d.Model))
        {
            Model3DVisuals.Interacting = null;
            MarkDirty(d.Model);
        }
        if (_surface.IsMouseCaptured)
            _surface.ReleaseMouseCapture();
        Undo?.SealMerge();
        _overlay.InvalidateVisual();
    }

    /// <summary>
    ///     The screen point at which the named handle's gesture begins, or null when that
    ///     handle is not live.
    /// </summary>
    public Point? Model3DHandlePoint(Model3DHandle kind)
    {
        if (SingleModel() is not (var m, var n))
            return null;
        return kind switch
        {
            Model3DHandle.Rotate => Model3DCenter(n),
            Model3DHandle.Zoom when Model3DPanZoom => ZoomHandlePoint(n),
            Model3DHandle.Pan when Model3DPanZoom => new Point(ToSurface(n.Rect).Left + 20, ToSurface(n.Rect).Top + 20),
            _ => null,
        };
    }

    /// <summary>Cursor hook: manipulation cursors over a selected model's handles.</summary>
    private bool Model3DHoverCursor(Point screen)
    {
        switch (HitModel3D(screen))
        {
            case Model3DHandle.Rotate:
                _surface.Cursor = Cursors.SizeAll;
                return true;
            case Model3DHandle.Zoom:
                _surface.Cursor = Cursors.SizeNS;
                return true;
            case Model3DHandle.Pan:
                _surface.Cursor = Cursors.Hand;
                return true;
            default:
                return false;
        }
    }

    /// <summary>Overlay hook: the rotate handle (a circle and swirl) for a selected Model3DObject,
    /// plus a dashed inset frame and the zoom handle when pan-and-zoom is set.</summary>
    private void DrawModel3DOverlay(DrawingContext dc, Brush accent)
    {
        // No overlay is drawn while a box, rotate or endpoint gesture is in progress.
        if (SingleModel() is not (_, var n) || _gesture is
            { Kind: GestureKind.Resize or GestureKind.Rotate or GestureKind.Move })
            return;
        var pen = new Pen(accent, 1.5);
        var c = Model3DCenter(n);
        dc.DrawEllipse(s_model3dFill, pen, c, Model3DHandleRadius, Model3DHandleRadius);

        // The swirl: clockwise, head clear of the tail.
        var swirl = new StreamGeometry();
        using (var g = swirl.Open())
        {
            void Arc(double fromDeg, double toDeg)
            {
                var a0 = fromDeg * Math.PI / 180;
                var a1 = toDeg * Math.PI / 180;
                g.BeginFigure(new Point(c.X + 7.5 * Math.Cos(a0), c.Y + 7.5 * Math.Sin(a0)), false, false);
                g.ArcTo(new Point(c.X + 7.5 * Math.Cos(a1), c.Y + 7.5 * Math.Sin(a1)),
                    new Size(7.5, 7.5), 0, false, SweepDirection.Clockwise, true, false);
                // Arrowhead at the sweep's end
                var tip = new Point(c.X + 7.5 * Math.Cos(a1), c.Y + 7.5 * Math.Sin(a1));
                var tan = new Vector(-Math.Sin(a1), Math.Cos(a1));   // clockwise tangent at the end
                var aim = new Vector(Math.Cos(a1), Math.Sin(a1));    // pointing outward from the centre
                // The arrowhead's two barbs sit 3.2 px back along the tangent and 2.6 px to either
                // side, and both meet at the tip.
                g.BeginFigure(tip + tan * 3.2 + aim * 2.6, false, false);
                g.LineTo(tip, true, false);
                g.LineTo(tip + tan * 3.2 - aim * 2.6, true, false);
            }
            // The two arcs each span 140° and leave 40° gaps, so each arrowhead stays clear of the
            // other arc's tail.
            Arc(200, 340);
            Arc(20, 160);   // separate arcs
        }
        swirl.Freeze();
        dc.DrawGeometry(null, pen, swirl);
        dc.DrawEllipse(accent, null, c, 1.8, 1.8);

        if (!Model3DPanZoom)
            return;
        var rr = ToSurface(n.Rect);
        var inner = new Pen(accent, 1) { DashStyle = DashStyles.Dash };
        // The inset frame is pulled 4 px in on every side, with its width and height floored at
        // zero so a small box never produces a negative rect.
        DrawRotatedRect(dc, null, inner,
            new Rect(rr.X + 4, rr.Y + 4, Math.Max(0, rr.Width - 8), Math.Max(0, rr.Height - 8)), n.Rotation);

        // The zoom handle: a magnifier — lens and handle.
        var z = ZoomHandlePoint(n);
        dc.DrawEllipse(s_model3dFill, pen, z, 9, 9);
        dc.DrawEllipse(null, new Pen(accent, 1.4), new Point(z.X - 1.2, z.Y - 1.2), 3.6, 3.6);   // lens
        dc.DrawLine(new Pen(accent, 1.8), new Point(z.X + 1.5, z.Y + 1.5), new Point(z.X + 4.5, z.Y + 4.5)); // handle
    }

    // ---------------------------------------------------------------- Model3D hotspots

    /// <summary>Whether clicks on the selected model add hotspots.</summary>
    public bool Model3DHotspotMode
    {
        get => (bool)GetValue(Model3DHotspotModeProperty);
        set => SetValue(Model3DHotspotModeProperty, value);
    }

    /// <summary>Raised when the hotspot mode or the selected hotspot changes.</summary>
    public event EventHandler? Model3DHotspotStateChanged;

    /// <summary>The selected hotspot (overlay ring, Delete / arrow / label target).</summary>
    public Model3DHotspot? SelectedModel3DHotspot
    {
        get => _selectedHotspot;
        set
        {
            if (ReferenceEquals(_selectedHotspot, value))
                return;
            _selectedHotspot = value;
            _overlay.InvalidateVisual();
            UpdateHotspotLabel();
            Model3DHotspotStateChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Inline editor for the selected hotspot's marker-style label.</summary>
    public MarkerLabelEditor? Model3DHotspotLabel => _hotspotLabel;

    private void OnHotspotModeChanged(bool on)
    {
        _surface.Cursor = null;  // clear any handle cursor
        if (on)
            Focus(); // so Delete removes the hotspot, not the shape
        _overlay.InvalidateVisual();
        Model3DHotspotStateChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Scene + target for the single selected model (null if none).</summary>
    private (Model3DObject Model, SceneNode Node, Model3DScene Scene)? HotspotTarget()
    {
        if (SingleModel() is not (var m, var n) || Project == null)
            return null;
        var scene = Model3DVisuals.SceneOf(m, CreateRenderContext(Project));
        return scene == null ? null : (m, n, scene);
    }

    /// <summary>Screen point → frame-local point (unrotated frame coordinates).</summary>
    private Point FrameLocal(SceneNode n, Point screen)
    {
        var r = ToSurface(n.Rect);
        if (n.Rotation != 0)
        {
            var c = TransformMath.Center(r);
            screen = new RotateTransform(-n.Rotation, c.X, c.Y).Transform(screen);
        }
        // Dividing by Zoom gives unzoomed frame units, which are the units Pick and HotspotPoint
        // expect alongside node.Rect's size.
        return new Point((screen.X - r.X) / Zoom, (screen.Y - r.Y) / Zoom);
    }

    /// <summary>A hotspot's screen position (rotated into the frame), or null if hidden.</summary>
    public Point? Model3DHotspotScreenPoint(Model3DHotspot h)
    {
        if (HotspotTarget() is not (var m, var n, var scene) || !m.Hotspots.Contains(h))
            return null;
        return ScreenPoint(h, n, m.GetView(), scene.Info.Bounds);
    }

    private Point? ScreenPoint(Model3DHotspot h, SceneNode node, ModelView view, ModelBounds bounds)
    {
        var rot = ModelViewMath.RotationMatrix(view.RotationX, view.RotationY, view.RotationZ);
        if (Model3DVisuals.HotspotPoint(h, rot, view, bounds,
                node.Rect.Width, node.Rect.Height) is not { } local)
            return null;
        var r = ToSurface(node.Rect);
        var p = new Point(r.X + local.X * Zoom, r.Y + local.Y * Zoom);
        if (node.Rotation != 0)
        {
            var c = TransformMath.Center(r);
            p = new RotateTransform(node.Rotation, c.X, c.Y).Transform(p);
        }
        return p;
    }

    /// <summary>The topmost hotspot a screen point lands on, or null.</summary>
    private Model3DHotspot? HitHotspot(Point screen)
    {
        if (SingleModel() is not (var m, _) || m?.Hotspots is not { Count: > 0 }
            || HotspotTarget() is not (_, var n, var scene))
            return null;
        // The hit tolerance grows with zoom: at zoom 1 it is 18 px, at zoom 2 it is 34 px.
        var tolerance = 16.0 * Zoom + 2;
        var view = m.GetView();
        Model3DHotspot? best = null;
        double bestDist = double.MaxValue;
        foreach (var h in m.Hotspots)
        {
            if (ScreenPoint(h, n, view, scene.Info.Bounds) is not { } p)
                continue;
            var d = (p - screen).Length;
            // Of all hotspots within tolerance, the one nearest the point wins; on a tie the
            // earlier one in the list is kept.
            if (d <= tolerance && d < bestDist)
            {
                best = h;
                bestDist = d;
            }
        }
        return best;
    }

    /// <summary>Add a hotspot where the user clicked (hotspot mode).</summary>
    public Model3DHotspot? AddModel3DHotspotAt(Point screen)
    {
        if (Undo == null || HotspotTarget() is not (var m, var n, var scene))
            return null;
        var p = FrameLocal(n, screen);
        if (Model3DVisuals.Pick(scene, m.GetView(), n.Rect.Width, n.Rect.Height,
                p.X, p.Y) is not { } pick)
            return null;
        var cmd = Model3DCommands.AddHotspot(m, pick.Point, pick.Normal, null);
        if (cmd == null)
            return null;
        // The seals on either side make the add a separate undo step that neither merges with
        // earlier edits nor absorbs later ones.
        Undo.SealMerge();       // start a fresh undo step
        Undo.Execute(cmd);
        Undo.SealMerge();       // discrete single add
        FlushUpdate();
        var list = m.Hotspots;
        // The new hotspot is taken to be the last one in the list after the command runs.
        var added = list[list.Count - 1];
        SelectedModel3DHotspot = added;
        return added;
    }

    /// <summary>Delete the selected hotspot (if any) as one undoable command.</summary>
    public bool DeleteSelectedModel3DHotspot()
    {
        if (_selectedHotspot is not { } h || Undo == null || SingleModel() is not (var m, _)
            || !m.Hotspots.Contains(h))
            return false;
        // Deselection happens before removal so the overlay and label stop targeting a hotspot
        // that is about to go.
        SelectedModel3DHotspot = null;
        Undo.Execute(Model3DCommands.RemoveHotspot(m, h));
        Undo.SealMerge();
        FlushUpdate();
        return true;
    }

    /// <summary>Mouse-down: select/drag a hotspot, or add one where clicked in hotspot mode.</summary>
    private bool TryModel3DHotspotMouseDown(Point screen, MouseButtonEventArgs e)
    {
        if (SingleModel() is not { } t)
            return false;
        if (HitHotspot(screen) is { } hit)
        {
            SelectedModel3DHotspot = hit;
            Undo?.SealMerge();
            _hotspotDrag = (t.Model, hit);
            _surface.CaptureMouse();
            e.Handled = true;
            return true;
        }
        // A click adds a hotspot only in hotspot mode, inside the rotated box, and not on a resize
        // handle.
        if (Model3DHotspotMode && InsideRotated(t.Node, screen) && HitHandle(screen) == HandleKind.None)
        {
            AddModel3DHotspotAt(screen);
            e.Handled = true;
            return true;
        }
        // Clicking empty space clears the hotspot selection but returns false, so the normal
        // selection handling still runs.
        SelectedModel3DHotspot = null; // empty space: deselect
        return false;
    }

    /// <summary>Mouse-move: drag the hotspot to the surface point under the cursor.</summary>
    public void Model3DHotspotDragTo(Point screen)
    {
        if (_hotspotDrag is not (var m, var h) || HotspotTarget() is not (var tm, var n, var scene)
            || !ReferenceEquals(tm, m))
            return;
        var p = FrameLocal(n, screen);
        if (Model3DVisuals.Pick(scene, m.GetView(), n.Rect.Width, n.Rect.Height,
                p.X, p.Y) is not { } pick)
            return;
        Execute(Model3DCommands.MoveHotspot(h, pick.Point, pick.Normal), null);
        _overlay.InvalidateVisual();
        UpdateHotspotLabel();
    }

    /// <summary>Arrow-key nudge of the selected hotspot by a screen-pixel delta.</summary>
    public bool NudgeSelectedModel3DHotspot(double dx, double dy)
    {
        if (_selectedHotspot is not { } h || Undo == null || HotspotTarget() is not (var m, var n, var scene)
            || !m.Hotspots.Contains(h))
            return false;
        if (ScreenPoint(h, n, m.GetView(), scene.Info.Bounds) is not { } sp)
            return false;
        // The nudge is given in screen pixels and scaled by Zoom. It is then picked again onto the
        // surface, and if no surface lies under the shifted point, the hotspot stays put.
        var p = FrameLocal(n, new Point(sp.X + dx * Zoom, sp.Y + dy * Zoom));
        if (Model3DVisuals.Pick(scene, m.GetView(), n.Rect.Width, n.Rect.Height,
                p.X, p.Y) is not { } pick)
            return false;
        // No seal is made here, so successive nudges may merge into one undo step.
        Execute(Model3DCommands.MoveHotspot(h, pick.Point, pick.Normal), null);
        _overlay.InvalidateVisual();
        UpdateHotspotLabel();
        return true;
    }

    /// <summary>
    ///     Start a drag of the given hotspot without capturing the mouse.
    /// </summary>
    public bool BeginModel3DHotspotDrag(Model3DHotspot h)
    {
        if (SingleModel() is not { } t || !t.Model.Hotspots.Contains(h))
            return false;
        SelectedModel3DHotspot = h;
        // Sealing first keeps the drag's MoveHotspot commands out of the previous undo step.
        Undo?.SealMerge();
        _hotspotDrag = (t.Model, h);
        return true;
    }

    /// <summary>Seal the hotspot drag gesture.</summary>
    public void EndModel3DHotspotDrag()
    {
        if (_hotspotDrag == null)
            return;
        _hotspotDrag = null;
        if (_surface.IsMouseCaptured)
            _surface.ReleaseMouseCapture();
        Undo?.SealMerge();
    }
}
