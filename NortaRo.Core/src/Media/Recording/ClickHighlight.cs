namespace NortaRo.Core.Media.Recording;

/// <summary>One ring to draw: when it shows, where, and how many clicks it stands for.</summary>
public readonly record struct ClickHighlight(double Start, double End, double X, double Y, int Clicks);
