using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;

namespace NortaRo.App.Views;

/// <summary>
/// A read-only scrolling view of a block of text.
/// A modal window rather than an inline panel, which keeps a keyboard user inside the text until
/// they close it.
/// </summary>
public sealed class TextViewerWindow : Window
{
    /// <summary>Builds a viewer with the given title and body text.</summary>
    public TextViewerWindow(string title, string text)
    {
        Title = title;
        Width = 760;
        Height = 560;
        MinWidth = 420;
        MinHeight = 300;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        SetResourceReference(BackgroundProperty, "PaneBackgroundBrush");

        TextBox box = new()
        {
            Text = text,
            IsReadOnly = true,
            TextWrapping = TextWrapping.Wrap,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            FontFamily = new FontFamily("Consolas, Courier New"),
            Margin = new Thickness(12),
        };
        // The box is named after the window title for screen readers, since it has no visible
        // label.
        AutomationProperties.SetName(box, title);

        // Close is both cancel and default, so Esc and Enter both dismiss the viewer.
        Button close = new()
        {
            Content = "Close",
            IsCancel = true,
            IsDefault = true,
            MinWidth = 80,
            Margin = new Thickness(12, 0, 12, 12),
            HorizontalAlignment = HorizontalAlignment.Right,
        };

        DockPanel panel = new();
        // Close is docked and added before the text box, so the box, as the last child, fills the
        // remaining space.
        DockPanel.SetDock(close, Dock.Bottom);
        panel.Children.Add(close);
        panel.Children.Add(box);
        Content = panel;
    }
}
