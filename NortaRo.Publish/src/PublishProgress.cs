namespace NortaRo.Publish;

/// <summary>Progress update consumed by the editor's output panel.</summary>
public sealed record PublishProgress(double Fraction, string Message);
