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
}
