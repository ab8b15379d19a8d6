using System.Numerics;

namespace NortaRo.Core.Models3D;

/// <summary>
/// A model in arrays-of-geometry form, the hand-off between the file readers and <see cref="GlbWriter"/>.
/// </summary>
public sealed class ModelData
{
    /// <summary>Materials referenced by parts.</summary>
    public List<ModelMaterialData> Materials { get; } = new();

    /// <summary>Mesh parts.</summary>
    public List<ModelPartData> Parts { get; } = new();

    /// <summary>Named animations.</summary>
    public List<ModelClip> Clips { get; } = new();

    /// <summary>The total triangle count over all parts.</summary>
    public int TriangleCount => Parts.Sum(p => p.Indices.Length / 3);

    /// <summary>
    /// The axis-aligned bounds of all vertices with each part's transform applied.
    /// Returns <see cref="ModelBounds.Unit"/> when the model has no (finite) vertices.
    /// </summary>
    public ModelBounds ComputeBounds()
    {
        // Min and max start at the opposite extremes, so the first finite vertex sets both corners
        // at once.
        var min = new Vector3(float.MaxValue);
        var max = new Vector3(float.MinValue);
        bool any = false;
        foreach (ModelPartData part in Parts)
        {
            foreach (Vector3 p in part.Positions)
            {
                Vector3 v = Vector3.Transform(p, part.Transform);
                // Vertices with NaN or infinite coordinates are skipped, so one bad vertex cannot
                // stretch the bounds to infinity.
                if (float.IsFinite(v.X) && float.IsFinite(v.Y) && float.IsFinite(v.Z))
                {
                    min = Vector3.Min(min, v);
                    max = Vector3.Max(max, v);
                    any = true;
                }
            }
        }
        // With no finite vertex at all, min and max would still hold the start values and form an
        // inverted box, so the unit bounds are returned instead.
        return any
            ? new ModelBounds(new Vec3(min.X, min.Y, min.Z), new Vec3(max.X, max.Y, max.Z))
            : ModelBounds.Unit;
    }
}

/// <summary>A named animation.</summary>
public sealed record ModelClip(string Name, double Duration);

/// <summary>A model's metadata: its bounds, triangle, material and texture counts, and its animations.</summary>
public sealed record ModelInfo(ModelBounds Bounds, int Triangles, int Materials, int Textures, IReadOnlyList<ModelClip> Clips);

/// <summary>
/// Conversions between sRGB and linear colour values, using the IEC sRGB transfer function.
/// </summary>
public static class ModelColor
{
    /// <summary>sRGB (0..1) → linear.</summary>
    public static float ToLinear(float c) => c <= 0.04045f ? c / 12.92f : MathF.Pow((c + 0.055f) / 1.055f, 2.4f);

    /// <summary>Linear → an sRGB float (0..1).</summary>
    public static float ToSrgb(float c) => c <= 0.0031308f ? c * 12.92f : 1.055f * MathF.Pow(Math.Clamp(c, 0f, 1f), 1f / 2.4f) - 0.055f;

    /// <summary>All four channels.</summary>
    public static Vector4 ToLinear(Vector4 c) => new(ToLinear(c.X), ToLinear(c.Y), ToLinear(c.Z), c.W);

    /// <summary>All four channels.</summary>
    public static Vector4 ToSrgb(Vector4 c) => new(ToSrgb(c.X), ToSrgb(c.Y), ToSrgb(c.Z), c.W);

    /// <summary><c>#rrggbb</c> / <c>rrggbb</c> as RGBA (0..1); strings shorter than six digits give opaque white.</summary>
    public static Vector4 FromHex(string hex)
    {
        string h = hex.TrimStart('#');
        // Too short a string gives white rather than throwing, but six or more characters that are
        // not hex still make Convert.ToInt32 throw a FormatException.
        if (h.Length < 6) return Vector4.One;
        // Only the first six digits are read, so an alpha pair in "rrggbbaa" is ignored and the
        // alpha is always 1. For example, "#FF8000" gives (1, 128/255 ≈ 0.502, 0, 1).
        int rgb = Convert.ToInt32(h[..6], 16);
        return new Vector4((rgb >> 16 & 0xFF) / 255f, (rgb >> 8 & 0xFF) / 255f, (rgb & 0xFF) / 255f, 1f);
    }
}
