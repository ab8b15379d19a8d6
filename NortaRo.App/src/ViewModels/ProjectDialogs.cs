/*
 * Builds the property-inspector sections for a course's LMS and LRS reporting, for one results
 * slide's scoring scope, and for the project-wide quiz settings. Each editor gets a read delegate
 * that pulls the live value from the model and a write delegate that commits a command through the
 * document. Plain property edits go through Set. Results-slide edits go through a local Apply that
 * replaces the slide's whole ResultSlideScope record. The summary, tag and key helpers are public
 * and are also called from the sections' read-only info lines and buttons.
 */
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.ViewModels.Properties;
using NortaRo.App.ViewModels.Triggers;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;

namespace NortaRo.App.ViewModels;

/// <summary>Builds the inspector sections for the course's LMS reporting,
/// results slides and quiz settings. Every editor commits through the
/// property command, so undo, redo and dirty tracking come free.</summary>
public static class ProjectDialogs
{
    /// <summary>
    /// Commits one property change as a SetPropertyCommand on the document. Every write in this
    /// class pairs Execute with Undo.SealMerge, and this helper does the same, so plain editors
    /// only name the target, the property, the value and the undo label d.
    /// </summary>
    private static void Set(DocumentViewModel doc, object target, string prop, object? v, string d)
    {
        doc.Execute(SetPropertyCommand.Create(target, prop, v, d));
        // Called right after each Execute. The scope commits, the score-row insert and the tag
        // rename repeat this same pair by hand because they build other command types.
        doc.Undo.SealMerge();
    }

    /// <summary>Read-only line under the LMS tracking flags: what actually counts
    /// as complete. LmsRules.EffectiveTracking decides which flags apply.</summary>
    public static string TrackingSummary(Project p)
    {
        // The summary reads the effective flags, not the stored ones, so with Automatic set it
        // names what LmsRules resolves for this project rather than the word "automatic".
        LmsTracking e = LmsRules.EffectiveTracking(p);
        // Each applying flag adds one clause, in this fixed order: quiz result, trigger, slides
        // viewed.
        var rules = new List<string>();
        if (e.HasFlag(LmsTracking.QuizResult)) rules.Add("the quiz result");
        if (e.HasFlag(LmsTracking.CompleteTrigger)) rules.Add("a Complete Course trigger");
        // The threshold uses the "0" format, so it prints without decimals. Count gives "viewing 5
        // slides" and the percent unit gives "viewing 5% of slides".
        if (e.HasFlag(LmsTracking.SlidesViewed))
            rules.Add(p.Lms.SlidesViewedUnit == ThresholdUnit.Count
                ? $"viewing {p.Lms.SlidesViewedThreshold:0} slides"
                : $"viewing {p.Lms.SlidesViewedThreshold:0}% of slides");
        // With no applying flag it falls back to the all-slides wording. For example, quiz result
        // plus 80 percent slides viewed gives "the quiz result or viewing 80% of slides".
        string rule = rules.Count == 0 ? "viewing all slides" : string.Join(" or ", rules);
        // The reporting value is the enum name run through ChoiceEditor.Humanize and then
        // lowercased, so it reads inside the sentence.
        return "Completion is tracked by " + rule + "; reported as "
            + ChoiceEditor.Humanize(p.Lms.Reporting.ToString()).ToLowerInvariant() + ".";
    }

    /// <summary>The course's LMS reporting: what is sent, and to which LMS.</summary>
    public static IReadOnlyList<PropertySection> Lms(DocumentViewModel doc)
    {
        // Every read and write delegate below captures this LmsSettings instance, so the sections
        // act on the object that was current when they were built.
        LmsSettings lms = doc.Project.Lms;
        // Tests one flag with HasFlag, so a checkbox is ticked whenever its bit is set, whatever
        // other bits are set with it.
        bool Tracks(LmsTracking flag) => lms.Tracking.HasFlag(flag);
        // Sets or clears a single bit and keeps the others. With SlidesViewed|QuizResult,
        // unticking Quiz result stores SlidesViewed alone.
        void Track(LmsTracking flag, bool on) =>
            Set(doc, lms, nameof(LmsSettings.Tracking), on ? lms.Tracking | flag : lms.Tracking & ~flag, "Tracking");
        // The Automatic box is ticked only when Tracking equals Automatic exactly, and only
        // ticking it writes; unticking does nothing, so leaving Automatic takes ticking another
        // flag. A blank Activity id is stored as null and other text is trimmed. A negative
        // threshold is raised to 0.
        return
        [
            new PropertySection("Reporting", "lmsrep").
                Add(new ChoiceEditor("LMS reporting", ChoiceEditor.EnumOptions<LmsReporting>(r => r switch
                {
                    LmsReporting.PassedIncomplete => "Passed / Incomplete",
                    LmsReporting.PassedFailed => "Passed / Failed",
                    LmsReporting.CompletedIncomplete => "Completed / Incomplete",
                    _ => "Completed / Failed"
                }), () => [lms.Reporting], v => Set(doc, lms, nameof(LmsSettings.Reporting), v, "LMS Reporting"))).
                Add(new TextEditor("Activity id", () => new[] { lms.ActivityId },
                    v => Set(doc, lms, nameof(LmsSettings.ActivityId), string.IsNullOrWhiteSpace(v) ? null : v!.Trim(), "Activity Id"))
                    { Placeholder = "Derived from the project" }),
            new PropertySection("Tracking", "lmstrack").
                Add(new BoolEditor("Automatic", () => [lms.Tracking == LmsTracking.Automatic],
                    v => { if (v) Set(doc, lms, nameof(LmsSettings.Tracking), LmsTracking.Automatic, "Tracking"); })
                { Text = "Automatic (quiz result or complete trigger when present, otherwise slides viewed)" }).
                Add(new BoolEditor("Slides viewed", () => [Tracks(LmsTracking.SlidesViewed)],
                    v => Track(LmsTracking.SlidesViewed, v))
                { Text = "When the learner views enough slides" }).
                Add(new NumberEditor("Threshold", () => [lms.SlidesViewedThreshold],
                    v => Set(doc, lms, nameof(LmsSettings.SlidesViewedThreshold), Math.Max(0, v), "Threshold"))
                { Minimum = 0, Decimals = 0, Hint = "0 = all slides" }).
                Add(new ChoiceEditor("Unit", ChoiceEditor.EnumOptions<ThresholdUnit>(u =>
                        u == ThresholdUnit.Count ? "Number of slides" : "Percent of slides"),
                    () => [lms.SlidesViewedUnit],
                    v => Set(doc, lms, nameof(LmsSettings.SlidesViewedUnit), v, "Threshold Unit"))).
                Add(new ChoiceEditor("Count", ChoiceEditor.EnumOptions<SlideCountSource>(s =>
                        s == SlideCountSource.AllSlides ? "All slides" : "Slides in the menu"),
                    () => [lms.SlidesViewedTotal],
                    v => Set(doc, lms, nameof(LmsSettings.SlidesViewedTotal), v, "Slide Count"))).
                Add(new BoolEditor("Quiz result", () => [Tracks(LmsTracking.QuizResult)],
                    v => Track(LmsTracking.QuizResult, v))
                { Text = "Using the quiz result (results slide)" }).
                Add(new BoolEditor("Trigger", () => [Tracks(LmsTracking.CompleteTrigger)],
                    v => Track(LmsTracking.CompleteTrigger, v))
                { Text = "When a Complete Course trigger runs" }).
                Add(new ActionEditor("Effective") { ReadInfo = () => TrackingSummary(doc.Project) }),
            new PropertySection("LRS", "lmslrs").
                Add(new BoolEditor("Report to LRS", () => [lms.LrsEnabled],
                    v => Set(doc, lms, nameof(LmsSettings.LrsEnabled), v, "Report to LRS"))
                { Text = "Send xAPI statements to an LRS when no LMS launches the course (web output)" }).
                Add(new TextEditor("Endpoint", () => new[] { lms.LrsEndpoint },
                    v => Set(doc, lms, nameof(LmsSettings.LrsEndpoint), v, "LRS Endpoint"))
                {
                    // Validation treats a blank endpoint as valid. Otherwise it builds a throwaway
                    // LmsSettings with only LrsEnabled and the endpoint set, and any problem
                    // LrsRules reports shows the http/https message.
                    Placeholder = "https://lrs.example.com/xapi/",
                    Validate = v => string.IsNullOrWhiteSpace(v) || LrsRules.Problem(new LmsSettings
                    { LrsEnabled = true, LrsEndpoint = v }) == null ? null : "Enter an http:// or https:// address."
                }).
                Add(new TextEditor("Key", () => new[] { lms.LrsKey },
                    v => Set(doc, lms, nameof(LmsSettings.LrsKey), v, "LRS Key"))
                { Placeholder = "User name" }).
                Add(new TextEditor("Secret", () => new[] { lms.LrsSecret },
                    v => Set(doc, lms, nameof(LmsSettings.LrsSecret), v, "LRS Secret"))
                {
                    // The Check line below shows LrsRules' problem text first. With no problem it
                    // shows "Ready" with the endpoint from LrsRules.Endpoint when reporting is on,
                    // and "Off" otherwise.
                    Placeholder = "Password",
                    Hint = "The key and secret are written into the published files: use write-only LRS credentials"
                }).
                Add(new ChoiceEditor("Learner", ChoiceEditor.EnumOptions<LrsLearnerMode>(m => m switch
                {
                    LrsLearnerMode.Anonymous => "Anonymous (random id kept in the browser)",
                    _ => "Ask for name and email"
                }), () => [lms.LrsLearner], v => Set(doc, lms, nameof(LmsSettings.LrsLearner), v, "LRS Learner"))).
                Add(new BoolEditor("With LMS", () => [lms.LrsWithLms],
                    v => Set(doc, lms, nameof(LmsSettings.LrsWithLms), v, "Report to LRS with LMS"))
                { Text = "Also when a SCORM or AICC LMS launches the course (the LMS keeps tracking; the LRS gets xAPI statements)" }).
                Add(new ActionEditor("Check") { ReadInfo = () => LrsRules.Problem(lms) is { } p ? p : (lms.LrsEnabled ? "Ready: statements go to " + LrsRules.Endpoint(lms) : "Off") })
        ];
    }

    /// <summary>A slide carries a question: a question object on it, or a draw
    /// from a question bank.</summary>
    public static bool IsQuestionSlide(Slide s) =>
        s.Draw != null || s.AllObjects().Any(o => o is QuizQuestionObject);

    /// <summary>The results-slide scope of <paramref name="slide"/>: which
    /// questions its totals count, with which pass mark, and with which
    /// attempt, time and review rules. A distinct picker section per question
    /// source (questions on slides, results slides, banks, tags) keeps each
    /// one to its task; each picker is disabled — greyed out — on every
    /// result calculation but its own, so the choices always match what
    /// the slide counts.</summary>
    public static IReadOnlyList<PropertySection> ResultSlide(DocumentViewModel doc, Slide slide)
    {
        // The editors read slide.ResultScope on each call, and a null scope shows the project's
        // quiz values (passing score, attempts) and the key "Quiz".
        Project p = doc.Project;
        // A slide with no scope gets one only when an edit needs it: AllQuestions, plus a key from
        // NextKey. The key is computed at commit time, so it skips keys other slides already hold.
        ResultSlideScope Scope() => slide.ResultScope
            ?? new ResultSlideScope { Calculates = ResultCalculation.AllQuestions, Key = NextKey(p) };
        // Scope records are replaced whole through ResultScopeCommands.SetScope, so each edit is
        // one undoable step for the slide.
        void Apply(ResultSlideScope s)
        {
            doc.Execute(ResultScopeCommands.SetScope(p, slide, s));
            doc.Undo.SealMerge();
        }
        // The four option lists are built once, when the sections are built. Slides, banks or tags
        // added later appear only after the sections are rebuilt.
        var questionOptions = p.AllSlides().Where(IsQuestionSlide)
            .Select(s => new ChoiceOption(s.Name, s.Id)).ToList();
        // Other results slides are those with a scope of their own, the slide chosen in the Quiz
        // settings, or slides QuestionOptionsViewModel recognises as results slides. This slide
        // itself is always left out.
        var resultOptions = p.AllSlides()
            .Where(s => s != slide && (s.ResultScope != null || s.Id == p.Quiz.ResultSlideId
                || NortaRo.App.Questions.QuestionOptionsViewModel.IsResultSlide(s)))
            .Select(s => new ChoiceOption(s.Name, s.Id)).ToList();
        // Banks and slides are offered by name and stored by id. Tags are both the label and the
        // stored value.
        var bankOptions = p.Banks.Select(b => new ChoiceOption(b.Name, b.Id)).ToList();
        var tagOptions = AllTags(p).Select(t => new ChoiceOption(t, t)).ToList();
        // Each picker is enabled only while Calculates matches its source, and committing a picker
        // also sets Calculates to that source. The passing score is clamped to 0–100 before it is
        // stored.
        return
        [
            new PropertySection("Scores", "rsscope")
                .Add(new ChoiceEditor("Calculates", ChoiceEditor.EnumOptions<ResultCalculation>(c => c switch
                {
                    ResultCalculation.AllQuestions => "All questions",
                    ResultCalculation.SelectedQuestions => "Selected questions",
                    ResultCalculation.Banks => "Question banks",
                    ResultCalculation.Tags => "Question tags",
                    _ => "Other results slides"
                }), () => [slide.ResultScope?.Calculates ?? ResultCalculation.AllQuestions],
                    v =>
                    {
                        // The picker hands back a boxed enum value, cast back here.
                        var c = (ResultCalculation)v!;
                        // Choosing All questions on a slide with no scope leaves ResultScope null,
                        // so the default choice never creates a scope on its own.
                        if (slide.ResultScope == null && c == ResultCalculation.AllQuestions) return;
                        // The with-copy keeps the existing lists, key and limits and changes only
                        // the calculation, so switching sources back and forth does not lose
                        // earlier picks.
                        Apply(Scope() with { Calculates = c });
                    }))
                .Add(new NortaRo.App.ViewModels.Triggers.MultiChoiceEditor("Questions", questionOptions,
                    () => slide.ResultScope?.QuestionSlideIds ?? Array.Empty<string>(),
                    v => Apply(Scope() with
                    {
                        Calculates = ResultCalculation.SelectedQuestions,
                        QuestionSlideIds = v.ToList()
                    }))
                { DisabledProbe = () => slide.ResultScope?.Calculates == ResultCalculation.SelectedQuestions ? null
                    : "Used when it calculates Selected questions" })
                .Add(new NortaRo.App.ViewModels.Triggers.MultiChoiceEditor("Results slides", resultOptions,
                    () => slide.ResultScope?.ResultSlideIds ?? Array.Empty<string>(),
                    v => Apply(Scope() with
                    {
                        Calculates = ResultCalculation.ResultSlides,
                        ResultSlideIds = v.ToList()
                    }))
                { DisabledProbe = () => slide.ResultScope?.Calculates == ResultCalculation.ResultSlides ? null
                    : "Used when it calculates Other results slides" })
                .Add(new NortaRo.App.ViewModels.Triggers.MultiChoiceEditor("Banks", bankOptions,
                    () => slide.ResultScope?.BankIds ?? Array.Empty<string>(),
                    v => Apply(Scope() with
                    {
                        Calculates = ResultCalculation.Banks,
                        BankIds = v.ToList()
                    }))
                { DisabledProbe = () => slide.ResultScope?.Calculates == ResultCalculation.Banks ? null
                    : "Used when it calculates Question banks" })
                .Add(new NortaRo.App.ViewModels.Triggers.MultiChoiceEditor("Tags", tagOptions,
                    () => slide.ResultScope?.Tags ?? Array.Empty<string>(),
                    v => Apply(Scope() with
                    {
                        Calculates = ResultCalculation.Tags,
                        Tags = v.ToList()
                    }))
                { DisabledProbe = () => slide.ResultScope?.Calculates == ResultCalculation.Tags ? null
                    : "Used when it calculates Question tags" })
                .Add(new NumberEditor("Passing score", () => [slide.ResultScope?.PassingPercent ?? p.Quiz.PassingPercent],
                    v => Apply(Scope() with { PassingPercent = Math.Clamp(v, 0, 100) }))
                { Unit = "%", Minimum = 0, Maximum = 100, Decimals = 0 }),
            ScoreRows(doc, slide, Scope, Apply),
            new PropertySection("More options", "rsmore")
                .Add(new NumberEditor("Attempts", () => [slide.ResultScope?.Attempts ?? p.Quiz.Attempts],
                    v => Apply(Scope() with { Attempts = (int)Math.Max(0, v) })) {
                    // Attempts are floored at 0 and cast to int, which truncates, so 2.7 becomes
                    // 2. The time limit is shown in minutes and stored as rounded seconds, so 1.5
                    // minutes is stored as 90 and 0 means no limit.
                    Minimum = 0, Decimals = 0, Hint = "Counted for this results slide's questions; 0 = unlimited"
                })
                .Add(new NumberEditor("Time limit", () => [(slide.ResultScope?.TimeLimitSeconds ?? 0d) / 60d],
                    v => Apply(Scope() with { TimeLimitSeconds = Math.Max(0, Math.Round(v * 60)) }))
                { Unit = "min", Minimum = 0, Decimals = 1,
                    Hint = "For this results slide's questions; 0 = no limit" })
                .Add(new TextEditor("Variables", () => new[] { slide.ResultScope?.Key ?? "Quiz" },
                    v => Apply(Scope() with { Key = ResultSlideScope.CleanKey(v) }))
                { Hint = "The score is in Results.<name>.ScorePercent, .ScorePoints, .Passed (Quiz.* without a scope)" })
                .Add(new ChoiceEditor("Correct answers", [
                    new ChoiceOption("Like the Quiz page", null),
                    new ChoiceOption("Show in review", true),
                    new ChoiceOption("Hide in review", false)
                ], () => [slide.ResultScope?.ShowsCorrectAnswers],
                    v => { if (slide.ResultScope == null && v == null) return;
                        // The three-way choice maps to null, true or false. Picking "Like the Quiz
                        // page" (null) on an unscoped slide returns early, so no scope is created
                        // for it. Ticking LMS reporting sets the project's results slide through
                        // QuestionCommands, while unticking does nothing, because another slide
                        // has to be chosen instead.
                        Apply(Scope() with { ShowsCorrectAnswers = (bool?)v }); })
                { Hint = "Review from this results slide: show the correct answers, or only whether the learner's answers were right or wrong" }),
            new PropertySection("Reporting", "rsreport")
                .Add(new BoolEditor("LMS", () => [p.Quiz.ResultSlideId == slide.Id],
                    v => { if (v && p.Quiz.ResultSlideId != slide.Id)
                        { doc.Execute(NortaRo.Core.Commands.QuestionCommands.SetResultSlide(p, slide.Id)); doc.Undo.SealMerge(); } })
                { Text = "Report this results slide to the LMS (and use it for Quiz.* variables)" })
        ];
    }

    /// <summary>Every tag on the project's questions, in banks and on slides,
    /// without duplicates (case-insensitive), sorted.</summary>
    public static IReadOnlyList<string> AllTags(Project p) =>
        p.Banks.SelectMany(b => b.AllQuestions())
            .Concat(p.AllSlides().SelectMany(s => s.AllObjects().OfType<QuizQuestionObject>()))
            .SelectMany(q => QuestionTags.Parse(q.Tags))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Order(StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>Breakdown rows (bank / tag) under the total score, on any results
    /// slide. Off by default.</summary>
    static PropertySection ScoreRows(
        DocumentViewModel doc, Slide slide, Func<ResultSlideScope> scope, Action<ResultSlideScope> apply)
    {
        // Takes the scope factory and Apply from ResultSlide, so the breakdown choice commits
        // through the same path as the other scope edits.
        Project p = doc.Project;
        var insert = new RelayCommand(() =>
        {
            // InsertRows can return null, and then nothing is executed or sealed.
            if (ResultBreakdownCommands.InsertRows(p, slide) is { } cmd) { doc.Execute(cmd); doc.Undo.SealMerge(); }
        });
        var rename = new RelayCommand(() =>
        {
            // The suggested tag is the id of the first by-tag row. With no such row it is null,
            // and RenameTag then suggests its own first tag.
            var tags = ResultBreakdowns.Rows(p, slide)
                .Where(r => r.Kind == ResultBreakdown.ByTag).Select(r => r.Id).Distinct().ToList();
            RenameTag(doc, tags.FirstOrDefault());
        });
        // The Insert button is passed true and the Rename button false as the fourth argument of
        // ActionButton.
        return new PropertySection("Score rows", "rsrows")
            .Add(new ChoiceEditor("Rows", ChoiceEditor.EnumOptions<ResultBreakdown>(b => b switch
            {
                ResultBreakdown.ByBank => "One per question bank",
                ResultBreakdown.ByTag => "One per tag",
                _ => "None (total only)"
            }), () => [slide.ResultScope?.Breakdown ?? ResultBreakdown.Off],
                v => { var k = (ResultBreakdown)v!;
                    // Picking "None" on an unscoped slide returns early, the same default rule as
                    // the Calculates choice.
                    if (slide.ResultScope == null && k == ResultBreakdown.Off) return;
                    // Only Breakdown changes, and the rows use the scope's own passing score.
                    apply(scope() with { Breakdown = k }); })
            { Hint = "Score, pass / fail and status per bank or tag of this slide's questions (same pass mark)" })
            .Add(new ActionEditor("On the slide")
            {
                ReadInfo = () =>
                {
                    // The rows are computed on every read, so the line follows the slide's current
                    // questions.
                    var rows = ResultBreakdowns.Rows(p, slide);
                    // The null pattern also covers a missing scope, so past this check
                    // slide.ResultScope is non-null.
                    if (slide.ResultScope?.Breakdown is null or ResultBreakdown.Off)
                        return "Only the total score";
                    // "No rows" is two different things: a by-bank slide
                    // whose questions draw from no bank, vs. a by-tag slide whose
                    // questions carry no tags — each has its own message.
                    if (rows.Count == 0)
                        return slide.ResultScope.Breakdown == ResultBreakdown.ByBank
                            ? "No question bank is drawn by this slide's questions"
                            : "This slide's questions have no tags";
                    // The variable prefix comes from the first row and the scope key. With two
                    // rows the text reads "2 rows: A, B. Variables: …".
                    string prefix = rows[0].Prefix(slide.ResultScope.Key);
                    return $"{rows.Count} row{(rows.Count == 1 ? "" : "s")}: "
                        + string.Join(", ", rows.Select(r => r.Label))
                        + $". Variables: {prefix}ScorePercent, .Status, .Passed ...";
                },
                Buttons =
                [
                    new ActionButton("Insert Score Rows", insert, "Icon.ScoreRows", true),
                    new ActionButton("Rename Tag...", rename, "Icon.Rename", false)
                ]
            });
    }

    /// <summary>Renames a tag on the project's questions, asking the user for
    /// the tag and its new name.</summary>
    public static bool RenameTag(DocumentViewModel doc, string? suggested = null)
    {
        // The tag list comes from ScoreRowRenames.AllTags, not this class's AllTags.
        IReadOnlyList<string> tags = ScoreRowRenames.AllTags(doc.Project);
        // With no tags at all it tells the user so and returns false without prompting.
        if (tags.Count == 0)
        {
            doc.Dialogs.ShowMessage("No question has a tag yet. Add tags on a question's properties or in the question bank.", "Rename Tag");
            return false;
        }
        // The prompt lists every tag and pre-fills the suggestion, or the first tag when there is
        // none.
        string? from = doc.Dialogs.Prompt("Tag to rename (" + string.Join(", ", tags) + "):",
            suggested ?? tags[0], "Rename Tag");
        // Cancelling or entering only spaces ends the rename with false and no change.
        if (string.IsNullOrWhiteSpace(from)) return false;
        // The match ignores case and surrounding spaces, so " safety " finds "Safety". The stored
        // spelling is then used from here on.
        string? exact = tags.FirstOrDefault(t => string.Equals(t, from.Trim(), StringComparison.OrdinalIgnoreCase));
        // An unknown tag gets a message naming the trimmed input, and the method returns false.
        if (exact == null) { doc.Dialogs.ShowMessage($"No question has the tag '{from.Trim()}'.", "Rename Tag"); return false; }
        string? to = doc.Dialogs.Prompt($"New name for the tag '{exact}':", exact, "Rename Tag");
        // A blank new name ends the rename without a change.
        if (string.IsNullOrWhiteSpace(to)) return false;
        // If ScoreRowRenames gives back no command, nothing runs and the method returns false.
        if (ScoreRowRenames.RenameTag(doc.Project, exact, to) is not { } cmd) return false;
        doc.Execute(cmd);
        doc.Undo.SealMerge();
        // True only after the rename command has run and been sealed.
        return true;
    }

    /// <summary>The next unused variable name for a new results slide's own score
    /// set: Results1, Results2, &hellip;</summary>
    public static string NextKey(Project p)
    {
        // Collects every key already used by a slide's scope. Unscoped slides add nothing, and the
        // comparison is ordinal, so "results1" does not block "Results1".
        var used = p.AllSlides().Select(s => s.ResultScope?.Key).OfType<string>().ToHashSet(StringComparer.Ordinal);
        // Counts up from 1 until a name is free. With Results1 and Results3 taken it returns
        // Results2. The loop ends because the set of used keys is finite.
        for (int n = 1; ; n++) if (!used.Contains("Results" + n)) return "Results" + n;
    }

    /// <summary>Quiz-page sections: scoring, attempts and review, new slides,
    /// timer and extra time. Every editor reads through so a change elsewhere
    /// shows here.</summary>
    public static IReadOnlyList<PropertySection> Quiz(DocumentViewModel doc)
    {
        // Every delegate captures this QuizSettings object, and the results-slide list is built
        // once from the slides present when the sections are built.
        QuizSettings q = doc.Project.Quiz;
        // Quiz attempts are floored at 0 and truncated to int. The time limit is shown in minutes
        // and stored as at least 60 seconds without rounding, so 0.5 minutes stores 60 and 2.5
        // stores 150. Warning, extension length and count pass through TimeExtension's clamps, and
        // the count is rounded first.
        return
        [
            new PropertySection("Scoring", "qscore")
                .Add(new NumberEditor("Passing score", () => [q.PassingPercent], v => Set(doc, q, nameof(QuizSettings.PassingPercent), v, "Passing Score"))
                { Unit = "%", Minimum = 0, Maximum = 100, Decimals = 0 })
                .Add(new BoolEditor("Round up", () => [q.RoundUp], v => Set(doc, q, nameof(QuizSettings.RoundUp), v, "Round Up"))
                { Text = "Round the score up to a whole percent" })
                .Add(new BoolEditor("Viewed only", () => [q.OnlyScoreViewed], v => Set(doc, q, nameof(QuizSettings.OnlyScoreViewed), v, "Only Score Viewed"))
                { Text = "Only score questions the learner saw" })
                .Add(new ChoiceEditor("Results slide", [new ChoiceOption("(none)"), .. doc.Project.AllSlides()
                        .Select(s => new ChoiceOption(s.Name, s.Id))], () => [q.ResultSlideId],
                    v => Set(doc, q, nameof(QuizSettings.ResultSlideId), v, "Results Slide"))),
            new PropertySection("Attempts and review", "qattempts")
                .Add(new NumberEditor("Attempts", () => [q.Attempts], v => { Set(doc, q, nameof(QuizSettings.Attempts), (int)Math.Max(0, v), "Quiz Attempts"); })
                { Minimum = 0, Decimals = 0, Hint = "0 = unlimited" })
                .Add(new ChoiceEditor("Review", ChoiceEditor.EnumOptions<QuizReviewMode>(), () => [q.ReviewMode], v => Set(doc, q, nameof(QuizSettings.ReviewMode), v, "Review Mode")))
                .Add(new BoolEditor("Review attempts", () => [q.ReviewShowsAttempts], v => Set(doc, q, nameof(QuizSettings.ReviewShowsAttempts), v, "Review Attempts"))
                { Text = "In review, show every try next to the correct answer" })
                .Add(new BoolEditor("Correct answers", () => [q.ReviewShowsCorrectAnswers], v => Set(doc, q, nameof(QuizSettings.ReviewShowsCorrectAnswers), v, "Show Correct Answers"))
                { Text = "Show the correct answers (off: only whether the learner's answers were right or wrong)" })
                .Add(new ChoiceEditor("Retry", ChoiceEditor.EnumOptions<QuizResetMode>(), () => [q.ResetMode], v => Set(doc, q, nameof(QuizSettings.ResetMode), v, "Retry Mode"))),
            new PropertySection("New slides", "qnew")
                .Add(new ChoiceEditor("Question slides", [new ChoiceOption("Follow the project"),
                        new ChoiceOption("Responsive", SlideLayoutMode.Responsive), new ChoiceOption("Fixed", SlideLayoutMode.Fixed)],
                    () => [q.NewQuestionSlideMode], v => Set(doc, q, nameof(QuizSettings.NewQuestionSlideMode), v, "New Question Slides"))
                { Hint = "Layout of new question, draw-from-bank and results slides (\"Follow the project\" uses the layout most slides have)" }),
            new PropertySection("Timer", "qtimer")
                .Add(new BoolEditor("Timer", () => [q.TimerEnabled], v => Set(doc, q, nameof(QuizSettings.TimerEnabled), v, "Quiz Timer"))
                { Text = "Limit the time" })
                .Add(new NumberEditor("Time limit", () => [q.TimeLimitSeconds / 60d], v => Set(doc, q, nameof(QuizSettings.TimeLimitSeconds), Math.Max(60, v * 60), "Time Limit"))
                { Unit = "min", Minimum = 1, Decimals = 1 })
                .Add(new ChoiceEditor("Starts", ChoiceEditor.EnumOptions<QuizTimerStart>(), () => [q.TimerStart], v => Set(doc, q, nameof(QuizSettings.TimerStart), v, "Timer Start")))
                .Add(new ChoiceEditor("Format", ChoiceEditor.EnumOptions<QuizTimerFormat>(f => f switch
                {
                    QuizTimerFormat.Remaining => "Time remaining",
                    QuizTimerFormat.Elapsed => "Time used",
                    QuizTimerFormat.RemainingOfTotal => "Remaining of total",
                    _ => "Used of total"
                }), () => [q.TimerFormat], v => Set(doc, q, nameof(QuizSettings.TimerFormat), v, "Timer Format"))
                { Hint = "How the quiz timer and results-slide countdowns read, e.g. 4:30 or 4:30 / 10:00" })
                .Add(new ChoiceEditor("When time is up", [
                    new ChoiceOption("Score open questions as wrong", QuestionTimeoutAction.MarkIncorrect),
                    new ChoiceOption("Submit the answers picked so far", QuestionTimeoutAction.SubmitAnswer)
                ], () => [q.TimeUpAction], v => Set(doc, q, nameof(QuizSettings.TimeUpAction), v, "Time-Up Action"))
                { Hint = "Quiz timer and results-slide countdowns. Then the results slide shows; Quiz.TimedOut and Results.<name>.TimedOut turn true, Quiz.TimeUsed holds the seconds used. Screen readers hear the time left at 5 min, 1 min, 30 s and 10 s." }),
            new PropertySection("Extra time", "qextratime")
                .Add(new BoolEditor("Extend time", () => [q.ExtendTimeAllowed], v => Set(doc, q, nameof(QuizSettings.ExtendTimeAllowed), v, "Extend Time"))
                { Text = "Warn before time runs out and offer \"Extend time\"",
                    Hint = "Quiz timer, results-slide countdowns, question time limits and countdown timers (WCAG 2.2.1)" })
                .Add(new NumberEditor("Warn at", () => [q.TimeWarningSeconds],
                    v => Set(doc, q, nameof(QuizSettings.TimeWarningSeconds), TimeExtension.ClampWarning(v), "Time Warning"))
                { Unit = "s left", Minimum = 20, Maximum = 300, Decimals = 0 })
                .Add(new NumberEditor("Add each time", () => [q.ExtendTimeSeconds],
                    v => Set(doc, q, nameof(QuizSettings.ExtendTimeSeconds), TimeExtension.ClampSeconds(v), "Extension Length"))
                { Unit = "s", Minimum = 10, Maximum = 3600, Decimals = 0 })
                .Add(new NumberEditor("Extensions", () => [q.MaxTimeExtensions],
                    v => Set(doc, q, nameof(QuizSettings.MaxTimeExtensions), TimeExtension.ClampMax((int)Math.Round(v)), "Maximum Extensions"))
                { Minimum = 1, Maximum = 99, Decimals = 0,
                    Hint = "Per time limit; WCAG asks for at least 10" })
                .Add(new BoolEditor("Learner choice", () => [q.LearnerCanAdjustTime], v => Set(doc, q, nameof(QuizSettings.LearnerCanAdjustTime), v, "Learner Time Choice"))
                { Text = "Learners can make time limits ten times longer or turn them off (Display panel)" })
        ];
    }
}
