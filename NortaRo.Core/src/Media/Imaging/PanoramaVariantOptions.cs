namespace NortaRo.Core.Media.Imaging;

/// <summary>
/// The viewer-facing sizes and qualities a 360° source is fanned into.
/// </summary>
public sealed record PanoramaVariantOptions
{
    /// <summary>Preview tier width on the long edge.</summary>
    public int PreviewWidth { get; init; } = 4096;

    /// <summary>Encoder quality for the preview tier.</summary>
    public int PreviewQuality { get; init; } = 85;

    /// <summary>Mobile tier width on the long edge.</summary>
    public int MobileWidth { get; init; } = 4096;

    /// <summary>Encoder quality for the mobile tier.</summary>
    public int MobileQuality { get; init; } = 80;
}
