namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>
/// Whether a picked media file is imported as-is or converted on import.
/// </summary>
public enum ImportConversionMode
{
    /// <summary>
    /// Never is the first member, so it is the default value of an unset field of this type.
    /// </summary>
    Never,
    Ask,
    WhenNeeded,
    Always,

    /// <summary>Convert what needs it without asking.</summary>
    Auto = WhenNeeded,

    /// <summary>Keep the file as chosen.</summary>
    Original = Never,
    KeepOriginal = Never,
}
