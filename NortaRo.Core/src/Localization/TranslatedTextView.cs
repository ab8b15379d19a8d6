using NortaRo.Core.Model;

namespace NortaRo.Core.Localization;

/// An <see cref="IObjectTextView"/> that renders the project through ONE dub:
/// resolved translations replace source text (formatted runs preserved via
/// <see cref="RichTextMarkup"/> when placeholders line up), untranslated
/// objects stay in the source language, Not-applicable ones render blank, and
/// language-variant media swaps in.
public sealed class TranslatedTextView : IObjectTextView
{
    private readonly Dictionary<string, TranslationEntry> _entries;
    private readonly Dictionary<string, (string Text, RichText Rich)> _cache = new(StringComparer.Ordinal);
    private readonly Dictionary<string, string> _media = new(StringComparer.Ordinal);

    // Choices/answers are delivery-sensitive (layout, narration order, the answer
    // keys the builders index) — their translation keys carry the
    // "obj:{quizId}:choice:{...}" / "…:answer:{...}" root, so the format decision
    // must come from THAT owner, never from text-box shape: a leftover/authored
    // TextBox child in one of these controls must not flip its translation to
    // line-wise formatting. Prompt boxes (own id in the question index) stay as
    // marked.
    private readonly Dictionary<string, string> _promptOf = new(StringComparer.Ordinal);

    public TranslatedTextView(Project project, string language)
    {
        Language = language;
        // Language match is case-insensitive, but entry keys stay ordinal.
        var entries = project.Localization.Translations
            .FirstOrDefault(kv => string.Equals(kv.Key, language, StringComparison.OrdinalIgnoreCase)).Value;
        _entries = entries == null
            ? new Dictionary<string, TranslationEntry>(StringComparer.Ordinal)
            : new Dictionary<string, TranslationEntry>(entries, StringComparer.Ordinal);

        // Owner key for delivery-canonical text: answers per slot; the question's
        // prompt box and its choices per object.
        foreach (var s in project.AllSlidesAndBankSlides())
            foreach (var (answerKey, slots) in TextSlots.AnswerTextObjects(s))
                foreach (var obj in slots)
                    _promptOf[obj.Id] = answerKey;
        foreach (var q in project.AllSlidesAndBankSlides().SelectMany(sl => sl.AllObjects()).OfType<QuizQuestionObject>())
        {
            var prompt = q.PromptBoxId;
            if (prompt != null)
                _promptOf[prompt] = "obj:" + q.Id + ":prompt";
            if (q.ChoiceObjects)
                foreach (var c in q.Choices)
                {
                    var od = c.ObjectId;
                    if (od != null)
                        _promptOf[od] = "obj:" + q.Id + ":choice:" + c.Id;
                }
        }

        foreach (var a in project.Assets)
        {
            var variant = LanguageMedia.Variant(project, language, a.Id);
            // A variant is kept only if its asset exists in the project, so Media never returns an
            // id with nothing behind it.
            if (variant != null && project.FindAsset(variant) != null) _media[a.Id] = variant;
        }
    }

    public string Language { get; }

    public string Media(string assetId) =>
        _media.TryGetValue(assetId, out var variant) ? variant : assetId;

    /// The effective translation entry + whether its owning plain control makes
    /// the formatting decision by prompt rule (true), else by shape (false).
    private bool TryEntry(SlideObject obj, out TranslationEntry? entry, out bool plain)
    {
        // Owned objects look up their owner's key, not their own text key, so a choice or answer
        // box never reads an "obj:{id}:text" entry even if one exists.
        plain = _promptOf.TryGetValue(obj.Id, out var owner);
        return _entries.TryGetValue(plain ? owner! : "obj:" + obj.Id + ":text", out entry);
    }

    public RichText? Resolve(SlideObject obj, string? stateName)
    {
        var source = stateName == null ? obj.Text : obj.FindState(stateName)?.Text;
        var key = stateName == null
            ? "obj:" + obj.Id + ":text"
            : $"obj:{obj.Id}:state:{TextSlots.KeyPart(stateName)}:text";
        bool plain = false;
        TranslationEntry? entry;
        if (stateName == null)
        {
            // State text never goes through the owner map; it always uses its own state key.
            if (!TryEntry(obj, out entry, out plain)) entry = null;
        }
        else if (!_entries.TryGetValue(key, out entry))
        {
            entry = null;
        }
        // Null means "show the source": no source, no entry, a not-applicable entry or an empty
        // translation all land here.
        if (source == null || entry == null || entry.State == TranslationState.NotApplicable ||
            entry.Text.Length == 0)
            return null;
        // The cache is keyed by translation key but checked against the entry text, so an edited
        // translation re-renders instead of returning the stale run list.
        if (_cache.TryGetValue(key, out var cached) && cached.Text == entry.Text) return cached.Rich;
        // Owned controls get the translation as plain text over the source formatting; everything
        // else is parsed as markup against the source runs.
        var rich = plain ? source.WithPlainText(entry.Text) : RichTextMarkup.FromMarkup(entry.Text, source);
        _cache[key] = (entry.Text, rich);
        return rich;
    }

    public bool IsFallback(SlideObject obj)
    {
        var src = obj.Text;
        if (src == null || src.PlainText.Trim().Length == 0) return false;
        // Fallback only when there is visible source text and no usable translation; a
        // not-applicable entry with empty text counts as handled, not as fallback.
        return !TryEntry(obj, out var entry, out _) || (entry!.Text.Length == 0 && entry.State != TranslationState.NotApplicable);
    }
}
