using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NortaRo.App.Docking;

/// <summary>
/// A panel's header: its icon and title, and a menu button that opens the panel menu (which
/// also docks a floating panel back).
/// </summary>
public sealed class PanelHeaderBar : Border
{
    public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register(
        nameof(IconSource), typeof(ImageSource), typeof(PanelHeaderBar));

    private readonly Image _icon = new() { Width = 16, Height = 16, Margin = new Thickness(6, 0, 6, 0) };
    private readonly TextBlock _title = new() { VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
    private readonly Button _menu = new() { Content = "\u2026", Padding = new Thickness(6, 0, 6, 0), Margin = new Thickness(2, 0, 2, 0) };

    public PanelHeaderBar()
    {
        MinHeight = FloatingPanelWindow.CaptionHeight;
        SetResourceReference(BackgroundProperty, "PaneHeaderBrush");
        _icon.SetBinding(Image.SourceProperty, new System.Windows.Data.Binding(nameof(IconSource)) { Source = this });
        System.Windows.Automation.AutomationProperties.SetName(_menu, "Panel menu");
        // The buttons must take clicks even where the window chrome treats the bar as caption.
        System.Windows.Shell.WindowChrome.SetIsHitTestVisibleInChrome(_menu, true);
        _menu.Click += (_, _) =>
        {
            if (Layout is { } layout && PanelId is { } id && PanelContextMenu.Create(this, layout, id) is { } menu)
                PanelContextMenu.Open(_menu, menu);
        };
        DockPanel.SetDock(_menu, Dock.Right);
        Child = new DockPanel { LastChildFill = true, Children = { _menu, _icon, _title } };
    }

    public string? PanelId { get; set; }
    public WorkspaceLayout? Layout { get; set; }

    public string Title
    {
        get => _title.Text;
        set => _title.Text = value;
    }

    /// <summary>Whether the bar is the caption of a floating window.</summary>
    public bool IsFloatingChrome { get; set; }

    public ImageSource? IconSource
    {
        get => (ImageSource?)GetValue(IconSourceProperty);
        set => SetValue(IconSourceProperty, value);
    }
}
