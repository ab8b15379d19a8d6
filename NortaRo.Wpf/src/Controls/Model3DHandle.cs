namespace NortaRo.Wpf.Controls;

/// <summary>The 3D model control a press lands on.</summary>
public enum Model3DHandle
{
    None,
    Rotate,
    Zoom,
    Pan,
}
