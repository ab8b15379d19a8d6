using System.Windows; using System.Windows.Automation; using System.Windows.Controls; using System.Windows.Controls.Primitives; using System.Windows.Input; using System.Windows.Media;
namespace NortaRo.App.Docking;

/// <summary>Pane resize splitter between two vertically stacked panes.</summary>
public sealed class PaneBridgeSplitter : Thumb
{
    /// <summary>Splits a dragged stack boundary between two stacks by moving delta between the upper and
    /// lower stack extents while preserving their combined size and each stack's minimum where
    /// feasible.</summary>
    public static (double Upper, double Lower) Split(double upper, double lower, double delta,
        double minUpper, double minLower)
    {
        // A non-finite delta is treated as no movement.
        if (!double.IsFinite(delta)) delta = 0;
        var combined = upper + lower;
        // With no combined extent there is nothing to share, so the inputs are returned unchanged.
        if (combined <= 0) return (upper, lower);
        // When the minimums cannot both fit, the upper minimum is capped at the combined size and
        // the lower minimum gives way first. For example, upper 100, lower 200, delta 250 and
        // minLower 50 give (250, 50).
        var minSum = Math.Min(minUpper, combined);
        var maxUpper = Math.Max(minSum, combined - minLower);
        var newUpper = Math.Clamp(upper + delta, minSum, maxUpper);
        return (newUpper, combined - newUpper);
    }
}
