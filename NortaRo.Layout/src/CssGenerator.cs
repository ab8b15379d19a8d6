using System.Globalization;
using System.Text;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;

namespace NortaRo.Layout;

/// <summary>
/// The deliverable's native stylesheet: every layout is real CSS flexbox (or grid), sized with
/// responsive units (<c>%</c>, <c>vw</c>, <c>dvh</c>, <c>cqi</c>) and adapting at the media
/// breakpoints. Each breakpoint below desktop only writes what differs from the one above it.
/// </summary>
public static class CssGenerator
{
    /// <summary>The class that carries an object's layout rules.</summary>
    public static string ClassName(string objectId) => "cf-o-" + objectId;

    /// <summary>The CSS custom property a theme colour is exported as.</summary>
    public static string ThemeVariable(string colorName) => "--cf-color-" + colorName.ToLowerInvariant();

    /// <summary>The container name an adaptive box is queried under.</summary>
    public static string ContainerName(string objectId) => "cfq-" + objectId;

    /// <summary>The whole project's stylesheet: every slide and bank slide laid out as a slide div,
    /// each object's rules followed by the <c>max-width</c> media and container rules of the
    /// smaller views. Returns CSS text.</summary>
    public static string GenerateCss(Project project, CssOptions? options = null)
    {
        // Overrides are flattened once, here, so nothing below reads an override again.
        project = LayoutFlattener.Flatten(project);
        // The theme's leading block goes in with the base rules; its tail is appended last.
        var (themeCss, themeTail) = (options?.IncludeBaseRules ?? true)
            ? ThemeCssGenerator.GenerateParts(project, options?.Theme, null)
            : (null, null);
        // A null theme tail concatenates as an empty string, so leaving out the base rules adds
        // nothing after the container blocks.
        return Generate(
            project.AllSlidesAndBankSlides().Where(s => s.Mode == SlideLayoutMode.Responsive),
            project.Responsive, project.Theme, options, themeCss)
            + themeTail;
    }

    /// <summary>Only the rules <paramref name="slide"/>'s own objects read — what <see cref="Validation.LayoutDiagnostics"/>'s
    /// static-layout check reads, so it may only ask about the slide it was handed.</summary>
    public static string GenerateSlideCss(Slide slide, ResponsiveSettings settings, Theme theme, CssOptions? options = null)
        => Generate([slide], settings, theme, options);

    private static string Generate(
        IEnumerable<Slide> slides, ResponsiveSettings settings, Theme theme, CssOptions? options, string? themeCss = null)
    {
        options ??= new CssOptions();
        var base_ = new StringBuilder();
        if (options.IncludeBaseRules) AppendBase(base_, theme, themeCss);
        var tablet = new StringBuilder(); // read 2: what the tablet band changes
        var mobile = new StringBuilder(); // read 3: what the mobile band changes from read 2
        // Each adaptive box's own version rules, keyed by the box's id — they are written out
        // after the slide's media rules, in the box's own @container blocks, so an object inside
        // an adaptive box follows the box's width rather than the viewport's.
        var boxes = new List<(string Class, StringBuilder Desktop, StringBuilder Tablet, StringBuilder Mobile)>();

        foreach (var slide in slides)
        {
            // The slide name goes inside a CSS comment, so it is sanitised before being written.
            base_.Append("/* slide: ").Append(Sanitize(slide.Name)).Append(" */\n");
            foreach (var layer in slide.AllLayers())
            {
                var root = layer.ResponsiveRoot;
                // A layer without a responsive root contributes no rules.
                if (root is null) continue;
                // The slide's height rule belongs to its own base layer only; LayerHeight decides
                // whether the root follows the base height, for the editor and for this.
                SlideHeightMode? heightMode = layer.IsBase ? slide.HeightMode : null;
                bool heightApplies = LayerHeight.Applies(slide, layer);
                foreach (var (node, parent, adaptiveAncestor) in Walk(root))
                {
                    // Only a layer root (parent is null) receives the slide height mode and the
                    // follows-base flag. Every nested node gets null and false.
                    var ctx = new Ctx(settings, adaptiveAncestor is not null,
                        parent is null ? heightMode : null,
                        parent is null && heightApplies);
                    var baseDecls = GetDeclarations(node, parent, Breakpoint.Desktop, ctx);
                    var d = GetDeclarations(node, parent, Breakpoint.Tablet, ctx);
                    var m = GetDeclarations(node, parent, Breakpoint.Mobile, ctx);
                    AppendRule(base_, node.Id, [.. baseDecls], "");
                    // Tablet is diffed against desktop and mobile against tablet. Each band relies
                    // on the one above it still applying through the cascade.
                    AppendRule(tablet, node.Id, Diff(baseDecls, d), "  ");
                    AppendRule(mobile, node.Id, Diff(d, m), "  ");
                    if (adaptiveAncestor is not null)
                    {
                        var entry = boxes.Find(e => e.Class == adaptiveAncestor);
                        // Find returns a default tuple with a null Class when no entry matches,
                        // which is how a box seen for the first time is detected.
                        if (entry.Class is null) { entry = (adaptiveAncestor, new StringBuilder(), new StringBuilder(), new StringBuilder()); boxes.Add(entry); }
                        // A box at desktop width gets the desktop values back in full, whatever
                        // band the viewport is in.
                        AppendRule(entry.Desktop, node.Id, Restore(baseDecls, d, m), "  ");
                        // These are the same diffs already written to the media blocks. The
                        // container copies only take over because they come later in the
                        // stylesheet.
                        AppendRule(entry.Tablet, node.Id, Diff(baseDecls, d), "  ");
                        AppendRule(entry.Mobile, node.Id, Diff(d, m), "  ");
                    }
                }
            }
        }

        // The comma makes a media query list, so a short landscape screen gets both bands' rules
        // whatever its width. Each bound sits 0.02px under the next band's minimum: a desktop
        // minimum of 1024 gives max-width 1023.98px, so a 1024px viewport stays on desktop rules
        // while fractional widths just below it do not fall between bands.
        var land = settings.ShortLandscapeAsMobile
            ? ", (orientation: landscape) and (max-height: " + Num(settings.ShortLandscapeMaxHeight - 0.02) + "px)"
            : "";
        // Tablet must be written before mobile. A phone-width viewport matches both max-width
        // queries, and mobile's rules are only the difference from tablet, so they must come later
        // in source order to win.
        if (tablet.Length > 0)
            base_.Append("@media (max-width: ").Append(Num(settings.DesktopMinWidth - 0.02)).Append("px)").Append(land)
                 .Append(" {\n").Append(tablet).Append("}\n");
        if (mobile.Length > 0)
            base_.Append("@media (max-width: ").Append(Num(settings.TabletMinWidth - 0.02)).Append("px)").Append(land)
                 .Append(" {\n").Append(mobile).Append("}\n");
        // Container blocks come after both media blocks. At equal specificity the later rule wins,
        // so inside an adaptive box the box's width overrides the viewport's band.
        foreach (var (adaptiveClass, boxDesktopSb, boxTabletSb, boxMobileSb) in boxes)
        {
            if (boxDesktopSb.Length > 0)
                base_.Append("@container ").Append(ContainerName(adaptiveClass))
                     .Append(" (min-width: ").Append(Num(settings.ContainerDesktopMinWidth)).Append("px) {\n")
                     .Append(boxDesktopSb).Append("}\n");
            if (boxTabletSb.Length > 0)
                base_.Append("@container ").Append(ContainerName(adaptiveClass))
                     .Append(" (max-width: ").Append(Num(settings.ContainerDesktopMinWidth - 0.02)).Append("px) {\n")
                     .Append(boxTabletSb).Append("}\n");
            if (boxMobileSb.Length > 0)
                base_.Append("@container ").Append(ContainerName(adaptiveClass))
                     .Append(" (max-width: ").Append(Num(settings.ContainerTabletMinWidth - 0.02)).Append("px) {\n")
                     .Append(boxMobileSb).Append("}\n");
        }

        return base_.ToString();
    }

    /// <summary>Each node with its parent and its nearest enclosing adaptive ancestor's id
    /// (null outside one).</summary>
    private static IEnumerable<(SlideObject Node, ContainerObject? Parent, string? AdaptiveAncestor)> Walk(
        SlideObject node, ContainerObject? parent = null, string? adaptive = null)
    {
        yield return (node, parent, adaptive);
        if (node is ContainerObject box)
        {
            // A nested adaptive box replaces the outer one, so a node's rules always go to its
            // nearest adaptive box.
            var next = box.Adaptive ? box.Id : adaptive;
            foreach (var child in box.Children)
                foreach (var item in Walk(child, box, next))
                    yield return item;
        }
    }

    private static void AppendBase(StringBuilder sb, Theme theme, string? themeCss)
    {
        // Generated theme CSS takes precedence; the legacy root block is used only when none was
        // passed in.
        sb.Append(themeCss ?? ThemeCssGenerator.LegacyRoot(theme));
        // --cf-fs here matches the value ResetValue restores, so a band that drops fluid type
        // returns to this default.
        sb.Append(".cf-node { box-sizing: border-box; position: relative; min-width: 0; min-height: 0; flex-shrink: 0; --cf-font-scale: 1; --cf-fs: calc(var(--cf-font-scale, 1) * var(--cf-user-text, 1) * 1px); }\n");
        sb.Append(".cf-root { width: 100%; }\n");
    }

    // ---------- media queries ----------

    private static void AppendRule(StringBuilder sb, string id, IReadOnlyList<KeyValuePair<string, string>> decls, string indent)
    {
        // An object with nothing to write produces no rule. When a whole band has nothing to
        // write, its builder stays empty and the media or container block is skipped.
        if (decls.Count == 0) return;
        sb.Append(indent).Append('.').Append(ClassName(id)).Append(" {");
        foreach (var (prop, value) in decls) sb.Append(' ').Append(prop).Append(": ").Append(value).Append(';');
        sb.Append(" }\n");
    }

    /// <summary>Declarations that differ from the previous breakpoint's; every property the
    /// previous breakpoint set and this one drops gets its reset value back, so it does not
    /// linger from the band above.</summary>
    private static List<KeyValuePair<string, string>> Diff(
        IReadOnlyDictionary<string, string> prev, IReadOnlyDictionary<string, string> cur)
    {
        var diff = new List<KeyValuePair<string, string>>();
        foreach (var (key, val) in cur)
        {
            // A key is written when it is new at this breakpoint or when its value changed. An
            // unchanged key is left to the band above.
            if (!prev.TryGetValue(key, out var was) || was != val) diff.Add(new(key, val));
        }
        // Keys dropped at this breakpoint are reset explicitly. A hidden node keeps only display:
        // none, so every other property it had above is reset here.
        foreach (var key in prev.Keys)
            if (!cur.ContainsKey(key)) diff.Add(new(key, ResetValue(key)));
        return diff;
    }

    /// <summary>Every declaration of <paramref name="target"/>, plus the reset value of each key
    /// the other breakpoints set that the target does not.</summary>
    private static List<KeyValuePair<string, string>> Restore(
        IReadOnlyDictionary<string, string> target, params IReadOnlyDictionary<string, string>[] others)
    {
        var list = target.ToList();
        foreach (var other in others)
            foreach (var key in other.Keys)
                if (!target.ContainsKey(key) && !list.Exists(kv => kv.Key == key)) list.Add(new(key, ResetValue(key)));
        return list;
    }

    /// <summary>
    /// The value a dropped declaration is written back to. A bare <c>auto</c> for <c>order</c>
    /// would be invalid, so each known key gets an explicit value; only an unrecognised key
    /// falls back to <c>initial</c>.
    /// </summary>
    private static string ResetValue(string key) => key switch
    {
        "flex-grow" => "0",
        "flex-basis" or "align-self" or "width" or "height" or "left" or "top" or "aspect-ratio" => "auto",
        "min-width" or "min-height" => "0",
        "max-width" or "max-height" or "transform" => "none",
        "margin" or "padding" or "gap" => "0",
        "background-color" => "transparent",
        "background-image" => "none",
        "border" => "none",
        "border-radius" => "0",
        "opacity" => "1",
        "--cf-font-scale" => "1",
        "--cf-fs" => "calc(var(--cf-font-scale, 1) * var(--cf-user-text, 1) * 1px)",
        "--cf-prio" or "order" => "0",
        "--cf-focus" => "50% 50%",
        "--cf-answer-cols" => "1",
        "flex-direction" => "row",
        "flex-wrap" => "nowrap",
        "justify-content" => "flex-start",
        "align-items" => "stretch",
        "align-content" => "normal",
        "grid-template-columns" => "none",
        "overflow-y" => "visible",
        "position" => "relative",
        "display" => "block",
        _ => "initial",
    };

    // ---------- declarations ----------

    /// <summary>One object's resolved CSS declarations at one breakpoint.</summary>
    public static IReadOnlyDictionary<string, string> GetDeclarations(SlideObject node, ContainerObject? parent, Breakpoint bp)
        => GetDeclarations(node, parent, bp, new Ctx(new ResponsiveSettings()));

    /// <inheritdoc cref="GetDeclarations(SlideObject, ContainerObject?, Breakpoint)"/>
    public static IReadOnlyDictionary<string, string> GetDeclarations(
        SlideObject node, ContainerObject? parent, Breakpoint bp, ResponsiveSettings settings, bool insideAdaptiveBox = false)
        => GetDeclarations(node, parent, bp, new Ctx(settings, insideAdaptiveBox));

    private static IReadOnlyDictionary<string, string> GetDeclarations(SlideObject node, ContainerObject? parent, Breakpoint bp, Ctx ctx)
    {
        var p = PropertyCascade.Resolve(node, bp, null);
        var d = new Dictionary<string, string>();
        // A hidden object returns display: none and nothing else. No sizing, colour or order is
        // computed for it.
        if (p.Hidden)
        {
            d["display"] = "none";
            return d;
        }

        var isContainer = node is ContainerObject;
        var grid = isContainer &&
            p.Mode == ContainerMode.Flow && p.WrapMode == WrapMode.Balanced && p.Direction == LayoutDirection.Row;
        d["display"] = grid ? "grid"
            : isContainer && p.Mode == ContainerMode.Flow ? "flex"
            : "block";

        // The parent's own resolution decides how this item is laid out.
        ResolvedProps? parentP = null;
        if (parent is null)
        {
            Root(d, node, p);
        }
        else
        {
            parentP = PropertyCascade.Resolve(parent, bp, null);
            if (parentP.Mode == ContainerMode.Static) StaticItem(d, node, p);
            else if (parentP.Direction == LayoutDirection.Row) RowItem(d, node, p, parentP);
            else ColumnItem(d, node, p, parentP);
        }

        MinMax(d, p);
        // Only under a squeezing row parent.
        if (parentP is not null && parentP.Mode == ContainerMode.Flow &&
            parentP.Direction == LayoutDirection.Row && parentP.WrapMode == WrapMode.Squeeze)
            SqueezeItem(d, node, p);

        // A root never gets a margin, so it stays flush with the slide at width 100%.
        if (p.Margin != Insets.Zero && parent is not null) d["margin"] = p.Margin.ToCss();

        // The order is written only where the parent's reading order diverges from its
        // document order.
        if (parent is not null && parentP?.Mode == ContainerMode.Flow &&
            ReadingOrder.Diverges(parent, bp)) d["order"] = (ReadingOrder.Sorted(parent, bp).ToList().IndexOf(node) + 1)
                .ToString(CultureInfo.InvariantCulture);

        // The layer's root alone carries the slide's height rule.
        if (parent is null && ctx.RootHeightMode is { } heightMode)
        {
            RootHeight(d, p, heightMode);
        }

        // This overwrites any min-height written by MinMax or by RootHeight. Example: MinHeight
        // 400 gives max(400px, 100%), so the root is never shorter than either value.
        if (parent is null && ctx.FollowsBase && LayerHeight.IsAutomatic(p))
        {
            // An automatic height fills at least the slide, and grows with its content.
            d["min-height"] = p.MinHeight > 0 ? "max(" + Px(p.MinHeight) + ", 100%)" : "100%";
        }

        if (isContainer)
        {
            // An adaptive box reads its own width by declaring itself a size container; its
            // version rules live in the @container blocks.
            if (((ContainerObject)node).Adaptive) d["container"] = ContainerName(node.Id) + " / inline-size";
            if (p.Mode == ContainerMode.Flow)
            {
                if (grid)
                {
                    // The track floor is the most demanding visible child's minimum width, so
                    // as many tracks show side by side as fit at that floor.
                    var floor = ((ContainerObject)node).Children
                        .Select(c => PropertyCascade.Resolve(c, bp, null)).Where(c => !c.Hidden).Select(c => c.MinWidth).DefaultIfEmpty(0).Max();
                    // Example: visible children with minimum widths 120 and 200 give
                    // minmax(min(200px, 100%), 1fr). The min() with 100% lets a single track
                    // shrink inside a container narrower than 200px. With no minimum the floor is
                    // 0px.
                    d["grid-template-columns"] = "repeat(auto-fit, minmax(" + (floor > 0 ? "min(" + Px(floor) + ", 100%)" : "0px") + ", 1fr))";
                }
                else
                {
                    d["flex-direction"] = p.Direction == LayoutDirection.Row ? "row" : "column";
                    d["flex-wrap"] = LayoutRules.Wraps(p) ? "wrap" : "nowrap";
                }
                // align-content is set to flex-start for both grid and flex containers, so wrapped
                // lines or rows pack at the start instead of spreading out.
                d["align-content"] = "flex-start";
                if (p.Gap > 0) d["gap"] = Px(p.Gap);
                d["justify-content"] = p.Justify switch
                {
                    JustifyContent.Center => "center",
                    JustifyContent.End => "flex-end",
                    JustifyContent.SpaceBetween => "space-between",
                    JustifyContent.SpaceAround => "space-around",
                    JustifyContent.SpaceEvenly => "space-evenly",
                    _ => "flex-start",
                };
                d["align-items"] = p.AlignItems switch
                {
                    AlignItems.Center => "center",
                    AlignItems.End => "flex-end",
                    AlignItems.Start => "flex-start",
                    _ => "flex-start",
                };
            }
            if (p.Padding != Insets.Zero) d["padding"] = p.Padding.ToCss();
        }

        if (p.Fill is { } fill)
        {
            GradientPaint paint = default;
            if (GradientPaint.TryParse(fill, out paint)) d["background-image"] = paint.ToCss(Color);
            else d["background-color"] = Color(fill);
        }
        var allBorders = LayoutRules.Border(p);
        // A checkbox or radio's own square carries the native input's checked-state ring in
        // --cf-mark-ring, consumed by its internal .cf-mark — so the object's ordinary Stroke
        // border (a user-editable property) must not also paint around the whole square.
        if (node is CheckboxObject or RadioButtonObject)
        {
            if (p.Stroke is { } ringStroke && !string.Equals(ringStroke, "transparent", StringComparison.OrdinalIgnoreCase))
                d["--cf-mark-ring"] = Color(ringStroke);
            // A zero border also stops the border-style below from being written for these
            // objects.
            allBorders = 0;
        }
        if (allBorders > 0) d["border"] = Px(allBorders) + " solid " + Color(p.Stroke);
        if (node is ShapeObject { Shape: ShapeKind.Ellipse }) d["border-radius"] = "50%";
        else if (p.CornerRadius > 0) d["border-radius"] = Px(p.CornerRadius);
        if (p.Opacity < 1) d["opacity"] = Num(p.Opacity);
        // Rotation and flip both act about the centre — CSS's default transform origin.
        var transforms = string.Join(' ',
            new[] { p.Rotation != 0 ? "rotate(" + Num(p.Rotation) + "deg)" : "", node.FlipH || node.FlipV ? $"scale({(node.FlipH ? -1 : 1)}, {(node.FlipV ? -1 : 1)})" : "" }
                .Where(t => t.Length > 0));
        if (transforms.Length > 0) d["transform"] = transforms;
        // Dash styles map to the nearest CSS border styles.
        if (node.StrokeDash != StrokeDash.Solid && allBorders > 0)
            d["border-style"] = node.StrokeDash == StrokeDash.Dot ? "dotted" : "dashed";
        if (p.FontScale != 1) d["--cf-font-scale"] = Num(p.FontScale);
        if (FluidType.IsFluid(p)) d["--cf-fs"] = FluidFontSize(node, p, ctx);
        // Pictures and videos share the same fit and focus custom properties.
        if (node is ImageObject or VideoObject)
        {
            d["--cf-fit"] = FitCss(p.Fit);
            if (!FocalPoint.IsCentre(p.FocusX, p.FocusY)) d["--cf-focus"] = FocalPoint.Css(p.FocusX, p.FocusY);
        }
        if (node is QuizQuestionObject && p.AnswerColumns > 1) d["--cf-answer-cols"] = p.AnswerColumns.ToString(CultureInfo.InvariantCulture);
        if (ViewText.CanAlignText(node) && node.Text is not null)
        {
            var ta = ViewText.Css(p.ParagraphAlign);
            if (ta is not null) d["--cf-talign"] = ta;
        }
        if (p.Priority > 0) d["--cf-prio"] = p.Priority.ToString(CultureInfo.InvariantCulture);
        return d;
    }

    /// <summary>A fluid object's <c>--cf-fs</c>: its size swung between the two ends of its
    /// range by the reference width, then divided down by the reference size and multiplied by
    /// the font scale. The <c>var(--cf-user-text, 1)</c> is the user's live text-size factor,
    /// inert wherever the property is not set.</summary>
    public static string FluidFontSize(SlideObject node, ResolvedProps p, ResponsiveSettings settings, bool insideAdaptiveBox = false)
        => FluidFontSize(node, p, new Ctx(settings, insideAdaptiveBox));

    private static string FluidFontSize(SlideObject node, ResolvedProps p, Ctx ctx)
    {
        var settings = ctx.Settings;
        var (small, large) = FluidType.Range(p, settings);
        var lo = settings.FluidMinWidth;
        // hi is kept at least lo + 1, so the division below can never be by zero or a negative
        // width.
        var hi = Math.Max(settings.FluidMaxWidth, lo + 1);
        // The viewport's width, or inside an adaptive box the box's own inline size.
        var vw = ctx.InAdaptive ? "100cqi" : "100vw";
        // Example: small 16, large 24, lo 320, hi 1280, at 800px width: 16 + 8 × 480 / 960 = 20px.
        // The clamp pins the result to 16 below 320px and to 24 above 1280px.
        var lerp = $"clamp({Px(small)}, calc({Px(small)} + {Num(large - small)} * ({vw} - {Px(lo)}) / {Num(hi - lo)}), {Px(large)})";
        // The result is divided by the object's reference size and multiplied by its font scale
        // and the user's text factor. It therefore carries the same unit as the --cf-fs in the
        // base rule.
        return $"calc({lerp} / {Num(FluidType.ReferenceSize(node))} * {Num(p.FontScale)} * var(--cf-user-text, 1))";
    }

    /// <summary>The CSS <c>object-fit</c> keyword a picture's <see cref="MediaFit"/> names.</summary>
    public static string FitCss(MediaFit fit) => fit switch
    {
        MediaFit.Cover => "cover",
        MediaFit.Fill => "fill",
        MediaFit.None => "none",
        _ => "contain",
    };

    // ---------- per-axis sizing ----------

    private static void Root(Dictionary<string, string> d, SlideObject node, ResolvedProps p)
    {
        d["width"] = "100%";
        switch (p.HeightMode)
        {
            case SizeMode.Fixed: d["height"] = Px(p.Height); break;
            case SizeMode.Fill: d["height"] = "100%"; break;
            case SizeMode.Percent: d["height"] = Pct(p.Height); break;
            default:
                if (p.AspectRatio > 0) d["aspect-ratio"] = Num(p.AspectRatio);
                d["height"] = "auto";
                break;
        }
    }

    /// <summary>The layer root's slide height rule: in one mode a minimum of the viewport
    /// height, otherwise a viewport-height cap with the overflow scrolling.</summary>
    private static void RootHeight(Dictionary<string, string> d, ResolvedProps p, SlideHeightMode mode)
    {
        if (mode == SlideHeightMode.Content)
        {
            // --cf-vh is used when it is set; otherwise the value falls back to 100dvh.
            d["min-height"] = p.MinHeight > 0 ? $"max({Px(p.MinHeight)}, {"var(--cf-vh, 100dvh)"})" : "var(--cf-vh, 100dvh)";
            return;
        }
        // Content taller than this cap scrolls inside the slide.
        d["max-height"] = p.MaxHeight > 0 ? $"min({Px(p.MaxHeight)}, {"var(--cf-vh, 100dvh)"})" : "var(--cf-vh, 100dvh)";
        // Content taller than the cap scrolls inside the slide.
        d["overflow-y"] = "auto";
    }

    private static void RowItem(Dictionary<string, string> d, SlideObject node, ResolvedProps p, ResolvedProps parent)
    {
        // A Fill width always grows by at least 1 from a 0px basis, so Fill items split the free
        // space by their grow ratio and not by their content.
        d["flex-grow"] = Num(p.WidthMode == SizeMode.Fill ? Math.Max(p.Grow, 1) : p.Grow);
        d["flex-basis"] = p.WidthMode switch
        {
            SizeMode.Fixed => Px(p.Width),
            SizeMode.Percent => Pct(p.Width),
            SizeMode.Fill => "0px",
            _ => node is ContainerObject ? "auto" : Px(p.Width),
        };
        if (LayoutRules.Stretches(p, parent))
        {
            d["align-self"] = "stretch";
            d["height"] = "auto";
        }
        else
        {
            // Cross height defaults to the object's natural height and stretches only when
            // the author asks.
            d["align-self"] = AlignSelfCss(LayoutRules.CrossAlign(p, parent));
            d["height"] = CrossOrNaturalHeight(node, p);
            if (p.HeightMode == SizeMode.Hug && p.AspectRatio > 0) d["aspect-ratio"] = Num(p.AspectRatio);
        }
    }

    /// <summary>An item of a squeezing row: its basis is its minimum width, it grows by its
    /// weight, and a <c>max-width</c> caps it at its design width (or fraction) so a wrapped
    /// line does not stretch back past it.</summary>
    private static void SqueezeItem(Dictionary<string, string> d, SlideObject node, ResolvedProps p)
    {
        // A Fill or growing item keeps the grow and basis RowItem already wrote. Only fixed-weight
        // items are turned into squeeze items.
        if (p.WidthMode == SizeMode.Fill || p.Grow > 0) return;
        d["flex-basis"] = Px(p.MinWidth);
        double cap;
        switch (p.WidthMode)
        {
            case SizeMode.Hug when node is ContainerObject:
                // A nested container sizes to its content.
                d["flex-grow"] = "1"; d["max-width"] = "max-content"; return;
            case SizeMode.Percent:
                // The percentage doubles as the grow weight. Example: 25 gives flex-grow 25 and
                // max-width 25%.
                d["flex-grow"] = Num(p.Width); d["max-width"] = Pct(p.Width); return;
            default:
                // The cap is the design width held between the minimum and maximum. It limits how
                // far the item grows back on a wrapped line.
                cap = LayoutRules.Clamp(p.Width, p.MinWidth, p.MaxWidth);
                d["flex-grow"] = Num(LayoutRules.SqueezeWeight(node, p, cap, p.MinWidth));
                d["max-width"] = Px(cap);
                return;
        }
    }

    private static void ColumnItem(Dictionary<string, string> d, SlideObject node, ResolvedProps p, ResolvedProps parent)
    {
        d["flex-grow"] = Num(p.HeightMode == SizeMode.Fill ? Math.Max(p.Grow, 1) : p.Grow);
        d["flex-basis"] = p.HeightMode switch
        {
            SizeMode.Fixed => Px(p.Height),
            SizeMode.Percent => Pct(p.Height),
            _ => NaturalHeightCss(node, p),
        };
        // The aspect ratio applies only when the height is not given outright, which leaves the
        // ratio to fix the height from the width.
        if (p.AspectRatio > 0 && p.HeightMode is SizeMode.Fill or SizeMode.Hug) d["aspect-ratio"] = Num(p.AspectRatio);
        // Under a wrapping parent a Fill width takes the full line width instead of stretching.
        if (LayoutRules.Wraps(parent) && p.WidthMode == SizeMode.Fill)
        {
            // Starting alignment combined with 100% width makes a Fill item take the whole line
            // under a wrapping column.
            d["align-self"] = "flex-start";
            d["width"] = "100%";
        }
        else if (LayoutRules.Stretches(p, parent))
        {
            d["align-self"] = "stretch";
            d["width"] = "auto";
        }
        else
        {
            d["align-self"] = AlignSelfCss(LayoutRules.CrossAlign(p, parent));
            // An automatic container shrinks to its content; any other width falls back to its
            // design pixels.
            d["width"] = p.WidthMode switch
            {
                SizeMode.Hug when node is ContainerObject => "fit-content",
                SizeMode.Percent => Pct(p.Width),
                _ => Px(p.Width),
            };
        }
    }

    private static void StaticItem(Dictionary<string, string> d, SlideObject node, ResolvedProps p)
    {
        d["position"] = "absolute";
        // Left, top and percentage widths are resolved against the positioned parent, because
        // every node is position: relative in the base rule.
        d["left"] = Pct(p.X);
        d["top"] = Pct(p.Y);
        d["width"] = p.WidthMode switch
        {
            SizeMode.Percent => Pct(p.Width),
            SizeMode.Fill => "100%",
            SizeMode.Hug when node is ContainerObject => "max-content",
            _ => Px(p.Width),
        };
        d["height"] = p.HeightMode switch
        {
            SizeMode.Fixed => Px(p.Height),
            SizeMode.Percent => Pct(p.Height),
            SizeMode.Fill => "100%",
            _ => NaturalHeightCss(node, p),
        };
        if (p.HeightMode == SizeMode.Hug && p.AspectRatio > 0) d["aspect-ratio"] = Num(p.AspectRatio);
    }

    /// <summary>
    /// A fixed or fractional cross height is written outright; otherwise the object's natural
    /// height is used.
    /// </summary>
    private static string CrossOrNaturalHeight(SlideObject node, ResolvedProps p) => p.HeightMode switch
    {
        SizeMode.Fixed => Px(p.Height),
        SizeMode.Percent => Pct(p.Height),
        _ => NaturalHeightCss(node, p),
    };

    /// <summary>
    /// Containers, objects with an aspect ratio and content-sized objects take their height from
    /// their content or ratio. Any other object keeps its design height in pixels.
    /// </summary>
    private static string NaturalHeightCss(SlideObject node, ResolvedProps p) =>
        node is ContainerObject || p.AspectRatio > 0 || LayoutRules.IsContentSized(node) ? "auto" : Px(p.Height);

    private static void MinMax(Dictionary<string, string> d, ResolvedProps p)
    {
        if (p.MinWidth > 0) d["min-width"] = Px(p.MinWidth);
        if (p.MaxWidth > 0) d["max-width"] = Px(p.MaxWidth);
        if (p.MinHeight > 0) d["min-height"] = Px(p.MinHeight);
        if (p.MaxHeight > 0) d["max-height"] = Px(p.MaxHeight);
    }

    private static string AlignSelfCss(AlignItems a) => a switch
    {
        AlignItems.Center => "center",
        AlignItems.End => "flex-end",
        _ => "flex-start",
    };

    private static string Color(string value) => ThemeCssGenerator.ColorToCss(value);

    /// <summary>
    /// Values are rounded to three decimals with a dot separator in every culture. For example,
    /// 1.23456 becomes "1.235" and 2.0 becomes "2".
    /// </summary>
    internal static string Num(double v) => Math.Round(v, 3).ToString("0.###", CultureInfo.InvariantCulture);
    private static string Px(double v) => Num(v) + "px";
    private static string Pct(double v) => Num(v) + "%";

    /// <summary>A double-quoted CSS string (font stacks). Backslashes escape first.</summary>
    private static string CssString(string s) => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";

    /// <summary>Keeps a name out of a block comment — a stray comment terminator would comment
    /// out every rule below it.</summary>
    private static string Sanitize(string s) => s.Replace("*/", "* /");

    /// <summary>State a node's rules cannot tell by themselves: whether it sits inside an
    /// adaptive box, the slide height mode its layer root carries, and whether that root
    /// follows the base height.</summary>
    private sealed record Ctx(ResponsiveSettings Settings, bool InAdaptive = false,
        SlideHeightMode? RootHeightMode = null, bool FollowsBase = false);
}
