// Stand-in for AssimpNet: the Wavefront OBJ reader, with the materials of its MTL library.
using System.Globalization;

namespace Assimp;

internal static class ObjFormat
{
    public static Scene Read(string path)
    {
        var scene = new Scene();
        var positions = new List<Vector3D>();
        var normals = new List<Vector3D>();
        var uvs = new List<Vector3D>();
        var colors = new List<Color4D?>();
        var materialIndex = new Dictionary<string, int>(StringComparer.Ordinal);
        var meshes = new Dictionary<(string Group, int Material), Mesh>();
        var group = string.Empty;
        var material = -1;
        var dir = Path.GetDirectoryName(Path.GetFullPath(path)) ?? ".";

        foreach (var raw in File.ReadLines(path))
        {
            var line = raw.Trim();
            if (line.Length == 0 || line[0] == '#') continue;
            var parts = line.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
            // Only v, vn, vt, o, g, mtllib, usemtl and f are read. Line and point elements (l, p)
            // are skipped here, while AssimpNet imports them.
            switch (parts[0])
            {
                case "v":
                    positions.Add(new Vector3D(F(parts[1]), F(parts[2]), F(parts[3])));
                    colors.Add(parts.Length >= 7 ? new Color4D(F(parts[4]), F(parts[5]), F(parts[6]), 1f) : null);
                    break;
                case "vn":
                    normals.Add(new Vector3D(F(parts[1]), F(parts[2]), F(parts[3])));
                    break;
                case "vt":
                    uvs.Add(new Vector3D(F(parts[1]), parts.Length > 2 ? F(parts[2]) : 0f, 0f));
                    break;
                case "o":
                case "g":
                    group = parts.Length > 1 ? string.Join(' ', parts.Skip(1)) : string.Empty;
                    break;
                case "mtllib":
                    foreach (var lib in parts.Skip(1))
                        ReadMtl(Path.Combine(dir, lib), scene, materialIndex);
                    break;
                case "usemtl":
                    var name = parts.Length > 1 ? string.Join(' ', parts.Skip(1)) : string.Empty;
                    if (!materialIndex.TryGetValue(name, out material))
                    {
                        material = scene.Materials.Count;
                        materialIndex[name] = material;
                        scene.Materials.Add(new Material { Name = name });
                    }
                    break;
                case "f":
                    if (parts.Length < 4) break;
                    var key = (group, Math.Max(material, 0));
                    if (!meshes.TryGetValue(key, out var mesh))
                    {
                        mesh = new Mesh { Name = group, MaterialIndex = key.Item2 };
                        meshes[key] = mesh;
                        scene.Meshes.Add(mesh);
                    }
                    var corners = parts.Skip(1).Select(c => AddCorner(mesh, c, positions, normals, uvs, colors)).ToList();
                    // Polygons are split into a fan of triangles around the first corner.
                    for (var i = 1; i + 1 < corners.Count; i++)
                        mesh.Indices.AddRange([corners[0], corners[i], corners[i + 1]]);
                    break;
            }
        }
        // A channel that only some corners carry is dropped for the whole mesh.
        foreach (var mesh in scene.Meshes)
        {
            if (mesh.Normals.Count != mesh.VertexCount) mesh.Normals.Clear();
            if (mesh.TextureCoordinateChannels[0].Count != mesh.VertexCount) mesh.TextureCoordinateChannels[0].Clear();
            if (mesh.VertexColorChannels[0].Count != mesh.VertexCount) mesh.VertexColorChannels[0].Clear();
        }
        return scene;
    }

    /// <summary>Adds the corner "v", "v/vt", "v//vn" or "v/vt/vn" (1-based, negative counts from the end) as a new vertex.</summary>
    private static int AddCorner(Mesh mesh, string corner, List<Vector3D> positions, List<Vector3D> normals, List<Vector3D> uvs, List<Color4D?> colors)
    {
        var refs = corner.Split('/');
        var v = Index(refs[0], positions.Count);
        mesh.Vertices.Add(positions[v]);
        if (colors[v] is { } c) mesh.VertexColorChannels[0].Add(c);
        if (refs.Length > 1 && refs[1].Length > 0) mesh.TextureCoordinateChannels[0].Add(uvs[Index(refs[1], uvs.Count)]);
        if (refs.Length > 2 && refs[2].Length > 0) mesh.Normals.Add(normals[Index(refs[2], normals.Count)]);
        return mesh.VertexCount - 1;
    }

    private static int Index(string text, int count)
    {
        var i = int.Parse(text, CultureInfo.InvariantCulture);
        var index = i < 0 ? count + i : i - 1;
        if ((uint)index >= (uint)count) throw new InvalidDataException($"Index {i} is out of range.");
        return index;
    }

    private static void ReadMtl(string path, Scene scene, Dictionary<string, int> index)
    {
        if (!File.Exists(path)) return;
        Material? current = null;
        foreach (var raw in File.ReadLines(path))
        {
            var line = raw.Trim();
            if (line.Length == 0 || line[0] == '#') continue;
            var parts = line.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
            if (parts[0] == "newmtl")
            {
                var name = parts.Length > 1 ? string.Join(' ', parts.Skip(1)) : string.Empty;
                current = new Material { Name = name };
                index[name] = scene.Materials.Count;
                scene.Materials.Add(current);
                continue;
            }
            if (current is null || parts.Length < 2) continue;
            // Only diffuse, emissive, opacity, shininess and the diffuse map are read. AssimpNet
            // also reads ambient and specular colours and other texture maps.
            switch (parts[0])
            {
                case "Kd" when parts.Length >= 4:
                    current.Diffuse = new Color4D(F(parts[1]), F(parts[2]), F(parts[3]), 1f);
                    break;
                case "Ke" when parts.Length >= 4:
                    current.Emissive = new Color4D(F(parts[1]), F(parts[2]), F(parts[3]), 1f);
                    break;
                case "d":
                    current.OpacityValue = F(parts[^1]);
                    break;
                case "Tr":
                    current.OpacityValue = 1f - F(parts[^1]);
                    break;
                case "Ns":
                    current.ShininessValue = F(parts[1]);
                    break;
                case "map_Kd":
                    current.DiffuseTexture = parts[^1];
                    break;
            }
        }
    }

    private static float F(string s) => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
}
