namespace NortaRo.Core.Services.Pronunguides;

/// <summary>
/// What is handed over to begin speaking — the text, the voice, the rate, whether to follow the page's
/// notes, the notes, whether editing is in progress, and the engine.
/// </summary>
public sealed record SpeechStart(string Text, string? Voice = null, int Rate = 0, bool FollowNotes = false,
    string? Notes = null, bool Editing = false, string? Engine = null);
