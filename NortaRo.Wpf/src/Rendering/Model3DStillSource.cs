using System;

namespace NortaRo.Wpf.Rendering;

/// <summary>
/// Announces that a render has become the definitive still.
/// </summary>
public sealed class Model3DStillSource
{
    private Model3DStillSource() { }

    /// <summary>
    /// Single shared notifier, so any listener subscribing here hears every still raised.
    /// </summary>
    public static Model3DStillSource Instance { get; } = new();

    public event EventHandler<EventArgs>? StillReady;

    /// <summary>
    /// Copies the handler before invoking, so a listener unsubscribing concurrently can't cause a
    /// null call.
    /// </summary>
    internal void Raise() => StillReady?.Invoke(this, EventArgs.Empty);
}
