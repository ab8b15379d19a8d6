using System.Collections.ObjectModel;
using System.Text.Json;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace NortaRo.Core.Localization;

/// <summary>One course language: its code, its direction and its font.</summary>
public sealed class LanguageInfo : ObservableObject
{
    private LanguageDirection _direction;
    private string? _fontFamily;
    private string _code = "en";

    public string Code
    {
        get => _code;
        // Null becomes an empty code rather than being stored.
        set => SetProperty(ref _code, value ?? string.Empty);
    }

    /// <summary>LTR or RTL alignment of output.</summary>
    public LanguageDirection Direction
    {
        get => _direction;
        set => SetProperty(ref _direction, value);
    }

    /// <summary>Font family attached to the language so a non-Latin script or RTL text has the
    /// face it needs; the publish applies it to that language's copy. Null leaves the theme
    /// fonts untouched.</summary>
    public string? FontFamily
    {
        get => _fontFamily;
        set => SetProperty(ref _fontFamily, value);
    }

    /// <summary>Whether this language reads right to left: from <c>Direction</c> when it is
    /// set, else from the language code.</summary>
    public bool IsRightToLeft => Direction == LanguageDirection.RightToLeft
        || (Direction == LanguageDirection.Unspecified && LanguageCatalog.IsRightToLeft(Code));

    /// <summary>
    /// A detached copy, so a projected project can change its language info without touching the
    /// original's.
    /// </summary>
    public LanguageInfo Clone() => new() { Code = Code, Direction = Direction, FontFamily = FontFamily };
}

/// <summary>One translated text.</summary>
public sealed class TranslationEntry
{
    /// <summary>Empty = never translated, and publishing a language that still has a hole in
    /// it falls back to the source text for that slot and says so.</summary>
    public string Text { get; set; } = string.Empty;

    public TranslationState State { get; set; }

    /// <summary>What the source said when this translation was last made. Null on entries
    /// without a snapshot.</summary>
    public string? SourceSnapshot { get; set; }

    public TranslationEntry Clone() => new() { Text = Text, State = State, SourceSnapshot = SourceSnapshot };
}

/// <summary>The course's languages and translations: the source language, the declared
/// languages, publish exclusions and mode, and the translated texts.</summary>
public sealed class LocalizationData : ObservableObject
{
    private LanguagePublishMode _publishMode;
    private LanguageInfo _source = new();

    public LanguageInfo Source
    {
        get => _source;
        // Null is replaced by a fresh default language rather than stored.
        set => SetProperty(ref _source, value ?? new());
    }

    /// <summary>How the course's languages are published.</summary>
    public LanguagePublishMode PublishMode
    {
        get => _publishMode;
        set => SetProperty(ref _publishMode, value);
    }

    /// <summary>The translations, keyed by language code (qualified, ordinal-ignore-case).</summary>
    public Dictionary<string, Dictionary<string, TranslationEntry>> Translations { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Which languages the course is available in.</summary>
    public ObservableCollection<LanguageInfo> Languages { get; set; } = [];

    /// <summary>Language codes skipped on publish.</summary>
    public List<string> PublishExcluded { get; set; } = [];

    /// <summary>Per language, asset id → replacement asset id.</summary>
    public Dictionary<string, Dictionary<string, string>> MediaVariants { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Terms that stay verbatim across languages (product names, brand terms).</summary>
    public List<string> DoNotTranslate { get; set; } = [];

    /// <summary>Context for one slot's translator, keyed by slot. Not per language - the note
    /// explains the source the translator is reading.</summary>
    public Dictionary<string, string> TranslatorNotes { get; set; } = new(StringComparer.Ordinal);

    /// <summary>Translation memory per language.</summary>
    public Dictionary<string, Dictionary<string, string>> Memory { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The declared language with this code, compared ignoring case; null when none
    /// is declared.</summary>
    public LanguageInfo? Find(string code)
        => Languages.FirstOrDefault(l => string.Equals(l.Code, code, StringComparison.OrdinalIgnoreCase));
}
