using System.Linq;
using Fluent;

namespace NortaRo.App.Views;

/// <summary>
/// Keeps the ribbon's tabs grouped with the contextual group they belong to. Showing or
/// hiding the styles tools appends its tabs to the end of the tab collection, which
/// re-sorts the groups and leaves a visible group's tab on the far side of a hidden
/// group's tab; snapping the tabs back preserves the selected tab across the change.
/// </summary>
public static class RibbonContextualOrder
{
    /// <summary>
    /// Reorders the tabs so each contextual group's tabs follow the plain tabs and then
    /// come in the groups' own order. The collection change briefly selects another tab,
    /// so the selection is remembered and put back once the tabs are in place.
    /// </summary>
    public static void Normalize(Fluent.Ribbon ribbon)
    {
        var current = ribbon.Tabs.ToList();
        // Plain tabs keep their relative order. Contextual tabs are grouped and ordered by their
        // group's position in ContextualGroups, and a group missing from that list gets index -1,
        // so it sorts first among them.
        var ordered = current.Where(t => t.Group is null)
            .Concat(current.Where(t => t.Group is not null)
                .GroupBy(t => t.Group)
                .OrderBy(g => ribbon.ContextualGroups.IndexOf(g.Key))
                .SelectMany(g => g))
            .ToList();

        // Leaving an unchanged order alone avoids collection churn and a needless selection
        // change.
        if (ordered.SequenceEqual(current))
        {
            return;
        }

        var selected = ribbon.SelectedTabItem;
        for (var i = 0; i < ordered.Count; i++)
        {
            // Positions before i are already final, so the tab sits at i or later. Moving it to i
            // keeps that true for the next step.
            var from = ribbon.Tabs.IndexOf(ordered[i]);
            if (from != i)
            {
                ribbon.Tabs.RemoveAt(from);
                ribbon.Tabs.Insert(i, ordered[i]);
            }
        }

        if (selected is not null)
        {
            ribbon.SelectedTabItem = selected;
        }
    }
}
