using Fluent;
using NortaRo.App.ViewModels.Properties;

namespace NortaRo.App.Views;

/// <summary>The Object tab of a 360° image: its panorama settings, then its hotspots, each a
/// group of compact rows with the 3D editor button first.</summary>
public static class PanoramaRibbon
{
    /// <summary>Builds the groups when the selection is a panorama; false for anything else.</summary>
    public static bool TryBuild(RibbonTabItem tab, PropertiesViewModel p)
    {
        var panorama = p.Sections.FirstOrDefault(s => s.Key == "panorama");
        if (panorama is null) return false;
        var more = ObjectTabCuration.MoreSections.Select(m => m.Item1).ToHashSet();
        foreach (var s in new[] { panorama }.Concat(p.Sections.Where(s => s != panorama && ObjectTabCuration.IncludeSection(s) && !more.Contains(s.Key))))
        {
            var group = new RibbonGroupBox { Header = s.Header, Icon = RibbonSectionHost.Find(s.Icon) };
            var editors = s.Editors.Where(e => ObjectTabCuration.IncludeEditor(s, e)).ToList();
            // Action editors (the 3D editor) go first as plain buttons.
            foreach (var e in editors.OfType<ActionEditor>()) RibbonSectionHost.AddEditor(group, e, s.Icon);
            foreach (var e in editors.Where(e => e is not ActionEditor)) RibbonRows.Add(group, e, s.Icon);
            RibbonRows.Align(group);
            if (group.Items.Count > 0) tab.Groups.Add(group);
        }
        return true;
    }
}
