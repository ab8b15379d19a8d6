/*
 * Turns the Table tab's ribbon commands into edits on the selected table. Most commands read
 * SelTable and SelRange, build a command through TableCommands and hand it to RunTable;
 * InsertTable instead builds a new table and inserts it on the current slide. The margin and
 * text-direction readbacks look at the anchor cell, which is the top-left of the normalized range
 * clamped into the grid. Border painting uses the shared TableBorderColor and TableBorderWeight
 * that two other commands set. The pen mode lives on the canvas target, and every change raises
 * notices for both mode flags.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Wpf.Controls;

namespace NortaRo.App.ViewModels;

// MainViewModel's table area — the Table tab's insert / restructure / merge
// commands, the table style picker and shading, the cell margins, and the
// pen draw / erase mode.
public sealed partial class MainViewModel
{
    [RelayCommand]
    private void InsertTable(string spec)
    {
        var slide = Document?.CurrentSlide;
        if (slide == null || spec == null) return;
        // The spec is "columns x rows", so "3x4" means 3 columns and 4 rows; any other shape or a
        // non-integer part makes the command do nothing.
        var parts = spec.Split('x');
        if (parts.Length != 2 || !int.TryParse(parts[0], out var columns) || !int.TryParse(parts[1], out var rows)) return;
        // The grid is held to 1–20 columns and 1–30 rows.
        columns = Math.Clamp(columns, 1, 20);
        rows = Math.Clamp(rows, 1, 30);
        // Columns are 140 points wide, capped at 80% of the slide width;
        // rows are 44 points high.
        var maxWidth = Math.Min(Document.Project.SlideWidth * 0.8, columns * 140d);
        // Example: 5 columns on a 960-point slide gives min(768, 700) = 700 wide, and 4 rows give
        // 176 high.
        var table = TableCommands.Create(rows, columns, Math.Round(maxWidth), rows * 44d);
        table.Name = ObjectKinds.NextName("Table", slide.AllObjects());
        table.Accessibility.AltText = $"Table with {rows} rows and {columns} columns";
        Insert(slide, table);
        RaiseTable();
    }

    [RelayCommand]
    private void TableRows(string how)
    {
        var table = SelTable;
        if (table == null) return;
        var range = SelRange.Normalized();
        switch (how)
        {
            // New rows go above the first selected row or below the last, so a multi-row selection
            // gets its new row outside the selection.
            case "above": RunTable(TableCommands.InsertRow(table, range.Row1, below: false)); break;
            case "below": RunTable(TableCommands.InsertRow(table, range.Row2, below: true)); break;
            case "delete": RunTable(TableCommands.DeleteRows(table, range)); break;
        }
    }

    [RelayCommand]
    private void TableColumns(string how)
    {
        var table = SelTable;
        if (table == null) return;
        var range = SelRange.Normalized();
        switch (how)
        {
            // Columns follow the same rule as rows: left of the first selected column, or right of
            // the last.
            case "left": RunTable(TableCommands.InsertColumn(table, range.Col1, right: false)); break;
            case "right": RunTable(TableCommands.InsertColumn(table, range.Col2, right: true)); break;
            case "delete": RunTable(TableCommands.DeleteColumns(table, range)); break;
        }
    }

    [RelayCommand]
    private void DeleteTable() =>
        // The action applies to the whole selected table.
        DeleteSelectionCommand.Execute(null);

    [RelayCommand]
    private void MergeCells()
    {
        if (SelTable is { } table) RunTable(TableCommands.Merge(table, SelRange));
    }

    [RelayCommand]
    private void SplitCells()
    {
        // Splitting acts on the anchor cell of the normalized range only.
        if (SelTable is { } table) RunTable(TableCommands.Split(table, SelRange.Normalized().Row1, SelRange.Normalized().Col1));
    }

    [RelayCommand]
    private void TableDistribute(string what)
    {
        // Any value other than "columns" distributes rows.
        if (SelTable is { } table) RunTable(TableCommands.Distribute(table, SelRange, columns: what == "columns"));
    }

    [RelayCommand]
    private void TableAlign(string how)
    {
        if (SelTable is not { } table) return;
        // Each value names one axis, and the axis it doesn't name is passed as null; for example,
        // "top" gives a null horizontal and a Top vertical.
        var horizontal = how switch
        {
            "left" => TextAlign.Left,
            "center" => TextAlign.Center,
            "right" => TextAlign.Right,
            _ => (TextAlign?)null,
        };
        var vertical = how switch
        {
            "top" => VerticalTextAlign.Top,
            "middle" => VerticalTextAlign.Middle,
            "bottom" => VerticalTextAlign.Bottom,
            _ => (VerticalTextAlign?)null,
        };
        RunTable(TableCommands.Align(table, SelRange, horizontal, vertical));
    }

    /// <summary>Grow the selection to the whole table, the current row or column,
    /// or back to the single cell.</summary>
    [RelayCommand]
    private void TableSelect(string what)
    {
        // The command acts only when the canvas's table target shows the same table that is
        // selected.
        if (SelTable is not { } table || TableTarget is not { } target || target.Table != table) return;
        var range = SelRange.Normalized();
        var lastRow = table.Grid.Rows - 1;
        var lastColumn = table.Grid.Columns - 1;
        // Example: rows 1–2 selected in a table with 4 columns, "row" gives rows 1–2 and columns
        // 0–3. An unknown value gives null, so nothing is selected, though RaiseTable still runs.
        var selection = what switch
        {
            "table" => new CellRange(0, 0, lastRow, lastColumn),
            "row" => new CellRange(range.Row1, 0, range.Row2, lastColumn),
            "column" => new CellRange(0, range.Col1, lastRow, range.Col2),
            "cell" => CellRange.Of(range.Row1, range.Col1),
            _ => (CellRange?)null,
        };
        if (selection is { } wanted) target.SelectCells(wanted);
        RaiseTable();
    }

    // The cell-margin preset; reads the anchor cell.
    public string TableCellMargins
    {
        get
        {
            if (SelTable is not { } table) return string.Empty;
            var range = SelRange.Normalized();
            // The clamps keep the indices inside the grid even when the stored range reaches past
            // it.
            var cell = table.Grid[Math.Clamp(range.Row1, 0, table.Grid.Rows - 1), Math.Clamp(range.Col1, 0, table.Grid.Columns - 1)];
            var current = TableOps.MarginsOf(cell);
            // When no preset matches, FirstOrDefault yields a default entry whose Name is null, so
            // the readback becomes "Custom".
            return TableOps.MarginPresets.FirstOrDefault(p => p.Value == current).Name ?? "Custom";
        }
    }

    [RelayCommand]
    private void TableMargins(string preset)
    {
        if (SelTable is not { } table) return;
        var entry = TableOps.MarginPresets.FirstOrDefault(p => p.Name == preset);
        // The same default-entry check rejects an unknown preset name.
        if (entry.Name == null) return;
        RunTable(TableCommands.Margins(table, SelRange, entry.Value));
    }

    [RelayCommand]
    private void ApplyTableStyle(string id)
    {
        if (SelTable is { } table && id != null)
            RunTable(SetPropertyCommand.Create(table, nameof(TableObject.StyleId), id, "Table Style"));
    }

    [RelayCommand]
    private void TableShading(string color)
    {
        // A null or empty colour is passed on as null.
        if (SelTable is { } table) RunTable(TableCommands.Fill(table, SelRange, string.IsNullOrEmpty(color) ? null : color));
    }

    // Table borders: a pen (colour + weight) paints whichever rules a
    // target names — all, outside, or one side.
    [RelayCommand]
    private void SetTableBorderColor(string color)
    {
        if (!string.IsNullOrEmpty(color)) TableBorderColor = color;
    }

    [RelayCommand]
    private void SetTableBorderWeight(string weight)
    {
        // Parsing with the invariant culture reads "1.5" the same in every locale; a weight that
        // won't parse keeps the previous weight.
        if (double.TryParse(weight, System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out var points))
            TableBorderWeight = points;
    }

    [RelayCommand]
    private void TableBorders(string target)
    {
        // The target must match a TableBorderTarget member name exactly, because this overload is
        // case-sensitive.
        if (SelTable is { } table && Enum.TryParse<TableBorderTarget>(target, out var which))
            RunTable(TableCommands.Borders(table, SelRange, which, TableBorderColor, TableBorderWeight));
    }

    // The table pen: a tool mode the canvas clicks paint or erase cell
    // borders with.
    private void OnTablePenChanged(object? sender, EventArgs e)
    {
        OnPropertyChanged(nameof(TableDrawMode));
        OnPropertyChanged(nameof(TableEraseMode));
    }

    private ITablePenTarget? PenTarget => TableTarget as ITablePenTarget;

    public bool TableDrawMode
    {
        // With no pen target, both mode getters read false.
        get => PenTarget?.TablePen == TablePenMode.Draw;
        // Clearing the flag asks for Off, with toggled naming this pen so SetTablePen can tell
        // which pen is being released.
        set => SetTablePen(value ? TablePenMode.Draw : TablePenMode.Off, TablePenMode.Draw);
    }

    public bool TableEraseMode
    {
        get => PenTarget?.TablePen == TablePenMode.Erase;
        set => SetTablePen(value ? TablePenMode.Erase : TablePenMode.Off, TablePenMode.Erase);
    }

    /// <summary>Switch the pen; turning a pen on needs a table selection, and
    /// turning one off only applies to the pen that is currently on.</summary>
    private void SetTablePen(TablePenMode mode, TablePenMode toggled)
    {
        if (PenTarget is not { } target) return;
        // Example: with Erase on, unchecking Draw calls SetTablePen(Off, Draw), which returns
        // here, so erase stays on.
        if (mode == TablePenMode.Off && target.TablePen != toggled) return;
        // Without a table selection, a request to turn a pen on switches the pen off instead.
        if (mode != TablePenMode.Off && !IsTableSelection) mode = TablePenMode.Off;
        target.TablePen = mode;
        // Both flags are raised because switching one pen also changes the reading of the other.
        OnTablePenChanged(this, EventArgs.Empty);
    }

    // The anchor cell's text direction reads/sets through the generic grid
    // edit; custom margins run a small dialog.

    public TextDirection TableCellDirection
    {
        get
        {
            if (SelTable is not { } table) return NortaRo.Core.Model.TextDirection.Horizontal;
            var range = SelRange.Normalized();
            return TableDrawOps.DirectionOf(table.Grid[
                Math.Clamp(range.Row1, 0, table.Grid.Rows - 1),
                Math.Clamp(range.Col1, 0, table.Grid.Columns - 1)]);
        }
    }

    [RelayCommand]
    private void TableTextDirection(string direction)
    {
        // The direction name is parsed case-insensitively.
        if (SelTable is not { } table || !Enum.TryParse<TextDirection>(direction, true, out var chosen)) return;
        // The range is captured before the lambda, so the edit uses the selection as it was when
        // the command ran.
        var range = SelRange;
        RunTable(TableCommands.Edit(table, g => TableDrawOps.SetDirection(g, range, chosen), "Text Direction"));
    }

    [RelayCommand]
    private void TableCustomMargins()
    {
        if (SelTable is not { } table) return;
        var range = SelRange.Normalized();
        var cell = table.Grid[
            Math.Clamp(range.Row1, 0, table.Grid.Rows - 1),
            Math.Clamp(range.Col1, 0, table.Grid.Columns - 1)];
        // The dialog opens with the anchor cell's margins; a null result means it was cancelled,
        // and nothing changes.
        var result = _dialogs.EditCellMargins(TableOps.MarginsOf(cell));
        if (result is not { } margins) return;
        // The margins from the dialog are applied to every cell of the selected range, not only
        // the anchor.
        RunTable(TableCommands.Margins(table, SelRange, TableDrawOps.CleanMargins(
            margins.Left, margins.Top, margins.Right, margins.Bottom)));
    }
}
