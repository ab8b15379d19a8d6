using System.Windows;
using System.Windows.Input;

namespace NortaRo.App.Views;

/// <summary>Keyboard behaviour shared by every window: a dialog opens with focus inside it, and
/// tool windows close on Escape.</summary>
public static class KeyboardFocus
{
    private static bool s_installed;

    /// <summary>Moves focus into every window that loads without a focused element.</summary>
    public static void Install()
    {
        if (s_installed) return;
        s_installed = true;
        EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent, new RoutedEventHandler((s, _) =>
        {
            if (s is Window { IsKeyboardFocusWithin: false } w)
                w.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        }));
    }

    /// <summary>Closes <paramref name="window"/> when Escape is pressed in it.</summary>
    public static void CloseOnEscape(Window window)
        => window.PreviewKeyDown += (_, e) =>
        {
            if (e.Key == Key.Escape && !e.Handled)
            {
                e.Handled = true;
                window.Close();
            }
        };
}
