using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using NortaRo.App.Services;

namespace NortaRo.App.Views;

/// <summary>The keyboard shortcuts editor: every bound command with its key, a key box that
/// records the next key pressed, and reset to the defaults.</summary>
public static class ShortcutsWindow
{
    public static void Show(Window owner, ShortcutService service)
    {
        var grid = new GridView();
        foreach (var (header, path, width) in new[] { ("Command", nameof(ShortcutEntry.Name), 280.0), ("Shortcut", nameof(ShortcutEntry.GestureText), 140.0), ("Default", nameof(ShortcutEntry.DefaultText), 140.0) })
            grid.Columns.Add(new GridViewColumn { Header = header, DisplayMemberBinding = new Binding(path), Width = width });
        var search = new TextBox { Margin = new Thickness(0, 0, 0, 6) };
        System.Windows.Automation.AutomationProperties.SetName(search, "Search shortcuts");
        var list = new ListView { View = grid };
        void Fill() => list.ItemsSource = service.Entries
            .Where(e => e.Name.Contains(search.Text, StringComparison.CurrentCultureIgnoreCase) || e.GestureText.Contains(search.Text, StringComparison.CurrentCultureIgnoreCase))
            .ToList();
        search.TextChanged += (_, _) => Fill();
        Fill();

        var status = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0) };
        var keyBox = new TextBox { Width = 200, IsReadOnly = true, Text = "Press a key" };
        System.Windows.Automation.AutomationProperties.SetName(keyBox, "New shortcut");
        // The box records the next key combination instead of typing it.
        keyBox.PreviewKeyDown += (_, e) =>
        {
            e.Handled = true;
            if (list.SelectedItem is not ShortcutEntry entry) return;
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (ShortcutService.FromKeyPress(key, Keyboard.Modifiers) is not { } gesture) return;
            var clash = service.ConflictWith(gesture, entry);
            service.Assign(entry, gesture);
            keyBox.Text = ShortcutService.Display(gesture);
            status.Text = clash is null ? string.Empty : $"{ShortcutService.Display(gesture)} was taken from \"{clash.Name}\", which now has no shortcut.";
            list.Items.Refresh();
        };
        list.SelectionChanged += (_, _) => keyBox.Text = (list.SelectedItem as ShortcutEntry)?.GestureText ?? string.Empty;
        var remove = new Button { Content = "Remove", Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(6, 0, 0, 0) };
        remove.Click += (_, _) => { if (list.SelectedItem is ShortcutEntry entry) { service.Assign(entry, null); list.Items.Refresh(); } };
        var reset = new Button { Content = "Reset", Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(6, 0, 0, 0) };
        reset.Click += (_, _) => { if (list.SelectedItem is ShortcutEntry entry) { service.Reset(entry); list.Items.Refresh(); } };
        var resetAll = new Button { Content = "Reset All", Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(6, 0, 0, 0) };
        resetAll.Click += (_, _) => { service.Reset(); list.Items.Refresh(); };
        var editor = new StackPanel { Margin = new Thickness(0, 8, 0, 0), Children = { new StackPanel { Orientation = Orientation.Horizontal, Children = { keyBox, remove, reset, resetAll } }, status } };

        var close = new Button { Content = "Close", IsCancel = true, MinWidth = 80, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
        DockPanel.SetDock(search, Dock.Top);
        DockPanel.SetDock(close, Dock.Bottom);
        DockPanel.SetDock(editor, Dock.Bottom);
        var window = new Window
        {
            Title = "Keyboard Shortcuts", Owner = owner, Width = 640, Height = 560, ShowInTaskbar = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Content = new DockPanel { Margin = new Thickness(12), Children = { search, close, editor, list } },
        };
        window.SetResourceReference(Control.BackgroundProperty, "PaneBackgroundBrush");
        window.ShowDialog();
    }
}
