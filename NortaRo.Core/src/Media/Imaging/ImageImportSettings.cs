using NortaRo.Core.Model;

namespace NortaRo.Core.Media.Imaging;

/// <summary>
/// What an import may change. Carried into the host explicitly rather than read from a static.
/// </summary>
public sealed record ImageImportSettings
{
    /// <summary>
    /// The default ceiling on the displayed long edge (4K).
    /// </summary>
    public const int DefaultMaxLongEdge = 4096;

    /// <summary>Reduce pictures whose dimensions exceed <see cref="MaxLongEdge"/>.</summary>
    public bool DownscaleLargePictures { get; init; } = true;

    /// <summary>The longest edge to permit, in pixels; 0 disables the bound.</summary>
    public int MaxLongEdge { get; init; } = DefaultMaxLongEdge;

    /// <summary>JPEG quality (1–100) for conversions that produce JPEG.</summary>
    public int JpegQuality { get; init; } = 92;
}
