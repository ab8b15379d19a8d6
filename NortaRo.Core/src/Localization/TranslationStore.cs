using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Localization;

/// <summary>Which slots a translation export carries.</summary>
public enum ExportScope
{
    /// <summary>Every slot.</summary>
    All,
    /// <summary>Slots that are missing or whose translation is out of date.</summary>
    NeedsWork,
}

/// <summary>One slot of the translation table in one language.</summary>
public sealed record TranslationRow(
    string Key, TextSlotKind Kind, string Context, string Source, string Target,
    TranslationState State, bool IsMissing, bool IsOutdated);

/// <summary>Counts for one language: slots, not-applicable, missing, outdated, and the source
/// words of the missing and outdated slots.</summary>
public sealed record TranslationSummary(int Total, int NotApplicable, int Missing, int Outdated, int WordsToTranslate);

/// <summary>What importing a translation file would change; nothing is applied until
/// <see cref="TranslationStore.ApplyImport"/>.</summary>
public sealed class TranslationImportPlan
{
    public string Language { get; init; } = string.Empty;

    /// <summary>Slot key → the entry the import writes.</summary>
    public Dictionary<string, TranslationEntry?> Entries { get; } = new(StringComparer.Ordinal);

    /// <summary>Ids in the file that no slot of the project has.</summary>
    public List<string> Unmatched { get; } = [];

    /// <summary>Units the file carries with nothing new.</summary>
    public int Unchanged { get; set; }

    public List<string> Warnings { get; } = [];

    public int AppliedCount => Entries.Count;

    /// <summary>A short report for the author.</summary>
    public string Summarize()
    {
        var lines = new List<string>
        {
            $"{AppliedCount} translation{(AppliedCount == 1 ? "" : "s")} to apply to {Language}, {Unchanged} unchanged.",
        };
        if (Unmatched.Count > 0)
            lines.Add($"{Unmatched.Count} text{(Unmatched.Count == 1 ? "" : "s")} in the file match nothing in the project.");
        lines.AddRange(Warnings.Take(10));
        if (Warnings.Count > 10) lines.Add($"… and {Warnings.Count - 10} more warnings.");
        return string.Join("\n", lines);
    }
}

/// <summary>
/// Reads and edits the project's translations (<see cref="LocalizationData"/>): rows and
/// counts per language, undoable edits, export documents and import plans. Built on the
/// live project; cheap to create.
/// </summary>
public sealed class TranslationStore
{
    private readonly Project _project;

    public TranslationStore(Project project) => _project = project ?? throw new ArgumentNullException(nameof(project));

    private LocalizationData Data => _project.Localization;

    /// <summary>The language the course is authored in.</summary>
    public string SourceLanguage =>
        string.IsNullOrWhiteSpace(Data.Source.Code) ? (string.IsNullOrWhiteSpace(_project.Language) ? "en" : _project.Language) : Data.Source.Code;

    /// <summary>The languages the course is translated into.</summary>
    public IReadOnlyList<LanguageInfo> Targets => Data.Languages;

    /// <summary>Every translatable slot of the project.</summary>
    public IReadOnlyList<TextSlot> Slots() => TextSlots.Enumerate(_project);

    /// <summary>The stored entry of a slot in a language; null when there is none.</summary>
    public TranslationEntry? Entry(string language, string key) =>
        Data.Translations.TryGetValue(language, out var map) && map.TryGetValue(key, out var e) ? e : null;

    /// <summary>Whether the source changed since the translation was made (its snapshot differs).</summary>
    public static bool IsOutdated(TranslationEntry entry, string source) =>
        entry.State != TranslationState.NotApplicable && entry.Text.Length > 0 && entry.SourceSnapshot is not null
        && !string.Equals(InlineMarkup.ToPlainText(entry.SourceSnapshot).Trim(), InlineMarkup.ToPlainText(source).Trim(), StringComparison.Ordinal);

    private static bool IsMissing(TranslationEntry? e) =>
        e is null || (e.Text.Length == 0 && e.State != TranslationState.NotApplicable);

    /// <summary>One row per slot.</summary>
    public IReadOnlyList<TranslationRow> Rows(string language, IEnumerable<TextSlot> slots) =>
        slots.Select(s =>
        {
            var e = Entry(language, s.Key);
            return new TranslationRow(s.Key, s.Kind, s.Context, s.Source, e?.Text ?? string.Empty,
                e?.State ?? TranslationState.Initial, IsMissing(e), e is not null && IsOutdated(e, s.Source));
        }).ToList();

    /// <summary>The counts of one language.</summary>
    public TranslationSummary Summarize(string language)
    {
        int total = 0, na = 0, missing = 0, outdated = 0, words = 0;
        foreach (var s in Slots())
        {
            total++;
            var e = Entry(language, s.Key);
            if (e is { State: TranslationState.NotApplicable }) { na++; continue; }
            var isMissing = IsMissing(e);
            var isOutdated = !isMissing && IsOutdated(e!, s.Source);
            if (isMissing) missing++;
            if (isOutdated) outdated++;
            if (isMissing || isOutdated)
                words += InlineMarkup.ToPlainText(s.Source).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Length;
        }
        return new TranslationSummary(total, na, missing, outdated, words);
    }

    // ------------------------------------------------------------------ edits

    /// <summary>Writes one slot's translation; the snapshot records the current source.</summary>
    public IModelCommand SetTranslation(string language, TextSlot slot, string text, TranslationState state) =>
        new TranslationEditCommand(_project, language,
            new Dictionary<string, TranslationEntry?>(StringComparer.Ordinal)
            {
                [slot.Key] = new TranslationEntry { Text = text ?? string.Empty, State = state, SourceSnapshot = slot.Source },
            },
            "Edit Translation");

    /// <summary>Sets the state of existing (or new, empty) entries.</summary>
    public IModelCommand SetState(string language, IEnumerable<string> keys, TranslationState state)
    {
        var sources = Slots().ToDictionary(s => s.Key, s => s.Source, StringComparer.Ordinal);
        var changes = new Dictionary<string, TranslationEntry?>(StringComparer.Ordinal);
        foreach (var key in keys)
        {
            var e = Entry(language, key)?.Clone() ?? new TranslationEntry { SourceSnapshot = sources.GetValueOrDefault(key) };
            e.State = state;
            changes[key] = e;
        }
        return new TranslationEditCommand(_project, language, changes, "Set Translation State");
    }

    /// <summary>Marks every outdated translation of a language as current again.</summary>
    public IModelCommand AcceptOutdated(string language)
    {
        var changes = new Dictionary<string, TranslationEntry?>(StringComparer.Ordinal);
        foreach (var s in Slots())
            if (Entry(language, s.Key) is { } e && IsOutdated(e, s.Source))
            {
                var c = e.Clone();
                c.SourceSnapshot = s.Source;
                changes[s.Key] = c;
            }
        return new TranslationEditCommand(_project, language, changes, "Accept Outdated Translations");
    }

    /// <summary>
    /// Missing slots of a language whose source text already has a translation: another slot of
    /// the same language with the identical source, or the language's translation memory.
    /// </summary>
    public IReadOnlyList<(string Key, string Text)> IdenticalMatches(string language)
    {
        var slots = Slots();
        var known = new Dictionary<string, string>(StringComparer.Ordinal);
        if (Data.Memory.TryGetValue(language, out var memory))
            foreach (var (src, text) in memory)
                if (text.Length > 0) known[src] = text;
        foreach (var s in slots)
            if (Entry(language, s.Key) is { Text.Length: > 0 } e && e.State != TranslationState.NotApplicable && !IsOutdated(e, s.Source))
                known[s.Source] = e.Text;
        var result = new List<(string, string)>();
        foreach (var s in slots)
            if (IsMissing(Entry(language, s.Key)) && known.TryGetValue(s.Source, out var t))
                result.Add((s.Key, t));
        return result;
    }

    /// <summary>Fills the identical matches (state Translated, to be reviewed); null when there are none.</summary>
    public IModelCommand? FillIdentical(string language)
    {
        var matches = IdenticalMatches(language);
        if (matches.Count == 0) return null;
        var sources = Slots().ToDictionary(s => s.Key, s => s.Source, StringComparer.Ordinal);
        var changes = matches.ToDictionary(m => m.Key,
            m => (TranslationEntry?)new TranslationEntry { Text = m.Text, State = TranslationState.Translated, SourceSnapshot = sources[m.Key] },
            StringComparer.Ordinal);
        return new TranslationEditCommand(_project, language, changes, "Fill Identical Translations");
    }

    /// <summary>Declares a language (and fills its identical matches). Throws for a blank code,
    /// the source language or a language already declared.</summary>
    public IModelCommand AddLanguage(string code, LanguageDirection direction = LanguageDirection.Unspecified)
    {
        if (string.IsNullOrWhiteSpace(code)) throw new ArgumentException("Enter a language code.", nameof(code));
        if (string.Equals(code, SourceLanguage, StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException($"{code} is the language the course is written in.", nameof(code));
        if (Data.Find(code) is not null) throw new InvalidOperationException($"{code} is already a course language.");
        var info = new LanguageInfo { Code = code, Direction = direction };
        var add = new DelegateCommand("Add Language " + code,
            () => Data.Languages.Add(info),
            () => Data.Languages.Remove(info));
        var fill = FillIdentical(code);
        return fill is null ? add : new CompositeCommand("Add Language " + code, [add, fill]);
    }

    /// <summary>Removes a language and all of its translations (undoable).</summary>
    public IModelCommand RemoveLanguage(string language)
    {
        var info = Data.Find(language);
        var index = info is null ? -1 : Data.Languages.IndexOf(info);
        Data.Translations.TryGetValue(language, out var entries);
        Data.MediaVariants.TryGetValue(language, out var media);
        return new DelegateCommand("Remove Language " + language,
            () =>
            {
                if (info is not null) Data.Languages.Remove(info);
                Data.Translations.Remove(language);
                Data.MediaVariants.Remove(language);
                Data.PublishExcluded.RemoveAll(c => string.Equals(c, language, StringComparison.OrdinalIgnoreCase));
            },
            () =>
            {
                if (info is not null) Data.Languages.Insert(Math.Min(index, Data.Languages.Count), info);
                if (entries is not null) Data.Translations[language] = entries;
                if (media is not null) Data.MediaVariants[language] = media;
            });
    }

    /// <summary>Direction and font of the source language (null code) or of a declared language.</summary>
    public IModelCommand SetLanguageInfo(string? code, LanguageDirection direction, string? fontFamily)
    {
        var info = code is null ? Data.Source : Data.Find(code) ?? throw new ArgumentException($"{code} is not a course language.", nameof(code));
        var (oldDirection, oldFont) = (info.Direction, info.FontFamily);
        var font = string.IsNullOrWhiteSpace(fontFamily) ? null : fontFamily.Trim();
        return new DelegateCommand("Language Settings",
            () => { info.Direction = direction; info.FontFamily = font; },
            () => { info.Direction = oldDirection; info.FontFamily = oldFont; });
    }

    /// <summary>How several languages are published.</summary>
    public IModelCommand SetPublishMode(LanguagePublishMode mode)
    {
        var old = Data.PublishMode;
        return new DelegateCommand("Language Publishing", () => Data.PublishMode = mode, () => Data.PublishMode = old);
    }

    /// <summary>Replaces the do-not-translate terms; null when they are unchanged.</summary>
    public IModelCommand? SetDoNotTranslate(IEnumerable<string> terms)
    {
        var next = DoNotTranslateTerms.Normalize(terms);
        var old = Data.DoNotTranslate.ToList();
        if (old.SequenceEqual(next, StringComparer.Ordinal)) return null;
        return new DelegateCommand("Do Not Translate",
            () => Data.DoNotTranslate = next.ToList(),
            () => Data.DoNotTranslate = old.ToList());
    }

    /// <summary>The translator note of a slot; empty when there is none.</summary>
    public string TranslatorNote(string key) => Data.TranslatorNotes.GetValueOrDefault(key) ?? string.Empty;

    /// <summary>Sets (or, when blank, removes) a slot's translator note; null when unchanged.</summary>
    public IModelCommand? SetTranslatorNote(string key, string? note)
    {
        var next = string.IsNullOrWhiteSpace(note) ? null : note.Trim();
        var old = Data.TranslatorNotes.GetValueOrDefault(key);
        if (old == next) return null;
        void Write(string? v) { if (v is null) Data.TranslatorNotes.Remove(key); else Data.TranslatorNotes[key] = v; }
        return new DelegateCommand("Translator Note", () => Write(next), () => Write(old));
    }

    // ------------------------------------------------------------------ exchange

    /// <summary>The exchange document of one language (see <see cref="TranslationFormats"/>).</summary>
    public TranslationDocument CreateDocument(string language, ExportScope scope = ExportScope.All)
    {
        var doc = new TranslationDocument
        {
            SourceLanguage = SourceLanguage,
            TargetLanguage = language,
            DoNotTranslate = Data.DoNotTranslate.ToList(),
        };
        foreach (var row in Rows(language, Slots()))
        {
            if (scope == ExportScope.NeedsWork && !row.IsMissing && !row.IsOutdated) continue;
            var note = TranslatorNote(row.Key);
            doc.Units.Add(new TranslationUnit(row.Key, row.Source, row.Target,
                row.IsOutdated ? TranslationState.Initial : row.State,
                note.Length == 0 ? row.Context : row.Context + " — " + note));
        }
        return doc;
    }

    /// <summary>What importing a read document into a language would write.</summary>
    public TranslationImportPlan PlanImport(TranslationDocument document, string language)
    {
        ArgumentNullException.ThrowIfNull(document);
        var plan = new TranslationImportPlan { Language = language };
        plan.Warnings.AddRange(document.Warnings);
        if (document.TargetLanguage.Length > 0 && !string.Equals(document.TargetLanguage, language, StringComparison.OrdinalIgnoreCase))
            plan.Warnings.Add($"The file is for {document.TargetLanguage}; it is imported into {language}.");
        var slots = Slots().ToDictionary(s => s.Key, StringComparer.Ordinal);
        foreach (var unit in document.Units)
        {
            if (!slots.TryGetValue(unit.Id, out var slot)) { plan.Unmatched.Add(unit.Id); continue; }
            var existing = Entry(language, unit.Id);
            if (unit.State != TranslationState.NotApplicable && unit.Target.Length == 0) { plan.Unchanged++; continue; }
            var text = string.Empty;
            if (unit.State != TranslationState.NotApplicable)
            {
                text = InlineMarkup.Conform(unit.Target, slot.Source, out var lost);
                if (lost.Count > 0) plan.Warnings.Add($"'{unit.Id}': some formatting of the source is missing from the translation.");
            }
            var state = unit.State == TranslationState.Initial ? TranslationState.Translated : unit.State;
            if (existing is not null && existing.Text == text && existing.State == state && !IsOutdated(existing, slot.Source))
            {
                plan.Unchanged++;
                continue;
            }
            plan.Entries[unit.Id] = new TranslationEntry { Text = text, State = state, SourceSnapshot = slot.Source };
        }
        return plan;
    }

    /// <summary>Applies a plan as one undoable step.</summary>
    public IModelCommand ApplyImport(TranslationImportPlan plan) =>
        new TranslationEditCommand(_project, plan.Language, plan.Entries, "Import Translations");
}

/// <summary>
/// Writes entries of one language (a null entry removes the slot's entry); undo puts back what
/// was there.
/// </summary>
public sealed class TranslationEditCommand : IModelCommand
{
    private readonly Project _project;
    private readonly string _language;
    private readonly IReadOnlyDictionary<string, TranslationEntry?> _changes;
    private Dictionary<string, TranslationEntry?>? _before;
    private bool _createdLanguageMap;

    public TranslationEditCommand(Project project, string language, IReadOnlyDictionary<string, TranslationEntry?> changes, string description)
    {
        _project = project;
        _language = language;
        _changes = changes.ToDictionary(k => k.Key, k => k.Value?.Clone(), StringComparer.Ordinal);
        Description = description;
    }

    public string Description { get; }

    public void Execute()
    {
        var all = _project.Localization.Translations;
        _createdLanguageMap = !all.TryGetValue(_language, out var map);
        if (map is null) all[_language] = map = new Dictionary<string, TranslationEntry>(StringComparer.Ordinal);
        _before = new Dictionary<string, TranslationEntry?>(StringComparer.Ordinal);
        foreach (var (key, entry) in _changes)
        {
            _before[key] = map.TryGetValue(key, out var old) ? old : null;
            if (entry is null) map.Remove(key); else map[key] = entry.Clone();
        }
    }

    public void Undo()
    {
        if (_before is null || !_project.Localization.Translations.TryGetValue(_language, out var map)) return;
        foreach (var (key, entry) in _before)
            if (entry is null) map.Remove(key); else map[key] = entry;
        if (_createdLanguageMap && map.Count == 0) _project.Localization.Translations.Remove(_language);
    }
}
