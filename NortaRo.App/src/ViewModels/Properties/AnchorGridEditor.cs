/*
 * Shows a three-by-three grid whose selected cell mirrors the row and column that Common derives
 * from the values read from the targets. Each cell's command calls Pick, which writes through the
 * supplied delegate and refreshes; RefreshValue then marks only the matching cell, or no cell when
 * the selection is mixed.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace NortaRo.App.ViewModels.Properties;

/// <summary>A 3-by-3 anchor grid; picking a cell writes its row and column.</summary>
public sealed class AnchorGridEditor : PropertyEditor
{
    private readonly Func<IReadOnlyList<(int Row, int Col)>> _read;
    private readonly Action<int, int> _write;
    /// <summary>
    /// Null while the read values are mixed, so a pick on any cell then writes.
    /// </summary>
    private (int Row, int Col)? _selected;

    public System.Collections.ObjectModel.ObservableCollection<AnchorCell> Cells { get; } = new();

    public AnchorGridEditor(string label, Func<IReadOnlyList<(int Row, int Col)>> read, Action<int, int> write)
        : base(label)
    {
        _read = read;
        _write = write;

        // Row 0 top line, row 2 bottom line; col 0 left rail, col 2 right rail.
        for (var row = 0; row < 3; row++)
        {
            // Cells are added row by row, so a cell's index is row * 3 + col: row 1, col 2 sits at
            // index 5.
            for (var col = 0; col < 3; col++)
                Cells.Add(new AnchorCell(this, row, col));
        }
    }

    internal void Pick(int row, int col)
    {
        // Picking the already selected cell writes nothing and skips the refresh.
        if (_selected == (row, col))
            return;

        _write(row, col);
        Refresh();
    }

    protected override void RefreshValue()
    {
        var (value, mixed) = Common(_read());

        IsMixed = mixed;
        _selected = mixed ? null : value;

        foreach (var cell in Cells)
            cell.Update(_selected);
    }
}

public sealed partial class AnchorCell : ObservableObject
{
    private AnchorGridEditor _owner;
    [ObservableProperty] private bool _isSelected;

    public AnchorCell(AnchorGridEditor owner, int row, int col)
    {
        _owner = owner;
        Row = row;
        Col = col;

        // Row 2, col 0 gives the tooltip "Bottom left"; a row or col outside 0 to 2 makes these
        // lookups throw.
        var v = new[] { "Top", "Middle", "Bottom" }[row];
        var h = new[] { "left", "center", "right" }[col];
        Tooltip = $"{v} {h}";
    }

    public int Row { get; }

    public int Col { get; }

    public string Tooltip { get; }

    public ICommand PickCommand => new RelayCommand(() => _owner.Pick(Row, Col));

    internal void Update((int Row, int Col)? sel) => IsSelected = sel == (Row, Col);
}
