namespace NortaRo.Core.Media.Recording;

/// <summary>
/// Lists the machine's microphone inputs.
/// </summary>
public interface IAudioInputCatalog
{
    /// <summary>
    /// The list can be empty on a machine with no microphone.
    /// </summary>
    Task<IReadOnlyList<AudioInputDevice>> ListAsync(CancellationToken ct = default);
}
