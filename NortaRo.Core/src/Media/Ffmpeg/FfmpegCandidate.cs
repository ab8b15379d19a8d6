namespace NortaRo.Core.Media.Ffmpeg;

/// <summary>
/// One resolved ffmpeg.exe candidate and where it was found.
/// </summary>
/// <param name="Path">Absolute path to the executable.</param>
/// <param name="Source">Where this candidate was found.</param>
public readonly record struct FfmpegCandidate(string Path, FfmpegSource Source);
