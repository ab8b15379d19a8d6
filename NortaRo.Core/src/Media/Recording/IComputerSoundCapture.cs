namespace NortaRo.Core.Media.Recording;

/// <summary>
/// A running computer-sound capture.  Disposing it stops the capture and releases
/// the device.
/// </summary>
public interface IComputerSoundCapture : IDisposable
{
    /// <summary>
    /// The layout of the byte buffers delivered to the sink that started this capture.
    /// </summary>
    ComputerSoundFormat Format { get; }
}
