using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using NortaRo.App.Services;
using NortaRo.App.ViewModels;

namespace NortaRo.App.Views;

/// <summary>The Translation panel: the project's languages, the text table with source and
/// translation side by side, and export, import and overflow checks.</summary>
public sealed class TranslationPanel : DockPanel
{
    public TranslationPanel(TranslationViewModel vm)
    {
        DataContext = vm;
        var language = new ComboBox { MinWidth = 140, Margin = new Thickness(0, 0, 6, 0) };
        language.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(TranslationViewModel.Languages)));
        language.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(TranslationViewModel.SelectedLanguage)) { Mode = BindingMode.TwoWay });
        var filter = new ComboBox { MinWidth = 110, Margin = new Thickness(0, 0, 6, 0) };
        filter.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(TranslationViewModel.Filters)));
        filter.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(TranslationViewModel.Filter)) { Mode = BindingMode.TwoWay });
        var search = new TextBox { MinWidth = 140, Margin = new Thickness(0, 0, 6, 0) };
        search.SetBinding(TextBox.TextProperty, new Binding(nameof(TranslationViewModel.Search)) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        System.Windows.Automation.AutomationProperties.SetName(search, "Search translations");

        var toolbar = new WrapPanel { Margin = new Thickness(4) };
        toolbar.Children.Add(language);
        foreach (var (text, command) in new (string, System.Windows.Input.ICommand)[]
        {
            ("Add Language...", vm.AddLanguageCommand), ("Remove", vm.RemoveLanguageCommand), ("Media...", vm.LanguageMediaCommand),
            ("Accept Outdated", vm.AcceptOutdatedCommand), ("Fill Identical", vm.FillIdenticalCommand),
            ("Export All...", vm.ExportAllCommand), ("Export Needs Work...", vm.ExportNeedsWorkCommand), ("Import...", vm.ImportCommand),
            ("Check Overflow", vm.CheckOverflowCommand),
        })
            toolbar.Children.Add(new Button { Content = text, Command = command, Margin = new Thickness(0, 0, 4, 0), Padding = new Thickness(6, 1, 6, 1) });
        toolbar.Children.Add(filter);
        toolbar.Children.Add(search);
        SetDock(toolbar, Dock.Top);

        var summary = new TextBlock { Margin = new Thickness(6, 0, 6, 4) };
        summary.SetBinding(TextBlock.TextProperty, new Binding(nameof(TranslationViewModel.Summary)));
        SetDock(summary, Dock.Top);

        var overflow = new ListBox { MaxHeight = 120 };
        overflow.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(TranslationViewModel.OverflowItems)));
        overflow.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(TranslationViewModel.SelectedOverflow)) { Mode = BindingMode.TwoWay });
        overflow.SetBinding(VisibilityProperty, new Binding(nameof(TranslationViewModel.HasOverflowReport)) { Converter = new BooleanToVisibilityConverter() });
        SetDock(overflow, Dock.Bottom);

        var grid = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false, HeadersVisibility = DataGridHeadersVisibility.Column };
        grid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(TranslationViewModel.Rows)));
        grid.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(TranslationViewModel.SelectedRow)) { Mode = BindingMode.TwoWay });
        grid.Columns.Add(new DataGridTextColumn { Header = "Where", Binding = new Binding(nameof(TranslationRowViewModel.Context)), IsReadOnly = true, Width = 160 });
        grid.Columns.Add(new DataGridTextColumn { Header = "Source", Binding = new Binding(nameof(TranslationRowViewModel.Source)), IsReadOnly = true, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
        grid.Columns.Add(new DataGridTextColumn { Header = "Translation", Binding = new Binding(nameof(TranslationRowViewModel.Target)) { Mode = BindingMode.TwoWay }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
        grid.Columns.Add(new DataGridTextColumn { Header = "Status", Binding = new Binding(nameof(TranslationRowViewModel.StatusText)), IsReadOnly = true, Width = 110 });

        Children.Add(toolbar);
        Children.Add(summary);
        Children.Add(overflow);
        Children.Add(grid);
    }

    /// <summary>Installs the Translation tab into the document tab control; the table follows the
    /// document while the tab is selected.</summary>
    public static void Install(TabControl tabs, MainViewModel main)
    {
        var vm = new TranslationViewModel(main, new DialogService());
        main.Translation = vm;
        var tab = new TabItem { Header = Docking.TabHeaders.Create("Icon.Translation", "Translation"), Content = new TranslationPanel(vm) };
        Docking.DockingProperties.SetPanelId(tab, "translation");
        tabs.Items.Add(tab);
        tabs.SelectionChanged += (_, e) =>
        {
            if (!ReferenceEquals(e.OriginalSource, tabs)) return;
            vm.IsActive = ReferenceEquals(tabs.SelectedItem, tab);
            if (vm.IsActive) vm.Refresh();
        };
    }
}
