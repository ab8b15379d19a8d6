namespace NortaRo.App.Services.Media;

/// <summary>How recorded narration is stored: at high quality (uncompressed), or balanced, which
/// is compressed to MP3 when ffmpeg is found.</summary>
public enum NarrationFormat
{
    High,
    Balanced,

    /// <summary>The balanced format, named for the file it becomes.</summary>
    Mp3 = Balanced,
}
