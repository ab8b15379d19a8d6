using NortaRo.Core.Model;

namespace NortaRo.Core.Commands;

/// <summary>
/// An item is still in use. Carries every slide that uses it so the caller can name them;
/// <see cref="Exception.Message"/> is still a complete sentence for callers that just want text.
/// </summary>
public sealed class InUseException(string message, IReadOnlyList<Slide> slides) : InvalidOperationException(message)
{
    /// <summary>
    /// Every slide that uses the item; the message already names the problem for callers that
    /// ignore this list.
    /// </summary>
    public IReadOnlyList<Slide> Slides { get; } = slides;
}
