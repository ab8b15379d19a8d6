namespace NortaRo.Core.Models3D;

/// <summary>
/// The renderer that draws a 3D model's fallback picture when a course is published. The desktop program
/// registers one at start; without one, models publish without a picture.
/// </summary>
public static class ModelSnapshots
{
    /// <summary>The registered renderer, or null when this machine has none.</summary>
    public static IModelSnapshotRenderer? Renderer { get; set; }
}
