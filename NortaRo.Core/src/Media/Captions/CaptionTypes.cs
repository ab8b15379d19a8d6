namespace NortaRo.Core.Media.Captions;

// Pure data and rules: no model, view, or undo dependencies, so import,
// synchronization, and export all share one timeline vocabulary.
public sealed record CaptionCueData(double Start, double End, string Text, string? Speaker = null)
{
  /// <summary>
  /// Negative spans read as zero length.
  /// </summary>
  public double Duration => Math.Max(0, this.End - this.Start);
}

public sealed record CaptionParseResult(IReadOnlyList<CaptionCueData> Cues, IReadOnlyList<string> Warnings);
