using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Core.Responsive;

/// <summary>Turns a template into the container tree a slide adopts. Object construction only — placement with a
/// real contract is the caller's next call (the command's, or the test's).</summary>
public static class StructureBuilder
{
    /// <summary>The narrowest a column may be when it is allowed to wrap beside its neighbours.</summary>
    public const double WrapMinWidth = 200;

    /// <summary>The narrowest a column may be on a tablet when a row keeps two columns side by side.</summary>
    public const double TwoUpMinWidth = 320;

    /// <summary>A grid container holding one row per spec row when there is more than one row, otherwise the
    /// row itself.</summary>
    public static ContainerObject Build(StructureSpec spec, StructureOptions? options = null)
    {
        var o = options ?? new StructureOptions();
        // Checked before anything is built, so an empty spec or a row outside 1 to 12 columns
        // never yields a half-made container.
        if (spec.Rows.Count == 0 || spec.Rows.Any(r => r.Count is < 1 or > 12)) throw new ArgumentException("A structure needs 1 to 12 columns per row.", nameof(spec));
        ContainerObject container;
        // A single row is returned bare rather than wrapped in a one-row grid.
        if (spec.Rows.Count == 1)
            container = NewRow(spec.Rows[0], o, spec.Stack, 1);
        else
        {
            // The grid stacks its rows vertically, so its gap is the row gap; each row's own gap
            // is the column gap.
            container = new ContainerObject { Name = "Grid", Role = ContainerRole.Grid, Direction = LayoutDirection.Column, WidthMode = SizeMode.Fill, HeightMode = SizeMode.Hug, Width = 100, Gap = o.RowGap, Padding = Insets.Uniform(0) };
            for (int i = 0; i < spec.Rows.Count; i++)
                container.Children.Add(NewRow(spec.Rows[i], o, spec.Stack, i + 1));
        }
        // Set after either branch so the id lands on whichever container is returned, row or grid.
        container.Preset = spec.Id;   // the template this structure came from
        return container;
    }

    /// <summary>A row with one column per entry, with the stacking overrides of <paramref name="stack"/> applied
    /// from the start.</summary>
    public static ContainerObject NewRow(IReadOnlyList<StructureColumn> columns, StructureOptions o, StackMode stack, int number)
    {
        var row = new ContainerObject
        {
            Name = number > 0 ? $"Row {number}" : "Row",
            Role = ContainerRole.Row,
            Direction = LayoutDirection.Row,
            WidthMode = SizeMode.Fill,
            HeightMode = SizeMode.Hug,
            Width = 100,
            Gap = o.ColumnGap,
            Padding = Insets.Uniform(0),
            AlignItems = AlignItems.Stretch,
            // Three or more columns wrap as two per line; narrower ones have nothing to wrap to.
            WrapMode = columns.Count >= 3 ? WrapMode.Balanced : WrapMode.NoWrap
        };
        // Columns get the wrap minimum only when the row can wrap; a two-column row has no minimum
        // and may shrink freely.
        for (int i = 0; i < columns.Count; i++) row.Children.Add(NewColumn(columns[i], o, i + 1, row.WrapMode != WrapMode.NoWrap));
        // Stacking overrides go on after the columns exist, because the plan also writes MinWidth
        // on each non-fixed column.
        StackModes.ApplyDirect(row, stack);
        return row;
    }

    /// <summary>
    /// A column sized either fixed or as a share of the row; its gap is three quarters of the
    /// column gap but never below 8, e.g. a gap of 8 gives 8, not 6.
    /// </summary>
    public static ContainerObject NewColumn(StructureColumn c, StructureOptions o, int number, bool wrapMinWidth)
    {
        var col = new ContainerObject
        {
            Name = $"Column {number}",
            Role = ContainerRole.Column,
            Direction = LayoutDirection.Column,
            HeightMode = SizeMode.Hug,
            MinHeight = o.ColumnMinHeight,
            Gap = Math.Max(8, o.ColumnGap * 0.75),
            Padding = Insets.Uniform(o.ColumnPadding)
        };
        if (c.IsFixed)
        {
            col.WidthMode = SizeMode.Fixed;
            col.Width = c.FixedWidth;
        }
        else
        {
            // Fill + Grow = the share of free width.
            col.WidthMode = SizeMode.Fill;
            // With Fill, Width 100 means all of the free width, and Grow then splits it by weight.
            col.Width = 100;
            col.Grow = c.Weight;
            if (wrapMinWidth) col.MinWidth = WrapMinWidth;
        }
        // Only fixed columns need this: a Fill column already spans the width once the row stacks.
        if (c.IsFixed) col.Overrides.Mobile.WidthMode = SizeMode.Fill;   // a fixed column stacks back to full width
        return col;
    }

    /// <summary>A copy of the <paramref name="like"/> row with its columns emptied and its name kept.</summary>
    public static ContainerObject NewRowLike(ContainerObject like)
    {
        // The row and its columns get fresh ids; the columns survive as empty shells so the new row
        // keeps their widths and overrides.
        var row = ModelCloner.CloneObject(like);
        foreach (var col in row.Children.OfType<ContainerObject>()) col.Children.Clear();
        row.Name = like.Name;
        return row;
    }
}
