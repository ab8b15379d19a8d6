namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>How far a media file should be compressed. Balanced and Standard name Medium, Small names Low.</summary>
public enum MediaQuality { Original, High, Medium, Low, Balanced = Medium, Standard = Medium, Small = Low }
