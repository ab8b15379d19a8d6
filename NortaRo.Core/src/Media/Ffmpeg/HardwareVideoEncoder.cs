namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>The H.264 encoder a pass uses: software (None, also called Off) or a GPU encoder.</summary>
public enum HardwareVideoEncoder
{
    None = 0,
    Off = None,
    Nvenc = 1,
    Qsv = 2,
    Amf = 3,
}
