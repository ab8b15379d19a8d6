using NortaRo.Core.Media.Ffmpeg;

namespace NortaRo.Core.Media.Editing;

/// <summary>Pure geometry/math for the visual crop overlay, independent of any UI.
/// Box↔video mapping plus drag hit-testing and the resize math with an optional locked
/// aspect ratio. All coordinates are in video pixels.</summary>
public static class CropMath
{
	public const int MinSide = 16;

	/// <summary>Scale + offsets that fit a video of (videoW, videoH) inside a box (Stretch=Uniform).</summary>
	public static (double Scale, double OffsetX, double OffsetY) Fit(double boxW, double boxH, double videoW, double videoH)
	{
		// A degenerate box or video gives identity scale and no offset, so callers never divide by
		// zero or get a negative scale.
		if (videoW <= 0 || videoH <= 0 || boxW <= 0 || boxH <= 0) return (1, 0, 0);
		// The smaller ratio makes the whole video fit; e.g. a 1920x1080 video in an 800x600 box
		// gives s=0.4167, offsets (0, 75).
		double s = Math.Min(boxW / videoW, boxH / videoH);
		return (s, (boxW - videoW * s) / 2.0, (boxH - videoH * s) / 2.0);
	}

	/// <summary>Which handle (or the body) is under a video-space point, given a corner/edge grab
	/// tolerance. Corners win over edges win over the body.</summary>
	public static CropHandle HitTest(CropRect r, double x, double y, double grab)
	{
		bool nearL = Math.Abs(x - r.X) <= grab, nearR = Math.Abs(x - (r.X + r.Width)) <= grab;
		bool nearT = Math.Abs(y - r.Y) <= grab, nearB = Math.Abs(y - (r.Y + r.Height)) <= grab;
		bool inH = x >= r.X - grab && x <= r.X + r.Width + grab;
		bool inV = y >= r.Y - grab && y <= r.Y + r.Height + grab;
		// Corners are checked before edges so a point near two edges picks the corner handle.
		if (nearL && nearT) return CropHandle.TopLeft;
		if (nearR && nearT) return CropHandle.TopRight;
		if (nearL && nearB) return CropHandle.BottomLeft;
		if (nearR && nearB) return CropHandle.BottomRight;
		if (nearL && inV) return CropHandle.Left;
		if (nearR && inV) return CropHandle.Right;
		if (nearT && inH) return CropHandle.Top;
		if (nearB && inH) return CropHandle.Bottom;
		// The body test is strict and edge-free, so a point exactly on an edge falls to the edge
		// checks above or returns None.
		if (x > r.X && x < r.X + r.Width && y > r.Y && y < r.Y + r.Height) return CropHandle.Move;
		return CropHandle.None;
	}

	/// <summary>A whole-frame rect for a video of the given size (the "reset" state).</summary>
	public static CropRect Full(int videoW, int videoH) => new(0, 0, videoW, videoH);

	/// <summary>Re-fit a rect to a locked aspect ratio (width/height), keeping its center and staying
	/// inside the video. ratio ≤ 0 means free (returns the rect only clamped).</summary>
	public static CropRect ApplyAspect(CropRect current, double ratio, int videoW, int videoH)
	{
		if (ratio <= 0) return Clamp(current, videoW, videoH);
		double newW = current.Width, newH = current.Height;
		// Hold the width and derive the height (or the reverse) so the result is exactly `ratio`.
		if (newW / newH > ratio) newW = newH * ratio; else newH = newW / ratio;
		double cx = current.X + current.Width / 2.0, cy = current.Y + current.Height / 2.0;
		var r = new CropRect((int)Math.Round(cx - newW / 2.0), (int)Math.Round(cy - newH / 2.0),
			(int)Math.Round(newW), (int)Math.Round(newH));
		return Clamp(r, videoW, videoH);
	}

	/// <summary>Translate a rect by (dx, dy), clamped so it stays fully inside the video.</summary>
	public static CropRect Move(CropRect r, double dx, double dy, int videoW, int videoH)
	{
		var moved = r;
		// The upper bound is floored at 0 so a rect wider than the video still clamps to X = 0
		// instead of throwing on an inverted range.
		moved.X = (int)Math.Round(Math.Clamp(r.X + dx, 0, Math.Max(0, videoW - r.Width)));
		moved.Y = (int)Math.Round(Math.Clamp(r.Y + dy, 0, Math.Max(0, videoH - r.Height)));
		return moved;
	}

	/// <summary>Resize a rect by dragging a handle, enforcing the min side and (when ratio &gt; 0) a
	/// locked aspect ratio. With a ratio, the Top/Bottom handles derive the width from the height;
	/// all other handles derive the height from the width.</summary>
	public static CropRect Resize(CropRect r, CropHandle handle, double dx, double dy, int videoW, int videoH, double ratio = 0)
	{
		double left = r.X, top = r.Y, right = r.X + r.Width, bottom = r.Y + r.Height;
		// Free-form resize: each handle moves only its own edge.
		bool moveLeft = handle is CropHandle.Left or CropHandle.TopLeft or CropHandle.BottomLeft;
		bool moveRight = handle is CropHandle.Right or CropHandle.TopRight or CropHandle.BottomRight;
		bool moveTop = handle is CropHandle.Top or CropHandle.TopLeft or CropHandle.TopRight;
		bool moveBottom = handle is CropHandle.Bottom or CropHandle.BottomLeft or CropHandle.BottomRight;
		// Each moved edge stays at least MinSide from its opposite edge and within the video.
		if (moveLeft) left = Math.Clamp(left + dx, 0, right - MinSide);
		if (moveRight) right = Math.Clamp(right + dx, left + MinSide, videoW);
		if (moveTop) top = Math.Clamp(top + dy, 0, bottom - MinSide);
		if (moveBottom) bottom = Math.Clamp(bottom + dy, top + MinSide, videoH);
		if (ratio > 0)
		{
			// Top/Bottom move only height, so height drives; every other handle drives from width.
			bool widthDrives = !(handle is CropHandle.Top or CropHandle.Bottom);
			double w = right - left, h = bottom - top;
			if (widthDrives) h = w / ratio; else w = h * ratio;     // derive the free axis
			// Scale to fit the room left inside the video, anchored at the fixed edges.
			bool growsRight = handle is CropHandle.Right or CropHandle.Top or CropHandle.Bottom or CropHandle.TopRight or CropHandle.BottomRight;
			bool growsDown = handle is CropHandle.Left or CropHandle.Right or CropHandle.Bottom or CropHandle.BottomLeft or CropHandle.BottomRight;
			// Room is measured from the anchored edge: growing right leaves videoW - left, growing
			// left leaves right itself.
			double availX = growsRight ? videoW - left : right;
			double availY = growsDown ? videoH - top : bottom;
			// Only shrinks (kk ≤ 1), so both axes fit while the ratio holds; e.g. w=1000,
			// availX=800 gives kk=0.8.
			double kk = Math.Min(1, Math.Min(availX / w, availY / h));
			w *= kk; h *= kk;
			// For ratios above 1 the width floor rises so the derived height is still at least
			// MinSide; ratio 2 gives minW 32, h 16.
			double minW = Math.Max(MinSide, MinSide * ratio);
			if (w < minW) { w = minW; h = w / ratio; }
			if (growsRight) right = left + w; else left = right - w;
			if (growsDown) bottom = top + h; else top = bottom - h;
			// Side handles keep the original vertical center rather than an anchored edge, so the
			// box grows both ways.
			if (handle is CropHandle.Left or CropHandle.Right) { double cy = r.Y + r.Height / 2.0; top = cy - h / 2.0; bottom = cy + h / 2.0; }
			if (handle is CropHandle.Top or CropHandle.Bottom) { double cx = r.X + r.Width / 2.0; left = cx - w / 2.0; right = cx + w / 2.0; }
		}
		return Clamp(new CropRect((int)Math.Round(left), (int)Math.Round(top), (int)Math.Round(right - left), (int)Math.Round(bottom - top)), videoW, videoH);
	}

	/// <summary>Final safety net: clamp to video bounds, min side, and even dimensions.</summary>
	public static CropRect Clamp(CropRect r, int videoW, int videoH)
	{
		// The lower bound is capped at the video size so a video smaller than MinSide never yields
		// an inverted clamp range.
		int w = Math.Clamp(r.Width, Math.Min(MinSide, videoW), videoW);
		int h = Math.Clamp(r.Height, Math.Min(MinSide, videoH), videoH);
		// Subtracting the remainder rounds down to even; e.g. 1081 becomes 1080.
		w -= w % 2; h -= h % 2;                      // even for codecs that require it
		int x = Math.Clamp(r.X, 0, Math.Max(0, videoW - w));
		int y = Math.Clamp(r.Y, 0, Math.Max(0, videoH - h));
		// The floor of 2 keeps a nonzero even size even for a tiny or zero-sized video.
		return new CropRect(x, y, Math.Max(2, w), Math.Max(2, h));
	}
}
