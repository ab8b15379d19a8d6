namespace NortaRo.Core.IO;

/// <summary>
/// One finding.
/// </summary>
public sealed record ProjectCheckItem(CheckSeverity Severity, string Message);
