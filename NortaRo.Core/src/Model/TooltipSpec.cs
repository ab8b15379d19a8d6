namespace NortaRo.Core.Model;

/// <summary>
/// Hover/focus tooltip content for a slide object.
/// </summary>
public sealed record TooltipSpec
{
    /// <summary>Maximum hover delay in ms.</summary>
    public const int MaxDelayMs = 5000;

    /// <summary>Default hover delay in ms.</summary>
    public const int DefaultDelayMs = 400;

    public string Text { get; set; } = string.Empty;
    public TooltipPlacement Placement { get; set; }
    /// <summary>
    /// Stored as entered, even out of range; read EffectiveDelayMs for the clamped value, e.g. 9000
    /// gives 5000 and -20 gives 0.
    /// </summary>
    public int DelayMs { get; set; } = DefaultDelayMs;

    /// <summary>
    /// Whitespace-only text counts as no text.
    /// </summary>
    public bool HasText => !string.IsNullOrWhiteSpace(Text);

    /// <summary><see cref="DelayMs"/> clamped to 0..<see cref="MaxDelayMs"/>.</summary>
    public int EffectiveDelayMs => Math.Clamp(DelayMs, 0, MaxDelayMs);
}
