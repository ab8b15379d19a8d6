using System.Windows.Input;

namespace NortaRo.App.Views;

/// <summary>
/// One runnable command as the palette sees it: the display text, where it
/// lives in the menu tree, its tool tip and icon, and what pressing it does.
///
/// <paramref name="Command"/> and <paramref name="Parameter"/> are the objects
/// the mirrored menu or ribbon control invokes, and <paramref name="Source"/>
/// is that control.
/// </summary>
public sealed record CommandEntry(
    string Header,
    string Path,
    string ToolTip,
    object? Icon,
    ICommand Command,
    object? Parameter,
    System.Windows.FrameworkElement Source)
{
    /// <summary>
    /// Whether the command can execute with its parameter and its source
    /// control is enabled.
    /// </summary>
    public bool CanRun => Command.CanExecute(Parameter) && Source.IsEnabled;

    /// <summary>
    /// Shows the header with its menu path, for example "Save (File &gt; Save)" for a header "Save"
    /// and path "File &gt; Save".
    /// </summary>
    public override string ToString() => Header + " (" + Path + ")";
}
