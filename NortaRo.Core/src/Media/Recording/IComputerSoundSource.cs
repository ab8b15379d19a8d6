namespace NortaRo.Core.Media.Recording;

/// <summary>
/// Captures what the machine is playing.
/// </summary>
public interface IComputerSoundSource
{
    /// <summary>
    /// Check this before calling Start.
    /// </summary>
    bool IsAvailable { get; }

    /// <summary>
    /// Delivers captured audio to <paramref name="sink"/> as the machine renders it.
    /// </summary>
    IComputerSoundCapture Start(Action<byte[], int> sink);
}
