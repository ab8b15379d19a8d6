namespace NortaRo.Core.Media.Captions;

/// <summary>Finds the spoken parts of a media file; <see cref="FfmpegSpeechDetector"/> is the program's detector.</summary>
public interface ISpeechDetector
{
    /// <summary>True when detection can run now.</summary>
    bool IsAvailable { get; }

    /// <summary>The speech regions of <paramref name="path"/>, whose length is <paramref name="duration"/> seconds.</summary>
    Task<IReadOnlyList<SpeechRegion>> DetectAsync(string path, double duration, SpeechDetectOptions options, CancellationToken ct = default);
}
