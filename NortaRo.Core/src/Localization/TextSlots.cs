using NortaRo.Core.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

// The player-text registry. Every line of on-screen text in a course — the words the learner reads or
// hears from the authored course itself — is enumerated here as one TextSlot, a stable key plus the
// source the course ships and an accessor that reads or writes it. This is the
// contract the modules implement.
//
// The hard rule this file exists to enforce: every name is derived IDENTICALLY by the exporter and the
// importer, from the in-memory project alone. No array index, no file name, nothing that depends on how
// any target file happens to be written. The exporter could key from the DOCX and the importer could
// resolve from the course and an identical workbook would silently drop every row nobody retyped.

namespace NortaRo.Core.Localization;

/// <summary>
/// The single source of truth for "which strings," shared in spirit with the orphan analysis in
/// NortaRo.Core, which MUST stay the superset — a slide type, interaction object or property that
/// carries text belongs on both lists or its text exports but never re-imports.
/// </summary>
public static class TextSlots
{
    /// <summary>
    /// Providers a later module added, enumerated after the built-ins. A module that authors text never
    /// edits this core file: it registers its own provider here.
    /// </summary>
    private static readonly List<ITextSlotProvider> s_extra = new();

    /// <summary>The built-in providers — composed from per-area shards. One more file per shard, so
    /// no two modules (or two of one increment's concerns) contend for the same file.</summary>
    public static IReadOnlyList<ITextSlotProvider> BuiltIn { get; } = new ITextSlotProvider[]
    {
        new ProjectInfoSlots(), new SlideSlots(), new ObjectSlots(),
        new GlossaryAndResourceSlots(), new PlayerLabelSlots(), new CaptionSlots(),
        new InteractionSlots(), new LinkSlots(), new ContentObjectSlots(), new ChartSlots(),
        new DropdownSlots(),
    };

    /// <summary>
    /// Adds a provider the built-ins don't cover. Idempotent: a module area is one provider however many
    /// tabs contribute to it (the ModuleStore discipline).
    /// </summary>
    public static void Register(ITextSlotProvider provider)
    {
        // The lock guards the list against a concurrent Register and against the snapshot taken in
        // Enumerate.
        lock (s_extra)
        {
            // Contains uses the provider's Equals, so registering the same instance again changes
            // nothing and its slots are not enumerated twice.
            if (!s_extra.Contains(provider))
                s_extra.Add(provider);
        }
    }

    /// <summary>Every translatable slot in the project, in the deterministic authored order.
    /// Slots whose markup plain-texts to nothing are filtered here once, so no caller has to: they are
    /// the positions the caption-splitting pass deleted, text with nothing to translate.</summary>
    public static IReadOnlyList<TextSlot> Enumerate(Project project)
    {
        // The list is copied under the lock so providers run outside it. A provider that registers
        // another one during enumeration does not disturb this pass.
        ITextSlotProvider[] extra;
        lock (s_extra)
            extra = s_extra.ToArray();

        // Ordinal comparison makes keys match exactly, with no culture or case folding. The first
        // slot seen under a key wins and later duplicates are dropped.
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var result = new List<TextSlot>();
        // Order is the built-ins in array order, then extras in registration order. Because
        // built-ins come first, a module slot reusing a built-in key is dropped, never the
        // built-in.
        foreach (var provider in BuiltIn.Concat(extra))
            foreach (var slot in provider.GetSlots(project))
                if (!string.IsNullOrWhiteSpace(InlineMarkup.ToPlainText(slot.Source)) && seen.Add(slot.Key))
                    result.Add(slot);
        // Slots whose source plain-texts to whitespace or nothing are already gone, so an empty
        // title yields no row.
        return result;
    }

    /// <summary>
    /// The ANSWER text each native object carries is real authored text and translates as real
    /// text — but it belongs to no shape's slot, because it is an object's property. Named on the SAME
    /// <c>obj:{questionId}:…</c> keys the authored choices use, by the answer METADATA rather than the
    /// shape id — identical for the template and every control shape it drives — so co-driven
    /// shapes share one slot and no new key scheme is born. NOTHING here ever SHIP-restores to the shape:
    /// a native answer's text lives on the NODE, and portable text is derived from the object.
    /// </summary>
    public static string? AnswerTextSlot(QuizQuestionObject q, Interactions.AnswerObjects.Key k)
    {
        // Without a Spec there is nothing to check an item id against, so no key is produced.
        var def = q.Spec;
        if (def is null) return null;
        var role = k.Role;
        // The drag template's TWO text shapes — the sentence, and the word-pool piece as the
        // translator's preview of one word. The sentence is the INTERACTION's own prose that happens to
        // render as a shape — but it is binary-only, so it gets the answer seam's local key, not an
        // <scene/obj/> key the XML slot would also have to carry.
        if (role is "wbSentence" or "wbPiece") return "obj:" + q.Id + ":template";
        // The template roles are answered before this, because they carry no item id. Every other
        // role needs one.
        var itemId = k.ItemId;
        if (itemId is null) return null;
        switch (k.Role)
        {
            case "statement":
            case "seqItem":
                // A key is produced only while the item still exists in the Spec. A stale id falls
                // through to null rather than naming a slot nobody can resolve.
                if (def.Items.Any(i => i.Id == itemId)) return "obj:" + q.Id + ":item:" + itemId;
                break;
            case "scale":
                if (def.Scale.Any(i => i.Id == itemId)) return "obj:" + q.Id + ":scale:" + itemId;
                break;
            case "matchPrompt":
                if (def.Pairs.Any(x => x.Id == itemId)) return $"obj:{q.Id}:pair:{itemId}:prompt";
                break;
            case "matchItem":
                // Pairs are checked before distractors, so an id present in both resolves to the
                // pair's answer key.
                if (def.Pairs.Any(x => x.Id == itemId)) return $"obj:{q.Id}:pair:{itemId}:answer";
                if (def.Distractors.Any(x => x.Id == itemId)) return "obj:" + q.Id + ":distractor:" + itemId;
                break;
            case "wbWord":
                // A drag piece is its own DISTRACTOR — one translatable text, often several
                // pieces, addressed the way the authored distractors already are.
                if (def.Distractors.Any(x => x.Id == itemId)) return "obj:" + q.Id + ":distractor:" + itemId;
                // Unlike the other roles, a word that is not a distractor never yields null. It
                // falls back to the shared template key.
                return "obj:" + q.Id + ":template";
            default:
                break;
        }
        // Null here means the shape gets no slot, and AnswerTextObjects skips it.
        return null; // a dangling membership names nothing — it cannot write back
    }

    /// <summary>
    /// A bank's shapes translate through its NATIVE object's slots, and the shape carries a copy
    /// of the owning object's answer METADATA to say which one (the import REFUSES a shape naming
    /// a native object's ROWS — they have no shape to restore to). So the exporter, which keys the slot, asks
    /// the same question on the way out: a shape keys EXACTLY when its answer metadata names an answer a
    /// native object on this slide owns.
    /// </summary>
    internal static Dictionary<string, List<SlideObject>> AnswerTextObjects(Slide slide)
    {
        var result = new Dictionary<string, List<SlideObject>>(StringComparer.Ordinal);
        foreach (var q in slide.AllObjects().OfType<QuizQuestionObject>().Where(Interactions.AnswerObjects.IsNative))
            foreach (var owned in Interactions.AnswerObjects.Owned(slide, q))
                if (owned.Text is not null)
                {
                    // Several shapes can resolve to one key. For example, a template and two
                    // control shapes driven by the same answer give one key whose list holds three
                    // objects.
                    var key = AnswerTextSlot(q, Interactions.AnswerObjects.Key.Of(owned.AnswerOf!));
                    if (key is null) continue;
                    if (!result.TryGetValue(key, out var list)) result[key] = list = new();
                    list.Add(owned);
                }
        return result;
    }

    /// <summary>
    /// A dropdown that IS a native choice list says so by carrying its OWN question and role —
    /// the same typed test the exporter's <c>_answerChoiceLists</c> applies, so both ends classify by one rule.
    /// </summary>
    internal static bool IsAnswerList(Slide slide, DropdownObject dd)
    {
        var part = dd.AnswerOf;
        // A null AnswerOf, or any role other than the two choice roles, is not an answer list.
        if (part is not { Role: "matchChoice" or "seqChoice" }) return false;
        // The owning question must be on this same slide and be native. A matching id on another
        // slide does not count.
        return slide.AllObjects().OfType<QuizQuestionObject>().Any(q => q.Id == part.QuestionId
            && Interactions.AnswerObjects.IsNative(q));
    }

    // A stable key segment: alphanumerics pass through; anything else becomes an underscore. Deliberately
    // not sanitization for the workbook — it governs the XML the PLAYER reads, so it stays stricter.
    internal static string KeyPart(string name) =>
        new(name.Select(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '.' or '_' ? c : '_').ToArray());

    /// <summary>
    /// Counts the runs between space, tab, CR and LF in the plain text. Empty text gives 0, and
    /// other whitespace such as a no-break space does not split words.
    /// </summary>
    public static int CountWords(string markup)
        => InlineMarkup.ToPlainText(markup).Split([' ', '\t', '\n', '\r'], StringSplitOptions.RemoveEmptyEntries).Length;
}
