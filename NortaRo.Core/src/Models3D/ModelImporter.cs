using System.IO;
using NortaRo.Core.Model;
using SharpGLTF.Schema2;
using Asset = NortaRo.Core.Model.Asset;

namespace NortaRo.Core.Models3D;

/// <summary>The outcome of an import: the GLB bytes, their metadata and any warnings.</summary>
public sealed record ModelImportResult(byte[] Glb, ModelInfo Info, IReadOnlyList<string> Warnings);

/// <summary>
/// Reads 3D model files into the editor's internal form: a GLB blob, its <see cref="ModelInfo"/>
/// and warnings. glTF and GLB files are loaded with SharpGLTF and written back as GLB; the other
/// formats (OBJ, STL, PLY, 3MF, FBX) are parsed by Assimp.NET and written by <see cref="GlbWriter"/>.
/// </summary>
public static class ModelImporter
{
    /// <summary>Bytes; larger files are refused with an actionable message.</summary>
    public const long MaxFileBytes = 256L * 1024 * 1024;

    /// <summary>The largest triangle count accepted.</summary>
    public const int MaxTriangles = 3_000_000;

    /// <summary>Open-dialog filter covering every supported format.</summary>
    public const string FileFilter =
        "3D models|*.glb;*.gltf;*.obj;*.stl;*.ply;*.3mf;*.fbx" +
        "|glTF (*.glb, *.gltf)|*.glb;*.gltf" +
        "|Wavefront OBJ (*.obj)|*.obj" +
        "|STL (*.stl)|*.stl" +
        "|PLY (*.ply)|*.ply" +
        "|3MF (*.3mf)|*.3mf" +
        "|FBX (*.fbx)|*.fbx";

    /// <summary>glTF 2.0 binary or JSON containers — loaded with SharpGLTF.</summary>
    public static IReadOnlyList<string> GltfExtensions { get; } = [".glb", ".gltf"];

    /// <summary>Formats the Assimp.NET bridge reads.</summary>
    public static IReadOnlyList<string> AssimpExtensions { get; } = [".obj", ".stl", ".ply", ".3mf", ".fbx"];

    /// <summary>True for extensions this importer understands.</summary>
    public static bool IsSupported(string path)
    {
        // The comparison is case-insensitive, so ".GLB" and ".glb" are both accepted.
        string ext = Path.GetExtension(path).ToLowerInvariant();
        return GltfExtensions.Contains(ext) || AssimpExtensions.Contains(ext);
    }

    /// <summary>
    /// Imports <paramref name="path"/>. glTF files are loaded with SharpGLTF; every other format
    /// (OBJ, STL, PLY, 3MF, FBX) is parsed by Assimp.NET and written as GLB.
    /// </summary>
    /// <exception cref="ModelImportException">missing, too large, unsupported or unrecognisable file; explains why.</exception>
    public static ModelImportResult Import(string path)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        var info = new FileInfo(path);
        if (!info.Exists) throw new ModelImportException($"The file '{path}' does not exist.");
        // The size is checked before any parsing, so an oversized file is refused without being
        // read.
        if (info.Length > MaxFileBytes)
            throw new ModelImportException($"The file is larger than {MaxFileBytes / (1024 * 1024)} MB. Reduce it in a 3D editor first.");

        string ext = info.Extension.ToLowerInvariant();
        var warnings = new List<string>();
        byte[] glb;

        if (GltfExtensions.Contains(ext))
            glb = ConvertGltf(info.FullName, warnings);
        else if (AssimpExtensions.Contains(ext))
            glb = GlbWriter.Write(AssimpReader.Read(info.FullName, warnings), "Scene");
        else
            throw new ModelImportException($"'{info.Extension}' files are not supported. Use glTF/GLB, OBJ, STL, PLY, 3MF or FBX.");

        // Both paths are checked the same way afterwards, so the triangle limits also apply to GLB
        // written by this importer.
        return Finish(glb, warnings);
    }

    /// <summary>Writes the GLB as an asset, named after <paramref name="originalName"/> (without its directory) with a .glb extension.</summary>
    public static Asset StoreGlb(NortaRo.Core.IO.IAssetStore store, ModelImportResult result, string? originalName)
    {
        // Only the file name is used, so a directory in originalName never reaches the store.
        string name = Path.GetFileNameWithoutExtension(string.IsNullOrWhiteSpace(originalName) ? "model" : originalName) + ".glb";
        using var ms = new MemoryStream(result.Glb, writable: false);
        Asset asset = store.Import(ms, name);
        // The size is set from the byte array, which is the GLB that was written rather than the
        // original file.
        asset.Size = result.Glb.Length;
        return asset;
    }

    /// <summary>Checks <paramref name="glb"/> and reads its metadata; no warnings.</summary>
    public static ModelImportResult FromGlb(byte[] glb) => Finish(glb, new List<string>());

    private static ModelImportResult Finish(byte[] glb, List<string> warnings)
    {
        ModelInfo info = GlbReader.Inspect(glb);
        // Models with no triangles, for example point clouds or line-only files, are refused
        // because there is nothing to draw.
        if (info.Triangles == 0) throw new ModelImportException("The model has no triangles to show.");
        if (info.Triangles > MaxTriangles)
            throw new ModelImportException($"The model has {info.Triangles:N0} triangles; at most {MaxTriangles:N0} are supported. Simplify it in a 3D editor first.");
        return new ModelImportResult(glb, info, warnings);
    }

    /// <summary>
    /// Loads a .glb or .gltf file with SharpGLTF and writes it back as a single GLB.
    /// </summary>
    private static byte[] ConvertGltf(string path, List<string> warnings)
    {
        ModelRoot root;
        try
        {
            // TryFix lets SharpGLTF repair minor schema problems instead of failing on them.
            root = ModelRoot.Load(path, new ReadSettings { Validation = SharpGLTF.Validation.ValidationMode.TryFix });
        }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
            throw new ModelImportException(GlbReader.Explain(e), e);
        }

        // Note formats viewers may not support, without blocking Import.
        if (root.LogicalImages.Any(i => { var c = i.Content; return !c.IsEmpty && !c.IsPng && !c.IsJpg; }))
            warnings.Add("Some textures are not PNG or JPEG; they may not show in older browsers.");
        if (root.LogicalSkins.Count > 0)
            warnings.Add("The model is skinned; the editor shows its rest pose, the published course plays its animations.");

        try
        {
            return root.WriteGLB().ToArray();
        }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
            throw new ModelImportException("The glTF file could not be converted to GLB: " + e.Message, e);
        }
    }
}
