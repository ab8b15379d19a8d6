// Stand-in for HelixToolkit.Wpf: only what NortaRo.App's panorama renderer uses.
using System.Windows.Controls;

namespace HelixToolkit.Wpf;

/// <summary>Stand-in: a <see cref="Viewport3D"/> that shows the scene through its camera. The
/// interaction switches are kept as set; the stand-in adds no mouse navigation of its own.</summary>
public class HelixViewport3D : Viewport3D
{
    public bool ShowViewCube { get; set; } = true;
    public bool ShowCoordinateSystem { get; set; }
    public bool ShowCameraInfo { get; set; }
    public bool ShowFrameRate { get; set; }
    public bool IsRotationEnabled { get; set; } = true;
    public bool IsPanEnabled { get; set; } = true;
    public bool IsZoomEnabled { get; set; } = true;
    public bool IsMoveEnabled { get; set; } = true;
    public bool IsChangeFieldOfViewEnabled { get; set; } = true;
    public bool IsInertiaEnabled { get; set; } = true;
}
