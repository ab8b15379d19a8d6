/*
 * Imports a non-glTF model file through Assimp and converts it into a ModelData of materials and
 * triangle parts, adding non-fatal problems to the caller's warnings list. Read runs the import,
 * converts every scene material through ReadMaterial, then turns each usable mesh into a part that
 * points at one of those materials. ReadMaterial shares one texture cache across all materials, so
 * each texture reference is loaded through LoadTexture and warned about at most once. Load
 * failures, read errors, files with no meshes and files where no mesh survives the checks all end
 * in ModelImportException.
 */
using System.Numerics;
using Assimp;

namespace NortaRo.Core.Models3D;

/// <summary>
/// Reads every non-glTF format (OBJ, FBX, COLLADA, 3DS, STL, PLY) into the browser-ready
/// <see cref="ModelData"/> model. Materials use linear colours, roughness derived from
/// Blinn-Phong shininess, metallic always zero (classic formats have no metal concept),
/// and sidedness from the two-sided flag.
/// Assimp is confined to this class so the rest of the project never sees it.
/// </summary>
internal static class AssimpReader
{
    /// <summary>
    /// Triangulate and SortByPrimitiveType leave each mesh holding one primitive type, which lets
    /// Read keep only pure triangle meshes. PreTransformVertices bakes node transforms into the
    /// positions, so parts need no node hierarchy. FlipUVs flips the V texture coordinate.
    /// </summary>
    private const PostProcessSteps PRESET =
        PostProcessSteps.JoinIdenticalVertices |
        PostProcessSteps.Triangulate |
        PostProcessSteps.GenerateSmoothNormals |
        PostProcessSteps.PreTransformVertices |
        PostProcessSteps.ValidateDataStructure |
        PostProcessSteps.SortByPrimitiveType |
        PostProcessSteps.FindInvalidData |
        PostProcessSteps.FlipUVs;

    public static ModelData Read(string path, List<string> warnings)
    {
        Scene? scene;
        // Only native-library load failures and AssimpException are turned into
        // ModelImportException here; any other exception reaches the caller unchanged.
        try
        {
            using var ctx = new AssimpContext();
            // Drop degenerate primitives and strip point/line primitives before they enter the pipeline.
            ctx.SetConfig(new RemoveDegeneratePrimitivesConfig(true));
            ctx.SetConfig(new SortByPrimitiveTypeConfig(PrimitiveType.Point | PrimitiveType.Line));
            scene = ctx.ImportFile(path, PRESET);
        }
        catch (Exception e) when (e is DllNotFoundException or BadImageFormatException or EntryPointNotFoundException or TypeInitializationException)
        {
            throw new ModelImportException("The 3D import library (Assimp) could not be loaded, so only glTF/GLB files can be imported.", e);
        }
        catch (AssimpException e)
        {
            throw new ModelImportException("The file could not be read: " + e.Message, e);
        }

        if (scene is null || !scene.HasMeshes)
            throw new ModelImportException("The file contains no meshes.");

        if (scene.HasAnimations)
            warnings.Add("Animations in this file format are not converted; use glTF/GLB for animated models.");

        var model = new ModelData();
        // GetDirectoryName returns null for a root or bare path, so the current directory is used
        // to resolve textures instead.
        var dir = Path.GetDirectoryName(path) ?? ".";
        // The cache is keyed by the texture reference and ignores case. It also stores null
        // results, so a reference that failed is neither loaded nor warned about again.
        var textureCache = new Dictionary<string, byte[]?>(StringComparer.OrdinalIgnoreCase);
        // Materials are added in scene order, so a mesh's MaterialIndex can be used directly as an
        // index into model.Materials.
        foreach (var m in scene.Materials)
            model.Materials.Add(ReadMaterial(m, scene, dir, textureCache, warnings));
        // A default material keeps Materials non-empty. Without it, the Clamp in the part's
        // Material would get a maximum of -1, which is below its minimum of 0, and Math.Clamp
        // throws in that case.
        if (model.Materials.Count == 0)
            model.Materials.Add(new ModelMaterialData { Name = "Default", BaseColor = ModelColor.ToLinear(new Vector4(0.75f, 0.75f, 0.78f, 1f)) });

        foreach (var mesh in scene.Meshes)
        {
            // PrimitiveType is a flag set, so a mesh that mixes triangles with other primitives
            // does not equal Triangle and is skipped.
            if (mesh.PrimitiveType != PrimitiveType.Triangle || mesh.VertexCount == 0)
                continue;
            var n = mesh.VertexCount;
            var part = new ModelPartData
            {
                Name = mesh.Name ?? string.Empty,
                Positions = mesh.Vertices.Select(v => new Vector3(v.X, v.Y, v.Z)).ToArray(),
                Normals = mesh.HasNormals ? mesh.Normals.Select(v => SafeNormal(new Vector3(v.X, v.Y, v.Z))).ToArray() : null,
                Uvs = mesh.HasTextureCoords(0) ? mesh.TextureCoordinateChannels[0].Select(t => new Vector2(t.X, t.Y)).ToArray() : null,
                Colors = mesh.HasVertexColors(0) ? mesh.VertexColorChannels[0].Select(c => ModelColor.ToLinear(new Vector4(c.R, c.G, c.B, c.A))).ToArray() : null,
                Indices = mesh.GetIndices(),
                Material = Math.Clamp(mesh.MaterialIndex, 0, model.Materials.Count - 1)
            };
            // Attribute arrays whose length differs from the vertex count are dropped one by one,
            // and the part is kept without them.
            if (part.Normals is not null && part.Normals.Length != n) part.Normals = null;
            if (part.Uvs is not null && part.Uvs.Length != n) part.Uvs = null;
            if (part.Colors is not null && part.Colors.Length != n) part.Colors = null;
            // The uint cast catches negative and too-large indices in one compare: -1 becomes
            // 4294967295. One bad index skips the whole mesh.
            if (part.Indices.Any(i => (uint)i >= (uint)n))
                continue;
            model.Parts.Add(part);
        }
        if (model.Parts.Count == 0)
            throw new ModelImportException("The file contains no triangle meshes.");
        return model;
    }

    /// <summary>
    /// A vector whose squared length is not above 1e-20, or whose X is not finite, becomes +Y. A
    /// NaN length also fails the comparison and falls back to +Y.
    /// </summary>
    private static Vector3 SafeNormal(Vector3 v) => v.LengthSquared() > 1e-20f && float.IsFinite(v.X) ? Vector3.Normalize(v) : Vector3.UnitY;

    private static ModelMaterialData ReadMaterial(Material am, Scene scene, string dir, Dictionary<string, byte[]?> cache, List<string> warnings)
    {
        var m = new ModelMaterialData
        {
            Name = am.HasName ? am.Name : string.Empty,
            DoubleSided = am.HasTwoSided && am.IsTwoSided
        };
        // The diffuse alpha is fixed at 1 because transparency comes only from the opacity value
        // on the next line.
        var diffuse = am.HasColorDiffuse ? new Vector4(am.ColorDiffuse.R, am.ColorDiffuse.G, am.ColorDiffuse.B, 1f) : new Vector4(0.8f, 0.8f, 0.8f, 1f);
        var opacity = am.HasOpacity ? Math.Clamp(am.Opacity, 0f, 1f) : 1f;
        // Only the colour channels go through ToLinear; W is replaced by the clamped opacity as it
        // is.
        m.BaseColor = ModelColor.ToLinear(diffuse) with { W = opacity };
        // Blending is turned on only below 0.999, so an opacity stored as nearly 1 stays opaque.
        m.Blend = opacity < 0.999f;
        if (am.HasColorEmissive)
        {
            var e = am.ColorEmissive;
            m.Emissive = new Vector3(ModelColor.ToLinear(e.R), ModelColor.ToLinear(e.G), ModelColor.ToLinear(e.B));
        }
        // Blinn-Phong exponent ~ 1 (matte) .. 128+ (glossy); map to a 0..1 roughness range.
        m.Roughness = am.HasShininess && am.Shininess > 0 ? Math.Clamp(1f - MathF.Sqrt(am.Shininess) / 32f, 0.15f, 1f) : 0.7f;
        // For the roughness set just above: shininess 64 gives 1 − 8/32 = 0.75, shininess 1 gives
        // 0.96875, and shininess 1024 gives 0, which is clamped up to 0.15.
        m.Metallic = 0f;

        // Only the diffuse texture slot is read.
        if (am.HasTextureDiffuse && !string.IsNullOrWhiteSpace(am.TextureDiffuse.FilePath))
        {
            var reference = am.TextureDiffuse.FilePath;
            if (!cache.TryGetValue(reference, out var image))
            {
                image = LoadTexture(reference, scene, dir);
                cache[reference] = image;
                if (image is null)
                    warnings.Add($"The texture '{reference}' could not be read (only PNG and JPEG files next to the model are used).");
            }
            if (image is not null)
            {
                m.BaseColorImage = image;
                // With no diffuse colour in the material, the base colour becomes white so the
                // texture is not tinted by the 0.8 grey default. The opacity is kept.
                if (!am.HasColorDiffuse)
                    m.BaseColor = Vector4.One with { W = opacity };
            }
        }
        return m;
    }

    /// <summary>
    /// Resolves an Assimp texture reference — "*N" embedded index, or a path relative to the
    /// model file — into web-compatible image bytes, or null when nothing usable is found.
    /// Images that are not web-compatible are skipped; the material keeps its diffuse
    /// colour instead.
    /// </summary>
    private static byte[]? LoadTexture(string reference, Scene scene, string dir)
    {
        try
        {
            // A "*N" reference whose N does not parse or is out of range, such as "*7" in a scene
            // with three textures, falls through and is tried as a file path.
            if (reference.StartsWith('*') && int.TryParse(reference[1..], out var index) && index >= 0 && index < scene.TextureCount)
            {
                var tex = scene.Textures[index];
                if (tex.IsCompressed)
                {
                    var data = tex.CompressedData;
                    return data is not null && GlbWriter.IsWebImage(data) ? data : null;
                }
                // Uncompressed: RGBA rows as laid out by Assimp.
                var texels = tex.NonCompressedData;
                if (texels is null || texels.Length == 0 || tex.Width <= 0 || tex.Height <= 0) return null;
                // The buffer is sized from width and height, and the loop stops at whichever runs
                // out first. For example, a 2×2 texture gets 16 bytes for 4 texels, and any texels
                // that are missing stay zero.
                var rgba = new byte[tex.Width * tex.Height * 4];
                for (var i = 0; i < texels.Length && i * 4 + 3 < rgba.Length; i++)
                {
                    rgba[i * 4] = texels[i].R;
                    rgba[i * 4 + 1] = texels[i].G;
                    rgba[i * 4 + 2] = texels[i].B;
                    rgba[i * 4 + 3] = texels[i].A;
                }
                return PngEncoder.Encode(tex.Width, tex.Height, rgba);
            }
            var relative = reference.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            // The full relative path is tried first, then only the file name in the model's
            // folder. For example, "textures\wood.png" is tried as dir/textures/wood.png and then
            // as dir/wood.png.
            var candidates = new[]
            {
                Path.Combine(dir, relative),
                Path.Combine(dir, Path.GetFileName(relative))
            };
            foreach (var c in candidates)
            {
                var full = Path.GetFullPath(c);
                // Files larger than 64 MiB are not read.
                if (File.Exists(full) && new FileInfo(full).Length <= 64 * 1024 * 1024)
                {
                    var data = File.ReadAllBytes(full);
                    // A file that fails the web-image check is skipped, and the next candidate is
                    // tried.
                    if (GlbWriter.IsWebImage(data)) return data;
                }
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            // Unreadable/unsupported texture: the material keeps its diffuse colour without it.
        }
        return null;
    }
}
