namespace NortaRo.Core.Media.Speech;

/// <summary>
/// The speech engine a voice override asks for, and how that request came out for the machine
/// walking the steps.
///
/// The override is global rather than per procedure: it follows the person from one procedure
/// to the next without being written into any of them, so what happens when the machine
/// reading the steps lacks what the override asks for is decided here, once, rather than left
/// to whichever surface happens to reach the voice.
/// </summary>
/// <param name="Engine">
/// The engine to use, spelled as <see cref="SpeechEngines"/> spells it.
/// <see langword="null"/> when the override names no engine, or names one this version of the
/// tool has not got: either way the procedure's own engine stands.
/// </param>
/// <param name="Voice">
/// The voice to use, whichever engine it belongs to. An override voice is carried across
/// engines untidied, so its <see cref="Engine"/> being missing does not lose the voice.
/// <see langword="null"/> when the override names no voice.
/// </param>
/// <param name="CanSpeak">
/// Whether the request as it stands can be honoured. <see langword="false"/> means the machine
/// cannot build the README from this procedure, so the export should say so and stop rather
/// than quietly build one that answers differently from the program beside it.
/// </param>
/// <param name="Problem">What is wrong, for the person who asked. <see langword="null"/> when it can speak.</param>
public sealed record SpeechVoiceChoice(string? Engine, string? Voice, bool CanSpeak, string? Problem);
