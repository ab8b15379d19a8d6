namespace NortaRo.Core.Models3D;

/// <summary>A point or direction in model space.</summary>
public readonly record struct Vec3(double X, double Y, double Z);

/// <summary>The axis-aligned box around a model's vertices.</summary>
public sealed record ModelBounds(Vec3 Min, Vec3 Max)
{
    /// <summary>The unit cube around the origin, for models with no vertices.</summary>
    public static ModelBounds Unit { get; } = new(new Vec3(-0.5, -0.5, -0.5), new Vec3(0.5, 0.5, 0.5));

    /// <summary>The middle of the box.</summary>
    public Vec3 Center => new((Min.X + Max.X) / 2, (Min.Y + Max.Y) / 2, (Min.Z + Max.Z) / 2);

    /// <summary>Half the box diagonal: the radius of the sphere through its corners.</summary>
    public double Radius
    {
        get
        {
            double dx = Max.X - Min.X, dy = Max.Y - Min.Y, dz = Max.Z - Min.Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz) / 2;
        }
    }
}

/// <summary>The camera <see cref="ModelViewMath.Camera"/> derives: distance, field angles, clip planes and the row-major projection.</summary>
public sealed record ModelCamera(double Distance, double FieldOfViewY, double FieldOfViewX, double Near, double Far, double[] Projection);
