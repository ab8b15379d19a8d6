// Stand-in for SharpGLTF.Toolkit (SharpGLTF.Geometry.VertexTypes): fills a mesh primitive's vertex
// and index accessors from plain arrays, written from its callers on top of SharpGLTF.Core.
using System.Buffers.Binary;
using System.Numerics;
using SharpGLTF.Schema2;

namespace SharpGLTF.Geometry.VertexTypes;

/// <summary>Vertex, index and material setters for <see cref="MeshPrimitive"/>.</summary>
public static class PrimitiveToolkit
{
    public static MeshPrimitive WithVertexAccessor(this MeshPrimitive primitive, string attribute, IReadOnlyList<Vector2> values)
        => WithFloats(primitive, attribute, values.Count, DimensionType.VEC2, values.SelectMany(v => new[] { v.X, v.Y }));

    public static MeshPrimitive WithVertexAccessor(this MeshPrimitive primitive, string attribute, IReadOnlyList<Vector3> values)
        => WithFloats(primitive, attribute, values.Count, DimensionType.VEC3, values.SelectMany(v => new[] { v.X, v.Y, v.Z }));

    public static MeshPrimitive WithVertexAccessor(this MeshPrimitive primitive, string attribute, IReadOnlyList<Vector4> values)
        => WithFloats(primitive, attribute, values.Count, DimensionType.VEC4, values.SelectMany(v => new[] { v.X, v.Y, v.Z, v.W }));

    public static MeshPrimitive WithIndicesAccessor(this MeshPrimitive primitive, PrimitiveType type, IReadOnlyList<int> indices)
    {
        var root = primitive.LogicalParent.LogicalParent;
        var bytes = new byte[indices.Count * 4];
        for (var i = 0; i < indices.Count; i++)
            BinaryPrimitives.WriteUInt32LittleEndian(bytes.AsSpan(i * 4), (uint)indices[i]);
        var view = root.UseBufferView(bytes, 0, null, 0, BufferMode.ELEMENT_ARRAY_BUFFER);
        var accessor = root.CreateAccessor();
        accessor.SetIndexData(view, 0, indices.Count, IndexEncodingType.UNSIGNED_INT);
        primitive.DrawPrimitiveType = type;
        primitive.SetIndexAccessor(accessor);
        return primitive;
    }

    public static MeshPrimitive WithMaterial(this MeshPrimitive primitive, Material material)
    {
        primitive.Material = material;
        return primitive;
    }

    private static MeshPrimitive WithFloats(MeshPrimitive primitive, string attribute, int count, DimensionType dimensions, IEnumerable<float> values)
    {
        var root = primitive.LogicalParent.LogicalParent;
        var floats = values.ToArray();
        var bytes = new byte[floats.Length * 4];
        for (var i = 0; i < floats.Length; i++)
            BinaryPrimitives.WriteSingleLittleEndian(bytes.AsSpan(i * 4), floats[i]);
        var view = root.UseBufferView(bytes, 0, null, 0, BufferMode.ARRAY_BUFFER);
        var accessor = root.CreateAccessor();
        accessor.SetVertexData(view, 0, count, dimensions, EncodingType.FLOAT, false);
        primitive.SetVertexAccessor(attribute, accessor);
        return primitive;
    }
}
