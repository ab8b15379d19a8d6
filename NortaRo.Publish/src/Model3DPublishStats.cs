namespace NortaRo.Publish;

/// <summary>Counts the inspections and posters in a finished GLB.</summary>
public static class Model3DPublishStats
{
    /// <summary>
    /// Both counts come from Model3DPublishing applied to the given GLB bytes.
    /// </summary>
    public static int InspectionsOf(byte[] glb) => Model3DPublishing.InspectionsOf(glb);

    public static int PostersOf(byte[] glb) => Model3DPublishing.PostersOf(glb);
}
