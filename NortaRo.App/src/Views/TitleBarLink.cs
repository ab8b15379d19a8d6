using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ControlzEx;

namespace NortaRo.App.Views;

/// <summary>Which of the two title-bar links this instance shows.</summary>
public enum TitleBarLinkKind { ReportBug, SupportDeveloper }

/// <summary>
/// A link in the window title bar, to the left of the Fluent caption buttons: an icon and
/// text that opens a page in the default browser. Both instances (Report Bug and
/// Support the developer) flip between one another every
/// <see cref="Interval"/>. The text is only omitted when the whole
/// window is narrower than <see cref="CompactBelowWidth"/> (measured on the window);
/// the icon always shows.
/// </summary>
public sealed class TitleBarLink : System.Windows.Controls.Button
{
    public static readonly TimeSpan Interval = TimeSpan.FromSeconds(30);
    public const double CompactBelowWidth = 1280;

    private readonly DispatcherTimer _timer;
    private readonly Image _icon;
    private readonly TextBlock _text;
    private Window? _window;

    public TitleBarLink()
    {
        _icon = new Image { Width = 14, Height = 14, VerticalAlignment = VerticalAlignment.Center };
        _text = new TextBlock { FontSize = 12, Margin = new Thickness(5, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };

        Content = new StackPanel { Orientation = Orientation.Horizontal, Children = { _icon, _text } };
        Template = LinkTemplate;
        Cursor = Cursors.Hand;
        // Not focusable, so the title bar never takes keyboard focus away from the document.
        Focusable = false;
        Padding = new Thickness(8, 0, 10, 0);
        Margin = new Thickness(0, 0, 4, 0);
        VerticalAlignment = VerticalAlignment.Stretch;

        // The title-bar chrome otherwise swallows WPF mouse events and drags the window.
        WindowChrome.SetIsHitTestVisibleInChrome(this, true);

        // Matches the caption buttons' brush.
        SetBinding(ForegroundProperty, new System.Windows.Data.Binding("ButtonBrush")
            { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(Fluent.WindowCommands), 1) });

        // Background priority lets the flip wait behind input and rendering work; the exact moment
        // of a flip is not critical.
        _timer = new DispatcherTimer(DispatcherPriority.Background) { Interval = Interval };
        _timer.Tick += (_, _) => Toggle();

        Loaded += (_, _) => Attach();
        Unloaded += (_, _) => StopTimer();
        Click += (_, _) => Services.ExternalLinks.Open(Url);
        Apply();
    }

    public TitleBarLinkKind Kind { get; private set; }

    /// <summary>The visible label.</summary>
    public string Text => _text.Text;

    /// <summary>The icon resource key the current instance uses.</summary>
    public string IconKey => Kind == TitleBarLinkKind.ReportBug ? "Icon.ReportBug" : "Icon.SupportHeart";

    /// <summary>The page this instance opens in the default browser.</summary>
    public string Url => Kind == TitleBarLinkKind.ReportBug ? "https://product.example/contact/" : "https://product.example/sponsor/";

    /// <summary>True while the window is too narrow for the label.</summary>
    public bool IsCompact => _text.Visibility != Visibility.Visible;

    /// <summary>True while the flip timer is running.</summary>
    public bool IsTimerRunning => _timer.IsEnabled;

    /// <summary>Switch to the other instance immediately.</summary>
    public void Toggle()
    {
        // Toggling changes Kind, which also changes IconKey and Url, so a click after a flip opens
        // the other page.
        Kind = Kind == TitleBarLinkKind.ReportBug ? TitleBarLinkKind.SupportDeveloper : TitleBarLinkKind.ReportBug;
        Apply();
    }

    /// <summary>Stop flipping.</summary>
    public void StopTimer() => _timer.Stop();

    private void Attach()
    {
        var w = Window.GetWindow(this);
        // Handlers move only when the hosting window changes, so a repeated Loaded on the same
        // window does not subscribe twice.
        if (!ReferenceEquals(w, _window))
        {
            if (_window is not null)
            {
                _window.Closed -= OnWindowClosed;
                _window.SizeChanged -= OnWindowSizeChanged;
            }
            _window = w;
            if (_window is not null)
            {
                _window.Closed += OnWindowClosed;
                _window.SizeChanged += OnWindowSizeChanged;
            }
        }
        // Compact state is recomputed on every load because the window may have been resized while
        // this link was unloaded.
        UpdateCompact();
        // Start on an already running DispatcherTimer restarts its interval, so reloading
        // postpones the next flip by up to 30 seconds.
        _timer.Start();
    }

    private void OnWindowClosed(object? sender, EventArgs e)
    {
        StopTimer();   // the window-lifetime timer must not outlive the window
        if (_window is not null)
        {
            _window.Closed -= OnWindowClosed;
            _window.SizeChanged -= OnWindowSizeChanged;
        }
        _window = null;
    }

    private void OnWindowSizeChanged(object? sender, SizeChangedEventArgs e) => UpdateCompact();

    private void UpdateCompact()
    {
        // A zero width means the window has not been laid out yet, so the label stays visible
        // until a real width arrives; with no window the label also stays visible.
        var compact = _window is { ActualWidth: > 0, ActualWidth: < CompactBelowWidth };
        _text.Visibility = compact ? Visibility.Collapsed : Visibility.Visible;
        // Compact mode shows only the icon, so the right padding drops from 10 to 8 to match the
        // left.
        Padding = compact ? new Thickness(8, 0, 8, 0) : new Thickness(8, 0, 10, 0);
    }

    private void Apply()
    {
        var bug = Kind == TitleBarLinkKind.ReportBug;
        _text.Text = bug ? "Report Bug" : "Support the developer";
        // A resource reference, not a direct lookup, so the icon follows the resource if the
        // dictionaries are swapped later.
        _icon.SetResourceReference(Image.SourceProperty, IconKey);
        ToolTip = bug
            ? "Found a problem? Tell us on the NortaRo website (opens your browser)"
            : "Support the developer of NortaRo (opens your browser)";
        // The automation name follows the visible label, so screen readers announce the current
        // link after each flip.
        AutomationProperties.SetName(this, _text.Text);
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
        base.OnMouseEnter(e);
        _text.TextDecorations = TextDecorations.Underline;
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        base.OnMouseLeave(e);
        _text.TextDecorations = null;
    }

    /// <summary>
    /// The property parses the template again on each read; each instance reads it once in its
    /// constructor. The template keeps only a transparent, rounded hover and pressed background,
    /// without the default button chrome.
    /// </summary>
    private static ControlTemplate LinkTemplate => (ControlTemplate)System.Windows.Markup.XamlReader.Parse("""
        <ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' TargetType='Button'>
          <Border x:Name='Bd' Background='Transparent' Padding='{TemplateBinding Padding}' CornerRadius='3'>
            <ContentPresenter VerticalAlignment='Center' />
          </Border>
          <ControlTemplate.Triggers>
            <Trigger Property='IsMouseOver' Value='True'><Setter TargetName='Bd' Property='Background' Value='#1A808080' /></Trigger>
            <Trigger Property='IsPressed' Value='True'><Setter TargetName='Bd' Property='Background' Value='#33808080' /></Trigger>
          </ControlTemplate.Triggers>
        </ControlTemplate>
        """)!;
}
