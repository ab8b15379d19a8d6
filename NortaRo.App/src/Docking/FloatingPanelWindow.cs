using System.Windows; using System.Windows.Automation; using System.Windows.Controls;
using System.Windows.Interop; using System.Windows.Media; using System.Windows.Shell;
namespace NortaRo.App.Docking;

/// <summary>A non-modal tool window hosting one open, non-hidden tool panel (a companion surface such
/// as tool properties). AutomationProperties.Name together with PanelHeaderBar automation gives every
/// floating panel an addressable automation identity.</summary>
public sealed class FloatingPanelWindow : Window
{
    /// <summary>The caption band: the themed header bar doubles as it.</summary>
    public const double CaptionHeight = 34;
    /// <summary>
    /// Width of the edge band that WindowChrome treats as a resize handle.
    /// </summary>
    private const double ResizeBorder = 5;
    private readonly WorkspaceLayout _layout;
    private readonly ContentControl _body = new() { IsTabStop = false };

    public FloatingPanelWindow(PanelDescriptor descriptor, WorkspaceLayout layout,
        FrameworkElement dataContextSource, object? content)
    {
        Descriptor = descriptor;
        _layout = layout;
        Title = descriptor.Title;                  // ALT+TAB and the window switcher
        // Borderless window: no native caption; the themed header bar doubles as a custom caption below;
        // native edges resize.
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.CanResize;
        ShowInTaskbar = false;
        ShowActivated = true;
        MinWidth = 160; MinHeight = 100;
        UseLayoutRounding = true;
        SetResourceReference(BackgroundProperty, "PaneBackgroundBrush");
        SetResourceReference(ForegroundProperty, "TextPrimaryBrush");
        // A binding rather than a copy, so the panel follows later DataContext changes on the
        // source.
        SetBinding(DataContextProperty, new System.Windows.Data.Binding("DataContext") { Source = dataContextSource });
        // Setting the layout here is needed because a separate window does not inherit the value
        // from the main window's tree.
        DockingProperties.SetLayout(this, layout);     // controller lookup for the header menu
        AutomationProperties.SetName(this, descriptor.Title + " (floating panel)");

        WindowChrome.SetWindowChrome(this, new WindowChrome
        {
            CaptionHeight = CaptionHeight,
            ResizeBorderThickness = new Thickness(ResizeBorder),
            GlassFrameThickness = new Thickness(0),
            CornerRadius = new CornerRadius(0),
            UseAeroCaptionButtons = false
        });

        // Caption band = the header bar.
        var header = new PanelHeaderBar
        {
            PanelId = descriptor.Id,
            Layout = layout,
            Title = descriptor.Title,
            IsFloatingChrome = true
        };
        header.SetResourceReference(PanelHeaderBar.IconSourceProperty, descriptor.IconKey);
        // Left false, so the chrome treats the header area as the caption and dragging it moves
        // the window.
        WindowChrome.SetIsHitTestVisibleInChrome(header, false);
        DockPanel.SetDock(header, Dock.Top);   // a later Bottom child would cover the header otherwise
        _body.Content = content;
        var root = new DockPanel { Children = { header, _body } };
        var border = new Border { BorderThickness = new Thickness(1), Child = root };
        border.SetResourceReference(Border.BorderBrushProperty, "PaneBorderBrush");
        Content = border;

        // The window handle exists only after SourceInitialized, so the hook cannot be added
        // earlier.
        SourceInitialized += (_, _) =>
            (PresentationSource.FromVisual(this) as HwndSource)?.AddHook(WndProc);
    }

    public PanelDescriptor Descriptor { get; }

    /// <summary>Set by the controller when closing as part of dock-back (content already handed off).</summary>
    public bool IsClosedByController { get; set; }

    /// <summary>The content currently hosted (the controller returns it to the main workspace on dock-back).</summary>
    public object? HostedContent => _body.Content;

    /// <summary>
    /// Detaches the content so it can be given a new parent, since an element can have only one
    /// parent.
    /// </summary>
    public object? TakeContent() { var c = _body.Content; _body.Content = null; return c; }

    /// <summary>Window screen bounds for persistence. Null unless the window is in its normal state.</summary>
    public PanelBounds? CurrentBounds => WindowState != WindowState.Normal ? null
        : new PanelBounds(Left, Top, ActualWidth > 0 ? ActualWidth : Width,
            ActualHeight > 0 ? ActualHeight : Height);

    private const int WmNcLButtonDblClk = 0x00A3;
    private const int HtCaption = 2;
    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        // Only double-clicks in the caption area qualify. Marking them handled suppresses the
        // default maximize.
        if (msg == WmNcLButtonDblClk && wParam.ToInt32() == HtCaption)
        {
            handled = true;                 // double-clicking the caption docks the panel back
            _layout.Dock(Descriptor.Id);
        }
        return IntPtr.Zero;
    }
}
