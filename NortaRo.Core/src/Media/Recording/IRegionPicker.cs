namespace NortaRo.Core.Media.Recording;

/// <summary>
/// Lets the user drag out a capture area.
/// </summary>
public interface IRegionPicker
{
    /// <summary>
    /// Returns null when no region is picked.
    /// </summary>
    Task<ScreenRegion?> PickAsync(CancellationToken ct = default);
}
