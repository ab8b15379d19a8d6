using NAudio.Wave;

namespace NortaRo.Core.Media;

/// <summary>Thrown when audio engine construction fails.</summary>
public sealed class AudioException : Exception
{
    /// <summary>
    /// The inner exception is optional so a failure can be reported with or without an underlying
    /// cause.
    /// </summary>
    public AudioException(string message, Exception? inner = null)
        : base(message, inner)
    {
    }
}
