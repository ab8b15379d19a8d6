namespace NortaRo.Core.Media.Recording;

/// <summary>
/// FullScreen (also called Screen) is the default value of an unset target.
/// </summary>
public enum RecordingTarget { FullScreen, Window, Region, Camera, Screen = FullScreen }
