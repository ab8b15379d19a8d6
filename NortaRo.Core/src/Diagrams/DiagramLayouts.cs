namespace NortaRo.Core.Diagrams;

/// <summary>
/// The eleven built-in Diagram layouts, keyed by type.
/// </summary>
public static class DiagramLayouts
{
    /// <summary>The narrowest width a layout is computed at.</summary>
    public const double MinWidth = 120;

    /// <summary>The width a Compact placement is computed at.</summary>
    public const double CompactWidth = 360;

    /// <summary>
    /// Returns a fresh list copy on every call.
    /// </summary>
    public static IReadOnlyCollection<IDiagramLayout> All => Map.Values.ToList();

    /// <summary>
    /// Throws for a type with no registered layout.
    /// </summary>
    public static IDiagramLayout For(DiagramType type) => Map[type];

    /// <summary>Convenience: outline -> placed layout in one call.</summary>
    public static DiagramLayoutResult Compute(DiagramType type, string outline,
        double width, double fontSize, bool compact, bool rounded)
        => For(type).Layout(DiagramOutline.Parse(outline), new DiagramLayoutInput(
            Math.Max(MinWidth, width), Math.Clamp(fontSize, 8, 96), compact, rounded));

    /// <summary>
    /// The Compact placement at <see cref="CompactWidth"/> when the type
    /// stacks when compact, null otherwise.
    /// </summary>
    public static DiagramLayoutResult? ComputeCompact(DiagramType type, string outline,
        double fontSize, bool rounded)
        => For(type).StacksWhenCompact
            ? Compute(type, outline, CompactWidth, fontSize, true, rounded)
            : null;

    /// <summary>
    /// ToDictionary throws if two layouts report the same type, so each type must appear once.
    /// </summary>
    private static readonly IReadOnlyDictionary<DiagramType, IDiagramLayout> Map =
        new IDiagramLayout[]
        {
            new ProcessHorizontalLayout(),
            new ProcessVerticalLayout(),
            new ProcessChevronLayout(),
            new CycleLayout(),
            new HierarchyLayout(),
            new ListBulletedLayout(),
            new ListCardsLayout(),
            new TimelineLayout(),
            new PyramidLayout(),
            new VennLayout(),
            new MatrixLayout(),
        }.ToDictionary(l => l.Type);
}
