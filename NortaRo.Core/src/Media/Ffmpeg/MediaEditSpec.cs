namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>A crop rectangle in source pixels.</summary>
public record struct CropRect(int X, int Y, int Width, int Height)
{
    /// <summary>
    /// Only the origin and size are checked here; a rectangle extending past the source frame still
    /// counts as valid.
    /// </summary>
    public bool IsValid => X >= 0 && Y >= 0 && Width > 0 && Height > 0;
}

/// <summary>
/// A non-destructive edit description: the export runs exactly what this
/// describes, so there is no second encoding pipeline to drift out of sync.
/// </summary>
public sealed record MediaEditSpec
{
    /// <summary>Seconds to cut from the front.</summary>
    public double TrimStart { get; init; }

    /// <summary>
    /// Absolute seconds (not an offset from the start) where the clip
    /// should end. Null leaves it running to the source end.
    /// </summary>
    public double? TrimEnd { get; init; }

    /// <summary>
    /// When true, re-encode rather than stream-copy. Cutting still works
    /// without it — picking exact frames at a non-keyframe start needs
    /// re-encoding. A cleanly pre-cut source can stream-copy.
    /// </summary>
    public bool ReEncode { get; init; }

    /// <summary>
    /// Fade lengths in seconds; any value above zero rules out a stream copy.
    /// </summary>
    public double FadeIn { get; init; }
    public double FadeOut { get; init; }

    /// <summary>
    /// Linear gain applied to the audio. Anything but 1 rules out a
    /// stream copy, since volume changes the decoded samples.
    /// </summary>
    public double Volume { get; init; } = 1.0;

    public CropRect? Crop { get; init; }
    /// <summary>
    /// Degrees; multiples of 360, including 0 and negatives such as -360, leave frames unchanged
    /// and allow a stream copy.
    /// </summary>
    public int Rotate { get; init; }
    /// <summary>
    /// Mute does not block a stream copy, because dropping the audio stream needs no decoding, but
    /// it does stop the edit being a no-op.
    /// </summary>
    public bool Mute { get; init; }

    /// <summary>
    /// Drop the video and encode an audio-only clip.
    /// </summary>
    public bool ExtractAudio { get; init; }

    /// <summary>The clip length after trim, given the source length.</summary>
    public double? ClipSeconds(double? sourceSeconds)
    {
        // TrimEnd is absolute, so trimming 5 to 20 gives 15 seconds; an end before the start
        // clamps to 0 rather than going negative.
        if (TrimEnd is { } end) return Math.Max(0, end - TrimStart);
        // With no TrimEnd and an unknown source length the clip length is unknown, so null is
        // returned.
        return sourceSeconds is { } s ? Math.Max(0, s - TrimStart) : null;
    }

    /// <summary>
    /// True when nothing here changes the decoded frames or samples, so a
    /// plain in-place trim can stream-copy instead of re-encoding, which
    /// keeps trimming fast and lossless.
    /// </summary>
    public bool CanStreamCopy =>
        !ReEncode && !ExtractAudio
        && Crop is null && Rotate % 360 == 0
        && FadeIn <= 0 && FadeOut <= 0
        && Math.Abs(Volume - 1.0) < 1e-6;

    /// <summary>
    /// True when nothing at all changes: not trimmed, not re-encoded, no
    /// fades, no crop, no rotation, no volume change, no mute, not an extract.
    /// </summary>
    public bool IsNoOp =>
        TrimStart <= 0 && TrimEnd is null && CanStreamCopy && !Mute;
}
