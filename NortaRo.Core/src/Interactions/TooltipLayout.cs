using NortaRo.Core.Model;

namespace NortaRo.Core.Interactions;

/// <summary>Where a hover/focus tip pops, in the same coordinates as its target and bounds.</summary>
public readonly record struct TipPosition(double X, double Y, TooltipPlacement Side);

/// <summary>Places the tip clear of its target and inside the slide. Pure, so the placement rule
/// lives in one place rather than in the view.</summary>
public static class TooltipLayout
{
    /// <summary>
    /// Space between the target's edge and the tip, in the same units as the rectangles.
    /// </summary>
    public const double Gap = 8;

    private static readonly TooltipPlacement[] s_autoOrder =
    {
        TooltipPlacement.Top, TooltipPlacement.Bottom, TooltipPlacement.Right, TooltipPlacement.Left,
    };

    public static TipPosition Compute(NortaRo.Core.Interactions.TipRect target, double tipWidth, double tipHeight, NortaRo.Core.Interactions.TipRect bounds, TooltipPlacement preferred)
    {
        // Auto starts from Top, so an Auto tip is tried in exactly the order Top, Bottom, Right,
        // Left.
        var first = preferred == TooltipPlacement.Auto ? TooltipPlacement.Top : preferred;
        // The opposite side comes second so a tip that does not fit keeps to the same axis before
        // turning sideways.
        var candidates = new List<TooltipPlacement> { first, Opposite(first) };
        candidates.AddRange(s_autoOrder.Where(s => !candidates.Contains(s)));

        foreach (var side in candidates)
        {
            var (x, y) = Anchor(target, tipWidth, tipHeight, side);
            // A side is taken only if the whole tip lies inside the bounds; touching an edge still
            // counts as fitting.
            if (x < bounds.X || y < bounds.Y || x + tipWidth > bounds.Right || y + tipHeight > bounds.Bottom) continue;
            return new TipPosition(x, y, side);
        }

        // No side fits, so keep the authored side and slide the tip back in. A tooltip past the
        // page edge is worse than one leaning against its target: you cannot read what is cut off.
        var (ax, ay) = Anchor(target, tipWidth, tipHeight, first);
        return new TipPosition(
            ClampAxis(ax, tipWidth, bounds.X, bounds.Right),
            ClampAxis(ay, tipHeight, bounds.Y, bounds.Bottom),
            first);
    }

    private static (double X, double Y) Anchor(NortaRo.Core.Interactions.TipRect t, double w, double h, TooltipPlacement side)
    {
        return side switch
        {
            TooltipPlacement.Bottom => (t.X + (t.Width - w) / 2, t.Bottom + Gap),
            TooltipPlacement.Left   => (t.X - w - Gap, t.Y + (t.Height - h) / 2),
            TooltipPlacement.Right  => (t.Right + Gap, t.Y + (t.Height - h) / 2),
            _                       => (t.X + (t.Width - w) / 2, t.Y - h - Gap),
        };
    }

    /// <summary>
    /// Right and any other value map to Left; Auto never reaches here because it was replaced by
    /// Top.
    /// </summary>
    private static TooltipPlacement Opposite(TooltipPlacement s) => s switch
    {
        TooltipPlacement.Top => TooltipPlacement.Bottom,
        TooltipPlacement.Bottom => TooltipPlacement.Top,
        TooltipPlacement.Left => TooltipPlacement.Right,
        _ => TooltipPlacement.Left,
    };

    /// <summary>
    /// Min is applied last, so a tip larger than the bounds pins to the low edge rather than the
    /// high one.
    /// </summary>
    private static double ClampAxis(double pos, double size, double min, double max)
        => Math.Max(min, Math.Min(pos, max - size));
}
