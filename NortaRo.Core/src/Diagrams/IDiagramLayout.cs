namespace NortaRo.Core.Diagrams;

/// <summary>One diagram layout: places an outline's items as shapes and lines at a given width.</summary>
public interface IDiagramLayout
{
    /// <summary>The diagram type this layout draws.</summary>
    DiagramType Type { get; }

    /// <summary>Whether the Compact placement stacks the items into one column.</summary>
    bool StacksWhenCompact { get; }

    DiagramLayoutResult Layout(IReadOnlyList<DiagramItem> items, DiagramLayoutInput input);
}
