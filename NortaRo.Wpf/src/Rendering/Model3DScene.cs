using System.Collections.Generic;
using System.Windows.Media.Media3D;
using NortaRo.Core.Models3D;

namespace NortaRo.Wpf.Rendering;

/// <summary>
/// A parsed 3D model: its material group, its metadata, and optional
/// sample points for the point cloud.
/// </summary>
/// <param name="Proxy">
/// An optional low-resolution variant of <paramref name="Model"/>. It is used
/// only for <em>stills</em> (<see cref="ForStill"/>).
/// </param>
public sealed record Model3DScene(Model3DGroup Model, ModelInfo Info,
    IReadOnlyList<Vec3>? Points = null, Model3DGroup? Proxy = null)
{
    /// <summary>
    /// The scene a still of <paramref name="pixelWidth"/> × <paramref name="pixelHeight"/>
    /// actually needs. When neither side exceeds 512 pixels a still uses the
    /// proxy; bigger targets keep the full model.
    /// </summary>
    public Model3DScene ForStill(int pixelWidth, int pixelHeight) =>
        Proxy is not null && System.Math.Max(pixelWidth, pixelHeight) <= 512
            ? this with { Model = Proxy, Proxy = null }
            : this;
}
