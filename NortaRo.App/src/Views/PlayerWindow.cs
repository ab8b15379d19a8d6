using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NortaRo.App.Services;
using NortaRo.App.ViewModels;

namespace NortaRo.App.Views;

/// <summary>The player settings dialog, and the editor of the player's course menu.</summary>
public static class PlayerWindow
{
    /// <summary>Shows the player settings beside the course running live in the player, opening
    /// at page <paramref name="startAt"/>; <paramref name="preview"/> builds the live course.</summary>
    public static void Show(Window owner, DocumentViewModel doc, int startAt, PreviewService preview)
    {
        var settings = new PlayerSettingsPanel { Width = 520 };
        var live = new PlayerLivePreview(doc, new MenuEditorViewModel(doc), PlayerLivePreview.FromService(preview, doc))
        {
            Margin = new Thickness(12, 0, 0, 0),
        };
        var close = new Button { Content = "Close", IsCancel = true, IsDefault = true, MinWidth = 80, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0) };
        var root = new DockPanel { Margin = new Thickness(12) };
        DockPanel.SetDock(close, Dock.Bottom);
        DockPanel.SetDock(settings, Dock.Left);
        root.Children.Add(close);
        root.Children.Add(settings);
        root.Children.Add(live);
        var window = new Window
        {
            Title = "Player",
            Width = 1280, Height = 720, MinWidth = 800, MinHeight = 400,
            ShowInTaskbar = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Owner = owner,
            DataContext = doc,
            Content = root,
        };
        window.SetResourceReference(Control.BackgroundProperty, "PaneBackgroundBrush");
        // A start page outside the list opens the first page.
        var pages = doc.PlayerSettings.Sections.Count;
        window.Loaded += (_, _) => settings.Pages.SelectedIndex = pages == 0 ? -1 : startAt >= 0 && startAt < pages ? startAt : 0;
        window.Closed += (_, _) => live.Shutdown();
        window.ShowDialog();
    }

    /// <summary>Edits the course menu: order, levels, titles and hidden slides, applied on OK.</summary>
    public static void EditMenu(DocumentViewModel doc)
    {
        var vm = new MenuEditorViewModel(doc);
        var rows = new ListBox { ItemsSource = vm.Rows };
        rows.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding(nameof(MenuEditorViewModel.Selected)) { Source = vm, Mode = BindingMode.TwoWay });
        rows.ItemTemplate = RowTemplate();
        var buttons = new WrapPanel { Margin = new Thickness(0, 6, 0, 0) };
        foreach (var (text, command) in new (string, System.Windows.Input.ICommand)[]
        {
            ("Move Up", vm.MoveUpCommand), ("Move Down", vm.MoveDownCommand), ("Indent", vm.IndentCommand),
            ("Outdent", vm.OutdentCommand), ("Add Heading", vm.AddHeadingCommand), ("Remove", vm.DeleteCommand), ("Reset", vm.ResetCommand),
        })
            buttons.Children.Add(new Button { Content = text, Command = command, Margin = new Thickness(0, 0, 6, 4), Padding = new Thickness(8, 2, 8, 2) });
        var removed = new ComboBox { ItemsSource = vm.RemovedSlides, Width = 220 };
        var restore = new Button { Content = "Restore", Command = vm.RestoreCommand, Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(6, 0, 0, 0) };
        restore.SetBinding(System.Windows.Controls.Primitives.ButtonBase.CommandParameterProperty, new Binding("SelectedItem.Value") { Source = removed });
        var preview = new ListBox { ItemsSource = vm.Preview, DisplayMemberPath = nameof(MenuPreviewLine.Text), Margin = new Thickness(12, 0, 0, 0) };
        var status = new TextBlock { Text = vm.Status, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0) };
        vm.PropertyChanged += (_, _) => status.Text = vm.Status;

        var left = new DockPanel();
        var bottom = new StackPanel { Children = { buttons, DialogShell.Row("Removed slides", new StackPanel { Orientation = Orientation.Horizontal, Children = { removed, restore } }), status } };
        DockPanel.SetDock(bottom, Dock.Bottom);
        left.Children.Add(bottom);
        left.Children.Add(rows);
        var grid = new Grid { ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) } } };
        Grid.SetColumn(preview, 1);
        grid.Children.Add(left);
        grid.Children.Add(preview);
        var owner = Application.Current?.MainWindow;
        if (owner is not null && DialogShell.Run(owner, "Course Menu", grid, 820, 560)) vm.Apply();
    }

    /// <summary>A row: its title, editable, indented by its level.</summary>
    private static DataTemplate RowTemplate()
    {
        var box = new FrameworkElementFactory(typeof(TextBox));
        box.SetBinding(TextBox.TextProperty, new Binding(nameof(MenuEditorRow.Title)) { Mode = BindingMode.TwoWay });
        box.SetBinding(FrameworkElement.MarginProperty, new Binding(nameof(MenuEditorRow.Level)) { Converter = new LevelIndent() });
        box.SetValue(FrameworkElement.MinWidthProperty, 200.0);
        return new DataTemplate { VisualTree = box };
    }

    private sealed class LevelIndent : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => new Thickness((value is int level ? level : 0) * 22, 0, 0, 0);

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => Binding.DoNothing;
    }
}
