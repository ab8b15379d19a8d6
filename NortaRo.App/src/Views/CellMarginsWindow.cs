/*
 * Builds a small dialog in code with four text boxes for a cell's left, right, top and bottom
 * padding, pre-filled from the insets passed in. Clicking OK parses the boxes through Read; only
 * when all four are valid does it store Result and close with a true DialogResult, otherwise it
 * shows a message and stays open.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using NortaRo.Core.Model;

namespace NortaRo.App.Views;

/// <summary>Edits the inner padding of the selected table cells.</summary>
public sealed class CellMarginsWindow : Window
{
    /// <summary>
    /// Stays null unless OK succeeded, so Cancel or closing the window leaves it null.
    /// </summary>
    public Insets? Result { get; private set; }

    /// <summary>
    /// Each box gets its side name as its automation name, because the visible label is a separate
    /// TextBlock.
    /// </summary>
    private readonly TextBox _left = Box("Left");
    private readonly TextBox _right = Box("Right");
    private readonly TextBox _top = Box("Top");
    private readonly TextBox _bottom = Box("Bottom");

    public CellMarginsWindow(Insets start)
    {
        Title = "Cell Margins";
        SizeToContent = SizeToContent.WidthAndHeight;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        SetResourceReference(BackgroundProperty, "PaneBackgroundBrush");

        // Runs before layout is built, which works because the field initializers have already
        // created the boxes.
        Set(start);

        // Four auto-width columns hold two label and box pairs per row: Left and Right on row 0,
        // Top and Bottom on row 1.
        var grid = new Grid { Margin = new Thickness(0, 0, 0, 4) };
        for (int i = 0; i < 4; i++)
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        for (int i = 0; i < 2; i++)
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        Place(grid, "Left", _left, 0, 0);
        Place(grid, "Right", _right, 0, 2);
        Place(grid, "Top", _top, 1, 0);
        Place(grid, "Bottom", _bottom, 1, 2);

        var hint = new TextBlock
        {
            Text = "In px, 0 to 200. Applies to the selected cells.",
            Opacity = 0.75,
            Margin = new Thickness(0, 8, 0, 0)
        };

        var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 80, Margin = new Thickness(0, 0, 8, 0) };
        var cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 80 };
        ok.Click += (_, _) =>
        {
            // A rejected entry keeps the dialog open with the typed text intact.
            if (Read() is Insets m) { Result = m; DialogResult = true; }
            else MessageBox.Show(this, "Enter a number from 0 to 200 for each side.", Title);
        };

        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
            Margin = new Thickness(0, 14, 0, 0)
        };
        buttons.Children.Add(ok);
        buttons.Children.Add(cancel);

        Content = new StackPanel { Margin = new Thickness(16) };
        ((StackPanel)Content).Children.Add(grid);
        ((StackPanel)Content).Children.Add(hint);
        ((StackPanel)Content).Children.Add(buttons);

        // Select the left box's text so a number can be typed straight away.
        Loaded += (_, _) => { _left.Focus(); _left.SelectAll(); };
    }

    /// <summary>The margins entered, each 0 to 200, or null when a box holds something else or a
    /// value out of that range.</summary>
    public Insets? Read()
    {
        double[] v = new double[4];
        // This order is left, top, right, bottom, and it matches the argument order passed to
        // CleanMargins below.
        TextBox[] boxes = { _left, _top, _right, _bottom };
        for (int i = 0; i < 4; i++)
        {
            // Invariant culture means "1,5" fails while "1.5" parses; NumberStyles.Float also
            // accepts an exponent, so "2e1" reads as 20.
            if (!double.TryParse(boxes[i].Text, NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])
                || v[i] < 0 || v[i] > 200)
                return null;
        }
        return TableDrawOps.CleanMargins(v[0], v[1], v[2], v[3]);
    }

    public void Set(Insets m)
    {
        _left.Text = N(m.Left);
        _right.Text = N(m.Right);
        _top.Text = N(m.Top);
        _bottom.Text = N(m.Bottom);
    }

    /// <summary>
    /// Shows at most one decimal place, so 12.0 appears as "12" and 2.46 as "2.5", and OK reads
    /// back the rounded value.
    /// </summary>
    private static string N(double v) => v.ToString("0.#", CultureInfo.InvariantCulture);

    private static TextBox Box(string name)
    {
        var tb = new TextBox { Width = 64, VerticalContentAlignment = System.Windows.VerticalAlignment.Center };
        AutomationProperties.SetName(tb, name);
        return tb;
    }

    private static void Place(Grid grid, string label, TextBox box, int row, int col)
    {
        // Labels in column 2 get a 16 px left gap that separates them from the pair in columns 0
        // and 1.
        var text = new TextBlock
        {
            Text = label,
            Margin = new Thickness(col == 0 ? 0 : 16, 4, 6, 4),
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            MinWidth = 44
        };
        Grid.SetRow(text, row);
        Grid.SetColumn(text, col);

        box.Margin = new Thickness(0, 4, 0, 4);
        Grid.SetRow(box, row);
        Grid.SetColumn(box, col + 1);

        grid.Children.Add(text);
        grid.Children.Add(box);
    }
}
