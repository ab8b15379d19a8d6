namespace NortaRo.Core.Models3D;

/// <summary>A pick ray in model space: origin plus a direction.</summary>
public readonly record struct ModelRay(Vec3 Origin, Vec3 Direction)
{
    /// <summary>The point at parameter <paramref name="t"/> along the ray.</summary>
    public Vec3 At(double t) => new(Origin.X + Direction.X * t, Origin.Y + Direction.Y * t, Origin.Z + Direction.Z * t);
}

/// <summary>A triangle hit by cursor picking, both in model space.</summary>
public readonly record struct ModelPick(Vec3 Point, Vec3 Normal, double Distance);

/// <summary>
/// Cursor picking for the model browser. The ray is derived from the same
/// <see cref="ModelViewMath.Camera"/> the render uses plus the
/// <see cref="ModelViewMath.RotationMatrix"/>, so a picked point lines up with the pixel
/// under the cursor.
/// </summary>
public static class ModelPicking
{
    /// <summary>
    /// The model-space pick ray for a click at NDC <paramref name="ndcX"/>/<paramref name="ndcY"/>
    /// (-1..1 coordinates, optic centre at 0,0).
    /// </summary>
    public static ModelRay Ray(double[] rotation, ModelView view, ModelBounds bounds, double aspect, double ndcX, double ndcY)
    {
        var camera = ModelViewMath.Camera(view, aspect);
        // Eye ray in view space from the projection matrix.
        var proj = camera.Projection;
        // This inverts the projection for a point on the near plane at view z=-1. The proj[2] and
        // proj[6] terms cancel any off-centre shift.
        var vx = (ndcX + proj[2]) / proj[0];
        var vy = (ndcY + proj[6]) / proj[5];

        // Transposed rotation rows map view -> model.
        var r = rotation;
        Vec3 ToModelDir(double x, double y, double z) => new(
            r[0] * x + r[3] * y + r[6] * z,
            r[1] * x + r[4] * y + r[7] * z,
            r[2] * x + r[5] * y + r[8] * z);

        var radius = bounds.Radius;
        var c = bounds.Center;
        // The camera sits at Distance along view +Z, in units of the bounds radius. It is scaled
        // by radius around the centre, so the model is taken as normalised to unit radius in the
        // render.
        var eyeDir = ToModelDir(0, 0, camera.Distance);
        var origin = new Vec3(c.X + eyeDir.X * radius, c.Y + eyeDir.Y * radius, c.Z + eyeDir.Z * radius);
        var dirView = ToModelDir(vx, vy, -1);
        // The direction is scaled by radius but not normalised. The t values from Triangle are
        // therefore parameters along this vector, not lengths in model units.
        return new ModelRay(origin, new Vec3(dirView.X * radius, dirView.Y * radius, dirView.Z * radius));
    }

    /// <summary>Convenience overload computing the rotation from the view angles.</summary>
    public static ModelRay Ray(ModelView view, ModelBounds bounds, double aspect, double ndcX, double ndcY)
        => Ray(ModelViewMath.RotationMatrix(view.RotationX, view.RotationY, view.RotationZ), view, bounds, aspect, ndcX, ndcY);

    /// <summary>
    /// Möller–Trumbore ray/triangle intersection; returns the parameter t along the ray
    /// direction, or null on a miss or a degenerate (zero-area) triangle.
    /// </summary>
    public static double? Triangle(ModelRay ray, Vec3 a, Vec3 b, Vec3 c)
    {
        var e1 = new { X = b.X - a.X, Y = b.Y - a.Y, Z = b.Z - a.Z };
        var e2 = new { X = c.X - a.X, Y = c.Y - a.Y, Z = c.Z - a.Z };
        var d = ray.Direction;
        var px = d.Y * e2.Z - d.Z * e2.Y;
        var py = d.Z * e2.X - d.X * e2.Z;
        var pz = d.X * e2.Y - d.Y * e2.X;
        var det = e1.X * px + e1.Y * py + e1.Z * pz;
        // A determinant this small means the ray is parallel to the plane or the triangle has no
        // area. The 1e-18 limit also keeps the 1/det below finite.
        if (Math.Abs(det) < 1e-18) return null; // parallel or zero-area
        var inv = 1 / det;
        var o = ray.Origin;
        double tx = o.X - a.X, ty = o.Y - a.Y, tz = o.Z - a.Z;
        var u = (tx * px + ty * py + tz * pz) * inv;
        // The 1e-9 slack on the barycentric limits keeps rays that strike a shared edge from
        // slipping between two neighbouring triangles.
        if (u < -1e-9 || u > 1 + 1e-9) return null;
        double qx = ty * e1.Z - tz * e1.Y, qy = tz * e1.X - tx * e1.Z, qz = tx * e1.Y - ty * e1.X;
        var v = (d.X * qx + d.Y * qy + d.Z * qz) * inv;
        if (v < -1e-9 || u + v > 1 + 1e-9) return null;
        var t = (e2.X * qx + e2.Y * qy + e2.Z * qz) * inv;
        // Only hits in front of the origin count. The origin itself and anything behind it are
        // ignored.
        return t > 1e-9 ? t : null;
    }

    /// <summary>
    /// Nearest hit among the given meshes (index triples into per-mesh positions), with the
    /// hit normal flipped to face the viewer. Null when nothing is hit.
    /// </summary>
    public static ModelPick? Nearest(ModelRay ray, IEnumerable<(IReadOnlyList<Vec3> Positions, IReadOnlyList<int> Indices)> meshes)
    {
        ModelPick? best = null;
        foreach (var (positions, indices) in meshes)
        {
            for (var i = 0; i + 2 < indices.Count; i += 3)
            {
                var ia = indices[i]; var ib = indices[i + 1]; var ic = indices[i + 2];
                // Triangles whose indices fall out of range are skipped, so a bad mesh cannot
                // throw.
                if ((uint)ia >= (uint)positions.Count || (uint)ib >= (uint)positions.Count || (uint)ic >= (uint)positions.Count) continue;
                if (Triangle(ray, positions[ia], positions[ib], positions[ic]) is not { } t) continue;
                // Ties keep the hit found first.
                if (best is { Distance: var d } && d <= t) continue;
                var n = FaceNormal(positions[ia], positions[ib], positions[ic]);
                var dir = ray.Direction;
                if (n.X * dir.X + n.Y * dir.Y + n.Z * dir.Z > 0) n = new Vec3(-n.X, -n.Y, -n.Z); // face the viewer
                best = new ModelPick(ray.At(t), n, t);
            }
        }
        // The result is rounded to 5 decimals only once the search is done, so the rounding never
        // sways which hit is chosen.
        return best is { } hit ? hit with { Point = Round(hit.Point), Normal = Round(hit.Normal) } : null;
    }

    private static Vec3 FaceNormal(Vec3 a, Vec3 b, Vec3 c)
    {
        var ux = b.X - a.X; var uy = b.Y - a.Y; var uz = b.Z - a.Z;
        var vx = c.X - a.X; var vy = c.Y - a.Y; var vz = c.Z - a.Z;
        var nx = uy * vz - uz * vy; var ny = uz * vx - ux * vz; var nz = ux * vy - uy * vx;
        var len = Math.Sqrt(nx * nx + ny * ny + nz * nz);
        // A degenerate triangle falls back to +Z. The Triangle test rejects such triangles before
        // this is reached.
        return len < 1e-18 ? new Vec3(0, 0, 1) : new Vec3(nx / len, ny / len, nz / len);
    }

    private static Vec3 Round(Vec3 v) => new(Math.Round(v.X, 5), Math.Round(v.Y, 5), Math.Round(v.Z, 5));
}
