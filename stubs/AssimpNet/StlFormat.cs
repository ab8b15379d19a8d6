// Stand-in for AssimpNet: the STL reader (binary and ASCII).
using System.Globalization;

namespace Assimp;

internal static class StlFormat
{
    public static Scene Read(string path)
    {
        var bytes = File.ReadAllBytes(path);
        var mesh = new Mesh { Name = Path.GetFileNameWithoutExtension(path) };
        var facetNormals = new List<Vector3D>();
        if (bytes.Length >= 84 && 84L + 50L * BitConverter.ToUInt32(bytes, 80) == bytes.Length)
            ReadBinary(bytes, mesh, facetNormals);
        else
            ReadAscii(System.Text.Encoding.ASCII.GetString(bytes), mesh, facetNormals);

        // Facet normals become vertex normals only when every facet has one.
        if (facetNormals.All(n => n.X != 0 || n.Y != 0 || n.Z != 0))
            foreach (var n in facetNormals)
                mesh.Normals.AddRange([n, n, n]);
        for (var i = 0; i < mesh.VertexCount; i++)
            mesh.Indices.Add(i);
        // No material is added here; Assimp's STL reader gives the scene one default material.
        var scene = new Scene();
        scene.Meshes.Add(mesh);
        return scene;
    }

    private static void ReadBinary(byte[] bytes, Mesh mesh, List<Vector3D> normals)
    {
        var count = BitConverter.ToUInt32(bytes, 80);
        for (var f = 0; f < count; f++)
        {
            var o = 84 + f * 50;
            normals.Add(Vec(bytes, o));
            for (var c = 0; c < 3; c++)
                mesh.Vertices.Add(Vec(bytes, o + 12 + c * 12));
        }
    }

    private static Vector3D Vec(byte[] b, int o) => new(BitConverter.ToSingle(b, o), BitConverter.ToSingle(b, o + 4), BitConverter.ToSingle(b, o + 8));

    private static void ReadAscii(string text, Mesh mesh, List<Vector3D> normals)
    {
        if (!text.TrimStart().StartsWith("solid", StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("Not an STL file.");
        var tokens = text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        for (var i = 0; i < tokens.Length; i++)
        {
            if (tokens[i] == "normal" && i + 3 < tokens.Length)
            {
                normals.Add(new Vector3D(F(tokens[i + 1]), F(tokens[i + 2]), F(tokens[i + 3])));
                i += 3;
            }
            else if (tokens[i] == "vertex" && i + 3 < tokens.Length)
            {
                mesh.Vertices.Add(new Vector3D(F(tokens[i + 1]), F(tokens[i + 2]), F(tokens[i + 3])));
                i += 3;
            }
        }
        if (mesh.VertexCount % 3 != 0 || normals.Count != mesh.VertexCount / 3)
            throw new InvalidDataException("The facets are incomplete.");
    }

    private static float F(string s) => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
}
