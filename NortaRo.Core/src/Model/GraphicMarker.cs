using CommunityToolkit.Mvvm.ComponentModel;

namespace NortaRo.Core.Model;

/// <summary>One tap target: a point on a graphic and what discovering it says. <see
/// cref="Label"/> is both the accessible name and the default tooltip.</summary>
public sealed class GraphicMarker : ModelObject
{
    private string _label = string.Empty;
    private string _info = string.Empty;
    /// <summary>
    /// Coordinates are fractions of the graphic, 0 to 1, starting at its centre.
    /// </summary>
    private double _x = 0.5, _y = 0.5;

    public string Label { get => _label; set => SetProperty(ref _label, value); }
    public string Info { get => _info; set => SetProperty(ref _info, value); }
    /// <summary>
    /// Out-of-range values are clamped, so 1.4 stores as 1.
    /// </summary>
    public double X { get => _x; set => SetProperty(ref _x, Math.Clamp(value, 0, 1)); }
    public double Y { get => _y; set => SetProperty(ref _y, Math.Clamp(value, 0, 1)); }
}
