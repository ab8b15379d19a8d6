using NortaRo.Core.Media.Editing;

namespace NortaRo.Core.Media;

/// <summary>
/// What an operation did to one media file's content.
/// </summary>
public sealed record MediaFileChange(double ShiftSeconds = 0, double? ClipSeconds = null,
    bool TrimBaked = false, bool FadesBaked = false, bool VolumeBaked = false,
    IMediaTimeMap? TimeMap = null)
{
    /// <summary>
    /// How far the file's content begins later (negative for earlier), in seconds.
    /// </summary>
    public double ShiftSeconds { get; init; } = ShiftSeconds;
    /// <summary>Where the file was clipped, in seconds, if it was.</summary>
    public double? ClipSeconds { get; init; } = ClipSeconds;
    /// <summary>
    /// Whether a trim was baked into the file.
    /// </summary>
    public bool TrimBaked { get; init; } = TrimBaked;
    /// <summary>Whether fades were baked into the file.</summary>
    public bool FadesBaked { get; init; } = FadesBaked;
    /// <summary>Whether a volume change was baked into the file.</summary>
    public bool VolumeBaked { get; init; } = VolumeBaked;
    /// <summary>
    /// The exact old→new media-time map the operation applied, if any.
    /// </summary>
    public IMediaTimeMap? TimeMap { get; init; } = TimeMap;
}
