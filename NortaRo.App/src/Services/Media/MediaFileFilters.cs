namespace NortaRo.App.Services.Media;

/// <summary>Common Windows Open/Save file filters for media imports.</summary>
public static class MediaFileFilters
{
    public const string Video = "Video files|*.mp4;*.m4v;*.webm;*.mov;*.mkv;*.avi;*.wmv;*.ogv|All files|*.*";
    public const string Audio = "Audio files|*.mp3;*.wav;*.m4a;*.aac;*.ogg;*.opus;*.flac;*.wma|All files|*.*";

    /// <summary>
    /// The media kind used for 360-degree video imports; it shares the video filter.
    /// </summary>
    public const string Video360Kind = "video360";

    /// <summary>
    /// Returns null for any other kind, so callers must handle having no filter.
    /// </summary>
    public static string For(string kind)
    {
        return kind switch
        {
            "video" or Video360Kind => Video,
            "audio" => Audio,
            _ => null
        };
    }
}
