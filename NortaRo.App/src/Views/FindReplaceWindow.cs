using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using NortaRo.App.ViewModels;
using NortaRo.Core.Search;

namespace NortaRo.App.Views;

/// <summary>Find and Replace across the project: the query, where to look, the hits, and the
/// replace commands. One window serves the session; opening it again brings it forward.</summary>
public sealed class FindReplaceWindow : Window
{
    private static FindReplaceWindow? s_open;
    private readonly TextBox _query = new() { MinWidth = 280 };
    private readonly StackPanel _replaceRow;

    private FindReplaceWindow(FindReplaceViewModel vm)
    {
        DataContext = vm;
        Title = "Find and Replace";
        Width = 640; Height = 540; MinWidth = 420; MinHeight = 320;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        SetResourceReference(BackgroundProperty, "PaneBackgroundBrush");

        _query.SetBinding(TextBox.TextProperty, new Binding(nameof(FindReplaceViewModel.Query)) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        _query.InputBindings.Add(new KeyBinding(vm.FindAllCommand, Key.Enter, ModifierKeys.None));
        var replacement = new TextBox { MinWidth = 280 };
        replacement.SetBinding(TextBox.TextProperty, new Binding(nameof(FindReplaceViewModel.Replacement)) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        _replaceRow = DialogShell.Row("Replace with", replacement);

        var options = new WrapPanel { Margin = new Thickness(0, 4, 0, 4) };
        foreach (var (text, path) in new[]
        {
            ("Match case", nameof(FindReplaceViewModel.MatchCase)), ("Whole word", nameof(FindReplaceViewModel.WholeWord)),
            ("Slide text", nameof(FindReplaceViewModel.InSlideText)), ("Notes", nameof(FindReplaceViewModel.InNotes)),
            ("Alt text", nameof(FindReplaceViewModel.InAltText)), ("Scripts", nameof(FindReplaceViewModel.InScripts)),
            ("Variables", nameof(FindReplaceViewModel.InVariables)),
        })
        {
            var box = new CheckBox { Content = text, Margin = new Thickness(0, 0, 12, 4) };
            box.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding(path));
            options.Children.Add(box);
        }

        var buttons = new WrapPanel { Margin = new Thickness(0, 4, 0, 8) };
        foreach (var (text, command) in new[]
        {
            ("Find All", (ICommand)vm.FindAllCommand), ("Find Previous", vm.FindPreviousCommand), ("Find Next", vm.FindNextCommand),
            ("Replace", vm.ReplaceSelectedCommand), ("Replace All", vm.ReplaceAllCommand),
        })
            buttons.Children.Add(new Button { Content = text, Command = command, Margin = new Thickness(0, 0, 6, 0), Padding = new Thickness(10, 2, 10, 2) });

        var hits = new GridView();
        foreach (var (header, path) in new[] { ("Where", nameof(SearchHit.Where)), ("Context", nameof(SearchHit.Context)) })
            hits.Columns.Add(new GridViewColumn { Header = header, DisplayMemberBinding = new Binding(path) });
        var results = new ListView { View = hits };
        results.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(FindReplaceViewModel.Results)));
        results.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding(nameof(FindReplaceViewModel.SelectedHit)) { Mode = BindingMode.TwoWay });
        var status = new TextBlock { Margin = new Thickness(0, 6, 0, 0) };
        status.SetBinding(TextBlock.TextProperty, new Binding(nameof(FindReplaceViewModel.Status)));

        var top = new StackPanel { Children = { DialogShell.Row("Find what", _query), _replaceRow, options, buttons } };
        DockPanel.SetDock(top, Dock.Top);
        DockPanel.SetDock(status, Dock.Bottom);
        Content = new DockPanel { Margin = new Thickness(12), Children = { top, status, results } };
        Closed += (_, _) => s_open = null;
    }

    /// <summary>Shows Find (or Replace when <paramref name="replace"/>), seeded with the selected text.</summary>
    public static void ShowFor(Window owner, MainViewModel main, bool replace, string? selectedText)
    {
        var vm = main.Find;
        if (!string.IsNullOrEmpty(selectedText) && !selectedText.Contains('\n')) vm.Query = selectedText;
        var window = s_open ??= new FindReplaceWindow(vm) { Owner = owner };
        window.Title = replace ? "Replace" : "Find";
        window._replaceRow.Visibility = replace ? Visibility.Visible : Visibility.Collapsed;
        window.Show();
        window.Activate();
        window._query.Focus();
        window._query.SelectAll();
    }
}
