namespace NortaRo.Core.Localization;

/// <summary>One line to translate in the exchange format (a <c>trans-unit</c>).</summary>
/// <param name="Id">The slot key, e.g. "slide:i-…:text" — round-trips back to its project field.</param>
/// <param name="Source">The text as authored by the course writer (plain text).</param>
/// <param name="Target">The translation; empty until someone or something fills it in.</param>
/// <param name="State">Where the translation is in the workflow; see <see cref="TranslationState"/>.
/// </param>
/// <param name="Note">
/// Context for the translator — e.g. "Slide 3 \"Passive voice\", textbox" — so the unit can be
/// understood without the course in front of them.
/// </param>
public sealed record TranslationUnit(
    string Id, string Source, string Target, TranslationState State, string? Note = null);

/// <summary>
/// Everything read back from a translation file: the units plus the document-level notes
/// translation tools record alongside them (languages, glossary, warnings).
/// </summary>
public sealed class TranslationDocument
{
    /// <summary>The language the course was authored in — "en" unless the file says otherwise.</summary>
    public string SourceLanguage { get; set; } = "en";

    /// <summary>
    /// Empty until the target language is known.
    /// </summary>
    public string TargetLanguage { get; set; } = string.Empty;
    public List<TranslationUnit> Units { get; set; } = [];
    /// <summary>
    /// Terms that translation tools are told to leave as they are.
    /// </summary>
    public List<string> DoNotTranslate { get; set; } = [];
    /// <summary>
    /// Problems noted while reading that did not make the file unreadable.
    /// </summary>
    public List<string> Warnings { get; set; } = [];
}

/// <summary>
/// A translation file that is broken rather than merely partial.  Carries the underlying
/// error as its inner exception.
/// </summary>
public sealed class TranslationFormatException(string message, Exception? inner = null)
    : Exception(message, inner);

/// <summary>
/// Hard ceilings for translation files, so an untrusted file cannot make us allocate without
/// bound.
/// </summary>
public static class TranslationLimits
{
    /// <summary>The largest translation file worth reading — 64 MB.</summary>
    public const long MaxFileBytes = 64L * 1024 * 1024;

    /// <summary>The most trans-units one file may carry.</summary>
    public const int MaxUnits = 200_000;

    /// <summary>The longest text one trans-unit may carry.</summary>
    public const int MaxUnitChars = 1_000_000;

    /// <summary>Refuses an oversized translation file before any reader touches it.</summary>
    public static void CheckSize(Stream s)
    {
        // A stream that cannot seek is let through here; its size is checked by MaxUnits and
        // MaxUnitChars, if at all.
        if (s.CanSeek && s.Length > MaxFileBytes)
            throw new TranslationFormatException("The translation file is too large.");
    }
}
