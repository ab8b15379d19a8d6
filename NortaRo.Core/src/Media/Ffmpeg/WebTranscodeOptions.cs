namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>
/// Choices for converting a source to something that plays in the app. The
/// defaults are the safe, broadly-supported pair: H.264 video in MP4 with
/// AAC audio, MP3 audio. The VP9/WebM option is for authors who want the
/// smaller file and accept that not every viewer can play it.
/// </summary>
public sealed record WebTranscodeOptions
{
    public WebVideoFormat VideoFormat { get; init; } = WebVideoFormat.Mp4H264;

    public WebAudioFormat AudioFormat { get; init; } = WebAudioFormat.Mp3;

    public MediaQuality Quality { get; init; } = MediaQuality.High;

    public bool NormalizeLoudness { get; init; }

    /// <summary>
    /// The output file extension for the chosen formats.
    /// </summary>
    public string OutputExtension(bool hasVideo) => hasVideo
        ? VideoFormat == WebVideoFormat.WebmVp9 ? ".webm" : ".mp4"
        : AudioFormat switch { WebAudioFormat.Aac => ".m4a", WebAudioFormat.Opus => ".ogg", _ => ".mp3" };
}
