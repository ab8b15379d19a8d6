namespace NortaRo.Core.Media.Imaging;

/// <summary>The colour-tone range a picture can be set to, in kelvin (see <see cref="PictureAdjust.TemperatureGains"/>).</summary>
public static class WhiteBalance
{
    /// <summary>The coolest tone.</summary>
    public const double CoolestK = PictureAdjust.MinTemperature;

    /// <summary>The warmest tone.</summary>
    public const double WarmestK = PictureAdjust.MaxTemperature;
}
