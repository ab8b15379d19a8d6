using System.Windows;
using System.Windows.Controls;

namespace NortaRo.App.Views;

/// <summary>Edits the course outline as indented text, with a live preview of what it becomes.</summary>
public static class OutlineWindow
{
    /// <summary>The edited outline; null when cancelled.</summary>
    public static string? Edit(Window owner, string text, Func<string, string> preview)
    {
        var editor = new TextBox { Text = text, AcceptsReturn = true, AcceptsTab = true, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, FontFamily = new System.Windows.Media.FontFamily("Consolas, Courier New") };
        var shown = new TextBox { IsReadOnly = true, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(8, 0, 0, 0) };
        void Refresh() => shown.Text = preview(editor.Text);
        editor.TextChanged += (_, _) => Refresh();
        Refresh();
        var grid = new Grid { ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition() } };
        Grid.SetColumn(shown, 1);
        grid.Children.Add(editor);
        grid.Children.Add(shown);
        return DialogShell.Run(owner, "Outline", grid, 860, 600) ? editor.Text : null;
    }
}
