/*
 * Holds the settings for exporting chosen slides as a video, with defaults, and clamps the
 * requested width into the allowed range.
 */
using NortaRo.Core.Media.Ffmpeg;

namespace NortaRo.Core.Export;

public sealed record CourseVideoOptions(
    IReadOnlyList<string> SlideIds,
    string OutputPath,
    int Width = 1280,
    int Fps = 30,
    MediaQuality Quality = MediaQuality.High,
    double DefaultSlideSeconds = 5,
    bool IncludeAudio = true,
    bool AnimateCursor = true)
{
    public const int MinWidth = 320;
    public const int MaxWidth = 3840;

    public static readonly IReadOnlyList<int> FrameRates = [10, 15, 24, 30, 60];

    /// <summary>
    /// Out-of-range widths snap to the nearest bound: 100 becomes 320, 5000 becomes 3840.
    /// </summary>
    public int EffectiveWidth => Math.Clamp(Width, MinWidth, MaxWidth);
}
