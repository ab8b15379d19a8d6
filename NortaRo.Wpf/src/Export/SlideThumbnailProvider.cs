/*
 * Builds the Export panel's thumbnail callback, which renders the requested slides from a project
 * snapshot taken once when the provider is created, so later edits to the project do not show up
 * in thumbnails from this provider.
 */
using NortaRo.Wpf.Rendering;
using NortaRo.Core.Export;
using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Wpf.Export;

/// <summary>Thumbnail supplier for the Export panel: one rendered slide per id, off the UI thread.</summary>
public static class SlideThumbnailProvider
{
    public const int PictureWidth = 640;

    public static ThumbnailProvider Create(Project project, IAssetStore assets)
    {
        var snapshot = ModelCloner.Clone(project, newIds: false);

        // All ids of one request are rendered on a single new STA thread, PNG-encoded and returned
        // keyed by ordinal id.
        return (ids, cancellation) =>
            StaRunner.RunAsync<IReadOnlyDictionary<string, byte[]>>(() => ids.ToDictionary(
                id => id,
                id => (SlideImageExporter.Render(snapshot.FindSlide(id)!, snapshot, a => assets.GetFilePath(a), Breakpoint.Default, 1, PictureWidth)
                       is { } png
                           ? SlideImageExporter.Encode(png, ImageFormat.Png)
                           : Array.Empty<byte>()),
                StringComparer.Ordinal), cancellation);
    }
}
