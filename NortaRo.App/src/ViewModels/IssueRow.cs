using NortaRo.Core.Validation;

namespace NortaRo.App.ViewModels;

/// <summary>An issues-list row: display severity + where the problem is.</summary>
public sealed record IssueRow(IssueSeverity Severity, string Message, string ElementId, string Location)
{
    /// <summary>The severity as display text.</summary>
    public string SeverityText => Severity.ToString();
}
