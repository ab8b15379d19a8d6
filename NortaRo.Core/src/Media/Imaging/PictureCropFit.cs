namespace NortaRo.Core.Media.Imaging;

/// <summary>A picture's crop margins, each a percentage of its side.</summary>
public readonly record struct CropPercents(double Left, double Top, double Right, double Bottom);

/// <summary>
/// The Fill, Fit and Crop to Aspect Ratio sums of the Format Picture ribbon: crops that make the
/// picture's shown part take a shape without stretching, and frames that match it.
/// </summary>
public static class PictureCropFit
{
    /// <summary>The aspect ratios offered (width, height).</summary>
    public static IReadOnlyList<(int, int)> Ratios { get; } =
        [(1, 1), (2, 3), (3, 2), (3, 4), (4, 3), (3, 5), (5, 3), (4, 5), (5, 4), (9, 16), (16, 9), (16, 10)];

    /// <summary>The centred crop that leaves a part of <paramref name="aspect"/> (width/height).</summary>
    public static CropPercents CenteredCrop(double pixelWidth, double pixelHeight, double aspect)
    {
        if (pixelWidth <= 0 || pixelHeight <= 0 || !(aspect > 0)) return new(0, 0, 0, 0);
        double picture = pixelWidth / pixelHeight;
        // Too wide: the sides go; too tall: the top and bottom go.
        if (picture > aspect)
        {
            double side = (1 - aspect / picture) * 50;
            return new(side, 0, side, 0);
        }
        double edge = (1 - picture / aspect) * 50;
        return new(0, edge, 0, edge);
    }

    /// <summary>Fill: the crop that shows the picture over the whole frame without stretching.</summary>
    public static CropPercents Fill(double pixelWidth, double pixelHeight, double frameWidth, double frameHeight) =>
        frameWidth > 0 && frameHeight > 0 ? CenteredCrop(pixelWidth, pixelHeight, frameWidth / frameHeight) : new(0, 0, 0, 0);

    /// <summary>Fit: the frame, inside the old one and about its centre, that shows the whole
    /// picture without stretching.</summary>
    public static (double X, double Y, double Width, double Height) Fit(double pixelWidth, double pixelHeight,
        double x, double y, double width, double height)
    {
        if (pixelWidth <= 0 || pixelHeight <= 0) return (x, y, width, height);
        return Inside(pixelWidth / pixelHeight, x, y, width, height);
    }

    /// <summary>Crop to a ratio: the centred crop and the frame of that shape inside the old
    /// one; null when the ratio or the frame is not usable.</summary>
    public static (CropPercents Crop, double X, double Y, double Width, double Height)? ToAspect(
        double pixelWidth, double pixelHeight, double aspect, double x, double y, double width, double height)
    {
        if (!(aspect > 0) || width <= 0 || height <= 0 || pixelWidth <= 0 || pixelHeight <= 0) return null;
        var (nx, ny, nw, nh) = Inside(aspect, x, y, width, height);
        return (CenteredCrop(pixelWidth, pixelHeight, aspect), nx, ny, nw, nh);
    }

    private static (double X, double Y, double Width, double Height) Inside(double aspect,
        double x, double y, double width, double height)
    {
        double w = width, h = height;
        if (w / h > aspect) w = h * aspect;
        else h = w / aspect;
        return (x + (width - w) / 2, y + (height - h) / 2, w, h);
    }
}
