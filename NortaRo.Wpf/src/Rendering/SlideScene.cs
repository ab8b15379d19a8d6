using System.Windows;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Layout;

namespace NortaRo.Wpf.Rendering;

/// <summary>
/// One renderable object in world coordinates.
///
/// The Rect is SLIDE space - objects are ultimately placed on the layer canvas, so these
/// are the same coordinates `Place` uses in the editor. Nested children are offset into
/// their parent's world space, so every node draws without knowing the tree above it.
/// </summary>
public sealed class SceneNode
{
    public required SlideObject Object { get; init; }
    public required Layer Layer { get; init; }

    /// <summary>Null for root objects. Used by the read-only editor overlays that only
    /// apply to top-level objects (selection handles, drag adorners).</summary>
    public ContainerObject? Parent { get; init; }

    public Rect Rect { get; init; }
    public required ResolvedProps Props { get; init; }

    /// <summary>The state the object is drawn in. In edit mode this is always the
    /// object's initial state.</summary>
    public string? State { get; init; }

    /// <summary>How this node sits relative to its parent. The editor uses it to know whether
    /// a child can be dragged and which siblings a reorder can see.</summary>
    public PlacementKind Placement { get; init; }

    /// <summary>The rect this node is laid out in. For a root: the canvas it sits on. For a
    /// child: the PARENT's own padding box, in the same world frame as Rect - which is what
    /// lets the editor draw a container's padding guide over its children rather than over
    /// the whole container.</summary>
    public Rect ParentBox { get; init; }

    /// <summary>The parent's RESOLVED properties. The editor needs this for a child rather
    /// than looking it up in the model: a parent can be responsive, and its own alignment,
    /// padding and gap all hang off the current breakpoint. Without it `Place` falls back to
    /// base when a child is dragged.</summary>
    public ResolvedProps? ParentProps { get; init; }

    /// <summary>Nesting depth: 0 for a root, +1 per container, so a deeper node always sorts
    /// after its parent. The editor uses this for hit-testing and selection order: the
    /// innermost thing under the cursor is the deepest node containing the point.</summary>
    public int Depth { get; init; }

    public double Rotation => Props.Rotation;

    /// <summary>
    /// The rect this node can actually be SEEN through, in the same world space as Rect.
    /// An object in a scroll viewport is laid out at its full content height - far taller
    /// than the panel - and only this intersection is real. Hit-testing needs the visible
    /// part, not the padding box: a selector with four options must not be clickable across
    /// all four rows when two are scrolled away.
    /// </summary>
    public Rect VisibleRect => Clip is { } clip ? Rect.Intersect(Rect, clip) : Rect;

    /// <summary>The intersection of every enclosing scroll viewport's frame; beyond it the
    /// content is clipped and cannot be reached. Null when there is none.</summary>
    public Rect? Clip { get; init; }

    public ScrollExtent? Scroll { get; internal set; }
}

public sealed record ScrollExtent(double MaxOffset, double Offset, double ContentHeight);

/// <summary>
/// Layout -> flat world-space node list.
///
/// A scene builds the resolved values once; the renderer is trivial; the editor's
/// hit-test order is the scene's paint order, not overlay z-indexes.
/// </summary>
public static class SlideScene
{
    public sealed class Options
    {
        public required Project Project { get; init; }
        public Breakpoint Breakpoint { get; init; }

        /// <summary>
        /// The viewport width for the responsive layout. Separate from Breakpoint so the
        /// caller keeps control of which tier BINDS - the stress sweep (SPEC 13.2) runs a
        /// fixed tier across a continuous width range. Null: resolve the tier containing
        /// the slide width.
        /// </summary>
        public double? ResponsiveWidth { get; init; }

        /// <summary>The viewport height. With it the base layer is laid out under the
        /// slide's height mode (SlideHeightMode.md). Null: manual height - the canvas is
        /// the stored size.
        /// </summary>
        public double? ResponsiveHeight { get; init; }

        /// <summary>The measurer sizing captions and auto-height boxes. The host supplies
        /// the SAME one it renders text with.</summary>
        public IContentMeasurer? Measurer { get; init; }

        public Func<Layer, bool>? LayerFilter { get; init; }
        public Func<SlideObject, string?>? StateFor { get; init; }
        public bool IncludeEditorHidden { get; init; }
    }

    public static IReadOnlyList<SceneNode> Build(Slide slide, Options opt, out Size size)
    {
        var p = opt.Project;
        // Slides without a layout resolve through the plain cascade; with one, the layered cascade
        // lets layout-level values apply.
        var cascade = slide.LayoutId is null ? null : CascadeContext.For(p, slide);
        ResolvedProps ResolveFor(SlideObject o, Breakpoint bp, string? st)
            => cascade is null ? PropertyCascade.Resolve(o, bp, st) : LayeredCascade.Resolve(cascade, o, bp, st);

        // Pass views through to layout: an absolutely-positioned overlay on a global-fluid
        // slide must map through T_global, the same as its Place and the hit-test Inverse
        // do - the scene is what the preview and the editor interactors share.
        Func<SlideObject, Breakpoint, ResolvedProps> layoutResolver = cascade is null ? null! : (o, bp) => ResolveFor(o, bp, null);

        var nodes = new List<SceneNode>();
        // By default the base layer always shows and other layers only when marked visible in the
        // editor.
        var layerFilter = opt.LayerFilter ?? (l => l.IsBase || l.EditorVisible);

        var stateFor = opt.StateFor ?? InitialStateOf;

        // Computed ONCE per scene rather than per object.
        var shown = StateObjects.ShownFilter(slide, stateFor);

        // Under Full the slide renders at its NATURAL size - one layout, unscaled.
        if (slide.Mode == SlideLayoutMode.Fixed)
        {
            size = new Size(p.SlideWidth, p.SlideHeight);
            var viewport = new Rect(0, 0, p.SlideWidth, p.SlideHeight);
            foreach (var layer in slide.AllLayers().Where(layerFilter))
            foreach (var o in layer.Objects)
            {
                // A Hidden object is skipped even when IncludeEditorHidden is set; only
                // EditorHidden is overridable.
                if (o.Hidden || (o.EditorHidden && !opt.IncludeEditorHidden)) continue;
                if (!shown(o)) continue;
                var st = stateFor(o);
                var props = ResolveFor(o, Breakpoint.Desktop, st);
                var rect = new Rect(props.X, props.Y, Math.Max(0, props.Width), Math.Max(0, props.Height));
                nodes.Add(new SceneNode { Object = o, Layer = layer, Rect = rect, Props = props,
                    State = st, Placement = PlacementKind.Absolute, ParentBox = viewport, Depth = 0 });
                if (o is ContainerObject c)
                {
                    // Each container is laid out at its own resolved width, with its height as the
                    // viewport, instead of one layout for the whole slide.
                    var sub = LayoutEngine.ComputeLayout(c, rect.Width, new LayoutOptions
                    {
                        Breakpoint = Breakpoint.Desktop, Settings = p.Responsive, Measurer = opt.Measurer,
                        ViewportHeight = rect.Height,
                        Resolver = layoutResolver, Shown = shown,
                    });
                    // Children are offset by the container's slide position, because their layout
                    // is relative to the container.
                    AddChildren(nodes, c, props, rect, sub, layer, opt, stateFor, shown,
                        Breakpoint.Desktop, depth: 1, ox: rect.X, oy: rect.Y, resolve: ResolveFor);
                }
            }
            return nodes;
        }

        LayoutOptions SceneOptions(Layer layer, double? match) => new LayoutOptions
        {
            Breakpoint = opt.Breakpoint, Settings = p.Responsive, Measurer = opt.Measurer,
            ViewportHeight = opt.ResponsiveHeight,
            HeightMode = layer.IsBase && opt.ResponsiveHeight.HasValue ? (SlideHeightMode?)slide.HeightMode : null,
            Resolver = layoutResolver, Shown = shown,
            MatchHeight = match,
        };

        // The preview width for the breakpoint applies only when no explicit width is given.
        double width = opt.ResponsiveWidth ?? p.Responsive.PreviewWidth(opt.Breakpoint, p.SlideWidth);

        double contentHeight = 0;
        // LayerHeight: how tall the other layers are matched to (SPEC 10.12.2). Out here
        // rather than inside the layer loop so the base layer can contribute its height
        // to the layers after it.
        double? baseHeight = null;

        double? BaseHeight()
        {
            // Base height is computed at most once: either by this lazy call or when the base
            // layer's own pass sets it.
            if (baseHeight is { } bh) return bh;
            if (slide.BaseLayer.ResponsiveRoot is not { } baseRoot) return null;
            // This pass passes no match height, so the base layer is never matched to itself.
            baseHeight = LayoutEngine.ComputeLayout(baseRoot, width, SceneOptions(slide.BaseLayer, null)).Height;
            return baseHeight;
        }

        foreach (var layer in slide.AllLayers().Where(layerFilter))
        {
            if (layer.ResponsiveRoot is not { } root) continue;

            // Layers after the base reuse its measured height; a layer before it forces the extra
            // base layout above.
            double? match = LayerHeight.Applies(slide, layer) ? BaseHeight() : null;

            var layerRes = LayoutEngine.ComputeLayout(root, width, SceneOptions(layer, match));
            if (layer.IsBase) baseHeight = layerRes.Height;
            // The scene height is the tallest layer, not the base, so a taller overlay grows the
            // canvas.
            contentHeight = Math.Max(contentHeight, layerRes.Height);

            // A root the layout did not place is dropped with its whole subtree, yet its height
            // still counts.
            if (layerRes.Get(root.Id) is not { } rootLayout) continue;
            if (root.EditorHidden && !opt.IncludeEditorHidden) continue;
            var st = stateFor(root);
            var pp = Fluid(ResolveFor(root, layerRes.BreakpointOf(root.Id), st), layerRes, root);
            var rootRect = ToRect(rootLayout);
            nodes.Add(new SceneNode { Object = root, Layer = layer, Rect = rootRect, Props = pp, State = st,
                Placement = PlacementKind.Root,
                ParentBox = new Rect(0, 0, width, Math.Max(1, layerRes.Height)),
                Depth = 0 });
            AddChildren(nodes, root, pp, rootRect, layerRes, layer, opt, stateFor, shown, opt.Breakpoint,
                depth: 1, ox: 0, oy: 0, resolve: ResolveFor);
        }

        size = new Size(width, Math.Max(contentHeight, 1));
        return nodes;
    }

    private static void AddChildren(List<SceneNode> nodes, ContainerObject parent,
        ResolvedProps pp, Rect parentRect, LayoutResult res, Layer layer, Options opt,
        Func<SlideObject, string?> stateFor, Func<SlideObject, bool> shown, Breakpoint bp, int depth,
        double ox, double oy, Func<SlideObject, Breakpoint, string?, ResolvedProps> resolve, Rect? clip = null)
    {
        // The padding box CHILDREN are placed in. A FLOW container's children go INSIDE its
        // padding, so its guide frame is inset by the padding insets. An absolute container
        // places every child by rect, so its padding never moves anything and the guide
        // frame is the box inside its border.
        Insets pad = LayoutRules.ContentInset(pp);
        var border = LayoutRules.Border(pp);
        // Children of an absolute container are reported as Static, not Absolute; Absolute is
        // reserved for Full-mode roots.
        PlacementKind placement = pp.Mode == ContainerMode.Static ? PlacementKind.Static : PlacementKind.Flow;
        Rect paddingBox = pp.Mode == ContainerMode.Static
            ? new Rect(parentRect.X + border, parentRect.Y + border,
                Math.Max(0, parentRect.Width - 2 * border), Math.Max(0, parentRect.Height - 2 * border))
            : new Rect(parentRect.X + pad.Left, parentRect.Y + pad.Top,
                Math.Max(0, parentRect.Width - pad.Horizontal), Math.Max(0, parentRect.Height - pad.Vertical));

        // A panel with a Scroll wrapper lays its content out at its FULL height and slides
        // the lot up by the current offset. Children sit on the SAME node list, in the SAME
        // world space, as everything else - so hit-testing, focus rings, materials and the
        // hover overlays all follow the scroll with no scroll-specific code in any of them.
        ScrollOptions? scroll = parent.Scroll;
        if (scroll is not null)
            (oy, clip) = ApplyScroll(nodes, parent, scroll, pp, parentRect, res, oy, clip);
        foreach (var raw in parent.Children)
        {
            // Children the layout did not place are skipped with their descendants, as are
            // editor-hidden and state-hidden ones.
            if (res.Get(raw.Id) is not { } cr) continue;
            if (raw.EditorHidden && !opt.IncludeEditorHidden) continue;
            if (!shown(raw)) continue;
            var st = stateFor(raw);
            // A child responds to the WIDTH THE PARENT GAVE IT, not to the global
            // breakpoint.
            var cp = Fluid(resolve(raw, res.BreakpointOf(raw.Id), st), res, raw);
            // Layout rects are relative to the layer's layout; ox and oy carry the root offset
            // plus any scroll shift. Negative sizes are clamped to zero so no Rect constructor
            // throws.
            var rect = new Rect(cr.X + ox, cr.Y + oy, Math.Max(0, cr.Width), Math.Max(0, cr.Height));
            nodes.Add(new SceneNode { Object = raw, Layer = layer, Parent = parent, Rect = rect, Props = cp, State = st,
                Placement = placement, ParentBox = paddingBox, ParentProps = pp,
                Depth = depth, Clip = clip });
            if (raw is ContainerObject c)
            {
                // The same layout result serves every nesting level; only the depth, offsets and
                // clip change.
                AddChildren(nodes, c, cp, rect, res, layer, opt, stateFor, shown, bp,
                    depth + 1, ox, oy, resolve, clip);
            }
        }
    }

    /// <summary>
    /// The viewport clip and the content offset for a container's own scroll.
    /// </summary>
    private static (double oy, Rect? clip) ApplyScroll(List<SceneNode> nodes, ContainerObject panel,
        ScrollOptions scroll, ResolvedProps pp, Rect frame, LayoutResult res, double oy, Rect? clip)
    {
        Insets pad = LayoutRules.ContentInset(pp);
        // Children's bottoms are in the layout's own frame; adding oy lifts them into the same
        // world frame as the panel's rect, so the comparison with frame.Bottom holds even inside
        // an already scrolled panel. No placed child gives a bottom of just oy.
        double contentBottom = panel.Children
            .Select(c => res.Get(c.Id)).Where(r => r is not null)
            .Select(r => r!.Value.Y + r.Value.Height)
            .DefaultIfEmpty(0).Max() + oy;
        double max = Core.Interactions.ScrollModel.MaxScroll(contentBottom, frame.Bottom, pad.Bottom);
        double offset = Core.Interactions.ScrollModel.PreviewOffset(scroll, max);

        // Only the node just added for this panel gets the extent; a panel whose own node was
        // filtered out, or the root case where something else came last, gets none. Content height
        // is the frame plus the scrollable overflow, e.g. frame 300 with max 120 gives 420.
        if (nodes.Count > 0 && ReferenceEquals(nodes[^1].Object, panel))
            nodes[^1].Scroll = new ScrollExtent(max, offset, Math.Max(frame.Height, frame.Height + max));

        // RevealContent keeps the offset at zero and adds no clip, so the whole laid-out column
        // shows and stays hittable; the computed extent is still recorded above.
        if (scroll.RevealContent) return (oy, clip);
        // Nested scroll panels narrow the clip: the child's viewport is the overlap of every
        // enclosing frame, never the inner frame alone.
        var inner = clip is { } prev ? Rect.Intersect(prev, frame) : frame;
        // Content moves up by the offset, e.g. offset 80 shifts a child laid out at Y 500 to Y 420
        // in world space.
        return (oy - offset, inner);
    }

    /// <summary>A frozen font scale breaks responsive hierarchy: a 72px headline on a 2000px
    /// desktop and a 390px phone must end at different sizes. Only fluid types respond.</summary>
    private static ResolvedProps Fluid(ResolvedProps r, LayoutResult res, SlideObject o)
        => FluidType.IsFluid(r) ? r with { FontScale = res.FontScaleOf(o.Id) } : r;

    /// <summary>The state an object starts in; null for the default "Normal" state.</summary>
    public static string? InitialStateOf(SlideObject o)
        => string.Equals(o.InitialState, "Normal", StringComparison.OrdinalIgnoreCase) ? null : o.InitialState;

    private static Rect ToRect(LayoutRect r) => new(r.X, r.Y, Math.Max(0, r.Width), Math.Max(0, r.Height));
}
