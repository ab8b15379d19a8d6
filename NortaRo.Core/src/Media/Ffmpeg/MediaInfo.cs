namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>
/// One probed stream; fields that don't apply to its Kind stay 0 or null, so a 0 Width means "not
/// video or unknown", never a real size.
/// </summary>
public sealed record MediaStreamInfo
{
    /// <summary>
    /// Index is stored as given and isn't checked against the position in Streams.
    /// </summary>
    public int Index { get; init; }
    /// <summary>
    /// Only Video and Audio are tested by MediaInfo; any other kind is kept in Streams but never
    /// chosen as primary.
    /// </summary>
    public MediaStreamKind Kind { get; init; }

    /// <summary>The codec name reported by ffprobe (e.g. "h264", "aac", "mp3").</summary>
    public string Codec { get; init; } = string.Empty;

    /// <summary>The profile reported by ffprobe (e.g. "High", "LC").</summary>
    public string? Profile { get; init; }

    /// <summary>Pixel format for video streams (e.g. "yuv420p"). Null for audio.</summary>
    public string? PixelFormat { get; init; }

    /// <summary>Frame width in pixels for video streams; 0 for audio.</summary>
    public int Width { get; init; }

    /// <summary>Frame height in pixels for video streams; 0 for audio.</summary>
    public int Height { get; init; }

    /// <summary>Frame rate in frames-per-second for video streams; 0 for audio.</summary>
    public double FramesPerSecond { get; init; }

    /// <summary>Audio sample rate in Hz (e.g. 48000, 44100); 0 for video.</summary>
    public int SampleRate { get; init; }

    /// <summary>Audio channel count (e.g. 2 for stereo); 0 for video.</summary>
    public int Channels { get; init; }

    /// <summary>Stream bitrate in kilobits per second reported by ffprobe; 0 if unknown.</summary>
    public int BitrateKbps { get; init; }

    /// <summary>Rotation in degrees clockwise (0, 90, 180, 270) for portrait phone videos.</summary>
    public int Rotation { get; init; }

    /// <summary>True for streams marked as attached pictures (e.g. album art embedded in mp3).</summary>
    public bool IsAttachedPicture { get; init; }

    /// <summary>Spherical projection metadata when this stream is 360°/VR video; null otherwise.</summary>
    public string? Spherical { get; init; }

    /// <summary>Stereoscopic 3D metadata when present (e.g. top/bottom); null for monoscopic.</summary>
    public string? Stereo3D { get; init; }
}

/// <summary>
/// Probe result for one file; Video, Audio, HasVideo, HasAudio and the display sizes are recomputed
/// from Streams on every read, so they always match the list and cost a scan each call.
/// </summary>
public sealed record MediaInfo
{
    /// <summary>
    /// The container name(s) reported by ffprobe (e.g. "mov,mp4,m4a,3gp,3g2,mj2").
    /// A single file commonly matches multiple demuxer aliases at once.
    /// </summary>
    public IReadOnlyList<string> Containers { get; init; } = Array.Empty<string>();

    /// <summary>Total duration of the media; null for static images or unknown-length sources.</summary>
    public TimeSpan? Duration { get; init; }

    /// <summary>Overall bitrate in kilobits per second; 0 if unknown.</summary>
    public int BitrateKbps { get; init; }

    /// <summary>
    /// Every visual/audio stream in the file in file order.
    /// </summary>
    public IReadOnlyList<MediaStreamInfo> Streams { get; init; } = Array.Empty<MediaStreamInfo>();

    // Convenience accessors for the common case of a single video + single audio stream.
    // Skips attached pictures (album art) when looking for the primary video track.
    public MediaStreamInfo? Video =>
        Streams.FirstOrDefault(s => s.Kind == MediaStreamKind.Video && !s.IsAttachedPicture);

    /// <summary>
    /// Picks the first audio stream in file order with no other filter, so with several tracks the
    /// earliest one wins, whatever its language or channel count.
    /// </summary>
    public MediaStreamInfo? Audio =>
        Streams.FirstOrDefault(s => s.Kind == MediaStreamKind.Audio);

    /// <summary>True when a non-attached-picture video stream was found.</summary>
    public bool HasVideo => Video is not null;

    /// <summary>True when at least one audio stream was found.</summary>
    public bool HasAudio => Audio is not null;

    // ---- display orientation -------------------------------------------

    /// <summary>
    /// Post-rotation display width. For a portrait phone video with
    /// Rotation=90, this returns the Height swapped over to width.
    /// </summary>
    public int DisplayWidth => Video?.Rotation is 90 or 270
        ? Video!.Height
        : (Video?.Width ?? 0);

    /// <summary>
    /// Post-rotation display height. Inverse of DisplayWidth for
    /// 90/270-degree rotations.
    /// </summary>
    public int DisplayHeight => Video?.Rotation is 90 or 270
        ? Video!.Width
        : (Video?.Height ?? 0);

    /// <summary>Duration in seconds; 0 if unknown.</summary>
    public double DurationSeconds => Duration?.TotalSeconds ?? 0;
}
