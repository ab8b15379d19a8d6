using NortaRo.Core.Validation;

namespace NortaRo.Core.Accessibility;

/// <summary>One accessibility issue: a positionally-identified problem plus an optional ready-to-apply fix.</summary>
public sealed record A11yIssue(
    A11yRule Rule,
    IssueSeverity Severity,
    string Message,
    string? SlideId,
    string? ObjectId,
    string Location,
    A11yFix? Fix)
{
    /// <summary>Display name of this issue's rule.</summary>
    public string RuleName => A11yRuleNames.Name(Rule, null);
}
