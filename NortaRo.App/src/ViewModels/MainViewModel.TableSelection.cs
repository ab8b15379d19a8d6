using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Wpf.Controls;

namespace NortaRo.App.ViewModels;

// The table the Table tab works on: the canvas reports the selected table and its cells, and the
// table commands run against them.
public sealed partial class MainViewModel
{
    /// <summary>The canvas that reports the selected table and cells; set by the window.</summary>
    public ITableTarget? TableTarget
    {
        get => _tableTarget;
        set
        {
            if (ReferenceEquals(_tableTarget, value)) return;
            if (_tableTarget is not null) _tableTarget.TableSelectionChanged -= OnTableSelectionChanged;
            if (_tableTarget is ITablePenTarget oldPen) oldPen.TablePenChanged -= OnTablePenChanged;
            _tableTarget = value;
            if (_tableTarget is not null) _tableTarget.TableSelectionChanged += OnTableSelectionChanged;
            if (_tableTarget is ITablePenTarget pen) pen.TablePenChanged += OnTablePenChanged;
            RaiseTable();
        }
    }

    /// <summary>The selected table; null unless exactly one table is selected.</summary>
    private TableObject? SelTable => TableTarget?.Table;

    /// <summary>The selected cells, or the top-left cell when none are selected.</summary>
    private CellRange SelRange => TableTarget?.CellSelection ?? CellRange.Of(0, 0);

    private bool IsTableSelection => SelTable is not null;

    /// <summary>True when more than one cell is selected, so they can be merged.</summary>
    public bool CanMergeCells => SelTable is not null && SelRange.IsMulti;

    /// <summary>True when the anchor cell spans more than itself, so it can be split.</summary>
    public bool CanSplitCells => SelTable is { } table && SelRange.Normalized() is var r
        && r.Row1 < table.Grid.Rows && r.Col1 < table.Grid.Columns
        && table.Grid[r.Row1, r.Col1] is { } cell && (cell.RowSpan > 1 || cell.ColSpan > 1);

    private void OnTableSelectionChanged(object? sender, EventArgs e) => RaiseTable();

    /// <summary>Runs a table edit as one undo step and refreshes the table properties.</summary>
    private void RunTable(IModelCommand command)
    {
        if (Document is null) return;
        Document.Execute(command);
        Document.Undo.SealMerge();
        RaiseTable();
    }

    /// <summary>Raises the properties read from the selected table and cells.</summary>
    private void RaiseTable()
    {
        OnPropertyChanged(nameof(TableCellMargins));
        OnPropertyChanged(nameof(TableCellDirection));
        OnPropertyChanged(nameof(CanMergeCells));
        OnPropertyChanged(nameof(CanSplitCells));
        OnTablePenChanged(this, EventArgs.Empty);
    }
}
