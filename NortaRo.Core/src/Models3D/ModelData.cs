/*
 * Mutable containers for loaded model data: a material's colour, surface and alpha settings; keyed
 * rotation, translation and scale tracks; and a mesh part with vertex arrays, indices, a material
 * number, a transform and named tracks.
 */
using System.Numerics;

namespace NortaRo.Core.Models3D;

public sealed class ModelMaterialData
{
    public string Name { get; set; } = string.Empty;
    public Vector4 BaseColor { get; set; } = Vector4.One;
    public float Roughness { get; set; } = 0.6f;
    public float Metallic { get; set; }
    public Vector3 Emissive { get; set; }
    public byte[]? BaseColorImage { get; set; }
    public bool DoubleSided { get; set; }
    public ModelAlphaMode AlphaMode { get; set; }
    /// <summary>
    /// Setting true selects Blend. Setting false returns to Opaque only if the mode was Blend; any
    /// other mode is kept.
    /// </summary>
    public bool Blend { get => AlphaMode == ModelAlphaMode.Blend; set => AlphaMode = value ? ModelAlphaMode.Blend : AlphaMode == ModelAlphaMode.Blend ? ModelAlphaMode.Opaque : AlphaMode; }
    public float AlphaCutoff { get; set; } = 0.5f;
}

public sealed class ModelTrackData
{
    /// <summary>
    /// Each track is keyed by a float and kept in ascending key order. A null track is simply
    /// absent.
    /// </summary>
    public SortedDictionary<float, Quaternion>? Rotation { get; set; }
    public SortedDictionary<float, Vector3>? Translation { get; set; }
    public SortedDictionary<float, Vector3>? Scale { get; set; }
}

public sealed class ModelPartData
{
    public string Name { get; set; } = string.Empty;
    public Vector3[] Positions { get; set; } = Array.Empty<Vector3>();
    public Vector3[]? Normals { get; set; }
    public Vector2[]? Uvs { get; set; }
    public Vector4[]? Colors { get; set; }
    public int[] Indices { get; set; } = Array.Empty<int>();
    public int Material { get; set; }
    public Matrix4x4 Transform { get; set; } = Matrix4x4.Identity;
    /// <summary>
    /// Track names are compared exactly and are case-sensitive.
    /// </summary>
    public Dictionary<string, ModelTrackData> Tracks { get; } = new(StringComparer.Ordinal);
}
