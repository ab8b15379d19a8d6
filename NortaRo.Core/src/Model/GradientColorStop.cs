namespace NortaRo.Core.Model;

/// <summary>
/// One stop of a gradient fill, with a per-stop transparency. Transparency is authored 0..100 (%),
/// where 0 is fully opaque.
/// </summary>
public sealed record GradientColorStop(string Color, double Offset, double Transparency = 0)
{
    /// <summary>Stop opacity in 0..1 — the <c>stop-opacity</c> value (100% transparent → 0, opaque → 1).</summary>
    public double Opacity => 1 - Math.Clamp(Transparency, 0, 100) / 100;
}
