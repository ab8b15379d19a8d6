/*
 * Holds one ZoomSeconds value, where NaN or infinity becomes 1 and the rest is clamped to 0..10.
 */
namespace NortaRo.Core.Model;

public sealed class ZoomRegionObject : SlideObject
{
    private double _zoomSeconds = 1;

    protected override string KindCore => "zoomRegion";

    public double ZoomSeconds
    {
        get => _zoomSeconds;
        set => SetProperty(
            ref _zoomSeconds,
            Math.Clamp(double.IsFinite(value) ? value : 1d, 0, 10));
    }
}
