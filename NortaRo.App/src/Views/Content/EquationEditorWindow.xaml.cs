using System.Windows;
using System.Windows.Controls;
using NortaRo.App.ViewModels.Content;

namespace NortaRo.App.Views.Content;

public partial class EquationEditorWindow : Window
{
    public EquationEditorWindow(EquationEditorViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
        vm.Confirmed += (_, _) => DialogResult = true;
        // Focus waits for Loaded, because the text box cannot take focus before the window is
        // shown.
        Loaded += (_, _) => Source.Focus();
    }

    /// <summary>
    /// Inserts the tile's LaTeX at the caret (replacing any selection) and hands
    /// the keyboard back so snippets chain without clicking the editor.
    /// </summary>
    private void OnSnippet(object sender, RoutedEventArgs e)
    {
        // Only tiles whose data is a snippet are handled.
        if (sender is not Button { DataContext: EquationSnippet snippet })
            return;
        Source.SelectedText = snippet.Latex;
        // Assigning SelectedText leaves the new text selected, so the caret moves to its end; the
        // next snippet then follows it instead of replacing it.
        Source.CaretIndex = Source.SelectionStart + Source.SelectionLength;
        Source.Focus();
    }
}
