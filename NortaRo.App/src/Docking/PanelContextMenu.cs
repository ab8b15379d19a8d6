using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace NortaRo.App.Docking;

/// <summary>Turns the <see cref="PanelMenu"/> entries into a context menu and opens it.</summary>
public static class PanelContextMenu
{
    /// <summary>The panel menu for <paramref name="panelId"/>, with icons from <paramref name="scope"/>'s
    /// resources; null for a panel the layout does not know.</summary>
    public static ContextMenu? Create(FrameworkElement scope, WorkspaceLayout layout, string panelId)
    {
        if (!layout.Knows(panelId)) return null;
        var menu = new ContextMenu();
        foreach (var entry in PanelMenu.Build(layout, panelId))
        {
            if (entry.IsSeparator)
            {
                menu.Items.Add(new Separator());
                continue;
            }
            var item = new MenuItem { Header = entry.Header, Command = entry.Command, IsEnabled = entry.IsEnabled };
            if (entry.IconKey is { } key && scope.TryFindResource(key) is ImageSource icon)
                item.Icon = new Image { Source = icon, Width = 16, Height = 16 };
            menu.Items.Add(item);
        }
        return menu;
    }

    /// <summary>Opens <paramref name="menu"/> below <paramref name="target"/>.</summary>
    public static void Open(UIElement target, ContextMenu menu)
    {
        menu.PlacementTarget = target;
        menu.Placement = PlacementMode.Bottom;
        menu.IsOpen = true;
    }
}
