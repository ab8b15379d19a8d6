using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Commands;
using NortaRo.Wpf.Rendering;
using NortaRo.Wpf.Editing;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// The WYSIWYG surface. Renders the scene tree, hit-tests the objects, and drives
/// selection, moving, resizing, rotating, reordering and text editing.
/// </summary>
public partial class SlideCanvas : Control, IFreeformCanvas, IHotspotCanvas, IAnimationCanvas, IShapeDrawCanvas, ITableTarget, ITablePenTarget, ITextEditTarget
{
    // ---------------- handles ----------------

    /// <summary>The selection handle under a surface point, or None. Handles drawn
    /// last lie on top, so they are tried first.</summary>
    private HandleKind HitHandle(Point screen)
    {
        if (CurrentHandles() is not { } current) return HandleKind.None;
        var (handles, _) = current;
        foreach (var (kind, at) in handles.AsEnumerable().Reverse())
        {
            // Grab radius in surface pixels.
            if ((at - screen).Length <= 7) return kind;
        }
        return HandleKind.None;
    }

    /// <summary>The resize cursor for a handle, turned with a single selected
    /// object's rotation; the rotate handle shows a hand.</summary>
    private Cursor CursorFor(HandleKind h)
    {
        if (h == HandleKind.Rotate) return Cursors.Hand;
        double rotation = SelectedNodes().Count() == 1 ? SelectedNodes().First().Rotation : 0;
        int octant = h switch
        {
            HandleKind.Top => 0,
            HandleKind.TopRight => 1,
            HandleKind.Right => 2,
            HandleKind.BottomRight => 3,
            HandleKind.Bottom => 4,
            HandleKind.BottomLeft => 5,
            HandleKind.Left => 6,
            _ => 7,
        };
        // Opposite octants share one double-headed cursor.
        octant = (octant + (int)Math.Round(TransformMath.NormalizeAngle(rotation) / 45)) % 8 % 4;
        return octant switch
        {
            0 => Cursors.SizeNS,
            1 => Cursors.SizeNESW,
            2 => Cursors.SizeWE,
            _ => Cursors.SizeNWSE,
        };
    }

    // ---------------- keyboard ----------------

    /// <summary>Arrow keys move the selection (Shift takes big steps, Ctrl fine ones,
    /// and only plain arrows snap to the grid); Alt+Left/Right rotates. Escape ends a
    /// gesture or selects the parent, Enter and F2 edit text, Tab cycles siblings and
    /// Ctrl+A selects all. Arrow moves merge into one undo step until the key is
    /// released.</summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        // While a text edit is in progress, its own editor receives the keys, so no canvas
        // shortcut runs.
        if (e.Handled || _textEditObject != null) return;
        // With Alt held the pressed key arrives as SystemKey.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        // Modes are tried in a fixed order, and the first that claims the key consumes it. Putting
        // a mode earlier lets it take Escape or the arrows before the generic handling below.
        if (HotspotKeyDown(key))
        {
            e.Handled = true;
            return;
        }
        if (GuideKeyDown(key))
        {
            e.Handled = true;
            return;
        }
        if (FreeformKeyDown(key))
        {
            e.Handled = true;
            return;
        }
        if (ShapeDrawKeyDown(key))
        {
            e.Handled = true;
            return;
        }
        if (CropKeyDown(key))
        {
            e.Handled = true;
            return;
        }
        if (TableKeyDown(e, key))
        {
            e.Handled = true;
            return;
        }
        if (StructureKeyDown(key))
        {
            e.Handled = true;
            return;
        }
        if (PictureColorPickKeyDown(key))
        {
            e.Handled = true;
            return;
        }
        if (BackgroundRemovalKeyDown(key))
        {
            e.Handled = true;
            return;
        }
        if (ZoomAreaKeyDown(key))
        {
            e.Handled = true;
            return;
        }
        if (e.Key == Key.Escape && _pathDrawMode)
        {
            // Escape ends path drawing; a pen chain in progress gives up the capture first.
            if (_penPoints != null) _surface.ReleaseMouseCapture();
            PathDrawMode = false;
            e.Handled = true;
            return;
        }
        if (Model3DHotspotKeyDown(key))
        {
            e.Handled = true;
            return;
        }
        if (QuestionPartKeyDown(key))
        {
            e.Handled = true;
            return;
        }
        switch (key)
        {
            // Escape unwinds one level per press: first the live gesture, then a selected
            // sub-item, then up to the parent.
            case Key.Escape:
                if (_gesture != null) EndGesture(true);
                else if (Selection?.SubItem != null) Selection.SelectSubItem(null);
                else SelectParent();
                e.Handled = true;
                return;
            // Alt+Left/Right rotates the selection by ±15°.
            case Key.Left or Key.Right
                when (Mods & (ModifierKeys.Alt | ModifierKeys.Control)) == ModifierKeys.Alt
                     && Selection is { IsEmpty: false }:
                RotateSelection(key == Key.Right ? 15 : -15);
                e.Handled = true;
                return;
            case Key.Left or Key.Right or Key.Up or Key.Down when Selection is { IsEmpty: false }:
                ModifierKeys mods = Mods;
                // Shift steps by DividerHit, Ctrl by half a unit, and plain arrows by one.
                double step = (mods & ModifierKeys.Shift) != 0 ? DividerHit
                    : (mods & ModifierKeys.Control) != 0 ? 0.5 : 1;
                double dx = key == Key.Right ? step : key == Key.Left ? -step : 0;
                double dy = key == Key.Down ? step : key == Key.Up ? -step : 0;
                // Only plain arrows snap; Shift and Ctrl steps keep exact deltas even with grid
                // snapping on.
                Nudge(dx, dy, SnapToGrid && (mods & (ModifierKeys.Shift | ModifierKeys.Control)) == 0);
                e.Handled = true;
                break;
            case Key.F2 when Selection?.Primary is SlideObject t && t.SupportsText:
                BeginTextEdit(t, null, false);
                e.Handled = true;
                break;
            // Enter starts text editing on one unlocked text object, but not on a table.
            case Key.Enter when Mods == ModifierKeys.None
                && Selection is { Count: 1, SubItem: null } sel
                && sel.Primary is { SupportsText: true, Locked: false } te
                && te is not TableObject:
                BeginTextEdit(te, null, false);
                e.Handled = true;
                break;
            // This reads Keyboard.Modifiers directly rather than Mods.
            case Key.A when (Keyboard.Modifiers & ModifierKeys.Control) != 0:
                SelectAll();
                e.Handled = true;
                break;
            case Key.Tab when (Mods & (ModifierKeys.Control | ModifierKeys.Alt)) == 0:
                // Tab is only marked handled when a sibling was found, so otherwise focus
                // navigation still gets it.
                if (SelectNextObject((Mods & ModifierKeys.Shift) != 0)) e.Handled = true;
                break;
        }
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
        base.OnKeyUp(e);
        FreeformModifiersChanged(e.Key == Key.System ? e.SystemKey : e.Key);
        // The ghost-line preview follows a held Shift/Ctrl/Alt.
        if (_shapeDrawStart != null) _overlay.InvalidateVisual();
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        // Releasing an arrow ends the merge window, so one held-down or repeated nudge becomes a
        // single undo step.
        if (key is Key.Left or Key.Right or Key.Up or Key.Down) Undo?.SealMerge();
    }

    /// <summary>Nudge the selection by (dx, dy). A single selected flow child moves
    /// among its siblings instead.</summary>
    public void Nudge(double dx, double dy, bool toGrid = false)
    {
        FlushIfPending();
        if (Undo == null || Slide == null) return;
        var sel0 = SelectedNodes().Where(IsSelectable).ToList();
        if (sel0.Count == 0) return;
        // One selected flow child moves by reordering siblings; everything else
        // moves in place.
        if (sel0.Count == 1 && sel0[0].Placement == PlacementKind.Flow
            && sel0[0].Parent is { } p)
        {
            var o = sel0[0].Object;
            // The arrow along the parent's layout axis picks the direction. If that arrow's axis
            // is zero, the other axis is used, so Up in a row still moves by one.
            int step = sel0[0].ParentProps?.Direction == LayoutDirection.Row
                ? Math.Sign(dx) : Math.Sign(dy);
            // dx + dy is never both zero here, because only one arrow key is pressed at a time.
            if (step == 0) step = Math.Sign(dx + dy);
            int i = p.Children.IndexOf(o) + step;
            // At either end of the sibling list the move is skipped, but the merge is still
            // sealed, so the next press starts a fresh undo step.
            if (i >= 0 && i < p.Children.Count)
                Undo.Execute(ModelCommands.MoveObject(Slide, o, p.Children, i));
            // Each reorder is its own undo step, unlike in-place arrow moves, which merge until
            // key-up.
            Undo.SealMerge();
            return;
        }
        // Snap the lead object onto the grid, then move all by the same delta.
        if (toGrid && GridSize > 0)
        {
            var lead = sel0.FirstOrDefault(n => n.Placement == PlacementKind.Absolute);
            if (lead != null)
            {
                // The delta comes from the lead object only; the others keep their offsets
                // relative to it. Flow and Root nodes cannot lead because they have no free
                // position.
                dx = Next(lead.Rect.X, Math.Sign(dx), GridSize);
                dy = Next(lead.Rect.Y, Math.Sign(dy), GridSize);
            }
        }
        // Distance from v to the next grid line in the direction of sign, strictly past v. For
        // example, v = 20, q = 8, sign +1 gives (2 + 1) * 8 - 20 = 4, landing on 24. The 1e-6
        // keeps a value already on a line from snapping to that same line. With sign 0 the result
        // is 0, so that axis stays put.
        static double Next(double v, double sign, double q)
            => sign > 0 ? (Math.Floor(v / q + 1e-6) + 1) * q - v
            : sign < 0 ? (Math.Ceiling(v / q - 1e-6) - 1) * q - v : 0;
        var writes = new List<PropertyWrite>();
        // Only absolutely or percent-placed nodes get position writes, so flow children in a
        // multi-selection stay where their layout puts them.
        foreach (var n in sel0.Where(n => n.Placement is PlacementKind.Absolute
                     or PlacementKind.Percent))
        {
            var r = n.Rect;
            r.Offset(dx, dy);
            writes.AddRange(PositionWrites(n, r));
        }
        Execute(new PropertyBatchCommand("Nudge", writes));
    }

    /// <summary>Rotate the selection by the given degrees, rounded to a tenth.
    /// Attached connectors follow; containers with a role never rotate.</summary>
    public void RotateSelection(double degrees)
    {
        FlushIfPending();
        if (Undo == null || Slide == null) return;
        var nodes = SelectedNodes().Where(n => IsSelectable(n)
            && n.Object is not ContainerObject { Role: not ContainerRole.None }).ToList();
        if (nodes.Count == 0) return;
        var writes = new List<PropertyWrite>();
        var rotated = new List<(SlideObject Obj, Rect R, double R2)>();
        foreach (var n in nodes)
        {
            double rot = Round(TransformMath.NormalizeAngle(n.Rotation + degrees), 1);
            writes.Add(EditorCommands.Write(n.Object, nameof(SlideObject.Rotation), rot,
                WriteBreakpoint, WriteStateFor(n.Object)));
            rotated.Add((n.Object, n.Rect, rot));
        }
        writes.AddRange(ConnectorWritesFor(rotated));
        Execute(new PropertyBatchCommand("Rotate", writes));
        _overlay.InvalidateVisual();
    }

    /// <summary>Select every child of the same parent as the selection, or all
    /// top-level objects when nothing is selected.</summary>
    public void SelectAll()
    {
        FlushIfPending();
        if (Selection == null) return;
        var first = Selection.Primary;
        var parent = first != null && _nodeMap.TryGetValue(first, out var n) ? n.Parent : null;
        // With nothing selected, the shallowest selectable depth stands for the top level. On an
        // empty scene DefaultIfEmpty gives 0, and the result matches nothing.
        int minDepth = _nodes.Where(IsSelectable).Select(n => n.Depth).DefaultIfEmpty(0).Min();
        Selection.Set(_nodes.Where(n => IsSelectable(n) && (parent != null
            ? n.Parent == parent : n.Depth == minDepth)).Select(n => n.Object));
    }

    /// <summary>Tab cycles through the objects in the selection's container, in
    /// render order; Shift+Tab goes backwards. With nothing selected, the first.</summary>
    public bool SelectNextObject(bool back = false)
    {
        FlushIfPending();
        if (Selection == null) return false;
        var prim0 = Selection.Primary;
        var primary = prim0 != null && _nodeMap.TryGetValue(prim0, out var pn)
            && IsSelectable(pn) ? pn : null;
        int minDepth = _nodes.Where(IsSelectable).Select(n => n.Depth).DefaultIfEmpty(0).Min();
        // Siblings are listed in _nodes order, which is render order.
        var siblings = _nodes.Where(n => IsSelectable(n) && (primary != null ? n.Parent == primary.Parent
            : n.Depth == minDepth)).ToList();
        if (siblings.Count == 0) return false;
        // A primary that is not selectable counts as no selection, so Tab starts at the first
        // sibling, or the last with Shift.
        int i = primary == null ? -1 : siblings.IndexOf(primary);
        int next = i < 0 ? (back ? siblings.Count - 1 : 0)
            : (i + (back ? -1 : 1) + siblings.Count) % siblings.Count;
        Selection.Select(siblings[next].Object);
        UpdateEditButton();
        return true;
    }

    /// <summary>Escape: select the selected object's parent, or clear at the top.</summary>
    public void SelectParent()
    {
        if (Selection == null) return;
        var prim1 = Selection.Primary;
        if (prim1 != null && _nodeMap.TryGetValue(prim1, out var n)
            && n.Parent is { } p && _nodeMap.TryGetValue(p, out var pn)
            && pn.Placement != PlacementKind.Root)
            Selection.Select(p);
        else Selection.Clear();
    }

    // ---------------- marker label ----------------

    /// <summary>The in-place label editor of the selected marker, if any.</summary>
    public MarkerLabelEditor? MarkerLabel => _markerLabel;

    /// <summary>Shows the in-place label editor over a single selected marker. Its
    /// edits commit through SetPropertyCommand as one undo step.</summary>
    private void UpdateMarkerLabel()
    {
        UpdatePanoramaButton();
        UpdateEditButton();
        UpdateHotspotLabel();
        var marker = Selection is { Count: 1 } && Selection.Primary is MarkerObject m
                     && _nodeMap.TryGetValue(m, out _) && !_cropMode
            ? m : null;
        if (marker == null)
        {
            RemoveMarkerLabel();
            return;
        }
        // The editor is rebuilt only when the marker changes, so refreshes keep pending input.
        if (_markerLabel?.Marker != marker)
        {
            RemoveMarkerLabel();
            _markerLabel = new MarkerLabelEditor(marker, EffectiveTheme,
                changes => WriteMarker(marker, changes));
            _editorHost.Children.Add(_markerLabel);
        }
        // Geometry every refresh: the marker may have moved, or the slide zoomed.
        var b = _nodeMap[marker].Rect;
        var c = ToSurface(new Point(b.X + b.Width / 2, b.Y + b.Height / 2));
        Canvas.SetLeft(_markerLabel, c.X);
        Canvas.SetTop(_markerLabel, c.Y);
        // The button radius follows half the marker's shorter side, but never below 6.
        _markerLabel.ButtonRadius = Math.Max(6, Math.Min(b.Width, b.Height) / 2);
        _markerLabel.Scale = Zoom;
        _markerLabel.Refresh();
    }

    private void RemoveMarkerLabel()
    {
        if (_markerLabel == null) return;
        var old = _markerLabel;
        // Removing the editor moves focus, which can re-enter here. Clearing the field first makes
        // that re-entry a no-op.
        _markerLabel = null;  // before the removal, which moves focus off the editor
        // Pending edits are written before the editor leaves the tree, while the marker is still
        // its target.
        old.CommitPending();
        _editorHost.Children.Remove(old);
    }

    private void WriteMarker(MarkerObject marker,
        IReadOnlyList<(string Name, object? Value)> changes)
    {
        // Several properties changed together go into one composite, so they undo as a single
        // step.
        if (Undo == null || changes.Count == 0) return;
        var commands = changes
                       .Select(c => SetPropertyCommand.Create(marker,
                                    MarkerDefaults.ModelProperty(marker, c.Name), c.Value))
                       .ToList();
        Undo.Execute(commands.Count == 1
            ? commands[0]
            : new CompositeCommand("Edit Marker Label", commands));
        Undo.SealMerge();
    }

    // ---------------- mini toolbar ----------------

    public bool IsMiniToolbarVisible => _mini != null && _editorHost.Children.Contains(_mini);

    /// <summary>The floating strip the user can see, for chrome-placement assertions.</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public FrameworkElement? MiniToolbarElement => IsMiniToolbarVisible ? _mini : null;

    public Rect SurfaceViewport
    {
        get
        {
            // Before layout the viewport size is 0, and the control's actual size is used instead.
            double w = _scroll.ViewportWidth > 0 ? _scroll.ViewportWidth : _scroll.ActualWidth;
            double h = _scroll.ViewportHeight > 0 ? _scroll.ViewportHeight : _scroll.ActualHeight;
            return new Rect(_scroll.HorizontalOffset, _scroll.VerticalOffset,
                Math.Max(0, w), Math.Max(0, h));
        }
    }

    /// <summary>Where the mini bar floats relative to the live selection: above the
    /// selection when there is room, else below, else over the top when the selection
    /// fills the viewport; always inside the viewport's inset rect. Pure surface-space
    /// math (no layout) so the placement rule is provable without a live caret.</summary>
    public static (double Left, double Top) MiniToolbarPlacement(
        Rect sel, Size size, Rect vp)
    {
        const double gap = 8, inset = 4;
        double minLeft = vp.Left + inset,
            maxLeft = Math.Max(minLeft, vp.Right - size.Width - inset);
        double minTop = vp.Top + inset,
            maxTop = Math.Max(minTop, vp.Bottom - size.Height - inset);
        if (sel.IsEmpty) return (minLeft, minTop);
        double left = Math.Clamp(sel.Left, minLeft, maxLeft);
        double above = sel.Top - size.Height - gap, below = sel.Bottom + gap;
        // Above wins if it fits, then below. If neither fits, the bar is clamped into range over
        // the selection. For example, vp 0–300, bar 40 high, selection 10–290: above = -38 and
        // below = 298 both fail, so top is clamped to 4.
        double top = above >= minTop ? Math.Min(above, maxTop)
            : below <= maxTop ? Math.Max(below, minTop)
            : Math.Clamp(above, minTop, maxTop);
        return (left, top);
    }

    /// <summary>The live text selection in surface space; empty with no editor or a
    /// collapsed caret.</summary>
    public Rect MiniSelectionBounds
        => _textEditor is { } ed && ed.Selection is { IsEmpty: false }
            ? SelectionBoundsOnSurface()
            : Rect.Empty;

    private void UpdateMiniToolbar()
    {
        if (_textEditor == null || _textEditor.Selection.IsEmpty)
        {
            HideMiniToolbar();
            return;
        }
        _mini ??= new MiniToolbar(this);
        _mini.Theme = EffectiveTheme;
        if (!_editorHost.Children.Contains(_mini))
            _editorHost.Children.Add(_mini);
        _mini.Refresh();
        PositionMiniToolbar();
    }

    private void PositionMiniToolbar()
    {
        if (_mini == null || !IsMiniToolbarVisible || _textEditor == null) return;
        // The bar is measured unconstrained first, so DesiredSize is its natural size before
        // placement.
        _mini.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        var size = _mini.DesiredSize;
        var sel = SelectionBoundsOnSurface();
        // The scroll viewport is the visible area; without a size yet, the whole
        // surface stands in for it.
        var vp = SurfaceViewport;
        if (vp.Width <= 0 || vp.Height <= 0)
            vp = new Rect(0, 0, _surface.ActualWidth, _surface.ActualHeight);
        var (left, top) = MiniToolbarPlacement(sel, size, vp);
        // Placement is computed in surface space, then converted into the editor host's
        // coordinates where the bar is parented.
        var p = _surface.TranslatePoint(new Point(left, top), _editorHost);
        // Round to device pixels so the strip never straddles a pixel boundary.
        var dpi = VisualTreeHelper.GetDpi(this);
        Canvas.SetLeft(_mini, Math.Round(p.X * dpi.DpiScaleX) / dpi.DpiScaleX);
        Canvas.SetTop(_mini, Math.Round(p.Y * dpi.DpiScaleY) / dpi.DpiScaleY);
        Panel.SetZIndex(_mini, 100);
    }

    private Rect SelectionBoundsOnSurface()
    {
        var ed = _textEditor;
        if (ed == null) return Rect.Empty;
        var start = TextEditCharacterBounds(ed.Selection.Start, LogicalDirection.Forward)
                    ?? Rect.Empty;
        var end = TextEditCharacterBounds(ed.Selection.End, LogicalDirection.Backward)
                  ?? Rect.Empty;
        // When no character bounds are available, a 1-wide, 20*Zoom-high box at the editor's
        // origin stands in, so the toolbar still has an anchor.
        if (start.IsEmpty || double.IsInfinity(start.X))
            start = new Rect(ed.TranslatePoint(default,
                _surface), new Size(1, 20 * Zoom));
        // Infinite X marks bounds that have no position and are excluded from the union.
        if (!end.IsEmpty && !double.IsInfinity(end.X))
            start.Union(end);
        return start;
    }

    private void HideMiniToolbar()
    {
        if (_mini != null) _editorHost.Children.Remove(_mini);
    }

    // ---------------- presentation ----------------

    public bool Model3DPanZoom
    {
        get => (bool)GetValue(Model3DPanZoomProperty);
        set => SetValue(Model3DPanZoomProperty, value);
    }
}
