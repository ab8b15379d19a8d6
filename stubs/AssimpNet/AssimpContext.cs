// Stand-in for AssimpNet: imports OBJ (with its MTL), STL (ASCII and binary), PLY (ASCII and
// binary) and 3MF in managed code, and runs the post-process steps its callers ask for.
namespace Assimp;

/// <summary>Imports model files into a <see cref="Scene"/>.</summary>
public sealed class AssimpContext : IDisposable
{
    private readonly List<PropertyConfig> _configs = new();

    public void SetConfig(PropertyConfig config) => _configs.Add(config);

    public Scene ImportFile(string file, PostProcessSteps steps)
    {
        if (!File.Exists(file))
            throw new AssimpException($"Unable to open file \"{file}\".");
        Scene scene;
        try
        {
            // Only these four formats are read here; AssimpNet also imports many others, such as
            // FBX and glTF.
            scene = Path.GetExtension(file).ToLowerInvariant() switch
            {
                ".obj" => ObjFormat.Read(file),
                ".stl" => StlFormat.Read(file),
                ".ply" => PlyFormat.Read(file),
                ".3mf" => ThreeMfFormat.Read(file),
                var ext => throw new AssimpException($"No suitable reader found for the file format of file \"{file}\" ({ext})."),
            };
        }
        catch (Exception e) when (e is FormatException or InvalidDataException or EndOfStreamException or OverflowException or IndexOutOfRangeException or System.Xml.XmlException)
        {
            throw new AssimpException($"The file \"{Path.GetFileName(file)}\" is damaged: {e.Message}", e);
        }

        if (scene.Materials.Count == 0)
            scene.Materials.Add(new Material { Name = "DefaultMaterial" });
        // Of the configs, only RemoveDegeneratePrimitivesConfig is used here, while AssimpNet
        // applies the others too.
        var dropDegenerates = _configs.OfType<RemoveDegeneratePrimitivesConfig>().LastOrDefault()?.RemoveDegenerates ?? false;
        foreach (var mesh in scene.Meshes)
        {
            mesh.MaterialIndex = Math.Clamp(mesh.MaterialIndex, 0, scene.Materials.Count - 1);
            if (dropDegenerates)
                PostProcess.RemoveDegenerates(mesh);
            // Only FlipUVs, GenerateSmoothNormals and JoinIdenticalVertices are carried out here.
            // Other requested steps, which AssimpNet performs, are ignored.
            if (steps.HasFlag(PostProcessSteps.FlipUVs))
                PostProcess.FlipUVs(mesh);
            if (steps.HasFlag(PostProcessSteps.GenerateSmoothNormals) && !mesh.HasNormals)
                PostProcess.SmoothNormals(mesh);
            if (steps.HasFlag(PostProcessSteps.JoinIdenticalVertices))
                PostProcess.JoinIdenticalVertices(mesh);
        }
        scene.Meshes.RemoveAll(m => m.Indices.Count == 0);
        return scene;
    }

    public void Dispose() => _configs.Clear();
}

/// <summary>The post-process steps, on meshes whose faces are already triangles.</summary>
internal static class PostProcess
{
    public static void RemoveDegenerates(Mesh mesh)
    {
        var kept = new List<int>(mesh.Indices.Count);
        for (var i = 0; i + 2 < mesh.Indices.Count; i += 3)
        {
            var (a, b, c) = (mesh.Indices[i], mesh.Indices[i + 1], mesh.Indices[i + 2]);
            if (Same(mesh.Vertices[a], mesh.Vertices[b]) || Same(mesh.Vertices[b], mesh.Vertices[c]) || Same(mesh.Vertices[a], mesh.Vertices[c]))
                continue;
            kept.AddRange([a, b, c]);
        }
        mesh.Indices.Clear();
        mesh.Indices.AddRange(kept);
    }

    public static void FlipUVs(Mesh mesh)
    {
        foreach (var channel in mesh.TextureCoordinateChannels)
            for (var i = 0; i < channel.Count; i++)
                channel[i] = new Vector3D(channel[i].X, 1f - channel[i].Y, channel[i].Z);
    }

    /// <summary>Area-weighted normals shared by every vertex at the same position.</summary>
    public static void SmoothNormals(Mesh mesh)
    {
        var sums = new Dictionary<(float, float, float), (float X, float Y, float Z)>();
        for (var i = 0; i + 2 < mesh.Indices.Count; i += 3)
        {
            var a = mesh.Vertices[mesh.Indices[i]];
            var b = mesh.Vertices[mesh.Indices[i + 1]];
            var c = mesh.Vertices[mesh.Indices[i + 2]];
            float ux = b.X - a.X, uy = b.Y - a.Y, uz = b.Z - a.Z;
            float vx = c.X - a.X, vy = c.Y - a.Y, vz = c.Z - a.Z;
            var n = (X: uy * vz - uz * vy, Y: uz * vx - ux * vz, Z: ux * vy - uy * vx);
            foreach (var p in new[] { a, b, c })
            {
                var key = (p.X, p.Y, p.Z);
                var s = sums.GetValueOrDefault(key);
                sums[key] = (s.X + n.X, s.Y + n.Y, s.Z + n.Z);
            }
        }
        mesh.Normals.Clear();
        foreach (var v in mesh.Vertices)
        {
            var s = sums.GetValueOrDefault((v.X, v.Y, v.Z));
            var len = MathF.Sqrt(s.X * s.X + s.Y * s.Y + s.Z * s.Z);
            mesh.Normals.Add(len > 0 ? new Vector3D(s.X / len, s.Y / len, s.Z / len) : new Vector3D(0, 0, 0));
        }
    }

    /// <summary>Vertices equal in every channel become one.</summary>
    public static void JoinIdenticalVertices(Mesh mesh)
    {
        var uv = mesh.TextureCoordinateChannels[0];
        var color = mesh.VertexColorChannels[0];
        var map = new Dictionary<string, int>();
        var remap = new int[mesh.VertexCount];
        var keep = new List<int>();
        for (var i = 0; i < mesh.VertexCount; i++)
        {
            var v = mesh.Vertices[i];
            var key = $"{v.X},{v.Y},{v.Z}";
            if (mesh.HasNormals) key += $"|{mesh.Normals[i].X},{mesh.Normals[i].Y},{mesh.Normals[i].Z}";
            if (uv.Count > 0) key += $"|{uv[i].X},{uv[i].Y}";
            if (color.Count > 0) key += $"|{color[i].R},{color[i].G},{color[i].B},{color[i].A}";
            if (!map.TryGetValue(key, out var index))
            {
                index = keep.Count;
                map[key] = index;
                keep.Add(i);
            }
            remap[i] = index;
        }
        if (keep.Count == mesh.VertexCount) return;
        static void Compact<T>(List<T> list, List<int> keep)
        {
            if (list.Count == 0) return;
            var kept = keep.Select(k => list[k]).ToList();
            list.Clear();
            list.AddRange(kept);
        }
        Compact(mesh.Vertices, keep);
        Compact(mesh.Normals, keep);
        foreach (var channel in mesh.TextureCoordinateChannels) Compact(channel, keep);
        foreach (var channel in mesh.VertexColorChannels) Compact(channel, keep);
        for (var i = 0; i < mesh.Indices.Count; i++)
            mesh.Indices[i] = remap[mesh.Indices[i]];
    }

    private static bool Same(Vector3D a, Vector3D b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
}
