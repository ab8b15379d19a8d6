using System.Diagnostics;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.TextFormatting;
using System.Windows.Shapes;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Commands;
using NortaRo.Core.Media;
using NortaRo.Core.Model;
using NortaRo.Layout;
using NortaRo.Wpf.Rendering;
using WGeometry = System.Windows.Media.Geometry;
using WGeometryGroup = System.Windows.Media.GeometryGroup;
using WMedia = System.Windows.Media;
using WShapes = System.Windows.Shapes;
using WWindows = System.Windows;
using WWindowsMedia = System.Windows.Media;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// WYSIWYG slide surface.
/// </summary>
public partial class SlideCanvas : Control, IFreeformCanvas, IHotspotCanvas, IAnimationCanvas, IShapeDrawCanvas, ITableTarget, ITablePenTarget, ITextEditTarget
{
    /// <summary>
    /// Ties one playback player to the asset it plays; surface, host and cue are filled in later
    /// and may stay null.
    /// </summary>
    private sealed class MediaRun(IPlaybackMediaPlayer player, string assetId)
    {
        public IPlaybackMediaPlayer Player { get; } = player;
        public string AssetId { get; } = assetId;
        public FrameworkElement? Surface { get; set; }
        public Panel? Host { get; set; }
        public MediaCue? Cue { get; set; }
    }
    /// <summary>
    /// State for one shape or connector drag; Glue and GlueTarget are mutable because the snap
    /// target can change mid-drag.
    /// </summary>
    private sealed class ShapeDrag
    {
        public required ShapeObject Shape { get; init; }
        public required SceneNode Node { get; init; }
        public required ShapeDragKind Kind { get; init; }
        /// <summary>
        /// Only meaningful for handle drags; zero otherwise.
        /// </summary>
        public int Handle { get; init; }
        public bool Start { get; init; }
        public ConnectorEnd? Glue { get; set; }
        public SlideObject? GlueTarget { get; set; }
    }
    private sealed class SlideVisuals
    {
        public Slide Slide = null!;
        /// <summary>
        /// Kept out of hit testing so pointer input reaches the canvas itself rather than the
        /// slide's rendered layer.
        /// </summary>
        public readonly Canvas Layer = new() { IsHitTestVisible = false };
        public IReadOnlyList<FrameworkElement> Decorations = Array.Empty<FrameworkElement>();
        public System.Windows.Shapes.Rectangle? LayerBackground;
        /// <summary>
        /// Keyed by reference, so two slide objects that compare equal by value still get their own
        /// element.
        /// </summary>
        public readonly Dictionary<SlideObject, FrameworkElement> Elements = new(ReferenceEqualityComparer.Instance);
        public readonly Dictionary<SlideObject, System.Windows.Shapes.Rectangle> Reflections = new(ReferenceEqualityComparer.Instance);
        public readonly Dictionary<SlideObject, WWindows.Size> ElementSizes = new(ReferenceEqualityComparer.Instance);
        public readonly Dictionary<SlideObject, ScrollExtent> ScrollSeen = new(ReferenceEqualityComparer.Instance);
        /// <summary>
        /// Reference-keyed like the maps above, so each object is marked at most once however often
        /// it changes.
        /// </summary>
        public readonly HashSet<SlideObject> Dirty = new(ReferenceEqualityComparer.Instance);
        /// <summary>
        /// Handlers to run when this slide's visuals are torn down, so event hooks do not outlive
        /// the layer.
        /// </summary>
        public readonly List<Action> Unsubscribe = [];
    }

    private sealed record StructButton(Rect Rect, StructureAction? Action, bool Grip, bool Enabled, string Tip, string Icon);
    /// <summary>One draggable gap between adjacent content-column slots: its
    /// parent row, the 0-based seam index, and the gutter rect in SCREEN px.</summary>
    private sealed record Divider(ContainerObject Row, int Index, Rect Screen);
    /// <summary>One manual-ratio drag while the button is down: the row, the
    /// seam index, the fractions captured at gesture start, the live edit, and
    /// the cursor's screen x with the pair's summed width for the gesture's duration.</summary>
    private sealed class DividerDrag
    {
        public required ContainerObject Row;
        public required int Index;
        /// <summary>
        /// Start stays as captured at press so the drag can be measured against it, while Current
        /// holds the live edit.
        /// </summary>
        public required int[] Start;
        public required int[] Current;
        /// <summary>
        /// StartX and Width are fixed at press; later moves compare the cursor against StartX
        /// within that summed width.
        /// </summary>
        public double StartX;
        public double Width;
        public Rect Screen;
    }
    /// <summary>
    /// One table grip gesture between press and release.
    /// </summary>
    private sealed class TableDrag
    {
        public required TableObject Table { get; init; }
        public required Rect NodeRect { get; init; }
        /// <summary>
        /// Chooses between selecting cells and moving a row or column grip.
        /// </summary>
        public bool SelectCells;
        /// <summary>
        /// When set, Index and Position refer to a column; otherwise to a row.
        /// </summary>
        public bool Column;
        public int Index;
        public double Position;
        public Point? EditAt;
    }
    /// <summary>A table's column split: total width (gaps included), gutter
    /// width, one (left, width, weight) triple per column slot, and height.</summary>
    private sealed record ColumnSplit(double Width, double Gap, (double X, double Top, double Bottom)[] Cols, double Height);

    private sealed class ZoomPreviewRun
    {
        public required ZoomRegionObject Region { get; init; }
        public required (double, double, double) Target { get; init; }
        public required double Hold { get; init; }
        public required double End { get; init; }
        /// <summary>
        /// Starts timing as soon as the run is created, so Hold and End are measured from
        /// construction.
        /// </summary>
        public Stopwatch Clock { get; } = Stopwatch.StartNew();
    }

    /// <summary>One text-glyph slot: the rect the glyphs lie in, the inset,
    /// the vertical anchoring, the draw scale, the text element, an optional
    /// local matrix and an optional <c>TextFlow</c> directive.</summary>
    private readonly record struct TextSlot(Rect Rect, Thickness Inset, VerticalAlignment VerticalAlign, double Shrink, FrameworkElement Text,
        WMedia.Matrix? Local = null, TextFlow Flow = TextFlow.None);
}
