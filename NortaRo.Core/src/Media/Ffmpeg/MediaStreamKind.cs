/*
 * The four kinds of stream a media file can hold; Video is the default.
 */
namespace NortaRo.Core.Media.Ffmpeg;

public enum MediaStreamKind { Video, Audio, Subtitle, Data }
