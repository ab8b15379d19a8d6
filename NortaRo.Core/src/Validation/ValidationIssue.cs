/*
 * One finding: severity, message text and an optional affected element id.
 */
namespace NortaRo.Core.Validation;

public sealed record ValidationIssue(IssueSeverity Severity, string Message, string? ElementId = null);
