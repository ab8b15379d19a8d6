/*
 * Draws a 3×3 grid of cells for picking an alignment. Each cell keeps a reference to the matrix,
 * and a click or Enter/Space calls Choose with the cell's row and column. Choose writes the
 * "row,col" string into SelectedCell and then passes the same string to Command. A change to
 * SelectedCell redraws every cell. Each cell's OnRender compares SelectedCell with its own
 * coordinates to choose between accent lines, hover lines or a dim dot.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// A 3×3 picker for choosing an alignment. Each cell posts
/// its value to <see cref="Command"/> (parameter is the cell's <c>"row,column"</c> string).
/// Bind <see cref="SelectedCell"/> to the current value so the accent highlight tracks it.
/// </summary>
public class AlignmentMatrix : UserControl
{
    public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
        nameof(Command), typeof(ICommand), typeof(AlignmentMatrix));

    /// <summary>
    /// Binds two-way by default, so a value set by Choose flows back to a bound source. The change
    /// callback redraws all nine cells, since any of them may gain or lose the accent.
    /// </summary>
    public static readonly DependencyProperty SelectedCellProperty = DependencyProperty.Register(
        nameof(SelectedCell), typeof(string), typeof(AlignmentMatrix),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            (d, _) => ((AlignmentMatrix)d).InvalidateCells()));

    /// <summary>
    /// Holds the cells in row-major creation order; it is used only to invalidate them together.
    /// </summary>
    private readonly List<Cell> _cells = [];

    /// <summary>
    /// Indexed by row and column for the automation name and tooltip, e.g. row 0, column 2 gives
    /// "Align top right".
    /// </summary>
    private static readonly string[] s_rows = ["top", "middle", "bottom"];
    private static readonly string[] s_cols = ["left", "center", "right"];

    public AlignmentMatrix()
    {
        // Focus goes to the individual cells rather than to the matrix itself.
        Focusable = false;
        var border = new Border
        {
            CornerRadius = new CornerRadius(4),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(2),
        };
        ControlLook.Use(border, Border.BorderBrushProperty, "InputBorderBrush");
        ControlLook.Use(border, Border.BackgroundProperty, "InputBackgroundBrush");

        var grid = new UniformGrid { Rows = 3, Columns = 3 };
        for (int row = 0; row < 3; row++)
        {
            for (int col = 0; col < 3; col++)
            {
                var cell = new Cell(this, row, col) { Width = 20, Height = 20 };
                AutomationProperties.SetName(cell, "Align " + s_rows[row] + " " + s_cols[col]);
                cell.ToolTip = "Align " + s_rows[row] + " " + s_cols[col];
                _cells.Add(cell);
                grid.Children.Add(cell);
            }
        }
        border.Child = grid;
        Content = border;
    }

    public ICommand? Command
    {
        get => (ICommand?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    /// <summary>Selected cell as <c>"row,col"</c> (TopLeft = "0,0").</summary>
    public string? SelectedCell
    {
        get => (string?)GetValue(SelectedCellProperty);
        set => SetValue(SelectedCellProperty, value);
    }

    public void Choose(int row, int col)
    {
        string value = $"{row},{col}";
        // SetCurrentValue keeps any binding on SelectedCell in place, and the value is set before
        // Command runs.
        SetCurrentValue(SelectedCellProperty, value);
        // With a null Command, or CanExecute returning false, only the selection changes.
        if (Command?.CanExecute(value) ?? false) Command.Execute(value);
    }

    private void InvalidateCells()
    {
        foreach (Cell c in _cells) c.InvalidateVisual();
    }

    private sealed class Cell : FrameworkElement
    {
        private readonly AlignmentMatrix _owner;
        private readonly int _row, _col;
        public Cell(AlignmentMatrix owner, int row, int col)
        {
            _owner = owner;
            _row = row;
            _col = col;
            Focusable = true;
            Cursor = Cursors.Hand;
            FocusVisualStyle = null;
            // Hover and focus are read inside OnRender, so each change of either needs a redraw.
            MouseEnter += (_, _) => InvalidateVisual();
            MouseLeave += (_, _) => InvalidateVisual();
            GotKeyboardFocus += (_, _) => InvalidateVisual();
            LostKeyboardFocus += (_, _) => InvalidateVisual();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            _owner.Choose(_row, _col);
            e.Handled = true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key is Key.Enter or Key.Space)
            {
                _owner.Choose(_row, _col);
                e.Handled = true;
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            double w = ActualWidth, h = ActualHeight;
            // Transparent fill so the whole cell is a hit target.
            dc.DrawRectangle(System.Windows.Media.Brushes.Transparent, null, new Rect(0, 0, w, h));
            // A null SelectedCell, or one in any other format, matches no cell, so every cell that
            // isn't hot falls through to the dot.
            bool selected = _owner.SelectedCell == $"{_row},{_col}";
            // Keyboard focus gets the same soft hover wash so the grid position is visible.
            bool hot = IsMouseOver || IsKeyboardFocused;
            if (hot)
            {
                dc.DrawRoundedRectangle(
                    ControlLook.Get("HoverBackgroundBrush"), null,
                    new Rect(1, 1, w - 2, h - 2), 3, 3);
            }

            if (selected || hot)
            {
                System.Windows.Media.Brush lines = selected
                    ? ControlLook.Get("AccentBrush")
                    : ControlLook.Get("TextSecondaryBrush");
                // Three short bars of different lengths form a small text-block glyph.
                double[] widths = [10, 6, 8];
                for (int i = 0; i < 3; i++)
                {
                    double lineW = widths[i];
                    // Left-column bars start 3 from the left edge, centre-column bars are centred,
                    // and right-column bars end 3 from the right edge.
                    double x = _col == 0 ? 3 : _col == 1 ? (w - lineW) / 2 : w - 3 - lineW;
                    // The three bars start 4 apart and are 2.2 tall, so the block is about 10
                    // high. At h = 20, the middle row gives y = 5 (bars at 5, 9, 13), and the
                    // bottom row gives y = 7, so its last bar ends at 17.2.
                    double y = _row == 0 ? 3 : _row == 1 ? (h - 10) / 2 : h - 13;
                    dc.DrawRoundedRectangle(lines, null, new Rect(x, y + i * 4, lineW, 2.2), 1, 1);
                }
                // Returning here keeps the idle dot from drawing on top of the lines.
                return;
            }

            // An idle cell shows only a small centred dot of radius 1.8.
            dc.DrawEllipse(ControlLook.Get("TextDisabledBrush"), null, new Point(w / 2, h / 2), 1.8, 1.8);
        }
    }
}
