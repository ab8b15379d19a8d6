namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>
/// The first member of each enum is its default, here Mp4H264 and Mp3.
/// </summary>
public enum WebVideoFormat { Mp4H264, WebmVp9 }
public enum WebAudioFormat { Mp3, Aac, Opus }
