namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>
/// Runs ffmpeg for the authoring operations — make-it-web conversion, edits,
/// filter graphs and compression. Reads source media and writes a new file.
/// </summary>
public interface IMediaTranscoder
{
    /// <summary>
    /// Check this before calling the operations below.
    /// </summary>
    bool IsAvailable { get; }

    /// <summary>
    /// Import's "make it web" step.
    /// </summary>
    Task TranscodeToWebAsync(string input, string output, WebTranscodeOptions options, MediaInfo info,
        IProgress<double>? progress = null, CancellationToken ct = default);

    /// <summary>
    /// Applies an edit to a media file.
    /// </summary>
    Task EditAsync(string input, string output, MediaEditSpec spec, MediaInfo info,
        IProgress<double>? progress = null, CancellationToken ct = default);

    /// <summary>
    /// The caller builds the whole argument list; expectedSeconds is the duration that progress is
    /// measured against.
    /// </summary>
    Task RunGraphAsync(IReadOnlyList<string> arguments, string output, double expectedSeconds,
        IProgress<double>? progress = null, CancellationToken ct = default);

    /// <summary>
    /// The bool result lets a caller tell whether compression happened, unlike the other
    /// operations, which return no value.
    /// </summary>
    Task<bool> CompressAsync(string input, string output, MediaQuality quality, MediaInfo info,
        IProgress<double>? progress = null, CancellationToken ct = default);
}
