#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;

namespace NortaRo.Core.Media.Speech;

/// <summary>
/// Helpers for a voice's language, for sorting a voice list and for filtering it by language.
/// </summary>
public static class SpeechVoiceList
{
    public const string OtherLanguage = "Other";

    /// <summary>
    /// The language name for a culture code ("fr-FR" becomes "French"), or <see cref="OtherLanguage"/>
    /// when there is no code. A non-empty code that cannot be resolved is returned as it stands rather
    /// than lumped with <see cref="OtherLanguage"/>, because that bucket is for voices with no language.
    /// </summary>
    public static string LanguageName(string? code)
    {
        if (string.IsNullOrWhiteSpace(code))
            return OtherLanguage;
        try
        {
            // Keys like "en_US" use an underscore, which culture names do not accept.
            var culture = System.Globalization.CultureInfo.GetCultureInfo(code.Replace('_', '-'));
            // Some platforms return a culture with an "Unknown" name instead of throwing, so that
            // case is caught here too.
            return culture.EnglishName.StartsWith("Unknown", StringComparison.OrdinalIgnoreCase)
                ? code
                : culture.EnglishName;
        }
        catch (System.Globalization.CultureNotFoundException)
        {
            return code;
        }
    }

    /// <summary>The culture code in a WinRT Language attribute ("409" becomes "en-US"), empty when there is none.</summary>
    public static string LanguageCodeFromWindows(string? attribute)
    {
        var first = attribute?.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .FirstOrDefault();
        // The attribute is hexadecimal and only its first entry is used, e.g. "409;9" gives 0x409,
        // which is en-US.
        if (first is null || !int.TryParse(
                first, System.Globalization.NumberStyles.HexNumber,
                System.Globalization.CultureInfo.InvariantCulture, out var lcid))
            return string.Empty;
        try
        {
            return System.Globalization.CultureInfo.GetCultureInfo(lcid).Name;
        }
        catch (System.Globalization.CultureNotFoundException)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Sorts voices by language, then voices without an engine before the others, then by name.
    /// </summary>
    public static List<SpeechVoiceInfo> Sorted(IEnumerable<SpeechVoiceInfo> voices) =>
        voices.OrderBy(v => v.LanguageName, StringComparer.CurrentCultureIgnoreCase)
            .ThenBy(v => v.Engine != null ? 1 : 0)
            .ThenBy(v => v.DisplayName, StringComparer.CurrentCultureIgnoreCase)
            .ToList();

    /// <summary>The distinct language names from the voices, alphabetically.</summary>
    public static List<string> Languages(IEnumerable<SpeechVoiceInfo> voices) =>
        voices.Select(v => v.LanguageName).Distinct().OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase)
            .ToList();

    /// <summary>True when the voice belongs to <paramref name="language"/> (every voice when null).</summary>
    public static bool Matches(SpeechVoiceInfo voice, string? language)
    {
        ArgumentNullException.ThrowIfNull(voice);
        // An exact, case-sensitive match against the name shown, not the culture code.
        return language is null || voice.LanguageName == language;
    }

    /// <summary>
    /// The voice an author asked for, by engine and id (the voice reading the course when the engine is
    /// null). Null when no id is given or an id is named that nothing offers; the caller decides whether
    /// that is an error.
    /// </summary>
    public static SpeechVoiceInfo? Find(
        IEnumerable<SpeechVoiceInfo> voices, string? engine, string? id)
    {
        var normalized = SpeechEngines.Normalize(engine);
        // Engines are compared after normalizing, so "windows", blank and null all find the system
        // voices; ids must match exactly.
        return id is null
            ? null
            : voices.FirstOrDefault(v => v.Engine == normalized && v.Id == id);
    }
}
