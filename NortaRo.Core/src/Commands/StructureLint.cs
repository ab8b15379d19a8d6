/*
 * Checks containers against the row, column and grid rules and returns readable complaint strings
 * instead of throwing. Check looks at one container by its role. CheckTree runs Check on every
 * container in a subtree and adds the one rule a single container can't show: a column whose
 * parent is not a row.
 */
using NortaRo.Core.Model;

namespace NortaRo.Core.Commands;

public static class StructureLint
{
    /// <summary>The complaints hand-editing may have produced: a grid of non-rows, a row
    /// of non-columns, and so on.</summary>
    public static IReadOnlyList<string> Check(ContainerObject c)
    {
        var problems = new List<string>();
        // Any role other than Row or Grid gives no complaints, so such a container yields an empty
        // list.
        switch (c.Role)
        {
            case ContainerRole.Row:
                if (c.Children.Count == 0) problems.Add($"Row '{c.Name}' has no columns.");
                if (c.Children.Count > 12) problems.Add($"Row '{c.Name}' has more than 12 columns.");
                // Only the container's own Direction is read; breakpoint overrides are not
                // checked.
                if (c.Direction != LayoutDirection.Row)
                    problems.Add($"Row '{c.Name}' is not laid out horizontally on Desktop.");
                foreach (var kid in c.Children)
                    if (kid is not ContainerObject { Role: ContainerRole.Column })
                        problems.Add($"Row '{c.Name}' holds '{kid.Name}', which is not a column.");
                break;
            case ContainerRole.Grid:
                foreach (var kid in c.Children)
                    if (kid is not ContainerObject { Role: ContainerRole.Row })
                        problems.Add($"Grid '{c.Name}' holds '{kid.Name}', which is not a row.");
                break;
        }
        return problems;
    }

    /// <summary>Lint every container in a subtree.</summary>
    public static IReadOnlyList<string> CheckTree(ContainerObject root)
    {
        var problems = new List<string>();
        foreach (var c in root.SelfAndDescendants().OfType<ContainerObject>())
        {
            problems.AddRange(Check(c));
            // Columns are checked from their parent's pass, so a root that is itself a column is
            // never reported.
            foreach (var col in c.Children.OfType<ContainerObject>().Where(k => k.Role == ContainerRole.Column))
                // A column belongs inside a row.
                if (c.Role != ContainerRole.Row)
                    problems.Add($"Column '{col.Name}' is not inside a row.");
        }
        return problems;
    }
}
