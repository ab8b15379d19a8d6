using System;
using System.Collections.Generic;
using System.Linq;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Interactions;

/// <summary>
/// The on-canvas interactions for <see cref="HotspotRegion"/>s. These are pure view math and command builders so they can be tested without a UI, they sit beside the Drag & Drop ones because editing an interaction is the same kind of work.
/// </summary>
public static class HotspotAreaEdit
{
    public const double BlankHeight = 260d;

    public const string MoveDescription         = "Move Hotspot";
    public const string ResizeDescription       = "Size Hotspot";
    public const string AddDescription          = "Add hotspot";
    public const string DeleteDescription       = "Delete hotspot";

    /// <summary>What a pointer landed on: the region's index, and whether it was its corner handle.</summary>
    public readonly record struct Hit(int Index, bool Grip);

    /// <summary>
    /// The picture is the background. It anchors the column, so it is the only thing here that grows the question rather than fitting in it.
    /// </summary>
    public static DragDropAreaEdit.Box Picture(double objectWidth, double promptHeight, double pictureWidth, double pictureHeight)
    {
        // Leaves a 16-unit margin on each side; the floor of 1 keeps a very narrow object from
        // giving a zero or negative width.
        double innerWidth = Math.Max(1d, objectWidth - 32d);
        // The picture sits under the prompt with a 12-unit gap, and directly at the top margin
        // when there is no prompt.
        double y = 16d + (promptHeight > 0 ? promptHeight + 12d : 0d);

        // No real picture yet. Draw a blank area of fixed height in its place.
        if (pictureWidth <= 0 || pictureHeight <= 0)
            return new DragDropAreaEdit.Box(16d, y, innerWidth, BlankHeight);

        // Never scaled up beyond its own pixels.
        double width = Math.Min(pictureWidth, innerWidth);
        // The height follows the picture's aspect ratio, so a 1000x500 picture in a 400-wide
        // column is drawn 400x200.
        return new DragDropAreaEdit.Box(16d, y, width, width * pictureHeight / pictureWidth);
    }

    public static DragDropAreaEdit.Box BoxOf(HotspotRegion r) => new(r.X, r.Y, r.Width, r.Height);

    // ---- Hit testing ---------------------------------------------------------------

    /// <summary>The topmost region wins; its corner handle is reported as a grip.</summary>
    public static Hit? HitTest(QuestionSpec s, double fx, double fy, double gripX, double gripY)
    {
        // Walks from the end because later regions draw on top, so the first hit found is the
        // visible one.
        for (int i = s.Regions.Count - 1; i >= 0; i--)
        {
            HotspotRegion r = s.Regions[i];

            // The grip is the bottom-right corner, and it is tested before the body so a handle
            // just outside the region still counts.
            bool onGrip = Math.Abs(fx - (r.X + r.Width))  <= gripX
                       && Math.Abs(fy - (r.Y + r.Height)) <= gripY;
            if (onGrip || r.Contains(fx, fy))
                return new Hit(i, onGrip);
        }

        return null;
    }

    /// <summary>
    /// Rounds to four places so stored shares stay short and a gesture that lands back on the same
    /// value compares equal.
    /// </summary>
    private static double R(double v) => Math.Round(v, 4);

    // ---- Commands ------------------------------------------------------------------

    public static PropertyBatchCommand? Move(HotspotRegion r, DragDropAreaEdit.Box start, double dx, double dy)
    {
        // Regions are stored as shares of the picture (0 to 1), so the left edge stays between 0
        // and 1 minus the width; Max(0, …) stops an oversized region from giving an inverted
        // range.
        double x = R(Math.Clamp(start.X + dx, 0, Math.Max(0, 1d - start.Width)));
        double y = R(Math.Clamp(start.Y + dy, 0, Math.Max(0, 1d - start.Height)));
        // A drag that ends where it began yields no command, so nothing empty lands on the undo
        // stack.
        if (x == r.X && y == r.Y) return null;

        return new(MoveDescription,
        [
            ShapeCommands.PlainWrite(r, nameof(HotspotRegion.X), x),
            ShapeCommands.PlainWrite(r, nameof(HotspotRegion.Y), y),
        ]);
    }

    public static PropertyBatchCommand? Resize(HotspotRegion r, DragDropAreaEdit.Box start, double dx, double dy, double minX, double minY)
    {
        // The size stays at least the minimum and never runs past the picture's right or bottom
        // edge; the minimum wins when the region already starts too close to that edge.
        double w = R(Math.Clamp(start.Width  + dx, minX, Math.Max(minX, 1d - start.X)));
        double h = R(Math.Clamp(start.Height + dy, minY, Math.Max(minY, 1d - start.Y)));
        if (w == r.Width && h == r.Height) return null;

        return new(ResizeDescription,
        [
            ShapeCommands.PlainWrite(r, nameof(HotspotRegion.Width),  w),
            ShapeCommands.PlainWrite(r, nameof(HotspotRegion.Height), h),
        ]);
    }

    /// <summary>
    /// Contours a photographed object, one polygon per region. The vertices arrive as shares of the picture; they are clamped, scaled to the picture's pixels for the outline, and the outline's box is divided back by the picture to become the region's placement.
    /// </summary>
    public static IModelCommand? AddFreeform(QuestionSpec s, IReadOnlyList<(double X, double Y)> points,
                                             double pictureWidth, double pictureHeight, double minX, double minY)
    {
        // Without a picture there is nothing to outline on.
        if (pictureWidth <= 0 || pictureHeight <= 0) return null;

        // Pixel coordinates keep the outline's shape true to the picture's aspect; the box is
        // divided back into shares below.
        var points01 = points
            .Select(p => (
                Math.Clamp(p.X, 0, 1) * pictureWidth,
                Math.Clamp(p.Y, 0, 1) * pictureHeight))
            .ToList();

        (double X, double Y, double W, double H, IReadOnlyList<HotspotPoint> Polygon)? hull = HotspotPolygon.FromSlidePoints(points01, 1.5);
        // No outline can be built from these points, for example when there are too few of them.
        if (hull is not ({ } hx, { } hy, { } hw, { } hh, var polygon)) return null;

        double width = hw / pictureWidth;
        double height = hh / pictureHeight;

        // An outline too small to mean anything adds nothing.
        if (width < minX || height < minY) return null;

        var r = new HotspotRegion
        {
            Label     = $"Hotspot {s.Regions.Count + 1}",
            IsCorrect = !s.Regions.Any(g => g.IsCorrect),

            X      = R(hx / pictureWidth),
            Y      = R(hy / pictureHeight),
            Width  = R(width),
            Height = R(height),

            Polygon = polygon,
        };

        return new InsertItemCommand<HotspotRegion>(s.Regions, r, -1, AddDescription);
    }

    public static IModelCommand? Remove(QuestionSpec s, HotspotRegion r)
    {
        // A region that is no longer in the list has nothing to remove.
        if (!s.Regions.Contains(r)) return null;

        var steps = new List<IModelCommand>
        {
            new RemoveItemCommand<HotspotRegion>(s.Regions, r, DeleteDescription),
        };

        if (!r.IsCorrect)
            return new CompositeCommand(DeleteDescription, steps);

        // Deleting the only correct region hands correctness to the first remaining region, so the
        // question keeps a right answer; both steps undo together.
        HotspotRegion? next = s.Regions.FirstOrDefault(o => !ReferenceEquals(o, r));
        if (next != null && !s.Regions.Any(o => !ReferenceEquals(o, r) && o.IsCorrect))
            steps.Add(new PropertyBatchCommand(DeleteDescription,
            [
                ShapeCommands.PlainWrite(next, nameof(HotspotRegion.IsCorrect), true),
            ]));

        return new CompositeCommand(DeleteDescription, steps);
    }
    // Add — the command to place a new region from a drag released on the canvas.
    // Returns null if the drag was too small to mean anything (a mis-click would
    // otherwise leave a zero-sized region on the picture).
    public static IModelCommand? Add(QuestionSpec s, (double X, double Y) a, (double X, double Y) b,
                                     HotspotShape shape, double minX, double minY)
    {
        // Drags may run past the picture, so both corners are pulled back to the 0 to 1 range.
        double C(double v) => Math.Clamp(v, 0, 1);

        // Sorting the corners lets a drag go in any direction.
        double x = C(Math.Min(a.X, b.X)), right = C(Math.Max(a.X, b.X));
        double y = C(Math.Min(a.Y, b.Y)), bottom = C(Math.Max(a.Y, b.Y));

        if (right - x < minX || bottom - y < minY) return null;

        var r = new HotspotRegion
        {
            Label = $"Hotspot {s.Regions.Count + 1}",
            Shape = shape,
            // The first one placed is the right one until someone says otherwise.
            IsCorrect = !s.Regions.Any(o => o.IsCorrect),
            X = R(x), Y = R(y), Width = R(right - x), Height = R(bottom - y),
        };
        return new InsertItemCommand<HotspotRegion>(s.Regions, r, -1, AddDescription);
    }
}
