// Stand-in for Fluent.Ribbon: the ribbon's buttons, boxes and menus.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Fluent;

/// <summary>Stand-in: draws a ribbon control's face from its icon and header for its size.</summary>
internal static class RibbonFace
{
    public static object Build(object? header, object? icon, object? largeIcon, RibbonControlSize size)
    {
        var large = size == RibbonControlSize.Large;
        var image = Image(large ? largeIcon ?? icon : icon ?? largeIcon, large ? 32 : 16);
        var text = header is null || size == RibbonControlSize.Small && image is not null
            ? null : new TextBlock { Text = header.ToString(), VerticalAlignment = VerticalAlignment.Center, TextAlignment = TextAlignment.Center };
        var panel = new StackPanel { Orientation = large ? Orientation.Vertical : Orientation.Horizontal };
        if (image is not null) panel.Children.Add(image);
        if (text is not null)
        {
            if (image is not null) text.Margin = large ? new Thickness(0, 2, 0, 0) : new Thickness(4, 0, 0, 0);
            panel.Children.Add(text);
        }
        return panel;
    }

    private static UIElement? Image(object? icon, double size) => icon switch
    {
        ImageSource source => new Image { Source = source, Width = size, Height = size },
        UIElement element when VisualTreeHelper.GetParent(element) is null && LogicalTreeHelper.GetParent(element) is null => element,
        string key when Application.Current?.TryFindResource(key) is ImageSource source => new Image { Source = source, Width = size, Height = size },
        _ => null,
    };

    public static RibbonControlSize Current(DependencyObject d) => RibbonProperties.GetSizeDefinition(d).Large;
}

/// <summary>Stand-in: a ribbon button showing its icon and header.</summary>
public class Button : System.Windows.Controls.Button, IRibbonControl
{
    public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(object), typeof(Button), new PropertyMetadata(null, Refresh));
    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(Icon), typeof(object), typeof(Button), new PropertyMetadata(null, Refresh));
    public static readonly DependencyProperty LargeIconProperty = DependencyProperty.Register(nameof(LargeIcon), typeof(object), typeof(Button), new PropertyMetadata(null, Refresh));

    public object? Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
    public object? Icon { get => GetValue(IconProperty); set => SetValue(IconProperty, value); }
    public object? LargeIcon { get => GetValue(LargeIconProperty); set => SetValue(LargeIconProperty, value); }
    public RibbonControlSizeDefinition SizeDefinition { get => RibbonProperties.GetSizeDefinition((DependencyObject)this); set => RibbonProperties.SetSizeDefinition((DependencyObject)this, value); }
    public string? KeyTip { get => Fluent.KeyTip.GetKeys(this); set => Fluent.KeyTip.SetKeys(this, value); }

    private static void Refresh(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((IRibbonControl)d).UpdateLayoutForSize();
    void IRibbonControl.UpdateLayoutForSize() => Content = RibbonFace.Build(Header, Icon, LargeIcon, RibbonFace.Current(this));
}

/// <summary>Stand-in: a ribbon toggle button showing its icon and header.</summary>
public class ToggleButton : System.Windows.Controls.Primitives.ToggleButton, IRibbonControl
{
    public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(object), typeof(ToggleButton), new PropertyMetadata(null, Refresh));
    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(Icon), typeof(object), typeof(ToggleButton), new PropertyMetadata(null, Refresh));
    public static readonly DependencyProperty LargeIconProperty = DependencyProperty.Register(nameof(LargeIcon), typeof(object), typeof(ToggleButton), new PropertyMetadata(null, Refresh));

    public object? Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
    public object? Icon { get => GetValue(IconProperty); set => SetValue(IconProperty, value); }
    public object? LargeIcon { get => GetValue(LargeIconProperty); set => SetValue(LargeIconProperty, value); }
    public RibbonControlSizeDefinition SizeDefinition { get => RibbonProperties.GetSizeDefinition((DependencyObject)this); set => RibbonProperties.SetSizeDefinition((DependencyObject)this, value); }
    public string? KeyTip { get => Fluent.KeyTip.GetKeys(this); set => Fluent.KeyTip.SetKeys(this, value); }

    private static void Refresh(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((IRibbonControl)d).UpdateLayoutForSize();
    void IRibbonControl.UpdateLayoutForSize() => Content = RibbonFace.Build(Header, Icon, LargeIcon, RibbonFace.Current(this));
}

/// <summary>Stand-in: a ribbon check box; its header is its label.</summary>
public class CheckBox : System.Windows.Controls.CheckBox, IRibbonControl
{
    public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(object), typeof(CheckBox), new PropertyMetadata(null, (d, e) => ((CheckBox)d).Content = e.NewValue));
    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(Icon), typeof(object), typeof(CheckBox));

    public object? Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
    public object? Icon { get => GetValue(IconProperty); set => SetValue(IconProperty, value); }
    public RibbonControlSizeDefinition SizeDefinition { get => RibbonProperties.GetSizeDefinition((DependencyObject)this); set => RibbonProperties.SetSizeDefinition((DependencyObject)this, value); }
    public string? KeyTip { get => Fluent.KeyTip.GetKeys(this); set => Fluent.KeyTip.SetKeys(this, value); }
    void IRibbonControl.UpdateLayoutForSize() { }
}

/// <summary>Stand-in: a ribbon combo box with a header.</summary>
public class ComboBox : System.Windows.Controls.ComboBox, IRibbonControl
{
    /// <summary>
    /// Fluent shows the header as a label beside the box. Here it only becomes the tool tip, and
    /// only when no tool tip is set.
    /// </summary>
    public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(object), typeof(ComboBox), new PropertyMetadata(null, (d, e) => ((ComboBox)d).ToolTip ??= e.NewValue));
    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(Icon), typeof(object), typeof(ComboBox));

    public object? Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
    public object? Icon { get => GetValue(IconProperty); set => SetValue(IconProperty, value); }
    public RibbonControlSizeDefinition SizeDefinition { get => RibbonProperties.GetSizeDefinition((DependencyObject)this); set => RibbonProperties.SetSizeDefinition((DependencyObject)this, value); }
    public string? KeyTip { get => Fluent.KeyTip.GetKeys(this); set => Fluent.KeyTip.SetKeys(this, value); }
    void IRibbonControl.UpdateLayoutForSize() { }
}

/// <summary>Stand-in: a ribbon text box with a header.</summary>
public class TextBox : System.Windows.Controls.TextBox, IRibbonControl
{
    public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(object), typeof(TextBox), new PropertyMetadata(null, (d, e) => ((TextBox)d).ToolTip ??= e.NewValue));
    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(Icon), typeof(object), typeof(TextBox));

    public object? Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
    public object? Icon { get => GetValue(IconProperty); set => SetValue(IconProperty, value); }
    public RibbonControlSizeDefinition SizeDefinition { get => RibbonProperties.GetSizeDefinition((DependencyObject)this); set => RibbonProperties.SetSizeDefinition((DependencyObject)this, value); }
    public string? KeyTip { get => Fluent.KeyTip.GetKeys(this); set => Fluent.KeyTip.SetKeys(this, value); }
    void IRibbonControl.UpdateLayoutForSize() { }
}

/// <summary>Stand-in: a ribbon number box (typed as text) with a header.</summary>
public class Spinner : TextBox
{
}

/// <summary>Stand-in: a ribbon menu item.</summary>
public class MenuItem : System.Windows.Controls.MenuItem, IRibbonControl
{
    public static readonly DependencyProperty LargeIconProperty = DependencyProperty.Register(nameof(LargeIcon), typeof(object), typeof(MenuItem));

    public object? LargeIcon { get => GetValue(LargeIconProperty); set => SetValue(LargeIconProperty, value); }
    public RibbonControlSizeDefinition SizeDefinition { get => RibbonProperties.GetSizeDefinition((DependencyObject)this); set => RibbonProperties.SetSizeDefinition((DependencyObject)this, value); }
    public string? KeyTip { get => Fluent.KeyTip.GetKeys(this); set => Fluent.KeyTip.SetKeys(this, value); }
    void IRibbonControl.UpdateLayoutForSize() { }
}

/// <summary>Stand-in: a group caption between menu items; it cannot be clicked.</summary>
public class GroupSeparatorMenuItem : MenuItem
{
    public GroupSeparatorMenuItem()
    {
        IsEnabled = false;
        FontWeight = FontWeights.SemiBold;
    }
}

/// <summary>Stand-in: a button that opens its items in a drop-down menu.</summary>
public class DropDownButton : MenuItem
{
    public DropDownButton()
    {
        PreviewMouseLeftButtonDown += OnPress;
    }

    /// <summary>Raised when the drop-down opens.</summary>
    public event EventHandler? DropDownOpened;

    /// <summary>Raised when the drop-down closes.</summary>
    public event EventHandler? DropDownClosed;

    public bool IsDropDownOpen
    {
        get => IsSubmenuOpen;
        set => IsSubmenuOpen = value;
    }

    /// <summary>
    /// This is only stored; nothing here limits the drop-down. Fluent caps the drop-down's height
    /// with it.
    /// </summary>
    public double MaxDropDownHeight { get; set; } = double.PositiveInfinity;

    protected override void OnSubmenuOpened(RoutedEventArgs e)
    {
        base.OnSubmenuOpened(e);
        if (ReferenceEquals(e.OriginalSource, this)) DropDownOpened?.Invoke(this, EventArgs.Empty);
    }

    protected override void OnSubmenuClosed(RoutedEventArgs e)
    {
        base.OnSubmenuClosed(e);
        if (ReferenceEquals(e.OriginalSource, this)) DropDownClosed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>A press on the button itself opens or closes the drop-down.</summary>
    protected virtual void OnPress(object sender, MouseButtonEventArgs e)
    {
        if (e.OriginalSource is DependencyObject inner && ContainerFromElement(inner) is not null) return;
        IsSubmenuOpen = !IsSubmenuOpen;
        e.Handled = true;
    }
}

/// <summary>Stand-in: a button that runs its command when pressed and offers more in its drop-down
/// (opened with a right click or when it has no command).</summary>
public class SplitButton : DropDownButton
{
    /// <summary>
    /// Fluent opens a split button's drop-down from its arrow part. This stub has no arrow part and
    /// opens the drop-down with a right click instead.
    /// </summary>
    protected override void OnPress(object sender, MouseButtonEventArgs e)
    {
        if (Command is null) { base.OnPress(sender, e); return; }
        if (e.OriginalSource is DependencyObject inner && ContainerFromElement(inner) is not null) return;
        if (Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
        e.Handled = true;
    }

    protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
    {
        base.OnMouseRightButtonUp(e);
        if (Items.Count > 0) { IsSubmenuOpen = true; e.Handled = true; }
    }
}

/// <summary>Stand-in: a rich tool tip with a title.</summary>
public class ScreenTip : ToolTip
{
    /// <summary>
    /// Fluent draws the title above the tip's text. Here the title is stored but never drawn.
    /// </summary>
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(object), typeof(ScreenTip));

    public object? Title { get => GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
}

/// <summary>Stand-in: the status bar at the foot of the window.</summary>
public class StatusBar : System.Windows.Controls.Primitives.StatusBar
{
}

/// <summary>Stand-in: one part of the status bar.</summary>
public class StatusBarItem : System.Windows.Controls.Primitives.StatusBarItem
{
}
