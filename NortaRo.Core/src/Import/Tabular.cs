namespace NortaRo.Core.Import;

/// <summary>The question fields a spreadsheet column can be mapped to (see <see cref="ColumnMapping"/>).</summary>
public enum QuestionField
{
    Type,
    Question,
    Correct,
    CorrectFeedback,
    IncorrectFeedback,
    Points,
    Attempts,
    Shuffle,
    Tolerance,
    Tags,
    Difficulty,
}

/// <summary>Rows read from a spreadsheet or question file, before they become questions.</summary>
public sealed class Table
{
    public IReadOnlyList<string> Headers { get; init; } = [];

    /// <summary>The data rows (header excluded), one cell per column.</summary>
    public List<string[]> Rows { get; init; } = [];

    /// <summary>The file row (or question) number of each row, for reports.</summary>
    public List<int> RowNumbers { get; init; } = [];

    /// <summary>Problems with the file as a whole.</summary>
    public List<string> Warnings { get; } = [];
}

/// <summary>Caps on untrusted tabular input.</summary>
public sealed record TabularLimits(int MaxRows = 5000, int MaxColumns = 100, int MaxCellChars = 10_000, long MaxBytes = 20_000_000)
{
    public static TabularLimits Default { get; } = new();
}

/// <summary>A file that cannot be imported at all; the message is for the author.</summary>
public sealed class ImportException(string message, Exception? inner = null) : Exception(message, inner);
