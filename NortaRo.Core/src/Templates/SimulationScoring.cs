namespace NortaRo.Core.Templates;

/// <summary>
/// Re-usable scoring description for software simulations: whether an
/// exercise has a Try Me and/or a Test Me exercise, which ones are graded, and
/// how many points the whole simulation is worth.
/// </summary>
public sealed record SimulationScoring(
    bool HasTryMe,
    bool TryMeGraded,
    bool HasTestMe,
    bool TestMeGraded,
    double Points = 10d);
