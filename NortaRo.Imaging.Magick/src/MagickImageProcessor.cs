using System.Collections.Immutable;
using NortaRo.Core;
using NortaRo.Core.Media.Imaging;
using NortaRo.Imaging.Magick;
using ImageMagick;

namespace NortaRo.Imaging.Magick;

/// <summary>
/// The <see cref="IImageProcessor"/> backed by ImageMagick. It decodes, measures, transforms and encodes
/// in a single library pass.
///
///   1. Before decoding, read the first bytes and sniff the real format. A file whose content is not
///      one of the readable formats is refused even if it carries a familiar name.
///   2. The coder is pinned to the sniffed format, and the library settings are hardened before use.
///   3. The file size is checked before decoding, and the resolution of the chosen frame before any
///      work is done.
///   4. Oriented sources can be rotated upright before the other operations run.
/// </summary>
public sealed class MagickImageProcessor : IImageProcessor
{
    /// <summary>
    /// A sniffed kind outside this set never reaches ReadFormat and so gets no coder at all.
    /// </summary>
    static readonly global::System.Collections.Generic.HashSet<ImageFormatKind> Readable = new()
    {
        ImageFormatKind.Png, ImageFormatKind.Jpeg, ImageFormatKind.Gif, ImageFormatKind.WebP,
        ImageFormatKind.Avif, ImageFormatKind.Heic, ImageFormatKind.Bmp, ImageFormatKind.Tiff,
        ImageFormatKind.Tga, ImageFormatKind.Ico, ImageFormatKind.Psd, ImageFormatKind.Emf,
        ImageFormatKind.Wmf, ImageFormatKind.Raw,
    };

    /// <summary>Creates the processor and makes sure ImageMagick has been hardened.</summary>
    public MagickImageProcessor() => MagickSecurity.EnsureInitialized();

    /// <summary>The formats this processor will read; everything it cannot is refused at the gate.</summary>
    public IReadOnlySet<ImageFormatKind> ReadableFormats => Readable;

    /// <summary>The advertised Magick.NET and delegate versions, for the diagnostics report.</summary>
    public static string EngineDescription
    {
        get
        {
            MagickSecurity.EnsureInitialized();
            // The policy is installed before the library is first touched, even for a version
            // query.
            return "Magick.NET " + MagickNET.Version + "; delegates: " + MagickNET.Delegates;
        }
    }

    /// <summary>Whether this build has a writer for the format.</summary>
    public bool CanWrite(ImageEncodeFormat format)
    {
        try
        {
            // A null info and a thrown MagickException both count as not writable.
            var info = MagickFormatInfo.Create(WriteFormat(format));
            return info is not null && info.SupportsWriting;
        }
        catch (MagickException) { return false; }
    }

    /// <inheritdoc />
    public ImageInfo Probe(string path) => Probe(FileSource(path), Path.GetExtension(path));

    /// <inheritdoc />
    public ImageInfo Probe(global::System.Func<Stream> open, string extension)
    {
        // Probe returns null for an unrecognised file instead of throwing, but an oversized file
        // still throws from the size check in Gate.
        var (kind, format, size) = Gate(open, extension, throwOnUnknown: false);
        if (format is null) return null;
        try
        {
            // No frame given, so Ping sees every frame header and Count reflects the frames in the
            // file.
            var settings = ReadSettings(format.Value, frame: null);
            using var collection = new MagickImageCollection();
            using (var stream = open())
                collection.Ping(stream, settings);
            if (collection.Count == 0) throw new ImageRejectedException("The picture has no image data.");

            // Area is computed as a long; a uint product overflows past 4,294,967,295, for example
            // 65536×65536. This picks the same icon image that ReadOne converts.
            var first = kind == ImageFormatKind.Ico
                ? collection.OrderByDescending(f => (long)f.Width * f.Height).First()
                : collection[0];
            CheckSize(first.Width, first.Height);
            var animated = kind == ImageFormatKind.Psd ? 1 : collection.Count;   // PSD layers count as one picture
            return new ImageInfo(kind, (int)first.Width, (int)first.Height, animated, first.HasAlpha,
                (ImageOrientation)first.Orientation, size);
        }
        catch (MagickException ex) { throw Rejected(ex); }
    }

    /// <inheritdoc />
    public ImageConvertResult Convert(string source, string target, ImageEncodeOptions options,
        CancellationToken cancellationToken = default)
        => Convert(FileSource(source), Path.GetExtension(source), target, options, cancellationToken);

    /// <inheritdoc />
    public ImageConvertResult Convert(global::System.Func<Stream> open, string extension, string target,
        ImageEncodeOptions options, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options);
        // Convert throws on an unknown format, so format is never null past this line.
        var (kind, format, _) = Gate(open, extension, throwOnUnknown: true);
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            using var image = ReadOne(open, kind, format!.Value, options.Frame);
            cancellationToken.ThrowIfCancellationRequested();

            // Orienting first means the crop and fit below are measured against the upright
            // picture.
            if (options.AutoOrient) image.AutoOrient();

            var crop = options.Crop;
            if (crop is not null && !crop.IsEmpty)
            {
                var (x, y, w, h) = crop.PixelRect((int)image.Width, (int)image.Height);
                image.Crop(new MagickGeometry(x, y, (uint)w, (uint)h));
                // Clears the page offset Crop leaves behind, so later steps and the encoder see
                // the cropped picture at the origin.
                image.ResetPage();
            }

            // FitWithin already keeps the proportions; IgnoreAspectRatio makes the output exactly
            // tw×th, the size the result reports.
            var (tw, th) = ImageSizing.FitWithin((int)image.Width, (int)image.Height,
                options.MaxWidth, options.MaxHeight);
            if (tw != (int)image.Width || th != (int)image.Height)
                image.Resize(new MagickGeometry((uint)tw, (uint)th) { IgnoreAspectRatio = true });

            cancellationToken.ThrowIfCancellationRequested();

            var adjust = options.Adjust;
            if (adjust is not null && !adjust.IsPixelIdentity)
                ApplyAdjust(image, adjust);

            if (options.StripMetadata)
            {
                // A wide-gamut source keeps its primaries: convert to sRGB *before* stripping, because
                // Strip() discards the profile and an untagged P3 image would read as desaturated
                if (image.GetColorProfile() is { } profile
                    && !(profile.Description ?? string.Empty).Contains("sRGB", StringComparison.OrdinalIgnoreCase))
                    image.TransformColorSpace(ColorProfiles.SRGB);
                image.Strip();
            }

            Encode(image, options);

            // GetFullPath means a bare file name yields the current directory; only a root path
            // yields an empty directory name.
            var directory = Path.GetDirectoryName(Path.GetFullPath(target));
            if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            using (var stream = File.Create(target))
                image.Write(stream);

            // The size reported is the length of the file as written.
            return new ImageConvertResult((int)image.Width, (int)image.Height,
                new FileInfo(target).Length, options.Format);
        }
        catch (MagickException ex) { throw Rejected(ex); }
    }

    /// <summary>
    /// A missing file surfaces as FileNotFoundException rather than a rejection. Each call of the
    /// returned function opens a fresh stream, since Gate, Ping and Read each consume one.
    /// </summary>
    static global::System.Func<Stream> FileSource(string path)
    {
        if (!File.Exists(path)) throw new FileNotFoundException("Picture not found.", path);
        return () => (Stream)OpenSource(path);
    }

    static FileStream OpenSource(string path)
        => new(path, FileMode.Open, FileAccess.Read, FileShare.Read, 64 * 1024);

    static (ImageFormatKind Kind, MagickFormat? Format, long Size) Gate(
        global::System.Func<Stream> open, string extension, bool throwOnUnknown)
    {
        var head = new byte[64];                          // 64 bytes covers every signature
        var got = 0;
        long size;
        using (var stream = open())
        {
            // Read may return fewer bytes than asked, so this loops until 64 bytes or end of
            // stream; a shorter file is sniffed on what it has.
            while (got < head.Length)
            {
                var read = stream.Read(head, got, head.Length - got);
                if (read <= 0) break;
                got += read;
            }

            if (stream.CanSeek) size = stream.Length;
            else
            {
                // An unseekable stream is counted by draining, stopping once past the limit, so at
                // most about MaxFileBytes + 64 KiB is read.
                size = got;
                var drain = new byte[64 * 1024];
                while (size <= MagickSecurity.MaxFileBytes)
                {
                    var read = stream.Read(drain, 0, drain.Length);
                    if (read <= 0) break;
                    size += read;
                }
            }
        }
        // Size is checked before sniffing. 512L << 20 is 536,870,912 bytes, shown as 512 MB.
        if (size > MagickSecurity.MaxFileBytes)
            throw new ImageRejectedException(
                $"The picture is larger than {MagickSecurity.MaxFileBytes >> 20} MB.");

        var kind = ImageFormatSniffer.Detect(head.AsSpan(0, got), extension);
        // Only for RAW does the extension choose the coder; every other coder follows the sniffed
        // content.
        var format = Readable.Contains(kind) ? MagickSecurity.ReadFormat(kind, extension) : null;
        if (format is null && throwOnUnknown) throw new ImageRejectedException("This file is not a supported picture format.");
        return (kind, format, size);
    }

    static MagickReadSettings ReadSettings(MagickFormat format, int? frame)
    {
        var settings = new MagickReadSettings { Format = format };
        // A null frame reads every frame; Probe and icons rely on that.
        if (frame is { } f)
        {
            // One frame and no more: an animation decodes only the chosen frame and never pays for the rest
            settings.FrameIndex = (uint)global::System.Math.Max(0, f);
            settings.FrameCount = 1u;
        }
        // Vector sources rasterise at density and only then can be resized sensibly
        if (format is MagickFormat.Emf or MagickFormat.Wmf)
            settings.Density = new Density(144);
        return settings;
    }

    /// <summary>Reads the frame to convert; for an icon, the largest of its images by area.</summary>
    static MagickImage ReadOne(global::System.Func<Stream> open,
        ImageFormatKind kind, MagickFormat format, int frame)
    {
        // An icon ignores the requested frame and converts its largest image.
        if (kind == ImageFormatKind.Ico)
        {
            using var collection = new MagickImageCollection();
            using (var stream = open())
                collection.Read(stream, ReadSettings(format, frame: null));
            var chosen = collection.OrderByDescending(f => (long)f.Width * f.Height).First();
            CheckSize(chosen.Width, chosen.Height);
            // The collection and its images are disposed on return, so the result is built as a
            // separate MagickImage.
            return new MagickImage(chosen);
        }

        var image = new MagickImage();
        try
        {
            using (var stream = open())
                image.Read(stream, ReadSettings(format, kind == ImageFormatKind.Psd ? 0 : frame));
            CheckSize(image.Width, image.Height);
            return image;
        }
        catch
        {
            image.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Applies the picture adjustments to the pixels this pipeline already holds, by exporting them as
    /// 8-bit RGBA, adjusting them in place and importing them back, then sharpening if asked.
    /// </summary>
    static void ApplyAdjust(MagickImage image, PictureAdjust adjust)
    {
        var hadAlpha = image.HasAlpha;
        image.ColorSpace = ColorSpace.sRGB;         // work on gamma-encoded values
        // Make sure an alpha channel exists, so the RGBA export and import round-trip
        image.Alpha(AlphaOption.Set);
        // Measured after the alpha channel is set, so the buffer holds 4 bytes per pixel: 100×50
        // gives 20,000 bytes.
        var width = image.Width;
        var height = image.Height;
        byte[] pixels;
        using (var through = image.GetPixels())
            pixels = through.ToByteArray(PixelMapping.RGBA) ?? throw new ImageRejectedException("The picture has no pixels.");

        adjust.Apply(pixels, (int)width, (int)height, PixelOrder.Rgba);
        // The import must use the same size, channel order and 8-bit storage as the export, or the
        // pixels are misplaced.
        image.ImportPixels(pixels, new PixelImportSettings(width, height, StorageType.Char, PixelMapping.RGBA));

        // A photo that began without alpha gains none unless the adjustment produces it
        if (!hadAlpha && !adjust.ProducesAlpha)
            image.Alpha(AlphaOption.Off);
        // Maps the product's sharpening amount onto the operator's own amount
        if (adjust.Sharpen > 0)
            image.UnsharpMask(0, 1.0, adjust.Sharpen / 50.0, 0.02);
    }

    static void Encode(MagickImage image, ImageEncodeOptions options)
    {
        // Clamped before the unsigned cast, so 0 becomes 1, 150 becomes 100, and a negative never
        // wraps.
        var quality = (uint)global::System.Math.Clamp(options.Quality, 1, 100);
        image.ColorSpace = ColorSpace.sRGB;

        switch (options.Format)
        {
            case ImageEncodeFormat.Jpeg:
                if (image.HasAlpha)                      // JPEG cannot represent alpha
                {
                    image.BackgroundColor = MagickColors.White;
                    image.Alpha(AlphaOption.Remove);
                }
                image.Format = MagickFormat.Jpeg;
                image.Quality = quality;
                image.Settings.SetDefine(MagickFormat.Jpeg, "sampling-factor",
                    quality >= 90 ? "1x1" : "2x2");
                image.Settings.Interlace = Interlace.Jpeg;
                break;
            case ImageEncodeFormat.WebP:
                image.Format = MagickFormat.WebP;
                image.Quality = quality;
                image.Settings.SetDefine(MagickFormat.WebP, "method", "5");
                break;
            case ImageEncodeFormat.Avif:
                image.Format = MagickFormat.Avif;
                image.Quality = quality;
                image.Settings.SetDefine(MagickFormat.Heic, "speed", "6");
                break;
            // Any other format value also writes PNG, and PNG ignores quality.
            default:
                image.Format = MagickFormat.Png;
                image.Settings.SetDefine(MagickFormat.Png, "compression-level", "9");
                break;
        }
    }

    /// <summary>
    /// Must agree with Encode's switch, or CanWrite answers for a format Encode does not write.
    /// </summary>
    static MagickFormat WriteFormat(ImageEncodeFormat format) => format switch
    {
        ImageEncodeFormat.Jpeg => MagickFormat.Jpeg,
        ImageEncodeFormat.WebP => MagickFormat.WebP,
        ImageEncodeFormat.Avif => MagickFormat.Avif,
        _ => MagickFormat.Png,
    };

    static void CheckSize(uint width, uint height)
    {
        // A zero side is refused before the area test.
        if (width == 0 || height == 0)
            throw new ImageRejectedException("The picture has no pixels.");
        // Sides pass first, so the product is at most 1,073,741,824. MaxPixels is 16384×16384, so
        // a square above 16384 per side fails here.
        if (width > MagickSecurity.MaxDimension || height > MagickSecurity.MaxDimension ||
            (long)width * height > MagickSecurity.MaxPixels)
            throw new ImageRejectedException(
                $"The picture is too large ({width}×{height}); the limit is {MagickSecurity.MaxDimension} px per side and {MagickSecurity.MaxPixels / 1_000_000} megapixels.");
    }

    /// <summary>
    /// A policy or limit refusal is a rejection of the file, not a failure to read it — the message is
    /// actionable.
    /// </summary>
    static ImageRejectedException Rejected(MagickException ex) => ex switch
    {
        MagickPolicyErrorException => new ImageRejectedException("This picture format is not allowed.", ex),
        MagickResourceLimitErrorException => new ImageRejectedException("The picture is too large to process.", ex),
        _ => new ImageRejectedException("The picture could not be read: " + ex.Message, ex),
    };
}
