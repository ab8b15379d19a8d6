using NortaRo.Core.Model;

namespace NortaRo.Core.Import;

public enum IssueSeverity { Info, Warning, Error }

/// <summary>One problem found while reading imported data.</summary>
public sealed record ImportIssue(int Row, IssueSeverity Severity, string Message);

/// <summary>One data row, parsed or not.</summary>
public sealed class ImportedRow
{
    /// <summary>1-based spreadsheet row number (header is row 1).</summary>
    public int Row { get; init; }

    /// <summary>The built question, or null when the row failed.</summary>
    public QuizQuestionObject? Question { get; set; }

    /// <summary>
    /// Validity depends only on a built question; a row with warnings but a question still counts
    /// as valid.
    /// </summary>
    public bool IsValid => Question != null;

    public List<ImportIssue> Issues { get; } = new();
}

/// <summary>A whole import: built questions plus everything that wasn't clean.</summary>
public sealed class ImportReport
{
    public List<string> FileWarnings { get; } = new();
    public List<ImportedRow> Rows { get; } = new();

    /// <summary>The questions that parsed cleanly, in file order.</summary>
    public IEnumerable<QuizQuestionObject> Questions => Rows.Where(r => r.Question != null).Select(r => r.Question!);

    public int ValidCount => Rows.Count(r => r.IsValid);
    /// <summary>
    /// Every row without a question counts as skipped, whatever its issues say.
    /// </summary>
    public int ErrorCount => Rows.Count(r => !r.IsValid);

    /// <summary>Every row issue, in row order.</summary>
    public IEnumerable<ImportIssue> Issues => Rows.SelectMany(r => r.Issues);

    /// <summary>Plain-text summary for a dialog or log.</summary>
    public string ToText()
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine($"Imported {ValidCount} question(s); {ErrorCount} row(s) skipped.");
        foreach (var w in FileWarnings)
        {
            sb.AppendLine("File: " + w);
        }
        // File warnings come before row issues; rows without issues add no lines.
        foreach (var i in Issues)
        {
            sb.AppendLine($"Row {i.Row}: {i.Severity}: {i.Message}");
        }
        return sb.ToString();
    }
}
