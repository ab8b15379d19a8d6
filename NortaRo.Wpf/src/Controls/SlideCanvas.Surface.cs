using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// The canvas's parts: a 2×2 grid of the corner, the two rulers and a scroll viewer whose surface
/// holds the page (the slide's paper, with its shadow), the zoomed content, the overlay the chrome
/// is drawn on, and the host of in-place editors. The surface takes the pointer.
/// </summary>
public partial class SlideCanvas
{
    public SlideCanvas()
    {
        _corner = new Border();
        _hRuler = new Ruler { Orientation = Orientation.Horizontal };
        _vRuler = new Ruler { Orientation = Orientation.Vertical };
        _page = new Border
        {
            IsHitTestVisible = false,
            SnapsToDevicePixels = true,
            Effect = new DropShadowEffect { BlurRadius = 12, ShadowDepth = 2, Opacity = 0.25, Direction = 270 },
        };
        // Only the content carries the zoom transform. The page, overlay and editor host are not
        // scaled by it.
        _content = new Canvas { IsHitTestVisible = false, RenderTransform = _scale };
        _overlay = new OverlayLayer(this) { IsHitTestVisible = false };
        _editorHost = new Canvas();
        // A transparent rather than null background makes empty areas of the surface hit-testable,
        // so presses there still reach the surface handlers.
        _surface = new Canvas { Background = Brushes.Transparent, ClipToBounds = true };
        // Layers are added bottom to top: page, content, chrome overlay, then editors. The editor
        // host draws above the rest and is the only layer here that takes hits.
        _surface.Children.Add(_page);
        _surface.Children.Add(_content);
        _surface.Children.Add(_overlay);
        _surface.Children.Add(_editorHost);
        // Not focusable, so the scroll viewer does not take keyboard focus.
        _scroll = new ScrollViewer
        {
            Content = _surface,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Focusable = false,
        };

        _root = new Grid();
        // Row 0 and column 0 are 20 wide for the rulers, and the corner fills the square where
        // they meet.
        _root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
        _root.RowDefinitions.Add(new RowDefinition());
        _root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
        _root.ColumnDefinitions.Add(new ColumnDefinition());
        Grid.SetColumn(_hRuler, 1);
        Grid.SetRow(_vRuler, 1);
        Grid.SetRow(_scroll, 1);
        Grid.SetColumn(_scroll, 1);
        _root.Children.Add(_corner);
        _root.Children.Add(_hRuler);
        _root.Children.Add(_vRuler);
        _root.Children.Add(_scroll);
        AddVisualChild(_root);
        AddLogicalChild(_root);

        _surface.MouseLeftButtonDown += OnSurfaceMouseDown;
        _surface.MouseMove += OnSurfaceMouseMove;
        _surface.MouseLeftButtonUp += OnSurfaceMouseUp;
        _surface.MouseRightButtonDown += OnSurfaceRightButtonDown;
        _surface.MouseLeave += OnSurfaceMouseLeave;
        _surface.LostMouseCapture += OnSurfaceLostCapture;
        _scroll.SizeChanged += OnViewportSizeChanged;
        _scroll.ScrollChanged += OnViewportScrollChanged;
        // Preview, so the canvas sees the wheel before the scroll viewer scrolls with it.
        _scroll.PreviewMouseWheel += OnPreviewMouseWheel;
        InstallGuideRulers();
        InstallTextRuler();
        ApplyChrome();
    }

    /// <summary>
    /// Matches AddLogicalChild above: _root is the only logical child.
    /// </summary>
    protected override System.Collections.IEnumerator LogicalChildren => new[] { _root }.GetEnumerator();
}
