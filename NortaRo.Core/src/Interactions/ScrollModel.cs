using NortaRo.Core.Model;

namespace NortaRo.Core.Interactions;

/// <summary>How far a scroll region can move, and where its thumb sits. When the options reveal the
/// content, the shown offset is zero; otherwise the chosen preview offset is shown, clamped to the
/// content's range.</summary>
public static class ScrollModel
{
	/// <summary>
	/// Pixels moved per arrow-key press.
	/// </summary>
	public const double KeyStep = 48;
	/// <summary>
	/// A page step moves 90% of the frame, leaving a strip of the previous view in sight.
	/// </summary>
	public const double PageFraction = 0.9;
	/// <summary>The smallest a frame may be made in the editor.</summary>
	public const double MinFrameHeight = 48;
	/// <summary>The size a new scroll panel starts at.</summary>
	public const double DefaultWidth = 520;
	public const double DefaultHeight = 260;
	/// <summary>
	/// The thumb never shrinks below this many pixels, however long the content.
	/// </summary>
	private const double ScrollbarMinThumb = 20;
	/// <summary>The largest scroll the content allows: its bottom (plus bottom padding) beyond where
	/// the frame ends. Zero when the content fits.</summary>
	public static double MaxScroll(double contentBottom, double frameBottom, double paddingBottom) =>
		Math.Max(0, contentBottom + Math.Max(0, paddingBottom) - frameBottom);

	/// <summary>The offset a view shows: the preview position, clamped to the content's range, or zero
	/// when the content is revealed.</summary>
	public static double PreviewOffset(ScrollOptions options, double maxScroll) =>
		options.RevealContent ? 0 : Math.Clamp(options.PreviewOffset, 0, Math.Max(0, maxScroll));

	/// <summary>The scrollbar thumb's top and height for a frame, its content and the current offset.
	/// When the content fits, the thumb fills the frame.</summary>
	public static (double Top, double Height) Thumb(double frameHeight, double contentHeight, double offset)
	{
		// A frame of zero or less also returns early, which keeps maxScroll below from being zero
		// or negative.
		if (contentHeight <= frameHeight || frameHeight <= 0) { return (0, frameHeight); }
		// The thumb is to the frame as the frame is to the content: a 200 frame over 800 content
		// gives a 50 thumb.
		var size = Math.Max(ScrollbarMinThumb, frameHeight * frameHeight / contentHeight);
		var track = frameHeight - size;
		var maxScroll = contentHeight - frameHeight;
		// A clamped fraction keeps an out-of-range offset from placing the thumb past the track.
		return (track * Math.Clamp(offset / maxScroll, 0, 1), size);
	}

	/// <summary>Whether there is anything to scroll.</summary>
	public static bool Overflows(double maxScroll) =>
		maxScroll > 0.5;
}
