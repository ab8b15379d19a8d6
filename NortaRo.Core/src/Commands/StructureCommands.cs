using NortaRo.Core.Model;
using NortaRo.Core.Responsive;

namespace NortaRo.Core.Commands;

/// <summary>
/// Outcome of a structure edit: whether it happened, the object to select afterwards, and an
/// optional message for the author.
/// </summary>
public sealed record StructureResult(bool Done, SlideObject? Select, string? Message = null);

/// <summary>Editing for the row/column structure. Everything here is undoable through
/// the ordinary model commands, so undo, redo and the journal need no knowledge of
/// containers.</summary>
public static class StructureCommands
{
    /// <summary>
    /// Insert a built structure at <paramref name="target"/>. In a flow container it is
    /// inserted at the target's index; an empty absolute container is switched to
    /// vertical flow first; anywhere else it spans the full width of its parent.
    /// </summary>
    public static IModelCommand InsertStructure(StructureTarget target, StructureSpec spec,
        StructureOptions options, out ContainerObject created,
        IEnumerable<SlideObject>? existingObjects = null)
    {
        created = StructureBuilder.Build(spec, options);
        // Names are unique among siblings, so every row and grid in the new structure is
        // numbered against what already exists, including its own other containers.
        var used = (existingObjects ?? target.Parent.SelfAndDescendants()).Select(o => o.Name)
            .ToHashSet(StringComparer.Ordinal);
        foreach (var container in created.SelfAndDescendants().OfType<ContainerObject>()
                     .Where(c => c.Role is ContainerRole.Row or ContainerRole.Grid))
        {
            // Each name is added to the set as soon as it is taken, so two new rows in one
            // structure get "Row 1" and "Row 2" rather than both "Row 1".
            container.Name = Numbered(container.Role.ToString(), used);
            used.Add(container.Name);
        }

        // Only the parent's mode and contents decide the placement; the target's index is used by
        // the flow and standalone branches, while the empty-container branch appends.
        var parent = target.Parent;
        var description = "Insert " + spec.Name;

        // In a flow container the structure simply takes the target's slot.
        if (parent.Mode == ContainerMode.Flow)
            return new InsertItemCommand<SlideObject>(parent.Children, created, target.Index, description);

        // An empty absolute container that is not a group is taken to vertical flow, with
        // a gap of at least the row gap, before the structure goes in.
        if (parent.Children.Count == 0 && !parent.IsGroup)
            return new CompositeCommand(description,
            [
                SetPropertyCommand.Create(parent, nameof(ContainerObject.Mode), ContainerMode.Flow, null),
                SetPropertyCommand.Create(parent, nameof(ContainerObject.Direction), LayoutDirection.Column, null),
                SetPropertyCommand.Create(parent, nameof(ContainerObject.Gap),
                    Math.Max(parent.Gap, options?.RowGap ?? 16), null),
                new InsertItemCommand<SlideObject>(parent.Children, created, -1, description)
            ]);

        // Otherwise the structure stands on its own, placed at the origin and spanning
        // the full width of its parent.
        created.X = 0;
        // Set before the insert command is built, so the structure already carries its full-width
        // placement when it enters the parent.
        created.Y = 0;
        created.WidthMode = SizeMode.Percent;
        created.Width = 100;
        return new InsertItemCommand<SlideObject>(parent.Children, created, target.Index, description);
    }

    /// <summary>Add a column to a row at the given position.</summary>
    /// <param name="options">Options for a fresh column; defaults when null.</param>
    /// <param name="row">The row to extend.</param>
    /// <param name="index">Where in the row to insert; negative appends at the end.</param>
    public static IModelCommand AddColumn(ContainerObject row, int index, StructureOptions options, out ContainerObject column)
    {
        // A flow row of containers passes even when its role is not Row, so hand-built rows can be
        // extended too.
        RequireRow(row);
        // Twelve is the ceiling; the same limit is enforced by Duplicate and reported by the lint.
        if (row.Children.Count >= 12)
            throw new InvalidOperationException("A row holds at most 12 columns.");

        // The new column takes the average weight of the filling columns, so it gets an
        // even share of the row.
        var fill = row.Children.Where(c => c.WidthMode == SizeMode.Fill).Select(c => Math.Max(c.Grow, 1)).ToList();
        // Weights below 1 count as 1 and the mean is rounded, so fill weights {1,2,2} average 1.67
        // and give the new column weight 2; a row with no filling columns gives weight 1.
        double weight = fill.Count == 0 ? 1 : Math.Max(1, Math.Round(fill.Average()));
        // 0% explicitly, so the column takes its weighted share.
        column = StructureBuilder.NewColumn(
            new StructureColumn(weight, 0), options ?? new StructureOptions(), row.Children.Count + 1,
            row.WrapMode != WrapMode.NoWrap);
        // The new column takes the look of the ones beside it, layout included.
        if (row.Children.OfType<ContainerObject>().FirstOrDefault() is { } sibling)
        {
            column.Padding = sibling.Padding;
            column.Gap = sibling.Gap;
            column.MinHeight = sibling.MinHeight;
            // Minimum widths are copied only from a sibling with a fixed or percent width, since a
            // filling sibling's minimum says nothing useful about a share.
            if (sibling.WidthMode != SizeMode.Fill)
            {
                column.MinWidth = sibling.MinWidth;
                column.Overrides.Tablet.MinWidth = sibling.Overrides.Tablet.MinWidth;
                column.Overrides.Mobile.MinWidth = sibling.Overrides.Mobile.MinWidth;
            }
        }
        // Made unique against this row only, appending " 2", " 3" and so on when the base name is
        // already taken.
        column.Name = UniqueName(column.Name, row.Children);
        // Any index outside 0..Count, including negatives, becomes -1, which appends at the end.
        return new InsertItemCommand<SlideObject>(row.Children, column, index < 0 || index > row.Children.Count ? -1 : index, "Add Column");
    }

    /// <summary>
    /// Add a column next to <paramref name="column"/>, to its right or its left, in the
    /// row that holds it.
    /// </summary>
    public static IModelCommand AddColumnNextTo(Slide slide, ContainerObject column, bool right,
        StructureOptions options, out ContainerObject created)
    {
        var location = ObjectLocation.Find(slide, column) ?? throw new ArgumentException("Column is not on the slide.", nameof(column));
        if (location.Parent is not { } row || !StructureQueries.IsRow(row))
            throw new InvalidOperationException("The object is not a column of a row.");
        // Index plus one inserts after the column; the plain index inserts before it, pushing it
        // right.
        return AddColumn(row, location.Index + (right ? 1 : 0), options, out created);
    }

    /// <summary>
    /// Add a row next to <paramref name="row"/>, above or below, as a peer in the
    /// container the row already sits in.
    /// </summary>
    public static IModelCommand AddRowNextTo(Slide slide, ContainerObject row, bool below, out ContainerObject created)
    {
        RequireRow(row);
        var location = ObjectLocation.Find(slide, row) ?? throw new ArgumentException("Row is not on the slide.", nameof(row));
        // Rows stack only inside a flow container.
        if (location.Parent is not { } parent || parent.Mode != ContainerMode.Flow)
            throw new InvalidOperationException("A row can only be added inside a flow container.");

        // The new row takes the same shape as the one it is added beside; its name is
        // numbered against every object on the slide.
        created = StructureBuilder.NewRowLike(row);
        // Numbered against the whole slide, not just siblings, so a new row never repeats any
        // existing object's name.
        created.Name = Numbered("Row", slide.AllObjects().Select(o => o.Name).ToHashSet(StringComparer.Ordinal));
        return new InsertItemCommand<SlideObject>(location.Owner, created, location.Index + (below ? 1 : 0),
            below ? "Add Row Below" : "Add Row Above");
    }

    /// <summary>
    /// Delete a column, cascading to the row when it was the last one. A row without a
    /// column is invalid, so removing the final column removes the row under it.
    /// </summary>
    public static IModelCommand RemoveColumn(Slide slide, ContainerObject column)
    {
        var location = ObjectLocation.Find(slide, column) ?? throw new ArgumentException("Column is not on the slide.", nameof(column));
        // Only a true row with a single child cascades; a lone child of any other parent is
        // removed on its own.
        if (location.Parent is { } row && StructureQueries.IsRow(row) && row.Children.Count == 1)
            return RemoveRow(slide, row);
        return new RemoveItemCommand<SlideObject>(location.Owner, column, "Delete Column");
    }

    /// <summary>
    /// Delete a row, cascading to the grid when it was the last one. A grid wrapping a
    /// lone row adds nothing, so the grid goes too.
    /// </summary>
    public static IModelCommand RemoveRow(Slide slide, ContainerObject row)
    {
        var location = ObjectLocation.Find(slide, row) ?? throw new ArgumentException("Row is not on the slide.", nameof(row));
        // The whole grid is deleted through the ordinary delete command instead of leaving an
        // empty grid behind.
        if (location.Parent is { } grid && grid.Role == ContainerRole.Grid && grid.Children.Count == 1)
            return ModelCommands.DeleteObject(slide, grid);
        return new RemoveItemCommand<SlideObject>(location.Owner, row, "Delete Row");
    }

    /// <summary>Move an object by one slot in the direction of <paramref name="delta"/> within its parent; ends and empty movement are no-ops.</summary>
    public static IModelCommand? Move(Slide slide, ContainerObject item, int delta)
    {
        var location = ObjectLocation.Find(slide, item) ?? throw new ArgumentException("Object is not on the slide.", nameof(item));
        // Only the sign of delta counts, so a delta of 5 still moves one slot.
        int index = location.Index + Math.Sign(delta);
        // Returning null rather than a no-op command tells the caller there is nothing to record
        // for undo.
        if (delta == 0 || index < 0 || index >= location.Owner.Count) return null;
        return new MoveItemCommand<SlideObject>(location.Owner, item, index,
            item.Role == ContainerRole.Row ? "Move Row" : "Move Column");
    }

    /// <summary>
    /// Duplicate a row or column beside the original; a column is refused when its row
    /// already holds twelve columns.
    /// </summary>
    public static IModelCommand Duplicate(Slide slide, ContainerObject item, out SlideObject copy)
    {
        // The location may be null; then the twelve-column check is skipped and only the duplicate
        // command can refuse.
        var location = ObjectLocation.Find(slide, item);
        if (item.Role == ContainerRole.Column)
        {
            var row = location?.Parent;
            if (row is not null && row.Children.Count >= 12)
                throw new InvalidOperationException("A row holds at most 12 columns.");
        }
        // Duplicated without an offset, so the copy stays next to its original.
        return ModelCommands.DuplicateObject(slide, item, out copy, 0, 0);
    }

    /// <summary>
    /// Set explicit per-column ratios at one breakpoint, relative to one another: weights
    /// {2,1,1}, {4,2,2} and {6,3,3} all give the same 50/25/25 split. <c>Desktop</c> sets
    /// the columns' own values; other breakpoints write overrides. Every child is set to
    /// fill width.
    /// </summary>
    public static IModelCommand SetRatios(ContainerObject row, Breakpoint breakpoint, IReadOnlyList<double> weights,
        string description = "Resize Columns")
    {
        RequireRow(row);
        if (weights.Count != row.Children.Count)
            throw new ArgumentException("One weight per column is required.", nameof(weights));
        // The floor of 1 means no column can be sized to zero by a ratio.
        if (weights.Any(w => w < 1)) throw new ArgumentException("Weights are at least 1.", nameof(weights));

        // Children are captured now, so undo and redo act on these same columns even if the row's
        // list changes later.
        var children = row.Children.ToArray();
        var after = new RatioState(weights.Select(w => (double?)w).ToArray(),
            weights.Select(_ => (SizeMode?)SizeMode.Fill).ToArray());
        return new SetPropertyCommand<RatioState>(row, "ColumnRatios:" + breakpoint,
            () => new RatioState(children.Select(k => breakpoint == Breakpoint.Desktop ? k.Grow : k.Overrides.For(breakpoint).Grow).ToArray(),
                                 children.Select(k => breakpoint == Breakpoint.Desktop ? k.WidthMode : k.Overrides.For(breakpoint).WidthMode).ToArray()),
            s =>
            {
                for (int i = 0; i < children.Length; i++)
                {
                    if (breakpoint == Breakpoint.Desktop)
                    {
                        // Desktop values are non-nullable, so a null recorded before falls back to
                        // 0 grow and Fill mode.
                        children[i].Grow = s.Grow[i].GetValueOrDefault();
                        children[i].WidthMode = s.Mode[i].GetValueOrDefault(SizeMode.Fill);
                    }
                    else
                    {
                        var slot = children[i].Overrides.For(breakpoint);
                        // Override slots keep nulls, so undo restores an absent override as absent
                        // instead of writing a concrete value.
                        slot.Grow = s.Grow[i];
                        slot.WidthMode = s.Mode[i];
                    }
                }
            },
            after,
            description);
    }

    /// <summary>Apply a named ratio, resolved against the number of columns. Throws when
    /// the ratio does not fit the row's column count.</summary>
    public static IModelCommand SetRatioPreset(ContainerObject row, Breakpoint breakpoint, string ratioId)
    {
        RequireRow(row);
        // Weights returns null when the named ratio has no form for this column count, such as a
        // three-way split on a two-column row.
        if (ColumnRatios.Weights(ratioId, row.Children.Count) is not { } weights)
            throw new ArgumentException($"Ratio '{ratioId}' does not fit {row.Children.Count} columns.", nameof(ratioId));
        return SetRatios(row, breakpoint, weights.Select(x => (double)x).ToArray(), "Column Ratio");
    }

    /// <summary>
    /// Grow and mode are snapshotted together so a single undo step restores both for every column.
    /// </summary>
    private sealed record RatioState(double?[] Grow, SizeMode?[] Mode);

    /// <summary>
    /// Stack a row or a grid of rows, row by row, as described on <see cref="StackModes"/>.
    /// Every change is an ordinary set-property command, and only the values that
    /// actually change are written.
    /// </summary>
    /// <param name="target">The row, or the grid of rows.</param>
    /// <param name="mode">The mode to move to; <see cref="StackMode.Reset"/> restores the defaults.</param>
    public static IModelCommand SetStackMode(ContainerObject target, StackMode mode)
    {
        var rows = StackModes.RowsOf(target).ToList();
        // An empty list means the target is neither a row nor a grid of rows.
        if (rows.Count == 0) throw new InvalidOperationException("Stacking applies to a row or a grid of rows.");

        var changes = new List<IModelCommand>();
        foreach (var row in rows)
            foreach (var (child, breakpoint, name, value) in StackModes.Plan(row, mode))
            {
                // Skip values the breakpoint's slot already carries.
                var property = OverridableProperties.Get(name);
                // The comparison reads only the breakpoint's own override slot; equal values are
                // skipped so the composite holds no empty steps.
                if (Equals(property.GetOverride(child.Overrides.For(breakpoint)), value)) continue;
                changes.Add(CascadeCommands.Set(child, breakpoint, name, value));
            }
        // The composite may hold no commands when every planned value is already in place.
        return new CompositeCommand("Stack on " + StackModes.Label(mode), changes);
    }

    /// <summary>Set a container's role.</summary>
    public static IModelCommand SetRole(ContainerObject c, ContainerRole role)
        => SetPropertyCommand.Create(c, nameof(ContainerObject.Role), role, "Set Container Role");

    private static void RequireRow(ContainerObject row)
    {
        // A container counts as a row either by role or by shape: horizontal flow whose children
        // are all containers.
        if (row.Role != ContainerRole.Row
            && (row.Mode != ContainerMode.Flow || row.Direction != LayoutDirection.Row || !row.Children.All(c => c is ContainerObject)))
            throw new InvalidOperationException("The container is not a row.");
    }

    /// <summary>The first "Word 1", "Word 2", ... no object already uses.</summary>
    private static string Numbered(string word, HashSet<string> used)
    {
        // Numbering starts at 1, unlike UniqueName, which keeps the bare name first and then
        // starts at 2.
        int n = 1;
        while (used.Contains($"{word} {n}")) n++;
        return $"{word} {n}";
    }

    private static string UniqueName(string baseName, IEnumerable<SlideObject> existing)
    {
        var taken = existing.Select(o => o.Name).ToHashSet(StringComparer.Ordinal);
        // The bare base name is kept when free, so the first column needs no suffix.
        if (!taken.Contains(baseName)) return baseName;
        int n = 2;
        while (taken.Contains($"{baseName} {n}")) n++;
        return $"{baseName} {n}";
    }
}
