namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>How far a media file should be compressed.</summary>
public enum MediaQuality { Original, High, Medium, Low }
