/*
 * Builds a Backstage row button whose content is an icon docked left beside a bold title and a
 * smaller wrapped description. The three dependency properties feed that content through bindings
 * whose source is the button itself. Title also becomes the automation name. OnClick closes an
 * open Backstage before the button's normal click handling runs.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace NortaRo.App.Views;

/// <summary>
/// Icon + title + description row button for <see cref="BackstageCommandsPanel"/>. Clicking it closes the
/// Backstage so the command's own window or page is what the user sees next.
/// </summary>
public sealed class BackstageCommand : Button
{
    public ImageSource IconSource
    {
        get => (ImageSource)GetValue(IconSourceProperty);
        set => SetValue(IconSourceProperty, value);
    }
    public static readonly DependencyProperty IconSourceProperty =
        DependencyProperty.Register(nameof(IconSource), typeof(ImageSource), typeof(BackstageCommand));

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }
    /// <summary>
    /// The content is a DockPanel rather than a string, so the peer cannot name the button from its
    /// content; this callback copies each new Title into AutomationProperties.Name. It fires only
    /// on change, so the default "" never sets a name.
    /// </summary>
    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(BackstageCommand), new(
            "", (d, e) => AutomationProperties.SetName(d, (string)e.NewValue)));

    public string Description
    {
        get => (string)GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value);
    }
    public static readonly DependencyProperty DescriptionProperty =
        DependencyProperty.Register(nameof(Description), typeof(string), typeof(BackstageCommand), new(""));

    public BackstageCommand()
    {
        HorizontalContentAlignment = HorizontalAlignment.Left;
        Padding = new(12, 8, 12, 8);
        SetResourceReference(StyleProperty, "BackstageRowButton");
        Margin = new(0, 0, 0, 4);

        var icon = new Image
        {
            Width = 32, Height = 32,
            Margin = new(0, 0, 12, 0), VerticalAlignment = VerticalAlignment.Center,
        };
        // Source = this binds to the button's own properties, whatever DataContext the row
        // inherits.
        icon.SetBinding(Image.SourceProperty, new Binding(nameof(IconSource)) { Source = this });

        var title = new TextBlock { FontWeight = FontWeights.SemiBold };
        title.SetBinding(TextBlock.TextProperty, new Binding(nameof(Title)) { Source = this });

        var description = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap, FontSize = 11,
            Margin = new(0, 2, 0, 0),
        };
        description.SetResourceReference(TextBlock.ForegroundProperty, "TextSecondaryBrush");
        description.SetBinding(TextBlock.TextProperty, new Binding(nameof(Description)) { Source = this });

        var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Children = { title, description } };

        // Only the icon is docked; the last child, the text stack, fills the remaining width.
        var panel = new DockPanel { Children = { icon, text } };
        DockPanel.SetDock(icon, Dock.Left);

        Content = panel;
    }

    protected override void OnClick()
    {
        // The Backstage closes only when the window has an element named "Ribbon" that is a
        // Fluent.Ribbon with an open Backstage menu. Any command handling then runs after the
        // close.
        if (Window.GetWindow(this)?.FindName("Ribbon") is Fluent.Ribbon { Menu: Fluent.Backstage { IsOpen: true } menu })
            menu.IsOpen = false;
        base.OnClick();
    }
}
