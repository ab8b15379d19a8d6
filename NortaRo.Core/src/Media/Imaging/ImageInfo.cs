namespace NortaRo.Core.Media.Imaging;

/// <summary>
/// What the source file actually is.
/// </summary>
/// <param name="Format">The detected container.</param>
/// <param name="Width">Encoded pixel width of frame one.</param>
/// <param name="Height">Encoded pixel height of frame one.</param>
/// <param name="FrameCount">Animation frames; 1 for a still.</param>
/// <param name="HasAlpha">True when the format can hold transparency.</param>
/// <param name="Orientation">EXIF orientation, or <see cref="ImageOrientation.Normal"/>.</param>
/// <param name="Bytes">Source file size.</param>
public sealed record ImageInfo(
    ImageFormatKind Format,
    int Width,
    int Height,
    int FrameCount,
    bool HasAlpha,
    ImageOrientation Orientation,
    long Bytes)
{
    /// <summary>True when the displayed image is the encoded one turned on its side.</summary>
    public bool SwapsAxes => Orientation is ImageOrientation.Rotated90
        or ImageOrientation.Rotated90Mirrored or ImageOrientation.Rotated270
        or ImageOrientation.Rotated270Mirrored;

    /// <summary>True when an EXIF orientation needs baking into the pixels.</summary>
    public bool NeedsOrientation => Orientation > ImageOrientation.Normal;

    /// <summary>Width as displayed, after orientation.</summary>
    public int DisplayWidth => SwapsAxes ? Height : Width;

    /// <summary>Height as displayed, after orientation.</summary>
    public int DisplayHeight => SwapsAxes ? Width : Height;

    /// <summary>The larger encoded edge.</summary>
    public int LongEdge => System.Math.Max(Width, Height);
}
