using NortaRo.Core.Media.Imaging;
using NortaRo.Core.Model;

namespace NortaRo.Publish;

public static partial class ImageOptimization
{
    /// <summary>Optimises one picture: resized to its display size, re-encoded in the chosen format, plus the AVIF and
    /// panorama mobile copies where they apply. A result no smaller than the original is not used.</summary>
    private static Outcome OptimizeOne(Asset asset, Source source, string cache, PublishImageOptions options,
        IImageProcessor processor, IReadOnlyDictionary<string, (double Width, double Height)>? display, bool isPanorama,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        string hash;
        long length;
        using (var s = source.Open())
        {
            (hash, length) = HashAndLength(s);
        }

        ImageInfo info;
        try
        {
            info = processor.Probe(source.Open, source.Extension);
        }
        catch (ImageRejectedException e)
        {
            return new Outcome(null, $"Picture '{asset.OriginalName}' could not be read and was published as it is: {e.Message}",
                false, Skipped: true, OriginalBytes: length);
        }

        // Animated pictures keep every frame only as they are.
        if (info.FrameCount > 1)
        {
            return new Outcome(null, null, false, OriginalBytes: length);
        }

        var web = IsWebFormat(info.Format);
        var format = options.Format switch
        {
            ImageOutputFormat.WebP => ImageEncodeFormat.WebP,
            _ => info.Format switch
            {
                ImageFormatKind.Jpeg => ImageEncodeFormat.Jpeg,
                ImageFormatKind.WebP => ImageEncodeFormat.WebP,
                ImageFormatKind.Avif => ImageEncodeFormat.Avif,
                _ => info.HasAlpha || info.Format != ImageFormatKind.Bmp ? ImageEncodeFormat.Png : ImageEncodeFormat.Jpeg,
            },
        };
        if (!processor.CanWrite(format))
        {
            format = ImageEncodeFormat.Png;
        }

        // A panorama is shown larger than its frame, so it keeps its size; others are sized for the densest screen.
        int maxW = 0, maxH = 0;
        if (!isPanorama && display != null && display.TryGetValue(asset.Id, out var size))
        {
            maxW = (int)Math.Ceiling(size.Width * options.DensityFactor);
            maxH = (int)Math.Ceiling(size.Height * options.DensityFactor);
            if (maxW >= info.Width && maxH >= info.Height)
            {
                maxW = maxH = 0;
            }
        }

        var quality = options.LossyQuality ?? 92;
        var ext = Extension(format);
        var encode = new ImageEncodeOptions
        {
            Format = format, Quality = quality, MaxWidth = maxW, MaxHeight = maxH, StripMetadata = options.StripMetadata,
        };

        // A picture browsers cannot show must be converted whatever the size.
        var (path, fromCache, message) = Produce(processor, source, cache, hash,
            Key(format, quality, maxW, maxH, options.StripMetadata), ext, encode, web ? length : long.MaxValue, asset, ct);

        string? avif = null;
        if (options.Format == ImageOutputFormat.Avif && format != ImageEncodeFormat.Avif && processor.CanWrite(ImageEncodeFormat.Avif))
        {
            var avifEncode = encode with { Format = ImageEncodeFormat.Avif };
            var compare = path != null ? new FileInfo(path).Length : length;
            (avif, _, _) = Produce(processor, source, cache, hash,
                Key(ImageEncodeFormat.Avif, quality, maxW, maxH, options.StripMetadata), ".avif", avifEncode, compare, asset, ct);
        }

        string? mobile = null;
        if (isPanorama && options.PanoramaMobileVariants && info.Width > options.Panorama.MobileWidth)
        {
            var mobileEncode = new ImageEncodeOptions
            {
                Format = ImageEncodeFormat.Jpeg, Quality = options.Panorama.MobileQuality,
                MaxWidth = options.Panorama.MobileWidth, StripMetadata = options.StripMetadata,
            };
            (mobile, _, _) = Produce(processor, source, cache, hash,
                Key(ImageEncodeFormat.Jpeg, options.Panorama.MobileQuality, options.Panorama.MobileWidth, 0, options.StripMetadata) + "-m",
                ".jpg", mobileEncode, long.MaxValue, asset, ct);
        }

        var image = path == null && avif == null && mobile == null
            ? null
            : new OptimizedImage(path, path != null ? ext : Path.GetExtension(asset.FileName), avif, mobile);
        return new Outcome(image, message, fromCache, OriginalBytes: length);
    }

    private static string Extension(ImageEncodeFormat format) => format switch
    {
        ImageEncodeFormat.Jpeg => ".jpg",
        ImageEncodeFormat.WebP => ".webp",
        ImageEncodeFormat.Avif => ".avif",
        _ => ".png",
    };
}

/// <summary>The largest size, in CSS pixels, each picture is shown at on a screen of the given viewport.</summary>
public static class ImageDisplaySizes
{
    /// <summary>Asset id to the largest width and height any picture object shows it at, with the slide scaled to
    /// fit the viewport.</summary>
    public static IReadOnlyDictionary<string, (double Width, double Height)> Compute(Project project, double maxViewportWidth,
        double maxViewportHeight)
    {
        var scale = project.SlideWidth > 0 && project.SlideHeight > 0
            ? Math.Max(1, Math.Min(maxViewportWidth / project.SlideWidth, maxViewportHeight / project.SlideHeight))
            : 1;
        var sizes = new Dictionary<string, (double Width, double Height)>(StringComparer.Ordinal);
        foreach (var image in project.AllSlidesAndBankSlides().SelectMany(s => s.AllObjects()).OfType<ImageObject>())
        {
            foreach (var id in new[] { image.AssetId }.Concat(image.States.Select(s => s.ImageAssetId)).OfType<string>())
            {
                var w = image.Width * scale;
                var h = image.Height * scale;
                sizes[id] = sizes.TryGetValue(id, out var seen) ? (Math.Max(seen.Width, w), Math.Max(seen.Height, h)) : (w, h);
            }
        }

        return sizes;
    }
}
