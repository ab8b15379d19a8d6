using Fluent;

namespace NortaRo.App.Views;

/// <summary>Takes built groups off a ribbon tab, so a rebuilt tab never shows a stale group twice.</summary>
public static class RibbonGroupRelease
{
    /// <summary>Removes every group of <paramref name="tab"/>.</summary>
    public static void Clear(RibbonTabItem tab)
    {
        foreach (var group in tab.Groups.ToList()) Remove(tab, group);
    }

    /// <summary>Removes <paramref name="group"/> from <paramref name="tab"/>; its items stay with it, so a
    /// cached group can be put back later.</summary>
    public static void Remove(RibbonTabItem tab, RibbonGroupBox group) => tab.Groups.Remove(group);
}
