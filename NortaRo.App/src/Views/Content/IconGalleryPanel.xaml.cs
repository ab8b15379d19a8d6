using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.Content;

namespace NortaRo.App.Views.Content;

/// <summary>The icon gallery popup: a ListBox of icon tiles; picking one inserts its icon.</summary>
public partial class IconGalleryPanel : UserControl
{
    public IconGalleryPanel() => InitializeComponent();

    /// <summary>Insert on a left click on a tile. Selection clears after an insert so the same tile can
    /// be inserted twice, and the popup closes.</summary>
    private void OnTileClicked(object sender, MouseButtonEventArgs e)
    {
        if (DataContext is not MainViewModel vm) return;
        if (e.OriginalSource is not DependencyObject src) return;
        // The click may land on any element inside a tile, so the walk goes up to the owning item.
        if (Ancestor<ListBoxItem>(src)?.DataContext is not IconTile tile) return;
        if (vm.InsertIconCommand.CanExecute(tile.Id))
            vm.InsertIconCommand.Execute(tile.Id);
        // Runs even when the command cannot execute, so the selection never sticks.
        Tiles.UnselectAll();
        PopupCloser.CloseAfterPick(this);       // pick → close
    }

    private static T? Ancestor<T>(DependencyObject? d) where T : DependencyObject
    {
        while (d is not null)
        {
            if (d is T t) return t;
            // Content elements such as a Run are not visuals, so the walk switches to the logical
            // parent for those.
            d = d is Visual || d is System.Windows.Media.Media3D.Visual3D
                ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
        }
        return null;
    }
}
