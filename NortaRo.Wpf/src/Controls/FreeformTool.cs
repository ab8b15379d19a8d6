namespace NortaRo.Wpf.Controls;

/// <summary>The form a freeform drawing is made in.</summary>
public enum FreeformTool
{
    /// <summary>No freeform is being drawn.</summary>
    None,
    /// <summary>Clicked points joined by straight lines.</summary>
    Straight,
    /// <summary>Clicked points, with press-and-drag plotting a free line.</summary>
    Freeform,
    /// <summary>A closed shape from clicked points.</summary>
    Shape,
    /// <summary>A free hand line traced while the button is down.</summary>
    Scribble,
}
