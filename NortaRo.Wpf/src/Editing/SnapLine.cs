namespace NortaRo.Wpf.Editing;

/// <summary>An active alignment guide line while dragging or resizing.</summary>
public readonly record struct SnapLine(double Position, double Start, double End);
