namespace NortaRo.Core.Media.Ffmpeg;

// Where the binary came from.
public enum FfmpegSource
{
    UserSetting,
    Path,
    AppFolder,
    Repository,

    // The same sources as the settings page names them.
    UserChosen = UserSetting,
    Installed = AppFolder,
    Application = Repository,
}

// A working ffmpeg. Version is the token after "version" in the -version output; VersionLine keeps the whole
// first line.
public sealed record FfmpegInfo(string Path, string Version, FfmpegSource Source, string VersionLine)
{
    /// <summary>
    /// For example "ffmpeg 6.1.1 (application folder)".
    /// </summary>
    public string Describe() => $"ffmpeg {Version} ({SourceText(Source)})";

    /// <summary>
    /// Path and any unlisted value both read as "PATH".
    /// </summary>
    public static string SourceText(FfmpegSource source) => source switch
    {
        FfmpegSource.UserSetting => "from the preferences",
        FfmpegSource.AppFolder => "application folder",
        FfmpegSource.Repository => "repository assets",
        _ => "PATH",
    };
}
