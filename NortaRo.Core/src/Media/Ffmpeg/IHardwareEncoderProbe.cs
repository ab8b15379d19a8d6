namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>
/// Decides whether a hardware option is actually usable on this machine.
/// </summary>
public interface IHardwareEncoderProbe
{
    /// <summary>
    /// Result of the last probe, or <see langword="null"/> if it hasn't run.
    /// </summary>
    HardwareVideoEncoder? Known { get; }

    /// <summary>
    /// Completes with the probed encoder; the result is also what Known returns afterwards.
    /// </summary>
    Task<HardwareVideoEncoder> GetAsync(CancellationToken ct = default);

    /// <summary>
    /// Lets the recording UI say &ldquo;we tried this one&rdquo; after an
    /// encode fails.
    /// </summary>
    void MarkBroken(HardwareVideoEncoder encoder);
}
