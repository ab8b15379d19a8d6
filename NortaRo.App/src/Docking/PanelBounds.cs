/*
 * Holds a floating window's screen rectangle, with a validity check for persisted values and an
 * overlap measure between two rectangles.
 */
namespace NortaRo.App.Docking;

/// <summary>Screen bounds of a floating panel window.</summary>
public readonly record struct PanelBounds(double Left, double Top, double Width, double Height)
{
    public double Right => Left + Width;
    public double Bottom => Top + Height;

    public bool IsValid => double.IsFinite(Left) && double.IsFinite(Top) && double.IsFinite(Width) && double.IsFinite(Height)
        && Width > 0 && Height > 0;

    public double IntersectionArea(PanelBounds other)
    {
        // Overlap of (0,0,100,100) with (50,50,100,100): width 100-50=50, height 50, area 2500;
        // disjoint or edge-touching rectangles give 0.
        var width = Math.Min(Right, other.Right) - Math.Max(Left, other.Left);
        var height = Math.Min(Bottom, other.Bottom) - Math.Max(Top, other.Top);
        return width > 0 && height > 0 ? width * height : 0;
    }
}
