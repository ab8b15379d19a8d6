namespace NortaRo.Core.Animation;

/// <summary>
/// What an emphasis or a motion path does to an object at one moment: opacity, scale and
/// saturation multiply, rotation, offsets (in pixels) and hue add.
/// </summary>
public record struct PreviewPose(double Opacity, double Scale, double RotateDeg,
    double OffsetX, double OffsetY, double HueDeg, double Saturate)
{
    /// <summary>The pose that changes nothing.</summary>
    public static PreviewPose Neutral => new(1, 1, 0, 0, 0, 0, 1);
}
