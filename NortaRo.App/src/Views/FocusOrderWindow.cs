using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using NortaRo.Core.Accessibility;

namespace NortaRo.App.Views;

/// <summary>Orders the objects that take keyboard focus, hides some from assistive technology
/// and edits their alternative text.</summary>
public static class FocusOrderWindow
{
    /// <summary>The confirmed rows in their new order; null when cancelled.</summary>
    public static IReadOnlyList<FocusOrderRow>? Pick(Window owner, IReadOnlyList<FocusOrderRow> rows, string where)
    {
        var items = new ObservableCollection<FocusOrderRow>(rows);
        var list = new ListBox { ItemsSource = items, DisplayMemberPath = "Object.Name" };
        var hidden = new CheckBox { Content = "Hidden from accessibility tools", Margin = new Thickness(0, 6, 0, 2) };
        var alt = new TextBox { Width = 320 };
        var loading = false;
        list.SelectionChanged += (_, _) =>
        {
            loading = true;
            hidden.IsChecked = (list.SelectedItem as FocusOrderRow)?.Hidden == true;
            alt.Text = (list.SelectedItem as FocusOrderRow)?.AltText ?? string.Empty;
            loading = false;
        };
        void Edit(Func<FocusOrderRow, FocusOrderRow> change)
        {
            if (loading || list.SelectedIndex < 0) return;
            var i = list.SelectedIndex;
            items[i] = change(items[i]);
            list.SelectedIndex = i;
        }
        hidden.Click += (_, _) => Edit(r => r with { Hidden = hidden.IsChecked == true });
        alt.LostFocus += (_, _) => Edit(r => r with { AltText = alt.Text });
        void Move(int by)
        {
            var i = list.SelectedIndex;
            if (i < 0 || i + by < 0 || i + by >= items.Count) return;
            items.Move(i, i + by);
            list.SelectedIndex = i + by;
        }
        var up = new Button { Content = "Move Up", Margin = new Thickness(0, 0, 6, 0), Padding = new Thickness(8, 2, 8, 2) };
        up.Click += (_, _) => Move(-1);
        var down = new Button { Content = "Move Down", Padding = new Thickness(8, 2, 8, 2) };
        down.Click += (_, _) => Move(1);
        var bottom = new StackPanel
        {
            Children = { new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 6, 0, 0), Children = { up, down } }, hidden, DialogShell.Row("Alternative text", alt) },
        };
        var heading = new TextBlock { Text = where, Margin = new Thickness(0, 0, 0, 6), TextWrapping = TextWrapping.Wrap };
        DockPanel.SetDock(heading, Dock.Top);
        DockPanel.SetDock(bottom, Dock.Bottom);
        var body = new DockPanel { Children = { heading, bottom, list } };
        return DialogShell.Run(owner, "Focus Order", body, accept: () => { alt.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next)); return true; })
            ? items.ToList()
            : null;
    }
}
