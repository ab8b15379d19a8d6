using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Text;

/// <summary>One misspelling anywhere in the project, located so it can be jumped to
/// and fixed in place. The delegates keep the placement rule in one spot for the two
/// places a fix writes — rich text and plain-string fields.</summary>
public sealed class ProjectSpellIssue
{
    public required Slide Slide { get; init; }

    /// <summary>The object the word belongs to, or null where the field is not an
    /// object's text (slide notes).</summary>
    public SlideObject? Object { get; init; }

    /// <summary>A short plain-text label, used to tell fields with the same name
    /// apart — a question's prompt from one of its choices, say.</summary>
    public required string Where { get; init; }

    public required string Word { get; init; }
    public required int Offset { get; init; }

    /// <summary>Reads the text as it is now, since it can change between the scan and
    /// the moment the user fixes it.</summary>
    public required Func<string> Read { get; init; }

    /// <summary>A command that swaps one word for another, one undoable step.</summary>
    public required Func<int, int, string, IModelCommand?> Replace { get; init; }

    public SpellChecker? Checker { get; init; }
}

/// <summary>
/// Scans the WHOLE project — every object, quiz question and choice, Presenter note —
/// rather than the slide on screen. The title and name of each object are skipped:
/// they are labels, not prose.
/// </summary>
public static class ProjectSpellCheck
{
    /// <summary>Capped: the panel is a review pass, not a report to page through.
    /// A project full of made-up words would otherwise flood it.</summary>
    public const int MaxIssues = 2000;

    /// <summary>
    /// Defaults to every slide including bank slides. Results follow slide then object order and
    /// never exceed MaxIssues.
    /// </summary>
    public static List<ProjectSpellIssue> Scan(
        Project project, SpellChecker checker, IEnumerable<Slide>? slides = null,
        SpellDictionaries? dictionaries = null)
    {
        // Without supplied dictionaries, one set is built around the given checker.
        dictionaries ??= new SpellDictionaries(checker, SpellDictionaries.DefaultFolder);
        var result = new List<ProjectSpellIssue>();
        foreach (var slide in slides ?? project.AllSlidesAndBankSlides())
        {
            foreach (var obj in slide.AllObjects())
            {
                var o = obj;
                // Only objects with non-empty plain text are checked; the fix goes through the
                // rich-text splice, not a string rewrite.
                if (o.Text is { PlainText.Length: > 0 } text)
                    AddRich(result, dictionaries, slide, o, text, (s, l, r) => ReplaceInRichText(o, s, l, r));

                if (obj is QuizQuestionObject q)
                    ScanQuestion(result, checker, slide, q);

                // Checked after each object. AddRich and AddFor also stop at the cap, so the list
                // never grows past MaxIssues.
                if (result.Count >= MaxIssues)
                    return result;
            }

            // Presenter notes are plain text on the slide, not an object.
            var sl = slide;
            if (!string.IsNullOrEmpty(sl.Notes))
                AddFor(result, checker, sl, null, "Notes", () => sl.Notes ?? "",
                    (s, l, r) =>
                    {
                        // Reads the notes when the fix runs, not when they were scanned, so the
                        // range is checked against the current text.
                        var n = sl.Notes ?? "";
                        // A range that no longer fits gives no command rather than a mangled note.
                        if (s < 0 || s + l > n.Length) return null;
                        return SetPropertyCommand.Create(sl, "Notes",
                            n[..s] + r + n[(s + l)..], "Fix spelling");
                    });
        }
        return result;
    }

    /// <summary>A question's prompt and every choice — the words a learner reads both
    /// asking and answering.</summary>
    static void ScanQuestion(List<ProjectSpellIssue> result, SpellChecker checker, Slide slide, QuizQuestionObject q)
    {
        AddFor(result, checker, slide, q, "Question prompt", () => q.Prompt,
            (s, l, r) => StringProp(q, nameof(q.Prompt), q.Prompt, s, l, r, v => q.Prompt = v));

        // Iterates a snapshot, and each lambda captures its own choice, so each fix writes back to
        // the choice it came from.
        foreach (var ch in q.Choices.ToList())
            AddFor(result, checker, slide, q, "Answer choice", () => ch.Text,
                (s, l, r) => StringProp(ch, nameof(ch.Text), ch.Text, s, l, r, v => ch.Text = v));
    }

    /// <summary>Swaps one word in a plain string field as a single undoable step.</summary>
    static IModelCommand? StringProp(object target, string name, string current,
        int s, int l, string replacement, Action<string> set)
    {
        // Example: current "Helo world", s=0, l=4, replacement "Hello" gives "Hello world".
        if (s < 0 || s + l > current.Length) return null;
        var after = current[..s] + replacement + current[(s + l)..];
        // Both values are fixed when the command is built, so undo restores exactly the text this
        // fix replaced.
        var before = current;
        return new DelegateCommand("Fix spelling", () => set(after), () => set(before));
    }

    // ---- scanning ----

    static void AddRich(List<ProjectSpellIssue> result, SpellDictionaries dictionaries, Slide slide, SlideObject obj,
        RichText text, Func<int, int, string, IModelCommand?> replace)
    {
        foreach (var issue in dictionaries.Check(text))
        {
            if (result.Count >= MaxIssues) return;
            result.Add(new ProjectSpellIssue
            {
                Slide = slide,
                Object = obj,
                Where = obj.Name,
                Word = issue.Word,
                Offset = issue.Start,
                Read = () => obj.Text?.PlainText ?? "",
                Replace = replace,
                // The checker that flagged the word goes with the issue, so fixing
                // or ignoring it works on that checker's own dictionaries.
                Checker = ReferenceEquals(issue.Checker, dictionaries.Fallback) ? null : issue.Checker,
            });
        }
    }

    static void AddFor(List<ProjectSpellIssue> result, SpellChecker checker, Slide slide, SlideObject? obj,
        string where, Func<string> read, Func<int, int, string, IModelCommand?> replace)
    {
        // The text is read once at scan time. Offsets refer to that text, and Read fetches it
        // fresh later.
        foreach (var issue in checker.Check(read()))
        {
            if (result.Count >= MaxIssues) return;
            result.Add(new ProjectSpellIssue
            {
                Slide = slide,
                Object = obj,
                Where = where,
                Word = issue.Word,
                Offset = issue.Start,
                Read = read,
                Replace = replace,
            });
        }
    }

    // ---- fixing ----

    /// <summary>
    /// A command that replaces a range of the object's plain text, or null when the
    /// object has no text or the range no longer fits it — text edited after the scan
    /// misses the fix rather than corrupting the text.
    /// </summary>
    public static IModelCommand? ReplaceInRichText(SlideObject obj, int start, int length, string replacement)
    {
        var text = obj.Text;
        if (text is null) return null;
        var updated = ReplaceRange(text, start, length, replacement);
        if (updated is null) return null;
        return SetPropertyCommand.Create(obj, nameof(SlideObject.Text), updated, "Fix spelling");
    }

    /// <summary>Pure: <paramref name="start"/> / <paramref name="length"/> index the
    /// plain text of <paramref name="text"/>, where paragraphs are joined by a
    /// single <c>\n</c> — which <see cref="RichText.PlainText"/> produces too, so
    /// the offsets the checker reports count that same <c>\n</c>. The paragraph
    /// accounting steps 1 per paragraph break.
    /// Returns <c>null</c> when the range does not fall inside one paragraph — another
    /// way the text changed after the scan.</summary>
    public static RichText? ReplaceRange(RichText text, int start, int length, string replacement)
    {
        // A replacement holding '\n' would add a paragraph and throw off the one-per-break offset
        // accounting, so it is refused.
        if (start < 0 || length < 0 || replacement.Contains('\n')) return null;

        // Works on a clone, so the object's current text is untouched until the command applies
        // the updated copy.
        var copy = text.Clone();
        int idx = 0;
        foreach (var p in copy.Paragraphs)
        {
            int plen = p.Runs.Sum(r => r.Text.Length);
            // The whole range must lie in one paragraph. With paragraphs "ab" and "cde", "cde"
            // starts at 3 (2 + 1 for the break), so start 3, length 2 covers "cd".
            if (start >= idx && start + length <= idx + plen)
            {
                int local = start - idx;
                int acc = 0;
                bool done = false;
                foreach (var run in p.Runs.ToList())
                {
                    int next = acc + run.Text.Length;
                    // The flag limits the change to the first run that holds the range. A
                    // zero-length range at a boundary fits two adjacent runs.
                    if (!done && local >= acc && local + length <= next)
                    {
                        // The loop walks a snapshot, so the run's position is looked up in the
                        // live list before it is replaced.
                        int ri = p.Runs.IndexOf(run);
                        p.Runs[ri] = run with
                        {
                            Text = run.Text[..(local - acc)] + replacement + run.Text[(local - acc + length)..],
                        };
                        done = true;
                    }
                    acc = next;
                }
                // Normally the match was inside one run. If a styling boundary ever
                // lands inside it, splice across the runs rather than writing wrong
                // text or none at all.
                if (!done) return ReplaceAcrossRuns(copy, p, local, length, replacement);
                return copy;
            }
            idx += plen + 1; // the '\n' PlainText adds between paragraphs
        }
        // The start lies past the last paragraph, or the range crosses a paragraph break.
        return null;
    }

    /// <summary>The fallback for a word straddling a run boundary: the first run the
    /// match touches takes the replacement and the other runs lose their share of the
    /// matched text.</summary>
    static RichText ReplaceAcrossRuns(RichText copy, TextParagraph p, int local, int length, string replacement)
    {
        int acc = 0;
        bool first = true;
        for (int i = 0; i < p.Runs.Count; i++)
        {
            var run = p.Runs[i];
            int next = acc + run.Text.Length;
            // The overlap of the match with this run. With runs "he" and "llo", local 1 and length
            // 3, the overlap is [1,2) in the first run and [2,4) in the second.
            int from = Math.Max(local, acc), to = Math.Min(local + length, next);
            if (to > from)
            {
                var head = run.Text[..(from - acc)];
                string tail = run.Text[(to - acc)..];
                // Only the first touched run receives the replacement. Later runs just lose their
                // overlapping characters, and their styling stays.
                p.Runs[i] = run with { Text = head + (first ? replacement : "") + tail };
                first = false;
            }
            acc = next;
        }
        return copy;
    }
}
