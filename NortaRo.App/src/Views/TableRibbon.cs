using System.ComponentModel;
using System.Windows;
using Fluent;
using NortaRo.App.ViewModels;

namespace NortaRo.App.Views;

/// <summary>The contextual Table tab: rows and columns, merge and split, cell sizes and
/// selection of the selected table, shown while a table is selected.</summary>
public static class TableRibbon
{
    public static void Install(Ribbon ribbon, RibbonContextualTabGroup group)
    {
        var tab = new RibbonTabItem { Header = "Table", KeyTip = "JT", Group = group, Visibility = Visibility.Collapsed };
        tab.Groups.Add(Group("Rows & Columns",
            ("Insert Above", "TableRowsCommand", "above"), ("Insert Below", "TableRowsCommand", "below"),
            ("Insert Left", "TableColumnsCommand", "left"), ("Insert Right", "TableColumnsCommand", "right"),
            ("Delete Rows", "TableRowsCommand", "delete"), ("Delete Columns", "TableColumnsCommand", "delete"),
            ("Delete Table", "DeleteTableCommand", null)));
        tab.Groups.Add(Group("Merge", ("Merge Cells", "MergeCellsCommand", null), ("Split Cells", "SplitCellsCommand", null)));
        tab.Groups.Add(Group("Cell Size", ("Distribute Rows", "TableDistributeCommand", "rows"), ("Distribute Columns", "TableDistributeCommand", "columns")));
        tab.Groups.Add(Group("Select", ("Select Table", "TableSelectCommand", "table"), ("Select Row", "TableSelectCommand", "row"), ("Select Column", "TableSelectCommand", "column")));
        tab.Groups.Add(Group("Table Styles", ("Blue", "ApplyTableStyleCommand", "blue"), ("Dark", "ApplyTableStyleCommand", "black"), ("Green", "ApplyTableStyleCommand", "green"),
            ("Shading", "TableShadingCommand", "@accent1"), ("No Shading", "TableShadingCommand", "")));
        tab.Groups.Add(Group("Borders", ("All Borders", "TableBordersCommand", "All"), ("No Border", "TableBordersCommand", "None"), ("Outside Borders", "TableBordersCommand", "Outside"),
            ("Inside Borders", "TableBordersCommand", "Inside"), ("Pen Color", "SetTableBorderColorCommand", "@text"), ("Pen Weight 2 pt", "SetTableBorderWeightCommand", "2")));
        tab.Groups.Add(Group("Alignment", ("Align Left", "TableAlignCommand", "left"), ("Center", "TableAlignCommand", "center"), ("Align Right", "TableAlignCommand", "right"),
            ("Align Top", "TableAlignCommand", "top"), ("Center Vertically", "TableAlignCommand", "middle"), ("Align Bottom", "TableAlignCommand", "bottom"),
            ("Text Direction", "TableTextDirectionCommand", "Rotate90"), ("Narrow Margins", "TableMarginsCommand", "Narrow"), ("Normal Margins", "TableMarginsCommand", "Normal"),
            ("Custom Margins...", "TableCustomMarginsCommand", null)));
        var pens = new RibbonGroupBox { Header = "Draw Borders" };
        foreach (var (text, mode) in new[] { ("Draw Table", nameof(MainViewModel.TableDrawMode)), ("Eraser", nameof(MainViewModel.TableEraseMode)) })
        {
            var toggle = new Fluent.ToggleButton { Header = text, SizeDefinition = "Middle" };
            toggle.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty,
                new System.Windows.Data.Binding(mode) { Mode = System.Windows.Data.BindingMode.TwoWay });
            pens.Items.Add(toggle);
        }
        tab.Groups.Add(pens);
        ribbon.Tabs.Add(tab);

        // The view model re-reads the table state on every table selection change; the tab shows
        // while its table target holds a table.
        MainViewModel? watched = null;
        void Update(object? s, PropertyChangedEventArgs e)
        {
            if (e.PropertyName is nameof(MainViewModel.CanMergeCells) or nameof(MainViewModel.HasSelection) or nameof(MainViewModel.Document))
                tab.Visibility = watched?.TableTarget?.Table is not null ? Visibility.Visible : Visibility.Collapsed;
        }
        void Watch()
        {
            if (watched is not null) watched.PropertyChanged -= Update;
            watched = ribbon.DataContext as MainViewModel;
            if (watched is not null) watched.PropertyChanged += Update;
        }
        ribbon.DataContextChanged += (_, _) => Watch();
        Watch();
    }

    private static RibbonGroupBox Group(string header, params (string Text, string Command, string? Parameter)[] buttons)
    {
        var box = new RibbonGroupBox { Header = header };
        foreach (var (text, command, parameter) in buttons)
        {
            var button = new Fluent.Button { Header = text, CommandParameter = parameter, SizeDefinition = "Middle" };
            button.SetBinding(System.Windows.Controls.Primitives.ButtonBase.CommandProperty, new System.Windows.Data.Binding(command));
            box.Items.Add(button);
        }
        return box;
    }
}
