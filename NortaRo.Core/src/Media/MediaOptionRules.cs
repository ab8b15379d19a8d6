using NortaRo.Core.Model;

namespace NortaRo.Core.Media;

/// <summary>
/// Which settings a media object's own page offers, and the note shown when a setting
/// does not apply: a website video uses its host's player, and the browser's own player
/// handles playback and controls itself.
/// </summary>
public static class MediaOptionRules
{
    /// <summary>
    /// A link that plays a site's own player instead of the module's: YouTube and Vimeo.
    /// Files and any other address keep the module's player.
    /// </summary>
    public static bool IsWebVideo(MediaObject m) => WebVideo.Of(m) != null;

    /// <summary>Whether the object is a file played by the browser's own player.</summary>
    public static bool UsesBrowserPlayer(MediaObject m)
        => !IsWebVideo(m) && m.ControlsStyle == MediaControlsStyle.Browser;

    /// <summary>
    /// Whether the playback settings can be edited. The browser's own player decides
    /// them itself.
    /// </summary>
    public static bool CanEditPlayback(MediaObject m)
        => !UsesBrowserPlayer(m);

    /// <summary>
    /// Whether clicking the object can start it: only a video that is neither a website
    /// video nor played by the browser's own player.
    /// </summary>
    public static bool CanPlayOnClick(MediaObject m)
        => m is VideoObject && !IsWebVideo(m) && !UsesBrowserPlayer(m);

    /// <summary>
    /// Whether a video may be hidden while it is not playing. Audio has no frame to hide.
    /// </summary>
    public static bool CanHideWhenNotPlaying(MediaObject m)
        => m is VideoObject && !IsWebVideo(m);

    /// <summary>Whether a video may open in its own window.</summary>
    public static bool CanShowInNewWindow(MediaObject m)
        => m is VideoObject && !IsWebVideo(m);

    /// <summary>
    /// The size a video pops out at: its file's true size if known, else the object's own
    /// size, scaled down if needed so it fits within 1280 by 720. Null when neither is known.
    /// </summary>
    public static (int W, int H)? NewWindowSize(MediaObject m, Asset? file)
    {
        // The file's size is used only when both sides are known; otherwise both come from the
        // object, so width and height never mix sources.
        double w = file is { PixelWidth: > 0, PixelHeight: > 0 } ? file.PixelWidth : m.Width;
        double h = file is { PixelWidth: > 0, PixelHeight: > 0 } ? file.PixelHeight : m.Height;
        if (w <= 0 || h <= 0)
        {
            return null;
        }

        // The scale never exceeds 1, so small videos are not enlarged. For example 1920x1080 gives
        // 0.6667 and pops out at 1280x720.
        double s = Math.Min(1, Math.Min(1280 / w, 720 / h));
        return ((int)Math.Round(w * s), (int)Math.Round(h * s));
    }

    /// <summary>
    /// Whether the control style can be chosen: not while a site's player supplies the
    /// controls.
    /// </summary>
    public static bool CanEditControlStyle(MediaObject m)
        => !IsWebVideo(m);

    /// <summary>
    /// Whether the check boxes of the bar can be edited. Off controls have nothing to pick,
    /// and the browser's own player ignores any choice made here.
    /// </summary>
    public static bool CanEditControlParts(MediaObject m)
        => m is { ShowControls: true } && m.ControlsStyle == MediaControlsStyle.Custom && !IsWebVideo(m);

    /// <summary>
    /// Whether the starting level can be set. A website video plays at the host
    /// player's own volume.
    /// </summary>
    public static bool CanEditVolume(MediaObject m)
        => !IsWebVideo(m);

    /// <summary>The note under the playback settings of an object that plays itself.</summary>
    public static string? PlaybackLockedReason(MediaObject m)
        => UsesBrowserPlayer(m)
            ? "The browser player is chosen: it handles start, loop and controls itself. Choose the NortaRo bar to change these."
            : null;

    /// <summary>The note under the control style of a website video.</summary>
    public static string? ControlStyleLockedReason(MediaObject m)
        => IsWebVideo(m) ? "A website video (YouTube, Vimeo) always uses the host's player." : null;

    /// <summary>The note shown when the control parts would be ignored.</summary>
    public static string? ControlPartsLockedReason(MediaObject m)
    {
        // A website video is checked first, since its host player decides everything regardless of
        // style.
        if (IsWebVideo(m))
        {
            return "A website video (YouTube, Vimeo) uses the host's controls.";
        }

        if (m.ControlsStyle == MediaControlsStyle.Browser)
        {
            return "The browser player draws its own controls. Choose the NortaRo bar to pick the parts.";
        }

        // With the NortaRo bar chosen, the parts can only be locked by the controls being off.
        return m.ShowControls
            ? null
            : "Controls are off. Turn on Controls to pick the parts of the bar.";
    }

    /// <summary>The note under the starting level of a website video.</summary>
    public static string? VolumeLockedReason(MediaObject m)
        => IsWebVideo(m) ? "A website video plays at the host player's volume." : null;
}
