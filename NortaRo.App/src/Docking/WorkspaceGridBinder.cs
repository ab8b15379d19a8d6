using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NortaRo.Layout;

namespace NortaRo.App.Docking;

/// <summary>
/// Connects a co-ordinate grid to a <see cref="WorkspaceLayout"/>: on every layout change each
/// slot's grid column / row is sized from its resolved state (width/height, hidden when vacant or
/// while a slot is focused, a strip when collapsed), and each tagged splitter follows its
/// neighbouring slots' visibility. Splitter drags flow back through <see cref="CaptureSizes"/>.
/// </summary>
public sealed class WorkspaceGridBinder : IDisposable
{
    /// <summary>Width of a collapsed region's strip.</summary>
    public const double CollapsedStripWidth = 30;
    private const double MaxSplitterThickness = 12;

    private sealed record Entry(DefinitionBase Def, string SlotId, bool IsRow);
    private sealed class SplitterEntry(Grid grid, GridSplitter splitter, string[] slots, (Orientation Axis, double Thickness) thickness)
    {
        public Grid Grid { get; } = grid;
        public GridSplitter Splitter { get; } = splitter;
        public string[] Slots { get; } = slots;
        public Orientation Axis { get; } = thickness.Axis;
        public double Thickness { get; } = thickness.Thickness;
    }
    internal sealed record BridgeEntry(Grid Grid, PaneBridgeSplitter Splitter, RowDefinition Upper, RowDefinition Lower, string[] Ends, string[] Between, double Thickness);

    private readonly WorkspaceLayout _layout;
    private readonly List<Grid> _grids = [];
    private readonly List<Entry> _entries = [];
    private readonly List<SplitterEntry> _splitters = [];
    private readonly List<BridgeEntry> _bridges = [];
    private bool _applying;

    private WorkspaceGridBinder(WorkspaceLayout layout)
    {
        _layout = layout;
    }

    /// <summary>
    /// Attaches a binder to <paramref name="layout"/>: reads the rows / columns / tagged splitters
    /// of the given grid(s) in order and applies the current layout immediately.
    /// </summary>
    /// <param name="layout">The workspace layout to bind.</param>
    /// <param name="grids">The grid(s) to bind; each slot tag is resolved against the registry.</param>
    public static WorkspaceGridBinder Attach(WorkspaceLayout layout, params Grid[] grids)
    {
        var binder = new WorkspaceGridBinder(layout);
        foreach (var grid in grids)
        {
            binder.Add(grid);
        }
        // Subscribed only after every grid is read, so the first Apply already sees all entries.
        layout.Changed += binder.OnLayoutChanged;
        binder.Apply();
        return binder;
    }

    /// <summary>
    /// Applies the current layout to the bound grid(s): row / column sizes, minima, hidden slots
    /// and splitter visibility.
    /// </summary>
    public void Apply()
    {
        // Set around the whole pass so layout changes raised while sizing do not start a nested
        // Apply.
        _applying = true;
        try
        {
            foreach (var entry in _entries)
            {
                ApplyEntry(entry);
            }
            foreach (var splitter in _splitters)
            {
                ApplySplitter(splitter);
            }
            foreach (var bridge in _bridges)
            {
                ApplyBridge(bridge);
            }
        }
        finally
        {
            _applying = false;
        }
    }

    /// <summary>
    /// Pulls measured sizes back into the layout (call after a splitter drag or when restoring a
    /// workspace). Skipped while the focus mode shows only the focused slot.
    /// </summary>
    public void CaptureSizes()
    {
        // In focus mode the other slots measure zero, so capturing would lose their sizes.
        if (_layout.IsFocused)
        {
            return;
        }
        var measured = new Dictionary<string, double>();
        foreach (var entry in _entries)
        {
            // Hidden and collapsed slots are left out, so their stored sizes are not overwritten
            // with zero or strip sizes.
            if (!_layout.IsSlotOccupied(entry.SlotId) || _layout.IsSlotCollapsed(entry.SlotId))
            {
                continue;
            }
            var actual = entry.IsRow ? ((RowDefinition)entry.Def).ActualHeight : ((ColumnDefinition)entry.Def).ActualWidth;
            // Zero actual sizes, as before the first layout pass, are dropped rather than stored.
            if (actual > 0)
            {
                measured[entry.SlotId] = actual;
            }
        }
        _layout.ApplyMeasuredSizes(measured);
    }

    public void Dispose()
    {
        _layout.Changed -= OnLayoutChanged;
        foreach (var grid in _grids)
        {
            // A new delegate over the same instance method compares equal to the one added, so
            // this removes it.
            grid.RemoveHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(OnDragCompleted));
        }
    }

    private void Add(Grid grid)
    {
        _grids.Add(grid);
        foreach (var row in grid.RowDefinitions)
        {
            var slotId = DockingProperties.GetSlot(row);
            if (slotId is not null && _layout.Registry.FindSlot(slotId) is not null)
            {
                _entries.Add(new Entry(row, slotId, IsRow: true));
            }
        }
        foreach (var column in grid.ColumnDefinitions)
        {
            var slotId = DockingProperties.GetSlot(column);
            if (slotId is not null && _layout.Registry.FindSlot(slotId) is not null)
            {
                _entries.Add(new Entry(column, slotId, IsRow: false));
            }
        }
        // Keep slot panels inside their own row / column, so the stacked grids can't overpaint
        // each other.
        ClipSlotContent(grid);
        foreach (var splitter in grid.Children.OfType<GridSplitter>())
        {
            // The tag is a comma list of slot ids; blank items are dropped and spaces trimmed.
            var slots = DockingProperties.GetSplitterBetween(splitter) is { } between
                ? between.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                : null;
            if (slots is not null)
            {
                _splitters.Add(new SplitterEntry(grid, splitter, slots, ThicknessOf(grid, splitter)));
                splitter.MouseDoubleClick += (_, e) =>
                {
                    _layout.EvenOut(slots); // split the two neighbouring regions evenly again
                    e.Handled = true;
                };
            }
        }
        // Bridges are added after all rows are registered, because AddBridge resolves its ends
        // from _entries.
        foreach (var bridge in grid.Children.OfType<PaneBridgeSplitter>())
        {
            AddBridge(grid, bridge);
        }
        // Drag completion bubbles up from any Thumb in the grid, including GridSplitters, and
        // captures sizes after every drag.
        grid.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(OnDragCompleted));
    }

    private void AddBridge(Grid grid, PaneBridgeSplitter bridge)
    {
        var between = DockingProperties.GetSplitterBetween(bridge);
        if (between is null)
        {
            return;
        }
        var ends = between.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // Exactly two end slots are required; any other count leaves the bridge unbound and never
        // shown or sized.
        if (ends.Length != 2)
        {
            return;
        }
        // The end rows are looked up among this grid's own entries, so the same slot tag in
        // another bound grid is not matched.
        var upper = _entries.FirstOrDefault(e => e.IsRow && e.SlotId == ends[0] && grid.RowDefinitions.Contains((RowDefinition)e.Def));
        var lower = _entries.FirstOrDefault(e => e.IsRow && e.SlotId == ends[1] && grid.RowDefinitions.Contains((RowDefinition)e.Def));
        if (upper is null || lower is null)
        {
            return;
        }
        var top = grid.RowDefinitions.IndexOf((RowDefinition)upper.Def);
        var bottom = grid.RowDefinitions.IndexOf((RowDefinition)lower.Def);
        // The first end must sit above the second in row order; reversed or identical ends
        // register no bridge.
        if (top >= bottom)
        {
            return;
        }
        var between2 = _entries
            .Where(e => e.IsRow && grid.RowDefinitions.Contains((RowDefinition)e.Def))
            .Where(e =>
            {
                var r = grid.RowDefinitions.IndexOf((RowDefinition)e.Def);
                return r > top && r < bottom;
            })
            .Select(e => e.SlotId)
            .ToArray();
        var entry = new BridgeEntry(grid, bridge, (RowDefinition)upper.Def, (RowDefinition)lower.Def, ends, between2, ThicknessOf(grid, bridge).Thickness);
        _bridges.Add(entry);
        bridge.DragDelta += (_, e) =>
        {
            Drag(entry, e.VerticalChange);
            e.Handled = true;
        };
        // Double-click splits the upper and lower regions evenly again.
        bridge.MouseDoubleClick += (_, e) =>
        {
            _layout.EvenOut(ends);
            e.Handled = true;
        };
    }

    /// <summary>Redistributes the pixels between the upper and lower end rows of a bridge.</summary>
    internal static void Drag(BridgeEntry b, double delta)
    {
        var total = b.Upper.ActualHeight + b.Lower.ActualHeight;
        // Needs both rows measured and star-sized; a hidden (zero-height) or pixel-sized end row
        // makes the drag a no-op.
        if (total <= 0 || !b.Upper.Height.IsStar || !b.Lower.Height.IsStar)
        {
            return;
        }
        var (upper, lower) = PaneBridgeSplitter.Split(b.Upper.ActualHeight, b.Lower.ActualHeight, delta, b.Upper.MinHeight, b.Lower.MinHeight);
        var starTotal = b.Upper.Height.Value + b.Lower.Height.Value;
        // Star weights keep their old sum, only re-split by pixel share: upper 2*, lower 1* at 200
        // + 100 px, dragged 50 px down to 250 + 50, gives 2*250/300 ≈ 1.667* and 0.333*.
        b.Upper.Height = new GridLength(starTotal * upper / total, GridUnitType.Star);
        b.Lower.Height = new GridLength(starTotal * lower / total, GridUnitType.Star);
    }

    /// <summary>
    /// Clips each slot-hosted element (excluding splitters) to its own bounds: a slot panel's
    /// content can be taller / wider than the slot, and, unclipped, it overpaints the
    /// neighbouring slot.
    /// </summary>
    private static void ClipSlotContent(Grid grid)
    {
        // Clipping goes by slot tag alone, without checking the registry, so any tagged column or
        // row counts.
        var dataColumns = grid.ColumnDefinitions
            .Select((c, i) => (c, i))
            .Where(t => DockingProperties.GetSlot(t.c) is not null)
            .Select(t => t.i)
            .ToHashSet();
        var dataRows = grid.RowDefinitions
            .Select((r, i) => (r, i))
            .Where(t => DockingProperties.GetSlot(t.r) is not null)
            .Select(t => t.i)
            .ToHashSet();
        foreach (var child in grid.Children.OfType<FrameworkElement>().Where(c => c is not GridSplitter))
        {
            // A child starting in a tagged row or column is clipped; its span is not considered.
            if (dataColumns.Contains(Grid.GetColumn(child)) || dataRows.Contains(Grid.GetRow(child)))
            {
                child.ClipToBounds = true;
            }
        }
    }

    private static (Orientation Axis, double Thickness) ThicknessOf(Grid grid, FrameworkElement splitter)
    {
        var row = Grid.GetRow(splitter);
        var column = Grid.GetColumn(splitter);
        if (Grid.GetRowSpan(splitter) == 1 && row < grid.RowDefinitions.Count)
        {
            var definition = grid.RowDefinitions[row].Height;
            // Only a single fixed-pixel row or column of at most 12 px counts as the splitter's
            // track; the row is tried first, so a splitter in a cell where both qualify is treated
            // as horizontal.
            if (definition.IsAbsolute && definition.Value is > 0 and <= MaxSplitterThickness)
            {
                return (Orientation.Horizontal, definition.Value);
            }
        }
        if (Grid.GetColumnSpan(splitter) == 1 && column < grid.ColumnDefinitions.Count)
        {
            var definition = grid.ColumnDefinitions[column].Width;
            if (definition.IsAbsolute && definition.Value is > 0 and <= MaxSplitterThickness)
            {
                return (Orientation.Vertical, definition.Value);
            }
        }
        // No qualifying track gives thickness 0, so ApplySplitter collapses that column to zero
        // even when the splitter shows.
        return (Orientation.Vertical, 0);
    }

    private void OnDragCompleted(object sender, DragCompletedEventArgs e)
    {
        CaptureSizes();
    }

    private void OnLayoutChanged(object? sender, LayoutChangedEventArgs e)
    {
        // A floating slot's bounds move don't affect the grid.
        if (_applying || e.Kind == LayoutChangeKind.FloatBounds)
        {
            return;
        }
        Apply();
    }

    private void ApplyEntry(Entry entry)
    {
        // Non-null because Add registers only rows and columns whose slot tag resolves in the
        // registry.
        var descriptor = _layout.Registry.FindSlot(entry.SlotId)!;
        var state = _layout.GetSlot(entry.SlotId);
        // Focus mode hides every bound slot here, the focused one included.
        var show = _layout.IsSlotOccupied(entry.SlotId) && !_layout.IsFocused;
        var collapsed = _layout.IsSlotCollapsed(entry.SlotId);
        var length = !show
            ? new GridLength(0)
            : collapsed
                ? (descriptor is { IsRegion: true, Side: DockSide.Left or DockSide.Right } ? new GridLength(CollapsedStripWidth) : GridLength.Auto)
                : descriptor.IsRegion ? new GridLength(state.Size) : new GridLength(state.Size, GridUnitType.Star);
        // Minima are dropped for hidden and collapsed slots so their zero or strip length is not
        // overridden.
        var min = !show || collapsed ? 0 : descriptor.MinSize;

        if (entry.Def is RowDefinition row)
        {
            row.Height = length;
            row.MinHeight = min;
        }
        else if (entry.Def is ColumnDefinition column)
        {
            column.Width = length;
            column.MinWidth = min;
        }
    }

    private void ApplySplitter(SplitterEntry s)
    {
        // A splitter shows only when every listed slot is registered, occupied and expanded, and
        // never while a slot is focused.
        var show = !_layout.IsFocused && s.Slots.All(id =>
            _layout.Registry.FindSlot(id) is not null && _layout.IsSlotOccupied(id) && !_layout.IsSlotCollapsed(id));
        s.Splitter.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        var length = show ? s.Thickness : 0;
        // The splitter's column or row is resized to its thickness, or to zero when hidden, so a
        // hidden splitter takes no space.
        if (s.Axis == Orientation.Vertical && s.Grid.ColumnDefinitions.Count > Grid.GetColumn(s.Splitter))
        {
            s.Grid.ColumnDefinitions[Grid.GetColumn(s.Splitter)].Width = new GridLength(length);
        }
        if (s.Axis == Orientation.Horizontal && s.Grid.RowDefinitions.Count > Grid.GetRow(s.Splitter))
        {
            s.Grid.RowDefinitions[Grid.GetRow(s.Splitter)].Height = new GridLength(length);
        }
    }

    /// <summary>
    /// Shows a bridge only while both end slots show and every slot in between is hidden; its row
    /// then takes the bridge's thickness, and otherwise collapses to zero unless another visible
    /// splitter keeps it open.
    /// </summary>
    private void ApplyBridge(BridgeEntry b)
    {
        var show = !_layout.IsFocused
            && b.Ends.All(id => _layout.Registry.FindSlot(id) is not null && _layout.IsSlotOccupied(id) && !_layout.IsSlotCollapsed(id))
            && b.Between.Length != 0
            && !b.Between.Any(id => _layout.Registry.FindSlot(id) is not null && _layout.IsSlotOccupied(id) && !_layout.IsSlotCollapsed(id));
        b.Splitter.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        var row = Grid.GetRow(b.Splitter);
        if (row >= b.Grid.RowDefinitions.Count || b.Thickness <= 0)
        {
            return;
        }
        // Between slots' own splitters already thicken their rows; a bridge must not hide a
        // visible one's row.
        var betweenRowLive = _splitters.Any(s => s.Grid == b.Grid && s.Axis == Orientation.Horizontal
            && Grid.GetRow(s.Splitter) == row && s.Splitter.Visibility == Visibility.Visible);
        // When the bridge is hidden but another visible splitter shares its row, the row is left
        // as ApplySplitter sized it, because Apply runs splitters before bridges.
        if (show || !betweenRowLive)
        {
            // Only the show branch reaches here with betweenRowLive true, so this is the bridge
            // thickness when shown and zero when hidden with no live splitter sharing the row.
            b.Grid.RowDefinitions[row].Height = new GridLength(show || betweenRowLive ? b.Thickness : 0);
        }
    }
}
