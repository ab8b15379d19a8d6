namespace NortaRo.Core.Import;

/// <summary>
/// Question text written for pasting into the quizzes editor, with the number of questions written
/// and the ones that were skipped.
/// </summary>
public sealed record QuestionTextExport(string Text, int Written, IReadOnlyList<string> Skipped);
