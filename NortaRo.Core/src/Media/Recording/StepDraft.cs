namespace NortaRo.Core.Media.Recording;

/// <summary>
/// One step of a lesson as the editor holds it: a picture, the point on it, the
/// caption spoken over it, and any text typed during the step.
/// </summary>
public sealed record StepDraft(string Picture, double X, double Y, string Caption, string? TypedText = null, string? Id = null);
