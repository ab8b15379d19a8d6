// Stand-in for AssimpNet: the value types, flags and settings its callers use.
namespace Assimp;

/// <summary>A 3D vector (also used for texture coordinates).</summary>
public struct Vector3D(float x, float y, float z)
{
    public float X = x;
    public float Y = y;
    public float Z = z;
}

/// <summary>An RGBA colour, 0..1 per channel.</summary>
public struct Color4D(float r, float g, float b, float a)
{
    public float R = r;
    public float G = g;
    public float B = b;
    public float A = a;
}

/// <summary>One pixel of an uncompressed embedded texture.</summary>
public struct Texel(byte b, byte g, byte r, byte a)
{
    public byte B = b;
    public byte G = g;
    public byte R = r;
    public byte A = a;
}

/// <summary>Steps run on the imported scene.</summary>
[Flags]
public enum PostProcessSteps
{
    None = 0,
    JoinIdenticalVertices = 0x2,
    Triangulate = 0x8,
    GenerateSmoothNormals = 0x40,
    PreTransformVertices = 0x100,
    ValidateDataStructure = 0x400,
    SortByPrimitiveType = 0x8000,
    FindInvalidData = 0x20000,
    FlipUVs = 0x800000,
}

/// <summary>The kinds of primitive a mesh holds.</summary>
[Flags]
public enum PrimitiveType
{
    Point = 0x1,
    Line = 0x2,
    Triangle = 0x4,
    Polygon = 0x8,
}

/// <summary>A setting handed to <see cref="AssimpContext.SetConfig"/>.</summary>
public abstract class PropertyConfig;

/// <summary>Drops triangles whose corners coincide.</summary>
public sealed class RemoveDegeneratePrimitivesConfig(bool removeDegenerates) : PropertyConfig
{
    public bool RemoveDegenerates { get; } = removeDegenerates;
}

/// <summary>The primitive types that <see cref="PostProcessSteps.SortByPrimitiveType"/> removes.</summary>
public sealed class SortByPrimitiveTypeConfig(PrimitiveType typesToRemove) : PropertyConfig
{
    public PrimitiveType TypesToRemove { get; } = typesToRemove;
}

/// <summary>A file that could not be imported.</summary>
public class AssimpException(string message, Exception? inner = null) : Exception(message, inner);
