/*
 * Runs three editing modes on the slide canvas: background removal, comment count bubbles and
 * picture cropping. In background removal, presses, moves and releases on a target picture add
 * keep or remove marks (stored as 0..1 fractions of the source picture) or drag out a keep area.
 * Each release recomputes the target, and the overlay redraws the picture, its tint, the marks and
 * the area. A floating toolbar switches tools and commits or discards the changes. In crop mode, a
 * press on a handle or inside a single selected picture starts a crop drag, which writes the
 * document through the undo manager on each move and is reverted by one undo when cancelled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using NortaRo.Core.Commands;
using NortaRo.Core.Media.Imaging;
using NortaRo.Core.Model;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;
using WpfCanvas = System.Windows.Controls.Canvas;

namespace NortaRo.Wpf.Controls;
public partial class SlideCanvas : Control, IFreeformCanvas, IHotspotCanvas, IAnimationCanvas, IShapeDrawCanvas, ITableTarget, ITablePenTarget, ITextEditTarget
{
    /// <summary>
    /// Adds a mark to the Keep list for the Keep tool and to the Remove list otherwise, clamping
    /// both coordinates into 0..1. The list is never changed in place: a new array is built and a
    /// new Cut value is assigned with `with`.
    /// </summary>
    private static void AddMark(BackgroundTarget t, BackgroundRemovalTool tool, (double X, double Y) at)
    {
        IReadOnlyList<(double, double)> existing = tool == BackgroundRemovalTool.Keep ? t.Cut.Keep : t.Cut.Remove;
        // A list that already holds 500 marks silently ignores any further marks.
        if (existing.Count >= 500) return;
        var shapes = existing.Append((Math.Clamp(at.X, 0, 1), Math.Clamp(at.Y, 0, 1))).ToArray();
        t.Cut = tool == BackgroundRemovalTool.Keep ? t.Cut with { Keep = shapes } : t.Cut with { Remove = shapes };
    }
    /// <summary>
    /// Scans the targets from last to first, so where pictures overlap the one later in the list
    /// wins. Targets whose image has no scene node are skipped, and the hit test uses the rotated
    /// frame.
    /// </summary>
    private BackgroundTarget? TargetAt(Point screen)
    {
        for (int i = _bgTargets.Count - 1; i >= 0; i--)
            if (_nodeMap.TryGetValue(_bgTargets[i].Image, out SceneNode? node) && InsideRotated(node, screen))
                return _bgTargets[i];
        return null;
    }
    private (double X, double Y) Fraction(BackgroundTarget t, Point screen)
    {
        // A target without a node maps every point to (0, 0). Otherwise the screen point is turned
        // into frame-local coordinates and then into a fraction of the source picture.
        if (!_nodeMap.TryGetValue(t.Image, out SceneNode? node)) return (0, 0);
        Point local = FrameLocal(node, screen);
        return PicturePixelMap.SourceFraction(t.Image, node.Rect.Width, node.Rect.Height, t.Width, t.Height, local.X, local.Y);
    }
    private bool TryBackgroundRemovalMouseDown(Point screen, MouseButtonEventArgs e)
    {
        // While any target exists, every press is marked handled, even one outside all pictures. A
        // press outside all of them commits the changes.
        if (_bgTargets.Count == 0) return false;
        e.Handled = true;
        BackgroundTarget? target = TargetAt(screen);
        if (target == null) { KeepBackgroundChanges(); return true; }
        (double X, double Y) at = Fraction(target, screen);
        _bgDrag = new BackgroundDrag { Target = target, Start = at, Current = at, LastScreen = screen };
        // Keep and Remove place a mark at the press point at once, so a click without movement
        // still leaves a dot. Area only records the start corner.
        if (_bgTool != BackgroundRemovalTool.Area) AddMark(target, _bgTool, at);
        // Capturing the mouse keeps move and up events arriving when the pointer leaves the
        // surface.
        _surface.CaptureMouse();
        _overlay.InvalidateVisual();
        return true;
    }
    private bool BackgroundRemovalMouseMove(Point screen)
    {
        BackgroundDrag? drag = _bgDrag;
        if (drag == null) return false;
        // Current is updated on every move, so the Area rectangle drawn by the overlay follows the
        // pointer.
        drag.Current = Fraction(drag.Target, screen);
        if (_bgTool != BackgroundRemovalTool.Area)
        {
            _nodeMap.TryGetValue(drag.Target.Image, out SceneNode? n);
            // Mark spacing in screen pixels is 3% of the frame's shorter side times Zoom, with a
            // floor of 2, or 6 when the node is gone. For example, a 200×100 frame at Zoom 1.5
            // gives 0.03·100·1.5 = 4.5 px.
            double spacing = n == null ? 6 : 0.03 * Math.Min(n.Rect.Width, n.Rect.Height) * Zoom;
            // LastScreen moves only when a mark is added, so the distance is measured from the
            // last mark and not from the last event. Slow drags still lay down marks.
            if ((screen - drag.LastScreen).Length < Math.Max(2, spacing)) return true;
            drag.LastScreen = screen;
            AddMark(drag.Target, _bgTool, drag.Current);
        }
        _overlay.InvalidateVisual();
        return true;
    }
    private bool BackgroundRemovalMouseUp()
    {
        BackgroundDrag? drag = _bgDrag;
        if (drag == null) return false;
        // The drag is cleared and the capture released before any work, so a later move is not
        // treated as part of this drag.
        _bgDrag = null;
        _surface.ReleaseMouseCapture();
        if (_bgTool == BackgroundRemovalTool.Area)
        {
            // Normalizes the two corners into a rectangle. For example, Start (0.8, 0.1) and
            // Current (0.2, 0.5) give x 0.2, y 0.1, w 0.6, h 0.4.
            double x = Math.Min(drag.Start.X, drag.Current.X), y = Math.Min(drag.Start.Y, drag.Current.Y);
            double w = Math.Abs(drag.Start.X - drag.Current.X), h = Math.Abs(drag.Start.Y - drag.Current.Y);
            // A box narrower or shorter than 2% of the picture is ignored, so a plain click keeps
            // the previous area.
            if (w >= 0.02 && h >= 0.02) drag.Target.Cut = drag.Target.Cut.WithArea(x, y, w, h);
        }
        // Recompute runs after every release, whether marks or the area changed.
        Recompute(drag.Target);
        _overlay.InvalidateVisual();
        return true;
    }
    private bool BackgroundRemovalKeyDown(Key key)
    {
        // Enter and Escape are claimed only while targets exist. Other keys return false so other
        // handlers can take them.
        if (_bgTargets.Count == 0) return false;
        switch (key)
        {
            case Key.Enter: KeepBackgroundChanges(); return true;
            case Key.Escape: CancelBackgroundRemoval(); return true;
        }
        return false;
    }
    private void DrawBackgroundRemovalOverlay(DrawingContext dc)
    {
        if (_bgTargets.Count == 0) return;
        // If any target's image has lost its scene node, the whole session is cancelled through
        // the dispatcher, after this draw pass, and nothing is drawn now.
        if (_bgTargets.Any(t => !_nodeMap.ContainsKey(t.Image)))
        {
            Dispatcher.BeginInvoke(new Action(CancelBackgroundRemoval));
            return;
        }
        foreach (BackgroundTarget t in _bgTargets)
        {
            SceneNode node = _nodeMap[t.Image];
            Rect rect = ToSurface(node.Rect);
            (double X, double Y, double W, double H) crop = PicturePixelMap.SourceRect(t.Image, node.Rect.Width, node.Rect.Height, t.Width, t.Height);
            var whole = new Rect(rect.X + crop.X * Zoom, rect.Y + crop.Y * Zoom, crop.W * Zoom, crop.H * Zoom);
            // A mark's fraction of the picture, as a point on the drawn picture.
            Point Off((double X, double Y) f) => new(whole.X + f.X * whole.Width, whole.Y + f.Y * whole.Height);
            bool rotated = node.Rotation != 0;
            // The rotation is pushed before the clip, so the clip and all drawing below happen in
            // the frame's rotated space. This push needs the matching Pop at the end of the loop.
            if (rotated)
            {
                Point pivot = TransformMath.Center(rect);
                dc.PushTransform(new RotateTransform(node.Rotation, pivot.X, pivot.Y));
            }
            // Clipping to the frame hides the parts of the source picture that lie outside it.
            dc.PushClip(new RectangleGeometry(rect));
            // White is painted under the picture so removed or transparent parts show against
            // white.
            dc.DrawRectangle(Brushes.White, null, rect);
            dc.DrawImage(t.Picture, whole);
            if (t.Tint != null) dc.DrawImage(t.Tint, whole);
            // Mark size is 6% of the drawn picture's shorter side, at least 3 px, drawn as a dot
            // of radius r/2. For example, a 300×200 picture gives r 12 and dots 12 px across.
            double r = Math.Max(3, 0.06 * Math.Min(whole.Width, whole.Height));
            var keep = new SolidColorBrush(KeepMarkColor) { Opacity = 0.55 };
            var removeBrush = new SolidColorBrush(RemoveMarkColor) { Opacity = 0.55 };
            foreach ((double X, double Y) p in t.Cut.Keep) dc.DrawEllipse(keep, null, Off(p), r / 2, r / 2);
            foreach ((double X, double Y) p in t.Cut.Remove) dc.DrawEllipse(removeBrush, null, Off(p), r / 2, r / 2);
            // The area is stored as fractions. During an Area drag on this target, the live drag
            // box replaces the stored one.
            var area = new Rect(Off((t.Cut.X, t.Cut.Y)), Off((t.Cut.X + t.Cut.Width, t.Cut.Y + t.Cut.Height)));
            BackgroundDrag? drag = _bgDrag;
            if (drag != null && drag.Target == t && _bgTool == BackgroundRemovalTool.Area)
                area = new Rect(Off(drag.Start), Off(drag.Current));
            dc.DrawRectangle(null, new Pen(Brushes.DeepSkyBlue, 1.5) { DashStyle = new DashStyle([4, 2], 0) }, area);
            // Pops only the clip, so the 2 px frame border below is not cut off at the frame's
            // edge. The rotation stays in place until the second Pop.
            dc.Pop();
            dc.DrawRectangle(null, new Pen(new SolidColorBrush(BackgroundTint), 2), rect);
            if (rotated) dc.Pop();
        }
        // The toolbar is repositioned on every draw so it follows zoom and moved pictures.
        PlaceBackgroundToolbar();
    }
    private void ShowBackgroundToolbar()
    {
        // The toolbar is built once and reused. Each later call only re-adds it to the host if
        // needed and places it.
        if (_bgToolbar == null)
        {
            var stack = new StackPanel { Orientation = Orientation.Horizontal };
            foreach ((BackgroundRemovalTool tool, string text, string icon, string tip) in new[]
            {
                (BackgroundRemovalTool.Area, "Change Area", "Icon.Crop", "Drag a box around the subject: everything outside it is removed"),
                (BackgroundRemovalTool.Keep, "Mark Areas to Keep", "Icon.MarkKeep", "Paint over parts of the subject that are tinted but should stay"),
                (BackgroundRemovalTool.Remove, "Mark Areas to Remove", "Icon.MarkRemove", "Paint over background that is not tinted but should go"),
            })
            {
                // Toggle buttons are not focusable, so clicking them does not move keyboard focus
                // off the canvas. Each one is recorded in _bgToolButtons under its tool.
                var b = new ToggleButton { Content = ToolbarContent(text, icon), ToolTip = tip, Focusable = false, Padding = new Thickness(6, 3, 6, 3), Margin = new Thickness(0, 0, 4, 0) };
                b.Click += (_, _) => BackgroundRemovalTool = tool;
                AutomationProperties.SetName(b, text);
                _bgToolButtons[tool] = b;
                stack.Children.Add(b);
            }
            stack.Children.Add(ToolbarButton("Clear Marks", "Icon.ClearFormatting", "Remove all keep and remove marks", ClearBackgroundMarks));
            stack.Children.Add(new Separator { Margin = new Thickness(4, 2, 8, 2) });
            stack.Children.Add(ToolbarButton("Keep Changes", "Icon.Check", "Remove the tinted parts (Enter)", KeepBackgroundChanges));
            stack.Children.Add(ToolbarButton("Discard All Changes", "Icon.Cancel", "Bring back the whole picture", DiscardBackgroundChanges));
            _bgToolbar = new Border
            {
                Child = stack, Padding = new Thickness(4), CornerRadius = new CornerRadius(4),
                BorderThickness = new Thickness(1), BorderBrush = new SolidColorBrush(Color.FromRgb(176, 176, 176)),
                Background = Brushes.White,
                Effect = new DropShadowEffect { BlurRadius = 6, ShadowDepth = 1, Opacity = 0.4 },
            };
            TextElement.SetForeground(_bgToolbar, Brushes.Black);
            // Left-button presses and releases on the toolbar are marked handled so they are not
            // treated as canvas presses further up the route.
            _bgToolbar.MouseLeftButtonDown += (_, e) => e.Handled = true;
            _bgToolbar.MouseLeftButtonUp += (_, e) => e.Handled = true;
            AutomationProperties.SetName(_bgToolbar, "Background Removal");
            AutomationProperties.SetAutomationId(_bgToolbar, "BackgroundRemovalToolbar");
            // A ZIndex of 95 keeps the toolbar above host children with a lower ZIndex.
            WpfCanvas.SetZIndex(_bgToolbar, 95);
        }
        if (!_editorHost.Children.Contains(_bgToolbar)) _editorHost.Children.Add(_bgToolbar);
        PlaceBackgroundToolbar();
    }
    /// <summary>Toolbar visible while the tool runs; null otherwise.</summary>
    public FrameworkElement? BackgroundRemovalToolbar => _bgToolbar?.Parent == null ? null : _bgToolbar;
    private void PlaceBackgroundToolbar()
    {
        // Does nothing until the toolbar exists and targets are active.
        if (_bgToolbar == null || _bgTargets.Count == 0) return;
        Rect shapes = Rect.Empty;
        foreach (BackgroundTarget t in _bgTargets)
            if (_nodeMap.TryGetValue(t.Image, out SceneNode? n))
                shapes.Union(ToSurface(TransformMath.RotatedBounds(n.Rect, n.Rotation)));
        if (shapes.IsEmpty) return;
        // Measuring with unlimited space gives the toolbar's natural height even before its first
        // layout pass.
        _bgToolbar.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        double height = _bgToolbar.DesiredSize.Height;
        // The toolbar goes above the pictures, DividerHit away, when it fits below the surface
        // top, and below them otherwise. For example, with a union top of 30 and a toolbar height
        // of 32, it always goes below.
        double top = shapes.Top - height - DividerHit >= 0 ? shapes.Top - height - DividerHit : shapes.Bottom + DividerHit;
        WpfCanvas.SetLeft(_bgToolbar, Math.Max(0, shapes.Left));
        WpfCanvas.SetTop(_bgToolbar, Math.Max(0, top));
    }
    /// <summary>
    /// The icon is looked up by key in the application resources. With no application, a missing
    /// key or a non-image resource, the Image is left empty and only the text shows.
    /// </summary>
    private static object ToolbarContent(string text, string icon)
    {
        return new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Children =
            {
                new System.Windows.Controls.Image { Width = 16, Height = 16, Margin = new Thickness(0, 0, 4, 0), Source = System.Windows.Application.Current?.TryFindResource(icon) as ImageSource },
                new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center },
            },
        };
    }
    /// <summary>
    /// A plain, non-focusable push button that runs the given action on click. It shares content
    /// and spacing with the tool toggles.
    /// </summary>
    private static Button ToolbarButton(string text, string icon, string tip, Action run)
    {
        var b = new Button { Content = ToolbarContent(text, icon), ToolTip = tip, Focusable = false, Padding = new Thickness(6, 3, 6, 3), Margin = new Thickness(0, 0, 4, 0) };
        b.Click += (_, _) => run();
        AutomationProperties.SetName(b, text);
        return b;
    }
    // ------------------------------------------------------------- comments
    public IReadOnlyList<CommentMarker> CommentMarkers
    {
        // Wrapper over the CommentMarkersProperty dependency property.
        get => (IReadOnlyList<CommentMarker>)GetValue(CommentMarkersProperty);
        set => SetValue(CommentMarkersProperty, value);
    }
    /// <summary>Small count bubbles, one per marker: anchored to the named object when it still
    /// exists, otherwise lined up near the slide's top-right corner.</summary>
    private void DrawCommentMarkers(DrawingContext dc, Rect slideRect)
    {
        IReadOnlyList<CommentMarker>? markers = CommentMarkers;
        if (markers == null || markers.Count <= 0) return;
        // Using the overlay's DPI keeps the count text sized for the monitor it is shown on.
        double pixelsPerDip = VisualTreeHelper.GetDpi(_overlay).PixelsPerDip;
        var stroke = new Pen(Brushes.White, 1.5);
        int unnamed = 0;
        foreach (CommentMarker marker in markers)
        {
            System.Windows.Point at;
            // A marker whose ObjectId matches no node falls into the corner row, just like one
            // with no ObjectId. Each marker scans _nodes linearly.
            if (marker.ObjectId != null && _nodes.FirstOrDefault(n => n.Object.Id == marker.ObjectId) is SceneNode node)
                at = new System.Windows.Point(ToSurface(node.Rect).Right - DividerHit, ToSurface(node.Rect).Top - DividerHit);
            else
            {
                // Unanchored bubbles step leftward from the slide's top-right corner by BarButton
                // each. For example, the third sits at Right − DividerHit − 4 − 2·BarButton.
                at = new System.Windows.Point(slideRect.Right - DividerHit - 4 - unnamed * BarButton, slideRect.Top + DividerHit + 4);
                unnamed++;
            }
            Brush fill = marker.AllResolved ? s_markerDone : s_markerOpen;
            // The 20×20 bubble's top-left corner is offset by DividerHit up and left from the
            // anchor point.
            var bubble = new Rect(at.X - DividerHit, at.Y - DividerHit, 20, 20);
            dc.DrawRoundedRectangle(fill, stroke, bubble, 6, 6);
            var label = new FormattedText(marker.Count.ToString(CultureInfo.InvariantCulture), CultureInfo.CurrentUICulture,
                System.Windows.FlowDirection.LeftToRight, s_labelFace, 11, Brushes.Black, pixelsPerDip) { TextAlignment = TextAlignment.Center };
            dc.DrawText(label, new System.Windows.Point(at.X, at.Y - label.Height / 2));
        }
    }
    public event EventHandler? CropModeChanged;
    /// <summary>Crop mode: while on, dragging a picture's handles changes its crop instead of its
    /// frame, and Escape leaves the mode.</summary>
    public bool CropMode
    {
        get => _cropMode;
        set
        {
            // Setting the same value does nothing and raises no event.
            if (_cropMode == value) return;
            // An active crop drag is cancelled before the mode changes, which reverts anything it
            // wrote.
            if (_cropDrag != null) CropDragCancel();
            _cropMode = value;
            _overlay.InvalidateVisual();
            UpdateEditButton();
            CropModeChanged?.Invoke(this, EventArgs.Empty);
        }
    }
    /// <summary>The picture crop mode applies to: in crop mode only, a single selected picture
    /// that is frame-placed.</summary>
    private (ImageObject Image, SceneNode Node)? CropTarget()
    {
        if (!_cropMode || Selection is not { Count: 1 }) return null;
        if (Selection.Primary is not ImageObject img) return null;
        // Only pictures with Root placement can be cropped. Pictures placed any other way are left
        // to the normal handlers.
        if (!_nodeMap.TryGetValue(img, out SceneNode? node) || node.Placement != PlacementKind.Root) return null;
        return (img, node);
    }
    /// <summary>Handle points around a rect, clockwise from the top-left corner.</summary>
    private static IEnumerable<(HandleKind Kind, System.Windows.Point At)> CropHandles(Rect r)
    {
        // The order matters for hit testing. On a frame smaller than the 9 px hit radius, several
        // handles overlap, and the first one in this order wins.
        double cx = r.X + r.Width / 2, cy = r.Y + r.Height / 2;
        yield return (HandleKind.TopLeft, new System.Windows.Point(r.Left, r.Top));
        yield return (HandleKind.Top, new System.Windows.Point(cx, r.Top));
        yield return (HandleKind.TopRight, new System.Windows.Point(r.Right, r.Top));
        yield return (HandleKind.Right, new System.Windows.Point(r.Right, cy));
        yield return (HandleKind.BottomRight, new System.Windows.Point(r.Right, r.Bottom));
        yield return (HandleKind.Bottom, new System.Windows.Point(cx, r.Bottom));
        yield return (HandleKind.BottomLeft, new System.Windows.Point(r.Left, r.Bottom));
        yield return (HandleKind.Left, new System.Windows.Point(r.Left, cy));
    }
    private bool TryCropMouseDown(Point screen, System.Windows.Point p, MouseButtonEventArgs e)
    {
        // Handles are tested against the surface point `screen`, while the drag start and the
        // inside test use `p`, which is in node.Rect's coordinates.
        if (CropTarget() is not (ImageObject img, SceneNode node)) return false;
        Rect r = ToSurface(node.Rect);
        foreach ((HandleKind kind, System.Windows.Point at) in CropHandles(r))
        {
            if ((at - screen).Length > 9) continue;
            var crop = CropOf(img);
            // Frame0 and Crop0 keep the starting values. Every move recomputes Frame and Crop from
            // them and the total offset.
            _cropDrag = new CropDrag { Image = img, Handle = kind, Frame0 = node.Rect, Crop0 = crop,
                Start = p, Frame = node.Rect, Crop = crop };
            // Undo merging is sealed before the drag, as it is again in CropDragCancel.
            Undo?.SealMerge();
            _surface.CaptureMouse();
            e.Handled = true;
            return true;
        }
        // A single click inside the image pans the crop window over it instead of dragging
        // the frame. Rotated pictures are left alone.
        if (e.ClickCount == 1 && node.Rotation == 0 && node.Rect.Contains(p) && ((Mods & (ModifierKeys.Control | ModifierKeys.Shift)) == 0))
        {
            var crop = CropOf(img);
            _cropDrag = new CropDrag { Image = img, Handle = HandleKind.None, Pan = true,
                Frame0 = node.Rect, Crop0 = crop, Start = p, Frame = node.Rect, Crop = crop };
            Undo?.SealMerge();
            _surface.CaptureMouse();
            e.Handled = true;
            return true;
        }
        return false;
    }
    private bool CropHoverCursor(Point screen, System.Windows.Point p)
    {
        // Mirrors the hit tests in TryCropMouseDown, so the cursor shows what a press here would
        // do. Click count and modifiers are not checked.
        if (CropTarget() is not (ImageObject _, SceneNode node)) return false;
        Rect r = ToSurface(node.Rect);
        foreach ((HandleKind kind, System.Windows.Point at) in CropHandles(r))
            if ((at - screen).Length <= 9)
            {
                _surface.Cursor = CursorFor(kind);
                return true;
            }
        // Inside the image: the point where a click pans the window.
        if (node.Rotation == 0 && node.Rect.Contains(p))
        {
            _surface.Cursor = System.Windows.Input.Cursors.SizeAll;
            return true;
        }
        return false;
    }
    /// <summary>Escape or Enter leaves crop mode; Enter during a drag cancels that drag instead.</summary>
    private bool CropKeyDown(Key key)
    {
        if (!_cropMode) return false;
        if (key == Key.Enter && _cropDrag != null) { CropDragCancel(); return true; }
        if (key == Key.Escape || key == Key.Enter) { CropMode = false; return true; }
        return false;
    }
    private void CropDragCancel()
    {
        CropDrag? drag = _cropDrag;
        if (drag == null) return;
        // The drag is cleared first, so a move arriving during cleanup does nothing.
        _cropDrag = null;
        if (_surface.IsMouseCaptured) _surface.ReleaseMouseCapture();
        // Only a drag that reached the document changed anything; a press-and-release in the
        // middle of an image must not spend an undo step on an identical value.
        if (drag.Executed)
        {
            UndoManager? undo = Undo;
            // Undoes the latest undo step once, then flushes so the canvas shows the restored
            // values.
            if (undo is { CanUndo: true }) { undo.Undo(); FlushUpdate(); }
        }
        Undo?.SealMerge();
        _overlay.InvalidateVisual();
    }
    /// <summary>Geometry for a crop drag: a pan moves the crop window over the image and leaves
    /// the frame alone; otherwise the dragged handle moves an edge or corner of the crop.
    /// Executed records whether a change has reached the document.</summary>
    private void CropDragMove(System.Windows.Point p)
    {
        // Offsets are always taken from Start and applied to Frame0 and Crop0, not to the previous
        // step, so rounding does not build up over a long drag.
        if (_cropDrag is not CropDrag drag) return;
        if (drag.Pan)
        {
            drag.Frame = drag.Frame0;
            drag.Crop = CropMath.Pan(drag.Frame0, drag.Crop0, p.X - drag.Start.X, p.Y - drag.Start.Y);
        }
        else
        {
            (drag.Frame, drag.Crop) = CropMath.Drag(drag.Frame0, drag.Crop0, drag.Handle, p.X - drag.Start.X, p.Y - drag.Start.Y);
        }
        // Once a drag has written, every move writes again, even one back at the start, so
        // returning to the start stores the original values. Without an undo manager, nothing is
        // written, but the overlay still shows the drag.
        if (Undo != null && (drag.Executed || drag.Frame != drag.Frame0 || drag.Crop != drag.Crop0))
        {
            Undo.Execute(CropWrites(drag));
            drag.Executed = true;
            FlushUpdate();
        }
        _overlay.InvalidateVisual();
    }
    private CropValues CropOf(ImageObject img)
    {
        // Reads the crop in effect for the image under its current write state and copies its four
        // edges into CropValues.
        PictureCrop c = StateLook.CropFor(img, WriteStateFor(img));
        return new CropValues(c.Left, c.Top, c.Right, c.Bottom);
    }
}
