using System.Text.RegularExpressions;

using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Search;

/// <summary>
/// Find in Project: the authored-text sweep over a project—no renderer needed. Strings only:
/// resource keys and ids are never searched (only content properties are addressed by the per-kind handlers below).
/// </summary>
public static class ProjectSearch
{
    /// <summary>Eager sweep: every match of <paramref name="options"/>' pattern, in stable walk order. Empty when the pattern does not compile.</summary>
    public static IReadOnlyList<SearchHit> Find(Project project, SearchOptions options)
    {
        var rx = options.Pattern();
        if (rx is null) return [];
        return Matches(project, options, rx).Select(x => x.Hit).ToList();
    }

    /// <summary>Every match in walk order: the target, the text it was found in, the match, and the hit Find reports for it.</summary>
    private static IEnumerable<(Target Target, string Text, Match Match, SearchHit Hit)> Matches(Project project, SearchOptions options, Regex rx)
    {
        foreach (var t in Targets(project, options))
            foreach (string s in t.Texts())
                foreach (Match m in rx.Matches(s))
                    yield return (t, s, m, new SearchHit(t.Key, t.Field, t.SlideId, t.ObjectId, t.LayerId, t.Where,
                                                         Context(s, m), m.Value));
    }

    /// <summary>
    /// One undo unit replacing the matches in every target that holds an <paramref name="include"/>-selected hit (all targets by default) with
    /// <paramref name="replacement"/>, inserted as is (no <c>$</c>-substitution). Null when nothing changes.
    /// Rich-text replacement preserves run formatting.
    /// </summary>
    public static IModelCommand? Replace(Project project, SearchOptions options, string replacement,
                                         Func<SearchHit, bool>? include = null)
    {
        Regex? rx = options.Pattern();
        if (rx is null) return null;
        var commands = new List<IModelCommand>();
        // When a filter is given, it sees every hit once, in Find's order, and only the chosen
        // matches are rewritten: each is known by its target, its text and its offset there.
        HashSet<(string Key, string Text, int Index)>? selected = include is null ? null
            : Matches(project, options, rx).Where(x => include(x.Hit))
                                           .Select(x => (x.Target.Key, x.Text, x.Match.Index)).ToHashSet();
        foreach (Target t in Targets(project, options))
        {
            if (selected is not null && !selected.Any(x => x.Key == t.Key)) continue;
            // The evaluator lambda returns the replacement literally, so "$1" or "$$" in it are
            // never expanded as group references.
            IModelCommand? c = t.Rewrite(s => rx.Replace(s, m => selected is null || selected.Contains((t.Key, s, m.Index)) ? replacement : m.Value));
            if (c is not null) commands.Add(c);
        }
        // Targets that yield null add nothing, so the undo unit only holds real edits; a single
        // edit is labelled "Replace Text", more than one "Replace All".
        return commands.Count == 0 ? null
            : new CompositeCommand(commands.Count == 1 ? "Replace Text" : "Replace All", commands);
    }

    /// <summary>~24 chars of original text either side of the match, ellipsised where cut; newlines shown as spaces.</summary>
    static string Context(string text, Match m)
    {
        // Example: a match at index 30 with length 5 in a 100-char text gives the slice 6..59,
        // with an ellipsis on both sides.
        int from = Math.Max(0, m.Index - 24), to = Math.Min(text.Length, m.Index + m.Length + 24);
        string ctx = text[from..to].Replace('\n', ' ').Replace('\r', ' ');
        return (from > 0 ? "…" : "") + ctx + (to < text.Length ? "…" : "");
    }

    /// <summary>One searchable/rewritable spot: a stable key; where to jump; the current texts (walk order, stable across calls of one sweep); and the rewrite builder (null = unchanged).</summary>
    private sealed class Target
    {
        public required string Key { get; init; }
        public required SearchField Field { get; init; }
        public string? SlideId { get; init; }
        public string? ObjectId { get; init; }
        public string? LayerId { get; init; }
        public required string Where { get; init; }
        public required Func<IEnumerable<string>> Texts { get; init; }
        public required Func<Func<string, string>, IModelCommand?> Rewrite { get; init; }
    }

    private static IEnumerable<Target> Targets(Project project, SearchOptions o)
    {
        int slideNo = 0;
        // New variable names already claimed by renames built from this sweep.
        var takenNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Bank slides get their own "Bank X / name" label and do not advance slideNo, so slide
        // numbers only count slides outside banks.
        Dictionary<Slide, QuestionBank> bankOf = project.Banks
            .SelectMany(b => b.Slides, (b, sl) => (Slide: sl, Bank: b)).ToDictionary(t => t.Slide, t => t.Bank);
        foreach (Slide slide in project.AllSlidesAndBankSlides())
        {
            string sw = bankOf.TryGetValue(slide, out QuestionBank? bank)
                ? "Bank " + bank.Name + " / " + slide.Name
                : $"Slide {++slideNo} ({slide.Name})";
            if (o.Notes && !string.IsNullOrEmpty(slide.Notes))
                yield return new Target
                {
                    Key = "notes:" + slide.Id, Field = SearchField.Notes, SlideId = slide.Id,
                    Where = sw + " / Notes",
                    Texts = () => [slide.Notes ?? string.Empty],
                    Rewrite = f => Same(slide.Notes, f) ? null
                        : SetPropertyCommand.Create(slide, nameof(slide.Notes), f(slide.Notes!), "Replace Text"),
                };
            foreach (Layer layer in slide.AllLayers())
            {
                if (o.TriggerScripts)
                    foreach (Trigger trig in layer.Triggers)
                    {
                        // A trigger with no non-empty script is not listed, so every "js:" target
                        // has at least one text to match.
                        if (ScriptsOf(trig).ToList().Count == 0) continue;
                        yield return new Target
                        {
                            Key = "js:" + trig.Id, Field = SearchField.TriggerScript, SlideId = slide.Id, LayerId = layer.Id,
                            Where = sw + " / " + layer.Name + " / Trigger JavaScript",
                            Texts = () => ScriptsOf(trig),
                            Rewrite = f => RewriteTrigger(trig, f),
                        };
                    }
                foreach (SlideObject obj in layer.AllObjects())
                {
                    string ow = sw + " / " + obj.Name;
                    if (o.AltText && !string.IsNullOrEmpty(obj.Accessibility.AltText))
                        yield return new Target
                        {
                            Key = "alt:" + obj.Id, Field = SearchField.AltText, SlideId = slide.Id, ObjectId = obj.Id,
                            Where = ow + " / Alt text",
                            Texts = () => [obj.Accessibility.AltText ?? string.Empty],
                            Rewrite = f => Same(obj.Accessibility.AltText, f) ? null
                                : SetPropertyCommand.Create(obj.Accessibility, nameof(obj.Accessibility.AltText), f(obj.Accessibility.AltText!), "Replace Alt Text"),
                        };
                    if (o.SlideText)
                        foreach (Target t in TextTargets(slide, obj, ow)) yield return t;
                }
            }
        }
        if (o.VariableNames)
            foreach (Variable v in project.Variables)
                yield return new Target
                {
                    Key = "var:" + v.Id, Field = SearchField.VariableName,
                    Where = "Variable " + v.Name,
                    Texts = () => [v.Name],
                    Rewrite = f =>
                    {
                        string n = f(v.Name);
                        // A rename is dropped when it leaves the name unchanged, makes it blank or
                        // whitespace, or clashes case-insensitively with another variable or with a
                        // name another rename in the same replace already took, so a replace never
                        // produces two variables that differ only by case.
                        return n == v.Name || string.IsNullOrWhiteSpace(n)
                               || project.Variables.Any(x => !ReferenceEquals(x, v) && string.Equals(x.Name, n, StringComparison.OrdinalIgnoreCase))
                               || !takenNames.Add(n) ? null
                            : Integrity.IntegrityCommands.RenameVariable(project, v, n);
                    },
                };
    }

    /// <summary>
    /// A null source counts as unchanged, so a null property never produces a command.
    /// </summary>
    private static bool Same(string? s, Func<string, string> f) => s is null || f(s) == s;

    private static IEnumerable<string> ScriptsOf(Trigger t)
    {
        if (t.Action is ExecuteJavaScriptAction a && a.Script.Length > 0) yield return a.Script;
        foreach (TriggerAction e in t.ElseActions)
            if (e is ExecuteJavaScriptAction ea && ea.Script.Length > 0) yield return ea.Script;
    }

    /// <summary>
    /// Rebuild the trigger's action/else with rewritten scripts where changed (records updated via <c>with</c>); null when nothing changed.
    /// </summary>
    private static IModelCommand? RewriteTrigger(Trigger t, Func<string, string> f)
    {
        var cmds = new List<IModelCommand>();
        // Only the main action's script is set here; the else list is handled separately because
        // it is replaced as a whole list.
        if (t.Action is ExecuteJavaScriptAction a && f(a.Script) is var na1 && na1 != a.Script)
            cmds.Add(SetPropertyCommand.Create(t, nameof(t.Action), a with { Script = na1 }, "Replace Script"));
        // When any else script changes, the whole list is rebuilt with every script run through f
        // and non-script actions kept as they are, so one command covers the list.
        if (t.ElseActions.Any(e => e is ExecuteJavaScriptAction ea && f(ea.Script) != ea.Script))
            cmds.Add(SetPropertyCommand.Create(t, nameof(t.ElseActions),
                t.ElseActions.Select(e => e is ExecuteJavaScriptAction ea ? ea with { Script = f(ea.Script) } : e).ToList(), "Replace Script"));
        return cmds.Count == 0 ? null : new CompositeCommand("Replace Script", cmds);
    }

    /// <summary>Text properties of an object: its rich text, each state's text, marker popup, table grid cells, drop-down items + placeholder, quiz question + choices. All addressed by id; table-cell rewrites clone the grid; a dropdown used as an answer list is skipped.</summary>
    private static IEnumerable<Target> TextTargets(Slide slide, SlideObject obj, string where)
    {
        RichText? text = obj.Text;
        // The rewrite is based on the text captured here, while Texts re-reads obj.Text on each
        // call.
        if (text is not null)
            yield return new Target
            {
                Key = "text:" + obj.Id, Field = SearchField.SlideText, SlideId = slide.Id, ObjectId = obj.Id,
                Where = where + " / text",
                Texts = () => RunTexts(obj.Text),
                Rewrite = f => RewriteRich(text, f) is { } nt
                    ? SetPropertyCommand.Create(obj, nameof(SlideObject.Text), nt, "Replace Text") : null,
            };
        foreach (ObjectState state in obj.States)
        {
            RichText? stateText = state.Text;
            if (stateText is null) continue;
            yield return new Target
            {
                Key = "state:" + state.Id, Field = SearchField.SlideText, SlideId = slide.Id, ObjectId = obj.Id,
                Where = where + " / state " + state.Name,
                Texts = () => RunTexts(state.Text),
                Rewrite = f => RewriteRich(stateText, f) is { } nt
                    ? SetPropertyCommand.Create(state, nameof(ObjectState.Text), nt, "Replace Text") : null,
            };
        }
        switch (obj)
        {
            // The content is captured when the target is built, so the rewrite starts from that
            // captured popup and not from a value read later.
            case MarkerObject when ((MarkerObject)obj).Content is { } mc:
                yield return new Target
                {
                    Key = "marker:" + obj.Id, Field = SearchField.SlideText, SlideId = slide.Id, ObjectId = obj.Id,
                    Where = where + " / popup",
                    Texts = () => RunTexts(((MarkerObject)obj).Content),
                    Rewrite = f => RewriteRich(mc, f) is { } nt
                        ? SetPropertyCommand.Create(obj, nameof(MarkerObject.Content), nt, "Replace Text") : null,
                };
                break;
            case TableObject:
                yield return new Target
                {
                    Key = "table:" + obj.Id, Field = SearchField.SlideText, SlideId = slide.Id, ObjectId = obj.Id,
                    Where = where + " / table cells",
                    Texts = () => ((TableObject)obj).Grid.Cells.SelectMany(c => RunTexts(c.Text)),
                    Rewrite = f =>
                    {
                        // Cells are edited on a clone so the live grid stays untouched until the
                        // command runs, and undo can restore the old grid.
                        var grid = ((TableObject)obj).Grid.Clone(); bool any = false;
                        foreach (TableCell c in grid.Cells)
                            if (c.Text is { } t && RewriteRich(t, f) is { } nt) { c.Text = nt; any = true; }
                        return any ? SetPropertyCommand.Create(obj, nameof(TableObject.Grid), grid, "Replace Text") : null;
                    },
                };
                break;
            case DropdownObject:
            {
                // Dropdowns used as answer lists are not searched here.
                if (Localization.TextSlots.IsAnswerList(slide, (DropdownObject)obj)) yield break;
                yield return new Target
                {
                    Key = "dropdown:" + obj.Id, Field = SearchField.SlideText, SlideId = slide.Id, ObjectId = obj.Id,
                    Where = where + " / list items",
                    Texts = () => (((DropdownObject)obj).Placeholder is { } p ? new[] { p } : Array.Empty<string>()).Concat(((DropdownObject)obj).Items),
                    Rewrite = f =>
                    {
                        var cmds = new List<IModelCommand>();
                        if (((DropdownObject)obj).Placeholder is { } p0 && f(p0) is var np && np != p0)
                            cmds.Add(SetPropertyCommand.Create(obj, nameof(DropdownObject.Placeholder), np, "Replace Text"));
                        // Items are always mapped, and a command is only added when an ordinal
                        // comparison finds a difference.
                        var items = ((DropdownObject)obj).Items.Select(f).ToList();
                        if (!items.SequenceEqual(((DropdownObject)obj).Items, StringComparer.Ordinal))
                            cmds.Add(SetPropertyCommand.Create(obj, nameof(DropdownObject.Items), items, "Replace Text"));
                        return cmds.Count == 0 ? null : new CompositeCommand("Replace Text", cmds);
                    },
                };
                break;
            }
            case QuizQuestionObject:
                yield return new Target
                {
                    Key = "quiz:" + obj.Id, Field = SearchField.SlideText, SlideId = slide.Id, ObjectId = obj.Id,
                    Where = where + " / question",
                    Texts = () => new[] { ((QuizQuestionObject)obj).Prompt }.Concat(((QuizQuestionObject)obj).Choices.Select(c => c.Text)),
                    Rewrite = f =>
                    {
                        var cmds = new List<IModelCommand>();
                        // f runs twice for each changed string; the replacement is deterministic,
                        // so both calls give the same result.
                        if (f(((QuizQuestionObject)obj).Prompt) != ((QuizQuestionObject)obj).Prompt)
                            cmds.Add(SetPropertyCommand.Create(obj, nameof(QuizQuestionObject.Prompt), f(((QuizQuestionObject)obj).Prompt), "Replace Text"));
                        foreach (QuizChoice ch in ((QuizQuestionObject)obj).Choices)
                            if (f(ch.Text) != ch.Text)
                                cmds.Add(SetPropertyCommand.Create(ch, nameof(QuizChoice.Text), f(ch.Text), "Replace Text"));
                        return cmds.Count == 0 ? null : new CompositeCommand("Replace Text", cmds);
                    },
                };
                break;
        }
    }

    /// <summary>Every run's text in authored order (empty runs excluded—nothing to match in them); rich text may be null.</summary>
    private static IEnumerable<string> RunTexts(RichText? t) =>
        t is null ? [] : t.Paragraphs.SelectMany(p => p.Runs).Select(r => r.Text).Where(s => s.Length > 0);

    /// <summary>Rewrite every run's text per <paramref name="f"/>, preserving all formatting; null when nothing changed (so callers skip emitting a command). Empty runs pass through unchanged (matching RunTexts).</summary>
    public static RichText? RewriteRich(RichText t, Func<string, string> f)
    {
        bool any = false;
        var paras = new List<TextParagraph>();
        foreach (TextParagraph p in t.Paragraphs)
        {
            var runs = new List<TextRun>();
            foreach (TextRun r in p.Runs)
            {
                // Empty runs are kept as they are; without this, a pattern that matches empty text
                // could add text to runs that Find never reports.
                string n = r.Text.Length == 0 ? r.Text : f(r.Text);
                if (n != r.Text) any = true;
                // Runs are rebuilt with with, so formatting stays as it was and only Text changes,
                // and the run and paragraph counts stay the same.
                runs.Add(r with { Text = n });
            }
            paras.Add(p.WithRuns(runs));
        }
        // Returning null when nothing changed lets the callers skip issuing a no-op command.
        return any ? t.WithParagraphs(paras) : null;
    }
}
