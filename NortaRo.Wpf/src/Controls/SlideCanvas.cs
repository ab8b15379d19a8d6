using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using NortaRo.Core.Animation;
using NortaRo.Core.Commands;
using NortaRo.Core.Media.Imaging;
using NortaRo.Core.Model;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;

namespace NortaRo.Wpf.Controls;

public partial class SlideCanvas
    :
    Control,
    IFreeformCanvas,          // user-drawn shape
    IHotspotCanvas,           // clickable-area points
    IAnimationCanvas,         // motion-path drawing
    IShapeDrawCanvas,         //  shape outline
    ITableTarget,             //  table cells
    ITablePenTarget,          // row/column pen
    ITextEditTarget           //  text
{
    // --- state -----------------------------------------------------------
    private const double BadgeRadius = 8;
    public const int BackgroundPreviewEdge = 320;
    private readonly List<BackgroundTarget> _bgTargets = [];
    private BackgroundDrag? _bgDrag;
    private BackgroundRemovalTool _bgTool = BackgroundRemovalTool.Remove;
    private Border? _bgToolbar;
    private readonly Dictionary<BackgroundRemovalTool, ToggleButton> _bgToolButtons = [];
    /// <summary>
    /// The crop grip square.
    /// </summary>
    private const double MarkerSize = 20;
    /// <summary>
    /// The white space between the crop area and the crop grip.
    /// </summary>
    private const double MarkerGap = 4;
    private bool _cropMode;
    private CropDrag? _cropDrag;
    /// <summary>
    /// Ruler thickness in screen pixels.
    /// </summary>
    private const double RulerSize = 20;
    /// <summary>
    /// Kept clear of the ruler edges so handles on an edge-aligned object stay reachable.
    /// </summary>
    private const double Pad = 32;

    private readonly Grid _root;
    private readonly Ruler _hRuler;
    private readonly Ruler _vRuler;
    private readonly Border _corner;
    private readonly ScrollViewer _scroll;
    private readonly Canvas _surface;
    private readonly Border _page;
    private readonly Canvas _content;
    private readonly OverlayLayer _overlay;
    private readonly Canvas _editorHost;
    private readonly ScaleTransform _scale = new();

    /// <summary>
    /// The scene's real objects and their rendered elements.
    /// </summary>
    private Dictionary<SlideObject, FrameworkElement> _elements = [];
    /// <summary>
    /// Each object's flipped copy, behind its mirrors — kept apart from <see cref="_elements"/>, which rename/delete/copy and the snap engine read as real objects only. Empty when no mirror is on.
    /// </summary>
    private Dictionary<SlideObject, Rectangle> _reflections = [];
    /// <summary>
    /// Each animated object's size last seen, so a natural re-measure can be put back.
    /// </summary>
    private Dictionary<SlideObject, Size> _elementSizes = [];
    /// <summary>
    /// The overflow each scrollbar last showed — compared after a measure, so a change of visibility can ask for another pass.
    /// </summary>
    private Dictionary<SlideObject, ScrollExtent> _scrollSeen = [];
    /// <summary>
    /// Objects whose element props changed and awaits rebind.
    /// </summary>
    private HashSet<SlideObject> _dirty = [];
    private List<Action> _unsubscribe = [];
    private IReadOnlyList<SceneNode> _nodes = [];
    private readonly Dictionary<SlideObject, SceneNode> _nodeMap = [];
    /// <summary>
    /// Size of the slide in slide units.
    /// </summary>
    private Size _slideSize;
    private Point _origin;
    private bool _structureDirty;
    private bool _updateQueued;
    private NortaRo.Wpf.Editing.SelectionModel? _subscribedSelection;
    private Slide? _subscribedSlide;
    private Project? _subscribedProject;

    private const double DragDropGripHit = 6;
    /// <summary>
    /// In flight: which part, and its slot line as it stood at press time.
    /// </summary>
    private DragDropPartDrag? _dragDropDrag;
    private PairDrag? _pairDrag;
    /// <summary>
    /// The box a caption part shows its text in.
    /// </summary>
    private TextBox? _dragDropCaption;

    private const double EditButtonSize = 34;
    private const double EditButtonGap = 12;
    private Button? _editButton;

    /// <summary>
    /// Screen hit radius of a vertex handle.
    /// </summary>
    private const double EditPointHit = 6;
    private bool _editPointsMode;
    private ShapeObject? _editPointsShape;
    private PointDrag? _pointDrag;
    private (int shape, int segment, double parameter)? _pointMenuSegment;

    private const double FreeformCloseRadius = 8;                  // screen px — snap-to-start
    private const double FreeformTraceStep = 2;                    // slide px — press-and-drag plot spacing
    private FreeformTool _freeformTool = FreeformTool.Straight;
    private List<Point>? _freeformPoints;                        // the anchors so far, slide space
    private List<int>? _freeformCorners;
    private Point? _freeformCursor;                        // slide space; null while the pointer is outside
    private Point? _freeformPointer;
    /// <summary>
    /// Set only once the drag has actually moved — a plain press is still a click.
    /// </summary>
    private bool _freeformTracing;
    /// <summary>
    /// Where a freeform press-and-drag began.
    /// </summary>
    private Point? _freeformPress;

    /// <summary>
    /// Over a 4096 device edge a cached layer paints blank.
    /// </summary>
    public const double MaxCacheTextureSide = 4096;
    /// <summary>
    /// Elements whose own CacheMode is cleared to hold a world-surface cache, with what is theirs. Restored by <see cref="ClearInteractionCaches"/>.
    /// </summary>
    private readonly List<(UIElement Target, BitmapCache Was)> _interactionCaches = [];
    private DispatcherTimer? _cacheLinger;

    private const double GuideHit = 4;

    private GuideDrag? _guideDrag;

    /// <summary>
    /// The project whose guides are drawn — bound by the canvas's data contract, not picked up ambiently.
    /// </summary>
    private Project? _guidesProject;





    private const double HotspotCloseRadius = 8;
    private const double HotspotTraceStep = 4;                // slide units
    private bool _hotspotDrawMode;
    private List<Point>? _hotspotPoints;                       // slide space
    private Point? _hotspotCursor;
    private bool _hotspotTracing;
    private const double HotspotPointHit = 6;
    private HotspotPointDrag? _hotspotPointDrag;
    /// <summary>
    /// Minimum size a drag-drawn hotspot area keeps, so it stays clickable.
    /// </summary>
    private const double HotspotMinScreen = 6;
    private HotspotAreaDrag? _hotspotAreaDrag;
    private int _textEditHolds;

    private const double DragThreshold = 3;
    private const double HandleRadius = 6;
    /// <summary>
    /// Screen gap between the top edge and the rotate handle.
    /// </summary>
    private const double RotateHandleOffset = 22;

    private Gesture? _gesture;
    private bool _endingGesture;
    private SceneNode? _hover;
    private IReadOnlyList<SnapGuide> _guides = [];
    private IReadOnlyList<SpacingGuide> _spacings = [];
    private DropTarget? _drop;

    /// <summary>
    /// The drop outline, slide space.
    /// </summary>
    private Rect? _ghost;
    private readonly SnapEngine _snap = new();
    private MarkerLabelEditor? _markerLabel;

    /// <summary>
    /// Gap between the object and the palette.
    /// </summary>
    private const double MiniGap = 8;
    /// <summary>
    /// Min distance from the canvas edges.
    /// </summary>
    private const double MiniEdge = 4;
    // mini panel
    private MiniToolbar? _mini;

    private const double Model3DHandleRadius = 13;
    /// <summary>
    /// The combined 2-in-1 control's middle dot — screen px. Smaller than the other handles, so the slider band's hit can clear it.
    /// </summary>
    private const double ZoomHandleRadius = 9;
    private ModelDrag? _modelDrag;



    /// <summary>
    /// The hotspot whose tooltip editor is open. Null while nothing is.
    /// </summary>
    private Model3DHotspot? _selectedHotspot;
    /// <summary>
    /// A hotspot spot mid-drag — the object it sits on, and the spot.
    /// </summary>
    private (Model3DObject Model, Model3DHotspot Hotspot)? _hotspotDrag;
    /// <summary>
    /// Its own editor, never a shared label dialog.
    /// </summary>
    private MarkerLabelEditor? _hotspotLabel;

    private const double PathHitRadius = 7.0;
    /// <summary>
    /// A pen drag's vertices are this far apart in slide units, at least.
    /// </summary>
    private const double PathPenMinStep = 2;
    /// <summary>
    /// A stored motion path can be no shorter than this.
    /// </summary>
    private const double PathMinLength = 8.0;
    private const string EditPathDescription = "Edit Motion Path";

    private MotionDrag? _motionDrag;

    private List<Point>? _penPoints;

    private DispatcherTimer? _previewTimerBacking;
    /// <summary>
    /// The animation pane's live preview, off unless one is starting.
    /// </summary>
    private PreviewRun? _preview;

    // --- palette ---------------------------------------------------------

    private Button? _panoramaButton;

    private Thumb? _lookThumb;

    private (SlideObject View, IPanoramaView Spec, BitmapSource Picture, FrameworkElement Element, double StartYaw, double StartPitch, double Yaw, double Pitch)? _look;
    private bool _pictureColorPick;

    private readonly Dictionary<FrameworkElement, PlaybackOriginal> _playbackOriginals = [];
    private readonly Dictionary<FrameworkElement, Model3DObject> _turned = [];
    private readonly Dictionary<SlideObject, PlaybackFrame> _playbackFrames = [];
    private TimelinePlayback? _playback;
    private Size _playbackStage;
    private const double PlayingTolerance = 0.3;
    private const double PausedTolerance = 0.04;
    private readonly Dictionary<MediaObject, MediaRun> _mediaRuns = [];
    private MediaRun? _backgroundRun;
    private bool _syncingMedia;
    private const int Video360Columns = 32;
    private const int Video360Rows = 8;
    private TextBox? _choiceEditor;
    private Rectangle? _choiceOutline;
    private TextBox? _renameBox;
    private const double ShapeDrawClick = 3;
    private ShapeDrawTool _shapeDrawTool;
    private Point? _shapeDrawStart;
    private Point? _shapeDrawPointer;
    private const double AdjustHandleHit = 8;
    private const double GlueRadiusPx = 14;
    private const double RoundedRadiusFraction = 0.15;
    private ShapeDrag? _shapeDrag;
    public const int ParkedSlideLimit = 3;
    public const int ParkMinimumVisuals = 24;
    private SlideVisuals? _set;
    private readonly List<SlideVisuals> _parked = [];
    private const double BarButton = 24;
    private const double BarHeight = 28;
    private const double DividerHit = 10;
    private readonly List<StructButton> _structButtons = [];
    private readonly List<(Rect Bounds, ContainerObject Container)> _addButtons = [];
    private readonly List<Divider> _dividers = [];
    private DividerDrag? _divDrag;
    private ToolTip? _barTip;
    private string? _barTipText;
    private TableObject? _selTable;
    private CellRange _selRange;
    private (int Row, int Col) _anchor;
    private (int Row, int Col) _focus;
    private (TableObject Table, int Row, int Column)? _cellEdit;
    private TableDrag? _tableDrag;
    private TablePenMode _tablePen;
    private (TableObject Table, Point From, Point To)? _tablePenDrag;
    private SlideObject? _textEditObject;
    private RichTextBox? _textEditor;
    private RichText? _textEditOriginal;
    private string? _typedOnOpen;
    private string? _textEditState;
    private bool _committing;
    private Func<RichTextBox, bool>? _selectOnOpen;
    private (RichTextBox Editor, Paragraph Block, TextParagraph Model, bool Flag, string Text)? _paragraphUndo;
    private TextFlow _flow;
    private Canvas? _editorFrame;
    private Canvas? _flowClip;
    private AdornerDecorator? _flowDecorator;
    private readonly List<Rectangle> _flowCopies = [];
    private Rect _flowArea;
    private VerticalAlignment _flowAlign;
    private bool _flowRtl;
    private ColumnSplit _columns;
    private StackedTextPanel? _stackView;
    private Rectangle? _stackCaret;
    private Canvas? _stackSelection;
    private double _textEditShrink;
    private bool _textEditNaturalLines;
    private TextPointer? _editorDrag;
    private TextPointer? _editorAnchor;
    private (SlideObject Object, int Start, int Length, (int, int)? Selection)? _resumeTextEdit;
    private bool _lineSyncQueued;
    private double _liveShrink;
    private Theme? _themeCache;
    private IReadOnlyList<FrameworkElement>? _decorations;
    private TransitionPreviewRun? _transitionRun;
    private const double ZoomAreaMinDrag = 6;
    private Point? _zoomAreaStart;
    private Rect _zoomAreaRect;
    private DispatcherTimer? _zoomPreviewTimer;
    private ZoomPreviewRun? _zoomPreview;

    public bool ShowAnimationBadges
    {
        get => (bool)GetValue(ShowAnimationBadgesProperty);
        set => SetValue(ShowAnimationBadgesProperty, value);
    }

    /// <summary>
    /// Entrance and exit count 1 each when they are set. Emphasis and path effects count one per
    /// entry, so an object with an entrance and two emphasis effects counts 3.
    /// </summary>
    public static int AnimationCount(SlideObject o) =>
        (o.Timeline.Entrance.Effect == AnimationEffect.None ? 0 : 1) +
        (o.Timeline.Exit.Effect == AnimationEffect.None ? 0 : 1) +
        o.Timeline.Emphasis.Count + o.Timeline.Paths.Count;

    /// <summary>
    /// The animated objects' string ids, in draw order.
    /// </summary>
    public IReadOnlyList<string> AnimationBadgeIds() => ShowAnimationBadges
        ? _nodes.Where(n => AnimationCount(n.Object) > 0).Select(n => n.Object.Id).ToList()
        : [];

    private void DrawAnimationBadges(DrawingContext dc)
    {
        if (!ShowAnimationBadges) return;
        var ppd = VisualTreeHelper.GetDpi(_overlay).PixelsPerDip;
        var stroke = new Pen(s_badgeStroke, 1); stroke.Freeze();
        foreach (var node in _nodes)
        {
            var n = AnimationCount(node.Object);
            if (n == 0) continue;
            var r = ToSurface(node.Rect);
            // The star sits slightly outside the top-left corner, offset by 0.3 of its radius, so
            // it does not cover the object's own corner.
            var pt = new Point(r.Left - BadgeRadius * .3, r.Top - BadgeRadius * .3);
            dc.DrawGeometry(s_badgeFill, stroke, Star(pt, BadgeRadius, BadgeRadius * .45));
            // A count of 1 shows only the star. A number appears to the right of the star only
            // when there are two or more animations.
            if (n > 1)
            {
                // The count is formatted with the invariant culture, so the digits do not depend
                // on the locale.
                var t = new FormattedText(n.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, s_labelFace,
                    9, Brushes.Black, ppd)
                { TextAlignment = TextAlignment.Center };
                dc.DrawText(t, new Point(pt.X + BadgeRadius + 4, pt.Y - t.Height / 2));
            }
        }
    }

    private static Geometry Star(Point c, double outer, double inner)
    {
        var sg = new StreamGeometry();
        using (var ctx = sg.Open())
        {
            for (var i = 0; i < 10; i++)
            {
                // There are ten points, alternating between the outer and inner radius at 36°
                // steps, and the first point is at the top. That gives a five-pointed star
                // pointing upward.
                var a = -Math.PI / 2 + i * Math.PI / 5;
                var r = i % 2 == 0 ? outer : inner;
                var p = new Point(c.X + r * Math.Cos(a), c.Y + r * Math.Sin(a));
                // The figure is filled and closed, so the last inner point joins back to the first
                // outer point.
                if (i == 0) ctx.BeginFigure(p, true, true); else ctx.LineTo(p, true, true);
            }
        }
        sg.Freeze();
        return sg;
    }

    /// <summary>
    /// Fires when a background removal begins or ends.
    /// </summary>
    public event EventHandler? BackgroundRemovalChanged;

    /// <summary>
    /// True while the user is marking pictures to cut.
    /// </summary>
    public bool BackgroundRemovalMode => _bgTargets.Count > 0;

    /// <summary>
    /// The objects being edited on the current slide, in target order.
    /// </summary>
    public IReadOnlyList<ImageObject> BackgroundRemovalTargets => _bgTargets.Select(t => t.Image).ToList();

    public BackgroundRemovalTool BackgroundRemovalTool
    {
        get => _bgTool;
        set
        {
            _bgTool = value;
            foreach (var (tool, button) in _bgToolButtons)
                button.IsChecked = tool == value;
            // The cursor is changed only while a session is open. Setting the tool outside a
            // session just updates the button states.
            if (_bgTargets.Count > 0)
                _surface.Cursor = Cursors.Cross;
        }
    }

    /// <summary>
    /// The current cut of an object being edited — null if it isn't one of them.
    /// </summary>
    public BackgroundCut? BackgroundRemovalCut(ImageObject image) => _bgTargets.FirstOrDefault(t => t.Image == image)?.Cut;

    /// <summary>
    /// An object being edited, as the mask over its reduced picture — null if it isn't one of them.
    /// </summary>
    public (float[] Mask, int Width, int Height)? BackgroundRemovalPreview(ImageObject image)
    {
        var t = _bgTargets.FirstOrDefault(t => t.Image == image);
        return t == null ? null : (t.Mask, t.Width, t.Height);
    }

    /// <summary>
    /// Opens the session on the current selection, seeded with each target's own cut. Only still pictures qualify.
    /// </summary>
    public bool BeginBackgroundRemoval()
    {
        // Any earlier session is closed first without raising the event, so only the final outcome
        // of this call is reported.
        EndBackgroundRemoval(raise: false);
        if (Selection is null || Project is not { } project || AssetPathResolver is not { } resolve)
            return false;
        foreach (var image in Selection.Items.OfType<ImageObject>())
        {
            // Locked pictures, pictures without an asset and pictures with no scene node are
            // skipped without notice. The call still succeeds as long as at least one selected
            // picture qualifies.
            if (image.Locked || image.AssetId is null || !_nodeMap.ContainsKey(image))
                continue;
            if (project.FindAsset(image.AssetId) is not { } asset)
                continue;
            var path = resolve(asset);
            if (path is not { } picture || SlideRenderer.LoadImage(picture) is not { } source)
                continue;
            // Only BackgroundPreviewEdge px along the longer side.
            var scale = Math.Min(1, BackgroundPreviewEdge / (double)Math.Max(source.PixelWidth, source.PixelHeight));
            // The reduced copy is always converted to Bgra32, so every pixel is 4 bytes and the
            // stride is width * 4; the mask step reads these bytes in BGRA order.
            var half = new FormatConvertedBitmap(scale < 1 ? new TransformedBitmap(source, new ScaleTransform(scale, scale)) : source, PixelFormats.Bgra32, null, 0);
            var bits = new byte[half.PixelWidth * half.PixelHeight * 4];
            half.CopyPixels(bits, half.PixelWidth * 4, 0);
            // A frozen copy is built from the same bytes that are kept as Pixels, so the preview
            // picture and the mask work from identical pixels.
            var preview = BitmapSource.Create(half.PixelWidth, half.PixelHeight, 96, 96, PixelFormats.Bgra32, null, bits, half.PixelWidth * 4);
            preview.Freeze();
            // The session starts from the cut the picture already has. When the stored text does
            // not parse, it falls back to the default cut, and Original keeps the stored text
            // unchanged so the finish step can compare against it.
            var target = new BackgroundTarget { Image = image, Original = image.BackgroundRemoval, Picture = preview, Pixels = bits, Width = half.PixelWidth, Height = half.PixelHeight, Cut = BackgroundRemoval.Parse(image.BackgroundRemoval) ?? BackgroundCut.Default, };
            // The mask is computed before the target is added, so the overlay never sees a target
            // without a Mask or a Tint.
            Recompute(target);
            _bgTargets.Add(target);
        }
        if (_bgTargets.Count == 0)
            return false;
        // Only one edit open at a time.
        CropMode = false;
        PictureColorPickMode = false;
        ShowBackgroundToolbar();
        // When no target has a stored cut, the session starts on the Boundary tool, since nothing
        // exists yet to refine. When any target already has a cut, it starts on Remove.
        BackgroundRemovalTool = _bgTargets.All(t => t.Original is null) ? BackgroundRemovalTool.Boundary : BackgroundRemovalTool.Remove;
        Focus();
        _overlay.InvalidateVisual();
        BackgroundRemovalChanged?.Invoke(this, EventArgs.Empty);
        return true;
    }

    public void KeepBackgroundChanges() => FinishBackgroundRemoval(
        t => BackgroundRemoval.Format(t.Cut), "Remove Background");

    /// <summary>
    /// Discard writes null to every target whose value is not already null, which removes any
    /// stored cut rather than going back to Original.
    /// </summary>
    public void DiscardBackgroundChanges() => FinishBackgroundRemoval(_ => null, "Restore Background");

    public void CancelBackgroundRemoval() => EndBackgroundRemoval(raise: true);

    /// <summary>
    /// Clears every target's strokes.
    /// </summary>
    public void ClearBackgroundMarks()
    {
        foreach (var t in _bgTargets)
        {
            // Only the keep and remove strokes are cleared. Any area the cut holds is left as it
            // is.
            t.Cut = t.Cut with { Keep = Array.Empty<(double X, double Y)>(), Remove = Array.Empty<(double X, double Y)>() };
            Recompute(t);
        }
        _overlay.InvalidateVisual();
    }

    public bool BackgroundRemovalArea(Point from, Point to)
    {
        // An area is recorded only when it starts on a picture being edited. When the drag begins
        // off every target, nothing changes and the call returns false.
        if (TargetAt(from) is not { } target)
            return false;
        var (left, top) = Fraction(target, from);
        var (right, bottom) = Fraction(target, to);
        // The corners are put in order, so a drag in any direction gives a positive width and
        // height.
        var x = Math.Min(left, right);
        var y = Math.Min(top, bottom);
        var width = Math.Abs(left - right);
        var height = Math.Abs(top - bottom);
        // Both sides are fractions of the picture. A box under 2% wide or high is treated as a
        // stray click and is not recorded.
        if (width < .02 || height < .02)
            return false;
        target.Cut = target.Cut.WithArea(x, y, width, height);
        Recompute(target);
        _overlay.InvalidateVisual();
        return true;
    }

    public bool BackgroundRemovalStroke(BackgroundRemovalTool tool, IReadOnlyList<Point> points)
    {
        // Boundary is not a stroke tool. Every point is given to the target under the first point,
        // even when later points leave that picture.
        if (tool == BackgroundRemovalTool.Boundary || points.Count == 0 || TargetAt(points[0]) is not { } target)
            return false;
        foreach (var p in points)
            AddMark(target, tool, Fraction(target, p));
        Recompute(target);
        _overlay.InvalidateVisual();
        return true;
    }

    private void FinishBackgroundRemoval(Func<BackgroundTarget, string?> value, string name)
    {
        // A command is made only for targets whose stored value would actually change, so a Keep
        // with no edits adds nothing to undo. The value function is called twice per target and
        // must return the same result both times.
        var commands = _bgTargets.Where(t => t.Image.BackgroundRemoval != value(t)).Select(t => SetPropertyCommand.Create(t.Image, nameof(ImageObject.BackgroundRemoval), value(t))).Cast<IModelCommand>().ToList();
        // The session is closed before the commands run. Executing them triggers a rebuild, and
        // the overlay must not still be drawing targets at that point.
        EndBackgroundRemoval(raise: false);
        if (commands.Count > 0 && Undo is { } undo)
        {
            // SealMerge is called on both sides of the execute, so this change does not merge with
            // the edit before it or the one after it, and undoes as a single step.
            undo.SealMerge();
            // A single command is run as it is. Two or more are wrapped in one composite under the
            // given name, so a multi-picture cut undoes all at once.
            undo.Execute(commands.Count == 1 ? commands[0] : new CompositeCommand(name, commands));
            undo.SealMerge();
            FlushUpdate();
        }
        BackgroundRemovalChanged?.Invoke(this, EventArgs.Empty);
    }

    private void EndBackgroundRemoval(bool raise)
    {
        // The count is read before Clear, so the cursor reset, redraw and event happen only when a
        // session was actually open. The toolbar is removed either way.
        var was = _bgTargets.Count > 0;
        _bgTargets.Clear();
        _bgDrag = null;
        if (_bgToolbar is { } bar)
            _editorHost.Children.Remove(bar);
        if (!was)
            return;
        _surface.Cursor = null;
        _overlay.InvalidateVisual();
        if (raise)
            BackgroundRemovalChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Recomputes one target's mask and its tint texture with the mask as alpha.
    /// </summary>
    private static void Recompute(BackgroundTarget t)
    {
        t.Mask = BackgroundRemoval.Mask(t.Pixels, t.Width, t.Height, PixelOrder.Bgra, t.Cut);
        var white = new byte[t.Width * t.Height * 4];
        // The loop runs over the mask's length and writes 4 bytes per entry, so the mask must hold
        // exactly Width * Height values.
        for (var i = 0; i < t.Mask.Length; i++)
        {
            // The mask value, expected to lie between 0 and 1, scales the tint's own alpha. For
            // example, 0.5 with a tint alpha of 160 gives 80.
            var a = (byte)Math.Round(t.Mask[i] * BackgroundTint.A);
            // Premultiplied.
            white[i * 4] = (byte)(BackgroundTint.B * a / 255);
            white[i * 4 + 1] = (byte)(BackgroundTint.G * a / 255);
            white[i * 4 + 2] = (byte)(BackgroundTint.R * a / 255);
            white[i * 4 + 3] = a;
        }
        var tint = BitmapSource.Create(t.Width, t.Height, 96, 96, PixelFormats.Pbgra32, null, white, t.Width * 4);
        tint.Freeze();
        t.Tint = tint;
    }
}
