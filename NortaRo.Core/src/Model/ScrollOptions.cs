/*
 * Immutable scroll settings with value equality; only ShowScrollbar defaults to true.
 */
namespace NortaRo.Core.Model;

/// <summary>Scrolling options.</summary>
public sealed record ScrollOptions
{
    public bool ShowScrollbar { get; init; } = true;
    public double PreviewOffset { get; init; }
    public bool RevealContent { get; init; }
}
