using NortaRo.Core;
using ImageMagick;

namespace NortaRo.Imaging.Magick;

/// <summary>
/// Whether Magick.NET runs image-processor work on the GPU (OpenCL).
///
/// A flag rather than a constructor argument: <see cref="MagickImageProcessor"/> is long-lived and the
/// switch belongs to a Settings page.
/// </summary>
public static class MagickAcceleration
{
    private static volatile bool s_useOpenCL;
    private static volatile bool s_initialized;

    /// <summary>Runs image work on the GPU through OpenCL.</summary>
    public static bool UseOpenCL
    {
        get => s_useOpenCL;
        set
        {
            s_useOpenCL = value;
            // Before initialization the preference is only stored; Initialized() applies it once
            // ImageMagick is up, so an early setting never touches OpenCL.
            if (s_initialized)
                Apply();
        }
    }

    /// <summary>Whether GPU (OpenCL) acceleration is actually in effect.</summary>
    public static bool IsActive => s_initialized && OpenCL.IsEnabled;

    internal static void Initialized()
    {
        s_initialized = true;
        Apply();
    }

    static void Apply()
    {
        // Any failure to switch is swallowed here, so IsActive reads the library's own flag rather
        // than the stored preference.
        try
        {
            OpenCL.IsEnabled = s_useOpenCL;
        }
        catch (MagickException) { }     // no usable OpenCL device
        catch (DllNotFoundException) { }
        catch (InvalidOperationException) { }
    }
}
