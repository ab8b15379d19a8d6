namespace NortaRo.Core.Media.Imaging;

public enum ImageOrientation
{
    /// <summary>
    /// Undefined comes first, so a value that was never set reads as Undefined rather than as a
    /// real orientation.
    /// </summary>
    Undefined,
    TopLeft,
    TopRight,
    BottomRight,
    BottomLeft,
    LeftTop,
    RightTop,
    RightBottom,
    LeftBottom,

    // The same orientations by what they do to the picture.
    Normal = TopLeft,
    Rotated90 = RightTop,
    Rotated90Mirrored = RightBottom,
    Rotated270 = LeftBottom,
    Rotated270Mirrored = LeftTop,
}
