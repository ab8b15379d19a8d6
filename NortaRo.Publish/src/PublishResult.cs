namespace NortaRo.Publish;

/// <summary>Paths produced by the publisher (all absolute)</summary>
public sealed record PublishResult(
    string OutputDirectory,
    string ZipPath,
    string EntryFile,
    IReadOnlyList<string> Warnings,
    ImageOptimizationSummary? Images = null)
{
    /// <summary>Per-file byte breakdown of what was actually written.</summary>
    public PublishSizeReport? Sizes { get; init; }

    /// <summary>Path of the machine-readable size report written beside the output. Null when not requested.</summary>
    public string? SizeReportPath { get; init; }
}
