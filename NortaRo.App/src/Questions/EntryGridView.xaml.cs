using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace NortaRo.App.Questions;

public partial class EntryGridView : UserControl
{
    public EntryGridView()
    {
        InitializeComponent();
        DataContextChanged += (_, e) =>
        {
            // Unhook from the previous grid first, so a replaced view model no longer steers focus
            // in this view.
            if (_grid is not null) _grid.FocusRequested -= OnFocusRequested;
            _grid = e.NewValue as EntryGridViewModel;
            if (_grid is not null) _grid.FocusRequested += OnFocusRequested;
        };
    }

    private EntryGridViewModel? _grid;

    /// <summary>Select on focus: alt+up/down then means "this row" without a mouse.</summary>
    private void OnRowFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        if (RowOf(sender) is { } row) row.IsSelected = true;
    }

    private void OnRowMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (RowOf(sender) is { } row) row.IsSelected = true;
    }

    /// <summary>Alt+Up/Down/Delete from a cell fires the row command.</summary>
    private void OnRowKey(object sender, KeyEventArgs e)
    {
        // Only Alt alone counts; Ctrl+Alt or Shift+Alt fall through to the TextBox.
        if (RowOf(sender) is not { } row || Keyboard.Modifiers != ModifierKeys.Alt) return;
        var cmd = (e.Key == Key.System ? e.SystemKey : e.Key) switch
        {
            Key.Up => row.MoveUpCommand,
            Key.Down => row.MoveDownCommand,
            Key.Delete => row.DeleteCommand,
            _ => null,
        };
        if (cmd is null) return;
        // The commit must come before the command, or the move or delete acts on the row without
        // the last keystrokes.
        CommitFocusedCell(); // from inside a text cell the binding has not yet pushed our text
        cmd.Execute(null);
        e.Handled = true; // do not let the TextBox also act on alt+Delete
    }

    /// <summary>Pushes the focused cell's text to its source, so a move or delete does not lose an edit
    /// still held in the box.</summary>
    private static void CommitFocusedCell()
    {
        if (Keyboard.FocusedElement is TextBox tb)
            tb.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
    }

    /// <summary>Drag from the handle to reorder; the item is the row.</summary>
    private void OnHandleMouseMove(object sender, MouseEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed && RowOf(sender) is { } row)
        {
            // Commits before DoDragDrop because that call blocks until the drop, and the drop may
            // reorder rows under a pending edit.
            CommitFocusedCell();
            DragDrop.DoDragDrop(sender as DependencyObject ?? this, new DataObject(DragFormat, row), DragDropEffects.Move);
        }
    }

    private void OnRowDragOver(object sender, DragEventArgs e)
    {
        e.Effects = e.Data.GetDataPresent(DragFormat) ? DragDropEffects.Move : DragDropEffects.None;
        e.Handled = true;
    }

    /// <summary>Drops move the dragged row to the row hovered — the item's index is the target.</summary>
    private void OnRowDrop(object sender, DragEventArgs e)
    {
        // Rows dragged from another grid are ignored, so a row never moves between lists.
        if (e.Data.GetData(DragFormat) is EntryRowViewModel dragged && RowOf(sender) is { } target
            && dragged.Grid == target.Grid)
        {
            target.Grid.MoveRowTo(dragged, target.Index);
        }
        // Handled even when ignored, so an outer drop target does not also act on an entry row.
        e.Handled = true;
    }

    private const string DragFormat = "NortaRo.EntryRow";

    /// <summary>Clicking anywhere on the placeholder puts the caret in its first cell; a click on the
    /// cell itself is left to the cell.</summary>
    private void OnBlankMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (FindTagged(BlankList, "p0") is not { } cell) return;

        cell.Focus();
        // Left unhandled when the click hits the cell itself, so the TextBox still places the
        // caret where clicked.
        e.Handled = !ReferenceEquals(e.OriginalSource, cell);
    }

    /// <summary>Typing into the placeholder hands the text to the blank row; the placeholder cell itself
    /// is cleared.</summary>
    private void OnPlaceholderTyped(object sender, TextChangedEventArgs e)
    {
        // Clearing the cell below raises this handler again with empty text; the length test ends
        // that second call.
        if (sender is not TextBox cell || cell.Text is not { Length: > 0 } || cell.DataContext is not BlankRowViewModel blank)
            return;
        var text = cell.Text;
        var column = Equals(cell.Tag, "p1") ? 1 : 0;
        // Cleared before the deferred hand-off, so the placeholder shows nothing while the new row
        // is created.
        cell.Text = string.Empty; // do not render a cell's worth of text behind the rows
        // Deferred to Input priority so the row is not created from inside the placeholder's own
        // TextChanged.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            if (column == 0) blank.Text = text; else blank.Text2 = text;
        }), System.Windows.Threading.DispatcherPriority.Input);
    }

    /// <summary>A requested focus lands after the item is generated and laid out.</summary>
    private void OnFocusRequested(EntryRowViewModel row, int column)
    {
        // Loaded priority runs after layout, when the container for a row just added has been
        // generated; earlier it would still be null.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            // A row no longer shown yields no container and the request is dropped.
            if (RowList.ItemContainerGenerator.ContainerFromItem(row) is not { } container)
                return;
            if (FindTagged(container, column == 0 ? "c0" : "c1") is TextBox tb)
            {
                tb.Focus();
                // Caret at the end, so text handed over from the placeholder can be continued
                // without moving the cursor.
                tb.CaretIndex = tb.Text.Length;
                tb.BringIntoView();
            }
        }), System.Windows.Threading.DispatcherPriority.Loaded);
    }

    /// <summary>Placeholder visible only while there are no rows, from the one count.</summary>
    public static IMultiValueConverter AllTrueToVisibility { get; } = new AllTrueConverter();

    private sealed class AllTrueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
            values.All(v => v is true) ? Visibility.Visible : Visibility.Collapsed;
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    private static EntryRowViewModel? RowOf(object sender) =>
        (sender as FrameworkElement)?.DataContext as EntryRowViewModel;

    /// <summary>The first visible element with a given <c>Tag</c> — names inside templates are scoped,
    /// so the cells carry tags instead.</summary>
    private static FrameworkElement? FindTagged(DependencyObject root, string tag)
    {
        for (var i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(root); i++)
        {
            var child = System.Windows.Media.VisualTreeHelper.GetChild(root, i);
            // Hidden elements are skipped, so a collapsed cell carrying the tag is passed over for
            // the next visible one.
            if (child is FrameworkElement fe && Equals(fe.Tag, tag) && fe.IsVisible) return fe;
            if (FindTagged(child, tag) is { } found) return found;
        }
        return null;
    }
}
