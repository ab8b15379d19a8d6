namespace NortaRo.Core.Animation;

/// <summary>The identity easing: constant speed, CSS <c>linear</c>.</summary>
public sealed class LinearEasing : IEasing
{
    public string Css => "linear";

    /// <summary>
    /// Clamped so out-of-range phases give the same pinned endpoints as the bezier curves.
    /// </summary>
    public double Evaluate(double t) => Math.Clamp(t, 0.0, 1.0);
}
