using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using NortaRo.App.ViewModels.Content;

namespace NortaRo.App.Views.Content;

/// <summary>The project's media library: every asset with its thumbnail, use and places, and the
/// insert, rename, import, compress, export, edit, replace and clean-up commands.</summary>
public sealed class MediaLibraryWindow : Window
{
    public MediaLibraryWindow(MediaLibraryViewModel vm)
    {
        DataContext = vm;
        Title = "Media Library";
        Width = 900; Height = 620; MinWidth = 560; MinHeight = 380;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        SetResourceReference(BackgroundProperty, "PaneBackgroundBrush");
        vm.CloseRequested += (_, _) => Close();
        // Replace opens once the library has closed, so two modal windows never stack.
        vm.ReplaceRequested += (_, _) => { ReplaceRequested = true; Close(); };

        var filter = Picker(nameof(MediaLibraryViewModel.Filters), nameof(MediaLibraryViewModel.Filter));
        var sort = Picker(nameof(MediaLibraryViewModel.Sorts), nameof(MediaLibraryViewModel.Sort));
        var search = new TextBox { MinWidth = 160, Margin = new Thickness(0, 0, 6, 0) };
        search.SetBinding(TextBox.TextProperty, new Binding(nameof(MediaLibraryViewModel.Search)) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        var unused = new CheckBox { Content = "Unused only", VerticalAlignment = VerticalAlignment.Center };
        unused.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(MediaLibraryViewModel.UnusedOnly)));
        var top = new WrapPanel { Margin = new Thickness(0, 0, 0, 8), Children = { filter, sort, search, unused } };
        DockPanel.SetDock(top, Dock.Top);

        var items = new ListBox();
        items.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(MediaLibraryViewModel.Items)));
        items.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(MediaLibraryViewModel.Selected)) { Mode = BindingMode.TwoWay });
        items.ItemTemplate = ItemTemplate();

        var places = new ListBox { Height = 120, DisplayMemberPath = "Location" };
        places.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(MediaLibraryViewModel.Places)));
        places.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(MediaLibraryViewModel.SelectedPlace)) { Mode = BindingMode.TwoWay });
        var commands = new WrapPanel();
        foreach (var (text, command) in new (string, System.Windows.Input.ICommand)[]
        {
            ("Insert", vm.InsertCommand), ("Rename", vm.RenameCommand), ("Import...", vm.ImportCommand), ("Edit", vm.EditCommand),
            ("Replace...", vm.ReplaceCommand), ("Compress", vm.CompressCommand), ("Compress All", vm.CompressAllCommand),
            ("Export...", vm.ExportCommand), ("Remove Unused", vm.RemoveUnusedCommand), ("Go to Place", vm.GoToPlaceCommand),
        })
            commands.Children.Add(new Button { Content = text, Command = command, Margin = new Thickness(0, 0, 6, 6), Padding = new Thickness(8, 2, 8, 2) });
        var summary = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0) };
        summary.SetBinding(TextBlock.TextProperty, new Binding(nameof(MediaLibraryViewModel.Summary)));
        var reports = new TextBlock { TextWrapping = TextWrapping.Wrap };
        reports.SetBinding(TextBlock.TextProperty, new MultiBinding
        {
            Bindings = { new Binding(nameof(MediaLibraryViewModel.CompressReport)), new Binding(nameof(MediaLibraryViewModel.ExportReport)) },
            StringFormat = "{0}\n{1}",
        });
        var side = new StackPanel
        {
            Width = 300, Margin = new Thickness(10, 0, 0, 0),
            Children = { new TextBlock { Text = "Used at", FontWeight = FontWeights.SemiBold }, places, commands, summary, reports },
        };
        DockPanel.SetDock(side, Dock.Right);
        var close = new Button { Content = "Close", IsCancel = true, MinWidth = 80, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
        DockPanel.SetDock(close, Dock.Bottom);
        Content = new DockPanel { Margin = new Thickness(12), Children = { top, close, side, items } };
    }

    /// <summary>Whether the library closed to open Replace Media.</summary>
    public bool ReplaceRequested { get; private set; }

    private static ComboBox Picker(string items, string selected)
    {
        var box = new ComboBox { MinWidth = 140, Margin = new Thickness(0, 0, 6, 0) };
        box.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(items));
        box.SetBinding(Selector.SelectedItemProperty, new Binding(selected) { Mode = BindingMode.TwoWay });
        return box;
    }

    /// <summary>A row: thumbnail, name, details and usage.</summary>
    private static DataTemplate ItemTemplate()
    {
        var row = new FrameworkElementFactory(typeof(DockPanel));
        var image = new FrameworkElementFactory(typeof(Image));
        image.SetValue(WidthProperty, 64.0);
        image.SetValue(HeightProperty, 48.0);
        image.SetValue(MarginProperty, new Thickness(0, 2, 8, 2));
        image.SetValue(DockPanel.DockProperty, Dock.Left);
        image.SetBinding(Image.SourceProperty, new Binding(nameof(MediaLibraryItemViewModel.Thumbnail)));
        row.AppendChild(image);
        var text = new FrameworkElementFactory(typeof(StackPanel));
        foreach (var (path, weight) in new[] { (nameof(MediaLibraryItemViewModel.Name), FontWeights.SemiBold), (nameof(MediaLibraryItemViewModel.Details), FontWeights.Normal), (nameof(MediaLibraryItemViewModel.UsageText), FontWeights.Normal) })
        {
            var line = new FrameworkElementFactory(typeof(TextBlock));
            line.SetBinding(TextBlock.TextProperty, new Binding(path));
            line.SetValue(TextBlock.FontWeightProperty, weight);
            text.AppendChild(line);
        }
        row.AppendChild(text);
        return new DataTemplate { VisualTree = row };
    }
}
