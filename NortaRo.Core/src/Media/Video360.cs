#nullable enable
using NortaRo.Core.Interactions;
using NortaRo.Core.Media.Ffmpeg;
using NortaRo.Core.Model;

namespace NortaRo.Core.Media;

/// <summary>What a video's own metadata says about it.</summary>
/// <param name="FromMetadata">True when the container or codec DECLARED the video a sphere. False means
/// it was inferred from the frame's proportions, which is a guess and should be offered as one.</param>
public readonly record struct Video360Hint(bool Is360, VideoStereoLayout Stereo, bool FromMetadata)
{
    /// <summary>An ordinary, flat video — the default when nothing says otherwise.</summary>
    public static Video360Hint Flat { get; } = new(false, VideoStereoLayout.Mono, false);
}

/// <summary>
/// Detects 360 / VR videos and lays a <see cref="VideoObject"/> out as one.
/// </summary>
public static class Video360
{
    /// <summary>The name a 360 video object goes by.</summary>
    public const string ObjectName = "360 Video";

    /// <summary>
    /// What a probed file's own metadata says about it. Spherical metadata, when present, is the answer;
    /// otherwise the frame's proportions are the only evidence there is.
    /// </summary>
    public static Video360Hint Detect(MediaInfo? info)
    {
        var video = info?.Video;
        if (video is null) return Video360Hint.Flat;

        var stereo = ParseStereo(video.Stereo3D);
        var spherical = video.Spherical;
        if (spherical is not null)
            return spherical.Contains("equirectangular", StringComparison.Ordinal)
                ? new Video360Hint(true, stereo, true)
                : Video360Hint.Flat;   // cubemap / mesh: not supported
        // Info is known to be non-null here because its Video was read above.
        var (width, height) = (info!.DisplayWidth, info.DisplayHeight);   // the size as displayed, after rotation
        // A plain guess is always mono, since without a stereo tag there is no reason to halve the
        // frame.
        if (PanoramaMath.LooksEquirectangular(width, height)) return new Video360Hint(true, VideoStereoLayout.Mono, false);
        // Stereo frame-packing doubles the height (top/bottom) or the width (side by side), so with a stereo tag
        // one eye's half is checked as well.
        if (stereo == VideoStereoLayout.TopBottom && PanoramaMath.LooksEquirectangular(width, height / 2)) return new Video360Hint(true, stereo, false);
        if (stereo == VideoStereoLayout.SideBySide && PanoramaMath.LooksEquirectangular(width / 2, height)) return new Video360Hint(true, stereo, false);
        return Video360Hint.Flat;
    }

    /// <summary>What a stereo 3D description means for which half of the frame is which eye's.</summary>
    public static VideoStereoLayout ParseStereo(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return VideoStereoLayout.Mono;
        var value = text.ToLowerInvariant();
        // Checked before side by side.
        if (value.Contains("top", StringComparison.Ordinal) && value.Contains("bottom", StringComparison.Ordinal)) return VideoStereoLayout.TopBottom;
        if (value.Contains("side by side", StringComparison.Ordinal) || value.Contains("sbs", StringComparison.Ordinal)) return VideoStereoLayout.SideBySide;
        return VideoStereoLayout.Mono;
    }

    /// <summary>True for a 360 video that is not a web video and does not open in a new window.</summary>
    public static bool IsSphere(VideoObject video)
    {
        ArgumentNullException.ThrowIfNull(video);
        // Web videos and new-window videos cannot be shown as a sphere inside the slide.
        return video.Is360 && WebVideo.Of(video) is null && !video.ShowInNewWindow;
    }

    /// <summary>
    /// Turns <paramref name="video"/> into a 360 video laid out to fill the slide.
    /// </summary>
    /// <remarks>
    /// On a responsive slide it fills the width with a 16:9 aspect ratio and a minimum height; on a fixed slide
    /// it is placed at the origin with the slide's size.
    /// </remarks>
    public static void MakeSphere(VideoObject video, Slide slide, double slideWidth, double slideHeight,
        VideoStereoLayout stereo = VideoStereoLayout.Mono)
    {
        ArgumentNullException.ThrowIfNull(video);
        ArgumentNullException.ThrowIfNull(slide);
        video.Projection = VideoProjection.Equirectangular;
        video.Stereo = stereo;
        if (slide.Mode == SlideLayoutMode.Responsive)
        {
            video.WidthMode = SizeMode.Fill;
            video.HeightMode = SizeMode.Hug;
            video.Width = 100;
            // Zero removes the width cap so the video can fill the whole row.
            video.MaxWidth = 0;
            video.AlignSelf = AlignSelf.Auto;
            // The aspect ratio gives the hugging height something to follow.
            video.AspectRatio = Math.Round(16d / 9, 4);
            video.MinHeight = 320;
            return;
        }
        video.X = 0;
        video.Y = 0;
        video.Width = slideWidth > 0 ? slideWidth : 960;
        // With no slide height, a 960 wide video gets 540.
        video.Height = slideHeight > 0 ? slideHeight : Math.Round(video.Width * 9 / 16);   // falls back to 16:9
    }
}
