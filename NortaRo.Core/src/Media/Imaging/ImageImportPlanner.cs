using System;
using System.Collections.Generic;
using NortaRo.Core.Model;

namespace NortaRo.Core.Media.Imaging;

/// <summary>
/// How an imported image is to be brought into the project: whether it is converted, how it is
/// encoded, and why.
///
/// <para>
/// SVG is left out deliberately – re-encoding it as a raster would be a step backwards.
/// </para>
/// </summary>
public sealed record ImageImportPlan(
    bool Convert,
    ImageEncodeOptions? Encode,
    IReadOnlyList<string> Reasons)
{
    /// <summary>The plan for "leave the file alone".</summary>
    public static readonly ImageImportPlan Keep = new(false, null, System.Array.Empty<string>());
}

/// <summary>
/// Decides how an imported image is to be brought into the project. Pure: the image's description,
/// the settings and the host's declared capabilities in; a plan out. Nothing here touches the disc.
/// </summary>
public static class ImageImportPlanner
{
    /// <summary>
    /// Decides whether and how an import is converted.
    /// </summary>
    /// <param name="systemCanDisplay">
    /// Whether the host displays WebP natively; when it does, a WebP picture is not converted for
    /// its format alone.
    /// </param>
    /// <param name="frame">
    /// Which frame to carry into the encoded picture; negative values mean frame zero.
    /// </param>
    public static ImageImportPlan Plan(
        ImageInfo info, ImageImportPurpose purpose, ImageImportSettings settings,
        bool systemCanDisplay = true, int frame = 0)
    {
        // Only info is checked here; settings is dereferenced below without a check.
        System.ArgumentNullException.ThrowIfNull(info);
        var reasons = new List<string>();

        // A GIF or WebP with more than one frame is an animation; converting it would keep a single
        // frame, so it is left alone.
        bool animated = info.FrameCount > 1 && info.Format is ImageFormatKind.Gif or ImageFormatKind.WebP;

        // PNG, JPEG and GIF display everywhere; WebP only where the host says it can.
        bool nativelyShown = info.Format is ImageFormatKind.Png or ImageFormatKind.Jpeg or ImageFormatKind.Gif
                             || (info.Format == ImageFormatKind.WebP && systemCanDisplay);

        // SVG and unknown formats return before orientation and size are considered, so they are
        // never converted for any reason.
        if (info.Format is ImageFormatKind.Svg or ImageFormatKind.Unknown) return ImageImportPlan.Keep;
        // An animation is kept even when it is oversized or needs turning upright; converting it
        // would lose every frame but one.
        if (animated) return ImageImportPlan.Keep;

        bool convert = !nativelyShown;
        if (convert) reasons.Add($"converted from {Describe(info.Format)}");

        // EXIF orientation: once converted, the pixels carry the correction.
        if (info.NeedsOrientation)
        {
            convert = true;
            reasons.Add("turned upright");
        }

        // 0 tells the encoder there is no size bound. It becomes non-zero only when downscaling
        // applies.
        int maxLongEdge = 0;
        if (purpose == ImageImportPurpose.Picture && settings.DownscaleLargePictures
            && settings.MaxLongEdge > 0 && info.LongEdge > settings.MaxLongEdge)
        {
            convert = true;
            maxLongEdge = settings.MaxLongEdge;
            // Reported size only. For example, 6000×4000 against 4096 gives 4096×2731. The encoder
            // does the actual resizing from MaxWidth/MaxHeight.
            var (w, h) = ImageSizing.FitLongEdge(info.DisplayWidth, info.DisplayHeight, maxLongEdge);
            reasons.Add($"downscaled from {info.DisplayWidth}×{info.DisplayHeight} to {w}×{h}");
        }

        // Reached when the format is native, upright and within size. The file is then imported
        // untouched.
        if (!convert) return ImageImportPlan.Keep;

        var format = TargetFormat(info);
        // AutoOrient is always on, so orientation is corrected even when conversion was triggered
        // only by size or format. The quality setting is passed whatever the target format.
        var encode = new ImageEncodeOptions
        {
            Format = format,
            Quality = settings.JpegQuality,
            MaxWidth = maxLongEdge,
            MaxHeight = maxLongEdge,
            AutoOrient = true,
            StripMetadata = false,
            // The frame the caller chose to carry, not the one the file happens to lead with.
            Frame = Math.Max(0, frame),
        };
        return new ImageImportPlan(true, encode, reasons);
    }

    /// <summary>
    /// The format a conversion targets. Alpha forces PNG, so a converted picture keeps its
    /// transparency. JPEG, WebP, AVIF, HEIC and camera RAW go to JPEG; everything else to PNG.
    /// </summary>
    public static ImageEncodeFormat TargetFormat(ImageInfo info)
        => info.HasAlpha
            ? ImageEncodeFormat.Png
            : info.Format is ImageFormatKind.Jpeg or ImageFormatKind.WebP or ImageFormatKind.Avif
                or ImageFormatKind.Heic or ImageFormatKind.Raw
                ? ImageEncodeFormat.Jpeg
                : ImageEncodeFormat.Png;

    /// <summary>
    /// Formats without a case here fall back to the upper-cased enum name, for example Heic becomes
    /// "HEIC".
    /// </summary>
    public static string Describe(ImageFormatKind format) => format switch
    {
        ImageFormatKind.WebP => "WebP",
        ImageFormatKind.Jpeg => "JPEG",
        ImageFormatKind.Raw => "camera RAW",
        _ => format.ToString().ToUpperInvariant(),
    };
}
