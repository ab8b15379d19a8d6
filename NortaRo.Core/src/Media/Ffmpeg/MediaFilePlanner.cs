using System;
using NortaRo.Core.Model;

namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>
/// A decided output file: the edit it comes from, the extension it gets, how it is produced,
/// and its title and name suffix.
/// </summary>
public sealed record MediaFilePlan(
    MediaEditSpec Spec,
    string Extension,
    MediaFileChange Change,
    string Title,
    string NameSuffix);

/// <summary>
/// Chooses output extensions. A file is never converted merely because its container is
/// unusual: a WebM cut stays WebM.
/// </summary>
public static class MediaFilePlanner
{
    /// <summary>WebM stays WebM; MP4 is the fallback for video and MP3 for audio.</summary>
    public static string ChooseExtension(string sourceExtension, bool isVideo)
    {
        // Lower-cased first so ".MP4" keeps its container rather than falling back, and the result
        // is always lower case.
        var ext = sourceExtension.ToLowerInvariant();
        // Any other video container, e.g. ".mkv" or ".mov", becomes ".mp4".
        if (isVideo) return ext is ".mp4" or ".webm" ? ext : ".mp4";
        // Audio keeps ".mp3", ".m4a", ".ogg" or ".wav"; anything else, e.g. ".flac", becomes
        // ".mp3".
        return ext is ".mp3" or ".m4a" or ".ogg" or ".wav" ? ext : ".mp3";
    }

    /// <summary>
    /// The quick trim: the object's kept span cut into a new file, with its fades and level baked
    /// in when <paramref name="bakeFadesAndVolume"/> is set. Null when that changes nothing.
    /// </summary>
    public static MediaFilePlan? Trim(MediaObject media, MediaInfo info, string sourceExtension, bool bakeFadesAndVolume)
    {
        ArgumentNullException.ThrowIfNull(media);
        ArgumentNullException.ThrowIfNull(info);
        double? length = info.Duration?.TotalSeconds;
        var (start, end) = MediaTrim.Resolve(media.TrimStart, media.TrimEnd, length);
        // An end at the file's own end (or an unknown length with no end set) leaves the tail open.
        double? trimEnd = media.TrimEnd is null || (length is > 0 && end >= length.Value - 0.001) ? null : end;
        bool trimmed = start > 0.001 || trimEnd is not null;
        bool fades = bakeFadesAndVolume && (media.FadeIn > 0 || media.FadeOut > 0);
        bool volume = bakeFadesAndVolume && Math.Abs(media.Volume - 1) > 1e-6;
        if (!trimmed && !fades && !volume) return null;

        var spec = new MediaEditSpec
        {
            TrimStart = trimmed ? start : 0,
            TrimEnd = trimEnd,
            FadeIn = fades ? media.FadeIn : 0,
            FadeOut = fades ? media.FadeOut : 0,
            Volume = volume ? media.Volume : 1.0,
        };
        var change = new MediaFileChange(spec.TrimStart, spec.ClipSeconds(length),
            TrimBaked: trimmed, FadesBaked: fades, VolumeBaked: volume);
        return new MediaFilePlan(spec, ChooseExtension(sourceExtension, info.HasVideo), change,
            trimmed ? "Trim" : "Bake Fades and Volume", trimmed ? "-trimmed" : "-edited");
    }
}
