using NortaRo.Core.Model;
using NortaRo.Core.Theming;

namespace NortaRo.Core.Responsive;

/// <summary>The layered cascade behind <see cref="ResolvedProps"/>.
/// Unlike the base-then-breakpoint walk in <see cref="PropertyCascade.Resolve"/>,
/// this one knows that a value can come from the slide's layout or the master it
/// references, and that a shape style and the document theme also contribute.
/// Every reader agrees on the same winner.</summary>
public static class LayeredCascade
{
    // Only a placeholder skin (Idx) or a format-backed built-in (ShapeStyleId)
    // records which of its shape's own properties are deliberately set; a free
    // shape has no inheritance source to disagree with.
    private static bool Tracked(SlideObject o) => o.PlaceholderIdx.HasValue || o.ShapeStyleId is not null;

    // Tracked shapes inherit any property they did not mark as overridden;
    // an untracked shape's own values always count as set.
    private static bool LocallySet(SlideObject o, string prop)
        => Tracked(o) ? o.OverriddenProps?.Contains(prop) == true : true;

    private static bool IsNormal(string? state) => state is null || string.Equals(state, "Normal", StringComparison.OrdinalIgnoreCase);

    /// <summary>What <paramref name="p"/> resolves to on one node: its state
    /// overlay, then its own breakpoint override, then its stored base (only if
    /// it is set on that node). <paramref name="baseCounts"/> decides whether
    /// the stored base is a valid source on a linked node.</summary>
    private static (object Value, ValueSource Source)? FromNode(
        SlideObject node, bool baseCounts, OverridableProperty p, Breakpoint bp, string? state,
        ValueLevel level, int prec)
    {
        // A null or case-insensitive "Normal" state skips the state lookup entirely, so only a
        // named interaction state can win before breakpoint overrides.
        if (!IsNormal(state)) // the interaction state layers over everything else
        {
            var stateProps = node.FindState(state)?.Props;
            var stateValue = stateProps is null ? null : p.GetOverride(stateProps);
            // A state value on the slide itself is reported at precedence 1 instead of 4, ranking
            // it above every other slide-level source; on layout or master skins the passed
            // precedence is kept.
            if (stateValue is not null) return (stateValue, new ValueSource(level, prec == 4 ? 1 : prec, null, state));
        }
        // Walks from the requested breakpoint down towards Desktop, excluding Desktop itself, so
        // the nearest override at or above the next wider breakpoint wins; at Desktop the loop
        // does not run and only the stored base can answer.
        for (var b = bp; b > Breakpoint.Desktop; b--)
        {
            var raw = p.GetOverride(node.Overrides.For(b));
            // A slide-level breakpoint override reports precedence 3, between a slide state value
            // (1) and the slide's base (4).
            if (raw is not null) return (raw, new ValueSource(level, prec == 4 ? 3 : prec, b));
        }
        // Returning null rather than the base lets the caller fall through to the layout, master,
        // style and theme rungs.
        return baseCounts ? (p.GetBase(node), new ValueSource(level, prec, null)) : ((object, ValueSource)?)null;
    }

    private static (object Value, ValueSource Source) Find(
        CascadeContext ctx, SlideObject obj, OverridableProperty p, Breakpoint bp, string? state)
    {
        // 1. The slide's own value.
        if (FromNode(obj, LocallySet(obj, p.Name), p, bp, state, ValueLevel.Slide, 4) is { } own) return own;

        // Both skins are looked up by placeholder index, which may be null for a free shape.
        var layoutSkin = ctx.LayoutSource(obj.PlaceholderIdx);
        var masterSkin = ctx.MasterSource(obj.PlaceholderIdx);

        // 2./3. The layout skin's deliberate value, then the master skin's — both
        // outrank the shape style and the document theme.
        if (layoutSkin is not null)
        {
            // With no master behind it, the layout skin's base always counts; with a master, only
            // a property the layout marked overridden counts, so unmarked values fall through to
            // the master.
            var layoutValue = FromNode(layoutSkin, masterSkin is null || (layoutSkin.OverriddenProps?.Contains(p.Name) ?? false),
                p, bp, state, ValueLevel.Layout, 5);
            if (layoutValue is not null) return layoutValue.Value;
        }
        // The master skin's base always counts, so once a master exists the style and theme rungs
        // are only reached when neither skin yields a value.
        if (masterSkin is not null
            && FromNode(masterSkin, true, p, bp, state, ValueLevel.Master, 5) is { } masterValue) return masterValue;

        // 4. The shape style's resolved value.
        var styleId = obj.ShapeStyleId ?? layoutSkin?.ShapeStyleId ?? masterSkin?.ShapeStyleId;
        // The style id falls back from the shape to the layout skin to the master skin, so a
        // placeholder can pick up its skin's shape style.
        if (ctx.Theme is { } theme && theme.Formats.FindStyle(styleId) is { } style)
        {
            var resolved = theme.Formats.Resolve(style);
            // Only these four properties are supplied by a shape style; any other name skips
            // straight to the theme defaults.
            object? styleValue = p.Name switch
            {
                "Fill" => resolved.Fill,
                "Stroke" => resolved.Stroke,
                "StrokeWidth" => resolved.Stroke is not null ? resolved.StrokeWidth : null,
                "CornerRadius" => resolved.CornerRadius,
                _ => null,
            };
            if (styleValue is not null) return (styleValue, new ValueSource(ValueLevel.Style, 6));
        }

        // 5.-7. The document theme's per-kind, then wildcard, defaults.
        if (ctx.Theme is { } documentTheme)
        {
            // The shape's own kind is tried before the "*" wildcard, so a kind-specific default
            // outranks the general one.
            foreach (var kind in new[] { obj.Kind, "*" })
            {
                if (documentTheme.Defaults.TryGetValue(kind, out var defaults)
                    && p.GetOverride(defaults) is { } defaultValue)
                    return (defaultValue, new ValueSource(ValueLevel.Theme, 7));
            }
        }

        // 8./9. The shape's own (placeholder-tracked) store, else the usage default.
        return (p.GetBase(obj), new ValueSource(Tracked(obj) ? ValueLevel.Layout : ValueLevel.Default,
            Tracked(obj) ? 8 : 4));
    }

    /// <summary>The effective individually-set values of <paramref name="obj"/>
    /// at one breakpoint and interaction state — the same bag
    /// <see cref="PropertyCascade.Resolve"/> returns, with the layered fallback.</summary>
    public static ResolvedProps Resolve(
        CascadeContext ctx, SlideObject obj, Breakpoint bp = Breakpoint.Desktop, string? state = null)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        ArgumentNullException.ThrowIfNull(obj);
        var set = new PropOverrides();
        var fill = obj.Fill;
        var stroke = obj.Stroke;
        foreach (var p in OverridableProperties.All)
        {
            if (!p.AppliesTo(obj)) continue;
            var (value, _) = Find(ctx, obj, p, bp, state);
            // The two colour shorthands are the node's own Fill/Stroke fields,
            // not override entries.
            if (p.Name == "Fill") fill = (string?)value;
            else if (p.Name == "Stroke") stroke = (string?)value;
            else p.SetOverride(set, value);
        }
        // Fill and Stroke are written last with a with-expression so the cascade result replaces
        // whatever the base and override bag carried.
        return ResolvedProps.FromBase(obj).Apply(set) with { Fill = fill, Stroke = stroke, Breakpoint = bp };
    }

    /// <summary>The effective value and winning rung of one property.</summary>
    public static (object Value, ValueSource Source) EffectiveValue(
        CascadeContext ctx, SlideObject obj, string propertyName,
        Breakpoint bp = Breakpoint.Desktop, string? state = null)
        => Find(ctx, obj, OverridableProperties.Get(propertyName), bp, state);

    /// <summary>The provenance of one property.</summary>
    public static ValueSource GetValueSource(
        CascadeContext ctx, SlideObject obj, Breakpoint bp, string? state, string propertyName)
        => Find(ctx, obj, OverridableProperties.Get(propertyName), bp, state).Source;

    /// <summary>The text style an object resolves to: its own, else its layout
    /// skin's, else its master skin's, else the built-in <c>"body"</c>.</summary>
    public static string ResolveTextStyleId(CascadeContext ctx, SlideObject obj)
        => obj.TextStyleId
           ?? ctx.LayoutSource(obj.PlaceholderIdx)?.TextStyleId
           ?? ctx.MasterSource(obj.PlaceholderIdx)?.TextStyleId
           ?? "body";

    /// <summary>The slide's display background: the slide's own, else the
    /// layout's, else the master's, else an empty theme-level reading — the
    /// renderer draws nothing.</summary>
    public static (string? Colour, string? AssetId, ValueLevel Source) ResolveBackground(CascadeContext ctx)
    {
        // A background counts as set when either the colour or the asset is present, so an asset
        // alone is enough to stop the walk at that level.
        if (ctx.Slide is { } slide && (slide.Background is not null || slide.BackgroundAssetId is not null))
            return (slide.Background, slide.BackgroundAssetId, ValueLevel.Slide);
        if (ctx.Layout is { } layout && (layout.Background is not null || layout.BackgroundAssetId is not null))
            return (layout.Background, layout.BackgroundAssetId, ValueLevel.Layout);
        if (ctx.Master is { } master && (master.Background is not null || master.BackgroundAssetId is not null))
            return (master.Background, master.BackgroundAssetId, ValueLevel.Master);
        return (null, null, ValueLevel.Theme);
    }

    /// <summary>Whether the decoration skin is on screen for this slide:
    /// the layout shows it and the slide has not hidden it.</summary>
    public static bool ShowsDecorations(CascadeContext ctx)
        => ctx.Layout is { } layout && !(ctx.Slide?.HideMasterGraphics ?? !layout.ShowMasterDecorations);
}
