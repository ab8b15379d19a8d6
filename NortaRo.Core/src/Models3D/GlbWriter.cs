/*
 * Builds a one-scene .glb from a ModelData and defines the ModelImportException used when reading
 * and writing. Write creates the library materials first, then one mesh, primitive and node for
 * each part that has positions and a triangle. Each part's material index is clamped into range,
 * and its animation tracks are attached to its node. Normals are computed when missing or
 * miscounted; UVs and colors are dropped when their count differs from the position count. Write
 * throws when no part produced a node.
 */
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using SharpGLTF.Geometry;
using SharpGLTF.Geometry.VertexTypes;
using SharpGLTF.Materials;
using SharpGLTF.Memory;
using SharpGLTF.Schema2;

namespace NortaRo.Core.Models3D;

/// <summary>A model that could not be turned into a renderable <c>.glb</c>.</summary>
public sealed class ModelImportException : Exception
{
    public ModelImportException(string message, Exception? inner = null) : base(message, inner) { }
}

/// <summary>Builds a one-scene <c>.glb</c> from a <see cref="ModelData"/>.</summary>
public static class GlbWriter
{
    public static byte[] Write(ModelData data, string sceneName = "Scene")
    {
        ArgumentNullException.ThrowIfNull(data);

        var root = ModelRoot.CreateModel();
        root.Asset.Generator = "NortaRo";
        var scene = root.UseScene(sceneName);

        // Materials first: every primitive needs a concrete material reference.
        var materials = new List<Material>();
        var srcMaterials = data.Materials.Count > 0
            ? data.Materials
            : new List<ModelMaterialData> { new() { Name = "Default" } };
        foreach (var m in srcMaterials)
            materials.Add(root.CreateMaterial(ToBuilder(m)));

        foreach (var part in data.Parts)
        {
            if (part.Positions.Length == 0 || part.Indices.Length < 3) continue;

            var mesh = root.CreateMesh(part.Name);
            var prim = mesh.CreatePrimitive();

            prim.WithVertexAccessor("POSITION", part.Positions);
            // Supplied normals are used only when there is one per position; otherwise
            // ComputeNormals derives them from the triangles.
            var normals = part.Normals is { Length: var nl } && nl == part.Positions.Length
                ? part.Normals
                : ComputeNormals(part.Positions, part.Indices);
            prim.WithVertexAccessor("NORMAL", normals);

            if (part.Uvs is { Length: var ul } && ul == part.Positions.Length)
                prim.WithVertexAccessor("TEXCOORD_0", part.Uvs);
            if (part.Colors is { Length: var cl } && cl == part.Positions.Length)
                prim.WithVertexAccessor("COLOR_0", part.Colors);

            prim.WithIndicesAccessor(PrimitiveType.TRIANGLES, part.Indices);
            // An index of -1 maps to 0, and an index of 5 with three materials maps to 2.
            prim.WithMaterial(materials[Math.Clamp(part.Material, 0, materials.Count - 1)]);

            var node = scene.CreateNode(string.IsNullOrEmpty(part.Name) ? "Part" : part.Name);
            node.Mesh = mesh;
            // The transform becomes the local matrix of a node with no parent, so it acts as the
            // node's world placement.
            if (!part.Transform.IsIdentity)
                node.LocalMatrix = part.Transform;

            // Each animation channel is written only when it has at least one key.
            foreach (var (target, track) in part.Tracks)
            {
                if (track.Rotation is { Count: > 0 } rot)
                    node.WithRotationAnimation(target, rot);
                if (track.Translation is { Count: > 0 } tr)
                    node.WithTranslationAnimation(target, tr);
                if (track.Scale is { Count: > 0 } sc)
                    node.WithScaleAnimation(target, sc);
            }
        }

        if (!scene.VisualChildren.Any())
            throw new ModelImportException("The model has no triangles to show.");

        return root.WriteGLB().ToArray();
    }

    private static MaterialBuilder ToBuilder(ModelMaterialData m)
    {
        var b = new MaterialBuilder(string.IsNullOrEmpty(m.Name) ? "Material" : m.Name)
            .WithMetallicRoughnessShader();

        // --- Base color, possibly textured -------------------------------------------
        var color = Vector4.Clamp(m.BaseColor, Vector4.Zero, Vector4.One);
        // The texture is used only when the image is non-empty and IsWebImage accepts its
        // signature; otherwise the color alone is used.
        if (m.BaseColorImage is { Length: > 0 } img && IsWebImage(img))
            b.WithBaseColor(ImageBuilder.From(new MemoryImage(img), "baseColor"), color);
        else
            b.WithBaseColor(color);

        b.WithMetallicRoughness(
            Math.Clamp(m.Metallic, 0f, 1f),
            Math.Clamp(m.Roughness, 0f, 1f));

        // A zero emissive is left unset. Other values are clamped per component to between 0 and
        // 1.
        if (m.Emissive != Vector3.Zero)
            b.WithEmissive(Vector3.Clamp(m.Emissive, Vector3.Zero, Vector3.One));

        if (m.DoubleSided) b.WithDoubleSide(true);

        // Mask takes precedence. Otherwise, the Blend flag or a clamped base alpha below 0.999
        // (for example 0.5) selects BLEND.
        if (m.AlphaMode == ModelAlphaMode.Mask)
            b.WithAlpha(SharpGLTF.Materials.AlphaMode.MASK, Math.Clamp(m.AlphaCutoff, 0f, 1f));
        else if (m.Blend || color.W < 0.999f)
            b.WithAlpha(SharpGLTF.Materials.AlphaMode.BLEND);

        return b;
    }

    /// <summary>PNG or JPEG — the only raster types glTF (and a browser) accepts.</summary>
    public static bool IsWebImage(byte[] b) =>
        b.Length > 8 && b[0] == 0x89 && b[1] == 0x50 && b[2] == 0x4E && b[3] == 0x47 ||
        b.Length > 3 && b[0] == 0xFF && b[1] == 0xD8 && b[2] == 0xFF;

    /// <summary>Area-weighted vertex normals, for files that shipped without them.</summary>
    public static Vector3[] ComputeNormals(Vector3[] positions, int[] indices)
    {
        var normals = new Vector3[positions.Length];
        // Leftover indices that do not form a full triple are ignored.
        for (var i = 0; i + 2 < indices.Length; i += 3)
        {
            var a = indices[i]; var bI = indices[i + 1]; var c = indices[i + 2];
            // Casting to uint catches negative and too-large indices in one comparison, and that
            // triangle is skipped.
            if ((uint)a >= normals.Length || (uint)bI >= normals.Length || (uint)c >= normals.Length) continue;
            // The cross product's length is twice the triangle's area, so larger faces weigh more.
            // For example, edges (1,0,0) and (0,1,0) give (0,0,1).
            var face = Vector3.Cross(positions[bI] - positions[a], positions[c] - positions[a]);
            normals[a] += face; normals[bI] += face; normals[c] += face;
        }
        for (var i = 0; i < normals.Length; i++)
            normals[i] = normals[i].LengthSquared() > 1e-20f ? Vector3.Normalize(normals[i]) : Vector3.UnitY;
        return normals;
    }
}
