using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Fluent;
using NortaRo.App.Tabs;

namespace NortaRo.App.Views;

/// <summary>The Home tab's Editing group: find, replace, select all, spelling and the project
/// check, the tools used across the whole course.</summary>
public static class ProductivityRibbon
{
    public static void Install(Ribbon ribbon)
    {
        if (ribbon.Tabs.FirstOrDefault(t => Equals(t.Header, "Home")) is not { } home) return;
        LazyRibbonTabs.WhenBuilt(home, () =>
        {
            if (home.Groups.Any(g => g.Name == "HomeEditing")) return;
            var group = new RibbonGroupBox { Header = "Editing", Name = "HomeEditing" };
            foreach (var (text, icon, command) in new[]
            {
                ("Find", "Icon.Find", "ShowFindCommand"), ("Replace", "Icon.Replace", "ShowReplaceCommand"),
                ("Select All", "Icon.SelectObjects", "SelectAllObjectsCommand"), ("Spelling", "Icon.Spelling", "CheckSpellingCommand"),
                ("Check Project", "Icon.Check", "CheckAndRepairProjectCommand"),
            })
            {
                var button = new Fluent.Button { Header = text, Icon = RibbonSectionHost.Find(icon), SizeDefinition = "Middle" };
                button.SetBinding(ButtonBase.CommandProperty, new Binding(command));
                group.Items.Add(button);
            }
            home.Groups.Add(group);
        });
    }
}
