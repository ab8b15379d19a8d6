using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Media.Imaging;
using NortaRo.Core.Model;

namespace NortaRo.Publish;

/// <summary>What compressing a course's pictures did, and the one command that applies it.</summary>
public sealed record PictureCompressResult(IModelCommand? Command, IReadOnlyList<PictureCompressItem> Items)
{
    public long BytesBefore => Items.Sum(i => i.BytesBefore);

    public long SavedBytes => Items.Sum(i => i.Saved);

    /// <summary>One line for the status bar.</summary>
    public string Summary => Items.Count == 0
        ? "Pictures: nothing to compress."
        : $"Pictures: {Items.Count(i => i.Saved > 0)} of {Items.Count} compressed, saved {FormatBytes(SavedBytes)}.";

    /// <summary>A byte count as people read it: "900 bytes", "1.5 KB", "3.0 MB".</summary>
    public static string FormatBytes(long bytes) => PublishSizeReport.Format(bytes);
}

/// <summary>
/// Compresses the pictures placed on slides, in the project itself: each is cut to its crop, scaled to the size it
/// is shown at (times the density) and re-encoded; a copy that is smaller replaces the picture.
/// </summary>
public static class PictureCompression
{
    /// <summary>Compresses the pictures of <paramref name="only"/> (every picture on a slide when null). Nothing in the
    /// project changes until the returned command runs.</summary>
    public static PictureCompressResult Run(Project project, IAssetStore assets, IImageProcessor? processor,
        IReadOnlyList<ImageObject>? only, PictureCompressOptions options, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(options);
        var pictures = (only ?? project.AllSlides().SelectMany(s => s.AllObjects()).OfType<ImageObject>().ToList())
            .Where(i => !string.IsNullOrEmpty(i.AssetId)).ToList();
        var items = new List<PictureCompressItem>();
        var commands = new List<IModelCommand>();
        var scale = project.SlideWidth > 0 && project.SlideHeight > 0
            ? Math.Max(1, Math.Min(options.MaxViewportWidth / project.SlideWidth, options.MaxViewportHeight / project.SlideHeight))
            : 1;

        foreach (var group in pictures.GroupBy(i => i.AssetId, StringComparer.Ordinal))
        {
            ct.ThrowIfCancellationRequested();
            var asset = project.FindAsset(group.Key);
            if (asset is null || asset.Kind != AssetKind.Image || !ImageOptimization.IsCandidate(asset.FileName))
            {
                continue;
            }

            if (processor is null)
            {
                items.Add(new PictureCompressItem(asset.OriginalName, asset.Size, asset.Size, "no picture tools on this machine, kept"));
                continue;
            }

            if (!assets.Exists(asset))
            {
                items.Add(new PictureCompressItem(asset.OriginalName, 0, 0, "the file is missing"));
                continue;
            }

            var users = group.ToList();
            var before = new FileInfo(assets.GetFilePath(asset)).Length;
            ImageInfo info;
            try
            {
                info = processor.Probe(assets.GetFilePath(asset));
            }
            catch (ImageRejectedException e)
            {
                items.Add(new PictureCompressItem(asset.OriginalName, before, before, "cannot be read: " + e.Message));
                continue;
            }

            // A crop is cut away only when every use of the picture shows the same part of it.
            var first = users[0];
            var crop = options.DeleteCroppedAreas
                       && users.All(u => u.CropLeft == first.CropLeft && u.CropTop == first.CropTop &&
                                         u.CropRight == first.CropRight && u.CropBottom == first.CropBottom)
                ? new ImageCropPercent(first.CropLeft, first.CropTop, first.CropRight, first.CropBottom)
                : null;
            if (crop is { IsEmpty: true })
            {
                crop = null;
            }

            var maxW = (int)Math.Ceiling(users.Max(u => u.Width) * scale * options.Density);
            var maxH = (int)Math.Ceiling(users.Max(u => u.Height) * scale * options.Density);
            var format = info.Format switch
            {
                ImageFormatKind.Jpeg => ImageEncodeFormat.Jpeg,
                ImageFormatKind.WebP => ImageEncodeFormat.WebP,
                _ => info.HasAlpha ? ImageEncodeFormat.Png : ImageEncodeFormat.Jpeg,
            };
            var extension = format switch { ImageEncodeFormat.Jpeg => ".jpg", ImageEncodeFormat.WebP => ".webp", _ => ".png" };
            var temp = Path.Combine(Path.GetTempPath(), "NortaRo", "compress",
                Path.GetFileNameWithoutExtension(asset.OriginalName) + "-" + Guid.NewGuid().ToString("N")[..8] + extension);
            Directory.CreateDirectory(Path.GetDirectoryName(temp)!);
            try
            {
                processor.Convert(assets.GetFilePath(asset), temp, new ImageEncodeOptions
                {
                    Format = format, Quality = Math.Clamp(options.Quality, 1, 100),
                    MaxWidth = maxW, MaxHeight = maxH, Crop = crop,
                }, ct);
                var after = new FileInfo(temp).Length;
                if (after >= before && crop is null)
                {
                    items.Add(new PictureCompressItem(asset.OriginalName, before, before, "already small, kept"));
                    continue;
                }

                var replacement = assets.Import(temp);
                replacement.OriginalName = asset.OriginalName;
                commands.Add(ModelCommands.AddAsset(project, replacement));
                foreach (var user in users)
                {
                    commands.Add(SetPropertyCommand.Create(user, nameof(ImageObject.AssetId), replacement.Id));
                    if (crop is not null)
                    {
                        commands.Add(SetPropertyCommand.Create(user, nameof(ImageObject.CropLeft), 0d));
                        commands.Add(SetPropertyCommand.Create(user, nameof(ImageObject.CropTop), 0d));
                        commands.Add(SetPropertyCommand.Create(user, nameof(ImageObject.CropRight), 0d));
                        commands.Add(SetPropertyCommand.Create(user, nameof(ImageObject.CropBottom), 0d));
                    }
                }

                items.Add(new PictureCompressItem(asset.OriginalName, before, after, crop is null ? "compressed" : "cropped and compressed"));
            }
            catch (ImageRejectedException e)
            {
                items.Add(new PictureCompressItem(asset.OriginalName, before, before, "could not be compressed: " + e.Message));
            }
            finally
            {
                try { File.Delete(temp); } catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
            }
        }

        return new PictureCompressResult(
            commands.Count == 0 ? null : new CompositeCommand("Compress Pictures", commands), items);
    }
}
