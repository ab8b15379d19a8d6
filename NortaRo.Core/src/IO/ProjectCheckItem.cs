namespace NortaRo.Core.IO;

/// <summary>
/// One finding.
/// </summary>
public sealed record ProjectCheckItem(CheckSeverity Severity, string Message);

/// <summary>How much a finding matters: a problem makes the project unhealthy, a note does not.</summary>
public enum CheckSeverity
{
    Note,
    Problem,
}
