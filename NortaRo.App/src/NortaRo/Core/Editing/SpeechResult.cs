namespace NortaRo.Core.Editing;

/// <summary>
/// What a finished speech task returns.
/// </summary>
/// <param name="Path">The audio file the task produced.</param>
/// <param name="Text">Exactly what was spoken.</param>
/// <param name="Voice">The voice that produced it.</param>
/// <param name="Rate">The speed the task asked for (0 = normal).</param>
/// <param name="FollowNotes">Whether the selection was followed through the page's notes.</param>
/// <param name="Engine">Which engine produced the audio.</param>
public sealed record SpeechResult(string Path, string Text, string? Voice, int Rate = 0,
    bool FollowNotes = false, string? Engine = null);
