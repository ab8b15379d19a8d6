using NortaRo.Core.Media.Ffmpeg;
using NortaRo.Core.Model;

namespace NortaRo.Publish;

/// <summary>Choices for transcoding project media during publish.</summary>
public sealed record PublishMediaOptions
{
    /// <summary>The default for <see cref="ParallelJobs"/>.</summary>
    public const int DefaultParallelJobs = 2;

    public MediaQuality Quality { get; init; }
    public IMediaProbe? Probe { get; init; }
    public IMediaTranscoder? Transcoder { get; init; }
    /// <summary>
    /// Directory for transcode cache entries, shared across exports.
    /// </summary>
    public string? CacheDirectory { get; init; }
    /// <summary>
    /// Defaults to two concurrent jobs when not set.
    /// </summary>
    public int ParallelJobs { get; init; } = DefaultParallelJobs;

    /// <summary>
    /// Compression is on only with a quality other than Original and both a probe and a transcoder
    /// supplied; missing either leaves media untouched.
    /// </summary>
    public bool IsActive => Quality != MediaQuality.Original && Probe is not null && Transcoder is not null;
}

/// <summary>
/// Result of compressing a project's media for export.
/// </summary>
/// <param name="Files">asset id to the project-relative path used in the package</param>
/// <param name="Messages">warnings for files that could not be prepared</param>
public sealed record MediaCompressionResult(
    IReadOnlyDictionary<string, string> Files,
    IReadOnlyList<string> Messages);
