using System.Windows;
using System.Windows.Controls;

namespace NortaRo.App.Views.Common;

/// <summary>The toolbar at the top of a panel: groups of controls that wrap when the panel is narrow.</summary>
public static class PanelToolbar
{
    /// <summary>The toolbar holding <paramref name="items"/> (groups or single controls) in order.</summary>
    public static WrapPanel Create(params UIElement[] items)
    {
        var bar = new WrapPanel { Margin = new Thickness(4) };
        foreach (var item in items) bar.Children.Add(item);
        return bar;
    }

    /// <summary>Controls kept together on one line, with a gap after the group.</summary>
    public static StackPanel Group(params UIElement[] items)
    {
        var group = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 12, 4), VerticalAlignment = VerticalAlignment.Center };
        foreach (var item in items) group.Children.Add(item);
        return group;
    }
}
