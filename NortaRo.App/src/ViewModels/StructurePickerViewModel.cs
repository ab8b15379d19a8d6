using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Responsive;

namespace NortaRo.App.ViewModels;

/// <summary>
/// One tile of the styling ribbon's structure gallery: a preset plus a one-shape layout
/// preview.
/// </summary>
public sealed class StructureTile
{
    public StructureTile(StructureSpec spec, IRelayCommand<string> insert)
    {
        Spec = spec;
        Insert = insert;
        IconKey = "Icon." + IconName(spec.Id);
        Blocks = Preview(spec);
    }

    /// <summary>The preset this tile draws.</summary>
    public StructureSpec Spec { get; }
    public string Id => Spec.Id;
    public string Name => Spec.Name;
    public string Summary => Spec.Summary;
    public string ToolTip => $"{Spec.Name} ({Spec.Summary}). Stacks on: {StackModes.Label(Spec.Stack)}.";

    /// <summary>Resource key of the tile's icon.</summary>
    public string IconKey { get; }

    /// <summary>The preset drawn as one-shape cells, for the tile (0-1 coordinates).</summary>
    public IReadOnlyList<PreviewBlock> Blocks { get; }

    public IRelayCommand<string> Insert { get; }

    /// <summary>The preset's cells, laid out row by row with a fixed gap between them.</summary>
    public static IReadOnlyList<PreviewBlock> Preview(StructureSpec spec)
    {
        const double gap = 0.04;
        var blocks = new List<PreviewBlock>();
        // Each row gets an equal share of the height after the gaps; with 2 rows that is (1 -
        // 0.04) / 2 = 0.48. An empty Rows list divides by zero.
        double rowHeight = (1 - (spec.Rows.Count - 1) * gap) / spec.Rows.Count;

        for (int r = 0; r < spec.Rows.Count; r++)
        {
            var row = spec.Rows[r];
            // Fixed cells are drawn as if they had weight 3, so they show a plausible size next to
            // weighted cells instead of a width the tile cannot know.
            double[] parts = [.. row.Select(c => c.IsFixed ? 3 : c.Weight)];
            double total = parts.Sum();
            double width = 1 - (row.Count - 1) * gap;
            double x = 0;
            for (int c = 0; c < row.Count; c++)
            {
                // Cells share the width left after the gaps in proportion to their parts; weights
                // 1 and 2 give 0.96 * 1/3 = 0.32 and 0.64, with the second starting at 0.36.
                double cell = width * parts[c] / total;
                blocks.Add(new PreviewBlock(x, r * (rowHeight + gap), cell, rowHeight, r, c));
                // The gap is added after every cell, so the last cell ends at exactly 1 and
                // nothing overshoots the tile.
                x += cell + gap;
            }
        }

        return blocks;
    }

    /// <summary>
    /// Ids with no icon of their own fall back to the generic rows-and-columns icon.
    /// </summary>
    private static string IconName(string id) => id switch
    {
        "s-1" => "StructOneColumn",
        "s-2" => "StructTwoEqual",
        "s-3" => "StructThreeEqual",
        "s-4" => "StructFourEqual",
        "s-1-2" => "StructThirdTwoThirds",
        "s-2-1" => "StructTwoThirdsThird",
        "s-1-3" => "StructQuarterThreeQuarters",
        "s-1-2-1" => "StructQuarterHalfQuarter",
        "s-rows-2" => "StructTwoRows",
        "s-header-2" => "StructHeaderTwoColumns",
        "s-sidebar" => "StructSidebar",
        "s-grid-2x2" => "StructGrid2x2",
        "s-cards-3x2" => "StructCards3x2",
        _ => "RowsColumns",
    };
}

/// <summary>
/// One laid-out cell of a preset preview. Coordinates are fractions (0-1) of the tile's
/// width and height, so the preview scales with the tile.
/// </summary>
public readonly record struct PreviewBlock(double X, double Y, double Width, double Height, int Row, int Column);

/// <summary>
/// The structure picker: a ribbon button (grid preview) that opens a small gallery of
/// layout tiles. This view model turns a chosen tile into a command and remembers the
/// grid-cell hover so the button can show what it will make.
/// </summary>
public sealed partial class StructurePickerViewModel : ObservableObject
{
    private readonly MainViewModel _main;

    public StructurePickerViewModel(MainViewModel main)
    {
        _main = main;
        Tiles =
        [
            .. StructurePresets.All.Select(s => new StructureTile(s, main.InsertStructureCommand)),
        ];
    }

    /// <summary>The gallery's tiles, one per preset.</summary>
    public ObservableCollection<StructureTile> Tiles { get; }

    /// <summary>Columns of the in-place grid preview.</summary>
    public int GridColumns => 6;

    /// <summary>Rows of the in-place grid preview.</summary>
    public int GridRows => 6;

    /// <summary>
    /// What the button shows: the grid cell being hovered as a column and row count,
    /// like a table grid widget, so the button reads as the layout it will make.
    /// </summary>
    public string HoverText => HoverColumns >= 1
        ? HoverRows == 1 ? $"{HoverColumns} column{(HoverColumns == 1 ? "" : "s")}"
        : HoverColumns == 1 ? $"{HoverRows} rows"
        : $"{HoverColumns} columns x {HoverRows} rows"
        : "Rows and columns";

    /// <summary>Where a structure dropped now would go, for the button's tip.</summary>
    public string TargetText => _main.StructureTargetText;

    /// <summary>Whether a structure can be inserted now.</summary>
    public bool IsAvailable => _main.IsStructureAvailable;

    /// <summary>
    /// Re-reads the live bindings. Raised even when the value did not change, because the
    /// target text can change under the same availability.
    /// </summary>
    public void Refresh()
    {
        OnPropertyChanged(nameof(IsAvailable));
        OnPropertyChanged(nameof(TargetText));
    }

    /// <summary>
    /// Both hover values re-raise HoverText, so either axis changing refreshes the button text.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HoverText))]
    private int _hoverColumns;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HoverText))]
    private int _hoverRows;
}
