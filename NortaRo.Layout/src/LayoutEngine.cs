using NortaRo.Core;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;

namespace NortaRo.Layout;

/// <summary>
/// Auto-layout engine. Each: take a <see cref="ContainerObject"/> root and a fixed canvas width,
/// and assign absolute rectangles to every descendant object.
///
/// Model: every layer's root is the SAME component every slide type and every layer uses —
/// an automatic <see cref="ContainerObject"/> filling the canvas below the topic bar (see
/// <c>Slide.ResponsiveRoot</c>). Containers lay out their children along an axis per the CSS flex
/// model (grow / base size / wrap); absolute-mode containers keep a placement mini-language:
/// Width/Height/X/Y as a percentage of the inner content box + Align + Pad + MinHeight (see <c>docs/DATA_MODEL.md</c>).
///
/// Containers with <see cref="ContainerObject.Adaptive"/> set recursively place their children
/// under a container-width query. Text leaves size to their natural height for
/// the measured width (<see cref="IContentMeasurer"/>), constrained by min/max. Images carry their
/// aspect ratio.
/// </summary>
public static class LayoutEngine
{
    /// <summary>Resolve the effective properties of <paramref name="node"/> at breakpoint <paramref name="breakpoint"/> (no container query). Used by the animation model too.</summary>
    public static ResolvedProps ResolveProps(SlideObject node, Breakpoint breakpoint)
        => PropertyCascade.Resolve(node, breakpoint);

    /// <summary>Lay out the tree under <paramref name="root"/> for a canvas <paramref name="width"/> px wide.</summary>
    public static LayoutResult ComputeLayout(ContainerObject root, double width, LayoutOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(root);
        options ??= new LayoutOptions();
        ResponsiveSettings settings = options.Settings ?? new ResponsiveSettings();
        // An explicit breakpoint overrides the one derived from the viewport.
        Breakpoint bp = options.Breakpoint ?? settings.FromViewport(width, options.ViewportHeight);

        var env = new Env(bp, Container: null, FluidWidth: width);
        var ctx = new Context(
            env,
            settings,
            options.Measurer,
            options.Resolver,
            options.Shown ?? StateObjects.InitialShownFilter(root.SelfAndDescendants()));

        ResolvedProps rootProps = ctx.Props(root);
        // Fill and Percent need a viewport height. Without one the root has no fixed height and
        // sizes to its content.
        double? canvasHeight = rootProps.HeightMode switch
        {
            SizeMode.Fixed => rootProps.Height,
            SizeMode.Fill => options.ViewportHeight,
            SizeMode.Percent => options.ViewportHeight * rootProps.Height / 100.0,
            _ => null
        };
        // A hidden root hides the whole tree and reports a height of 0.
        if (rootProps.Hidden)
        {
            ctx.MarkHidden(root);
            return ctx.Result(bp, width, 0);
        }

        // HeightMode: View = the shown layer's root is one screen tall
        // (min — content may grow past it by scrolling); otherwise it is capped at one screen.
        if (options.HeightMode is { } heightMode && options.ViewportHeight is { } viewportHeight && viewportHeight > 0)
        {
            // View sets a minimum of one screen. Any other mode caps the height at one screen, and
            // also respects a smaller existing maximum. For example, with a MaxHeight of 0 and a
            // viewport of 800, the cap becomes 800.
            rootProps = heightMode == SlideHeightMode.Content
                ? rootProps with { MinHeight = Math.Max(rootProps.MinHeight, viewportHeight) }
                : rootProps with { MaxHeight = rootProps.MaxHeight > 0 ? Math.Min(rootProps.MaxHeight, viewportHeight) : viewportHeight };
        }

        // MatchHeight: an automatic overlay root never ends up shorter than
        // the base layer's natural content height.
        if (options.MatchHeight is > 0 && LayerHeight.IsAutomatic(rootProps))
        {
            // This only raises MinHeight. A root that is already taller keeps its own height.
            rootProps = rootProps with { MinHeight = Math.Max(rootProps.MinHeight, options.MatchHeight.Value) };
        }

        if (canvasHeight is { } fixedHeight)
        {
            // A fixed canvas height still obeys the min and max adjusted above, so View and
            // MatchHeight can raise it.
            canvasHeight = LayoutRules.Clamp(fixedHeight, rootProps.MinHeight, rootProps.MaxHeight);
        }

        double bodyHeight = ctx.Place(root, rootProps, 0, 0, width, canvasHeight, record: true);
        return ctx.Result(bp, width, bodyHeight);
    }

    /// <summary>Layout one layer (or the slide's base layer) with the shared responsive settings.</summary>
    public static LayoutResult ComputeSlideLayout(
        Slide slide,
        double width,
        ResponsiveSettings? settings = null,
        Breakpoint? breakpoint = null,
        Layer? layer = null,
        double? viewportHeight = null,
        IContentMeasurer? measurer = null)
    {
        ContainerObject root = (layer ?? slide.BaseLayer).ResponsiveRoot
                               ?? throw new InvalidOperationException(
                                   $"Layer of slide '{slide.Name}' has no responsive root container.");
        // MatchHeight: an AUTOMATIC overlay root grows taller than its content if the base layer's
        // natural height requires it — otherwise a long topic-row leaves a dead strip below that
        // bleeds the slide background through (the strip belongs to that row).
        double? match = layer is not null
                        && !layer.IsBase
                        && LayerHeight.Applies(slide, layer)
                        && slide.BaseLayer.ResponsiveRoot is not null
            ? ComputeSlideLayout(slide, width, settings, breakpoint, layer: null,
                viewportHeight: viewportHeight, measurer: measurer).Height
            : null;
        return ComputeLayout(
            root,
            width,
            new LayoutOptions
            {
                // HeightMode applies to a slide's base layer only.
                HeightMode = (layer ?? slide.BaseLayer).IsBase ? slide.HeightMode : null,
                Settings = settings,
                Breakpoint = breakpoint,
                ViewportHeight = viewportHeight,
                Measurer = measurer,
                Shown = StateObjects.InitialShownFilter(slide.AllObjects()),
                MatchHeight = match
            });
    }

    /// <summary>Per-node inherited environment: the viewport breakpoint + an optional container query.</summary>
    internal readonly record struct Env(Breakpoint Viewport, Breakpoint? Container, double FluidWidth)
    {
        /// <summary>The breakpoint this node's subtree resolves at: container query raises it to a wider one.</summary>
        public Breakpoint Bp => Container is { } c ? (Breakpoint)Math.Max((int)Viewport, (int)c) : Viewport;
    }

    /// <summary>Mutable per-layout state: resolved-props cache, From:Parent inheritance + From:Self query, rects.</summary>
    private sealed class Context
    {
        private Env _rootEnv;
        private ResponsiveSettings _settings;
        private IContentMeasurer? _measurer;
        private readonly Func<SlideObject, Breakpoint, ResolvedProps>? _resolver;
        private readonly Func<SlideObject, bool>? _shown;
        /// <summary>
        /// Keyed by reference, so two distinct nodes with equal values never share an entry.
        /// </summary>
        private readonly Dictionary<SlideObject, (Env Env, ResolvedProps Props)> _props = new(ReferenceEqualityComparer.Instance);
        private readonly Dictionary<SlideObject, Env> _env = new(ReferenceEqualityComparer.Instance);
        /// <summary>
        /// The key uses the width rounded to 4 decimals, so floating-point noise between passes
        /// still hits the cache.
        /// </summary>
        private readonly Dictionary<(SlideObject Node, double Width), double> _naturalHeights = [];
        public readonly Dictionary<string, LayoutRect> Rects = new(StringComparer.Ordinal);
        public readonly HashSet<string> Hidden = new(StringComparer.Ordinal);
        private readonly Dictionary<string, double> _scales = new(StringComparer.Ordinal);
        private readonly Dictionary<string, Breakpoint> _bps = new(StringComparer.Ordinal);

        public Context(
            Env rootEnv,
            ResponsiveSettings settings,
            IContentMeasurer? measurer,
            Func<SlideObject, Breakpoint, ResolvedProps>? resolver = null,
            Func<SlideObject, bool>? shown = null)
        {
            _rootEnv = rootEnv;
            _settings = settings;
            _measurer = measurer;
            _resolver = resolver;
            _shown = shown;
        }

        /// <summary>The per-slide layout result: client-space rects, hidden ids, effective font scales, breakpoints.</summary>
        public LayoutResult Result(Breakpoint bp, double width, double height)
            => new(bp, width, height, Rects, Hidden, _scales, _bps);

        private Env EnvOf(SlideObject o) => _env.TryGetValue(o, out Env e) ? e : _rootEnv;

        public ResolvedProps Props(SlideObject o)
        {
            Env env = EnvOf(o);
            // The cached props are reused only for the same Env. SetChildEnv can assign a
            // different Env after a node was first resolved, for example during IntrinsicWidth,
            // and that change must force a new resolve.
            if (_props.TryGetValue(o, out (Env Env, ResolvedProps Props) cache) && cache.Env == env)
            {
                return cache.Props;
            }

            ResolvedProps result = _resolver is null
                ? PropertyCascade.Resolve(o, env.Bp)
                : _resolver(o, env.Bp);
            // The font scale is worked out after the cascade and cached with the props, so it
            // follows the same Env.
            result = result with { FontScale = FluidType.EffectiveScale(o, result, env.FluidWidth, _settings) };
            _props[o] = (env, result);
            return result;
        }

        public void MarkHidden(SlideObject o)
        {
            foreach (SlideObject d in o.SelfAndDescendants())
            {
                Hidden.Add(d.Id);
            }
        }

        /// <summary>
        /// From:Self container query: place a container's children under the breakpoint for
        /// ITS OWN content width (viewport narrowed by containers that themselves query):
        /// every child resolves with the breakpoint's properties, and grandchildren inherit
        /// that breakpoint until a deeper container queries again.
        /// </summary>
        private void SetChildEnv(ContainerObject c, double contentWidth)
        {
            Env e = EnvOf(c);
            if (c.Adaptive)
            {
                // An adaptive container also passes its content width as the fluid width, so font
                // scaling below it follows the container and not the canvas.
                e = new Env(e.Viewport, _settings.FromContainerWidth(contentWidth), contentWidth);
            }
            foreach (SlideObject ch in c.Children)
            {
                _env[ch] = e;
            }
        }

        /// <summary>A container's non-hidden children, ordered by layout Order (source order on ties).</summary>
        private List<(SlideObject Node, ResolvedProps P)> VisibleChildren(ContainerObject c)
        {
            Env e = EnvOf(c);
            var list = new List<(SlideObject Node, ResolvedProps P)>(c.Children.Count);
            foreach (SlideObject ch in c.Children)
            {
                // An Env already assigned by SetChildEnv is kept. Children reached before their
                // parent set one inherit the parent's Env.
                if (!_env.ContainsKey(ch))
                {
                    _env[ch] = e;
                }
                ResolvedProps p = Props(ch);
                if (p.Hidden || (_shown is not null && !_shown(ch)))
                {
                    MarkHidden(ch);
                }
                else
                {
                    list.Add((ch, p));
                }
            }
            if (list.Count > 1 && list.Any(x => x.P.Order != 0))
            {
                list = list.Select((x, i) => (x, i)).OrderBy(t => t.x.P.Order).ThenBy(t => t.i).Select(t => t.x).ToList();
            }
            return list;
        }

        public double Place(SlideObject node, ResolvedProps p, double x, double y, double w, double? h, bool record)
        {
            double height;
            if (node is ContainerObject c)
            {
                height = p.Mode == ContainerMode.Static
                    ? PlaceStatic(c, p, x, y, w, h, record)
                    : PlaceFlow(c, p, x, y, w, h, record);
            }
            else
            {
                // An explicit height always wins; only leaves without one are measured and
                // clamped.
                height = h ?? LayoutRules.Clamp(LeafNaturalHeight(node, p, w), p.MinHeight, p.MaxHeight);
            }
            if (record)
            {
                Rects[node.Id] = new LayoutRect(x, y, w, height);
                _scales[node.Id] = p.FontScale;
                _bps[node.Id] = EnvOf(node).Bp;
            }
            return height;
        }

        /// <summary>Natural height of any node at the given outer width — measures inside upright flex containers (memoised).</summary>
        public double NaturalHeight(SlideObject node, ResolvedProps p, double w)
        {
            // Rounding here matches the rounding in the memo key. Two widths that differ only past
            // the 4th decimal share one result.
            var key = (node, Math.Round(w, 4));
            if (_naturalHeights.TryGetValue(key, out double cached))
            {
                return cached;
            }
            double height;
            // With an aspect ratio, the height comes from the width alone, even for containers,
            // and the children are never measured.
            if (p.AspectRatio > 0)
            {
                height = w / p.AspectRatio;
            }
            else if (node is ContainerObject)
            {
                height = Place(node, p, 0, 0, w, null, record: false);
            }
            else
            {
                height = LeafNaturalHeight(node, p, w);
            }
            height = LayoutRules.Clamp(height, p.MinHeight, p.MaxHeight);
            _naturalHeights[key] = height;
            return height;
        }

        /// <summary>A leaf's natural height: image aspect ratio, else the measured text height (else the node's declared height).</summary>
        private double LeafNaturalHeight(SlideObject leaf, ResolvedProps p, double w)
            => p.AspectRatio > 0
                ? w / p.AspectRatio
                : LayoutRules.IsContentSized(leaf) && _measurer?.MeasureHeight(leaf, p, w) is { } h
                    ? h
                    : p.Height;

        /// <summary>A container child whose own width is automatic (the container sizes to it): present for the DIRECTION BEING PLACED, mirroring how leaves size to content on Height — fixed height holds in a row, fixed width holds in a column (PlaceFlow passes its own cross axis). Fill takes no intrinsic size (stretch), Percent is its share.</summary>
        public double IntrinsicWidth(SlideObject node, ResolvedProps p)
        {
            double w;
            // A leaf with Auto width uses its declared Width as its intrinsic width.
            if (p.WidthMode is SizeMode.Fixed || (node is not ContainerObject && p.WidthMode is SizeMode.Hug))
            {
                w = p.Width;
            }
            else if (node is ContainerObject c && p.WidthMode is SizeMode.Hug)
            {
                Insets pad = LayoutRules.ContentInset(p);
                if (p.Mode == ContainerMode.Static)
                {
                    // A static container's own intrinsic width is just its padding. Its children
                    // are not measured.
                    w = pad.Horizontal; // fills the parent's width by default
                }
                else
                {
                    var kidWidths = VisibleChildren(c)
                        .Select(k => IntrinsicWidth(k.Node, k.P) + k.P.Margin.Horizontal)
                        .ToList();
                    w = pad.Horizontal +
                        (kidWidths.Count == 0
                            ? 0
                            : p.Direction == LayoutDirection.Row ? kidWidths.Sum() + p.Gap * (kidWidths.Count - 1) : kidWidths.Max());
                }
            }
            else
            {
                w = 0; // leaf with no declared width: measured on stretch in a row, hugs itself elsewhere
            }
            return LayoutRules.Clamp(w, p.MinWidth, p.MaxWidth);
        }

        /// <summary>Absolute-placement containers — a 16:9 background image with content at percentages,
        /// boxes with From:Self child query, fixed positioned children.</summary>
        private double PlaceStatic(ContainerObject c, ResolvedProps p, double x, double y,
            double w, double? h, bool record)
        {
            double border = LayoutRules.Border(p);
            // Height: explicit, or a reference aspect ratio (so content at % has a canvas), or the padded content height.
            double height = h ?? LayoutRules.Clamp(p.AspectRatio > 0
                ? w / p.AspectRatio
                : LayoutRules.ContentInset(p).Vertical, p.MinHeight, p.MaxHeight);
            // A measuring pass returns before any child is placed. The natural height of a static
            // container therefore depends only on its explicit height, its aspect ratio or its
            // padding, and never on its children.
            if (!record)
            {
                return height;
            }
            // The container query uses the content width inside the padding, while placement uses
            // the box inside the border.
            SetChildEnv(c, Math.Max(0, w - LayoutRules.ContentInset(p).Horizontal));
            double innerX = x + border;
            double innerY = y + border;
            double innerW = Math.Max(0, w - 2 * border);
            double innerH = Math.Max(0, height - 2 * border);
            foreach ((SlideObject child, ResolvedProps cp) in VisibleChildren(c))
            {
                // Auto leaves fall to the default case and keep their declared Width. Only Auto
                // containers are sized by their content.
                double cw = cp.WidthMode switch
                {
                    SizeMode.Percent => innerW * cp.Width / 100.0,
                    SizeMode.Fill => innerW,
                    SizeMode.Hug when child is ContainerObject => IntrinsicWidth(child, cp),
                    _ => cp.Width
                };
                cw = LayoutRules.Clamp(cw, cp.MinWidth, cp.MaxWidth);
                double? ch = cp.HeightMode switch
                {
                    SizeMode.Fixed => cp.Height,
                    SizeMode.Percent => innerH * cp.Height / 100.0,
                    SizeMode.Fill => innerH,
                    _ => null
                };
                // Without a definite height, the child is measured at its final width.
                ch = ch is { } chd ? LayoutRules.Clamp(chd, cp.MinHeight, cp.MaxHeight) : NaturalHeight(child, cp, cw);
                // Margin adds to X/Y after the percentage origin (CSS margin semantics).
                double cx = innerX + innerW * cp.X / 100.0 + cp.Margin.Left;
                double cy = innerY + innerH * cp.Y / 100.0 + cp.Margin.Top;
                Place(child, cp, cx, cy, cw, ch, record: true);
            }
            return height;
        }

        private static List<Item> MakeItems(ResolvedProps p, List<(SlideObject Node, ResolvedProps P)> kids)
        {
            bool isRow = p.Direction == LayoutDirection.Row;
            var items = new List<Item>(kids.Count);
            foreach ((SlideObject node, ResolvedProps cp) in kids)
            {
                items.Add(new Item
                {
                    Node = node,
                    P = cp,
                    MarginMainStart = isRow ? cp.Margin.Left : cp.Margin.Top,
                    MarginMainEnd = isRow ? cp.Margin.Right : cp.Margin.Bottom,
                    MarginCrossStart = isRow ? cp.Margin.Top : cp.Margin.Left,
                    MarginCrossEnd = isRow ? cp.Margin.Bottom : cp.Margin.Right,
                    MinMain = isRow ? cp.MinWidth : cp.MinHeight,
                    MaxMain = isRow ? cp.MaxWidth : cp.MaxHeight,
                    Stretch = LayoutRules.Stretches(cp, p),
                });
            }
            return items;
        }

        private double PlaceFlow(ContainerObject c, ResolvedProps p, double x, double y, double w, double? h, bool record)
        {
            // With an aspect ratio and no explicit height, the height comes from the width, as in NaturalHeight.
            if (h is null && p.AspectRatio > 0)
            {
                h = LayoutRules.Clamp(w / p.AspectRatio, p.MinHeight, p.MaxHeight);
            }
            Insets pad = LayoutRules.ContentInset(p);
            double cw = Math.Max(0, w - pad.Horizontal); // border-box width: borders eat into the content box
            double? ch = h is { } hh ? Math.Max(0, hh - pad.Vertical) : null;
            SetChildEnv(c, cw);
            List<(SlideObject Node, ResolvedProps P)> kids = TrimOptional(c, p, VisibleChildren(c), cw, ch, record);
            List<Item> items = MakeItems(p, kids);
            double bodyHeight = p.Direction == LayoutDirection.Row
                ? FlowRow(p, items, x + pad.Left, y + pad.Top, cw, ch, record)
                : FlowColumn(p, items, x + pad.Left, y + pad.Top, cw, ch, record);
            if (h is { } height)
            {
                return height;
            }
            double natural = bodyHeight + pad.Vertical;
            double final = LayoutRules.Clamp(natural, p.MinHeight, p.MaxHeight);
            // The recursive call passes the clamped height as h, so it returns at the
            // explicit-height branch. The re-place happens at most once.
            if (record && Math.Abs(final - natural) > 0.001)
            {
                // Min/max changed the height: children stretch/justify within the clamped box (one re-place).
                return PlaceFlow(c, p, x, y, w, final, record);
            }
            return final;
        }

        /// <summary>
        /// If the natural row/column overflows the box and some children carry a priority,
        /// drop those children (highest priority first, later source order on ties) until it fits
        /// or none are droppable (card.overflow, optional). Dropped nodes are marked hidden.
        /// </summary>
        private List<(SlideObject Node, ResolvedProps P)> TrimOptional(
            ContainerObject c, ResolvedProps p, List<(SlideObject Node, ResolvedProps P)> kids, double cw, double? ch, bool record)
        {
            // Fast path: no child is droppable — the overwhelmingly common case. MakeItems/Used/Grow
            // allocate Items + dictionaries (LINQ .ToDictionary) on EVERY FlowColumn pass; only pay
            // for that when there is actually something to trim.
            if (!kids.Any(k => k.P.Priority > 0))
            {
                return kids;
            }

            var cur = kids;
            // Each pass removes one droppable child, so the loop ends when the children fit or
            // none has a priority.
            while (cur.Any(k => k.P.Priority > 0) && Overflows(p, cur, cw, ch))
            {
                ((SlideObject Node, ResolvedProps P) victim, _) = cur
                    .Select((k, i) => (k, i))
                    .Where(t => t.k.P.Priority > 0)
                    .OrderByDescending(t => t.k.P.Priority)
                    .ThenByDescending(t => t.i)
                    .First();
                // Measuring passes only trim their working list. Nodes are marked hidden only when
                // the layout is recorded.
                if (record)
                {
                    MarkHidden(victim.Node);
                }
                cur = cur.Where(k => !ReferenceEquals(k.Node, victim.Node)).ToList();
            }
            return cur;
        }

        private bool Overflows(ResolvedProps p, List<(SlideObject Node, ResolvedProps P)> kids, double cw, double? ch)
        {
            var items = MakeItems(p, kids);
            if (p.Direction == LayoutDirection.Row)
            {
                RowBaseSizes(p, items, cw);
                if (p.WrapMode == WrapMode.NoWrap)
                {
                    // A non-wrapping row overflows on width, allowing 0.5 px of tolerance. A
                    // wrapping row or a column can only overflow on height, and only when the
                    // height is known.
                    return Used(items, p.Gap) > cw + 0.5;
                }
                return ch is { } lim && FlowRow(p, items, 0, 0, cw, ch, record: false) > lim + 0.5;
            }
            return ch is { } limit && FlowColumn(p, items, 0, 0, cw, ch, record: false) > limit + 0.5;
        }

        /// <summary>Preferred main size of each item in a row; Fill takes an equal grow share,
        /// Auto uses its intrinsic width (measured width for Auto leaves in column layout).</summary>
        private void RowBaseSizes(ResolvedProps p, List<Item> items, double cw)
        {
            foreach (Item it in items)
            {
                ResolvedProps ip = it.P;
                switch (ip.WidthMode)
                {
                    case SizeMode.Fixed:
                        it.Main = ip.Width;
                        it.Grow = ip.Grow;
                        break;
                    case SizeMode.Percent:
                        it.Main = cw * ip.Width / 100.0;
                        it.Grow = ip.Grow;
                        break;
                    case SizeMode.Fill:
                        // Fill basis = 0 (CSS flex-basis: 0): the main size lives in grow shares,
                        // so Fill items weigh by their own grow (at least 1).
                        it.Main = it.Node is ContainerObject ? LayoutRules.ContentInset(ip).Horizontal : 0;
                        // The basis is the floor the grow pass distributes from.
                        it.Base = it.Main;
                        // Fill items always grow, with a weight of at least 1, even when they
                        // declare a grow of 0.
                        it.Grow = Math.Max(ip.Grow, 1);
                        break;
                    default:
                        it.Main = IntrinsicWidth(it.Node, ip);
                        it.Grow = ip.Grow;
                        break;
                }
                it.Main = LayoutRules.Clamp(it.Main, it.MinMain, it.MaxMain);
                // Squeezing row, grow 0, preferred size above the min: start at the min and grow
                // back toward the preferred size by a squeeze weight, so the items shrink together
                // instead of breaking one per line.
                if (p.WrapMode == WrapMode.Squeeze
                    && ip.WidthMode is not SizeMode.Fill
                    && ip.Grow <= 0
                    && it.Main > it.MinMain)
                {
                    double preferred = it.Main;
                    it.Grow = SqueezeWeight(it.Node, ip, preferred, it.MinMain);
                    it.Main = it.MinMain;
                    // This overwrites the item's own MaxMain for the rest of the pass, so Grow
                    // never takes it past its preferred width.
                    it.MaxMain = preferred; // the squeeze pass caps at preferred width
                }
            }
        }

        /// <summary>Shrink weight of a squeezing item. See <see cref="LayoutRules.SqueezeWeight"/>.</summary>
        private static double SqueezeWeight(SlideObject node, ResolvedProps ip, double preferred, double min)
            => LayoutRules.SqueezeWeight(node, ip, preferred, min);

        private double FlowRow(ResolvedProps p, List<Item> items, double cx, double cy, double cw, double? ch, bool record)
        {
            RowBaseSizes(p, items, cw);
            if (p.WrapMode == WrapMode.Balanced)
            {
                return FlowGrid(p, items, cx, cy, cw, ch, record);
            }
            var lines = BreakLines(items, cw, p.Gap, LayoutRules.Wraps(p));
            foreach (List<Item> line in lines)
            {
                Grow(line, cw, p.Gap);
            }

            var lineCross = RowLineCross(p, lines, ch);
            double total = lineCross.Sum() + p.Gap * Math.Max(0, lines.Count - 1);
            if (!record)
            {
                return total;
            }
            double lineY = cy;
            for (int li = 0; li < lines.Count; li++)
            {
                List<Item> line = lines[li];
                double lc = lineCross[li];
                (double lead, double extra) = Justify(p.Justify, cw - Used(line, p.Gap), line.Count);
                double mx = cx + lead;
                foreach (Item it in line)
                {
                    PlaceRowItem(p, it, mx, lineY, lc);
                    mx += it.OuterMain + p.Gap + extra;
                }
                lineY += lc + p.Gap;
            }
            return total;
        }

        /// <summary>Cross sizes of each wrapped line (fixed height, % of the container's known height, or line content height).</summary>
        private List<double> RowLineCross(ResolvedProps p, List<List<Item>> lines, double? ch)
        {
            var result = new List<double>(lines.Count);
            foreach (List<Item> line in lines)
            {
                double lc = 0;
                foreach (Item it in line)
                {
                    ResolvedProps ip = it.P;
                    double? hDef = ip.HeightMode switch
                    {
                        SizeMode.Fixed => ip.Height,
                        SizeMode.Percent when ch is { } lch => lch * ip.Height / 100.0,
                        _ => null
                    };
                    it.CrossDefinite = hDef is not null;
                    // Items without a definite height are measured at their main width after grow,
                    // so text wraps at the width it will actually get.
                    it.Cross = hDef is { } hv ? LayoutRules.Clamp(hv, ip.MinHeight, ip.MaxHeight) : NaturalHeight(it.Node, ip, it.Main);
                    lc = Math.Max(lc, it.OuterCross);
                }
                result.Add(lc);
            }
            // A single wrap:none row in a container of known height takes the full height, so
            // stretch and cross alignment use the whole box.
            if (lines.Count == 1 && !LayoutRules.Wraps(p) && ch is { } lh)
            {
                result[0] = lh; // single wrap:none line fills the container
            }
            return result;
        }

        /// <summary>Position and size one row item inside its line (cross: align / stretch; main: justify positions).</summary>
        private void PlaceRowItem(ResolvedProps p, Item it, double mx, double lineY, double lc)
        {
            ResolvedProps ip = it.P;
            if (it.Stretch)
            {
                it.Cross = LayoutRules.Clamp(lc - it.MarginCrossStart - it.MarginCrossEnd, ip.MinHeight, ip.MaxHeight);
            }
            double cy = it.Stretch
                ? lineY + it.MarginCrossStart
                : AlignCross(LayoutRules.CrossAlign(ip, p), lineY, lc, it);
            // A height is forced only for stretched items or items with a definite height. Other
            // items are measured at their final width inside Place.
            Place(it.Node, ip, mx + it.MarginMainStart, cy, it.Main,
                it.Stretch || it.CrossDefinite ? it.Cross : null, record: true);
        }

        /// <summary>Grid wrap (<see cref="WrapMode.Balanced"/>): items of a row flow into equal-width columns with a fixed per-item width, wrapping into uniform rows — gallery use.</summary>
        private double FlowGrid(ResolvedProps p, List<Item> items, double cx, double cy, double cw, double? ch, bool record)
        {
            int n = items.Count;
            if (n == 0)
            {
                return 0;
            }
            double minWidth = Math.Min(items.Max(i => i.MinMain), cw);
            // This is the number of columns whose width is at least the widest item minimum. For
            // example, with cw 500, gap 20 and minWidth 150, (520 + 0.0001) / 170 gives 3 columns.
            // The 0.0001 keeps an exact fit from being rounded down. When no item has a minimum,
            // every item goes in one row.
            int cols = minWidth > 0 ? Math.Max(1, (int)Math.Floor((cw + p.Gap + 0.0001) / (minWidth + p.Gap))) : n;
            cols = Math.Min(cols, n);
            // Every column gets the same width. In the example above, (500 - 2 * 20) / 3 ≈ 153.33
            // px.
            double col = Math.Max(0, (cw - p.Gap * (cols - 1)) / cols); // uniform grow basis per column
            foreach (Item i in items)
            {
                // Grid cells never grow; the width comes from the column alone.
                i.Grow = 0;
                i.Main = LayoutRules.Clamp(col - i.MarginMainStart - i.MarginMainEnd, i.MinMain, i.MaxMain);
            }
            var rows = new List<List<Item>>();
            for (int i = 0; i < n; i += cols)
            {
                rows.Add(items.GetRange(i, Math.Min(cols, n - i)));
            }
            List<double> rowCross = RowLineCross(p, rows, ch);
            double total = rowCross.Sum() + p.Gap * Math.Max(0, rows.Count - 1);
            if (!record)
            {
                return total;
            }
            double ry = cy;
            for (int ri = 0; ri < rows.Count; ri++)
            {
                for (int ci = 0; ci < rows[ri].Count; ci++)
                {
                    PlaceRowItem(p, rows[ri][ci], cx + ci * (col + p.Gap), ry, rowCross[ri]);
                }
                ry += rowCross[ri] + p.Gap;
            }
            return total;
        }

        /// <summary>
        /// Column layout. Column widths: Fill/Percent stretch to the cross axis, Fixed keep theirs,
        /// Auto stretch unless align:start (then natural width — card.align.default).
        /// </summary>
        private double FlowColumn(ResolvedProps p, List<Item> items, double cx, double cy, double cw, double? ch, bool record)
        {
            bool wrap = LayoutRules.Wraps(p) && ch is not null;
            foreach (Item it in items)
            {
                ResolvedProps ip = it.P;
                if (wrap)
                {
                    // In a wrapping column only Fill items stretch across. Other items keep their
                    // own width, so the columns stay as narrow as their content.
                    it.Stretch = ip.WidthMode is SizeMode.Fill; // wrapped lines keep their width otherwise
                }
                double boxW = Math.Max(0, cw - it.MarginCrossStart - it.MarginCrossEnd);
                it.Cross = it.Stretch
                    ? boxW
                    : ip.WidthMode switch
                    {
                        SizeMode.Fixed => ip.Width,
                        SizeMode.Percent => cw * ip.Width / 100.0,
                        SizeMode.Hug when it.Node is ContainerObject => Math.Min(IntrinsicWidth(it.Node, ip), boxW),
                        _ => ip.Width
                    };
                it.Cross = LayoutRules.Clamp(it.Cross, ip.MinWidth, ip.MaxWidth);
            }

            // Main sizes: Fixed=height, Percent=%, Fill = grow share (container height known), rest natural.
            foreach (Item it in items)
            {
                ResolvedProps ip = it.P;
                switch (ip.HeightMode)
                {
                    case SizeMode.Fixed:
                        it.Main = ip.Height;
                        it.Grow = ip.Grow;
                        break;
                    // Percent with an unknown container height falls to the default case and uses
                    // the natural height.
                    case SizeMode.Percent when ch is not null:
                        it.Main = ch.Value * ip.Height / 100.0;
                        it.Grow = ip.Grow;
                        break;
                    case SizeMode.Fill:
                        // A Fill item starts from its natural height and takes a grow share on top
                        // of it; it does not start from 0 as Fill does in a row.
                        it.Main = NaturalHeight(it.Node, ip, it.Cross);
                        it.Grow = Math.Max(ip.Grow, 1);
                        break;
                    default:
                        it.Main = NaturalHeight(it.Node, ip, it.Cross);
                        it.Grow = ip.Grow;
                        break;
                }
                it.Main = LayoutRules.Clamp(it.Main, it.MinMain, it.MaxMain);
            }

            if (wrap)
            {
                // wrap is true only when ch is not null, so Value is set here.
                return FlowColumnLines(p, items, cx, cy, cw, ch!.Value, record);
            }

            if (ch is { } colH)
            {
                Grow(items, colH, p.Gap);
            }
            double total = Used(items, p.Gap);
            if (!record)
            {
                return total;
            }
            (double lead, double extra) = ch is { } h ? Justify(p.Justify, h - total, items.Count) : (0, 0);
            double my = cy + lead;
            foreach (Item it in items)
            {
                double ic = it.Stretch
                    ? cx + it.MarginCrossStart
                    : AlignCross(LayoutRules.CrossAlign(it.P, p), cx, cw, it);
                ResolvedProps ip = it.P;
                Place(
                    it.Node,
                    ip,
                    ic,
                    my + it.MarginMainStart,
                    it.Cross,
                    (ip.HeightMode is SizeMode.Fixed || (ch is not null && (ip.HeightMode is not SizeMode.Hug || it.Grow > 0))) ? it.Main : null,
                    record: true);
                my += it.OuterMain + p.Gap + extra;
            }
            return total;
        }

        /// <summary>Wrapping column: line items into columns by container height, grow/justify within each column, columns side by side. Widths: Fill stretches, Percent = column share width, else natural.</summary>
        private double FlowColumnLines(ResolvedProps p, List<Item> items, double cx, double cy, double cw, double ch, bool record)
        {
            List<List<Item>> lines = BreakLines(items, ch, p.Gap, wrap: true);
            double totalCrossWidth = 0;
            var lineWidths = new List<double>(lines.Count);
            foreach (List<Item> line in lines)
            {
                Grow(line, ch, p.Gap);
                totalCrossWidth = Math.Max(totalCrossWidth, Used(line, p.Gap));
                lineWidths.Add(line.Count == 0 ? 0 : line.Max(i => i.OuterCross));
            }
            if (!record)
            {
                // When measuring, more than one column line reports the full container height,
                // since the lines sit side by side.
                return Math.Max(totalCrossWidth, lines.Count > 1 ? ch : 0);
            }

            double cursor = cx;
            for (int li = 0; li < lines.Count; li++)
            {
                List<Item> line = lines[li];
                (double lead, double extra) = Justify(p.Justify, ch - Used(line, p.Gap), line.Count);
                double my = cy + lead;
                foreach (Item it in line)
                {
                    double ic = it.Stretch
                        ? cursor + it.MarginCrossStart
                        : AlignCross(LayoutRules.CrossAlign(it.P, p), cursor, lineWidths[li], it);
                    ResolvedProps ip = it.P;
                    Place(
                        it.Node,
                        ip,
                        ic,
                        my + it.MarginMainStart,
                        it.Cross,
                        ip.HeightMode is not SizeMode.Hug || it.Grow > 0 ? it.Main : null,
                        record: true);
                    my += it.OuterMain + p.Gap + extra;
                }
                // Each column line advances by its widest item, so lines of different widths pack
                // without gaps.
                cursor += lineWidths[li] + p.Gap;
            }
            return ch;
        }

        /// <summary>Break items into lines at the available main size (card.wrap).</summary>
        private static List<List<Item>> BreakLines(List<Item> items, double avail, double gap, bool wrap)
        {
            var lines = new List<List<Item>>();
            var line = new List<Item>();
            double used = 0;
            foreach (Item it in items)
            {
                // The gap counts only between items. When a line breaks, the moved item's need is
                // taken again without the gap.
                double need = it.OuterMain + (line.Count > 0 ? gap : 0);
                // A line always takes its first item, even one wider than avail, so a single
                // oversized item never yields an empty line.
                if (wrap && line.Count > 0 && used + need > avail + 0.001)
                {
                    lines.Add(line);
                    line = [];
                    used = 0;
                    need = it.OuterMain;
                }
                line.Add(it);
                used += need;
            }
            // Empty input still yields one empty line. Callers can then index lines[0] and get a
            // cross size of 0.
            if (line.Count > 0 || lines.Count == 0)
            {
                lines.Add(line);
            }
            return lines;
        }

        private static double Used(List<Item> line, double gap)
            => line.Sum(i => i.OuterMain) + gap * Math.Max(0, line.Count - 1);

        /// <summary>
        /// Grow children along the main axis: the free space is distributed to the flexible
        /// items in proportion to their grow values, freezing any item that hits its max
        /// (flex-grow algorithm).
        /// </summary>
        private static void Grow(List<Item> line, double avail, double gap)
        {
            double free = avail - Used(line, gap);
            if (free <= 0)
            {
                return;
            }
            var active = line.Where(i => i.Grow > 0).ToList();
            if (active.Count == 0)
            {
                return;
            }
            // Growing items start from their basis (Base, else their current size). Gaps and
            // margins, the items that do not grow and the items frozen at their max are taken
            // off the available space first.
            double spacing = Used(line, gap) - line.Sum(i => i.Main);
            // Only row Fill items set Base, to their flex-basis of 0 or the padding width. Every
            // other item grows from its current Main.
            var baseSize = active.ToDictionary(i => i, i => i.Base ?? i.Main);
            // Items that do not grow count at their current size and are not changed by this pass.
            double frozen = line.Where(i => !active.Contains(i)).Sum(i => i.Main);
            while (active.Count > 0)
            {
                double rem = avail - spacing - frozen - active.Sum(i => baseSize[i]);
                if (rem <= 0.0001)
                {
                    // With no room left, growing items keep their basis even if the line then
                    // overflows. Max keeps any larger size already set.
                    foreach (Item i in active) // geometry: the base stays, even past the line's width
                    {
                        i.Main = Math.Max(i.Main, Clamp(baseSize[i], i));
                    }
                    return;
                }
                double total = active.Sum(i => i.Grow);
                // Below a total grow of 1 only that fraction of the free space is handed out (CSS flex-grow).
                double share = rem * Math.Min(1, total);
                var targets = active.ToDictionary(i => i, i => baseSize[i] + share * i.Grow / total);
                var clamped = active.ToDictionary(i => i, i => Clamp(targets[i], i));
                double violation = active.Sum(i => clamped[i] - targets[i]);
                if (Math.Abs(violation) < 0.0001)
                {
                    foreach (Item i in active)
                    {
                        i.Main = clamped[i];
                    }
                    return;
                }
                // Freeze violators, redistribute among the rest.
                foreach (Item i in active.Where(i =>
                    violation > 0 ? clamped[i] > targets[i] + 0.0001 : violation < 0 ? clamped[i] < targets[i] - 0.0001 : Math.Abs(clamped[i] - targets[i]) > 0.0001).ToList())
                {
                    i.Main = clamped[i];
                    frozen += i.Main;
                    active.Remove(i);
                }
            }
        }

        /// <summary>
        /// A MaxMain of 0 or less means no maximum. The min is applied last, so it wins when min
        /// exceeds max.
        /// </summary>
        private static double Clamp(double v, Item i)
        {
            if (i.MaxMain > 0 && v > i.MaxMain)
            {
                v = i.MaxMain;
            }
            return Math.Max(v, i.MinMain);
        }

        private static (double Lead, double Extra) Justify(JustifyContent j, double free, int n)
        {
            // No items means no offset, and this avoids dividing by n.
            if (n == 0)
            {
                return (0, 0);
            }
            return j switch
            {
                JustifyContent.End => (free, 0),
                JustifyContent.Center => (free / 2, 0),
                JustifyContent.SpaceBetween => free > 0 && n > 1 ? (0, free / (n - 1)) : (0, 0),
                JustifyContent.SpaceAround => free > 0 ? (free / n / 2, free / n) : (free / 2, 0),
                JustifyContent.SpaceEvenly => free > 0 ? (free / (n + 1), free / (n + 1)) : (free / 2, 0),
                _ => (0, 0) // Start
            };
        }

        private static double AlignCross(AlignItems a, double start, double size, Item it) => a switch
        {
            AlignItems.Center => start + it.MarginCrossStart + (size - it.OuterCross) / 2,
            AlignItems.End => start + size - it.Cross - it.MarginCrossEnd,
            _ => start + it.MarginCrossStart
        };

        private sealed class Item
        {
            public required SlideObject Node;
            public required ResolvedProps P;
            public double Main;
            public double Cross;
            public double? Base; // CSS flex-basis: SET = grow-redistribution floor (the grow-0 base size); null = the content size is the floor (fills)
            public double Grow;
            public double MinMain;
            public double MaxMain;
            public double MarginMainStart;
            public double MarginMainEnd;
            public double MarginCrossStart;
            public double MarginCrossEnd;
            public bool Stretch;
            public bool CrossDefinite; // fixed/percent cross size known before measuring (row items); otherwise measure within the final main size

            public double OuterMain => Main + MarginMainStart + MarginMainEnd;
            public double OuterCross => Cross + MarginCrossStart + MarginCrossEnd;
        }
    }
}
