using System.Linq;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Responsive;

/// <summary>
/// The layer-following-base-layer sizing feature.
///
/// <para>It applies only to responsive slides, and only to a layer that is
/// neither the base layer nor a dialog; a dialog is sized to its content.</para>
///
/// <para>A layer root follows the base layer at a breakpoint when its resolved
/// height mode is <see cref="SizeMode.Hug"/> and it has no aspect ratio. The
/// Match Base Layer command sets this at Desktop and clears the height-related
/// overrides at Tablet and Mobile.</para>
/// </summary>
public static class LayerHeight
{
    /// <summary>Whether the feature applies: a responsive slide's layer that is
    /// neither the base layer nor a dialog.</summary>
    public static bool Applies(Slide slide, Layer layer)
        => slide.Mode == SlideLayoutMode.Responsive && !layer.IsBase && layer.Presentation != LayerPresentation.Dialog;

    /// <summary>The feature's own resolution rule: the root hugs its content
    /// and has no aspect ratio. Tested on the <i>resolved</i> height mode, so a
    /// child breakpoint that merely inherits the desktop
    /// <see cref="SizeMode.Hug"/> counts the same as one that spells it out.</summary>
    public static bool IsAutomatic(ResolvedProps rootProps)
        => rootProps.HeightMode == SizeMode.Hug && rootProps.AspectRatio <= 0;

    /// <summary>Whether the root of an applicable layer follows the base at
    /// this breakpoint.</summary>
    public static bool FollowsBase(Slide slide, Layer layer, Breakpoint breakpoint)
        => Applies(slide, layer)
        && layer.ResponsiveRoot is { } root
        && IsAutomatic(PropertyCascade.Resolve(root, breakpoint));

    /// <summary>Whether the layer follows the base on every breakpoint.</summary>
    public static bool FollowsBaseEverywhere(Slide slide, Layer layer)
        => PropertyCascade.Breakpoints.All(bp => FollowsBase(slide, layer, bp));

    /// <summary>The diagnostic's text describing how the layer's height is
    /// determined.</summary>
    public static string Describe(Slide slide, Layer layer)
    {
        // Base layers and non-responsive slides have no follow rule to describe, so the diagnostic
        // is empty.
        if (slide.Mode != SlideLayoutMode.Responsive || layer.IsBase) return "";
        if (layer.Presentation == LayerPresentation.Dialog)
            return "Dialog: sized to its content, centred on the slide";
        // A layer without a responsive root has no height to resolve and gets no text.
        if (layer.ResponsiveRoot is not { } root) return "";

        // One clause per breakpoint, grouped — "Desktop: matches the base layer
        // (automatic); Mobile: own height (the viewport)".
        string What(Breakpoint bp)
        {
            var props = PropertyCascade.Resolve(root, bp);
            if (IsAutomatic(props)) return "matches the base layer (automatic)";
            // A Hug height with a positive aspect ratio is not automatic, since the height is
            // derived from the width; the ratio prints with up to two decimals in invariant
            // culture, e.g. 1.777 becomes "1.78".
            if (props.AspectRatio > 0 && props.HeightMode == SizeMode.Hug)
                return "own height (aspect ratio " + props.AspectRatio.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + ")";
            return props.HeightMode switch
            {
                SizeMode.Fixed => $"own height ({props.Height:0} px)",
                SizeMode.Fill => "own height (the viewport)",
                SizeMode.Percent => $"own height ({props.Height:0}% of the viewport)",
                _ => "own height",
            };
        }

        // Each breakpoint is resolved once, in the cascade's breakpoint order, so the joined text
        // lists breakpoints in that same order.
        var parts = PropertyCascade.Breakpoints.Select(bp => (bp, what: What(bp))).ToList();
        // When every breakpoint gives the same clause, the text collapses to that one clause with
        // its first letter capitalised, e.g. "Matches the base layer (automatic)".
        return parts.All(x => x.what == parts[0].what)
            ? char.ToUpperInvariant(parts[0].what[0]) + parts[0].what[1..]
            : string.Join("; ", parts.Select(x => $"{x.bp}: {x.what}"));
    }

    /// <summary>The Match Base Layer command: one
    /// <see cref="PropertyBatchCommand"/> setting the designation at Desktop and
    /// clearing the now-redundant per-breakpoint height values at Tablet and
    /// Mobile, so the switch moves as one undo step. <c>null</c> when the layer
    /// already follows the base everywhere.</summary>
    public static IModelCommand? MatchBase(Slide slide, Layer layer)
    {
        if (!Applies(slide, layer) || layer.ResponsiveRoot is not { } root) return null;
        // Returning null when nothing would change keeps a no-op entry out of the undo history.
        if (FollowsBaseEverywhere(slide, layer)) return null;

        // HeightMode and AspectRatio travel as a pair: leaving the aspect
        // override behind would re-derive the height from it.
        var writes = new List<PropertyWrite>
        {
            EditorCommands.Write(root, "HeightMode", SizeMode.Hug, Breakpoint.Desktop),
            EditorCommands.Write(root, "AspectRatio", 0d, Breakpoint.Desktop),
        };
        // Desktop is left out here because its values were just written above; clearing at Tablet
        // and Mobile lets them inherit the Desktop Hug.
        foreach (var bp in new[] { Breakpoint.Tablet, Breakpoint.Mobile })
        {
            // Height is cleared along with the mode, so a stale fixed or percent height cannot
            // come back if a later override reselects that mode.
            foreach (var name in new[] { "HeightMode", "Height", "AspectRatio" })
            {
                // Only the height-related rows are touched: the root's other
                // overrides stay exactly where the author put them.
                if (PropertyCascade.IsOverridden(root, bp, name))
                    writes.Add(EditorCommands.Write(root, name, null, bp));
            }
        }
        // All writes go into one batch, so a single undo restores every cleared override and the
        // Desktop values together.
        return new PropertyBatchCommand("Match Base Layer Height", writes);
    }
}
