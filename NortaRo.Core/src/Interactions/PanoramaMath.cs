using NortaRo.Core.Model;

namespace NortaRo.Core.Interactions;

/// <summary>One cell of a panorama view: its rectangle on the picture as fractions (X0, Y0 to X1, Y1)
/// and the patch of the equirectangular texture it shows (U, V, Width, Height).</summary>
public readonly record struct PanoramaCell(double X0, double Y0, double X1, double Y1, double U, double V,
	double Width, double Height);

/// <summary>
/// 360 degree views over an equirectangular panorama, and the geometry the preview uses.
///
/// <para>A view is defined by a yaw, a pitch and a vertical field of view, all in degrees. Yaw wraps
/// into -180..180; the pitch taken from a picture is clamped to a quarter turn each way.</para>
///
/// <para>Everything is pure and deterministic: the same view yields the same cells every time.</para>
/// </summary>
public static class PanoramaMath
{
	/// <summary>The largest pitch a view may take, and the tighter limit for a view's own centre.</summary>
	public const double MaxPitch = 90;
	/// <summary>
	/// The limit for a view's own centre, kept short of straight up or down where the view's right
	/// and up axes would lose their meaning.
	/// </summary>
	public const double MaxViewPitch = 85;
	/// <summary>
	/// The least depth along the view's axis a direction may have to be drawn; nearer zero the
	/// division by depth would blow up the projected position.
	/// </summary>
	public const double MinDepth = 0.05;
	/// <summary>Degrees to the radians the render maths runs in. Everything in this class takes and
	/// returns degrees; one conversion at the edge keeps the rest readable.</summary>
	private const double Deg = Math.PI / 180;

	/// <summary>
	/// The picture shape a view's field of view is defined for (16:9). A wider picture keeps the
	/// declared field; see <see cref="CoverFov"/>.
	/// </summary>
	public const double ReferenceAspect = 16.0 / 9;

	/// <summary>
	/// Wraps a yaw into -180..180, with 180 itself coming back as -180; NaN or infinity becomes 0.
	/// For example 190 gives -170 and -190 gives 170.
	/// </summary>
	public static double WrapYaw(double yaw)
	{
		if (double.IsNaN(yaw) || double.IsInfinity(yaw)) { return 0; }
		var wrapped = (yaw + 180) % 360;
		// The C# remainder keeps the sign of the dividend, so a negative yaw needs a full turn
		// added back.
		if (wrapped < 0) { wrapped += 360; }
		return wrapped - 180;
	}

	/// <summary>The ray a direction is, as a unit vector, with y up.</summary>
	public static (double X, double Y, double Z) Direction(double yaw, double pitch)
	{
		var yp = yaw * Deg;
		var pp = pitch * Deg;
		return (Math.Sin(yp) * Math.Cos(pp), Math.Sin(pp), Math.Cos(yp) * Math.Cos(pp));
	}

	/// <summary>
	/// Where a world direction falls on a view's picture, scaled so the picture's edges are at -1 and 1,
	/// and whether it is in front of the viewer at all: a direction whose depth along the view's axis is
	/// below <see cref="MinDepth"/> is reported as not on the picture.
	/// </summary>
	public static (double X, double Y, bool Front) Project(
		double yaw, double pitch, double viewYaw, double viewPitch, double fov, double aspect)
	{
		var p = Direction(yaw, pitch);

		// the viewer's axes: to the right of the view, above it, and straight ahead
		var yv = viewYaw * Deg;
		var pv = viewPitch * Deg;
		// The right axis stays level (no y part), so a view never rolls.
		var right = (X: Math.Cos(yv), Y: 0.0, Z: -Math.Sin(yv));
		var up = (X: -Math.Sin(yv) * Math.Sin(pv), Y: Math.Cos(pv), Z: -Math.Cos(yv) * Math.Sin(pv));
		var ctr = Direction(viewYaw, viewPitch);
		var depth = p.X * ctr.X + p.Y * ctr.Y + p.Z * ctr.Z;

		// Behind or beside the viewer: the screen position is meaningless, so a dummy point is
		// returned with Front false.
		if (depth < MinDepth) { return (0, 0, false); }
		var half = Math.Tan((fov * Deg) / 2);
		// Dividing by the aspect makes the picture's horizontal edges land at -1 and 1; the 0.01
		// floor keeps a zero or negative aspect from dividing by zero.
		var sx = (p.X * right.X + p.Y * right.Y + p.Z * right.Z) / depth / (half * Math.Max(0.01, aspect));
		var sy = (p.X * up.X + p.Y * up.Y + p.Z * up.Z) / depth / half;

		return (sx, sy, true);
	}

	/// <summary>The point of the equirectangular texture (as 0-1 fractions across and down) that a
	/// point on a view's picture shows. The picture plane is placed one unit ahead and the ray through
	/// the point is turned into texture coordinates.</summary>
	public static (double Yaw, double Pitch) Sample(double x, double y, double viewYaw, double viewPitch, double fov, double aspect)
	{
		var yv = viewYaw * Deg;
		var pv = viewPitch * Deg;
		var half = Math.Tan((fov * Deg) / 2);
		// The inverse of Project: picture coordinates -1..1 back out to a point on the plane one
		// unit ahead.
		var sx = x * half * Math.Max(0.01, aspect);
		var sy = y * half;
		const double depth = 1;
		var right = (X: Math.Cos(yv), Z: -Math.Sin(yv));
		var up = (X: -Math.Sin(yv) * Math.Sin(pv), Y: Math.Cos(pv), Z: -Math.Cos(yv) * Math.Sin(pv));
		var ctr = Direction(viewYaw, viewPitch);
		var dx = sx * right.X + sy * up.X + depth * ctr.X;
		var dy = sy * up.Y + depth * ctr.Y;
		var dz = sx * right.Z + sy * up.Z + depth * ctr.Z;
		var length = Math.Sqrt(dx * dx + dy * dy + dz * dz);
		var yaw = Math.Atan2(dx, dz);
		// Clamped because rounding can push the ratio a hair past 1, where Asin returns NaN.
		var pitch = Math.Asin(Math.Clamp(dy / length, -1, 1));

		// Yaw -pi..pi maps to 0..1 across and pitch +pi/2..-pi/2 to 0..1 down, matching
		// FromPicture.
		return (yaw / (2 * Math.PI) + 0.5, 0.5 - pitch / Math.PI);
	}

	/// <summary>The direction a point of an equirectangular picture stands for: the yaw runs from -180
	/// at the left to +180 at the right, the pitch from +90 at the top to -90 at the bottom.</summary>
	public static (double Yaw, double Pitch) FromPicture(double u, double v) =>
		(WrapYaw((u - 0.5) * 360), Math.Clamp((0.5 - v) * 180, -MaxPitch, MaxPitch));

	/// <summary>
	/// The vertical field a view needs on a picture wider than <see cref="ReferenceAspect"/>: at or
	/// below that shape it is the declared field, and it narrows as the picture grows wider, so the
	/// horizontal extent stays what the reference shape would show.
	/// </summary>
	public static double CoverFov(double fov, double aspect)
	{
		if (double.IsNaN(aspect) || aspect <= ReferenceAspect) { return fov; }
		// Keeps tan(half horizontal field) fixed: with a 90 degree field on a 32:9 picture, tan 45
		// times 16/9 divided by 32/9 is 0.5, giving about 53.1 degrees.
		return 2 * Math.Atan(Math.Tan((fov * Deg) / 2) * ReferenceAspect / aspect) / Deg;
	}

	/// <summary>
	/// The picture of a view, as a grid of cells a caller draws one by one. Each cell's texture patch is
	/// sampled at the middles of its edges (see <see cref="Sample"/>); a patch that crosses the seam of
	/// the panorama is unwrapped so its width stays the short way round.
	/// </summary>
	public static IReadOnlyList<PanoramaCell> ViewCells(
		double viewYaw, double viewPitch, double fov, double aspect, int columns, int rows)
	{
		// Zero or negative counts still give one cell, so the list is never empty.
		columns = Math.Max(1, columns);
		rows = Math.Max(1, rows);
		var cells = new List<PanoramaCell>(columns * rows);
		for (var r = 0; r < rows; r++)
		{
			var topFraction = (double)r / rows;
			var bottomFraction = (double)(r + 1) / rows;
			// Picture y runs +1 at the top to -1 at the bottom, while the cell fractions run
			// downward.
			var yTop = 1 - 2 * topFraction;
			var yBottom = 1 - 2 * bottomFraction;
			var yMid = (yTop + yBottom) / 2;
			for (var c = 0; c < columns; c++)
			{
				var left = (double)c / columns;
				var right = (double)(c + 1) / columns;
				var xLeft = 2 * left - 1;
				var xRight = 2 * right - 1;
				var xMid = (xLeft + xRight) / 2;
				var (uLeft, _) = Sample(xLeft, yMid, viewYaw, viewPitch, fov, aspect);
				var (uRight, _) = Sample(xRight, yMid, viewYaw, viewPitch, fov, aspect);
				var deltaU = uRight - uLeft;
				// A cell straddling the seam jumps by nearly a whole turn; adding or taking one
				// turn gives the short way round, such as 0.98 to 0.02 becoming a width of 0.04.
				if (deltaU <= -0.5) { deltaU += 1; }
				else if (deltaU > 0.5) { deltaU -= 1; }
				var (_, vTop) = Sample(xMid, yTop, viewYaw, viewPitch, fov, aspect);
				var (_, vBottom) = Sample(xMid, yBottom, viewYaw, viewPitch, fov, aspect);
				// The start is brought into 0..1; with the width, the patch may run past 1 and
				// rely on the texture repeating.
				var uStart = uLeft - Math.Floor(uLeft);
				// Taken as the smaller of the two so the height stays positive whichever edge
				// samples higher.
				var vStart = Math.Min(vTop, vBottom);
				var deltaV = Math.Abs(vBottom - vTop);
				cells.Add(new PanoramaCell(left, topFraction, right, bottomFraction,
					uStart, vStart,
					Math.Max(1e-6, Math.Abs(deltaU)), Math.Max(1e-6, deltaV)));
			}
		}
		return cells;
	}

	/// <summary>A rectangle that looks like an equirectangular picture, for offering the 360 toggle. The
	/// view still decides whether it really holds together.</summary>
	public static bool LooksEquirectangular(int width, int height) =>
		width > 0 && height > 0 && Math.Abs((double)width / height - 2) < 0.15;

}
