/*
 * Builds table objects and turns each table edit into one composite command. Every edit method
 * passes a grid transform to Edit, which runs it against the grid scaled to the table's current
 * Width and Height. Replace then wraps the new grid and its rounded outer size in three
 * property-setting commands. Nothing is applied here; callers must execute the returned
 * IModelCommand.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Commands;

namespace NortaRo.Core.Model;

public static class TableCommands
{
    public static TableObject Create(int rows, int columns, double width, double height)
    {
        var table = ObjectKinds.Create<TableObject>();
        table.Width = width;
        table.Height = height;
        table.Grid = TableGrid.Create(rows, columns, width, height);
        return table;
    }

    public static IModelCommand Edit(TableObject table, Func<TableGrid, TableGrid> edit, string description)
    {
        // The transform runs now, when the command is built, not when it executes. The command
        // therefore carries a precomputed grid, and it does not see any change made to the table
        // before execution.
        var current = table.Grid.Scaled(table.Width, table.Height);
        var next = edit(current);
        return Replace(table, next, description);
    }

    public static IModelCommand Replace(TableObject table, TableGrid next, string description)
    {
        // Width and Height come from the new grid's totals rounded to two decimals, so inserting
        // or resizing rows and columns also resizes the object. For example, a TotalWidth of
        // 300.456 stores 300.46. Grid is set first, then Width, then Height.
        var commands = new List<IModelCommand>
        {
            SetPropertyCommand.Create(table, nameof(TableObject.Grid), next),
            SetPropertyCommand.Create(table, nameof(TableObject.Width), Math.Round(next.TotalWidth, 2)),
            SetPropertyCommand.Create(table, nameof(TableObject.Height), Math.Round(next.TotalHeight, 2))
        };
        return new CompositeCommand(description, commands);
    }

    /// <summary>
    /// The below flag shifts the insertion index by one: inserting below row 2 inserts at index 3,
    /// while inserting above row 2 inserts at index 2.
    /// </summary>
    public static IModelCommand InsertRow(TableObject t, int row, bool below) =>
        Edit(t, g => TableOps.InsertRow(g, below ? row + 1 : row), below ? "Insert Row Below" : "Insert Row Above");
    public static IModelCommand InsertColumn(TableObject t, int col, bool right) =>
        Edit(t, g => TableOps.InsertColumn(g, right ? col + 1 : col), right ? "Insert Column Right" : "Insert Column Left");
    public static IModelCommand DeleteRows(TableObject t, CellRange range)
    {
        var r = range.Normalized();
        // Rows are deleted from the highest index down, so each deletion leaves the indices still
        // to be deleted unchanged. For rows 1..3 the order is 3, 2, 1.
        return Edit(t, g => { for (var i = r.Row2; i >= r.Row1; i--) g = TableOps.DeleteRow(g, i); return g; }, "Delete Rows");
    }
    public static IModelCommand DeleteColumns(TableObject t, CellRange range)
    {
        var r = range.Normalized();
        return Edit(t, g => { for (var i = r.Col2; i >= r.Col1; i--) g = TableOps.DeleteColumn(g, i); return g; }, "Delete Columns");
    }
    public static IModelCommand Merge(TableObject t, CellRange range) => Edit(t, g => TableOps.Merge(g, range), "Merge Cells");
    public static IModelCommand Split(TableObject t, int row, int col) => Edit(t, g => TableOps.Split(g, row, col), "Split Cells");
    public static IModelCommand ResizeColumn(TableObject t, int col, double width) => Edit(t, g => TableOps.SetColumnWidth(g, col, width), "Resize Column");
    public static IModelCommand ResizeRow(TableObject t, int row, double height) => Edit(t, g => TableOps.SetRowHeight(g, row, height), "Resize Row");
    public static IModelCommand Distribute(TableObject t, CellRange range, bool columns) =>
        Edit(t, g => TableOps.Distribute(g, range, columns), columns ? "Distribute Columns" : "Distribute Rows");
    public static IModelCommand Fill(TableObject t, CellRange range, string fill) => Edit(t, g => TableOps.SetFill(g, range, fill), "Table Shading");
    public static IModelCommand Margins(TableObject t, CellRange range, Insets margins) => Edit(t, g => TableOps.SetMargins(g, range, margins), "Cell Margins");
    public static IModelCommand Align(TableObject t, CellRange range, TextAlign? h, VerticalTextAlign? v) => Edit(t, g => TableOps.SetAlign(g, range, h, v), "Cell Alignment");
    /// <summary>
    /// With the None target, the width is forced to 0 whatever the caller passed.
    /// </summary>
    public static IModelCommand Borders(TableObject t, CellRange range, TableBorderTarget target, string color, double width) =>
        Edit(t, g => TableOps.SetBorders(g, range, target, color, target == TableBorderTarget.None ? 0 : width), "Table Borders");
    public static IModelCommand SetText(TableObject t, int row, int col, RichText text) => Edit(t, g => TableOps.SetText(g, row, col, text), "Edit Cell");
    /// <summary>
    /// A cell whose Text is null is handed to change as an empty RichText built by FromPlain, so
    /// the formatter never receives null.
    /// </summary>
    public static IModelCommand FormatText(TableObject t, CellRange range, Func<RichText, RichText> change, string description) =>
        Edit(t, g => TableOps.Map(g, range, c => c.Text = change(c.Text ?? RichText.FromPlain(string.Empty, 16, false, null, TextAlign.Left, null, VerticalTextAlign.Top))), description);
}
