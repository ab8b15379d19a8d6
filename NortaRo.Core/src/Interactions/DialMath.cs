using System;

namespace NortaRo.Core.Interactions;

/// <summary>
/// Pure geometry for a radial dial — no widget, so it is testable.
///
/// Angles are compass degrees measured clockwise from straight up, the way WPF's `RotateTransform`
/// and a designer both read them: 0 at 12 o'clock, 90 at 3, −135 at 7-ish. The arc starts at
/// `StartAngle` and runs `Sweep` degrees clockwise from there.
/// </summary>
public static class DialMath
{
    /// <summary>Default geometry: a 270° gauge that opens at the lower left and closes at the lower right.</summary>
    public const double DefaultStartAngle = -135;
    public const double DefaultSweep = 270;
    /// <summary>The smallest sweep a dial is meant to use.</summary>
    public const double MinSweep = 30;
    /// <summary>Fraction of the range one PageUp/PageDown covers, when the step would be finer than that.</summary>
    public const double PageFraction = 0.1;

    /// <summary>Position of <paramref name="value"/> within [min, max] as 0..1.</summary>
    public static double Fraction(double value, double minimum, double maximum)
    {
        // A zero or inverted range has no position, so every value reads as 0 rather than dividing
        // by zero.
        var range = maximum - minimum;
        return range <= 0 ? 0 : Math.Clamp((value - minimum) / range, 0, 1);
    }

    /// <summary>The angle a value sits at.</summary>
    public static double AngleOf(double value, double minimum, double maximum, double startAngle, double sweep)
        => startAngle + Fraction(value, minimum, maximum) * sweep;

    /// <summary>Clamp to the range and snap to the nearest step measured from <paramref name="minimum"/>.</summary>
    public static double Snap(double value, double minimum, double maximum, double step)
    {
        var clamped = Math.Clamp(value, minimum, maximum);
        // No step, or a negative one, means continuous: the value is only clamped.
        if (step <= 0) return clamped;
        var snapped = minimum + Math.Round((clamped - minimum) / step, MidpointRounding.AwayFromZero) * step;
        // Rounding can carry past the top (e.g. 99 with step 10 measured over 0..99) — clamp back off it.
        if (snapped > maximum) snapped -= step;
        // Rounding to ten places leaves the stored value matching what the step grid shows.
        snapped = Math.Round(snapped, 10); // float noise: 0.30000000000000004
        return Math.Clamp(snapped, minimum, maximum);
    }

    /// <summary>
    /// The value a pointer at <paramref name="angle"/> (compass degrees, via <see cref="PointerAngle"/>) selects.
    /// Angles inside the dead zone past the end of the sweep resolve to the nearer extremity: grabbing past
    /// either end sends the needle there rather than hunting around the dead zone.
    /// </summary>
    public static double ValueFromAngle(double angle, double minimum, double maximum, double step,
                                         double startAngle, double sweep)
    {
        // Both angles are compass degrees, so folding the difference into 0..360 measures
        // clockwise from the start. With start −135 and a pointer at 315, the delta is 90.
        var delta = Mod360(angle - startAngle);
        double fraction;
        if (delta <= sweep)
        {
            fraction = sweep <= 0 ? 0 : delta / sweep;
        }
        else
        {
            // Dead zone: pick whichever end sits closer going around.
            fraction = (delta - sweep) < (360 - sweep) / 2 ? 1 : 0;
        }
        // The fraction becomes a value that is then snapped, so a drag lands on the same grid as
        // the keyboard.
        return Snap(minimum + fraction * (maximum - minimum), minimum, maximum, step);
    }

    /// <summary>
    /// Compass angle of a pointer at (dx, dy) measured from the dial's centre, in screen pixels (y down).
    /// 0 is straight up; 90 is 3 o'clock. Independent of the sweep geometry — the caller asks
    /// <see cref="ValueFromAngle"/> which part of it can be a value.
    /// </summary>
    public static double PointerAngle(double dx, double dy)
        => Mod360(Math.Atan2(dx, -dy) * 180 / Math.PI);

    /// <summary>Arrow-key/wheel nudge: one step — or 1% of the range when there is no step — snapped.</summary>
    public static double Nudge(double value, double minimum, double maximum, double step, double steps)
    {
        // With no step, each nudge is 1% of the range. Over 0..50 that is 0.5 per press.
        var increment = step > 0 ? step : (maximum - minimum) / 100;
        return Snap(value + increment * steps, minimum, maximum, step);
    }

    /// <summary>PageUp/PageDown: <see cref="PageFraction"/> of the range, at least one step, snapped.</summary>
    public static double PageStep(double minimum, double maximum, double step)
    {
        var range = maximum - minimum;
        // The page size is rounded to whole steps but is never less than one step. A range of
        // 0..100 with step 3 gives round(10/3)·3 = 9, and step 25 gives 25.
        return step <= 0 ? range * PageFraction : Math.Max(step, Math.Round(range * PageFraction / step, MidpointRounding.AwayFromZero) * step);
    }

    /// <summary>
    /// C#'s % keeps the sign of the dividend, so a negative result is shifted up to land in [0,
    /// 360).
    /// </summary>
    public static double Mod360(double angle)
    {
        var m = angle % 360;
        return m < 0 ? m + 360 : m;
    }
}
