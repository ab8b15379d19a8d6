using NortaRo.Core.Model;

namespace NortaRo.Core.Export;

public sealed record SlideImageOptions(
    IReadOnlyList<string> SlideIds,
    string OutputFolder,
    ImageFormat Format = ImageFormat.Png,
    double Scale = 1.0,
    int? TargetWidth = null,
    IReadOnlySet<Breakpoint>? Breakpoints = null,
    int JpegQuality = 90)
{
    /// <summary>Hard cap per side — past this every image library this app touches starts to fight you.</summary>
    public const int MaxSide = 8192;
    public const double MinScale = 0.1;
    public const double MaxScale = 4.0;

    /// <summary>
    /// The breakpoints to actually render, always in a stable order. An empty or missing set
    /// means "just the canvas" so callers never have to special-case it.
    /// </summary>
    public IReadOnlyList<Breakpoint> EffectiveBreakpoints =>
        Breakpoints is { Count: > 0 } set
            ? new[] { Breakpoint.Desktop, Breakpoint.Tablet, Breakpoint.Mobile }.Where(set.Contains).ToList()
            : [Breakpoint.Desktop];

    public string Extension => Format == ImageFormat.Jpeg ? "jpg" : "png";
}

public static class ImageSizing
{
    /// <summary>
    /// The pixel size of an export. <paramref name="targetWidth"/> wins over <paramref name="scale"/>
    /// when given — authors think in "1920 wide", not "2x".
    /// </summary>
    public static (int Width, int Height) PixelSize(double canvasWidth, double canvasHeight, double scale, int? targetWidth)
    {
        // A zero or negative canvas side yields a 1×1 image rather than a division by zero.
        if (canvasWidth <= 0 || canvasHeight <= 0) return (1, 1);

        // A target width skips the scale clamp and can exceed 4x. A 1280×720 canvas with a target
        // of 1920 gives factor 1.5, or 1920×1080. A scale of 10 is clamped to 4, giving 5120×2880.
        var factor = targetWidth is > 0 ? targetWidth.Value / canvasWidth : Math.Clamp(scale, SlideImageOptions.MinScale, SlideImageOptions.MaxScale);
        var w = canvasWidth * factor;
        var h = canvasHeight * factor;

        // Scale the pair down together so the aspect ratio never drifts.
        var longest = Math.Max(w, h);
        if (longest > SlideImageOptions.MaxSide)
        {
            // A 4000×1000 canvas at scale 4 gives 16000×4000. The ratio 0.512 brings that to
            // 8192×2048.
            var ratio = SlideImageOptions.MaxSide / longest;
            w *= ratio;
            h *= ratio;
        }

        // Rounding very small sizes could reach 0, so each side is kept at 1 or more.
        return (Math.Max(1, (int)Math.Round(w)), Math.Max(1, (int)Math.Round(h)));
    }

    /// <summary>
    /// Desktop gets no suffix, so desktop files carry no breakpoint tag in ForSlide.
    /// </summary>
    public static string? Suffix(Breakpoint bp) => bp switch
    {
        Breakpoint.Tablet => "tablet",
        Breakpoint.Mobile => "mobile",
        _ => null,
    };
}
