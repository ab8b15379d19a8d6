using NortaRo.Core.Model;
using NortaRo.Core.Responsive;

namespace NortaRo.Layout;

/// <summary>Inputs to one layout solve.</summary>
public sealed class LayoutOptions
{
    /// <summary>
    /// The breakpoint the slide is laid out for. <c>null</c> evaluates rules against each element's
    /// declared baseline (its value at its own design breakpoint).
    /// </summary>
    public Breakpoint? Breakpoint { get; init; }

    /// <summary>Project settings governing the responsive behaviour; defaults when <c>null</c>.</summary>
    public ResponsiveSettings? Settings { get; init; }

    /// <summary>
    /// The height of the viewport in slide pixels, for slides with a per-breakpoint height mode.
    /// </summary>
    public double? ViewportHeight { get; init; }

    /// <summary>
    /// Measures the intrinsic size of content-sized objects. The editor supplies one backed by its font
    /// metrics, so a button grows with its label as it does on screen.
    /// </summary>
    public IContentMeasurer? Measurer { get; init; }

    /// <summary>
    /// The slide's height behaviour.
    /// </summary>
    public SlideHeightMode? HeightMode { get; init; }

    /// <summary>
    /// Resolves an object's properties at a breakpoint, in place of the default resolution.
    /// </summary>
    public Func<SlideObject, Breakpoint, ResolvedProps>? Resolver { get; init; }

    /// <summary>Whether an object is laid out at all.</summary>
    public Func<SlideObject, bool>? Shown { get; init; }

    /// <summary>
    /// An optional height allowance for matching children's heights, in slide pixels.
    /// </summary>
    public double? MatchHeight { get; init; }
}

/// <summary>
/// The outcome of laying one frame out: a rectangle for every placed object, keyed by its stable
/// <see cref="ModelObject.Id"/>, plus the ids removed from flow as hidden.
/// </summary>
public sealed class LayoutResult
{
    /// <summary>
    /// The collections are kept, not copied, so a caller must not change them after building the
    /// result. A missing font-scale or breakpoint map becomes an empty one, and lookups fall back
    /// to defaults.
    /// </summary>
    internal LayoutResult(Breakpoint breakpoint, double width, double height,
        Dictionary<string, LayoutRect> rects, HashSet<string> hidden,
        Dictionary<string, double>? fontScales = null, Dictionary<string, Breakpoint>? breakpoints = null)
    {
        Breakpoint = breakpoint;
        Width = width;
        Height = height;
        Rects = rects;
        HiddenIds = hidden;
        FontScales = fontScales ?? new Dictionary<string, double>();
        Breakpoints = breakpoints ?? new Dictionary<string, Breakpoint>();
    }

    /// <summary>
    /// The per-object font scale the solve settled on. Objects not listed were not scaled.
    /// </summary>
    public IReadOnlyDictionary<string, double> FontScales { get; }

    /// <summary>
    /// The breakpoint each laid-out object resolved its properties at. Objects not listed resolved at
    /// <see cref="Breakpoint"/>.
    /// </summary>
    public IReadOnlyDictionary<string, Breakpoint> Breakpoints { get; }

    /// <summary>The font scale applied to an object's text, 1 when it was not scaled.</summary>
    public double FontScaleOf(string id) => FontScales.TryGetValue(id, out var s) ? s : 1;

    /// <summary>The breakpoint an object was resolved at this solve.</summary>
    public Breakpoint BreakpointOf(string id) => Breakpoints.TryGetValue(id, out var b) ? b : Breakpoint;

    /// <summary>
    /// The breakpoint the solve ran at. BreakpointOf falls back to it for objects without their own
    /// entry.
    /// </summary>
    public Breakpoint Breakpoint { get; }
    public double Width { get; }
    public double Height { get; }
    public IReadOnlyDictionary<string, LayoutRect> Rects { get; }
    /// <summary>
    /// Hidden ids are removed from flow, so they have no rect, and Get returns null for them.
    /// </summary>
    public IReadOnlySet<string> HiddenIds { get; }

    /// <summary>
    /// Returns null for unplaced ids. The indexer below throws for them instead.
    /// </summary>
    public LayoutRect? Get(string id) => Rects.TryGetValue(id, out var r) ? r : null;

    public LayoutRect this[string id] => Rects[id];
}
