namespace NortaRo.Core.Media.Imaging;

/// <summary>Authoring for panorama source variants: editor previews and
/// package variants written alongside the original.</summary>
public interface IPanoramaVariantService
{
    /// <summary>
    /// These options apply to the previews and variants this service creates.
    /// </summary>
    PanoramaVariantOptions Options { get; }
    PanoramaVariant GetEditorPreview(string sourcePath, CancellationToken cancellationToken = default);
    /// <summary>
    /// Writes to targetPath and leaves sourcePath unchanged; maxWidth, format and quality select
    /// the variant.
    /// </summary>
    PanoramaVariant CreateVariant(string sourcePath, string targetPath, int maxWidth, ImageEncodeFormat format, int quality, CancellationToken cancellationToken = default);
}
