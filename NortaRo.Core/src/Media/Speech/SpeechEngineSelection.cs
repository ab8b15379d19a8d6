using System;
using System.Collections.Generic;
using System.Linq;

namespace NortaRo.Core.Media.Speech;

/// <summary>
/// Decides whether an override can be honoured, without touching the machine: every input is
/// named, so the decision is the same wherever it is asked and testable on its own. Asking the
/// machine which voices it has is the caller's job, because that is the one part that is not
/// deterministic.
/// </summary>
public static class SpeechEngineSelection
{
    /// <summary>
    /// Resolves an override.
    /// </summary>
    /// <param name="engine">The engine the override names, or <see langword="null"/>.</param>
    /// <param name="voice">The voice the override names, or <see langword="null"/>.</param>
    /// <param name="windowsVoices">
    /// The voices Windows has installed, whichever kind of voice each one is. Only consulted
    /// when the override names no engine.
    /// </param>
    /// <param name="piperEngineInstalled">Whether the Piper runtime is installed.</param>
    /// <param name="piperVoices">The Piper voices that are downloaded, each as <c>locale/name</c>.</param>
    public static SpeechVoiceChoice Resolve(
        string? engine,
        string? voice,
        IReadOnlyCollection<string> windowsVoices,
        bool piperEngineInstalled,
        IReadOnlyCollection<string> piperVoices)
    {
        ArgumentNullException.ThrowIfNull(windowsVoices);
        ArgumentNullException.ThrowIfNull(piperVoices);

        // Normalize returns null both for no engine and for an engine this version does not know,
        // so both fall through to the Windows voice check below.
        var canonical = SpeechEngines.Normalize(engine);
        if (canonical is null)
        {
            // No engine to honour. A voice that is not there cannot be asked for, and saying so
            // is better than handing Speech Manager a voice name it will only report back.
            return voice is not null && !windowsVoices.Contains(voice)
                ? new SpeechVoiceChoice(null, null, true,
                    $"The voice \"{voice}\" is not installed on this computer; the default voice is used.")
                : new SpeechVoiceChoice(null, voice, true, null);
        }

        // Only Piper can be honoured; any other known engine fails rather than falling back, so
        // the export stops instead of speaking with a different engine.
        if (canonical != "piper")
            return new SpeechVoiceChoice(canonical, voice, false,
                $"The speech engine \"{canonical}\" is not available in this version of NortaRo.");

        if (!piperEngineInstalled)
            return new SpeechVoiceChoice(canonical, voice, false,
                "The Piper engine is not installed. Open Text to Speech > Get more voices to download it.");

        // A missing voice reports as an empty name in quotes, since Piper has no default voice to
        // fall back to here.
        if (voice is null || !piperVoices.Contains(voice))
            return new SpeechVoiceChoice(canonical, voice, false,
                $"The Piper voice \"{voice}\" is not downloaded. Open Text to Speech > Get more voices to download it.");

        // Piper voices are matched exactly as locale/name; a bare name never matches.
        return new SpeechVoiceChoice(canonical, voice, true, null);
    }
}
