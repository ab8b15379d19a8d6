using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace NortaRo.App.Views;

/// <summary>
/// Drag an item to where it should go, in an ordered list where the keyboard
/// already has commands to move it. Keyboard users keep those commands, and a
/// pointer user gets the gesture they expect.
/// </summary>
/// <remarks>
/// The drag is armed on mouse-down over a row and starts only after the pointer
/// has moved past the system drag threshold. A press on a control inside the row,
/// such as a button, a text box or a link, is left to that control.
/// </remarks>
internal sealed class RowDrag<T> where T : class
{
    private readonly IInputElement _owner;
    private readonly Func<T, bool> _canDrag;
    private readonly Func<T, T, bool> _canDrop;
    private readonly Func<T, T, bool> _drop;
    private readonly string _format;

    private Point? _start;
    private T? _row;

    /// <param name="owner">The element whose coordinates the drag is measured in.</param>
    /// <param name="canDrag">May this row be picked up? (A group header cannot.)</param>
    /// <param name="canDrop">May this row be dropped onto that one?</param>
    /// <param name="drop">Performs the move. True if it did something.</param>
    public RowDrag(IInputElement owner, Func<T, bool> canDrag, Func<T, T, bool> canDrop, Func<T, T, bool> drop)
    {
        _owner = owner; _canDrag = canDrag; _canDrop = canDrop; _drop = drop;
        _format = "NortaRo.RowDrag." + typeof(T).Name;
    }

    /// <summary>
    /// Arms a drag on the pressed row, if that row may be picked up.
    /// </summary>
    public void Down(object sender, MouseButtonEventArgs e)
    {
        // Every press clears the previous arm, so a press on a control or on an undraggable row
        // cannot start a drag that was left over.
        _start = null;
        _row = null;
        // A control in the row (a button, a text box) owns its own gesture.
        if (e.OriginalSource is DependencyObject source && OnControl(source))
            return;
        if (sender is ListBoxItem { DataContext: T row } && _canDrag(row))
        {
            _start = e.GetPosition(_owner);
            _row = row;
        }
    }

    public void Move(object sender, MouseEventArgs e)
    {
        // Moves without an armed row, for example after a press on a button, do nothing.
        if (_start is not Point start || _row is not { } row)
            return;
        // The button was released without a drag, so the arm is dropped; the next move must not
        // start one.
        if (e.LeftButton != MouseButtonState.Pressed)
        {
            _start = null;
            _row = null;
            return;
        }
        var delta = e.GetPosition(_owner) - start;
        // The drag starts only once either axis reaches its system threshold, so a small jitter
        // during a click never starts it.
        if (Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance
            && Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance)
            return;
        // The arm is cleared before DoDragDrop, which blocks until the drop ends, so moves during
        // or after that call cannot start a second drag.
        _start = null;
        _row = null;

        // The private format name means only drags from a RowDrag of the same T are accepted by
        // Over and Drop.
        DragDrop.DoDragDrop((DependencyObject)sender, new DataObject(_format, row), DragDropEffects.Move);
    }

    public void Over(object sender, DragEventArgs e)
    {
        // Foreign data is left unhandled so other drop targets can still deal with it.
        if (!e.Data.GetDataPresent(_format))
            return;
        e.Effects = sender is ListBoxItem { DataContext: T row }
            && e.Data.GetData(_format) is T dragged
            && _canDrop(dragged, row)
                ? DragDropEffects.Move
                : DragDropEffects.None;
        // Handled stops the default effects from replacing the Move or None chosen here.
        e.Handled = true;
    }

    public void Drop(object sender, DragEventArgs e)
    {
        // canDrop is checked again on drop because the data may change between Over and Drop.
        if (sender is ListBoxItem { DataContext: T row }
            && e.Data.GetData(_format) is T dragged
            && _canDrop(dragged, row))
            e.Handled = _drop(dragged, row);
    }

    /// <summary>
    /// Walks up from the pressed element to its row. The result is true if a button,
    /// a text box or a link lies on the way. The walk follows the visual tree for visuals,
    /// including 3D ones, and the logical tree for everything else.
    /// </summary>
    private static bool OnControl(DependencyObject d)
    {
        // The walk stops at the ListBoxItem, so controls outside the row never block a drag.
        for (
            ; d is not null && d is not ListBoxItem
            ; d = d is Visual or System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d))
            if (d is ButtonBase or TextBoxBase or Hyperlink)
                return true;
        return false;
    }
}
