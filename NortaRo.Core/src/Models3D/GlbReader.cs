/*
 * Converts binary glTF bytes into a ModelData. Parse hands the bytes to SharpGLTF with validation
 * skipped and turns any failure except running out of memory into a ModelImportException whose
 * text comes from Explain. ToData copies every material first and keeps a map from library
 * material to list index. It then walks the default scene (or the first scene), making one part
 * per primitive that has positions and triangles, and finally lists the animation clips. Inspect
 * parses once and mixes the converted data with raw counts taken from the parsed model.
 */
using System.Linq;
using SharpGLTF.Schema2;

namespace NortaRo.Core.Models3D;

/// <summary>Turns a <c>.glb</c> back into a <see cref="ModelData"/>.</summary>
public static class GlbReader
{
    /// <summary>Parses the binary glTF.</summary>
    public static ModelRoot Parse(byte[] glb)
    {
        // The filter lets OutOfMemoryException pass unchanged; every other exception is rewrapped,
        // with the original kept as the inner exception.
        try
        {
            // Skip turns off the library's validation pass, so the file is read as it stands.
            return ModelRoot.ParseGLB(new ArraySegment<byte>(glb), new ReadSettings
            {
                Validation = SharpGLTF.Validation.ValidationMode.Skip,
            });
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            throw new ModelImportException(Explain(ex), ex);
        }
    }

    internal static string Explain(Exception ex)
    {
        // The null guard keeps the Contains checks below from throwing.
        var message = ex.Message ?? string.Empty;
        // The match ignores case, so a message containing "DRACO" or "Meshopt" also gets the
        // compression explanation.
        if (message.Contains("draco", StringComparison.OrdinalIgnoreCase)
            || message.Contains("meshopt", StringComparison.OrdinalIgnoreCase))
        {
            return "This glTF file uses mesh compression (Draco or meshopt), which NortaRo cannot read. " +
                   "Export it without compression.";
        }
        return "The glTF file could not be read: " + message;
    }

    public static ModelData Read(byte[] glb) => ToData(Parse(glb));

    /// <summary>Describes a model: bounds, triangle, material and image counts, and clips.</summary>
    public static ModelInfo Inspect(byte[] glb)
    {
        var model = Parse(glb);
        var data = ToData(model);
        return new ModelInfo(
            data.ComputeBounds(),
            data.TriangleCount,
            model.LogicalMaterials.Count,
            model.LogicalImages.Count,
            data.Clips);
    }

    public static ModelData ToData(ModelRoot model)
    {
        var data = new ModelData();
        var matMap = new Dictionary<Material, int>();

        foreach (var m in model.LogicalMaterials)
        {
            // The index is taken before Add, so it equals the material's position in
            // data.Materials, in LogicalMaterials order.
            matMap[m] = data.Materials.Count;
            data.Materials.Add(ReadMaterial(m));
        }
        // -1 means the shared "Default" material has not been added yet. It is created at most
        // once, and only if some primitive lacks a mapped material.
        var fallback = -1;

        // With no scene at all, no parts are produced, but the clips below are still read.
        var scene = model.DefaultScene ?? model.LogicalScenes.FirstOrDefault();
        if (scene is not null)
        {
            foreach (var node in Node.Flatten(scene))
            {
                if (node.Mesh is not { } mesh) continue;
                // Each part stores the node's accumulated world matrix, so the node hierarchy
                // itself is not kept.
                var world = node.WorldMatrix;

                foreach (var prim in mesh.Primitives)
                {
                    var posAcc = prim.GetVertexAccessor("POSITION")?.AsVector3Array();
                    if (posAcc is null || posAcc.Count == 0) continue;

                    // Primitives that yield no triangles are skipped.
                    var tris = prim.GetTriangleIndices().ToList();
                    if (tris.Count == 0) continue;

                    // Triangle i fills slots 3i to 3i+2. For example, the second triangle goes
                    // into slots 3, 4 and 5.
                    var indices = new int[tris.Count * 3];
                    for (var i = 0; i < tris.Count; i++)
                    {
                        indices[i * 3] = tris[i].A;
                        indices[i * 3 + 1] = tris[i].B;
                        indices[i * 3 + 2] = tris[i].C;
                    }

                    int matIndex;
                    // This branch covers both a primitive with no material and one whose material
                    // is missing from the map.
                    if (prim.Material is { } pm && matMap.TryGetValue(pm, out var mi))
                    {
                        matIndex = mi;
                    }
                    else
                    {
                        if (fallback < 0)
                        {
                            fallback = data.Materials.Count;
                            data.Materials.Add(new ModelMaterialData { Name = "Default" });
                        }
                        matIndex = fallback;
                    }

                    data.Parts.Add(new ModelPartData
                    {
                        Name = node.Name ?? mesh.Name ?? string.Empty,
                        Positions = posAcc.ToArray(),
                        Normals = prim.GetVertexAccessor("NORMAL")?.AsVector3Array().ToArray(),
                        Uvs = prim.GetVertexAccessor("TEXCOORD_0")?.AsVector2Array().ToArray(),
                        Colors = prim.GetVertexAccessor("COLOR_0")?.AsColorArray().ToArray(),
                        Indices = indices,
                        Material = matIndex,
                        Transform = world,
                    });
                }
            }
        }

        // n counts every animation, named or not. An unnamed third clip becomes "Animation 3", and
        // a second "Walk" at position 2 becomes "Walk (2)". A suffixed name is not checked again.
        var n = 0;
        foreach (var anim in model.LogicalAnimations)
        {
            n++;
            var name = string.IsNullOrWhiteSpace(anim.Name) ? $"Animation {n}" : anim.Name!;
            if (data.Clips.Any(c => c.Name == name)) name += $" ({n})";
            // The duration is rounded to three decimals, so 1.23456 becomes 1.235.
            data.Clips.Add(new ModelClip(name, Math.Round((double)anim.Duration, 3)));
        }

        return data;
    }

    private static ModelMaterialData ReadMaterial(Material mat)
    {
        // Any alpha mode other than MASK or BLEND reads as Opaque. A NaN or infinite cutoff
        // becomes 0.5, and other values are clamped, so 1.7 becomes 1.
        var m = new ModelMaterialData
        {
            Name = mat.Name ?? string.Empty,
            DoubleSided = mat.DoubleSided,
            AlphaMode = mat.Alpha switch
            {
                AlphaMode.MASK => ModelAlphaMode.Mask,
                AlphaMode.BLEND => ModelAlphaMode.Blend,
                _ => ModelAlphaMode.Opaque,
            },
            AlphaCutoff = float.IsFinite(mat.AlphaCutoff) ? Math.Clamp(mat.AlphaCutoff, 0f, 1f) : 0.5f,
        };

        // --- Base color -------------------------------------------------------------
        if (mat.FindChannel("BaseColor") is { } baseCh)
        {
            m.BaseColor = baseCh.Color;
            // Only PNG or JPEG content is copied. Any other image leaves BaseColorImage unset and
            // keeps just the color.
            if (baseCh.Texture?.PrimaryImage?.Content is { IsEmpty: false } img
                && (img.IsPng || img.IsJpg))
            {
                m.BaseColorImage = img.Content.ToArray();
            }
        }
        else if (mat.FindChannel("Diffuse") is { } diffuse)
        {
            // A Diffuse channel is used only when the material has no BaseColor channel.
            m.BaseColor = diffuse.Color;
        }

        // --- Metallic / roughness --------------------------------------------------
        if (mat.FindChannel("MetallicRoughness") is { } mr)
        {
            m.Metallic = SafeFactor(mr, "MetallicFactor", 1f);
            m.Roughness = SafeFactor(mr, "RoughnessFactor", 1f);
        }
        else
        {
            // Without a MetallicRoughness channel, the part is treated as non-metal with a
            // moderate roughness.
            m.Metallic = 0f;
            m.Roughness = 0.6f;
        }

        if (mat.FindChannel("Emissive") is { } em)
        {
            var c = em.Color;
            // Only the RGB components are kept; the fourth component of the channel color is
            // dropped.
            m.Emissive = new System.Numerics.Vector3(c.X, c.Y, c.Z);
        }

        // Unlit materials have no lighting factors; make them self-lit so they still read.
        if (mat.Unlit)
        {
            // This runs after the Emissive block and overwrites it. A base color of (1, 0.5, 0)
            // gives an emissive of (0.6, 0.3, 0).
            m.Emissive = new System.Numerics.Vector3(m.BaseColor.X, m.BaseColor.Y, m.BaseColor.Z) * 0.6f;
            m.Roughness = 1f;
        }

        return m;
    }

    /// <summary>
    /// Reads a channel factor, falling back to the given default when the channel
    /// does not provide it.
    /// </summary>
    private static float SafeFactor(SharpGLTF.Schema2.MaterialChannel ch, string key, float fallback)
    {
        // Only these three exception types fall back to the default; any other exception
        // propagates.
        try { return ch.GetFactor(key); }
        catch (Exception ex) when (ex is ArgumentException or KeyNotFoundException or InvalidOperationException)
        {
            return fallback;
        }
    }
}
