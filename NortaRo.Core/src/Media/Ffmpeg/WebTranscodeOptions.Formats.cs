namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>
/// The first member of each enum is its default, here Mp4H264 and Mp3. The other names of a format
/// (Mp4H264Aac and Mp4, Webm and WebM, M4a, Ogg) share its value.
/// </summary>
public enum WebVideoFormat { Mp4H264, WebmVp9, Mp4H264Aac = Mp4H264, Mp4 = Mp4H264, Webm = WebmVp9, WebM = WebmVp9 }
public enum WebAudioFormat { Mp3, Aac, Opus, M4a = Aac, Ogg = Opus }
