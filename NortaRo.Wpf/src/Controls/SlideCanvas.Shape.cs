using System.Windows;
using System.Windows.Input;
using NortaRo.Core.Model;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// The shape-drawing gesture and its point math.
/// </summary>
public partial class SlideCanvas
{
    /// <summary>
    /// Fires when a drag has finished on the surface: the end slide point and the snapped rectangle
    /// described in its <see cref="ShapeDrawing"/>. The shell decides what the gesture makes of the result —
    /// the canvas only draws it.
    /// </summary>
    public event EventHandler<ShapeDrawing>? ShapeDrawn;

    /// <summary>
    /// The one-shot shape-drawing gesture across slide/surface points. The gesture's
    /// controller sets it before arming the canvas; null restores ordinary selection. Cleared
    /// once a shape is drawn with a tool that is not locked, by another mouse button, or by the controller itself.
    /// </summary>
    public ShapeDrawTool? ShapeDrawTool
    {
        get => _shapeDrawTool;
        set
        {
            if (Equals(_shapeDrawTool, value)) return;
            // Changing tools mid-drag releases the capture taken on press, so the surface does not
            // keep the mouse.
            if (_shapeDrawStart is not null) _surface.ReleaseMouseCapture();
            _shapeDrawTool = value;
            _shapeDrawStart = null;
            _shapeDrawPointer = null;
            _guides = [];
            _surface.Cursor = value is null ? null : Cursors.Cross;
            if (value is not null)
            {
                CommitTextEdit();
                Focus();
            }

            _overlay.InvalidateVisual();
        }
    }

    /// <summary>The drag's rectangle right now (slide space), or null when nothing is being drawn.
    /// Exposed for tests and for a host that draws its own readouts.</summary>
    public Rect? ShapeDrawDraft
    {
        get => _shapeDrawStart is { } s && _shapeDrawPointer is { } p
            ? DrawnBox(s, p).Box
            : null;
    }

    /// <summary>The snap guides the draft is aligned to right now.</summary>
    public IReadOnlyList<SnapGuide> ShapeDrawGuides => _shapeDrawTool is null ? [] : _guides;

    /// <summary>
    /// Resets the snap state a shape drag is measured against, on every press.
    /// </summary>
    private void PrepareDrawSnap()
    {
        _snap.Clear();
        // The pull is six screen pixels whatever the zoom, given in slide units. At zoom 2 it is 3
        // slide units.
        _snap.Threshold = 6 / Zoom;
        _snap.GridSize = GridSize;
        // A grid size of zero or less turns grid snapping off even when it is enabled.
        _snap.SnapToGrid = SnapToGrid && GridSize > 0;
        _snap.SnapToObjects = SnapToObjects;

        // The slide frame and every guide, plus the visible objects on the active layer and the base layers.
        _snap.AddRect(new Rect(0, 0, _slideSize.Width, _slideSize.Height));
        AddGuideSnapLines();

        Layer layer = EffectiveActiveLayer;

        foreach (SceneNode n in _nodes)
        {
            if (n.Placement == PlacementKind.Root || n.Object.Hidden || n.Object.EditorHidden) continue;

            // Only objects on the active layer or a base layer are lined up against (9baccfea85b2).
            if (!ReferenceEquals(n.Layer, layer) && !n.Layer.IsBase) continue;

            // Rotated objects snap by their rotated bounds, not by their unrotated rectangle.
            _snap.AddObject(TransformMath.RotatedBounds(n.Rect, n.Rotation));
        }
    }

    /// <summary>The snapped point for a shape corner. Holding Alt
    /// turns the pull off.</summary>
    private (Point Point, IReadOnlyList<SnapGuide> Guides) SnapDrawPoint(Point p, Point anchor) =>
        (Mods & ModifierKeys.Alt) != 0 ? (p, []) : _snap.SnapPoint(p, anchor);

    private bool TryShapeDrawMouseDown(Point p, MouseButtonEventArgs e)
    {
        if (_shapeDrawTool is null) return false;
        // The press is taken even when it cancels the tool, so ordinary selection never sees it.
        e.Handled = true;

        if (e.ChangedButton != MouseButton.Left)
        {
            // Any other button cancels the gesture, with no trace (075ccfe97afd).
            ShapeDrawTool = null;
            return true;
        }

        PrepareDrawSnap();

        // The drag starts at the snapped press point.
        (Point start, IReadOnlyList<SnapGuide> guides) = SnapDrawPoint(p, p);

        _shapeDrawStart = start;
        // The raw point is stored as the pointer while the start is snapped; the draft snaps the
        // pointer again when it is drawn.
        _shapeDrawPointer = p;
        _guides = guides;
        _surface.CaptureMouse();
        _overlay.InvalidateVisual();
        return true;
    }

    private bool ShapeDrawMouseMove(Point p)
    {
        if (_shapeDrawTool is null) return false;
        _surface.Cursor = Cursors.Cross;
        if (_shapeDrawStart is null) return true;
        _shapeDrawPointer = p;
        _guides = DrawnBox(_shapeDrawStart.Value, p).Guides;
        _overlay.InvalidateVisual();
        return true;
    }

    private bool ShapeDrawMouseUp(Point p)
    {
        if (_shapeDrawTool is not { } tool || _shapeDrawStart is not { } start) return false;
        _shapeDrawPointer = p;

        // Press-and-release WITHOUT dragging reports an empty rectangle at the press point, flagged as bare,
        // so the shell can insert the shape's default geometry (8abd1d7dd1ce).
        bool bare = (ToSurface(p) - ToSurface(start)).Length < 3;
        (Rect rect, Point start3, Point end, IReadOnlyList<SnapGuide> _) =
            bare ? (new Rect(start, start), start, start, []) : DrawnBox(start, p);

        // LOCKED keeps the tool ACTIVE, ready for the next drag (9e11de05af35).
        if (tool.Locked)
        {
            _surface.ReleaseMouseCapture();
            _shapeDrawStart = null;
            _shapeDrawPointer = null;
            _guides = [];
            _overlay.InvalidateVisual();
        }
        else
        {
            ShapeDrawTool = null;
        }

        // The event fires after the gesture state is reset, so a handler may set a new tool
        // without it being overwritten afterwards.
        ShapeDrawn?.Invoke(this, new ShapeDrawing(tool.Key, rect, start3, end, bare));

        // Still locked and still the same tool: the next drag draws the next shape (643250a162db).
        if (tool.Locked && ReferenceEquals(_shapeDrawTool, tool))
        {
            _surface.Cursor = Cursors.Cross;
            Focus();
        }

        return true;
    }
}
