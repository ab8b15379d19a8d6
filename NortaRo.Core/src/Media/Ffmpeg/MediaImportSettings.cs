namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>What the author asked for when choosing media for a course.</summary>
public sealed class MediaImportSettings
{
    /// <summary>How aggressively to convert.</summary>
    public ImportConversionMode Mode { get; set; } = ImportConversionMode.Ask;

    /// <summary>Output resolution when video is converted.</summary>
    public WebVideoFormat VideoFormat { get; set; }

    /// <summary>Audio format used when audio is converted.</summary>
    public WebAudioFormat AudioFormat { get; set; }

    /// <summary>High quality by default.</summary>
    public MediaQuality Quality { get; set; } = MediaQuality.High;

    /// <summary>
    /// Off unless set.
    /// </summary>
    public bool NormalizeLoudness { get; set; }

    /// <summary>
    /// Mode is not copied; it governs whether to convert, while the options describe only how.
    /// </summary>
    public WebTranscodeOptions ToOptions() => new()
    {
        VideoFormat = VideoFormat,
        AudioFormat = AudioFormat,
        Quality = Quality,
        NormalizeLoudness = NormalizeLoudness,
    };
}
