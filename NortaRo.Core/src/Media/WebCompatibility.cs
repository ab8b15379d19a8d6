using NortaRo.Core.Media.Ffmpeg;

namespace NortaRo.Core.Media;

/// <summary>
/// Whether a media file plays directly in an HTML5 <c>&lt;video&gt;</c>/<c>&lt;audio&gt;</c>
/// element, plus a human-readable reason for every way it doesn't — the reasons
/// are written as sentences.
/// </summary>
public sealed record WebCompatibility(bool IsWebFriendly, IReadOnlyList<string> Warnings)
{
    // MP4 (H.264 + AAC) and WebM (VP8/VP9/AV1) are the only two video containers
    // every major browser handles in one element; the other legacy containers
    // (AVI, MOV, MKV, 3GP) don't play in any engine reliably.
    private static readonly HashSet<string> WebVideoCodecs =
        new(StringComparer.OrdinalIgnoreCase) { "h264", "vp8", "vp9", "av1" };

    private static readonly HashSet<string> WebAudioCodecs =
        new(StringComparer.OrdinalIgnoreCase)
        {
            "aac", "mp3", "opus", "vorbis", "flac",
            // Raw WAV reports as PCM ffmpeg-side; listing the common widths keeps a
            // clean WAV from looking like it needs recoding.
            "pcm_s16le", "pcm_u8", "pcm_s24le",
        };

    private static readonly HashSet<string> Mp4Extensions =
        new(StringComparer.OrdinalIgnoreCase) { ".mp4", ".m4v", ".m4a" };

    private static readonly HashSet<string> WebmExtensions =
        new(StringComparer.OrdinalIgnoreCase) { ".webm" };

    private static readonly HashSet<string> AudioExtensions =
        new(StringComparer.OrdinalIgnoreCase) { ".mp3", ".wav", ".ogg", ".opus", ".m4a", ".flac" };

    /// <summary>
    /// Judges <paramref name="info"/> by what the streams already told
    /// <c>MediaProbeParser</c>; nothing here decodes the file, so it is both fast and
    /// deterministic.
    /// <paramref name="extension"/> is the file's own extension (with the leading
    /// dot, e.g. ".mp4") — the container name ffmpeg reports is too coarse to draw
    /// the mp4-vs-webm line on its own (notably, it reports "matroska,webm" for both
    /// .mkv and .webm).
    /// </summary>
    public static WebCompatibility Evaluate(MediaInfo info, string extension)
    {
        var warnings = new List<string>();
        var ext = extension.ToLowerInvariant();

        var video = info.Video;
        if (video is not null)
        {
            if (!WebVideoCodecs.Contains(video.Codec))
            {
                // The codec set is compared without regard to case.
                warnings.Add($"The video codec \"{video.Codec}\" does not play in most browsers.");
            }
            else if (video.Codec.Equals("h264", StringComparison.OrdinalIgnoreCase) &&
                     video.PixelFormat is not null &&
                     !IsPixelFormat(video.PixelFormat, "yuv420p") &&
                     !IsPixelFormat(video.PixelFormat, "yuvj420p"))
            {
                // High/High10/High 4:2:2/High 4:4:4 are spec-valid but not universally
                // supported; 4:2:0 8-bit is the only format+codec pair every browser
                // is guaranteed to decode.
                warnings.Add($"The H.264 pixel format \"{video.PixelFormat}\" (10-bit or 4:2:2/4:4:4) does not play in most browsers.");
            }

            // The extension and the reported container must agree: a .mkv reporting
            // "matroska,webm" fails because ".mkv" is in neither extension set.
            var containerOk = (Mp4Extensions.Contains(ext) && info.Containers.Contains("mp4")) ||
                              (WebmExtensions.Contains(ext) && info.Containers.Contains("webm"));
            if (!containerOk)
            {
                warnings.Add($"The \"{ext}\" container is not supported by browsers; MP4 or WebM is.");
            }
        }
        else if (info.HasAudio && !AudioExtensions.Contains(ext))
        {
            warnings.Add($"The \"{ext}\" audio file type is not supported by all browsers; MP3, AAC or Ogg is.");
        }

        var audio = info.Audio;
        if (audio is not null && !WebAudioCodecs.Contains(audio.Codec))
        {
            warnings.Add($"The audio codec \"{audio.Codec}\" does not play in most browsers.");
        }

        // Even a file with no streams gets a warning, so IsWebFriendly is false for it.
        if (!info.HasVideo && !info.HasAudio)
        {
            warnings.Add("The file has no audio or video stream.");
        }

        // The file counts as web friendly only when no check added a warning.
        return new WebCompatibility(warnings.Count == 0, warnings);
    }

    private static bool IsPixelFormat(string pixelFormat, string name) =>
        pixelFormat.StartsWith(name, StringComparison.OrdinalIgnoreCase) &&
        (pixelFormat.Length == name.Length || !char.IsLetterOrDigit(pixelFormat[name.Length]));
}
