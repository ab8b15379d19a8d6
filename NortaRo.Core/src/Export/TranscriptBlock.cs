namespace NortaRo.Core.Export;

/// <summary>One block of the transcript model — the renderer decides how each kind looks.</summary>
public sealed record TranscriptBlock(
    TranscriptBlockKind Kind,
    string Text = "",
    IReadOnlyList<IReadOnlyList<string>>? Rows = null,
    int Level = 0,
    bool HeaderRow = false);
