using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Fluent;
using NortaRo.App.Tabs;
using NortaRo.Core.Commands;
using NortaRo.Core.Responsive;

namespace NortaRo.App.Views;

/// <summary>Insert > Rows and Columns: the structure presets and containers of a responsive
/// slide, and the row and column actions on the selection.</summary>
public static class StructureRibbon
{
    public static void Install(Ribbon ribbon)
    {
        if (ribbon.Tabs.FirstOrDefault(t => Equals(t.Header, "Insert")) is not { } insert) return;
        LazyRibbonTabs.WhenBuilt(insert, () =>
        {
            var group = new RibbonGroupBox { Header = "Rows and Columns", Name = "InsertStructure" };
            var presets = new DropDownButton { Header = "Rows and Columns" };
            presets.DropDownOpened += (_, _) => (ribbon.DataContext as ViewModels.MainViewModel)?.RefreshStructureState();
            foreach (var spec in StructurePresets.All)
                presets.Items.Add(Item(spec.Name, "InsertStructureCommand", spec.Id));
            var containers = new DropDownButton { Header = "Containers" };
            foreach (var (key, name) in ContainerPresets.All)
                containers.Items.Add(Item(name, "InsertContainerCommand", key));
            var actions = new DropDownButton { Header = "Row and Column" };
            foreach (var action in Enum.GetValues<StructureAction>())
                actions.Items.Add(Item(action.ToString(), "RunStructureActionCommand", action.ToString()));
            group.Items.Add(presets);
            group.Items.Add(containers);
            group.Items.Add(actions);
            insert.Groups.Add(group);
        });
    }

    private static Fluent.MenuItem Item(string header, string command, string parameter)
    {
        var item = new Fluent.MenuItem { Header = header, CommandParameter = parameter };
        item.SetBinding(System.Windows.Controls.MenuItem.CommandProperty, new Binding(command));
        return item;
    }
}
