using NortaRo.Core.Integrity;
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;

namespace NortaRo.Core.Commands;

/// <summary>
/// Which window of results a Results slide reports on
/// (<c>Quiz.</c> variables when unscoped; <c>Results.{key}.</c> per window).
/// </summary>
public static class ResultScopeCommands
{
    /// <summary>
    /// Set (or clear, with <c>null</c>) a Results slide's <see
    /// cref="Slide.ResultScope"/>, renaming the variables the slide's text, object states and
    /// triggers read — so switching windows never silently re-points the slide's
    /// numbers.  Names that don't read the slide's own prefix are left alone.
    /// </summary>
    public static IModelCommand SetScope(Project project, Slide slide, ResultSlideScope? scope)
    {
        ArgumentNullException.ThrowIfNull(slide);
        // Clean the key before it is stored and used in the new prefix, so the stored key and the
        // renamed variables always match.
        if (scope != null) scope = scope with { Key = ResultSlideScope.CleanKey(scope.Key) };

        // Read the prefix before any command runs; afterwards the slide would report the new one.
        var oldPrefix = ResultSets.VariablePrefix(slide);
        var newPrefix = scope == null ? "Quiz." : $"Results.{scope.Key}.";
        var children = new List<IModelCommand>
        {
            new SetPropertyCommand<ResultSlideScope?>(slide, nameof(Slide.ResultScope),
                () => slide.ResultScope, v => slide.ResultScope = v, scope, "Results Slide Scope"),
        };
        // Same prefix means nothing reads a different name, so only the scope itself changes.
        // Breakdown row parts are taken from the current scope's key before the set command runs,
        // then trimmed of the old prefix: a row prefix "Results.a.x." under old prefix
        // "Results.a." gives "x.".
        if (oldPrefix != newPrefix)
        {
            // The breakdown rows live under the prefix too — rename their
            // scores only when both prefixes are per-window ones.
            var rowParts = oldPrefix.StartsWith("Results.", StringComparison.Ordinal)
                && newPrefix.StartsWith("Results.", StringComparison.Ordinal)
                ? ResultBreakdowns.Rows(project, slide)
                    .Select(r => r.Prefix(slide.ResultScope!.Key)[oldPrefix.Length..]).ToList()
                : new List<string>();
            // Renames follow the scope command, so undoing the composite restores the names and
            // the scope together.
            children.AddRange(RenameScoreReferences(slide, oldPrefix, newPrefix, rowParts));
        }
        return new CompositeCommand("Results Slide Scope", children);
    }

    /// <summary>
    /// Commands renaming every <c>oldPrefix + part</c> read on <paramref name="slide"/> —
    /// in its text runs, triggers and object states — to the same part under
    /// <paramref name="newPrefix"/>.  Variables stay project-global, so the references live
    /// straight on the slide.
    /// </summary>
    private static IEnumerable<IModelCommand> RenameScoreReferences(
        Slide slide, string from, string to, IReadOnlyList<string> rowParts)
    {
        // Ordinal keys keep the match exact and culture-independent. A row part repeated in the
        // map is overwritten with the same value rather than throwing.
        var map = BuiltInVariables.ResultParts.ToDictionary(p => from + p, p => to + p, StringComparer.Ordinal);
        // Breakdown rows use the same key shape one level down — rename theirs too.
        foreach (var rowPart in rowParts)
            foreach (var part in ResultBreakdowns.RowParts)
                map[from + rowPart + part] = to + rowPart + part;
        return RenameVariableReferences(slide, map, "Results Slide Scope");
    }

    /// <summary>
    /// Commands renaming the variables referenced on <paramref name="slide"/> by
    /// <paramref name="map"/> — in its text runs, triggers and object states —
    /// leaving names not in the map, and everything else, as they are.  Variables
    /// are scenario-wide, so the references live straight on the slide.
    /// </summary>
    internal static IEnumerable<IModelCommand> RenameVariableReferences(
        Slide slide, IReadOnlyDictionary<string, string> map, string description)
    {
        // Only variable references are rewritten. Other kinds, or names not in the map, keep their
        // id.
        string Reference(IdRef r) =>
            r.Kind == RefKind.Variable && map.TryGetValue(r.Id, out var to) ? to : r.Id;
        bool Wanted((TriggerPart, int, IdRef) x) =>
            x.Item3.Kind == RefKind.Variable && map.ContainsKey(x.Item3.Id);

        // This walks every layer, not just the base, because triggers and objects on any layer can
        // show the scores.
        foreach (var layer in slide.AllLayers())
        {
            foreach (var trigger in layer.Triggers)
            {
                // Triggers that read no mapped variable are skipped, so they get no undo entry.
                if (!TriggerReferences.Of(trigger).Any(Wanted)) continue;
                // The whole definition is swapped as one tuple, so a single undo restores the
                // event, action, conditions and branches together.
                yield return new SetPropertyCommand<(TriggerEvent, TriggerAction, IReadOnlyList<TriggerCondition>, IReadOnlyList<TriggerAction>, IReadOnlyList<ElseIfBranch>)>(
                    trigger, "Definition",
                    () => (trigger.Event, trigger.Action, trigger.Conditions, trigger.ElseActions, trigger.ElseIfs),
                    v => (trigger.Event, trigger.Action, trigger.Conditions, trigger.ElseActions, trigger.ElseIfs) = v,
                    (TriggerReferences.Rewrite(trigger.Event, Reference),
                     TriggerReferences.Rewrite(trigger.Action, Reference),
                     trigger.Conditions.Select(c => TriggerReferences.Rewrite(c, Reference)).ToList(),
                     trigger.ElseActions.Select(a => TriggerReferences.Rewrite(a, Reference)).ToList(),
                     TriggerReferences.Rewrite(trigger.ElseIfs, Reference)),
                    description);
            }
            foreach (var obj in layer.AllObjects())
            {
                if (obj.Text is { } text)
                {
                    // Every mapping is applied in turn. Because no new name starts with a
                    // different old key's full name, the order of the renames does not matter.
                    var renamed = map.Aggregate(text, (acc, kv) => VariableText.Rename(acc, kv.Key, kv.Value));
                    // A change is detected only by a new string instance, so text that needs no
                    // rename adds no command and no undo step.
                    if (!ReferenceEquals(renamed, text))
                        yield return ModelCommands.SetText(obj, renamed);
                }
                foreach (var state in obj.States)
                {
                    // States without their own text have nothing to rename.
                    if (state.Text is not { } stateText) continue;
                    var renamed = map.Aggregate(stateText, (acc, kv) => VariableText.Rename(acc, kv.Key, kv.Value));
                    if (!ReferenceEquals(renamed, stateText))
                        yield return SetPropertyCommand.Create(state, nameof(ObjectState.Text), renamed);
                }
            }
        }
    }
}
