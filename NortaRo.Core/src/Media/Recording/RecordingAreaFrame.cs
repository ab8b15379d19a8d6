/*
 * Computes the rectangles of a frame drawn around a capture area: 3 pixels thick, with 1 pixel of
 * space between frame and area, and kept on the desktop. Bounds gives the outer rectangle, clipped
 * to the desktop. Edges cuts it into up to four strips, and leaves out any strip that would cross
 * the desktop's edge instead of clipping it.
 */
namespace NortaRo.Core.Media.Recording;

public static class RecordingAreaFrame
{
    public const int Thickness = 3;
    public const int Gap = 1;

    public static ScreenRegion? Bounds(ScreenRegion area, ScreenRegion desktop)
    {
        if (!area.IsValid)
        {
            return null;
        }
        // For an area at (100,100) sized 200×200 on a 1920×1080 desktop, this margin of 4 gives
        // bounds (96,96,208,208).
        var thickness = Thickness + Gap;
        var left = Math.Max(desktop.X, area.X - thickness);
        var top = Math.Max(desktop.Y, area.Y - thickness);
        var right = Math.Min(desktop.X + desktop.Width, area.X + area.Width + thickness);
        var bottom = Math.Min(desktop.Y + desktop.Height, area.Y + area.Height + thickness);
        // Returns null when clipping leaves nothing, such as an area lying wholly off the desktop.
        return right > left && bottom > top ? new ScreenRegion(left, top, right - left, bottom - top) : null;
    }

    public static IReadOnlyList<ScreenRegion> Edges(ScreenRegion area, ScreenRegion desktop)
    {
        if (Bounds(area, desktop) is not { } around)
        {
            return [];
        }
        var edges = new List<ScreenRegion>(4);
        var right = area.X + area.Width;
        var bottom = area.Y + area.Height;
        var startX = around.X;
        var endX = around.X + around.Width;
        // The top strip covers rows 96–98 in that example, so row 99 stays empty as the gap.
        if (area.Y - 1 - Thickness >= desktop.Y)
        {
            edges.Add(new ScreenRegion(startX, area.Y - 1 - Thickness, endX - startX, Thickness));
        }
        // The bottom strip starts one row below the area, at 301, and covers 301–303.
        if (bottom + 1 + Thickness <= desktop.Y + desktop.Height)
        {
            edges.Add(new ScreenRegion(startX, bottom + 1, endX - startX, Thickness));
        }
        // Side strips span the full outer height, so they overlap the top and bottom strips at the
        // corners.
        var sideY = around.Y;
        var sideBottom = around.Y + around.Height;
        if (area.X - 1 - Thickness >= desktop.X)
        {
            edges.Add(new ScreenRegion(area.X - 1 - Thickness, sideY, Thickness, sideBottom - sideY));
        }
        if (right + 1 + Thickness <= desktop.X + desktop.Width)
        {
            edges.Add(new ScreenRegion(right + 1, sideY, Thickness, sideBottom - sideY));
        }
        return edges;
    }
}
