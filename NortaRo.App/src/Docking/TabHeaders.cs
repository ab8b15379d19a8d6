using System.Windows;
using System.Windows.Controls;

namespace NortaRo.App.Docking;

/// <summary>Headers for the panel tabs: the panel's icon followed by its title.</summary>
public static class TabHeaders
{
    public static object Create(string iconKey, string title)
    {
        var icon = new Image { Width = 16, Height = 16, Margin = new Thickness(0, 0, 4, 0) };
        // A resource reference, so a missing icon leaves the image empty and a theme change follows.
        icon.SetResourceReference(Image.SourceProperty, iconKey);
        return new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Children = { icon, new TextBlock { Text = title, VerticalAlignment = VerticalAlignment.Center } },
        };
    }
}
