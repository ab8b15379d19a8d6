using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
namespace NortaRo.App.ViewModels;

/// <summary>
/// A single entry in a state's transition submenu. An entry without a command is a caption.
/// </summary>
public sealed record StateTransitionMenuItem(
    string Header,
    string? IconKey,
    ICommand? Command,
    object? Parameter,
    bool IsChecked = false,
    string? AutomationId = null)
{
    // Resolved on every access, never cached.
    public ImageSource? Icon =>
        IconKey is null ? null : Application.Current?.TryFindResource(IconKey) as ImageSource;

    /// <summary>
    /// A caption is never enabled: both flags rest on the same null-command test, so they always
    /// disagree.
    /// </summary>
    public bool IsCaption => Command is null;

    public bool IsEnabled => Command is not null;
}
