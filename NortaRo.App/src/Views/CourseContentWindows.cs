using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using NortaRo.App.Services;
using NortaRo.App.ViewModels;

namespace NortaRo.App.Views;

/// <summary>The editors of the player's course content: the glossary and the resources.</summary>
public static class CourseContentWindows
{
    /// <summary>The glossary: terms with short name, definition and link; CSV import and export.</summary>
    public static void ShowGlossary(Window owner, DocumentViewModel doc)
    {
        var vm = new GlossaryViewModel(doc, new DialogService());
        var grid = Grid(vm.Rows, vm, ("Term", nameof(GlossaryRowViewModel.Name), 160.0), ("Short name", nameof(GlossaryRowViewModel.ShortName), 110.0),
            ("Definition", nameof(GlossaryRowViewModel.Definition), 0.0), ("Link", nameof(GlossaryRowViewModel.Link), 160.0));
        var status = new TextBlock { Margin = new Thickness(0, 6, 0, 0), DataContext = vm };
        status.SetBinding(TextBlock.TextProperty, new Binding("Status"));
        Show(owner, "Glossary", grid, status, ("Add Term", vm.AddCommand), ("Delete", vm.DeleteCommand),
            ("Import CSV...", vm.ImportCsvCommand), ("Export CSV...", vm.ExportCsvCommand));
    }

    /// <summary>The resources: links and files the learner opens from the player.</summary>
    public static void ShowResources(Window owner, DocumentViewModel doc)
    {
        var vm = new ResourcesViewModel(doc, new DialogService());
        var grid = Grid(vm.Rows, vm, ("Title", nameof(ResourceRowViewModel.Title), 200.0), ("Link or file", nameof(ResourceRowViewModel.Target), 0.0));
        grid.Columns.Insert(1, new DataGridTextColumn { Header = "Kind", Binding = new Binding(nameof(ResourceRowViewModel.Kind)), IsReadOnly = true, Width = 80 });
        Show(owner, "Resources", grid, null, ("Add Link", vm.AddLinkCommand), ("Add File...", vm.AddFileCommand), ("Delete", vm.DeleteCommand));
    }

    private static DataGrid Grid(System.Collections.IEnumerable rows, object vm, params (string Header, string Path, double Width)[] columns)
    {
        var grid = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false, ItemsSource = rows, HeadersVisibility = DataGridHeadersVisibility.Column };
        grid.SetBinding(Selector.SelectedItemProperty, new Binding("Selected") { Source = vm, Mode = BindingMode.TwoWay });
        foreach (var (header, path, width) in columns)
            grid.Columns.Add(new DataGridTextColumn
            {
                Header = header, Binding = new Binding(path),
                Width = width > 0 ? new DataGridLength(width) : new DataGridLength(1, DataGridLengthUnitType.Star),
            });
        return grid;
    }

    private static void Show(Window owner, string title, DataGrid grid, UIElement? status, params (string Text, System.Windows.Input.ICommand Command)[] commands)
    {
        var buttons = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
        foreach (var (text, command) in commands)
            buttons.Children.Add(new Button { Content = text, Command = command, Margin = new Thickness(0, 0, 6, 0), Padding = new Thickness(8, 2, 8, 2) });
        var close = new Button { Content = "Close", IsCancel = true, MinWidth = 80, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
        var root = new DockPanel { Margin = new Thickness(12) };
        DockPanel.SetDock(close, Dock.Bottom);
        DockPanel.SetDock(buttons, Dock.Bottom);
        root.Children.Add(close);
        if (status is not null)
        {
            DockPanel.SetDock(status, Dock.Bottom);
            root.Children.Add(status);
        }
        root.Children.Add(buttons);
        root.Children.Add(grid);
        var window = new Window
        {
            Title = title, Owner = owner, Width = 780, Height = 480, ShowInTaskbar = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner, Content = root,
        };
        window.SetResourceReference(Control.BackgroundProperty, "PaneBackgroundBrush");
        window.ShowDialog();
    }
}
