using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.Content;
using NortaRo.Core.Model;

namespace NortaRo.App.Views.Content;

/// <summary>The List Items dialog over a <see cref="ListItemsEditorViewModel"/>; OK applies the rows as one undoable step.</summary>
public static class ListItemsWindow
{
    /// <summary>Edits the items of <paramref name="dropdown"/> on the current slide.</summary>
    public static void Show(Window owner, DocumentViewModel doc, DropdownObject dropdown)
    {
        var editor = new ListItemsEditorViewModel(dropdown, doc.CurrentSlide);
        var grid = new DataGrid { ItemsSource = editor.Rows, AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false,
            CanUserSortColumns = false, IsReadOnly = !editor.CanEdit };
        grid.Columns.Add(new DataGridTextColumn { Header = "#", Binding = new Binding(nameof(ListItemRow.Number)), IsReadOnly = true });
        var text = new DataGridTextColumn { Header = "Item", Binding = new Binding(nameof(ListItemRow.Text)) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged }, Width = new DataGridLength(1, DataGridLengthUnitType.Star) };
        grid.Columns.Add(text);
        grid.Columns.Add(new DataGridCheckBoxColumn { Header = "Default", Binding = new Binding(nameof(ListItemRow.IsDefault)) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged } });
        grid.Columns.Add(new DataGridTextColumn { Header = "Problem", Binding = new Binding(nameof(ListItemRow.Problem)), IsReadOnly = true });
        grid.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding(nameof(editor.Selected)) { Source = editor, Mode = BindingMode.TwoWay });
        // Add and Edit put the row's text into editing.
        editor.EditRequested += (_, row) =>
        {
            grid.ScrollIntoView(row);
            grid.CurrentCell = new DataGridCellInfo(row, text);
            grid.BeginEdit();
        };

        var paste = new Button { Content = "Paste", Margin = new Thickness(0, 0, 6, 0), IsEnabled = editor.CanEdit };
        paste.Click += (_, _) => editor.PasteLines(Clipboard.GetText());
        var tools = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8) };
        foreach (var (label, command) in new (string, System.Windows.Input.ICommand)[]
        {
            ("Add", editor.AddCommand), ("Edit", editor.EditCommand), ("Delete", editor.DeleteCommand),
            ("▲", editor.MoveUpCommand), ("▼", editor.MoveDownCommand),
        })
            tools.Children.Add(new Button { Content = label, Command = command, Margin = new Thickness(0, 0, 6, 0) });
        tools.Children.Add(paste);
        DockPanel.SetDock(tools, Dock.Top);

        var problems = new TextBlock { Foreground = SystemColors.HotTrackBrush, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) };
        problems.SetBinding(TextBlock.TextProperty, new Binding(nameof(editor.ProblemText)) { Source = editor });
        if (editor.ReadOnlyReason is { } reason) problems.Text = reason;
        DockPanel.SetDock(problems, Dock.Bottom);

        // OK stays open while the rows are invalid (Apply refuses them).
        DialogShell.Run(owner, "List Items · " + dropdown.Name, new DockPanel { Children = { tools, problems, grid } },
            accept: () => { grid.CommitEdit(DataGridEditingUnit.Row, true); return editor.Apply(doc) || !editor.CanEdit; });
    }
}
