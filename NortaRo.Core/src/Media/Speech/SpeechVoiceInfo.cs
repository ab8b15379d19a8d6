#nullable enable

namespace NortaRo.Core.Media.Speech;

/// <summary>
/// One voice a speech reader offers, named independently of the operating system API so the rest of the
/// program (the UI, the command line, the course format) never speaks WinRT or Piper model file names.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="Id"/> is the opaque identifier the reader itself understands. For the Piper reader it is
/// the voice's key (the model's file name without its <c>.onnx</c>). It is what a course records when it
/// asks for a <em>specific</em> voice.
/// </para>
/// <para>
/// <see cref="LanguageCode"/> is the culture code ("fr-FR", "de-DE") and <see cref="LanguageName"/>
/// the name in English ("French", "German"). They come from the API when it offers them (Windows
/// voices) and are otherwise worked out from the voice's key.
/// </para>
/// </remarks>
public sealed record SpeechVoiceInfo(
    string Engine,
    string Id,
    string DisplayName,
    string? LanguageCode,
    string? LanguageName)
{
    /// <summary>
    /// Lists and pickers that show a voice through ToString display its name.
    /// </summary>
    public override string ToString() => DisplayName;
}
