/*
 * Builds a WPF view that shows a panorama picture on a textured sphere inside a HelixViewport3D,
 * with a Canvas of marker buttons laid over it. Mouse, wheel and key handlers on the root grid all
 * go through Navigate, which clamps the new look, calls Update to turn and widen the camera and
 * move the markers, then raises LookChanged. Setting Look runs the same clamp and Update but
 * raises no event. Marker placement relies on _markers and the Canvas children sharing one order,
 * so SetMarkers rebuilds both together. The direction and projection maths come from PanoramaMath.
 */
using NortaRo.Core.Interactions;
using NortaRo.Wpf.Rendering;
using HelixToolkit.Wpf;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace NortaRo.App.Views.Panorama;

/// <summary>
/// Interactive panorama: an equirectangular picture mapped onto a radius-10
/// sphere seen from its centre by a perspective camera. The shown field of view
/// is widened where needed so the picture covers the view. You look around by
/// dragging, arrows, plus/minus keys, or the wheel. Marker pins are circular
/// buttons projected onto the shown view, so they sit on their place in the
/// picture and are hit-testable.
/// </summary>
public sealed class HelixPanoramaRenderer : IPanoramaRenderer
{
    /// <summary>
    /// Look changes are in degrees: KeyStep is the yaw, pitch or field-of-view change per key
    /// press, and WheelStep is the field-of-view change per wheel event.
    /// </summary>
    const double SphereRadius = 10, KeyStep = 5, WheelStep = 4;
    public const double MarkerSize = 28;
    /// <summary>
    /// Gives 49 by 97 = 4753 vertices and 48 × 96 × 2 = 9216 triangles, a cell of 3.75 degrees each
    /// way.
    /// </summary>
    const int Rings = 48, Segments = 96;

    readonly Grid _root;
    readonly HelixViewport3D _viewport;
    readonly Canvas _markerLayer;
    readonly ModelVisual3D _sphere;
    readonly PerspectiveCamera _camera;

    /// <summary>
    /// Item i here belongs to button i in _markerLayer.Children, which PositionMarkers depends on.
    /// </summary>
    IReadOnlyList<PanoramaMarker> _markers = Array.Empty<PanoramaMarker>();
    string? _selectedId;
    /// <summary>
    /// Last pointer position of the drag in progress, or null when no drag started on this view.
    /// </summary>
    Point? _dragFrom;
    bool _dragged;
    /// <summary>
    /// Starts straight ahead with a 75 degree view, already inside the ranges that Clamp enforces.
    /// </summary>
    PanoramaView _look = new(0, 0, 75);

    public HelixPanoramaRenderer()
    {
        _root = new Grid { Background = Brushes.Black, Focusable = true, ClipToBounds = true };
        // Every Helix camera control is switched off, so the camera moves only through this
        // class's handlers.
        _viewport = new HelixViewport3D
        {
            ShowViewCube = false,
            ShowCoordinateSystem = false,
            ShowCameraInfo = false,
            ShowFrameRate = false,
            IsHitTestVisible = true,
            IsRotationEnabled = false,
            IsPanEnabled = false,
            IsZoomEnabled = false,
            IsMoveEnabled = false,
            IsChangeFieldOfViewEnabled = false,
            IsInertiaEnabled = false,
        };
        // Added after the viewport, so the pins draw on top of the sphere and receive clicks
        // first.
        _markerLayer = new Canvas { IsHitTestVisible = true };
        _sphere = new ModelVisual3D();
        // The camera sits at the sphere's centre, and a far plane of 100 lies well beyond the
        // radius of 10.
        _camera = new PerspectiveCamera
        {
            Position = new Point3D(0, 0, 0),
            UpDirection = new Vector3D(0, 1, 0),
            NearPlaneDistance = 0.05,
            FarPlaneDistance = 100,
        };
        _viewport.Camera = _camera;
        _viewport.SetResourceReference(FrameworkElement.FocusVisualStyleProperty, "KeyboardFocusVisualInset");
        _viewport.Children.Add(new ModelVisual3D { Content = new AmbientLight(Colors.White) });
        _viewport.Children.Add(_sphere);
        _root.Children.Add(_viewport);
        _root.Children.Add(_markerLayer);

        // A new size changes the aspect, and with it the camera's field of view and every pin's
        // pixel position.
        _root.SizeChanged += (_, _) => Update();
        _root.MouseLeftButtonDown += OnDown;
        _root.MouseMove += OnMove;
        _root.MouseLeftButtonUp += OnUp;
        _root.MouseWheel += (_, e) =>
        {
            // A positive Delta (wheel turned away from the user) narrows the view, which zooms in.
            Navigate(0, 0, e.Delta > 0 ? -WheelStep : WheelStep);
            e.Handled = true;
        };
        _root.KeyDown += OnKey;
        // At construction the grid has no size yet, so Aspect falls back to 1.
        Update();
    }

    public FrameworkElement View => _root;

    public event EventHandler? LookChanged;
    public event EventHandler<string>? MarkerClicked;
    public event EventHandler<(double Lat, double Lon)>? DirectionActivated;

    public PanoramaView Look
    {
        get => _look;
        set
        {
            // Values from outside are clamped as well, and no LookChanged is raised, so the
            // caller's own assignment does not echo back.
            _look = Clamp(value);
            Update();
        }
    }

    /// <summary>Shows <paramref name="picture"/> mapped onto the sphere; null
    /// blanks the sphere.</summary>
    public void SetPicture(ImageSource? picture)
    {
        if (picture == null)
        {
            _sphere.Content = null;
            return;
        }
        // BackMaterial uses the same brush, so the picture shows whichever side of the triangles
        // faces the camera at the centre.
        var brush = new ImageBrush(picture) { ViewportUnits = BrushMappingMode.Absolute, TileMode = TileMode.None };
        brush.Freeze();
        _sphere.Content = new GeometryModel3D(SphereMesh(), new EmissiveMaterial(brush))
        {
            BackMaterial = new EmissiveMaterial(brush),
        };
    }

    /// <summary>Circular map pins on their places, the selected one drawn as
    /// selected; clicking one raises <see cref="MarkerClicked"/>.</summary>
    public void SetMarkers(IReadOnlyList<PanoramaMarker> markers, string? selectedId)
    {
        // The list order fixes the button order that PositionMarkers pairs them by.
        _markers = markers;
        _selectedId = selectedId;
        _markerLayer.Children.Clear();
        foreach (var marker in markers)
        {
            var selected = marker.Id == _selectedId;
            // Uses a default colour when the marker has none, and SteelBlue when the conversion
            // returns null.
            var color = WpfColors.ToBrush(marker.Color ?? "#2B7DE9", null) ?? Brushes.SteelBlue;
            var button = new Button
            {
                Width = MarkerSize,
                Height = MarkerSize,
                Padding = new Thickness(0),
                Tag = marker.Id,
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Content = MarkerVisuals.CreateButton(marker.IconKey, color, MarkerSize, false, selected),
                ToolTip = marker.Label,
                Focusable = false,
                Template = RoundTemplate(),
                Cursor = Cursors.Hand,
            };
            // Gives screen readers the label, since the visible content is an icon.
            AutomationProperties.SetName(button, marker.Label);
            // Marks Click as handled so it does not bubble further.
            button.Click += (_, e) =>
            {
                MarkerClicked?.Invoke(this, marker.Id);
                e.Handled = true;
            };
            _markerLayer.Children.Add(button);
        }
        // Places the new buttons at once for the current look.
        PositionMarkers();
    }

    /// <summary>Equirectangular direction under a root point; null when the
    /// view has no size yet.</summary>
    public (double Lat, double Lon)? DirectionAt(Point point)
    {
        if (_root.ActualWidth < 1 || _root.ActualHeight < 1)
        {
            return null;
        }
        // Maps the point to -1..1 in both axes with v pointing up; for width 800, X = 600 gives u
        // = 0.5, and Y = 0 gives v = 1.
        var u = point.X / _root.ActualWidth * 2 - 1;
        var v = 1 - point.Y / _root.ActualHeight * 2;
        (var yaw, var pitch) = PanoramaMath.Sample(u, v, _look.Yaw, _look.Pitch, ShownFov, Aspect);
        return PanoramaMath.FromPicture(yaw, pitch);
    }

    /// <summary>
    /// Avoids dividing by zero before layout.
    /// </summary>
    double Aspect => _root.ActualHeight < 1 ? 1 : _root.ActualWidth / _root.ActualHeight;

    /// <summary>The field of view actually shown: the requested one, widened if
    /// needed so the picture covers the view.</summary>
    double ShownFov => PanoramaMath.CoverFov(_look.Fov, Aspect);

    /// <summary>
    /// Yaw is wrapped, pitch stays clear of the poles at ±85, and the field of view stays between
    /// 30 and 110.
    /// </summary>
    static PanoramaView Clamp(PanoramaView v) => new(
        PanoramaMath.WrapYaw(v.Yaw),
        Math.Clamp(v.Pitch, -85, 85),
        Math.Clamp(v.Fov, 30, 110));

    void Update()
    {
        (var dirX, var dirY, var dirZ) = PanoramaMath.Direction(_look.Yaw, _look.Pitch);
        // Scene mirror: the direction the user looks along equals the un-mirrored main viewport camera's look direction.
        _camera.LookDirection = new Vector3D(-dirX, dirY, dirZ);
        // WPF's FieldOfView is horizontal, so the vertical ShownFov is converted: 75° at a 16:9
        // aspect gives 2·atan(tan 37.5° × 1.778) ≈ 107.5°.
        _camera.FieldOfView = 2 * Math.Atan(Math.Tan(ShownFov * Math.PI / 360) * Aspect) * 180 / Math.PI;
        PositionMarkers();
    }

    void PositionMarkers()
    {
        var width = _root.ActualWidth;
        var height = _root.ActualHeight;
        // Both counts bound the loop, so a mismatch cannot index past either list.
        for (var i = 0; i < _markerLayer.Children.Count && i < _markers.Count; i++)
        {
            var marker = _markers[i];
            (var u, var v, var inSight) = PanoramaMath.Project(marker.Yaw, marker.Pitch, _look.Yaw, _look.Pitch, ShownFov, Aspect);
            var button = (FrameworkElement)_markerLayer.Children[i];
            // The 5% margin keeps pins whose centres sit just past the edge visible, so they do
            // not pop out while still partly on screen.
            var shown = inSight && Math.Abs(u) <= 1.05 && Math.Abs(v) <= 1.05;
            button.Visibility = shown ? Visibility.Visible : Visibility.Collapsed;
            // Turns u from -1..1 into pixels and centres the button: u = 0 at width 800 gives 400
            // - 14 = 386.
            Canvas.SetLeft(button, (u * 0.5 + 0.5) * width - button.Width / 2);
            // v = 1 maps to the top edge, so Top = -14 there.
            Canvas.SetTop(button, (0.5 - v * 0.5) * height - button.Height / 2);
        }
    }

    void Navigate(double dYaw, double dPitch, double dFov)
    {
        // Every relative change goes through Clamp, so yaw wraps and pitch and field of view stop
        // at their limits.
        _look = Clamp(new PanoramaView(_look.Yaw + dYaw, _look.Pitch + dPitch, _look.Fov + dFov));
        Update();
        LookChanged?.Invoke(this, EventArgs.Empty);
    }

    void OnDown(object sender, MouseButtonEventArgs e)
    {
        // Takes keyboard focus so the arrow and zoom keys reach OnKey.
        _root.Focus();
        // A double click raises DirectionActivated instead of starting a drag; it does nothing
        // while the view has no size.
        if (e.ClickCount == 2 && DirectionAt(e.GetPosition(_root)) is { } direction)
        {
            DirectionActivated?.Invoke(this, direction);
            e.Handled = true;
            return;
        }
        _dragFrom = e.GetPosition(_root);
        _dragged = false;
        // Capture keeps moves and the release coming even when the pointer leaves the view.
        _root.CaptureMouse();
    }

    void OnMove(object sender, MouseEventArgs e)
    {
        if (_dragFrom is null || e.LeftButton != MouseButtonState.Pressed)
        {
            return;
        }
        var point = e.GetPosition(_root);
        // Drag the scene as if grabbing it.
        var degPerPixel = ShownFov / Math.Max(1, _root.ActualHeight);
        var dx = point.X - _dragFrom.Value.X;
        var dy = point.Y - _dragFrom.Value.Y;
        // Moves under one pixel in total are ignored without resetting _dragFrom, so small steps
        // add up until they pass the threshold.
        if (Math.Abs(dx) + Math.Abs(dy) < 1)
        {
            return;
        }
        _dragged = true;
        _dragFrom = point;
        // Dragging right lowers yaw and dragging down raises pitch, so the picture follows the
        // pointer.
        Navigate(-dx * degPerPixel, dy * degPerPixel, 0);
    }

    void OnUp(object sender, MouseButtonEventArgs e)
    {
        _dragFrom = null;
        _root.ReleaseMouseCapture();
    }

    void OnKey(object sender, KeyEventArgs e)
    {
        // Only the keys listed below are marked handled, so other keys keep routing.
        var handled = true;
        switch (e.Key)
        {
            case Key.Left: Navigate(-KeyStep, 0, 0); break;
            case Key.Right: Navigate(KeyStep, 0, 0); break;
            case Key.Up: Navigate(0, KeyStep, 0); break;
            case Key.Down: Navigate(0, -KeyStep, 0); break;
            // Plus narrows the view by 5 degrees (zoom in), and minus widens it.
            case Key.Add:
            case Key.OemPlus: Navigate(0, 0, -KeyStep); break;
            case Key.Subtract:
            case Key.OemMinus: Navigate(0, 0, KeyStep); break;
            default: handled = false; break;
        }
        e.Handled = handled;
    }

    /// <summary>The sphere: Segments+1 columns by Rings+1 rows. Texture u 0..1
    /// follows yaw, v 0..1 follows pitch from top to bottom.</summary>
    public static MeshGeometry3D SphereMesh()
    {
        var mesh = new MeshGeometry3D();
        for (var ring = 0; ring <= Rings; ring++)
        {
            // Rows run from pitch 90 at ring 0 down to -90 at ring 48.
            var pitch = 90 - 180.0 * ring / Rings;
            for (var segment = 0; segment <= Segments; segment++)
            {
                // Columns run from -180 to 180; the first and last share positions but get texture
                // u 0 and 1, so the picture's edges meet at that seam.
                var yaw = -180 + 360.0 * segment / Segments;
                (var x, var y, var z) = PanoramaMath.Direction(yaw, pitch);
                // Mirrored left-right, matching the camera's mirrored look direction.
                mesh.Positions.Add(new Point3D(-x * SphereRadius, y * SphereRadius, z * SphereRadius));
                mesh.TextureCoordinates.Add(new Point(segment / (double)Segments, ring / (double)Rings));
            }
        }
        // One more column than segments, because of the duplicated seam column.
        var columns = Segments + 1;
        for (var ring = 0; ring < Rings; ring++)
        {
            for (var segment = 0; segment < Segments; segment++)
            {
                // a is a cell's upper-left vertex and c the one below it; the cell splits into
                // triangles (a, c, a+1) and (a+1, c, c+1), e.g. (0, 97, 1) and (1, 97, 98) for the
                // first cell.
                var a = ring * columns + segment;
                var c = a + columns;
                foreach (var i in new[] { a, c, a + 1, a + 1, c, c + 1 })
                {
                    mesh.TriangleIndices.Add(i);
                }
            }
        }
        // Freezing makes the mesh read-only.
        mesh.Freeze();
        return mesh;
    }

    /// <summary>
    /// Builds a fresh template per button: a Border with corner radius 13, just under half of
    /// MarkerSize, whose background and border come from the button, with the content centred
    /// inside.
    /// </summary>
    static ControlTemplate RoundTemplate()
    {
        var border = new FrameworkElementFactory(typeof(Border));
        border.SetValue(Border.CornerRadiusProperty, new CornerRadius(13));
        border.SetBinding(Border.BackgroundProperty, new System.Windows.Data.Binding("Background") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
        border.SetBinding(Border.BorderBrushProperty, new System.Windows.Data.Binding("BorderBrush") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
        border.SetBinding(Border.BorderThicknessProperty, new System.Windows.Data.Binding("BorderThickness") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
        var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
        presenter.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
        presenter.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        border.AppendChild(presenter);
        return new ControlTemplate(typeof(Button)) { VisualTree = border };
    }
}
