namespace NortaRo.Core.Animation;

using NortaRo.Core.Model;

/// <summary>An emphasis animation on one object: which effect, when, how long and how strongly.</summary>
public sealed record EmphasisSpec
{
    public const double DefaultDuration = 0.8;
    public const double MinIntensity = 0.25;
    public const double MaxIntensity = 3.0;

    /// <summary>
    /// The first 8 hex characters of a new Guid, unique per spec in practice but not guaranteed.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N").Substring(0, 8);

    public EmphasisKind Kind { get; set; }

    public double Start { get; set; }

    public double Duration { get; set; } = DefaultDuration;

    /// <summary>
    /// Values below 1 are treated as 1 wherever the repeat count is read.
    /// </summary>
    public int Repeat { get; set; } = 1;

    public bool Loop { get; set; }

    public EasingKind Easing { get; set; } = EasingKind.EaseInOut;

    /// <summary>
    /// Clamped to [MinIntensity, MaxIntensity] only when frames are built, so the stored value may
    /// lie outside that range.
    /// </summary>
    public double Intensity { get; set; } = 1.0;

    public bool AutoPlay { get; set; } = true;

    public ModelAxis Axis { get; set; }

    public AnimationDirection Direction { get; set; }

    /// <summary>The full play time, in seconds (<c>double.PositiveInfinity</c> when it loops).</summary>
    public double TotalDuration => Loop ? double.PositiveInfinity : Duration * Math.Max(1, Repeat);
}
