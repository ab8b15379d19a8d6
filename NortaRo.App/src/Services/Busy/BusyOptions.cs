using System.Windows;

namespace NortaRo.App.Services.Busy;

/// <summary>
/// How a busy run behaves; cancellation is opt-in per run.
/// </summary>
public sealed record BusyOptions
{
    /// <summary>
    /// Whether the overlay offers a Cancel button. The work takes the token it
    /// is handed either way; callers that only cooperate at safe points leave
    /// this off.
    /// </summary>
    public bool CanCancel { get; init; }

    /// <summary>The window the overlay covers.</summary>
    public Window? Owner { get; init; }

    /// <summary>
    /// External cancellation, linked with the overlay's own Cancel button.
    /// </summary>
    public CancellationToken Cancellation { get; init; }
}
