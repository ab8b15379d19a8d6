using System;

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
}
