namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>
/// The encoder parameters behind a <see cref="MediaQuality"/> choice.
///
/// CRF is the realistic knob for a course: it holds perceptual quality
/// constant and lets bitrate follow the content, instead of asking an
/// author to guess kilobits for a slide with a talking head. The numbers
/// are deliberately web-shaped rather than archival — this produces a
/// deliverable, not a master.
/// </summary>
public readonly record struct QualityPreset(
    int CrfH264, int CrfVp9, int? MaxHeight, int AudioKbps)
{
    /// <summary>
    /// Any value other than Low or Medium, including unlisted ones, gets the High preset.
    /// </summary>
    public static QualityPreset For(MediaQuality quality) => quality switch
    {
        // Low scales down as well as crushes, because a course viewed on a
        // laptop rarely needs more, and the size saving dominates everything.
        MediaQuality.Low => new QualityPreset(28, 40, 480, 96),
        MediaQuality.Medium => new QualityPreset(24, 34, 720, 128),
        _ => new QualityPreset(20, 30, 1080, 160),
    };
}
