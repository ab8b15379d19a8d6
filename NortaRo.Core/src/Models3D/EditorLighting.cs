using System.Numerics;

namespace NortaRo.Core.Models3D;

/// <summary>
/// One editor light: a direction in model space and a linear colour.
/// </summary>
public sealed record EditorLight(Vec3 Direction, Vector3 Color);

/// <summary>
/// The model browser's light rig: ambient plus a list of directional lights, with an
/// emissive scalar. <see cref="AmbientLight"/> derives <c>max(ambient − emissive, 0)</c>.
/// </summary>
public sealed record EditorLightSet(Vector3 Ambient, IReadOnlyList<EditorLight> Lights, float Emissive = 0f)
{
    /// <summary>The effective ambient term: max(Ambient − Emissive, 0) per channel.</summary>
    public Vector3 AmbientLight => Vector3.Max(Vector3.Zero, Ambient - new Vector3(Emissive));
}
