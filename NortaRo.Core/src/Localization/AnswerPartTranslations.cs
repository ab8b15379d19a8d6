using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Localization;

/// <summary>
/// Answer texts that older builds stored under keys the current text slots
/// no longer use: an answer text object's own "obj:{id}:text" key, and a
/// dropdown item's "obj:{id}:dditem:{i}" key. This class finds those keys,
/// maps each one to the slot key that holds the text now, and carries every
/// language's translations across in a single command.
/// </summary>
public static class AnswerPartTranslations
{
    /// <summary>
    /// The keys an older build wrote for this project's answer texts, each
    /// mapped to the slot key that now holds it. An answer text object's
    /// "…:text" key maps to its group's key. A dropdown item's "…:dditem:{i}"
    /// key maps to the answer slot of the dropdown's question whose plain
    /// text matches the item. Dropdowns that are not answer lists are
    /// skipped.
    /// </summary>
    public static IReadOnlyDictionary<string, string> LegacyKeys(Project project)
        => LegacyKeys(project, present: null);

    /// <summary>
    /// With <paramref name="present"/>, a dropdown is only looked at when at
    /// least one of its item keys is in that set. Without it, every answer
    /// list dropdown is returned.
    /// </summary>
    internal static IReadOnlyDictionary<string, string> LegacyKeys(
        Project project, IReadOnlySet<string>? present)
    {
        ArgumentNullException.ThrowIfNull(project);
        Dictionary<string, string> result = new(StringComparer.Ordinal);
        // Built on demand and shared across dropdowns; the first slot per
        // key wins.
        Dictionary<string, TextSlot>? union = null;
        foreach (Slide slide in project.AllSlidesAndBankSlides())
        {
            foreach ((string namespaced, List<SlideObject> answers) in
                TextSlots.AnswerTextObjects(slide))
            {
                // Every answer text object in a group maps to the same namespaced key, so several
                // legacy keys can point at one target.
                foreach (SlideObject container in answers)
                    result.TryAdd("obj:" + container.Id + ":text", namespaced);
            }
            foreach (DropdownObject dd in slide.AllObjects().OfType<DropdownObject>())
            {
                // A dropdown none of whose item keys any language holds cannot yield a carried
                // entry, so it is skipped before the costlier answer-list check and slot
                // enumeration.
                if (present != null && !Enumerable.Range(0, dd.Items.Count)
                    .Any(i => present.Contains($"obj:{dd.Id}:dditem:{i}")))
                    continue;
                if (!TextSlots.IsAnswerList(slide, dd))
                    continue;
                // Slots are enumerated once per call, and only when a dropdown gets this far;
                // GroupBy keeps the first slot for a repeated key.
                union ??= TextSlots.Enumerate(project)
                    .GroupBy(s => s.Key, StringComparer.Ordinal)
                    .ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);
                // IsAnswerList passing is what makes AnswerOf non-null here.
                string prefix = "obj:" + dd.AnswerOf!.QuestionId + ":";
                var questionSlots = union.Values
                    .Where(s => s.Key.StartsWith(prefix, StringComparison.Ordinal)
                        && s.Kind == TextSlotKind.QuizAnswer).ToList();
                for (int i = 0; i < dd.Items.Count; i++)
                {
                    // Items are compared by trimmed plain text, so an item "Red " matches a slot
                    // whose markup renders as "Red". When two slots match, the first one found
                    // wins.
                    string want = dd.Items[i].Trim();
                    TextSlot? match = questionSlots.FirstOrDefault(s =>
                        string.Equals(InlineMarkup.ToPlainText(s.Source).Trim(),
                            want, StringComparison.Ordinal));
                    if (match != null)
                        result.TryAdd($"obj:{dd.Id}:dditem:{i}", match.Key);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// The markup's plain text, escaped again, with line breaks written as
    /// &lt;br/&gt;.
    /// </summary>
    public static string AsPlain(string? markup)
        => InlineMarkup.Escape(InlineMarkup.ToPlainText(markup))
            .Replace("\n", "<br/>", StringComparison.Ordinal);

    /// <summary>
    /// True for the key shapes older builds used: "obj:{id}:text" with no
    /// further colon in the id part, or any key that contains ":dditem:".
    /// </summary>
    static bool IsLegacyShape(string key)
        => key.StartsWith("obj:", StringComparison.Ordinal)
            && ((key.EndsWith(":text", StringComparison.Ordinal)
                    && key.IndexOf(':', 4) == key.Length - 5)
                || key.Contains(":dditem:", StringComparison.Ordinal));

    /// <summary>
    /// The single command that moves every language's legacy answer
    /// translations onto their current keys. Returns null when there is
    /// nothing to carry. An entry is carried only when it has text or is
    /// NotApplicable, when its target has neither, and when the target slot
    /// still exists.
    /// </summary>
    public static IModelCommand? Carry(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        // These are the legacy-shaped keys that any language holds. When
        // there are none, nothing needs carrying and the slots are never
        // enumerated.
        HashSet<string> snapshot = project.Localization.Translations.Values
            .SelectMany(m => m.Keys)
            .Where(IsLegacyShape)
            .ToHashSet(StringComparer.Ordinal);
        // Checking the stored keys first avoids enumerating every slot of the project when no
        // language holds a legacy key.
        if (snapshot.Count == 0)
            return null;
        IReadOnlyDictionary<string, string> map = LegacyKeys(project, snapshot);
        if (map.Count == 0)
            return null;
        Dictionary<string, string>? sourceByKey = null;
        List<IModelCommand> commands = [];
        foreach ((string viewId, Dictionary<string, TranslationEntry> messages) in project.Localization.Translations)
        {
            Dictionary<string, TranslationEntry?> carried = new(StringComparer.Ordinal);
            foreach ((string legacyKey, string viewKey) in map)
            {
                if (!messages.TryGetValue(legacyKey, out TranslationEntry? entry))
                    continue;
                // An empty entry is carried only when it is marked NotApplicable; otherwise there
                // is nothing to move.
                if (entry.Text.Length == 0 && entry.State != TranslationState.NotApplicable)
                    continue;
                // Several legacy keys can map to one target; only the first one with content is
                // carried, and the later legacy keys are left in place.
                if (carried.ContainsKey(viewKey))
                    continue;
                // A target that already has text or is NotApplicable is never overwritten.
                if (messages.TryGetValue(viewKey, out TranslationEntry? current)
                    && (current.Text.Length > 0
                        || current.State == TranslationState.NotApplicable))
                    continue;
                sourceByKey ??= TextSlots.Enumerate(project)
                    .GroupBy(s => s.Key, StringComparer.Ordinal)
                    .ToDictionary(g => g.Key, g => g.First().Source, StringComparer.Ordinal);
                // When the target slot no longer exists, the legacy entry is left untouched rather
                // than cleared.
                if (!sourceByKey.TryGetValue(viewKey, out string? currentSource))
                    continue;
                carried[viewKey] = Carried(entry, currentSource);
                // The legacy key's entry is cleared.
                carried[legacyKey] = null;
            }
            // Views with nothing to carry add no command, so the composite holds one command per
            // changed view.
            if (carried.Count > 0)
                commands.Add(new TranslationEditCommand(project, viewId, carried,
                    "Carry answer translations"));
        }
        return commands.Count == 0 ? null
            : new CompositeCommand("Carry answer translations", commands);
    }

    /// <summary>
    /// One legacy entry under its new key. The text is promoted by AsPlain,
    /// or left empty for a NotApplicable entry, and the state is kept. When
    /// the old snapshot's plain text matches the current source, or there is
    /// no old snapshot, the snapshot becomes the current source. Otherwise
    /// the old snapshot is kept, promoted by AsPlain.
    /// </summary>
    internal static TranslationEntry Carried(TranslationEntry old, string currentSource)
    {
        // A missing snapshot counts as confirmed, so the entry is not marked as out of date
        // against the current source.
        bool snapshotConfirmed = old.SourceSnapshot == null
            || string.Equals(InlineMarkup.ToPlainText(old.SourceSnapshot).Trim(),
                InlineMarkup.ToPlainText(currentSource).Trim(), StringComparison.Ordinal);
        return new TranslationEntry
        {
            // A NotApplicable original carries no text forward.
            Text = old.State == TranslationState.NotApplicable
                ? string.Empty : AsPlain(old.Text),
            State = old.State,
            SourceSnapshot = snapshotConfirmed ? currentSource : AsPlain(old.SourceSnapshot),
        };
    }

    /// <summary>
    /// Builds the carry command and executes it when there is anything to
    /// carry. Returns how many views it changed.
    /// </summary>
    public static int CarryOnOpen(Project project)
    {
        if (Carry(project) is not CompositeCommand carry)
            return 0;
        carry.Execute();
        // Each inner command edits one view, so the count is the number of views changed.
        return carry.Commands.Count;
    }
}
