using NortaRo.Core.Model;

namespace NortaRo.Wpf.Controls;

/// <summary>The canvas's table selection, as the Table tab reads it.</summary>
public interface ITableTarget
{
    /// <summary>The selected table; null unless exactly one table is selected.</summary>
    TableObject? Table { get; }

    /// <summary>The selected cells on <see cref="Table"/>; null without one.</summary>
    CellRange? CellSelection { get; }

    /// <summary>Raised when the selected cells change.</summary>
    event EventHandler? TableSelectionChanged;

    /// <summary>Selects <paramref name="range"/> on <see cref="Table"/>.</summary>
    void SelectCells(CellRange range);
}
