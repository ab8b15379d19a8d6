/*
 * Declares the slide canvas's dependency properties, routed commands, shared frozen brushes and
 * pens, and the inline rich-text editor template, along with the crop-tool helpers. Most
 * model-facing properties are registered through Register, whose callback forwards every change to
 * OnInputPropertyChanged with a structural flag. Display toggles instead invalidate the overlay,
 * reapply the ruler chrome or rebuild the surface. For cropping, a live CropDrag carries the frame
 * and crop values: DrawCropOverlay paints from it, CropWrites turns it into one undoable batch,
 * and CropDragEnd clears it and rolls back a drag whose end values match its start.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Threading;
using NortaRo.Core.Commands;
using NortaRo.Core.Localization;
using NortaRo.Core.Model;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// The canvas: renders the current slide at the chosen breakpoint in slide coordinates, zooms,
/// and hands pointer gestures to the active tool.
/// </summary>
public partial class SlideCanvas : Control, IFreeformCanvas, IHotspotCanvas, IAnimationCanvas, IShapeDrawCanvas,
    ITableTarget, ITablePenTarget, ITextEditTarget
{
    /// <summary>
    /// Guide visibility and locking are registered as non-structural, so OnInputPropertyChanged
    /// receives structural = false for them.
    /// </summary>
    public static readonly DependencyProperty ShowGuidesProperty = Register(nameof(ShowGuides), typeof(bool), true, structural: false);
    public static readonly DependencyProperty LockGuidesProperty = Register(nameof(LockGuides), typeof(bool), false, structural: false);
    private static readonly Pen GuideBackPen = Frozen(new Pen(new SolidColorBrush(Color.FromArgb(160, 255, 255, 255)), 1));
    /// <summary>
    /// WPF dash lengths are multiples of the pen thickness, so at thickness 1 this gives 4-unit
    /// dashes with 3-unit gaps.
    /// </summary>
    private static readonly Pen GuidePen = Frozen(new Pen(new SolidColorBrush(Color.FromRgb(90, 90, 90)), 1)
    {
        DashStyle = new DashStyle([4, 3], 0),
    });
    /// <summary>
    /// Two-way by default, so a plain binding writes the toggle back to its source. A change only
    /// repaints the overlay.
    /// </summary>
    public static readonly DependencyProperty Model3DPanZoomProperty = DependencyProperty.Register(
        nameof(Model3DPanZoom), typeof(bool), typeof(SlideCanvas),
        new FrameworkPropertyMetadata(false, (d, _) => ((SlideCanvas)d)._overlay.InvalidateVisual())
        { BindsTwoWayByDefault = true });
    private static readonly Brush s_model3dFill = Freeze(new SolidColorBrush(Color.FromArgb(235, 255, 255, 255)));
    /// <summary>
    /// The callback passes only the new value, cast to bool, to OnHotspotModeChanged.
    /// </summary>
    public static readonly DependencyProperty Model3DHotspotModeProperty = DependencyProperty.Register(
        nameof(Model3DHotspotMode), typeof(bool), typeof(SlideCanvas),
        new FrameworkPropertyMetadata(false, (d, e) => ((SlideCanvas)d).OnHotspotModeChanged((bool)e.NewValue))
        { BindsTwoWayByDefault = true });
    private static readonly Brush s_pathStart = Freeze(new SolidColorBrush(Color.FromRgb(16, 185, 129)));
    private static readonly Brush s_pathEnd = Freeze(new SolidColorBrush(Color.FromRgb(239, 68, 68)));
    private static readonly Brush s_pathGhost = Freeze(new SolidColorBrush(Color.FromArgb(40, 239, 68, 68)));
    private static readonly Brush s_guideBrush = Freeze(new SolidColorBrush(Color.FromRgb(236, 72, 153)));
    private static readonly Brush s_containerBrush = Freeze(new SolidColorBrush(Color.FromArgb(150, 99, 102, 241)));
    private static readonly Brush s_containerLabel = Freeze(new SolidColorBrush(Color.FromArgb(230, 99, 102, 241)));
    private static readonly Brush s_marqueeFill = Freeze(new SolidColorBrush(Color.FromArgb(30, 37, 99, 235)));
    private static readonly Brush s_gridBrush = Freeze(new SolidColorBrush(Color.FromArgb(40, 0, 0, 0)));
    private static readonly Brush s_dropBrush = Freeze(new SolidColorBrush(Color.FromRgb(16, 185, 129)));
    private static readonly Brush s_stateBadge = Freeze(new SolidColorBrush(Color.FromRgb(245, 158, 11)));
    private static readonly Typeface s_labelFace = new("Segoe UI");

    public static readonly RoutedUICommand EditPanoramaCommand = new("Open 3D Editor", nameof(EditPanoramaCommand), typeof(SlideCanvas));
    /// <summary>
    /// Defaults to NaN rather than 0. The callback receives both the old and the new time.
    /// </summary>
    public static readonly DependencyProperty PlaybackTimeProperty = DependencyProperty.Register(
        nameof(PlaybackTime), typeof(double), typeof(SlideCanvas),
        new PropertyMetadata(double.NaN, (d, e) => ((SlideCanvas)d).OnPlaybackTimeChanged((double)e.OldValue, (double)e.NewValue)));

    /// <summary>
    /// Each flip of the running flag calls SyncPlaybackMedia and nothing else.
    /// </summary>
    public static readonly DependencyProperty PlaybackRunningProperty = DependencyProperty.Register(
        nameof(PlaybackRunning), typeof(bool), typeof(SlideCanvas),
        new PropertyMetadata(false, (d, _) => ((SlideCanvas)d).SyncPlaybackMedia()));
    private static readonly Brush s_adjustFill = Freeze(new SolidColorBrush(Color.FromRgb(255, 212, 59)));
    /// <summary>
    /// The coerce callback clamps every incoming zoom to the range 0.1 to 8 before it is stored, so
    /// setting 12 stores 8 and setting 0.05 stores 0.1. UpdateSurface then sees the clamped value.
    /// AffectsMeasure also schedules a new measure pass.
    /// </summary>
    public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register(nameof(Zoom), typeof(double), typeof(SlideCanvas),
        new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.AffectsMeasure,
            (d, _) => ((SlideCanvas)d).UpdateSurface(), (_, v) => Math.Clamp((double)v, 0.1, 8)));
    /// <summary>
    /// Starts as true. Toggling it remeasures and calls UpdateSurface, like a change to Zoom.
    /// </summary>
    public static readonly DependencyProperty IsZoomToFitProperty = DependencyProperty.Register(nameof(IsZoomToFit), typeof(bool), typeof(SlideCanvas),
        new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure, (d, _) => ((SlideCanvas)d).UpdateSurface()));
    /// <summary>
    /// Uses the Register defaults, so changes reach OnInputPropertyChanged as structural.
    /// </summary>
    public static readonly DependencyProperty DimInactiveLayersProperty = Register(nameof(DimInactiveLayers), typeof(bool), true);
    public static readonly DependencyProperty ShowGridProperty = Register(nameof(ShowGrid), typeof(bool), false, structural: false);
    /// <summary>
    /// The ruler toggle, the ruler background and the overridden Background all end in ApplyChrome.
    /// </summary>
    public static readonly DependencyProperty ShowRulersProperty = DependencyProperty.Register(nameof(ShowRulers), typeof(bool), typeof(SlideCanvas),
        new PropertyMetadata(true, (d, _) => ((SlideCanvas)d).ApplyChrome()));
    public static readonly DependencyProperty SnapToGridProperty = Register(nameof(SnapToGrid), typeof(bool), false, structural: false);
    public static readonly DependencyProperty SnapToObjectsProperty = Register(nameof(SnapToObjects), typeof(bool), true, structural: false);
    /// <summary>
    /// GridSize is registered as a double with the default 20d. A plain integer literal here would
    /// not be of the registered type.
    /// </summary>
    public static readonly DependencyProperty GridSizeProperty = Register(nameof(GridSize), typeof(double), 20d, structural: false);
    public static readonly DependencyProperty RulerBackgroundProperty = DependencyProperty.Register(nameof(RulerBackground), typeof(Brush), typeof(SlideCanvas),
        new PropertyMetadata(Brushes.WhiteSmoke, (d, _) => ((SlideCanvas)d).ApplyChrome()));
    /// <summary>
    /// A change to the accent brush only repaints the overlay.
    /// </summary>
    public static readonly DependencyProperty AccentBrushProperty = DependencyProperty.Register(nameof(AccentBrush), typeof(Brush), typeof(SlideCanvas),
        new PropertyMetadata(new SolidColorBrush(Color.FromRgb(37, 99, 235)),
            (d, _) => ((SlideCanvas)d)._overlay.InvalidateVisual()));
    private static readonly Brush s_glueBrush = Freeze(new SolidColorBrush(Color.FromRgb(16, 185, 129)));

    /// <summary>
    /// The string is the command's display text. SlideCanvas is its owner type.
    /// </summary>
    public static readonly RoutedUICommand EditObjectCommand = new("Edit", nameof(EditObjectCommand), typeof(SlideCanvas));
    /// <summary>
    /// Registered as an attached property, so the flag can be set on any element. It defaults to
    /// false.
    /// </summary>
    public static readonly DependencyProperty KeepsTextEditProperty =
        DependencyProperty.RegisterAttached("KeepsTextEdit", typeof(bool), typeof(SlideCanvas), new PropertyMetadata(false));
    /// <summary>
    /// Parsed from XAML once, when the type is initialized. The ScrollViewer must keep the name
    /// PART_ContentHost because RichTextBox hosts its document in that template part. Its own
    /// template is reduced to a bare ScrollContentPresenter, so no scroll bars or chrome are drawn.
    /// Horizontal scrolling is disabled and vertical scrolling is hidden.
    /// </summary>
    private static readonly ControlTemplate InlineEditorTemplate = (ControlTemplate)System.Windows.Markup.XamlReader.Parse(
        """
        <ControlTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation" xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml" TargetType="RichTextBox">
          <Border Background="{TemplateBinding Background}" Padding="{TemplateBinding Padding}">
            <ScrollViewer x:Name="PART_ContentHost" Focusable="False" Padding="0" HorizontalScrollBarVisibility="Disabled" VerticalScrollBarVisibility="Hidden"
                          VerticalAlignment="{TemplateBinding VerticalContentAlignment}">
              <ScrollViewer.Template>
                <ControlTemplate TargetType="ScrollViewer">
                  <ScrollContentPresenter x:Name="PART_ScrollContentPresenter" CanContentScroll="{TemplateBinding CanContentScroll}" />
                </ControlTemplate>
              </ScrollViewer.Template>
            </ScrollViewer>
          </Border>
        </ControlTemplate>
        """)!;

    /// <summary>
    /// PreviewTheme and ThemeRevision share the ThemeChanged callback. Raising the integer revision
    /// reruns it even when the Theme object stays the same.
    /// </summary>
    public static readonly DependencyProperty PreviewThemeProperty = DependencyProperty.Register(nameof(PreviewTheme), typeof(Theme), typeof(SlideCanvas),
        new PropertyMetadata((d, _) => ((SlideCanvas)d).ThemeChanged()));
    public static readonly DependencyProperty ThemeRevisionProperty = DependencyProperty.Register(nameof(ThemeRevision), typeof(int), typeof(SlideCanvas),
        new PropertyMetadata(0, (d, _) => ((SlideCanvas)d).ThemeChanged()));
    /// <summary>
    /// Any change to the preview background string calls Refresh.
    /// </summary>
    public static readonly DependencyProperty PreviewBackgroundProperty = DependencyProperty.Register(nameof(PreviewBackground), typeof(string), typeof(SlideCanvas),
        new PropertyMetadata((d, _) => ((SlideCanvas)d).Refresh()));
    /// <summary>
    /// Entering or leaving zoom-area mode remeasures the control and calls OnZoomAreaModeChanged.
    /// </summary>
    public static readonly DependencyProperty ZoomAreaModeProperty = DependencyProperty.Register(nameof(ZoomAreaMode), typeof(bool), typeof(SlideCanvas),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure,
            (d, _) => ((SlideCanvas)d).OnZoomAreaModeChanged()));

    /// <summary>
    /// The static field initializers above all run before this body, so every property already
    /// exists when metadata is overridden here.
    /// </summary>
    static SlideCanvas()
    {
        // Makes the canvas focusable by default, so it can take keyboard focus.
        FocusableProperty.OverrideMetadata(typeof(SlideCanvas), new FrameworkPropertyMetadata(true));
        // A null focus visual style hides the dashed focus rectangle WPF would otherwise draw
        // around the focused canvas.
        FrameworkElement.FocusVisualStyleProperty.OverrideMetadata(typeof(SlideCanvas), new FrameworkPropertyMetadata(null));
        // Replaces the inherited Background default with a light gray brush. Every later
        // Background change calls ApplyChrome.
        BackgroundProperty.OverrideMetadata(typeof(SlideCanvas), new FrameworkPropertyMetadata(
            new SolidColorBrush(Color.FromRgb(229, 231, 235)), (d, _) => ((SlideCanvas)d).ApplyChrome()));
    }

    /// <summary>
    /// When structural is omitted it is true. The lambda captures the flag, so every property
    /// registered here reports the same structural value on each change.
    /// </summary>
    private static DependencyProperty Register(string name, Type type, object? def, bool structural = true) =>
        DependencyProperty.Register(name, type, typeof(SlideCanvas),
            new PropertyMetadata(def, (d, e) => ((SlideCanvas)d).OnInputPropertyChanged(e, structural)));

    /// <summary>
    /// These CLR wrappers only call GetValue and SetValue. Bindings and styles set the value
    /// directly, bypassing the wrappers, so change logic belongs in the registered callbacks.
    /// </summary>
    public Project? Project { get => (Project?)GetValue(ProjectProperty); set => SetValue(ProjectProperty, value); }
    public Slide? Slide { get => (Slide?)GetValue(SlideProperty); set => SetValue(SlideProperty, value); }
    public Breakpoint Breakpoint { get => (Breakpoint)GetValue(BreakpointProperty); set => SetValue(BreakpointProperty, value); }
    /// <summary>
    /// Both responsive sizes default to NaN through their registrations below.
    /// </summary>
    public double ResponsiveWidth { get => (double)GetValue(ResponsiveWidthProperty); set => SetValue(ResponsiveWidthProperty, value); }
    public double ResponsiveHeight { get => (double)GetValue(ResponsiveHeightProperty); set => SetValue(ResponsiveHeightProperty, value); }
    public IObjectTextView? TextView { get => (IObjectTextView?)GetValue(TextViewProperty); set => SetValue(TextViewProperty, value); }
    public UndoManager? Undo { get => (UndoManager?)GetValue(UndoProperty); set => SetValue(UndoProperty, value); }
    public SelectionModel? Selection { get => (SelectionModel?)GetValue(SelectionProperty); set => SetValue(SelectionProperty, value); }
    public Layer? ActiveLayer { get => (Layer?)GetValue(ActiveLayerProperty); set => SetValue(ActiveLayerProperty, value); }
    public Func<Asset, string?>? AssetPathResolver { get => (Func<Asset, string?>?)GetValue(AssetPathResolverProperty); set => SetValue(AssetPathResolverProperty, value); }
    public SlideObject? EditingStateObject { get => (SlideObject?)GetValue(EditingStateObjectProperty); set => SetValue(EditingStateObjectProperty, value); }
    public string? EditingStateName { get => (string?)GetValue(EditingStateNameProperty); set => SetValue(EditingStateNameProperty, value); }
    public SlideObject? PreviewStateObject { get => (SlideObject?)GetValue(PreviewStateObjectProperty); set => SetValue(PreviewStateObjectProperty, value); }
    public string? PreviewStateName { get => (string?)GetValue(PreviewStateNameProperty); set => SetValue(PreviewStateNameProperty, value); }
    public bool DimOutsideEditedState { get => (bool)GetValue(DimOutsideEditedStateProperty); set => SetValue(DimOutsideEditedStateProperty, value); }

    /// <summary>
    /// Follows AssetId, then Project.FindAsset, then AssetPathResolver. A null at any step returns
    /// null, and the caller then skips the ghost image. SlideRenderer.LoadImage is reached only
    /// when a path was resolved.
    /// </summary>
    private BitmapSource? CropGhost(ImageObject img)
    {
        string? path = img.AssetId is { } id && Project?.FindAsset(id) is { } a ? AssetPathResolver?.Invoke(a) : null;
        return path is null ? null : SlideRenderer.LoadImage(path);
    }

    /// <summary>
    /// An object with no recorded entry counts as having a null extent. A node whose Scroll is also
    /// null therefore reports no change, while a node with any extent reports one.
    /// </summary>
    private bool ScrollChanged(SlideObject o, SceneNode n)
    {
        ScrollExtent? known = _scrollSeen.TryGetValue(o, out var e) ? e : null;
        return n.Scroll != known;
    }

    /// <summary>
    /// Animation badges and comment markers are overlay-only inputs: changing them repaints the
    /// overlay and nothing else.
    /// </summary>
    public static readonly DependencyProperty ShowAnimationBadgesProperty =
        DependencyProperty.Register(nameof(ShowAnimationBadges), typeof(bool), typeof(SlideCanvas),
            new PropertyMetadata(false, (d, _) => ((SlideCanvas)d)._overlay.InvalidateVisual()));

    private static readonly Brush s_badgeFill = Freeze(new SolidColorBrush(Color.FromRgb(245, 184, 46)));
    private static readonly Brush s_badgeStroke = Freeze(new SolidColorBrush(Color.FromRgb(154, 103, 12)));
    private static readonly Color BackgroundTint = Color.FromArgb(150, 214, 60, 200);
    private static readonly Color KeepMarkColor = Color.FromRgb(47, 160, 67);
    private static readonly Color RemoveMarkColor = Color.FromRgb(224, 68, 58);
    public static readonly DependencyProperty CommentMarkersProperty =
        DependencyProperty.Register(nameof(CommentMarkers), typeof(IReadOnlyList<CommentMarker>), typeof(SlideCanvas),
            new PropertyMetadata(null, (d, _) => ((SlideCanvas)d)._overlay.InvalidateVisual()));

    private static readonly Brush s_markerOpen = Freeze(new SolidColorBrush(Color.FromRgb(245, 158, 11)));
    private static readonly Brush s_markerDone = Freeze(new SolidColorBrush(Color.FromRgb(156, 163, 175)));
    /// <summary>
    /// Built by CropVeil, a frozen 70-alpha gray, during static initialization.
    /// </summary>
    private static readonly Brush s_cropVeil = CropVeil();
    /// <summary>
    /// The model inputs from here on use the structural default, except Undo and Selection, which
    /// pass structural: false.
    /// </summary>
    public static readonly DependencyProperty ProjectProperty = Register(nameof(Project), typeof(Project), null);
    public static readonly DependencyProperty SlideProperty = Register(nameof(Slide), typeof(Slide), null);
    public static readonly DependencyProperty BreakpointProperty = Register(nameof(Breakpoint), typeof(Breakpoint), Breakpoint.Default);
    public static readonly DependencyProperty ResponsiveHeightProperty = Register(nameof(ResponsiveHeight), typeof(double), double.NaN);
    public static readonly DependencyProperty ResponsiveWidthProperty = Register(nameof(ResponsiveWidth), typeof(double), double.NaN);
    public static readonly DependencyProperty TextViewProperty = Register(nameof(TextView), typeof(IObjectTextView), null);
    public static readonly DependencyProperty UndoProperty = Register(nameof(Undo), typeof(UndoManager), null, structural: false);
    public static readonly DependencyProperty SelectionProperty = Register(nameof(Selection), typeof(SelectionModel), null, structural: false);
    public static readonly DependencyProperty ActiveLayerProperty = Register(nameof(ActiveLayer), typeof(Layer), null);
    public static readonly DependencyProperty AssetPathResolverProperty = Register(nameof(AssetPathResolver), typeof(Func<Asset, string?>), null);
    public static readonly DependencyProperty EditingStateObjectProperty = Register(nameof(EditingStateObject), typeof(SlideObject), null);
    public static readonly DependencyProperty EditingStateNameProperty = Register(nameof(EditingStateName), typeof(string), null);
    public static readonly DependencyProperty PreviewStateObjectProperty = Register(nameof(PreviewStateObject), typeof(SlideObject), null);
    public static readonly DependencyProperty PreviewStateNameProperty = Register(nameof(PreviewStateName), typeof(string), null);
    public static readonly DependencyProperty DimOutsideEditedStateProperty = Register(nameof(DimOutsideEditedState), typeof(bool), false);

    /// <summary>
    /// Both branches produce one undoable "Crop Picture" batch holding the new frame and crop. When
    /// StateLook.Find locates a look for the state name from WriteStateFor, the X/Y/Width/Height
    /// writes go to Breakpoint.Default under that state, and the crop goes to the look as one new
    /// PictureCrop. Otherwise the frame goes through the plain Write overload, and the four crop
    /// sides go to the image as separate writes.
    /// </summary>
    private PropertyBatchCommand CropWrites(CropDrag d)
    {
        var img = d.Image;
        string b = WriteStateFor(img);
        var st = NortaRo.Core.Model.StateLook.Find(img, b);
        if (st is not null)
            return new PropertyBatchCommand("Crop Picture", [
                EditorCommands.Write(img, "X", d.Frame.X, Breakpoint.Default, b),
                EditorCommands.Write(img, "Y", d.Frame.Y, Breakpoint.Default, b),
                EditorCommands.Write(img, "Width", d.Frame.Width, Breakpoint.Default, b),
                EditorCommands.Write(img, "Height", d.Frame.Height, Breakpoint.Default, b),
                new PropertyWrite(st, "Crop", () => st.Crop, v => st.Crop = (PictureCrop)v,
                    new PictureCrop(d.Crop.Left, d.Crop.Top, d.Crop.Right, d.Crop.Bottom))]);
        return new PropertyBatchCommand("Crop Picture", [
            EditorCommands.Write(img, "X", d.Frame.X),
            EditorCommands.Write(img, "Y", d.Frame.Y),
            EditorCommands.Write(img, "Width", d.Frame.Width),
            EditorCommands.Write(img, "Height", d.Frame.Height),
            new PropertyWrite(img, "CropLeft", () => img.CropLeft, v => img.CropLeft = (double)v, d.Crop.Left),
            new PropertyWrite(img, "CropTop", () => img.CropTop, v => img.CropTop = (double)v, d.Crop.Top),
            new PropertyWrite(img, "CropRight", () => img.CropRight, v => img.CropRight = (double)v, d.Crop.Right),
            new PropertyWrite(img, "CropBottom", () => img.CropBottom, v => img.CropBottom = (double)v, d.Crop.Bottom)]);
    }

    /// <summary>
    /// Without an active drag this does nothing.
    /// </summary>
    private void CropDragEnd()
    {
        if (_cropDrag is not { } d) return;
        // The drag is cleared before mouse capture is released or any undo work runs, so a nested
        // call to this method returns at the first line.
        _cropDrag = null;
        _surface.ReleaseMouseCapture();
        _overlay.InvalidateVisual();
        if (Undo is null) return;
        // A drag that ran a command but ended on its starting frame and crop is a net no-op. Its
        // command is undone and the pending update is flushed, so no empty step stays in the
        // history.
        if (d.Executed && d.Frame == d.Frame0 && d.Crop == d.Crop0)
        {
            Undo.Undo();
            FlushUpdate();
        }
        // Reached whether or not the rollback ran.
        Undo.SealMerge();
    }

    /// <summary>
    /// Returns at once when CropTarget yields nothing. While a drag is live, its frame and crop
    /// take the place of the node's rect and the image's stored crop.
    /// </summary>
    private void DrawCropOverlay(DrawingContext dc, Brush accent)
    {
        if (CropTarget() is not { } it) return;
        var (img, node) = it;
        Rect full = _cropDrag?.Frame ?? node.Rect;
        Rect fullS = ToSurface(full);
        var op = _cropDrag?.Crop ?? CropOf(img);
        // The hidden part, ghosted, only while the picture is unrotated.
        if (node.Rotation == 0 && op.Left + op.Top + op.Right + op.Bottom > 0)
        {
            // keeping is the whole uncropped picture in surface coordinates. Excluding the visible
            // frame from it leaves a seam that covers only the cropped-away margins.
            Rect keeping = ToSurface(CropMath.FullPicture(full, op));
            var seam = new CombinedGeometry(GeometryCombineMode.Exclude,
                new RectangleGeometry(keeping), new RectangleGeometry(fullS));
            // Everything until the Pop at the end of this block is clipped to the seam, so the
            // ghost and veil never cover the visible frame. The inner Pop closes the 0.4 opacity
            // first.
            dc.PushClip(seam);
            if (CropGhost(img) is { } src)
            {
                dc.PushOpacity(0.4);
                dc.DrawImage(src, keeping);
                dc.Pop();
            }
            dc.DrawRectangle(s_cropVeil, null, keeping);
            dc.Pop();
            // The dashed accent outline marks the full picture's bounds, drawn after the clip is
            // removed.
            dc.DrawRectangle(null,
                new Pen(accent, 1) { DashStyle = DashStyles.Dash }, keeping);
        }
        // The frame outline and handles are drawn whether or not any ghost was shown.
        dc.DrawRectangle(null, new Pen(Brushes.Black, 1.5), fullS);
        foreach (var (kind, p) in CropHandles(fullS))
        {
            // Corner handles start 5 units up and left of the point and are DividerHit wide and
            // high. Edge handles are 8×8 squares centered on the point.
            bool corner = kind is HandleKind.TopLeft or HandleKind.TopRight or HandleKind.BottomRight or HandleKind.BottomLeft;
            dc.DrawRectangle(Brushes.Black, new Pen(Brushes.White, 1),
                corner ? new Rect(p.X - 5, p.Y - 5, DividerHit, DividerHit)
                       : new Rect(p.X - 4, p.Y - 4, 8, 8));
        }
    }

    private static Brush CropVeil()
    {
        var b = new SolidColorBrush(Color.FromArgb(70, 128, 128, 128));
        b.Freeze();
        return b;
    }

    /// <summary>
    /// Static, so one setting covers every canvas in the process. It defaults to true. The linger
    /// below is a fixed 300 ms.
    /// </summary>
    public static bool UseCompositionCache { get; set; } = true;
    public static readonly TimeSpan InteractionCacheLinger = TimeSpan.FromMilliseconds(300);
}
