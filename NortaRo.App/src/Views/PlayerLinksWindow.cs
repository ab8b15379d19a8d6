using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.Properties;

namespace NortaRo.App.Views;

/// <summary>The player's title-bar links: web pages and lightbox slides, in order.</summary>
public static class PlayerLinksWindow
{
    public static void Show(Window owner, DocumentViewModel doc)
    {
        var vm = new PlayerLinksViewModel(doc);
        var grid = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false, ItemsSource = vm.Rows, HeadersVisibility = DataGridHeadersVisibility.Column };
        grid.SetBinding(Selector.SelectedItemProperty, new Binding("Selected") { Source = vm, Mode = BindingMode.TwoWay });
        grid.Columns.Add(new DataGridTextColumn { Header = "Title", Binding = new Binding(nameof(PlayerLinkRowViewModel.Title)) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged }, Width = 160 });
        grid.Columns.Add(new DataGridComboBoxColumn
        {
            Header = "Kind", ItemsSource = vm.Kinds, DisplayMemberPath = nameof(ChoiceOption.Label), SelectedValuePath = nameof(ChoiceOption.Value),
            SelectedValueBinding = new Binding(nameof(PlayerLinkRowViewModel.Kind)), Width = 120,
        });
        grid.Columns.Add(new DataGridTextColumn { Header = "Web address", Binding = new Binding(nameof(PlayerLinkRowViewModel.Url)), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
        grid.Columns.Add(new DataGridComboBoxColumn
        {
            Header = "Slide", ItemsSource = vm.Slides, DisplayMemberPath = nameof(ChoiceOption.Label), SelectedValuePath = nameof(ChoiceOption.Value),
            SelectedValueBinding = new Binding(nameof(PlayerLinkRowViewModel.SlideId)), Width = 160,
        });
        grid.Columns.Add(new DataGridTextColumn { Header = "Check", Binding = new Binding(nameof(PlayerLinkRowViewModel.Check)), IsReadOnly = true, Width = 120 });
        var buttons = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
        foreach (var (text, command) in new (string, System.Windows.Input.ICommand)[]
        {
            ("Add Web Page", vm.AddWebLinkCommand), ("Add Lightbox Slide", vm.AddLightboxLinkCommand),
            ("Move Up", vm.MoveUpCommand), ("Move Down", vm.MoveDownCommand), ("Delete", vm.DeleteCommand),
        })
            buttons.Children.Add(new Button { Content = text, Command = command, Margin = new Thickness(0, 0, 6, 0), Padding = new Thickness(8, 2, 8, 2) });
        var close = new Button { Content = "Close", IsCancel = true, MinWidth = 80, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
        DockPanel.SetDock(close, Dock.Bottom);
        DockPanel.SetDock(buttons, Dock.Bottom);
        var window = new Window
        {
            Title = "Title Bar Links", Owner = owner, Width = 760, Height = 420, ShowInTaskbar = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Content = new DockPanel { Margin = new Thickness(12), Children = { close, buttons, grid } },
        };
        window.SetResourceReference(Control.BackgroundProperty, "PaneBackgroundBrush");
        window.ShowDialog();
    }
}
