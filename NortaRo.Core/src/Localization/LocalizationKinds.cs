namespace NortaRo.Core.Localization;

/// <summary>What kind of course text a <see cref="TextSlot"/> carries; the translation browser groups by it.</summary>
public enum TextSlotKind
{
    Text,
    Title,
    Notes,
    AltText,
    Caption,
    Placeholder,
    QuizPrompt,
    QuizAnswer,
    QuizFeedback,
    TableCell,
    Glossary,
    Resource,
    PlayerLabel,
    ProjectInfo,
    Transcript,
}

/// <summary>Where a translation is in the workflow.</summary>
public enum TranslationState
{
    /// <summary>Not translated yet.</summary>
    Initial,
    Translated,
    Reviewed,
    Final,
    /// <summary>The slot is not shown in this language; it takes no translation.</summary>
    NotApplicable,
    /// <summary>The same as <see cref="Initial"/>.</summary>
    NotTranslated = Initial,
}

/// <summary>The parts of inline markup: text, a formatting span opening or closing, a line break.</summary>
public enum InlineNodeKind { Text, Open, Close, Break }

/// <summary>Reading direction of a language; Unspecified follows the language code.</summary>
public enum LanguageDirection { Unspecified, LeftToRight, RightToLeft }

/// <summary>How a course with several languages is published.</summary>
public enum LanguagePublishMode
{
    /// <summary>One package that carries every language, with a language picker.</summary>
    SinglePackage,
    /// <summary>One package per language.</summary>
    SeparatePackages,
    /// <summary>The same as <see cref="SinglePackage"/>.</summary>
    Combined = SinglePackage,
}

/// <summary>One area of the course that contributes translatable slots (see <see cref="TextSlots"/>).</summary>
public interface ITextSlotProvider
{
    /// <summary>The area's slots in authored order, with keys derived from the project alone.</summary>
    IEnumerable<TextSlot> GetSlots(Model.Project project);
}

/// <summary>A translation exchange file format (XLIFF, CSV, Word table).</summary>
public interface ITranslationFormat
{
    string Id { get; }
    string DisplayName { get; }
    string FileExtension { get; }
    bool CanRead { get; }

    /// <summary>Writes the document; the stream stays open.</summary>
    void Write(TranslationDocument document, Stream output);

    /// <summary>Reads a document; a broken file throws <see cref="TranslationFormatException"/>.</summary>
    TranslationDocument Read(Stream input);
}
