// Stand-in for AssimpNet: the 3MF reader (the core specification's mesh objects, components, build items and
// base materials).
using System.Globalization;
using System.IO.Compression;
using System.Xml.Linq;

namespace Assimp;

internal static class ThreeMfFormat
{
    private const string CoreNs = "http://schemas.microsoft.com/3dmanufacturing/core/2015/02";
    private static readonly XNamespace Ns = CoreNs;

    public static Scene Read(string path)
    {
        using var zip = ZipFile.OpenRead(path);
        var model = XDocument.Load(ModelPart(zip).Open()).Root ?? throw new InvalidDataException("The model part is empty.");
        var resources = model.Element(Ns + "resources") ?? throw new InvalidDataException("The model has no resources.");
        var objects = ById(resources.Elements(Ns + "object"), "objects", o => o);
        var colours = ById(resources.Elements(Ns + "basematerials"), "base material groups",
            b => b.Elements(Ns + "base").Select(m => ((string?)m.Attribute("name"), Colour((string?)m.Attribute("displaycolor")))).ToList());

        var scene = new Scene();
        var materials = new Dictionary<(string, int), int>();
        int MaterialOf(string pid, int index)
        {
            if (!materials.TryGetValue((pid, index), out var at))
            {
                var (name, colour) = colours.TryGetValue(pid, out var list) && index >= 0 && index < list.Count ? list[index] : (null, null);
                at = materials[(pid, index)] = scene.Materials.Count;
                scene.Materials.Add(new Material { Name = name ?? $"Material{at}", Diffuse = colour });
            }
            return at;
        }

        void Add(XElement obj, float[] transform, int depth)
        {
            if (depth > 32)
                throw new InvalidDataException("The components refer to each other in a loop.");
            if (obj.Element(Ns + "mesh") is { } mesh)
            {
                // Build and component transforms are baked into the vertex positions here; Assimp
                // keeps them as node transformations.
                var vertices = mesh.Element(Ns + "vertices")?.Elements(Ns + "vertex")
                    .Select(v => Apply(transform, F(v, "x"), F(v, "y"), F(v, "z"))).ToList() ?? [];
                var objectPid = (string?)obj.Attribute("pid") ?? "";
                var objectIndex = (int?)obj.Attribute("pindex") ?? 0;
                var byMaterial = new Dictionary<int, Mesh>();
                foreach (var t in mesh.Element(Ns + "triangles")?.Elements(Ns + "triangle") ?? [])
                {
                    int[] corners = [Corner(t, "v1"), Corner(t, "v2"), Corner(t, "v3")];
                    if (corners.Any(i => (uint)i >= (uint)vertices.Count))
                        throw new InvalidDataException("A triangle refers to a missing vertex.");
                    var material = (string?)t.Attribute("pid") is { } pid
                        ? MaterialOf(pid, (int?)t.Attribute("p1") ?? objectIndex)
                        : objectPid.Length > 0 ? MaterialOf(objectPid, objectIndex) : -1;
                    if (!byMaterial.TryGetValue(material, out var part))
                    {
                        part = byMaterial[material] = new Mesh { Name = (string?)obj.Attribute("name") ?? "Object" + obj.Attribute("id")?.Value, MaterialIndex = Math.Max(material, 0) };
                        scene.Meshes.Add(part);
                    }
                    foreach (var c in corners)
                    {
                        part.Indices.Add(part.VertexCount);
                        part.Vertices.Add(vertices[c]);
                    }
                }
            }
            foreach (var component in obj.Element(Ns + "components")?.Elements(Ns + "component") ?? [])
            {
                if (!objects.TryGetValue((string?)component.Attribute("objectid") ?? "", out var child))
                    throw new InvalidDataException("A component refers to a missing object.");
                Add(child, Combine(Matrix((string?)component.Attribute("transform")), transform), depth + 1);
            }
        }

        foreach (var item in model.Element(Ns + "build")?.Elements(Ns + "item") ?? [])
        {
            if (!objects.TryGetValue((string?)item.Attribute("objectid") ?? "", out var obj))
                throw new InvalidDataException("A build item refers to a missing object.");
            Add(obj, Matrix((string?)item.Attribute("transform")), 0);
        }
        return scene;
    }

    /// <summary>The resources by their id, which no two may share.</summary>
    private static Dictionary<string, T> ById<T>(IEnumerable<XElement> elements, string kind, Func<XElement, T> value)
    {
        var map = new Dictionary<string, T>();
        foreach (var e in elements)
            if (!map.TryAdd((string?)e.Attribute("id") ?? "", value(e)))
                throw new InvalidDataException($"Two {kind} have the id {(string?)e.Attribute("id")}.");
        return map;
    }

    /// <summary>The 3D model part that the package's relationships name as its start part.</summary>
    private static ZipArchiveEntry ModelPart(ZipArchive zip)
    {
        var rels = zip.GetEntry("_rels/.rels");
        var target = rels is null ? null : XDocument.Load(rels.Open()).Root?.Elements()
            .FirstOrDefault(r => ((string?)r.Attribute("Type"))?.EndsWith("/3dmodel", StringComparison.Ordinal) == true)
            ?.Attribute("Target")?.Value.TrimStart('/');
        return (target is null ? null : zip.GetEntry(target))
            ?? zip.Entries.FirstOrDefault(e => e.FullName.EndsWith(".model", StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidDataException("Not a 3MF package: it has no 3D model part.");
    }

    /// <summary>A 3MF transform (m00 m01 m02 m10 m11 m12 m20 m21 m22 m30 m31 m32, row vectors); identity when absent.</summary>
    private static float[] Matrix(string? text) =>
        text is null ? [1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0]
        : text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries) is { Length: 12 } parts
            ? parts.Select(p => float.Parse(p, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray()
            : throw new InvalidDataException("A transform does not have twelve numbers.");

    /// <summary>The transform that applies <paramref name="first"/>, then <paramref name="then"/>.</summary>
    private static float[] Combine(float[] first, float[] then)
    {
        var r = new float[12];
        for (var row = 0; row < 4; row++)
            for (var col = 0; col < 3; col++)
                r[row * 3 + col] = first[row * 3] * then[col] + first[row * 3 + 1] * then[3 + col] + first[row * 3 + 2] * then[6 + col] + (row == 3 ? then[9 + col] : 0);
        return r;
    }

    private static Vector3D Apply(float[] m, float x, float y, float z) =>
        new(x * m[0] + y * m[3] + z * m[6] + m[9], x * m[1] + y * m[4] + z * m[7] + m[10], x * m[2] + y * m[5] + z * m[8] + m[11]);

    /// <summary>A display colour, #RRGGBB or #RRGGBBAA.</summary>
    private static Color4D? Colour(string? text)
    {
        if (text is null || !text.StartsWith('#') || text.Length is not (7 or 9))
            return null;
        var value = Convert.FromHexString(text[1..]);
        return new Color4D(value[0] / 255f, value[1] / 255f, value[2] / 255f, value.Length == 4 ? value[3] / 255f : 1f);
    }

    private static int Corner(XElement t, string name) =>
        (int?)t.Attribute(name) ?? throw new InvalidDataException($"A triangle has no {name}.");

    private static float F(XElement e, string name) =>
        float.Parse((string?)e.Attribute(name) ?? throw new InvalidDataException($"A vertex has no {name}."), NumberStyles.Float, CultureInfo.InvariantCulture);
}
