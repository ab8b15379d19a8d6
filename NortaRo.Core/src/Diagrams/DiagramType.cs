namespace NortaRo.Core.Diagrams;

/// <summary>The built-in diagram layouts; <see cref="ProcessHorizontal"/> is the default.</summary>
public enum DiagramType
{
    ProcessHorizontal,
    ProcessVertical,
    ProcessChevron,
    Cycle,
    Hierarchy,
    ListBulleted,
    ListCards,
    Timeline,
    Pyramid,
    Venn,
    Matrix,
}

/// <summary>Whether a diagram's shapes wear the accent on their body or only on their outline.</summary>
public enum DiagramStyle { Filled, Outline }
