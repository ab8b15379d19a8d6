namespace NortaRo.Core.Media.Recording;

/// <summary>
/// Lists the machine's camera inputs.
/// </summary>
public interface IVideoInputCatalog
{
    /// <summary>
    /// The list can be empty on a machine with no camera.
    /// </summary>
    Task<IReadOnlyList<VideoInputDevice>> ListAsync(CancellationToken ct = default);
}
