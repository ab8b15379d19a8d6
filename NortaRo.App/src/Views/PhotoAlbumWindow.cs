using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using NortaRo.App.ViewModels;
using NortaRo.Core.Templates;

namespace NortaRo.App.Views;

/// <summary>Picks the pictures and layout of a photo album.</summary>
public static class PhotoAlbumWindow
{
    /// <summary>The chosen pictures and options; null when cancelled or no picture was chosen.</summary>
    public static PhotoAlbumRequest? Pick(Window owner)
    {
        var files = new ObservableCollection<string>();
        var list = new ListBox { ItemsSource = files, Height = 180 };
        var add = new Button { Content = "Add Pictures...", Margin = new Thickness(0, 0, 6, 0), Padding = new Thickness(8, 2, 8, 2) };
        add.Click += (_, _) =>
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Photo Album", Multiselect = true,
                Filter = "Pictures|*.png;*.jpg;*.jpeg;*.gif;*.bmp;*.webp;*.tif;*.tiff|All files|*.*",
            };
            if (dialog.ShowDialog(owner) == true)
                foreach (var file in dialog.FileNames) files.Add(file);
        };
        var remove = new Button { Content = "Remove", Padding = new Thickness(8, 2, 8, 2) };
        remove.Click += (_, _) => { if (list.SelectedItem is string file) files.Remove(file); };
        var layout = new ComboBox { ItemsSource = Enum.GetValues<PhotoAlbumLayout>(), SelectedItem = PhotoAlbumLayout.OnePicture, Width = 160 };
        var showTitle = new CheckBox { Content = "Title slide band" };
        var title = new TextBox { Text = "Photo Album", Width = 240 };
        var captions = new CheckBox { Content = "Captions below pictures" };
        var black = new CheckBox { Content = "Black background" };
        var body = new StackPanel
        {
            Children =
            {
                list,
                new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 6, 0, 6), Children = { add, remove } },
                DialogShell.Row("Layout", layout), showTitle, DialogShell.Row("Title", title), captions, black,
            },
        };
        if (!DialogShell.Run(owner, "Photo Album", body, accept: () => files.Count > 0, okText: "Create")) return null;
        return new PhotoAlbumRequest(files.ToList(), new PhotoAlbumOptions(
            (PhotoAlbumLayout)layout.SelectedItem, showTitle.IsChecked == true, captions.IsChecked == true, title.Text, black.IsChecked == true));
    }
}
