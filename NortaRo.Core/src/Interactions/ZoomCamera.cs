/*
 * Computes a zoom camera, a scale plus pan offset, that frames one rectangle of the slide, and
 * animates a preview that eases into that camera, holds it, and eases back out. For returns the
 * target camera, PreviewHold and PreviewLength size the preview, and PreviewAt samples it at a
 * given time.
 */
namespace NortaRo.Core.Interactions;

public static class ZoomCamera
{
    public const double MaxScale = 20.0;

    public static (double scale, double x, double y) For(double slideW, double slideH, double x, double y, double w, double h)
    {
        if (slideW <= 0 || slideH <= 0) return (1, 0, 0);
        w = Math.Max(1, w); h = Math.Max(1, h);
        // Fits the region's tighter axis, kept between no zoom and MaxScale; a slide 1000 wide
        // framing a region 500 wide gives scale 2.
        var scale = Math.Clamp(Math.Min(slideW / w, slideH / h), 1, MaxScale);
        // Centers the region, then limits the pan so the scaled slide still covers the slide area
        // edge to edge.
        var px = Math.Clamp(slideW / 2 - scale * (x + w / 2), slideW - scale * slideW, 0);
        var py = Math.Clamp(slideH / 2 - scale * (y + h / 2), slideH - scale * slideH, 0);
        return (scale, px, py);
    }

    public static (double scale, double x, double y) For(double slideW, double slideH, double x, double y, double w, double h, double viewX, double viewY, double viewW, double viewH)
    {
        if (slideW <= 0 || slideH <= 0 || viewW <= 0 || viewH <= 0) return (1, 0, 0);
        w = Math.Max(1, w); h = Math.Max(1, h);
        var scale = Math.Clamp(Math.Min(viewW / w, viewH / h), 1, MaxScale);
        // Max is applied before Min, so viewX wins when the scaled slide is narrower than the
        // view.
        var px = Math.Min(viewX, Math.Max(viewX + viewW - scale * slideW, viewX + viewW / 2 - scale * (x + w / 2)));
        var py = Math.Min(viewY, Math.Max(viewY + viewH - scale * slideH, viewY + viewH / 2 - scale * (y + h / 2)));
        return (scale, px, py);
    }

    public static double PreviewHold(double spanSeconds)
        => Math.Clamp(double.IsFinite(spanSeconds) ? spanSeconds : 2, 1, 3);

    public static double PreviewLength(double zoomSeconds, double hold)
        => 2 * Math.Max(0, zoomSeconds) + Math.Max(0, hold);

    public static (double scale, double x, double y) PreviewAt(
        double t, double zoomSeconds, double hold, (double scale, double x, double y) target)
    {
        zoomSeconds = Math.Max(0, zoomSeconds);
        hold = Math.Max(0, hold);
        var length = PreviewLength(zoomSeconds, hold);
        // Rises from 0 to 1 while zooming in, stays 1 through the hold, then falls back to 0.
        var amount = t < 0 || t > length ? 0.0
            : t < zoomSeconds ? Ease(t / zoomSeconds)
            : t <= zoomSeconds + hold ? 1.0
            : zoomSeconds <= 0 ? 0.0
            : Ease(1 - (t - zoomSeconds - hold) / zoomSeconds);
        return (1 + (target.scale - 1) * amount, target.x * amount, target.y * amount);
    }

    private static double Ease(double x)
    {
        x = Math.Clamp(x, 0, 1);
        // Smoothstep has zero slope at both ends, so motion starts and stops gently.
        return x * x * (3 - 2 * x);
    }
}
