namespace NortaRo.Wpf.Editing;

/// <summary>The edges of a rectangle a resize moves.</summary>
[Flags]
public enum RectEdges
{
    None = 0,
    Left = 1,
    Top = 2,
    Right = 4,
    Bottom = 8,
}
