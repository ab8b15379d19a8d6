namespace NortaRo.Core.Media.Recording;

/// <summary>
/// Auto is the default value, so an unset backend reads as Auto.
/// </summary>
public enum CaptureBackend { Auto, Gdi, DesktopDuplication }
