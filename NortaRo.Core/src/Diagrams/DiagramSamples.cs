namespace NortaRo.Core.Diagrams;

/// <summary>One small example outline per type, shown greyed inside its picker card before the user
/// has entered any content of their own — so the card is a picture of the diagram, not a bare
/// label. This is a cue, not content the user is expected to keep.</summary>
public static class DiagramSamples
{
    /// <summary>The picker card's label.</summary>
    public static string Name(DiagramType type) => type switch
    {
        DiagramType.ProcessHorizontal => "Basic Process",
        DiagramType.ProcessVertical   => "Vertical Process",
        DiagramType.ProcessChevron    => "Chevron Process",
        DiagramType.Cycle             => "Cycle",
        DiagramType.Hierarchy         => "Hierarchy (Org Chart)",
        DiagramType.ListBulleted      => "Bulleted List",
        DiagramType.ListCards         => "Card List",
        DiagramType.Timeline          => "Timeline",
        DiagramType.Pyramid           => "Pyramid",
        DiagramType.Venn              => "Venn",
        _                             => "Matrix"
    };

    /// <summary>The greyed preview shape outline — shown verbatim in the picker card, no trailing
    /// guidance text.</summary>
    public static string Outline(DiagramType type) => type switch
    {
        DiagramType.ProcessHorizontal or DiagramType.ProcessVertical => "Plan\nBuild\nTest\nRelease",
        DiagramType.ProcessChevron                                   => "Discover\nDesign\nDevelop\nDeploy",
        DiagramType.Cycle                                            => "Plan\nDo\nCheck\nAct",
        DiagramType.Hierarchy                                        => "Director\n\tManager A\n\t\tTeam 1\n\t\tTeam 2\n\tManager B\n\t\tTeam 3",
        DiagramType.ListBulleted                                     => "First point\n\tDetail\nSecond point\nThird point",
        DiagramType.ListCards                                        => "Quality\n\tBuilt to last\nSpeed\n\tReady in days\nCare\n\tHuman support",
        DiagramType.Timeline                                         => "2022\n\tFounded\n2023\n\tFirst release\n2024\n\tGrowth\n2025\n\tGoing global",
        DiagramType.Pyramid                                          => "Vision\nStrategy\nTactics\nActions",
        DiagramType.Venn                                             => "Skills\nPassion\nDemand",
        _                                                            => "Urgent and important\nImportant\nUrgent\nNeither" // Matrix
    };

    /// <summary>A reasonable default canvas width per type: narrow for the column types
    /// (ProcessVertical, ListBulleted), medium for the centred figures. Every other type keeps
    /// the 16:9 default.</summary>
    public static double DefaultWidth(DiagramType type) => type switch
    {
        DiagramType.ProcessVertical or DiagramType.ListBulleted => 420,
        DiagramType.Cycle or DiagramType.Pyramid or DiagramType.Venn or DiagramType.Matrix => 520,
        _ => 760
    };
}
