using System.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Charts;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels.Content;

/// <summary>Data grid view model for chart editing.</summary>
public sealed partial class ChartDataEditorViewModel : ObservableObject
{
    private readonly ChartData? _original;
    private ChartData _data;

    public ChartDataEditorViewModel(ChartObject chart)
    {
        Chart = chart;
        _original = chart.Data;
        _data = chart.Data;
        Table = new DataTable("ChartData");
        Load(chart.Data.ToGrid());
    }

    public ChartObject Chart { get; }
    public DataTable Table { get; private set; }

    /// <summary>The chart data parsed from the current table.</summary>
    public ChartData Data
    {
        get => _data;
        private set => SetProperty(ref _data, value);
    }

    public event EventHandler? TableReplaced;

    /// <summary>The zero-based column's header letter.</summary>
    public static string ColumnName(int index)
    {
        var name = string.Empty;
        // Builds a base-26 label with no zero digit. Index 0 gives "A", 25 gives "Z", 26 gives
        // "AA", 27 gives "AB". The "/ 26 - 1" step moves to the next letter place.
        for (var value = index; value >= 0; value = value / 26 - 1)
        {
            var c = (char)(65 + value % 26);
            name = c + name;
        }

        return name;
    }

    private void Load(string?[][] grid)
    {
        // Always creates at least two columns, one for labels and one for a series, even when the
        // grid is empty or its rows are short. Shorter rows are padded with empty strings.
        var columns = Math.Max(2, grid.Length == 0 ? 0 : grid.Max(r => r.Length));
        var table = new DataTable("ChartData");
        for (var column = 0; column < columns; column++) table.Columns.Add(ColumnName(column), typeof(string));

        foreach (var row in grid)
        {
            var data = table.NewRow();
            for (var column = 0; column < columns; column++) data[column] = column < row.Length ? row[column] : string.Empty;
            table.Rows.Add(data);
        }

        // An empty grid still gets one blank row, so the table always has a row to edit.
        if (table.Rows.Count == 0) table.Rows.Add(table.NewRow());

        // The handlers are moved from the old table to the new one. Otherwise edits to a replaced
        // table would still call Refresh, and the new table's edits would not.
        Table.RowChanged -= OnTableChanged;
        Table.RowDeleted -= OnTableChanged;
        Table = table;
        Table.RowChanged += OnTableChanged;
        Table.RowDeleted += OnTableChanged;
        OnPropertyChanged(nameof(Table));
        // This is raised after Table is swapped, so listeners that rebuild grid columns see the
        // new schema.
        TableReplaced?.Invoke(this, EventArgs.Empty);
        Refresh();
    }

    private void OnTableChanged(object sender, DataRowChangeEventArgs e) => Refresh();
    /// <summary>
    /// Rows that were deleted but not yet accepted stay in Rows with Deleted state. Reading their
    /// cells would throw, so they are skipped here.
    /// </summary>
    public IReadOnlyList<IReadOnlyList<string?>> Grid() => Table.Rows.Cast<DataRow>()
        .Where(r => r.RowState != DataRowState.Deleted)
        .Select(r => Table.Columns.Cast<DataColumn>().Select(c => r[c] as string).ToList()).ToList();

    /// <summary>Reparses the edited table into the current chart value.</summary>
    public void Refresh() => Data = ChartData.FromGrid(Grid(), _original);

    /// <summary>Adds a category row.</summary>
    [RelayCommand]
    public void AddCategory()
    {
        var row = Table.NewRow();
        // The number is the row count before the add. The header row counts too, so the first
        // added category after N data rows is labelled N+1.
        row[0] = $"Category {Table.Rows.Count}";
        for (var i = 1; i < Table.Columns.Count; i++) row[i] = "0";
        Table.Rows.Add(row);
    }

    /// <summary>Removes the last category row.</summary>
    [RelayCommand]
    public void RemoveCategory()
    {
        // Row 0 is never removed, so the table keeps at least one row.
        if (Table.Rows.Count > 1) Table.Rows.RemoveAt(Table.Rows.Count - 1);
        // This refreshes explicitly on top of the RowDeleted handler. It also runs when nothing
        // was removed.
        Refresh();
    }

    /// <summary>Appends an empty series column.</summary>
    [RelayCommand]
    public void AddSeries()
    {
        // Add a column by rebuilding the grid.
        var grid = Grid().Select(r => r.Select(c => c ?? string.Empty).ToList()).ToList();
        // Row 0 holds the series names, so it gets the header text. The other rows get "0".
        for (var i = 0; i < grid.Count; i++) grid[i].Add(i == 0 ? $"Series {Table.Columns.Count}" : "0");
        Load(grid.Select(r => r.ToArray()).ToArray());
    }

    /// <summary>Removes the last series column, keeping at least two.</summary>
    [RelayCommand]
    public void RemoveSeries()
    {
        // At two or fewer columns nothing is removed. This keeps the label column and at least one
        // series.
        if (Table.Columns.Count <= 2) return;
        var grid = Grid().Select(r => r.Take(r.Count - 1).Select(c => c ?? string.Empty).ToArray()).ToArray();
        Load(grid);
    }

    /// <summary>Transposes categories and series.</summary>
    [RelayCommand]
    public void SwitchRowColumn()
    {
        // Parses any pending cell edits first, so the transpose works on the current grid and not
        // on stale Data.
        Refresh();
        Load(Data.SwitchRowColumn().ToGrid());
    }

    /// <summary>Replaces the table with pasted tab or comma separated data.</summary>
    public void Paste(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return;
        var parsed = ChartData.FromDelimited(text, _original);
        // When the parse finds no categories and no series, the current grid is kept as it is.
        if (parsed.Categories.Count == 0 && parsed.Series.Count == 0) return; // keep the grid rather than wipe it
        Load(parsed.ToGrid());
    }

    /// <summary>True when the grid changed the chart's data.</summary>
    public bool IsChanged => !Same(Data, _original);

    private static bool Same(ChartData a, ChartData? b)
    {
        // Data is equal only when the categories match in order and every series matches pairwise
        // on name, color and values.
        if (!a.Categories.SequenceEqual(b.Categories) || a.Series.Count != b.Series.Count) return false;
        return a.Series.Zip(b.Series).All(p => p.First.Name == p.Second.Name && p.First.Color == p.Second.Color
                                               && p.First.Values.SequenceEqual(p.Second.Values));
    }

    /// <summary>Commits the grid as one undoable command, remapping bindings when needed.</summary>
    public void Apply(DocumentViewModel doc)
    {
        // Parses the table again before comparing, so the last edit is included even if no row
        // event fired.
        Refresh();
        if (!IsChanged) return;

        var commands = new List<IModelCommand>
        {
            SetPropertyCommand.Create(Chart, nameof(ChartObject.Data), Data, "Edit Chart Data"),
        };

        // Removing rows or columns can leave the binding pointing past the end; clamp it back.
        if (Chart.BoundSeries >= Math.Max(1, Data.Series.Count))
            commands.Add(SetPropertyCommand.Create(Chart, nameof(ChartObject.BoundSeries),
                Math.Max(0, Data.Series.Count - 1), "Edit Chart Data"));
        // An index is moved back to the last item once it reaches the item count. With zero items
        // the target becomes 0.
        if (Chart.BoundCategory >= Math.Max(1, Data.Categories.Count))
            commands.Add(SetPropertyCommand.Create(Chart, nameof(ChartObject.BoundCategory),
                Math.Max(0, Data.Categories.Count - 1), "Edit Chart Data"));

        // All changes go through one composite command, so a single undo brings back the data and
        // both binding indexes together.
        doc.Execute(new CompositeCommand("Edit Chart Data", commands));
    }
}
