/*
 * Runs a timed zoom-camera preview of a zoom region by layering a camera matrix and a clip over
 * the slide content on a 16 ms render-priority timer, then restores the plain view when the run
 * ends or is stopped. PreviewZoomRegion must store the run in _zoomPreview before ticking.
 * TickZoomPreview reads that field, and StopZoomPreview clears it and resets the content. The file
 * also routes viewport, scroll, right-click, mouse-leave and lost-capture events into surface,
 * ruler, hover and gesture updates. It adds small coordinate and grid helpers, and declares the
 * private state objects that each drag, gesture and animation preview carries from press to
 * release.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using NortaRo.Core.Animation;
using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.Media.Imaging;
using NortaRo.Core.Model;
using NortaRo.Core.Models3D;
using NortaRo.Core.Shapes;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;

namespace NortaRo.Wpf.Controls;

public partial class SlideCanvas : Control, IFreeformCanvas, IHotspotCanvas, IAnimationCanvas,
    IShapeDrawCanvas, ITableTarget, ITablePenTarget, ITextEditTarget
{
    /// <summary>Animates one preview pass of <paramref name="region"/>'s zoom camera.</summary>
    public bool PreviewZoomRegion(ZoomRegionObject region)
    {
        // Stopping first means an earlier run's camera never lingers. A region with no scene node
        // returns false and leaves the content in its restored state.
        StopZoomPreview();
        if (!_nodeMap.TryGetValue(region, out var node)) return false;
        var r = node.Rect;
        var (scale, cx, cy) = ZoomCamera.For(
            _slideSize.Width, _slideSize.Height, r.X, r.Y, r.Width, r.Height);
        // A timeline without a duration falls back to 2 seconds before PreviewHold derives the
        // hold.
        var hold = ZoomCamera.PreviewHold(region.Timeline.Duration ?? 2);
        // End is the total preview length in seconds, measured on the same clock the ticks read.
        _zoomPreview = new ZoomPreviewRun
        {
            Region = region, Target = (scale, cx, cy), Hold = hold,
            End = ZoomCamera.PreviewLength(region.ZoomSeconds, hold)
        };
        // The timer is created once and reused, and its Tick handler is attached only here, so
        // repeated previews never stack handlers.
        if (_zoomPreviewTimer is null)
        {
            _zoomPreviewTimer = new DispatcherTimer(DispatcherPriority.Render, Dispatcher)
            {
                Interval = TimeSpan.FromMilliseconds(16)
            };
            _zoomPreviewTimer.Tick += (_, _) => TickZoomPreview();
        }
        // Ticking at 0 applies the starting camera at once, before the first 16 ms interval
        // elapses.
        TickZoomPreview(0);
        _zoomPreviewTimer.Start();
        return true;
    }

    /// <summary>
    /// An explicit at overrides the run's clock; PreviewZoomRegion passes 0 for the first frame,
    /// and timer ticks pass nothing so the clock is read.
    /// </summary>
    public void TickZoomPreview(double? at = null)
    {
        var run = _zoomPreview;
        // With no active run, the timer is stopped so it does not keep firing.
        if (run is null) { _zoomPreviewTimer?.Stop(); return; }
        var elapsed = at ?? run.Clock.Elapsed.TotalSeconds;
        // Once elapsed time passes End, the normal view is restored rather than left frozen on the
        // last camera.
        if (elapsed > run.End) { StopZoomPreview(); return; }
        ApplyCamera(ZoomCamera.PreviewAt(elapsed, run.Region.ZoomSeconds, run.Hold, run.Target));
    }

    public void StopZoomPreview()
    {
        // The timer is stopped even when no run exists; the early return only skips resetting the
        // transform and clip, which are replaced only while a run is active.
        _zoomPreviewTimer?.Stop();
        if (_zoomPreview is null) return;
        _zoomPreview = null;
        ZoomPreviewCamera = null;
        // Resetting to _scale alone drops the camera matrix, and a null clip removes the camera
        // frame.
        _content.RenderTransform = _scale;
        _content.Clip = null;
    }

    /// <summary>
    /// TransformGroup applies its children in order, so the camera scales and translates in slide
    /// units first and the view's _scale is applied afterwards.
    /// </summary>
    private void ApplyCamera((double Scale, double Tx, double Ty) cam)
    {
        ZoomPreviewCamera = cam;
        var translate = new MatrixTransform(new Matrix(
            cam.Scale, 0, 0, cam.Scale, cam.Tx, cam.Ty));
        _content.RenderTransform = new TransformGroup
        {
            Children = { translate, _scale }
        };
        // The clip is in the content's untransformed coordinates: it selects the part of the slide
        // that the camera maps onto the slide frame. For example, Scale 2, Tx -100, Ty -50 on a
        // 960x540 slide gives a clip at (50, 25) of size 480x270, which maps to (0,0)-(960,540).
        _content.Clip = new RectangleGeometry(new Rect(
            -cam.Tx / cam.Scale, -cam.Ty / cam.Scale,
            _slideSize.Width / cam.Scale, _slideSize.Height / cam.Scale));
    }

    /// <summary>Maps a fraction of <paramref name="whole"/> to a slide point.</summary>
    private static Point FractionToSlide((double X, double Y) f, Rect whole)
        => new(whole.X + f.X * whole.Width, whole.Y + f.Y * whole.Height);

    private void OnViewportSizeChanged(object sender, SizeChangedEventArgs e) => UpdateSurface();

    private void OnViewportScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        // A change in viewport size needs a full surface update, while a plain scroll only moves
        // the rulers.
        if (e.ViewportWidthChange != 0 || e.ViewportHeightChange != 0) UpdateSurface();
        else UpdateRulers();
        // Any change in scroll offset also pulses the interaction cache and moves the mini toolbar
        // with the content.
        if (e.HorizontalChange != 0 || e.VerticalChange != 0)
        {
            PulseInteractionCache();
            PositionMiniToolbar();
        }
    }

    private void OnSurfaceRightButtonDown(object sender, MouseButtonEventArgs e)
        => EditPointsRightDown(PointerOnSurface(e));

    private void OnSurfaceMouseLeave(object sender, MouseEventArgs e)
    {
        HideBarTip();
        // Hover is cleared only when no gesture is active, so leaving the surface mid-drag leaves
        // the hover state as it is.
        if (_gesture is null) SetHover(null);
        _hRuler.SetMarker(double.NaN);
        _vRuler.SetMarker(double.NaN);
    }

    private void OnSurfaceLostCapture(object sender, MouseEventArgs e)
    {
        // _endingGesture keeps a gesture that is already being ended from being ended again.
        // Gestures driven by a simulated pointer are not cancelled by capture loss.
        if (_gesture is not null && !_endingGesture && SimulatedPointer is null)
            EndGesture(false);
    }

    /// <summary>The on-surface bounds of the object with <paramref name="id"/>, if shown.</summary>
    private Rect? SurfaceBoundsOf(string id)
    {
        // A linear scan where the first object with a matching Id wins, returning null when none
        // is in the node map. The rectangle is built from two mapped corners.
        foreach (var (obj, node) in _nodeMap)
        {
            if (obj.Id == id)
                return new Rect(ToSurface(node.Rect.TopLeft), ToSurface(node.Rect.BottomRight));
        }
        return null;
    }

    /// <summary>Maps a fraction of <paramref name="pic"/>, clamped to the picture, to the surface.</summary>
    private Point PictureFractionToSurface((double X, double Y) f, Rect pic)
        => ToSurface(new Point(
            pic.X + Math.Clamp(f.X, 0, 1) * pic.Width,
            pic.Y + Math.Clamp(f.Y, 0, 1) * pic.Height));

    private bool IsSelectableNode(SceneNode n) => IsSelectable(n);

    /// <summary>Distance from <paramref name="v"/> to the next grid line of size
    /// <paramref name="g"/> in the direction of <paramref name="sign"/>.</summary>
    internal static double DistanceToGridLine(double v, double sign, double g)
    {
        // The result is signed and never zero for a nonzero sign. For example, v=25, g=10, sign +1
        // gives 30-25=5. A value on a line moves to the next one: v=30 gives 10. The 1e-6 lets a
        // quotient just below a whole number count as on that line.
        if (sign > 0) return (Math.Floor(v / g + 1e-6) + 1) * g - v;
        // This mirrors the positive case: v=25, g=10 gives ceil(2.5)-1=2, so 20-25=-5. A sign of
        // zero falls through and returns 0.
        if (sign < 0) return (Math.Ceiling(v / g - 1e-6) - 1) * g - v;
        return 0;
    }

    /// <summary>
    /// This relies on enum order: every ListStyle declared at or after Number counts as numbered.
    /// </summary>
    internal static bool IsNumberedList(ListStyle l) => l >= ListStyle.Number;

    /// <summary>Tests a uniform property of <paramref name="range"/>; null when mixed or unset.</summary>
    private static bool? RangeFlag(TextRange range, DependencyProperty dp, Func<object, bool> test)
    {
        var value = range.GetPropertyValue(dp);
        // A TextRange reports DependencyProperty.UnsetValue when the selection mixes values, so
        // both that and null yield null instead of calling test.
        if (value is null || value == DependencyProperty.UnsetValue) return null;
        return test(value);
    }

    /// <summary>
    /// Holds the image under edit with its decoded pixel array and pixel Width and Height, plus the
    /// mutable tint, cut settings and mask. The mask starts as an empty array, not null.
    /// </summary>
    private sealed class BackgroundTarget
    {
        public required ImageObject Image { get; init; }
        public required string Original { get; init; }
        public required BitmapSource Picture { get; init; }
        public required byte[] Pixels { get; init; }
        public required int Width { get; init; }
        public required int Height { get; init; }
        public BitmapSource? Tint { get; set; }
        public BackgroundCut Cut { get; set; } = BackgroundCut.Default;
        public float[] Mask { get; set; } = [];
    }

    /// <summary>
    /// Start is fixed at press, while Current and LastScreen are updated as the pointer moves.
    /// </summary>
    private sealed class BackgroundDrag
    {
        public required BackgroundTarget Target { get; init; }
        public required (double X, double Y) Start { get; init; }
        public (double X, double Y) Current { get; set; }
        public Point LastScreen { get; set; }
    }

    /// <summary>
    /// Frame0 and Crop0 snapshot the state at press. Frame, Crop and Executed are the only members
    /// that change during the drag.
    /// </summary>
    private sealed class CropDrag
    {
        public required ImageObject Image { get; init; }
        public required HandleKind Handle { get; init; }
        public required Rect Frame0 { get; init; }
        public required CropValues Crop0 { get; init; }
        public required Point Start { get; init; }
        public bool Pan { get; init; }
        public Rect Frame { get; set; }
        public CropValues Crop { get; set; }
        public bool Executed { get; set; }
    }

    private sealed class DragDropPartDrag
    {
        public required QuizQuestionObject Question { get; init; }
        public required DragDropAreaEdit.Part Part { get; init; }
        public required DragDropAreaEdit.Box Start { get; init; }
        public required Point StartSlide { get; init; }
        public required bool Resize { get; init; }
    }

    private sealed class PairDrag
    {
        public required QuizQuestionObject Question { get; init; }
        public required int Item { get; init; }
        public Point At { get; set; }
    }

    /// <summary>
    /// Fig and Node index into Figures; Handle is nullable, giving three states.
    /// </summary>
    private sealed class PointDrag
    {
        public required ShapeObject Shape { get; init; }
        public required FreeformEdit.Frame Start { get; init; }
        public required List<FreeformFigure> Figures { get; init; }
        public required int Fig { get; init; }
        public required int Node { get; init; }
        public bool? Handle { get; init; }
    }

    /// <summary>
    /// Position starts as NaN rather than zero until a move assigns it.
    /// </summary>
    private sealed class GuideDrag
    {
        public required bool Vertical { get; init; }
        public required int Index { get; init; }
        public bool Off { get; set; }
        public double Position { get; set; } = double.NaN;
    }

    private sealed class HotspotPointDrag
    {
        public required HotspotObject Hotspot { get; init; }
        public required HotspotPointEdit.Frame Start { get; init; }
        public required List<(double, double)> StartLocal { get; init; }
        public required int Index { get; init; }
    }

    private sealed class HotspotAreaDrag
    {
        public required QuizQuestionObject Question { get; init; }
        public required int Index { get; init; }
        public required bool Resize { get; init; }
        public required DragDropAreaEdit.Box Start { get; init; }
        public required (double X, double Y) StartFraction { get; init; }
        public (double, double) At { get; set; }
        public List<(double, double)>? Trace { get; init; }
    }

    /// <summary>
    /// Dispose decrements the canvas's hold count and refocuses the text editor. The constructor
    /// does not increment _textEditHolds, so the creator must raise the count for the decrement to
    /// balance.
    /// </summary>
    private sealed class TextEditHold : IDisposable
    {
        private readonly SlideCanvas _canvas;
        private bool _released;

        public TextEditHold(SlideCanvas canvas) => _canvas = canvas;

        public void Dispose()
        {
            // Only the first Dispose decrements, so disposing twice cannot push the count below
            // its matching increments.
            if (_released) return;
            _released = true;
            _canvas._textEditHolds--;
            _canvas._textEditor?.Focus();
        }
    }

    private sealed class GestureItem
    {
        public required SceneNode Node { get; init; }
        public Rect Rect0 { get; init; }
        public double Rotation0 { get; init; }
    }

    /// <summary>
    /// Plain mutable fields carry a pointer gesture from press to release. The three lists start
    /// empty and are never null.
    /// </summary>
    private sealed class Gesture
    {
        public GestureKind Kind;
        public Point StartSlide;
        public Point StartScreen;
        public SlideObject? ClickTarget;
        public SlideObject? DrillTarget;
        public bool ClickWasSelected;
        public bool Additive;
        public Rect Group0;
        public HandleKind Handle;
        public bool Executed;
        public Rect Marquee;
        public double Rotation0;
        public Point Center0;
        public bool CopyDrag;
        public UndoManager.Transaction? CopyTransaction;
        public List<GestureItem> Items = [];
        public List<SlideObject> MarqueeBase = [];
        public List<SlideObject> CopySources = [];
    }

    private sealed record DropTarget(
        ContainerObject Container, SceneNode ContainerNode, int Index, Rect? Indicator);

    private sealed class ModelDrag
    {
        public required Model3DObject Model { get; init; }
        public required SceneNode Node { get; init; }
        public required Model3DHandle Kind { get; init; }
        public required Point Start { get; init; }
        public required ModelView View0 { get; init; }
    }

    private sealed class MotionDrag
    {
        public required SlideObject Owner { get; init; }
        public required SceneNode Node { get; init; }
        public required MotionPathSpec Start { get; init; }
        public required int NodeIndex { get; init; }
        public required PathPart Part { get; init; }
        public bool Moved { get; set; }
    }

    private sealed record PreviewTrack(
        string Id, double Start, double Duration,
        Func<double, PreviewPose> Pose, Func<double, DepthFrame?>? Depth = null);

    /// <summary>
    /// The saved transform, origin, opacity and effect allow the element to be restored after the
    /// preview. Clock starts when the run is constructed, so elapsed time counts from its creation.
    /// </summary>
    private sealed class PreviewRun
    {
        public required SlideObject Object { get; init; }
        public required FrameworkElement Element { get; init; }
        public required List<PreviewTrack> Tracks { get; init; }
        public required Transform OriginalTransform { get; init; }
        public required Point OriginalOrigin { get; init; }
        public required double OriginalOpacity { get; init; }
        public required Effect OriginalEffect { get; init; }
        public required double End { get; init; }
        public Stopwatch Clock { get; } = Stopwatch.StartNew();
    }

    /// <summary>
    /// Rendering is delegated to the owner's RenderOverlay, so overlay drawing lives in SlideCanvas
    /// and uses its state.
    /// </summary>
    private sealed class OverlayLayer : FrameworkElement
    {
        private readonly SlideCanvas _owner;

        public OverlayLayer(SlideCanvas owner) => _owner = owner;

        protected override void OnRender(DrawingContext dc) => _owner.RenderOverlay(dc);
    }

    private sealed partial record PlaybackOriginal(
        Transform Transform, Point Origin, double Opacity,
        Geometry Clip, Effect Effect, Visibility Visibility);
}
