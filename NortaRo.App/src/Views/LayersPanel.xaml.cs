/*
 * Code-behind for the layer list, covering right-click selection, per-row context menus, inline
 * renaming, drag reordering and double-click to open properties. Renames, moves and property
 * display are handed to the LayersViewModel found in the DataContext. Dragging is delegated to a
 * single RowDrag helper, created on first use, that only lets non-base rows move.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NortaRo.App.ViewModels;

namespace NortaRo.App.Views;

public partial class LayersPanel : UserControl
{
    /// <summary>
    /// Created lazily by the Drag property the first time a row is pressed.
    /// </summary>
    private RowDrag<LayerRow> _drag;

    public LayersPanel()
    {
        InitializeComponent();
    }

    /// <summary>Right-clicking a row that is not selected selects only that row first.</summary>
    private void OnItemRightClick(object sender, MouseButtonEventArgs e)
    {
        // A right-click on a row that is already selected keeps the current multi-selection, so
        // the menu applies to all of it.
        if (sender is ListBoxItem { IsSelected: false } item)
        {
            LayerList.SelectedItems.Clear();
            item.IsSelected = true;
        }
    }

    /// <summary>The row's menu is rebuilt from its entries each time it opens.</summary>
    private void OnItemContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        if (sender is not ListBoxItem item || item.DataContext is not LayerRow row) return;
        // A new menu is built on every opening, so its entries match the row's current
        // MenuEntries.
        var menu = new ContextMenu();
        foreach (var entry in row.MenuEntries)
        {
            if (entry.IsSeparator)
            {
                menu.Items.Add(new Separator());
                continue;
            }

            // The row goes in as CommandParameter so each shared command knows which layer it acts
            // on.
            menu.Items.Add(new Fluent.MenuItem
            {
                Header = entry.Header,
                Command = entry.Command,
                CommandParameter = row,
                InputGestureText = entry.Gesture,
                Icon = entry.IconKey is null ? null : TryFindResource(entry.IconKey)
            });
        }
        item.ContextMenu = menu;
    }

    /// <summary>When the rename box appears, fill it and grab the keyboard.</summary>
    private void OnRenameBoxVisible(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (sender is not TextBox { IsVisible: true } box) return;
        // The box is filled from the row's current name; if its DataContext is not a LayerRow, the
        // existing text stays.
        box.Text = (box.DataContext as LayerRow)?.Name ?? box.Text;
        // Focus is deferred at Input priority so it runs after the visibility change has finished
        // processing.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            box.Focus();
            Keyboard.Focus(box);
            box.SelectAll();
        }), System.Windows.Threading.DispatcherPriority.Input);
    }

    private void OnRenameKey(object sender, KeyEventArgs e)
    {
        if (sender is not TextBox box || box.DataContext is not LayerRow row
            || DataContext is not LayersViewModel vm) return;
        // Enter commits through the view model, while Escape only clears IsRenaming, which
        // discards the typed text.
        if (e.Key == Key.Enter) { vm.CommitRename(row, box.Text); e.Handled = true; }
        else if (e.Key == Key.Escape) { row.IsRenaming = false; e.Handled = true; }
    }

    private void OnRenameLostFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        // Focus going to another window, or nowhere, leaves the rename open.
        if (e.NewFocus is null) return;
        if (e.NewFocus is DependencyObject d && Window.GetWindow(d) != Window.GetWindow(this)) return;
        // The IsRenaming check stops a commit when Escape has already ended the rename and the
        // hiding box then loses focus.
        if (sender is TextBox { DataContext: LayerRow row } box && row.IsRenaming
            && DataContext is LayersViewModel vm)
            vm.CommitRename(row, box.Text);
    }

    /// <summary>Rows other than the base layer can be reordered by dragging them in the list.</summary>
    private RowDrag<LayerRow> Drag => _drag ??= new RowDrag<LayerRow>(this,
        r => !r.IsBase && !r.IsRenaming,
        (r, t) => !r.IsBase && !ReferenceEquals(r, t),
        DropRow);

    /// <summary>
    /// The mouse and drag handlers all forward to the shared RowDrag helper.
    /// </summary>
    private void OnItemMouseDown(object sender, MouseButtonEventArgs e) => Drag.Down(sender, e);
    private void OnItemMouseMove(object sender, MouseEventArgs e) => Drag.Move(sender, e);
    private void OnItemDragOver(object sender, DragEventArgs e) => Drag.Over(sender, e);
    private void OnItemDrop(object sender, DragEventArgs e) => Drag.Drop(sender, e);

    /// <summary>
    /// Returns false when there is no LayersViewModel; otherwise it returns the result of MoveTo.
    /// </summary>
    public bool DropRow(LayerRow row, LayerRow target)
        => DataContext is LayersViewModel vm && vm.MoveTo(row, target);

    private void OnMoreClick(object sender, RoutedEventArgs e)
        => PanelMenus.OpenBelow((Button)sender);

    private void OnDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (DataContext is not LayersViewModel vm || vm.Selected is not { } row) return;
        if (e.OriginalSource is not DependencyObject d) return;
        // The double-click must land inside a list item, so blank space or the scrollbar does
        // nothing.
        if (ItemsControl.ContainerFromElement(LayerList, d) is null) return;
        vm.ShowPropertiesCommand.Execute(row);
    }
}
