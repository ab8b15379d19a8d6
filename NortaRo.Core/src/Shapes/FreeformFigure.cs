namespace NortaRo.Core.Shapes;

/// <summary>One anchor of a freeform figure: its point, its incoming and outgoing handles, and its kind.</summary>
public readonly record struct FreeformNode(PointD P, PointD? In = null, PointD? Out = null,
    FreeformPointKind Kind = FreeformPointKind.Corner);

/// <summary>One subpath of a freeform outline: its anchors in order, and whether it closes back to the first.</summary>
public sealed record FreeformFigure(IReadOnlyList<FreeformNode> Nodes, bool Closed)
{
    /// <summary>The segments between anchors; a closed figure has one more, from the last anchor back to the first.</summary>
    public int SegmentCount => Nodes.Count < 2 ? 0 : Closed ? Nodes.Count : Nodes.Count - 1;

    /// <summary>A segment is curved when its start has an outgoing handle and its end an incoming one.</summary>
    public bool IsCurved(int seg) =>
        Nodes[seg].Out is not null && Nodes[(seg + 1) % Nodes.Count].In is not null;
}
