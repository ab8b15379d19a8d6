namespace NortaRo.Core.Diagrams;

/// <summary>The inputs that resize a diagram's shapes without rewriting it: the canvas width, the
/// size of its labels, whether it should fall back to one story per row when narrow, and whether
/// its boxes are drawn rounded.</summary>
public sealed record DiagramLayoutInput(double Width, double FontSize, bool Compact, bool Rounded);
