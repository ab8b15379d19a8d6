using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace NortaRo.App.Views;

/// <summary>Drop-down menus of the panels' toolbar buttons.</summary>
public static class PanelMenus
{
    /// <summary>Opens the button's context menu right below the button.</summary>
    public static void OpenBelow(Button button)
    {
        if (button.ContextMenu is not { } menu) return;
        menu.PlacementTarget = button;
        menu.Placement = PlacementMode.Bottom;
        menu.IsOpen = true;
    }
}
