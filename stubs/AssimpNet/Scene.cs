// Stand-in for AssimpNet: the imported scene with its meshes, materials and textures.
namespace Assimp;

/// <summary>An imported file: meshes, materials and embedded textures.</summary>
public sealed class Scene
{
    public List<Mesh> Meshes { get; } = new();
    public List<Material> Materials { get; } = new();
    public List<EmbeddedTexture> Textures { get; } = new();

    public bool HasMeshes => Meshes.Count > 0;
    /// <summary>
    /// Always false here; AssimpNet reports the animations the file holds.
    /// </summary>
    public bool HasAnimations => false;
    public int TextureCount => Textures.Count;
}

/// <summary>One mesh: per-vertex channels plus triangle faces.</summary>
public sealed class Mesh
{
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Fixed at triangles here; AssimpNet reports the primitive kinds the faces really have.
    /// </summary>
    public PrimitiveType PrimitiveType { get; set; } = PrimitiveType.Triangle;
    public int MaterialIndex { get; set; }
    public List<Vector3D> Vertices { get; } = new();
    public List<Vector3D> Normals { get; } = new();
    public List<Vector3D>[] TextureCoordinateChannels { get; } = [new(), new(), new(), new(), new(), new(), new(), new()];
    public List<Color4D>[] VertexColorChannels { get; } = [new(), new(), new(), new(), new(), new(), new(), new()];

    /// <summary>Vertex indices, three per triangle.</summary>
    internal List<int> Indices { get; } = new();

    public int VertexCount => Vertices.Count;
    public bool HasNormals => Normals.Count > 0;
    public bool HasTextureCoords(int channel) => TextureCoordinateChannels[channel].Count > 0;
    public bool HasVertexColors(int channel) => VertexColorChannels[channel].Count > 0;

    public int[] GetIndices() => Indices.ToArray();
}

/// <summary>A texture reference of a material.</summary>
public struct TextureSlot(string filePath)
{
    public string FilePath = filePath;
}

/// <summary>A classic (diffuse/specular) material.</summary>
public sealed class Material
{
    public string? Name { get; set; }
    public Color4D? Diffuse { get; set; }
    public Color4D? Emissive { get; set; }
    public float? OpacityValue { get; set; }
    public float? ShininessValue { get; set; }
    public bool? TwoSided { get; set; }
    public string? DiffuseTexture { get; set; }

    public bool HasName => !string.IsNullOrEmpty(Name);
    public bool HasColorDiffuse => Diffuse.HasValue;
    public Color4D ColorDiffuse => Diffuse ?? new Color4D(0, 0, 0, 1);
    public bool HasColorEmissive => Emissive.HasValue;
    public Color4D ColorEmissive => Emissive ?? new Color4D(0, 0, 0, 1);
    public bool HasOpacity => OpacityValue.HasValue;
    public float Opacity => OpacityValue ?? 1f;
    public bool HasShininess => ShininessValue.HasValue;
    public float Shininess => ShininessValue ?? 0f;
    public bool HasTwoSided => TwoSided.HasValue;
    public bool IsTwoSided => TwoSided ?? false;
    public bool HasTextureDiffuse => DiffuseTexture is not null;
    public TextureSlot TextureDiffuse => new(DiffuseTexture ?? string.Empty);
}

/// <summary>A texture stored inside the model file.</summary>
public sealed class EmbeddedTexture
{
    public bool IsCompressed => CompressedData is not null;
    public byte[]? CompressedData { get; set; }
    public Texel[]? NonCompressedData { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
}
