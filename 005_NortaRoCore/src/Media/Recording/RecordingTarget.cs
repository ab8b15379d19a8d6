namespace NortaRo.Core.Media.Recording;

/// <summary>
/// FullScreen is the default value of an unset target.
/// </summary>
public enum RecordingTarget { FullScreen, Window, Region, Camera }
