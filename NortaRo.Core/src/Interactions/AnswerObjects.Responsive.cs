using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;

namespace NortaRo.Core.Interactions;

public static partial class AnswerObjects
{
    /// <summary>Moves a responsive question's answer objects into a group placed in the question's flow, just before the
    /// question, and turns answer objects on, as one undoable step. Returns null when the question has no flow or plan.</summary>
    static IModelCommand ConvertResponsive(Slide slide, QuizQuestionObject q, Project project)
    {
        // Nothing is built when the question sits in no flow container or has no plan; callers get
        // null rather than an empty command.
        if (FlowParent(slide, q) is not { } parent || PlanResponsive(q, project) is not { } frame) return null;
        var made = new List<(Key key, SlideObject obj)>();
        var group = Build(frame, q, null, made);
        // hotspot regions are linked to the objects made for them
        var regionLinks = Links(q, made);
        // With no "entry" part in the plan, entry is null and the question's input object stays as
        // it was.
        var entry = made.FirstOrDefault(m => m.key.Role == "entry").obj;
        var oldInput = q.InputObjectId;
        var collection = parent.Children;
        return new CompositeCommand("Use answer objects", new IModelCommand[]
        {
            new DelegateCommand("Add answer objects", () => collection.Insert(Math.Max(0, collection.IndexOf(q)), group),
                                                      () => collection.Remove(group)),
            new DelegateCommand("Use answer objects", () =>
            {
                q.AnswerObjects = true;
                if (entry is not null) q.InputObjectId = entry.Id;
                foreach (var (region, id, _) in regionLinks) region.ObjectId = id;
            },
            () =>
            {
                q.AnswerObjects = false;
                // Undo restores the input id and each region's object id captured before the
                // command ran, not the values current at undo time.
                q.InputObjectId = oldInput;
                foreach (var (region, _, old) in regionLinks) region.ObjectId = old;
            }),
        });
    }

    /// <summary>Builds a placed answer group for a loaded responsive question from the loose objects that belong to it;
    /// those objects leave the list. Returns null when the question is not native or has no plan.</summary>
    public static ContainerObject AdoptResponsive(QuizQuestionObject q, IList<SlideObject> loose, Project project)
    {
        if (!IsNative(q) || PlanResponsive(q, project) is not { } frame) return null;
        var matched = new Dictionary<Key, SlideObject>();
        foreach (var o in loose.Where(o => o.AnswerOf?.QuestionId == q.Id).ToList())
        {
            // Every matching object leaves the list, duplicates included; a duplicate stays out
            // but no longer claims the question.
            loose.Remove(o);
            // a second object claiming the same part is released
            if (!matched.TryAdd(Key.Of(o.AnswerOf), o)) o.AnswerOf = null;
        }
        var made = new List<(Key key, SlideObject obj)>();
        var group = (ContainerObject)Build(frame, q, matched, made);
        foreach (var (region, id, _) in Links(q, made)) region.ObjectId = id;
        // the input is the entry object
        if (made.FirstOrDefault(m => m.key.Role == "entry").obj is { } entry) q.InputObjectId = entry.Id;
        return group;
    }

    /// <summary>Brings a responsive question's answer objects in line with its plan: rows are put in order, the hotspot
    /// stage follows the picture's shape, objects the plan no longer holds are deleted and duplicates released.</summary>
    static void ReconcileResponsive(Slide slide, QuizQuestionObject q, List<IModelCommand> cmds, Project project)
    {
        if (FlowParent(slide, q) is not { } parent || PlanResponsive(q, project) is not { } frame) return;
        var owned = Owned(slide, q).ToList();
        var byKey = new Dictionary<Key, SlideObject>();
        var dupes = new List<SlideObject>();
        foreach (var o in owned)
            if (!byKey.TryAdd(Key.Of(o.AnswerOf), o)) dupes.Add(o);
        // The planned keys are taken before Mutate, so objects created during this pass are
        // exempted separately through fresh.
        var planned = frame.All().Select(n => n.Key).ToHashSet();
        var fresh = new List<(Key key, SlideObject obj)>();
        Mutate(frame, parent.Children, byKey, q, cmds, fresh);

        // Only the answer group and the word-bank sentence rows are reordered; other containers
        // keep their order.
        foreach (var n in frame.All().Where(n => n.Key.Role is "aoGroup" or "wbLine"))
            if (byKey.GetValueOrDefault(n.Key) is ContainerObject box) PutInOrder(box, n, q, cmds);

        // the hotspot stage takes the picture's own shape
        if (q.QuestionType == QuestionType.Hotspot
            && byKey.GetValueOrDefault(new Key("aoStage", null, null)) is ContainerObject stage
            && q.Spec?.ImageAssetId is { } assetId && project?.FindAsset(assetId) is { PixelWidth: > 0, PixelHeight: > 0 } asset)
        {
            // The ratio is rounded to four places, e.g. 1920x1080 gives 1.7778; with the 1e-4
            // tolerance, an unchanged picture adds no command.
            var ratio = Math.Round((double)asset.PixelWidth / asset.PixelHeight, 4);
            if (Math.Abs(stage.AspectRatio - ratio) > 1e-4)
                cmds.Add(SetPropertyCommand.Create(stage, nameof(ContainerObject.AspectRatio), ratio, "Change hotspot picture"));
        }

        Sync(q, byKey, cmds);
        if (q.QuestionType == QuestionType.WordBank) FitWordBankResponsive(q, byKey, cmds, project);

        // an object the plan no longer holds is deleted, unless it was just created
        foreach (var (key, o) in byKey.ToList())
            if (!planned.Contains(key) && !fresh.Any(f => ReferenceEquals(f.obj, o)))
            {
                var list = ChoiceObjects.FindList(slide, o);
                // An object found in no slide list gets no delete command.
                if (list is not null) cmds.Add(new RemoveItemCommand<SlideObject>(list, o, "Delete answer object"));
            }
        foreach (var o in dupes)
            cmds.Add(SetPropertyCommand.Create(o, nameof(SlideObject.AnswerOf), null, "Release answer object"));
    }

    /// <summary>Puts a row's answer objects in the plan's order, as one undoable step; other members keep their places.</summary>
    static void PutInOrder(ContainerObject box, RNode frame, QuizQuestionObject q, List<IModelCommand> cmds)
    {
        var order = frame.Kids.Select(n => n.Key).ToList();
        var members = box.Children.Select((o, i) => (o, i)).Where(t => t.o.AnswerOf is { } a
            && a.QuestionId == q.Id && order.Contains(Key.Of(a))).ToList();
        var sorted = members.Select(t => t.o).OrderBy(o => order.IndexOf(Key.Of(o.AnswerOf))).ToList();
        // Already in order means no command is added, so no empty undo step appears.
        if (members.Select(t => t.o).SequenceEqual(sorted)) return;
        var before = box.Children.ToList();
        var after = before.ToList();
        // Sorted members fill only the slots members held, so other children stay put: [A, x, B]
        // with plan order B, A becomes [B, x, A].
        for (var i = 0; i < members.Count; i++) after[members[i].i] = sorted[i];
        cmds.Add(new DelegateCommand("Put rows in order", () => SetChildren(box, after), () => SetChildren(box, before)));
    }

    static void SetChildren(ContainerObject c, List<SlideObject> items)
    {
        // Each item is moved to its index in turn, or inserted if absent; anything left past the
        // list's length is cut off.
        for (int i = 0; i < items.Count; i++)
        {
            var at = c.Children.IndexOf(items[i]);
            if (at != i)
            {
                if (at >= 0) c.Children.Move(at, i);
                else c.Children.Insert(i, items[i]);
            }
        }
        while (c.Children.Count > items.Count) c.Children.RemoveAt(c.Children.Count - 1);
    }

    /// <summary>Problems with a responsive question's answer objects, worded for the course author.</summary>
    public static IReadOnlyList<string> ResponsiveProblems(Slide slide, QuizQuestionObject q)
    {
        // Non-native questions and non-responsive slides always get an empty list.
        if (!IsNative(q) || slide.Mode != SlideLayoutMode.Responsive) return System.Array.Empty<string>();
        var problems = new List<string>();
        // a word-bank blank belongs in the sentence's row
        if (q.QuestionType == QuestionType.WordBank
            && Owned(slide, q).Any(o => o.AnswerOf.Role == "wbBlank" && FlowParent(slide, o) is not { AnswerOf.Role: "wbLine" }))
            problems.Add("a blank of the word bank was moved out of its sentence row; the learner sees it away from the sentence");
        if (q.QuestionType == QuestionType.Hotspot)
        {
            // Only static containers owned by the question count as a picture stage.
            var stages = Owned(slide, q).OfType<ContainerObject>().Where(c => c.Mode == ContainerMode.Static).ToList();
            var outside = Owned(slide, q).Where(o => o.AnswerOf.Role == "area" && !stages.Any(st => st.Children.Contains(o)))
                                         .Select(o => o.Name).ToList();
            if (outside.Count > 0)
                problems.Add("hotspot areas outside the picture area (" + string.Join(", ", outside.Take(3)) + ") do not lie over the picture");
        }
        return problems;
    }
    #region Sentence flow

    /// <summary>Supplies the sentence flow for a project; without it, the estimated flow is used.</summary>
    public static Func<Project, ISentenceFlow> FlowProvider { get; set; }

    /// <summary>
    /// Without a provider, or when it returns null, the estimated flow is used.
    /// </summary>
    static ISentenceFlow Flow(Project project) => FlowProvider?.Invoke(project) ?? EstimatedSentenceFlow.Instance;
    #endregion

    /// <summary>The word items this question's answer objects can stand for — blanks, then distractors.</summary>
    public static IReadOnlyList<(string ItemId, string Word)> WordItems(QuestionSpec s) =>
        InteractionScoring.ParseTemplate(s.Template).Where(p => p.IsBlank)
            .Select((b, i) => (i.ToString(CultureInfo.InvariantCulture), b.Text))
            .Concat(s.Distractors.Select(d => (d.Id, d.Text))).ToList();

    /// <summary>
    /// The gap is sized from the longest trimmed item: 10 chars gives ceil(10*0.52/0.55)=10, plus 2
    /// is 12; no items counts as 4, giving 6; the result is always 4 to 40.
    /// </summary>
    public static int GapCount(QuestionSpec s) =>
        Math.Clamp((int)Math.Ceiling(WordItems(s).Select(w => w.Word.Trim().Length).DefaultIfEmpty(4).Max() * 0.52 / 0.55) + 2, 4, 40);

    /// <summary>The sentence with each blank replaced by a run of figure spaces sized from the longest item.</summary>
    public static string SentenceText(QuestionSpec s)
    {
        var gap = new string('\u2007', GapCount(s));
        var sb = new StringBuilder();
        foreach (var (blank, text) in Tokens(s.Template)) sb.Append(blank ? gap : text);
        return sb.ToString();
    }

    /// <summary>The blanks, as (index, length) runs of figure spaces in the object's text.</summary>
    public static IReadOnlyList<(int index, int length)> GapRuns(string text)
    {
        var runs = new List<(int, int)>();
        for (int i = 0; i < (text ?? string.Empty).Length; i++)
            if (text[i] == '\u2007')
            {
                int j = i;
                while (j < text.Length && text[j] == '\u2007') j++;
                runs.Add((i, j - i));
                // Set to the run's last index so the loop's increment resumes just after the run.
                i = j - 1;
            }
        return runs;
    }

    static List<(bool blank, string text)> Tokens(string template)
    {
        var list = new List<(bool, string)>();
        var t = template ?? string.Empty;
        int i = 0;
        while (i < t.Length)
        {
            int open = t.IndexOf("[[", i, StringComparison.Ordinal);
            int close = open < 0 ? -1 : t.IndexOf("]]", open + 2, StringComparison.Ordinal);
            // An unclosed "[[" or a missing "]]" makes the rest of the template plain text.
            if (open < 0 || close < 0) { list.Add((false, t[i..])); break; }
            if (open > i) list.Add((false, t[i..open]));
            var pipe = t[(open + 2)..close].Split('|').Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
            // A bracket pair with no non-empty option, such as "[[ | ]]", is kept as text, not a
            // blank; a blank's raw text includes its brackets.
            list.Add((pipe.Length > 0, t[open..(close + 2)]));
            i = close + 2;
        }
        return list;
    }

    static string WordText(QuestionSpec s, string item) =>
        WordItems(s).FirstOrDefault(w => w.ItemId == item).Word;

    /// <summary>Writes an edited sentence back into the template, keeping each blank; false when the number of gaps changed.</summary>
    static bool WriteSentence(QuestionSpec s, string text)
    {
        var blanks = Tokens(s.Template).Where(t => t.blank).Select(t => t.text).ToList();
        var runs = GapRuns(text);
        // The template is left unchanged when the gap count differs from the blank count.
        if (runs.Count != blanks.Count) return false;
        var sb = new StringBuilder();
        int at = 0;
        for (int i = 0; i < runs.Count; i++)
        {
            // Each gap run is swapped for the original blank text, so the run's width does not
            // matter and the blank's options survive.
            sb.Append(text, at, runs[i].index - at).Append(blanks[i]);
            at = runs[i].index + runs[i].length;
        }
        sb.Append(text, at, text.Length - at);
        s.Template = sb.ToString();
        return true;
    }

    static bool WriteWord(QuestionSpec s, string item, string text)
    {
        var t = text.Trim();
        // Words carrying the blank delimiters or the option separator are refused, since they
        // would change how the template parses.
        if (t.Length == 0 || t.Contains("[[") || t.Contains("]]") || t.Contains('|')) return false;
        if (s.Distractors.FirstOrDefault(d => d.Id == item) is { } d) { d.Text = t; return true; }
        // NumberStyles.None accepts digits only, with no sign or spaces, matching the ids
        // WordItems builds for blanks.
        if (!int.TryParse(item, NumberStyles.None, CultureInfo.InvariantCulture, out var index)) return false;
        var sb = new StringBuilder();
        int n = 0;
        bool done = false;
        foreach (var (blank, raw) in Tokens(s.Template))
            if (blank && n++ == index)
            {
                // Empty options are dropped on rewrite; the list is never empty here, because only
                // tokens with an option count as blanks.
                var pipe = raw[2..^2].Split('|').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
                // Only the first option, the one WordItems shows, is replaced; the other options
                // stay.
                pipe[0] = t;
                sb.Append("[[").Append(string.Join("|", pipe)).Append("]]");
                done = true;
            }
            else sb.Append(raw);
        // An index beyond the blank count leaves the template untouched and returns false.
        if (done) s.Template = sb.ToString();
        return done;
    }
}
