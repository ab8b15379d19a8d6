using NortaRo.Core.Model;

namespace NortaRo.Core.Localization;

/// <summary>The reading direction of text: an explicit direction stands as it is, and
/// <see cref="TextReadingDirection.Auto"/> resolves against the course language.
/// <c>courseRightToLeft</c> is <see cref="System.Globalization.CultureInfo.IsRightToLeft"/>
/// of the course text language.</summary>
public static class TextBidi
{
    public static bool IsRightToLeft(TextReadingDirection direction, bool courseRightToLeft)
        => direction == TextReadingDirection.RightToLeft
           || (direction == TextReadingDirection.Auto && courseRightToLeft);

    /// <summary>A copy of <paramref name="text"/> with its reading direction set.
    /// When the resolved direction changes, only `left` / `right` paragraph alignment
    /// is mirrored; centre and justify are symmetric, and every run, colour and content
    /// is unchanged.</summary>
    public static RichText WithReadingDirection(RichText text, TextReadingDirection direction, bool courseRightToLeft)
    {
        ArgumentNullException.ThrowIfNull(text);
        // Mirroring depends on the resolved direction, not on the setting. Example: in a
        // right-to-left course, changing Auto to RightToLeft changes nothing visible, so no
        // alignment flips.
        var flips = IsRightToLeft(text.ReadingDirection, courseRightToLeft)
            != IsRightToLeft(direction, courseRightToLeft);
        // Works on a clone, so the text passed in is never modified.
        var copy = text.Clone();
        copy.ReadingDirection = direction;
        if (flips)
        {
            foreach (var paragraph in copy.Paragraphs)
                paragraph.Align = Mirror(paragraph.Align);
        }
        return copy;
    }

    /// <summary>The horizontal alignment a block should carry when the direction of its
    /// text changes: `left` and `right` trade places, every other value means what it
    /// says in either direction.</summary>
    public static TextAlign Mirror(TextAlign a) => a switch
    {
        TextAlign.Left => TextAlign.Right,
        TextAlign.Right => TextAlign.Left,
        _ => a,
    };
}
