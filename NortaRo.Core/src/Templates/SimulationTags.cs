/*
 * Immutable records: one holds a click position and optional typed text under a group and step,
 * the other tallies edit counts.
 */
namespace NortaRo.Core.Templates;

public sealed record SimulationTag
{
    public string Group { get; init; } = string.Empty;
    public string Step { get; init; } = string.Empty;
    public SimulationMode Mode { get; init; }
    public double ClickX { get; init; }
    public double ClickY { get; init; }
    public string? TypedText { get; init; }
}

public sealed record SimulationEditResult(int Deleted, int Moved, int Recaptioned, int Rescored = 0)
{
    /// <summary>
    /// True only when all four counts are zero; an omitted Rescored counts as zero.
    /// </summary>
    public bool IsEmpty => Deleted == 0 && Moved == 0 && Recaptioned == 0 && Rescored == 0;
}
