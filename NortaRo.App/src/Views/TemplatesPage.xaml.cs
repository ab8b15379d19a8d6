using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NortaRo.App.ViewModels;

namespace NortaRo.App.Views;

/// <summary>
/// <see cref="TemplatesPage"/> — the start screen. Two pages: GridPage (search, category chips and the
/// blank, built-in and user template lists) and PreviewPage (breakpoint panel, thumbnails and variant stepping).
/// </summary>
public partial class TemplatesPage : UserControl
{
    public TemplatesPage() => InitializeComponent();

    private StartScreenViewModel? Vm => DataContext as StartScreenViewModel;

    // Escape while the preview is open closes it.
    private void OnPageKeyDown(object sender, KeyEventArgs e)
    {
        // The page listens on PreviewKeyDown, so Escape is caught before a focused child such as
        // the search box sees it.
        if (e.Key == Key.Escape && Vm is { IsPreviewOpen: true } vm)
        {
            vm.ClosePreviewCommand.Execute(null);
            e.Handled = true;
        }
    }

    // Chip checked state sync: a chip is checked when its Tag matches SelectedCategory. Mutual exclusion
    // is enforced by the RadioButton group—setting IsChecked=true on one unchecks the rest.
    private bool _syncing;

    private void OnChipLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is not RadioButton chip || chip.Tag as string is not { } category || Vm is not { } vm) return;
        // The flag keeps the programmatic IsChecked from feeding back into SelectedCategory
        // through OnChipChecked.
        _syncing = true;
        try { chip.IsChecked = category == vm.Gallery.SelectedCategory; }
        finally { _syncing = false; }
    }

    private void OnChipChecked(object sender, RoutedEventArgs e)
    {
        if (!_syncing && Vm is { } vm && sender is RadioButton chip && chip.Tag as string is { } category)
            vm.Gallery.SelectedCategory = category;
    }

    // Breakpoint selection in preview panel: wired via Tag on each radio; sets the preview breakpoint.
    private void OnBreakpointChecked(object sender, RoutedEventArgs e)
    {
        // Tags must match Breakpoint member names exactly; a tag that fails to parse leaves the
        // breakpoint unchanged.
        if (Vm is { } vm && sender is RadioButton radio && radio.Tag as string is { } tag
            && System.Enum.TryParse<Core.Model.Breakpoint>(tag, out var bp))
        {
            vm.Gallery.PreviewBreakpoint = bp;
        }
    }

    // Variant cycling buttons: step through the template's variant axis
    private void OnPrevVariant(object sender, RoutedEventArgs e) => Vm?.Gallery.StepVariant(-1);
    private void OnNextVariant(object sender, RoutedEventArgs e) => Vm?.Gallery.StepVariant(1);

    // Tile lazy-loading: when a tile is loaded, fetch its thumbnail.
    private void OnTileLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: ViewModels.Templates.TemplateTileViewModel tile } && Vm is { } vm)
            _ = vm.LoadThumbnailAsync(tile);
    }

    // Double-click a tile → creates the project from it.
    private void OnTileDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: ViewModels.Templates.TemplateTileViewModel tile } && Vm is { } vm)
        {
            // Marking it handled keeps the double-click from bubbling to the list; the button's
            // own click command has already opened the preview.
            vm.CreateFromTemplateCommand.Execute(tile);
            e.Handled = true;
        }
    }

    // Enter or Space on the selected tile opens preview (not create).
    private void OnTileKeyDown(object sender, KeyEventArgs e)
    {
        // Only the built-in and user lists wire this handler, so Enter or Space on a blank tile
        // does nothing here.
        if (e.Key is not (Key.Enter or Key.Space) || sender is not ListBox list
            || list.SelectedItem is not ViewModels.Templates.TemplateTileViewModel tile || Vm is not { } vm) return;
        vm.OpenPreviewCommand.Execute(tile);
        e.Handled = true;
    }

    // Thumbnail lazy-loading: when a preview thumbnail is loaded, fetch the section's thumbnail.
    private void OnThumbLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: ViewModels.Templates.PreviewThumbViewModel thumb } && Vm is { } vm)
            _ = vm.Gallery.LoadThumbAsync(thumb);
    }

    // Drag-drop .cftemplate:
    // DragOver sets Effects=Copy only when the drag payload carries files.
    // Drop reads FileDrop array, filters for .cftemplate, and installs each through the gallery.
    private void OnDragOver(object sender, DragEventArgs e)
    {
        // This only checks that files are present, not their extension, so the Copy cursor shows
        // for any file.
        e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        e.Handled = true;
    }

    private void OnDrop(object sender, DragEventArgs e)
    {
        if (Vm is not { } vm) return;
        // Anything other than a string array, such as a drag with no file list, is ignored.
        if (e.Data.GetData(DataFormats.FileDrop) is not string[] paths) return;

        // The extension match ignores case, so ".CFTEMPLATE" installs too; other dropped files are
        // skipped with no message.
        foreach (var item in paths.Where(f => f.EndsWith(".cftemplate", System.StringComparison.OrdinalIgnoreCase)))
        {
            vm.Gallery.Install(item);
        }
    }
}
