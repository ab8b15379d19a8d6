/*
 * Lays out the accessibility tab as a dock panel: a top toolbar holds Check and fix command
 * buttons plus a bound summary line, and a list view fills the rest of the space with the view
 * model's issues in five columns. The panel's DataContext is that view model, so the summary and
 * the two-way selection binding resolve against it. Install creates the view model, stores it on
 * the main view model, adds the tab and runs a check each time the tab is selected.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using NortaRo.App.ViewModels;
using NortaRo.App.Views.Common;
using NortaRo.Core.Accessibility;

namespace NortaRo.App.Views;

/// <summary>Hosts the accessibility tab; the check and fix surface.</summary>
public sealed class AccessibilityPanel : DockPanel
{
    /// <summary>Checker toolbar over a findings list.</summary>
    public AccessibilityPanel(AccessibilityViewModel vm)
    {
        DataContext = vm;

        // ---- toolbar ----
        var summary = new TextBlock { TextWrapping = TextWrapping.Wrap };
        summary.SetBinding(TextBlock.TextProperty, new Binding("Summary"));
        summary.SetResourceReference(TextBlock.ForegroundProperty, "TextSecondaryBrush");
        var toolbar = PanelToolbar.Create(
            PanelToolbar.Group(Btn("Check", vm.CheckCommand),
                Btn("Fix selected", vm.FixSelectedCommand),
                Btn("Fix all", vm.FixAllCommand)),
            summary);
        AutomationProperties.SetAutomationId(toolbar, "AccessibilityToolbar");
        // Docking the toolbar at the top leaves the list, added last, to fill the remaining space.
        DockPanel.SetDock(toolbar, Dock.Top);
        Children.Add(toolbar);

        // ---- results ----
        var list = new ListView { ItemsSource = vm.Issues };
        var grid = new GridView();
        grid.Columns.Add(new GridViewColumn { Header = "Severity", Width = 70, DisplayMemberBinding = new Binding("Severity") });
        grid.Columns.Add(new GridViewColumn { Header = "Rule", Width = 150, DisplayMemberBinding = new Binding("RuleName") });
        grid.Columns.Add(new GridViewColumn { Header = "Problem", Width = 520, DisplayMemberBinding = new Binding("Message") });
        grid.Columns.Add(new GridViewColumn { Header = "Where", Width = 260, DisplayMemberBinding = new Binding("Location") });
        // For an issue whose Fix is null, this path yields an empty cell.
        grid.Columns.Add(new GridViewColumn { Header = "Fix", Width = 240, DisplayMemberBinding = new Binding("Fix.Description") });
        list.View = grid;
        // Two-way binding lets a row click set vm.Selected, which the fix-selected command and the
        // Enter handler then read.
        list.SetBinding(Selector.SelectedItemProperty, new Binding("Selected") { Mode = BindingMode.TwoWay });
        AutomationProperties.SetName(list, "Accessibility findings");
        list.MouseDoubleClick += (_, _) =>
        {
            if (vm.Selected is A11yIssue i) vm.Selected = i;
        };
        list.KeyDown += (_, e) =>
        {
            // Enter applies a fix only when the selected issue has one; marking the event handled
            // stops further key handling.
            if (e.Key == Key.Enter && vm.Selected?.Fix is not null) { vm.FixSelected(); e.Handled = true; }
        };
        Children.Add(list);
    }

    private static Button Btn(string text, ICommand cmd)
        => new() { Content = text, Command = cmd, Padding = new Thickness(10, 2, 10, 2) };

    /// <summary>Wires the accessibility tab into the document tab control.</summary>
    public static void Install(TabControl tabs, MainViewModel main)
    {
        var vm = new AccessibilityViewModel(main);
        // The view model is stored on the main model before the panel exists, so the main model
        // can reach it through that property.
        main.Accessibility = vm;
        var tab = new TabItem { Header = NortaRo.App.Docking.TabHeaders.Create("Icon.Accessibility", "Accessibility"), Content = new AccessibilityPanel(vm) };
        NortaRo.App.Docking.DockingProperties.SetPanelId(tab, "accessibility");
        tabs.Items.Add(tab);
        // SelectionChanged also bubbles up from selectors inside tab content, such as this list.
        // The OriginalSource check limits the check to real switches to this tab.
        tabs.SelectionChanged += (_, e) =>
        {
            if (ReferenceEquals(tabs.SelectedItem, tab) && ReferenceEquals(e.OriginalSource, tabs)) vm.Check();
        };
    }
}
