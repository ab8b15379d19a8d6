#nullable enable

using System;

namespace NortaRo.Core.Media.Speech;

/// <summary>
/// The places a course can get a voice from: what the operating system offers, named <c>windows</c>
/// or nothing, and <see cref="SpeechEngines.Piper"/>, the natural voices the program downloads and keeps.
/// The name is what an author types after <c>@speech</c>, nothing means the voice reading the course.
/// </summary>
public static class SpeechEngines
{
    public const string Piper = "piper";

    /// <summary>
    /// The engine an author wrote, lower cased and trimmed, or <c>null</c> when none was given or
    /// <c>windows</c> was written. Nothing unrecognised is mapped here, it goes where it was asked for
    /// and is never found.
    /// </summary>
    public static string? Normalize(string? engine)
    {
        // Null and blank both mean the voice reading the course, the same as windows.
        if (string.IsNullOrWhiteSpace(engine))
            return null;
        // The comparison ignores case but not surrounding spaces, so " windows " is trimmed and
        // returned as the engine "windows".
        if (string.Equals(engine, "windows", StringComparison.OrdinalIgnoreCase))
            return null;
        return engine.Trim().ToLowerInvariant();
    }
}

/// <summary>
/// What to read and how. <see cref="Engine"/> is <c>null</c> when the voice reading the course is asked
/// (<see cref="Voice"/> then names one it offers), and <see cref="SpeechEngines.Piper"/> when a voice of
/// its own is asked by id. <see cref="Rate"/> is the speed the author asked for.
/// </summary>
public sealed record SpeechRequest(string Text, string? Engine, string? Voice, int Rate);
