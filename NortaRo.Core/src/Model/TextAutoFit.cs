namespace NortaRo.Core.Model;

/// <summary>
/// Text-fit rules. A text box resizes to its content only while
/// it is in <see cref="SizeMode.Hug"/>.
/// </summary>
public static class TextAutoFit
{
    /// <summary>
    /// A text box needs both AutoHeight and Hug. A shape needs text support and Hug. Any other
    /// object never resizes.
    /// </summary>
    public static bool ResizesToFit(SlideObject o) => o switch
    {
        TextBoxObject t => t.AutoHeight && t.HeightMode == SizeMode.Hug,
        ShapeObject s => s.SupportsText && s.HeightMode == SizeMode.Hug,
        _ => false
    };

    /// <summary>
    /// This reports whether fitting is possible at all, regardless of the current size mode.
    /// </summary>
    public static bool CanResizeToFit(SlideObject o) => o is TextBoxObject or ShapeObject { SupportsText: true };
}
