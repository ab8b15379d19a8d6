namespace NortaRo.Core.Media.Imaging;

/// <summary>What to produce and how.</summary>
public sealed record ImageEncodeOptions
{
    /// <summary>Output container.</summary>
    public required ImageEncodeFormat Format { get; init; }

    /// <summary>Encoder quality 1-100.</summary>
    public int Quality { get; init; } = 90;

    /// <summary>Widest edge after resize; 0 keeps the source size.</summary>
    public int MaxWidth { get; init; }

    /// <summary>Tallest edge after resize; 0 keeps the source size. With <see cref="MaxWidth"/> the result fits inside both.</summary>
    public int MaxHeight { get; init; }

    /// <summary>Bake the EXIF rotation into the pixels.</summary>
    public bool AutoOrient { get; init; } = true;

    /// <summary>Drop EXIF, color profiles and text chunks.</summary>
    public bool StripMetadata { get; init; } = true;

    /// <summary>Frame of an animation to keep; 0 keeps them all.</summary>
    public int Frame { get; init; }

    /// <summary>Brightness, contrast, saturation, gamma and sharpening; null leaves the pixels untouched.</summary>
    public PictureAdjust? Adjust { get; init; }

    /// <summary>A fractional crop applied before resizing.</summary>
    public ImageCropPercent? Crop { get; init; }
}

/// <summary>
/// A crop expressed in percent of each side, so it is independent of pixel
/// size and survives a resize.
/// </summary>
/// <param name="Left">Percent cut from the left edge.</param>
/// <param name="Top">Percent cut from the top edge.</param>
/// <param name="Right">Percent cut from the right edge.</param>
/// <param name="Bottom">Percent cut from the bottom edge.</param>
public sealed record ImageCropPercent(double Left, double Top, double Right, double Bottom)
{
    /// <summary>True when every edge is zero, so there is nothing to cut.</summary>
    public bool IsEmpty => Left <= 0 && Top <= 0 && Right <= 0 && Bottom <= 0;

    /// <summary>The crop as absolute pixels of an image <paramref name="width"/> by <paramref name="height"/>.</summary>
    public (int X, int Y, int Width, int Height) PixelRect(int width, int height)
    {
        // Right and Bottom are cut amounts, not edge positions; each percent is clamped to 0-100
        // first, so a negative or oversized value cuts nothing or the whole side. Example: width
        // 1000, Left 10, Right 25 gives x 100, w 250, result width 650.
        var x = (int)System.Math.Round(width * System.Math.Clamp(Left, 0, 100) / 100);
        var y = (int)System.Math.Round(height * System.Math.Clamp(Top, 0, 100) / 100);
        var w = (int)System.Math.Round(width * System.Math.Clamp(Right, 0, 100) / 100);
        // Opposite cuts that sum past 100 are not rejected here; the width and height floor below
        // absorbs them. Example: height 200, Top 60, Bottom 60 gives 200 - 120 - 120, so the
        // height falls back to 1.
        var h = (int)System.Math.Round(height * System.Math.Clamp(Bottom, 0, 100) / 100);
        // Keeps the origin inside the image even when Left is 100 or the image is tiny; Max guards
        // a zero width so the clamp range stays valid.
        x = System.Math.Clamp(x, 0, System.Math.Max(0, width - 1));
        y = System.Math.Clamp(y, 0, System.Math.Max(0, height - 1));
        // Never crop to nothing; a one-pixel image is the floor.
        return (x, y, System.Math.Max(1, width - x - w), System.Math.Max(1, height - y - h));
    }
}

/// <summary>What a conversion produced.</summary>
/// <param name="Width">Output pixel width.</param>
/// <param name="Height">Output pixel height.</param>
/// <param name="Bytes">Output file size.</param>
/// <param name="Format">The container actually written.</param>
public sealed record ImageConvertResult(int Width, int Height, long Bytes, ImageEncodeFormat Format);

/// <summary>
/// Deliberately rejected by a media-validation gate. Unlike a bare
/// <see cref="System.IO.IOException"/> from a bad path, this means
/// "the input was readable but refused".
/// </summary>
public sealed class ImageRejectedException : System.IO.IOException
{
    /// <summary>
    /// Deriving from IOException lets callers that catch IOException still see a refusal, so a
    /// handler that must tell the two apart has to catch this type first.
    /// </summary>
    public ImageRejectedException(string message, System.Exception? inner = null) : base(message, inner) { }
}
