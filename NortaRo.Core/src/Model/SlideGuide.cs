namespace NortaRo.Core.Model;

/// <summary>
/// A ruler guide line on a slide.
/// </summary>
/// <param name="Vertical">A vertical ruler (an x) vs. a horizontal ruler (a y).</param>
/// <param name="Position">DIP position in logical slide space.</param>
public sealed record SlideGuide(bool Vertical, double Position);
