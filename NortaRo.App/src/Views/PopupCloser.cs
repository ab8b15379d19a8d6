using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace NortaRo.App.Views;

/// <summary>Closes the drop-down, menu or popup that hosts a gallery panel.</summary>
public static class PopupCloser
{
    /// <summary>Closes the host after a pick, once the click that made it has been handled.</summary>
    public static void CloseAfterPick(FrameworkElement panel) =>
        panel.Dispatcher.BeginInvoke(() => Close(panel), System.Windows.Threading.DispatcherPriority.Input);

    /// <summary>Closes every popup, menu and drop-down the panel sits in.</summary>
    public static void Close(DependencyObject panel)
    {
        for (var d = panel; d is not null; d = Parent(d))
        {
            switch (d)
            {
                case Popup popup: popup.IsOpen = false; break;
                case ContextMenu menu: menu.IsOpen = false; break;
                case MenuItem item when item.IsSubmenuOpen: item.IsSubmenuOpen = false; break;
            }
        }
    }

    private static DependencyObject? Parent(DependencyObject d) =>
        LogicalTreeHelper.GetParent(d) ?? (d is Visual or System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(d) : null)
        ?? (d as FrameworkElement)?.TemplatedParent;
}
