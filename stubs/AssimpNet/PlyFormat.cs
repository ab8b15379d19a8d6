// Stand-in for AssimpNet: the PLY reader (ASCII, binary little- and big-endian).
using System.Buffers.Binary;
using System.Globalization;
using System.Text;

namespace Assimp;

internal static class PlyFormat
{
    private sealed record Property(string Name, string Type, string? CountType);

    private sealed record Element(string Name, int Count, List<Property> Properties);

    public static Scene Read(string path)
    {
        var bytes = File.ReadAllBytes(path);
        var (format, elements, bodyStart) = ReadHeader(bytes);
        var mesh = new Mesh { Name = Path.GetFileNameWithoutExtension(path) };
        var corners = new List<int[]>();
        IValueReader reader = format == "ascii"
            ? new AsciiReader(Encoding.ASCII.GetString(bytes, bodyStart, bytes.Length - bodyStart))
            : new BinaryReader(bytes, bodyStart, format == "binary_big_endian");

        foreach (var element in elements)
        {
            for (var row = 0; row < element.Count; row++)
            {
                var values = new Dictionary<string, double[]>();
                foreach (var p in element.Properties)
                {
                    if (p.CountType is null)
                        values[p.Name] = [reader.Next(p.Type)];
                    else
                    {
                        var n = (int)reader.Next(p.CountType);
                        values[p.Name] = Enumerable.Range(0, n).Select(_ => reader.Next(p.Type)).ToArray();
                    }
                }
                if (element.Name == "vertex")
                    AddVertex(mesh, element, values);
                else if (element.Name == "face" && (values.GetValueOrDefault("vertex_indices") ?? values.GetValueOrDefault("vertex_index")) is { } face)
                    corners.Add(face.Select(v => (int)v).ToArray());
            }
        }
        foreach (var face in corners)
        {
            if (face.Any(i => (uint)i >= (uint)mesh.VertexCount))
                throw new InvalidDataException("A face refers to a missing vertex.");
            // Polygons are always split into a fan of triangles here; Assimp keeps them whole
            // unless triangulation is requested.
            for (var i = 1; i + 1 < face.Length; i++)
                mesh.Indices.AddRange([face[0], face[i], face[i + 1]]);
        }
        // This scene gets no material; Assimp gives a scene whose file defines none a default
        // material.
        var scene = new Scene();
        scene.Meshes.Add(mesh);
        return scene;
    }

    private static void AddVertex(Mesh mesh, Element element, Dictionary<string, double[]> v)
    {
        float Get(string name) => (float)v[name][0];
        bool Has(params string[] names) => names.All(v.ContainsKey);
        mesh.Vertices.Add(new Vector3D(Get("x"), Get("y"), Get("z")));
        if (Has("nx", "ny", "nz"))
            mesh.Normals.Add(new Vector3D(Get("nx"), Get("ny"), Get("nz")));
        if (Has("s", "t"))
            mesh.TextureCoordinateChannels[0].Add(new Vector3D(Get("s"), Get("t"), 0));
        else if (Has("u", "v"))
            mesh.TextureCoordinateChannels[0].Add(new Vector3D(Get("u"), Get("v"), 0));
        else if (Has("texture_u", "texture_v"))
            mesh.TextureCoordinateChannels[0].Add(new Vector3D(Get("texture_u"), Get("texture_v"), 0));
        if (Has("red", "green", "blue"))
        {
            // Integer channels run 0..255, float channels 0..1.
            var scale = element.Properties.First(p => p.Name == "red").Type is "float" or "float32" or "double" or "float64" ? 1f : 1f / 255f;
            var alpha = Has("alpha") ? Get("alpha") * scale : 1f;
            mesh.VertexColorChannels[0].Add(new Color4D(Get("red") * scale, Get("green") * scale, Get("blue") * scale, alpha));
        }
    }

    private static (string Format, List<Element> Elements, int BodyStart) ReadHeader(byte[] bytes)
    {
        var end = IndexOf(bytes, "end_header");
        if (end < 0 || !Encoding.ASCII.GetString(bytes, 0, Math.Min(3, bytes.Length)).Equals("ply", StringComparison.Ordinal))
            throw new InvalidDataException("Not a PLY file.");
        var bodyStart = end + "end_header".Length;
        while (bodyStart < bytes.Length && bytes[bodyStart] is (byte)'\r' or (byte)' ') bodyStart++;
        if (bodyStart < bytes.Length && bytes[bodyStart] == (byte)'\n') bodyStart++;

        var format = string.Empty;
        var elements = new List<Element>();
        foreach (var line in Encoding.ASCII.GetString(bytes, 0, end).Split('\n'))
        {
            var parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) continue;
            switch (parts[0])
            {
                case "format":
                    format = parts[1];
                    break;
                case "element":
                    elements.Add(new Element(parts[1], int.Parse(parts[2], CultureInfo.InvariantCulture), new List<Property>()));
                    break;
                case "property" when elements.Count > 0:
                    elements[^1].Properties.Add(parts[1] == "list"
                        ? new Property(parts[4], parts[3], parts[2])
                        : new Property(parts[2], parts[1], null));
                    break;
            }
        }
        if (format is not ("ascii" or "binary_little_endian" or "binary_big_endian"))
            throw new InvalidDataException($"Unknown PLY format '{format}'.");
        return (format, elements, bodyStart);
    }

    private static int IndexOf(byte[] bytes, string text)
    {
        var pattern = Encoding.ASCII.GetBytes(text);
        return bytes.AsSpan().IndexOf(pattern);
    }

    private interface IValueReader
    {
        double Next(string type);
    }

    private sealed class AsciiReader(string text) : IValueReader
    {
        private readonly string[] _tokens = text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        private int _next;

        public double Next(string type) => double.Parse(_tokens[_next++], NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    private sealed class BinaryReader(byte[] bytes, int offset, bool bigEndian) : IValueReader
    {
        private int _at = offset;

        public double Next(string type)
        {
            var size = type switch
            {
                "char" or "uchar" or "int8" or "uint8" => 1,
                "short" or "ushort" or "int16" or "uint16" => 2,
                "int" or "uint" or "int32" or "uint32" or "float" or "float32" => 4,
                "double" or "float64" => 8,
                _ => throw new InvalidDataException($"Unknown PLY type '{type}'."),
            };
            if (_at + size > bytes.Length) throw new EndOfStreamException("The PLY data ends early.");
            var span = bytes.AsSpan(_at, size);
            _at += size;
            return type switch
            {
                "char" or "int8" => (sbyte)span[0],
                "uchar" or "uint8" => span[0],
                "short" or "int16" => bigEndian ? BinaryPrimitives.ReadInt16BigEndian(span) : BinaryPrimitives.ReadInt16LittleEndian(span),
                "ushort" or "uint16" => bigEndian ? BinaryPrimitives.ReadUInt16BigEndian(span) : BinaryPrimitives.ReadUInt16LittleEndian(span),
                "int" or "int32" => bigEndian ? BinaryPrimitives.ReadInt32BigEndian(span) : BinaryPrimitives.ReadInt32LittleEndian(span),
                "uint" or "uint32" => bigEndian ? BinaryPrimitives.ReadUInt32BigEndian(span) : BinaryPrimitives.ReadUInt32LittleEndian(span),
                "float" or "float32" => bigEndian ? BinaryPrimitives.ReadSingleBigEndian(span) : BinaryPrimitives.ReadSingleLittleEndian(span),
                _ => bigEndian ? BinaryPrimitives.ReadDoubleBigEndian(span) : BinaryPrimitives.ReadDoubleLittleEndian(span),
            };
        }
    }
}
