// Stand-in for SharpGLTF.Toolkit (SharpGLTF.Materials): the material builder that GlbWriter fills,
// written from its callers on top of SharpGLTF.Core.
using System.Numerics;
using SharpGLTF.Memory;
using SharpGLTF.Schema2;

namespace SharpGLTF.Materials;

/// <summary>How a material's alpha is used.</summary>
public enum AlphaMode
{
    OPAQUE,
    MASK,
    BLEND,
}

/// <summary>An image to be placed in a material channel.</summary>
public sealed class ImageBuilder
{
    private ImageBuilder(MemoryImage content, string? name)
    {
        Content = content;
        Name = name;
    }

    public MemoryImage Content { get; }

    public string? Name { get; }

    public static ImageBuilder From(MemoryImage content, string? name = null) => new(content, name);
}

/// <summary>A metallic-roughness material described in memory, turned into a glTF material by <see cref="MaterialBuilderToolkit.CreateMaterial"/>.</summary>
public sealed class MaterialBuilder
{
    public MaterialBuilder(string? name = null) => Name = name;

    public string? Name { get; }
    public Vector4 BaseColor { get; private set; } = Vector4.One;
    public ImageBuilder? BaseColorImage { get; private set; }
    public float Metallic { get; private set; } = 1f;
    public float Roughness { get; private set; } = 1f;
    public Vector3 Emissive { get; private set; }
    public bool DoubleSided { get; private set; }
    public AlphaMode AlphaMode { get; private set; } = AlphaMode.OPAQUE;
    public float AlphaCutoff { get; private set; } = 0.5f;

    /// <summary>
    /// This does nothing in this stub, which has no shader setting, while SharpGLTF records the
    /// metallic-roughness shader style here. Every material this stub writes is metallic-roughness
    /// anyway.
    /// </summary>
    public MaterialBuilder WithMetallicRoughnessShader() => this;

    public MaterialBuilder WithBaseColor(Vector4 color)
    {
        BaseColor = color;
        return this;
    }

    public MaterialBuilder WithBaseColor(ImageBuilder image, Vector4 color)
    {
        BaseColorImage = image;
        BaseColor = color;
        return this;
    }

    public MaterialBuilder WithMetallicRoughness(float metallic, float roughness)
    {
        Metallic = metallic;
        Roughness = roughness;
        return this;
    }

    public MaterialBuilder WithEmissive(Vector3 color)
    {
        Emissive = color;
        return this;
    }

    public MaterialBuilder WithDoubleSide(bool doubleSided)
    {
        DoubleSided = doubleSided;
        return this;
    }

    public MaterialBuilder WithAlpha(AlphaMode mode = AlphaMode.OPAQUE, float alphaCutoff = 0.5f)
    {
        AlphaMode = mode;
        AlphaCutoff = alphaCutoff;
        return this;
    }
}

/// <summary>Writes a <see cref="MaterialBuilder"/> into a model.</summary>
public static class MaterialBuilderToolkit
{
    public static Material CreateMaterial(this ModelRoot root, MaterialBuilder builder)
    {
        var material = root.CreateMaterial(builder.Name);
        material.InitializePBRMetallicRoughness();
        material.DoubleSided = builder.DoubleSided;
        material.Alpha = builder.AlphaMode switch
        {
            AlphaMode.MASK => Schema2.AlphaMode.MASK,
            AlphaMode.BLEND => Schema2.AlphaMode.BLEND,
            _ => Schema2.AlphaMode.OPAQUE,
        };
        if (builder.AlphaMode == AlphaMode.MASK)
            material.AlphaCutoff = builder.AlphaCutoff;

        var baseColor = material.FindChannel("BaseColor")!.Value;
        baseColor.Color = builder.BaseColor;
        if (builder.BaseColorImage is { } image)
        {
            var logical = root.UseImage(image.Content);
            if (image.Name is not null) logical.Name = image.Name;
            baseColor.SetTexture(0, logical, null, TextureWrapMode.REPEAT, TextureWrapMode.REPEAT,
                TextureMipMapFilter.DEFAULT, TextureInterpolationFilter.DEFAULT);
        }

        var metallicRoughness = material.FindChannel("MetallicRoughness")!.Value;
        metallicRoughness.SetFactor("MetallicFactor", builder.Metallic);
        metallicRoughness.SetFactor("RoughnessFactor", builder.Roughness);

        if (builder.Emissive != Vector3.Zero)
        {
            var emissive = material.FindChannel("Emissive")!.Value;
            emissive.Color = new Vector4(builder.Emissive, 1f);
        }
        return material;
    }
}
