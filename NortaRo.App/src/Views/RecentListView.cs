using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using NortaRo.App.ViewModels;

namespace NortaRo.App.Views;

/// <summary>
/// The start screen's list of recent and pinned files (its data context is the
/// <see cref="StartScreenViewModel"/>): a filter pair, then one row per file that opens on double
/// click or Enter, with pin, remove and open-location on its context menu.
/// </summary>
public sealed class RecentListView : UserControl
{
    private readonly ListBox _list;
    private readonly string _group = "RecentFilter" + Guid.NewGuid();

    public RecentListView()
    {
        var filters = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
        filters.Children.Add(Filter("Recent", nameof(StartScreenViewModel.IsRecentFilter)));
        filters.Children.Add(Filter("Pinned", nameof(StartScreenViewModel.IsPinnedFilter)));

        var row = new FrameworkElementFactory(typeof(StackPanel));
        var name = new FrameworkElementFactory(typeof(TextBlock));
        name.SetBinding(TextBlock.TextProperty, new Binding(nameof(RecentEntryViewModel.Name)));
        name.SetValue(TextBlock.FontWeightProperty, FontWeights.SemiBold);
        var subtitle = new FrameworkElementFactory(typeof(TextBlock));
        subtitle.SetBinding(TextBlock.TextProperty, new Binding(nameof(RecentEntryViewModel.Subtitle)));
        subtitle.SetValue(OpacityProperty, 0.7);
        var date = new FrameworkElementFactory(typeof(TextBlock));
        date.SetBinding(TextBlock.TextProperty, new Binding(nameof(RecentEntryViewModel.DateText)));
        date.SetValue(OpacityProperty, 0.7);
        row.AppendChild(name);
        row.AppendChild(subtitle);
        row.AppendChild(date);
        row.SetBinding(System.Windows.Automation.AutomationProperties.NameProperty, new Binding(nameof(RecentEntryViewModel.Automation)));

        _list = new ListBox { ItemTemplate = new DataTemplate { VisualTree = row } };
        _list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(StartScreenViewModel.Entries)));
        _list.MouseDoubleClick += (_, _) => Open();
        _list.KeyDown += (_, e) =>
        {
            if (e.Key != Key.Enter) return;
            Open();
            e.Handled = true;
        };
        _list.ContextMenu = new ContextMenu
        {
            Items =
            {
                Item("Pin or unpin", nameof(StartScreenViewModel.TogglePinCommand)),
                Item("Remove from list", nameof(StartScreenViewModel.RemoveCommand)),
                Item("Open file location", nameof(StartScreenViewModel.OpenLocationCommand)),
            },
        };

        var dock = new DockPanel();
        DockPanel.SetDock(filters, Dock.Top);
        dock.Children.Add(filters);
        dock.Children.Add(_list);
        Content = dock;
    }

    private StartScreenViewModel? Vm => DataContext as StartScreenViewModel;

    private void Open()
    {
        if (_list.SelectedItem is RecentEntryViewModel entry) Vm?.OpenEntryCommand.Execute(entry);
    }

    private RadioButton Filter(string text, string path)
    {
        var button = new RadioButton { Content = text, GroupName = _group, Margin = new Thickness(0, 0, 12, 0) };
        button.SetBinding(ToggleButtonIsChecked, new Binding(path));
        return button;
    }

    private static readonly DependencyProperty ToggleButtonIsChecked = System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty;

    private MenuItem Item(string header, string command)
    {
        var item = new MenuItem { Header = header };
        item.SetBinding(MenuItem.CommandProperty, new Binding("DataContext." + command) { Source = this });
        item.SetBinding(MenuItem.CommandParameterProperty, new Binding(nameof(ListBox.SelectedItem)) { Source = _list });
        return item;
    }
}
