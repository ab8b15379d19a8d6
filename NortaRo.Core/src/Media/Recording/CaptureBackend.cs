namespace NortaRo.Core.Media.Recording;

/// <summary>
/// Auto (also called Automatic) is the default value, so an unset backend reads as Auto.
/// </summary>
public enum CaptureBackend { Auto, Gdi, DesktopDuplication, Automatic = Auto }
