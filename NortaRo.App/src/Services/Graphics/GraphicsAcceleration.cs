using NortaRo.Core.Media.Ffmpeg;
using NortaRo.Imaging.Magick;
using NortaRo.Wpf.Controls;
using System.IO;
using System.Text.Json;
using System.Runtime.InteropServices;
using Serilog;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace NortaRo.App.Services.Graphics;

/// <summary>
/// How the interface is drawn: pushed to the graphics card, or left to the processor.
///
/// <para>
/// The pipeline can only be selected before the first visual is created, which makes this a start-up
/// decision: the preference is read from the settings file directly.
/// </para>
/// </summary>
public static class GraphicsAcceleration
{
    /// <summary>Forces the software pipeline for this start-up only, ignoring the saved setting.</summary>
    public const string SoftwareSwitch = "--software-rendering";

    /// <summary>The same escape hatch for launchers that cannot pass an argument. Set it to anything but <c>0</c>.</summary>
    public const string SoftwareVariable = "NORTARO_SOFTWARE_RENDERING";

    /// <summary>Whether hardware acceleration was *asked for*, independently of whether it was actually possible.</summary>
    public static bool Preferred { get; private set; } = true;

    /// <summary>Whether the software pipeline was forced for this start-up by the command line or the environment.</summary>
    public static bool ForcedSoftware { get; private set; }

    /// <summary>Whether the interface is drawn by the graphics card.</summary>
    public static bool Enabled => Preferred && !ForcedSoftware;

    /// <summary>Raised when the preference changes, so open documents can redraw without restarting.</summary>
    public static event EventHandler? Changed;

    /// <summary>
    /// The probe for the hardware video encoder this machine's FFmpeg offers, whose verdict the
    /// report shows.
    /// </summary>
    public static IHardwareEncoderProbe? EncoderProbe { get; set; }

    /// <summary>
    /// The switch is matched without regard to case. Any non-empty variable value except "0" forces
    /// software, so "false" also forces it.
    /// </summary>
    public static bool IsSoftwareForced(IEnumerable<string?> args, string? variable)
        => args.Any(a => string.Equals(a, SoftwareSwitch, StringComparison.OrdinalIgnoreCase))
           || variable is { Length: > 0 } v and not "0";

    /// <summary>
    /// The preference as the settings file stores it, or hardware on when there is nothing to read.
    ///
    /// <para>
    /// A missing or unreadable file means the defaults apply; refusing to start because a teacher's
    /// settings file is corrupt would be worse than ignoring the file once.
    /// </para>
    /// </summary>
    public static bool ReadPreference(string settingsFile)
    {
        try
        {
            // Every missing or unreadable case returns true, so a broken file never turns
            // acceleration off.
            if (!File.Exists(settingsFile)) return true;
            using var json = JsonDocument.Parse(File.ReadAllText(settingsFile));
            // Only two levels are searched, section then setting, and the first matching name wins
            // whatever section it is in.
            foreach (var section in json.RootElement.EnumerateObject())
            foreach (var setting in section.Value.EnumerateObject())
            {
                // Only an explicit JSON false turns acceleration off; true, null, numbers or
                // strings all keep it on.
                if (string.Equals(setting.Name, nameof(EditorSettings.UseHardwareAcceleration), StringComparison.OrdinalIgnoreCase))
                    return setting.Value.ValueKind != JsonValueKind.False;
            }

            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException or InvalidOperationException)
        {
            return true;
        }
    }

    /// <summary>Call this before any <see cref="Window"/> is created.</summary>
    public static void Initialize(string settingsFile)
    {
        // The forced flag is set before Apply, because Enabled reads it when choosing the render
        // mode.
        ForcedSoftware = IsSoftwareForced(Environment.GetCommandLineArgs(), Environment.GetEnvironmentVariable(SoftwareVariable));
        Apply(ReadPreference(settingsFile));
    }

    /// <summary>Applies a preference and tells document windows to redraw.</summary>
    public static void Apply(bool preferred)
    {
        // Compared before the assignment so Changed fires only on a real change; Initialize at
        // start-up does not fire it, since Preferred starts out true.
        var changed = preferred != Preferred;
        Preferred = preferred;
        // WPF reads this process-wide mode when the first visual is created, which is why
        // Initialize must run before any window.
        RenderOptions.ProcessRenderMode = Enabled ? RenderMode.Default : RenderMode.SoftwareOnly;
        // The canvas cache and OpenCL in Magick follow the same Enabled flag, so a forced software
        // start keeps them off too.
        SlideCanvas.UseCompositionCache = Enabled;
        MagickAcceleration.UseOpenCL = Enabled;
        if (changed) Changed?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>
    /// The command-line switches that make the embedded browser draw with or without the graphics card.
    /// </summary>
    public static string BrowserArguments(bool enabled)
        => enabled ? "--force_high_performance_gpu" : "--disable-gpu --disable-gpu-compositing";

    /// <summary>Everything the settings page reports about how drawing is going.</summary>
    public static GraphicsReport Report()
        => new(PrimaryAdapterName(), RenderCapability.Tier >> 16, Enabled, ForcedSoftware,
            EncoderProbe?.Known);

    /// <summary>The adapter driving the primary display, or the first one found.</summary>
    public static string PrimaryAdapterName()
    {
        try
        {
            var names = new List<string>();
            for (uint i = 0; i < 16; i++)
            {
                // cb must hold the struct size before each call, or the function rejects the
                // buffer.
                var device = new DisplayDevice { cb = Marshal.SizeOf<DisplayDevice>() };
                // A false return means there is no adapter at this index, which ends the list; the
                // loop stops at 16 at most.
                if (!EnumDisplayDevices(null, i, ref device, 0)) break;
                // The primary adapter is returned at once; the others are kept only as a fallback
                // in the order found.
                if ((device.StateFlags & PrimaryDevice) != 0 && !string.IsNullOrWhiteSpace(device.DeviceString))
                    return device.DeviceString.Trim();
                if (!string.IsNullOrWhiteSpace(device.DeviceString)) names.Add(device.DeviceString.Trim());
            }

            return names.FirstOrDefault() ?? "Unknown";
        }
        catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException or ExternalException)
        {
            return "Unknown";
        }
    }

    /// <summary>
    /// The state flag that marks the device attached to the primary desktop.
    /// </summary>
    private const int PrimaryDevice = 0x00000004;

    /// <summary>
    /// The field order, Unicode strings and the 32 and 128 character sizes must match the native
    /// layout for the W entry point.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DisplayDevice
    {
        public int cb;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string DeviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceString;
        public int StateFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceKey;
    }

    /// <summary>
    /// The search is kept to System32 so user32.dll is never loaded from the application folder.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "EnumDisplayDevicesW", CharSet = CharSet.Unicode)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    private static extern bool EnumDisplayDevices(string? device, uint index, ref DisplayDevice info, uint flags);
}
