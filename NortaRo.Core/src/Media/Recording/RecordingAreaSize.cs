/*
 * A preset capture size with a "W x H" label that can be placed on a screen. The size is capped to
 * the screen. The area is centred on the screen, or on another region's centre when that region is
 * valid and its centre lies on the screen. The result is then shifted to stay fully inside the
 * screen.
 */
namespace NortaRo.Core.Media.Recording;

public readonly record struct RecordingAreaSize(int Width, int Height)
{
    public string Label => $"{Width} x {Height}";

    public override string ToString() => Label;

    public ScreenRegion Place(ScreenRegion screen, ScreenRegion? around = null)
    {
        var width = Math.Min(Width, screen.Width);
        var height = Math.Min(Height, screen.Height);
        var (centreX, centreY) = (screen.X + screen.Width / 2, screen.Y + screen.Height / 2);
        if (around is { } region && region.IsValid)
        {
            var (regionX, regionY) = (region.X + region.Width / 2, region.Y + region.Height / 2);
            if (regionX >= screen.X && regionX < screen.X + screen.Width
                && regionY >= screen.Y && regionY < screen.Y + screen.Height)
            {
                (centreX, centreY) = (regionX, regionY);
            }
        }
        // On a 1920×1080 screen at the origin, a 1280×720 area centred at (1800,100) gets x =
        // clamp(1160, 0, 640) = 640 and y = clamp(−260, 0, 360) = 0.
        return new ScreenRegion(
            Math.Clamp(centreX - width / 2, screen.X, screen.X + screen.Width - width),
            Math.Clamp(centreY - height / 2, screen.Y, screen.Y + screen.Height - height),
            width,
            height);
    }

    /// <summary>
    /// Presets are listed from smallest to largest.
    /// </summary>
    public static IReadOnlyList<RecordingAreaSize> Standard { get; } = [
        new RecordingAreaSize(640, 480),
        new RecordingAreaSize(800, 600),
        new RecordingAreaSize(1024, 768),
        new RecordingAreaSize(1280, 720),
        new RecordingAreaSize(1366, 768),
        new RecordingAreaSize(1600, 900),
        new RecordingAreaSize(1920, 1080)];
}
