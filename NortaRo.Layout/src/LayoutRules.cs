using NortaRo.Core.Model;
using NortaRo.Core.Responsive;

namespace NortaRo.Layout;

/// <summary>
/// Pure layout helpers, exposed for the engine and directly testable.
/// </summary>
public static class LayoutRules
{
    /// <summary>
    /// Whether an object's intrinsic size may be measured by a content measurer. This covers quiz
    /// questions, multiline text entries, and text-bearing objects that are not containers.
    /// </summary>
    public static bool IsContentSized(SlideObject obj)
        => obj is QuizQuestionObject or TextEntryObject { Multiline: true }
           || (obj.SupportsText && obj.Text is not null && obj is not ContainerObject);

    /// <summary>The border (stroke) width that actually paints, or 0 when there's no stroke.</summary>
    public static double Border(ResolvedProps p)
        => p.Stroke is null || string.Equals(p.Stroke, "transparent", StringComparison.OrdinalIgnoreCase)
            ? 0
            : p.StrokeWidth;

    /// <summary>
    /// The inset the content edge sits inside a container's border box: its padding plus its border.
    /// </summary>
    public static Insets ContentInset(ResolvedProps p)
    {
        // Both padding and stroke push the content edge inward. For example, padding 12 with a 2
        // px stroke gives an inset of 14 on that side.
        var b = Border(p);
        return new Insets(p.Padding.Left + b, p.Padding.Top + b, p.Padding.Right + b, p.Padding.Bottom + b);
    }

    /// <summary>The cross-axis alignment governing an item, after its per-child override.</summary>
    public static AlignItems CrossAlign(ResolvedProps item, ResolvedProps parent)
    {
        // A child's Stretch maps to Start here because the stretch itself is decided in Stretches.
        // Alignment only positions the item.
        var align = item.AlignSelf switch
        {
            AlignSelf.Start => AlignItems.Start,
            AlignSelf.Center => AlignItems.Center,
            AlignSelf.End => AlignItems.End,
            AlignSelf.Stretch => AlignItems.Start,
            _ => parent.AlignItems,
        };
        // A parent's Stretch also falls back to Start for the same reason.
        return align is AlignItems.Stretch ? AlignItems.Start : align;
    }

    /// <summary>
    /// Whether an item stretches across the cross axis: when it fills on that axis, or when it asks
    /// for stretch explicitly.
    /// </summary>
    public static bool Stretches(ResolvedProps item, ResolvedProps parent)
    {
        // Stretch is an explicit request: it overrides a child that hugs its content on the cross
        // axis, except an aspect-ratio item (stretching would destroy its ratio).
        var crossMode = parent.Direction is LayoutDirection.Row ? item.HeightMode : item.WidthMode;
        // An aspect-ratio item (AspectRatio above 0) is never stretched by request, but a Fill
        // mode still stretches it.
        return crossMode is SizeMode.Fill
            || (item.AlignSelf is AlignSelf.Stretch && crossMode is SizeMode.Hug && item.AspectRatio <= 0);
    }

    /// <summary>Whether a container lets its items skip to the next line.</summary>
    public static bool Wraps(ResolvedProps container) => container.WrapMode != WrapMode.NoWrap;

    /// <summary>
    /// The shrink weight of one resolved item along its container's main axis: how much it gives up when
    /// the row is over-committed. A fixed-size item weighs its width; a content-sized container weighs 1;
    /// any other item gives up exactly the shrinkable part of its preferred size.
    ///
    /// <para>Preferred and Min are the item's sizes along the wrap axis: width for a horizontal run,
    /// height for a vertical one.</para>
    /// </summary>
    public static double SqueezeWeight(SlideObject node, ResolvedProps item, double preferred, double min)
        => item.WidthMode switch
        {
            SizeMode.Hug => node is ContainerObject ? 1 : Math.Max(0, preferred - min),
            SizeMode.Fixed => item.Width,
            _ => Math.Max(0, preferred - min),
        };

    /// <summary>
    /// A max of 0 or less means there is no upper bound. The min wins over the max, and the result
    /// is never negative. For example, Clamp(50, 60, 40) returns 60.
    /// </summary>
    public static double Clamp(double v, double min, double max)
    {
        if (max > 0 && v > max) v = max;
        if (v < min) v = min;
        return Math.Max(0, v);
    }
}
