using NortaRo.Core.Model;
using NortaRo.Core.Runtime;

namespace NortaRo.Core.Commands;

/// <summary>
/// Renaming a question bank or a tag must carry the score rows along — they are
/// written to by name, so a plain rename strands them on the old one. These commands bundle the
/// rename with the row move and can still back every edit out as one undo step.
/// </summary>
public static class ScoreRowRenames
{
    /// <summary>
    /// The bank rename, with the row moved — or null when the new name is empty or unchanged.
    /// </summary>
    public static IModelCommand? RenameBank(Project project, QuestionBank bank, string name)
    {
        // A null name is treated as empty after trimming, so it gives null rather than throwing.
        ArgumentNullException.ThrowIfNull(bank);
        var newName = (name ?? string.Empty).Trim();
        // Comparison is ordinal and case-sensitive, so a change of case alone still counts as a
        // rename.
        if (newName.Length == 0 || newName == bank.Name) return null;
        return new FollowRowsCommand(project,
            "Rename question bank", QuestionBankCommands.Rename(bank, newName), null);
    }

    /// <summary>
    /// Renames one tag everywhere it sits — on the questions, on the draw stages, on the
    /// result scopes, and inside any action that names it — and carries the by-tag rows
    /// along.
    /// </summary>
    public static IModelCommand? RenameTag(Project project, string oldTag, string newTag)
    {
        // Only the first tag parsed from each input is used, so a list like "a, b" renames just
        // "a".
        var from = QuestionTags.Parse(oldTag).FirstOrDefault();
        var to = QuestionTags.Parse(newTag).FirstOrDefault();
        // Null is returned when either side is empty or both sides are the same, so an empty or
        // unchanged rename leaves no undo step.
        if (from is null || to is null || from == to) return null;

        var changes = new List<IModelCommand>();

        foreach (var q in AllQuestions(project))
        {
            var tags = QuestionTags.Parse(q.Tags);
            // Matching ignores case, so "Math" and "math" are both renamed.
            if (tags.Any(t => Same(t, from)))
            {
                changes.Add(SetPropertyCommand.Create(q, nameof(QuizQuestionObject.Tags),
                    QuestionTags.Normalize(string.Join(", ", tags.Select(t => Same(t, from) ? to : t))),
                    "Rename Tag"));
            }
        }
        foreach (var slide in project.AllSlides())
        {
            if (slide.Draw is { } draw)
            {
                var tags = QuestionTags.Parse(draw.Tags);
                if (tags.Any(t => Same(t, from)))
                {
                    changes.Add(SetPropertyCommand.Create(draw, nameof(DrawSettings.Tags),
                        QuestionTags.Normalize(string.Join(", ", tags.Select(t => Same(t, from) ? to : t))),
                        "Rename Tag"));
                }
            }
            if (slide.ResultScope is { } scope && scope.Tags is { } tagList
                && tagList.Any(t => Same(t, from)))
            {
                // Distinct drops the duplicate when the scope already holds the new tag, so a
                // scope with "a" and "b" renamed a→b keeps a single "b".
                var renamed = scope with
                {
                    Tags = tagList.Select(t => Same(t, from) ? to : t)
                        .Distinct(StringComparer.OrdinalIgnoreCase).ToList()
                };
                changes.Add(new SetPropertyCommand<ResultSlideScope?>(slide,
                    nameof(Slide.ResultScope), () => slide.ResultScope,
                    v => slide.ResultScope = v, renamed, "Rename Tag"));
            }
        }
        foreach (var trig in AllTriggers(project))
        {
            var action = RenameInAction(trig.Action);
            var elseActions = trig.ElseActions.Select(RenameInAction).ToList();
            var elseIfs = trig.ElseIfs.Select(b => b.Map(RenameInAction)).ToList();
            // Triggers are compared by reference, which works because RenameInAction returns the
            // same instance when nothing matched; any new instance marks the trigger as changed.
            if (action != trig.Action || !elseActions.SequenceEqual(
                    trig.ElseActions, ReferenceEqualityComparer.Instance)
                || !elseIfs.SelectMany(b => b.Actions).SequenceEqual(
                    trig.ElseIfs.SelectMany(b => b.Actions), ReferenceEqualityComparer.Instance))
            {
                changes.Add(new SetPropertyCommand<(TriggerAction, IReadOnlyList<TriggerAction>, IReadOnlyList<ElseIfBranch>)>(
                    trig, "Definition",
                    () => (trig.Action, trig.ElseActions, trig.ElseIfs),
                    v => { trig.Action = v.Item1; trig.ElseActions = v.Item2; trig.ElseIfs = v.Item3; },
                    (action, elseActions, elseIfs), "Rename Tag"));
            }
        }
        // Null is returned when no question, draw, scope or trigger uses the tag, so nothing is
        // pushed to the undo stack.
        if (changes.Count == 0) return null;
        return new FollowRowsCommand(project, $"Rename Tag {from} to {to}",
            new CompositeCommand("Rename Tag", changes), (from, to));

        TriggerAction RenameInAction(TriggerAction a) => a switch
        {
            RetryQuizAction retry when Same(retry.Tag, from) => retry with { Tag = to },
            ReviewQuizAction review when Same(review.Tag, from) => review with { Tag = to },
            _ => a,
        };
    }

    /// <summary>Every distinct tag in the project, sorted, for the rename field.</summary>
    public static IReadOnlyList<string> AllTags(Project project) => AllQuestions(project)
        .SelectMany(q => QuestionTags.Parse(q.Tags))
        .Distinct(StringComparer.OrdinalIgnoreCase)
        .Order(StringComparer.OrdinalIgnoreCase)
        .ToList();

    /// <summary>
    /// The score rows of every results slide that breaks its result down, by slide — taken
    /// before a change so the rows can be matched up again after it.
    /// </summary>
    internal static Dictionary<Slide, IReadOnlyList<BreakdownRow>> Snapshot(Project project) =>
        project.AllSlides().Where(s => s.ResultScope is { Breakdown: not ResultBreakdown.None })
            .ToDictionary(s => s, s => ResultBreakdowns.Rows(project, s));

    /// <summary>
    /// Edits the score rows so the table matches the graded one after a change: a
    /// rename carries the row over — and rewrites the name the results scripts read, so the
    /// score failed still counts to that row, not only the rows drawn from it.
    /// </summary>
    internal static List<IModelCommand> Follow(Project project,
        Dictionary<Slide, IReadOnlyList<BreakdownRow>> before, (string From, string To)? tagRename,
        string description)
    {
        var changes = new List<IModelCommand>();
        // The renames are gathered across all slides first and applied once, so a variable that
        // several slides reference is renamed the same way on every slide.
        var renames = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var (slide, rows) in before)
        {
            if (slide.ResultScope is not { } scope) continue;
            var after = ResultBreakdowns.Rows(project, slide);
            foreach (var old in rows)
            {
                // Only a by-tag row can match under a new id; for a bank rename the id stays and
                // the match is found by kind and id, with only key and label differing.
                var id = old.Kind == ResultBreakdown.ByTag && tagRename is var t && Same(old.Id, t?.From)
                    ? t!.Value.To : old.Id;
                // Bank ids match exactly, while tag ids match ignoring case, because tags are
                // compared that way everywhere else here.
                var match = after.FirstOrDefault(r => r.Kind == old.Kind
                    && (r.Kind == ResultBreakdown.ByBank ? r.Id == id : Same(r.Id, id)));
                // A row with no match after the change is left as it stands, and neither its
                // variables nor its objects are touched.
                if (match is null) continue;

                // Each row part's variable maps from the old prefix to the new one, so one row
                // re-key gives one rename per entry in RowParts.
                if (match.Key != old.Key)
                {
                    foreach (var part in ResultBreakdowns.RowParts)
                        renames[old.Prefix(scope.Key) + part] = match.Prefix(scope.Key) + part;
                }

                // The label is the question (or bank) name a renamed source carries: the name the
                // row object is found by, its text, and anything that says which row it is.
                if (match.Label != old.Label)
                    changes.AddRange(RelabelRowObjects(slide, old.Label, match.Label, description));
            }
        }

        // The graded variables follow the re-keying, so a score failed still counts to its row.
        if (renames.Count > 0)
        {
            foreach (var slide in project.AllSlides())
                changes.AddRange(ResultScopeCommands.RenameVariableReferences(slide, renames, description));
        }
        return changes;
    }

    /// <summary>
    /// These name suffixes must match the names given to the row objects, or RelabelRowObjects will
    /// not find those objects.
    /// </summary>
    private static readonly string[] RowNameParts = ["Name", "Score", "Status", "Retry", "Review", "Line"];

    /// <summary>
    /// Gives a row its source's new label: the question or bank name it carries, in the
    /// name the row is found by, on its text, and anything that says which row it is.
    /// </summary>
    private static IEnumerable<IModelCommand> RelabelRowObjects(Slide slide, string from, string to,
        string description)
    {
        foreach (var o in slide.BaseLayer.AllObjects())
        {
            if (!ResultBreakdownCommands.IsRowObject(o)) continue;
            // A row object is found by the exact name "Score Row {label} {part}", so the match is
            // case-sensitive, unlike the tag matching above.
            var part = RowNameParts.FirstOrDefault(x => o.Name == $"Score Row {from} {x}");
            if (part is null) continue;

            yield return SetPropertyCommand.Create(o, nameof(SlideObject.Name), $"Score Row {to} {part}", description);
            // The text is replaced only when it is exactly the old label, so text the author has
            // edited is kept.
            if (part == "Name" && o.Text is { } t && t.PlainText == from)
                yield return ModelCommands.SetText(o, t.WithPlainText(to));
            var alt = o.Accessibility.AltText;
            foreach (var pre in new[] { "Retry incorrect: ", "Review: " })
            {
                if (alt == pre + from)
                    yield return SetPropertyCommand.Create(o.Accessibility,
                        nameof(AccessibilityInfo.AltText), pre + to, description);
            }
        }
    }

    /// <summary>
    /// Wraps one document change: on its first run it takes the score rows before the
    /// change and works out the edits that carry them over, then replays and undoes those
    /// edits together with the change.
    /// </summary>
    private sealed class FollowRowsCommand(Project project, string description, IModelCommand change,
        (string From, string To)? tagRename) : IModelCommand
    {
        private List<IModelCommand>? _follow;

        public string Description { get; } = description;

        public void Execute()
        {
            if (_follow is null)
            {
                var before = Snapshot(project);
                change.Execute();
                // Follow runs only on the first Execute, because it needs the rows from before the
                // change; a redo replays the same edits instead of recomputing them against a
                // changed model.
                _follow = Follow(project, before, tagRename, Description);
            }
            else change.Execute();

            // These run after the change on every Execute, since they were worked out from the
            // model as it stands after the change.
            foreach (var c in _follow) c.Execute();
        }

        public void Undo()
        {
            // The follow edits are undone in reverse and before the change itself, so each one is
            // undone against the state it was made in.
            for (var i = _follow!.Count - 1; i >= 0; i--) _follow[i].Undo();
            change.Undo();
        }
    }

    private static bool Same(string? a, string? b) =>
        a is not null && b is not null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    private static IEnumerable<QuizQuestionObject> AllQuestions(Project p) =>
        p.Banks.SelectMany(b => b.AllQuestions()).Concat(p.AllSlides().SelectMany(s => s.AllObjects().OfType<QuizQuestionObject>()));

    internal static IEnumerable<Trigger> AllTriggers(Project p) =>
        p.AllSlides().SelectMany(s => s.AllLayers()).SelectMany(l => l.Triggers)
            .Concat(p.Masters.SelectMany(m => m.Triggers.Concat(m.Layouts.SelectMany(l => l.Triggers))))
            .Concat(p.Symbols.SelectMany(d => d.Triggers));
}
