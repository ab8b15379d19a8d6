/*
 * Turns a model view's Euler angles, zoom, pan and field of view into the matrices that place a
 * model on screen, and works back from projected points to new view settings. Rotations are
 * row-major 3×3 arrays built by RotationMatrix, combined with Multiply3 and read back by
 * EulerFromMatrix, so Tumble, Compose and NearestPreset work on matrices rather than adding
 * angles. ModelMatrixFrom scales the bounds sphere to radius 1 and Camera sets its distance to
 * frame that unit sphere, so Project and Hotspot build both from the same bounds and aspect.
 * FitToFrame and FitFrameToModel project sampled points, such as those from SamplePoints, to
 * choose zoom, pan and frame size.
 */
namespace NortaRo.Core.Models3D;

public static class ModelViewMath
{
    /// <summary>
    /// Headroom used by Camera: the radius-1 model sphere is framed as if it had radius 1.05.
    /// </summary>
    public const double FitMargin = 1.05;
    /// <summary>
    /// Default tumble rate: a 10-pixel drag turns 5 degrees.
    /// </summary>
    public const double DegreesPerPixel = 0.5;
    public const double KeyStepDegrees = 15;
    /// <summary>
    /// Multiplier from degrees to radians; dividing by it converts back.
    /// </summary>
    private const double Deg = Math.PI / 180;
    /// <summary>
    /// Default fraction of the frame the fitted model spans; 0.92 leaves about 4% margin on each
    /// side.
    /// </summary>
    public const double FrameFill = 0.92;
    /// <summary>
    /// Lower bound for each side of the frame FitFrameToModel returns.
    /// </summary>
    public const double MinFitFrame = 24;

    /// <summary>
    /// Maps any angle into (-180, 180], and NaN or infinity gives 0; for example 190 becomes -170
    /// and -540 becomes 180.
    /// </summary>
    public static double WrapDegrees(double degrees)
    {
        if (!double.IsFinite(degrees))
        {
            return 0;
        }
        // C# % keeps the sign of the dividend, so wrapped lies in (-360, 360) and one correction
        // step is enough.
        var wrapped = degrees % 360;
        if (wrapped > 180)
        {
            wrapped -= 360;
        }
        else if (wrapped <= -180)
        {
            wrapped += 360;
        }
        // Values within 1e-9 of zero snap to exactly 0, which also turns -0 into 0, hiding
        // rounding noise from matrix round trips.
        return Math.Abs(wrapped) < 0.000000001 ? 0 : wrapped;
    }

    /// <summary>
    /// Row-major 3×3 matrix for Rx(x)·Ry(y)·Rz(z), angles in degrees; m[2] is sin y, which
    /// EulerFromMatrix relies on to recover the angles.
    /// </summary>
    public static double[] RotationMatrix(double xDeg, double yDeg, double zDeg)
    {
        var cx = Math.Cos(xDeg * Deg);
        var sx = Math.Sin(xDeg * Deg);
        var cy = Math.Cos(yDeg * Deg);
        var sy = Math.Sin(yDeg * Deg);
        var cz = Math.Cos(zDeg * Deg);
        var sz = Math.Sin(zDeg * Deg);
        var ryzx = cx * cz;
        var ryzy = cx * sz;
        var rxzx = sx * cz;
        var rxzy = sx * sz;
        return new[]
        {
            cy * cz, -cy * sz, sy,
            ryzy + rxzx * sy,
            ryzx - rxzy * sy, -sx * cy,
            rxzy - ryzx * sy,
            rxzx + ryzy * sy, cx * cy,
        };
    }

    /// <summary>
    /// Row-major 3×3 product m·n; both inputs need at least nine entries and neither is changed.
    /// </summary>
    public static double[] Multiply3(double[] m, double[] n)
    {
        var result = new double[9];
        for (var i = 0; i < 3; i++)
        {
            for (var j = 0; j < 3; j++)
            {
                result[i * 3 + j] = m[i * 3] * n[j] + m[i * 3 + 1] * n[3 + j] + m[i * 3 + 2] * n[6 + j];
            }
        }
        return result;
    }

    /// <summary>Euler angles (degrees), wrapped, rounded to 4 dp.</summary>
    public static (double X, double Y, double Z) EulerFromMatrix(double[] m)
    {
        // Clamping keeps Asin defined when rounding pushes sin y just past ±1.
        var s2 = Math.Clamp(m[2], -1, 1);
        var y = Math.Asin(s2);
        double x;
        double z;
        // Away from y = ±90, Atan2 cancels the shared cos y factor; e.g. m[5] = -sin x·cos y and
        // m[8] = cos x·cos y give x directly.
        if (Math.Abs(s2) < 0.9999999)
        {
            x = Math.Atan2(-m[5], m[8]);
            z = Math.Atan2(-m[1], m[0]);
        }
        else
        {
            // Near y = ±90 the x and z turns share an axis, so z is fixed at 0 and m[7], m[4] give
            // the sine and cosine of the combined x±z turn, all assigned to x.
            x = Math.Atan2(m[7], m[4]);
            z = 0;
        }
        return (Round(WrapDegrees(x / Deg)), Round(WrapDegrees(y / Deg)), Round(WrapDegrees(z / Deg)));
    }

    /// <summary>
    /// Horizontal pixels turn about the screen's Y axis and vertical pixels about its X axis;
    /// left-multiplying onto the current matrix applies the turn in view axes, so a drag moves the
    /// model the same way whatever its present orientation.
    /// </summary>
    public static ModelView Tumble(ModelView view, double dxPixels, double dyPixels, double degreesPerPixel = DegreesPerPixel)
    {
        var screen = RotationMatrix(0, dxPixels * degreesPerPixel, 0);
        var vertical = RotationMatrix(dyPixels * degreesPerPixel, 0, 0);
        var current = RotationMatrix(view.RotationX, view.RotationY, view.RotationZ);
        // Applied to a vector, the current rotation acts first, then the vertical turn, then the
        // horizontal one.
        var e = EulerFromMatrix(Multiply3(Multiply3(screen, vertical), current));
        return view with { RotationX = e.X, RotationY = e.Y, RotationZ = e.Z };
    }

    /// <summary>
    /// Like Tumble but with a degree delta about all three axes, also applied in view axes,
    /// returning only the resulting angles.
    /// </summary>
    public static (double X, double Y, double Z) Compose(ModelView view, double dx, double dy, double dz)
    {
        return EulerFromMatrix(Multiply3(RotationMatrix(dx, dy, dz),
            RotationMatrix(view.RotationX, view.RotationY, view.RotationZ)));
    }

    /// <summary>Camera basis: distance, near/far, field angles and the clip matrix.</summary>
    public static ModelCamera Camera(ModelView view, double aspect)
    {
        // A non-finite or non-positive aspect falls back to square.
        aspect = double.IsFinite(aspect) && aspect > 0 ? aspect : 1;
        var fieldOfViewY = Math.Clamp(view.FieldOfView, 5, 90);
        var zoom = Math.Clamp(view.Zoom, 0.2, 5);
        var tangent = Math.Tan(fieldOfViewY * Deg / 2);
        // Uses the narrower half-field: the horizontal one when aspect < 1, otherwise the
        // vertical.
        var tangentX = Math.Min(tangent * aspect, tangent);
        var halfAngle = Math.Atan(tangentX);
        // Distance at which a sphere of radius FitMargin just touches the narrower field; with 60°
        // and aspect 1, sin 30° = 0.5 gives 2.1. Zoom does not move the camera.
        var distance = FitMargin / Math.Sin(halfAngle);
        // Near and far sit 1.5 units either side of the center, enclosing the radius-1.05 sphere,
        // with near floored at 0.01; distance 2.1 gives 0.6 and 3.6.
        var near = Math.Max(0.01, distance - 1.5);
        var far = distance + 1.5;
        // Zoom narrows the field instead: zoom 2 halves the tangent, doubling on-screen size, and
        // the reported field angles reflect that.
        var tanZoom = tangent / zoom;
        var fovYDeg = 2 * Math.Atan(tanZoom) / Deg;
        var fovXDeg = 2 * Math.Atan(tanZoom * aspect) / Deg;
        var scale = 1 / tanZoom;
        var pan = (Math.Clamp(view.PanX, -1, 1), Math.Clamp(view.PanY, -1, 1));
        // Row-major OpenGL-style perspective; the pan terms in the third column are divided by w =
        // -z, so they shift NDC x by +2·PanX and y by -2·PanY at any depth.
        var projection = new[]
        {
            scale / aspect, 0, -2 * pan.Item1, 0,
            0, scale, 2 * pan.Item2, 0,
            0, 0, (far + near) / (near - far), 2 * far * near / (near - far),
            0, 0, -1, 0,
        };
        return new ModelCamera(distance, fovYDeg, fovXDeg, near, far, projection);
    }

    /// <summary>rotation * diag(1/r) * T(-c).</summary>
    public static double[] ModelMatrix(ModelView view, ModelBounds bounds)
    {
        return ModelMatrixFrom(RotationMatrix(view.RotationX, view.RotationY, view.RotationZ), bounds);
    }

    /// <summary>
    /// r is a row-major 3×3 rotation; the row-major 4×4 result maps a point p to r·(p - c)/radius,
    /// so the bounds sphere becomes the unit sphere Camera frames.
    /// </summary>
    public static double[] ModelMatrixFrom(double[] r, ModelBounds bounds)
    {
        var s = 1 / bounds.Radius;
        var c = bounds.Center;
        var m = new double[16];
        for (var i = 0; i < 3; i++)
        {
            m[i * 4] = r[i * 3] * s;
            m[i * 4 + 1] = r[i * 3 + 1] * s;
            m[i * 4 + 2] = r[i * 3 + 2] * s;
            // Translation column: the rotated center, negated and scaled.
            m[i * 4 + 3] = -(r[i * 3] * c.X + r[i * 3 + 1] * c.Y + r[i * 3 + 2] * c.Z) * s;
        }
        m[15] = 1;
        return m;
    }

    /// <summary>Screen position in NDC plus the front-facing test, `rotation` and the camera taken independently.</summary>
    public static (double X, double Y, bool FrontFacing) Hotspot(Vec3 p, Vec3 n, double[] rotation,
        ModelView view, ModelBounds bounds, double aspect)
    {
        // Only the camera comes from view; orientation comes from rotation, which need not match
        // view's angles.
        var model = ModelMatrixFrom(rotation, bounds);
        var camera = Camera(view, aspect);
        var vx = model[0] * p.X + model[1] * p.Y + model[2] * p.Z + model[3];
        var vy = model[4] * p.X + model[5] * p.Y + model[6] * p.Z + model[7];
        var vz = model[8] * p.X + model[9] * p.Y + model[10] * p.Z + model[11];
        // The normal is rotated but not scaled or translated, since the uniform scale does not
        // change its direction.
        var nx = rotation[0] * n.X + rotation[1] * n.Y + rotation[2] * n.Z;
        var ny = rotation[3] * n.X + rotation[4] * n.Y + rotation[5] * n.Z;
        var nz = rotation[6] * n.X + rotation[7] * n.Y + rotation[8] * n.Z;
        // The camera sits at (0, 0, Distance) here, and the point faces it when the rotated normal
        // has a positive dot product with the point-to-camera vector.
        var frontFacing = nx * -vx + ny * -vy + nz * (camera.Distance - vz) > 0;
        // Moves into camera space, where the camera is at the origin looking down -z.
        var dz = vz - camera.Distance;
        var proj = camera.Projection;
        var ex = proj[0] * vx + proj[1] * vy + proj[2] * dz + proj[3];
        var ey = proj[4] * vx + proj[5] * vy + proj[6] * dz + proj[7];
        var ew = proj[12] * vx + proj[13] * vy + proj[14] * dz + proj[15];
        // w equals Distance - vz; a point in the camera plane has no projection and is reported as
        // (0, 0), not front-facing.
        return Math.Abs(ew) < 1.0e-12 ? (0.0, 0.0, false) : (ex / ew, ey / ew, frontFacing);
    }

    /// <summary>
    /// Maps a model-space point to NDC x, y and depth using the view's own angles, zoom and pan; w
    /// is not guarded, so a point in the camera plane yields non-finite values, which the fitting
    /// methods skip.
    /// </summary>
    public static Vec3 Project(Vec3 point, ModelView view, ModelBounds bounds, double aspect)
    {
        var model = ModelMatrix(view, bounds);
        var camera = Camera(view, aspect);
        var vx = model[0] * point.X + model[1] * point.Y + model[2] * point.Z + model[3];
        var vy = model[4] * point.X + model[5] * point.Y + model[6] * point.Z + model[7];
        var vz = model[8] * point.X + model[9] * point.Y + model[10] * point.Z + model[11] - camera.Distance;
        var proj = camera.Projection;
        var x = proj[0] * vx + proj[1] * vy + proj[2] * vz + proj[3];
        var y = proj[4] * vx + proj[5] * vy + proj[6] * vz + proj[7];
        var z = proj[8] * vx + proj[9] * vy + proj[10] * vz + proj[11];
        var w = proj[12] * vx + proj[13] * vy + proj[14] * vz + proj[15];
        return new Vec3(x / w, y / w, z / w);
    }

    /// <summary>Fit by the on-screen extent of the rotated model.</summary>
    public static ModelView FitToFrame(ModelView view, IReadOnlyList<Vec3> points, ModelBounds bounds, double aspect,
        double fill = FrameFill)
    {
        // Empty input resets zoom and pan, the same result as when no projected point is finite.
        if (points.Count == 0)
        {
            return view with { Zoom = 1, PanX = 0, PanY = 0 };
        }
        // Measures at zoom 1 with no pan, so the fit does not depend on the current zoom and pan.
        var reset = view with { Zoom = 1, PanX = 0, PanY = 0 };
        var minX = double.MaxValue;
        var minY = double.MaxValue;
        var maxX = double.MinValue;
        var maxY = double.MinValue;
        foreach (var p in points)
        {
            var v = Project(p, reset, bounds, aspect);
            if (!double.IsFinite(v.X) || !double.IsFinite(v.Y))
            {
                continue;
            }
            minX = Math.Min(minX, v.X);
            maxX = Math.Max(maxX, v.X);
            minY = Math.Min(minY, v.Y);
            maxY = Math.Max(maxY, v.Y);
        }
        // Bounds still at their starting values mean no finite point was seen.
        if (maxX < minX)
        {
            return reset;
        }
        var spanX = maxX - minX;
        var spanY = maxY - minY;
        // NDC spans 2 units per axis, so 2/span is the zoom that fills that axis and the tighter
        // axis wins; spans 1.0 and 0.5 give min(2, 4)·0.92 = 1.84. The 1e-6 floor keeps a single
        // point or flat model from dividing by zero, which then clamps at 5.
        var zoom = Math.Clamp(fill * Math.Min(2 / Math.Max(spanX, 0.000001), 2 / Math.Max(spanY, 0.000001)),
            0.2, 5);
        // Zoom scales NDC about the screen center, moving the box middle to mid·zoom; PanX =
        // -midX/2 and PanY = midY/2 cancel it through Camera's ±2·pan offsets, and the pan clamp
        // can leave far off-center models only partly centered.
        var midX = (minX + maxX) / 2 * zoom;
        var midY = (minY + maxY) / 2 * zoom;
        return view with
        {
            Zoom = zoom,
            PanX = Math.Clamp(-midX / 2, -1, 1),
            PanY = Math.Clamp(midY / 2, -1, 1),
        };
    }

    /// <summary>Grow a content frame to the model's aspect so the readout never changes the view.</summary>
    public static (double X, double Y, double Width, double Height, ModelView View) FitFrameToModel(ModelView view,
        IReadOnlyList<Vec3> points, ModelBounds bounds, double x, double y, double width, double height,
        double fill = FrameFill)
    {
        // Flooring at 1 keeps the aspect finite and positive; these floored sizes are what input
        // with no finite point returns.
        width = Math.Max(1, width);
        height = Math.Max(1, height);
        var aspect = width / height;
        var minNdcX = double.MaxValue;
        var minNdcY = double.MaxValue;
        var maxNdcX = double.MinValue;
        var maxNdcY = double.MinValue;
        foreach (var p in points)
        {
            // Projected with the current view, zoom and pan included, to find where the model sits
            // in the frame now.
            var v = Project(p, view, bounds, aspect);
            if (!double.IsFinite(v.X) || !double.IsFinite(v.Y))
            {
                continue;
            }
            minNdcX = Math.Min(minNdcX, v.X);
            maxNdcX = Math.Max(maxNdcX, v.X);
            minNdcY = Math.Min(minNdcY, v.Y);
            maxNdcY = Math.Max(maxNdcY, v.Y);
        }
        if (maxNdcX < minNdcX)
        {
            return (x, y, width, height, view);
        }
        // NDC to frame coordinates: -1..1 maps to x..x+width, and y is flipped so NDC +1 is the
        // top edge; x = 0, width 200 and NDC -0.5..0.5 give 50..150.
        var left = x + (minNdcX + 1) / 2 * width;
        var right = x + (maxNdcX + 1) / 2 * width;
        var top = y + (1 - maxNdcY) / 2 * height;
        var bottom = y + (1 - minNdcY) / 2 * height;
        // Dividing the extent by fill leaves room for the margin, so the 100-unit width above
        // becomes about 108.7; the new frame may be smaller or larger than the old, but each side
        // is at least MinFitFrame.
        var neededWidth = Math.Max(MinFitFrame, (right - left) / fill);
        var neededHeight = Math.Max(MinFitFrame, (bottom - top) / fill);
        var centerX = (left + right) / 2;
        var centerY = (top + bottom) / 2;
        // Refits for the new frame's aspect, so the returned view fills it by fill around the same
        // center.
        var fitted = FitToFrame(view, points, bounds, neededWidth / neededHeight, fill);
        return (centerX - neededWidth / 2, centerY - neededHeight / 2, neededWidth, neededHeight, fitted);
    }

    public static Vec3[] SamplePoints(ModelData data, int max = 50000)
    {
        var total = data.Parts.Sum(p => p.Positions.Length);
        // Stride that keeps at most max points: 120000 positions with max 50000 give step 3 and
        // 40000 points; a max of 0 or less counts as 1.
        var step = Math.Max(1, (int)Math.Ceiling((double)total / Math.Max(1, max)));
        var result = new List<Vec3>(Math.Min(total, max) + data.Parts.Count);
        var index = 0;
        foreach (var part in data.Parts)
        {
            foreach (var point in part.Positions)
            {
                // index runs across all parts and is not reset per part, so the stride is even
                // over the whole model.
                if (index++ % step != 0)
                {
                    continue;
                }
                // Each part's own transform brings its positions into one shared model space.
                var v = System.Numerics.Vector3.Transform(point, part.Transform);
                // Non-finite results are dropped, so fewer points than the stride allows may come
                // back.
                if (float.IsFinite(v.X) && float.IsFinite(v.Y) && float.IsFinite(v.Z))
                {
                    result.Add(new Vec3(v.X, v.Y, v.Z));
                }
            }
        }
        return result.ToArray();
    }

    /// <summary>Matrix-nearest preset snap: only near the preset's own triple.</summary>
    public static ModelViewPreset? NearestPreset(ModelView view, double toleranceDeg = 1.0)
    {
        var current = RotationMatrix(view.RotationX, view.RotationY, view.RotationZ);
        foreach (var preset in ModelViewPresets.All)
        {
            var target = RotationMatrix(preset.X, preset.Y, preset.Z);
            var trace = 0.0;
            for (var i = 0; i < 9; i++)
            {
                // The sum of elementwise products equals trace(currentᵀ·target) = 1 + 2·cos θ,
                // where θ is the angle of the rotation between the two orientations.
                trace += current[i] * target[i];
            }
            // Clamping keeps Acos defined under rounding; identical matrices give trace 3 and
            // angle 0.
            var angle = Math.Acos(Math.Clamp((trace - 1) / 2, -1, 1)) / Deg;
            // Returns the first preset in All within tolerance; because matrices are compared, any
            // triple giving the same orientation matches.
            if (angle <= toleranceDeg)
            {
                return preset;
            }
        }
        return null;
    }

    /// <summary>
    /// Rounds to 4 decimal places, trimming float noise from angles read back out of matrices.
    /// </summary>
    private static double Round(double v) => Math.Round(v, 4);
}
