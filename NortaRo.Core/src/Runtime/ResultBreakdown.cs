using NortaRo.Core.Model;

namespace NortaRo.Core.Runtime;

/// <summary>A question, scored, with everything a breakdown row measures: its bank and its tags.</summary>
public sealed record ScoredQuestion(QuestionResult Result, string? BankId, IReadOnlyList<string> Tags, bool IsSurvey);

/// <summary>One question a result slide's scope reaches, with what it is measured by.</summary>
public sealed record TaggedQuestion(QuizQuestionObject Question, string? BankId, IReadOnlyList<string> Tags);

/// <summary>The score of one breakdown row's items, sized by the project's quiz settings.</summary>
public sealed record RowScore(double Points, double MaxPoints, double Percent, bool Passed, int Total, int Answered, int Correct, string Status);

/// <summary>
/// The rows of a result slide's breakdown. A breakdown measures the questions of a bank, or of a tag, the slide can
/// see: those of its Draw (or the slide's own questions otherwise) that its scope also reaches. Every row is
/// one measure, with the questions of that measure as its items; a tag's row is the questions tagged with it, and a
/// bank's the questions of that bank. Tables carry bank and tag names in their variable names, so two that key alike
/// stay apart by number.
/// </summary>
public static class ResultBreakdowns
{
    /// <summary>The parts of every breakdown row's variables, after its slide key and the table's group key.</summary>
    public static IReadOnlyList<string> RowParts { get; } = ["ScorePoints", "ScoreMax", "ScorePercent", "Passed", "Status", "QuestionsAnswered", "QuestionsCorrect"];

    /// <summary>A tag name reduced to letters, digits and underscores; "Tag" when none remain.</summary>
    public static string TagKey(string tag)
    {
        // Null becomes an empty string, so a null tag keys as "Tag" instead of throwing. Only
        // ASCII letters, digits and underscores survive, for example "C# Basics" gives "CBasics".
        string s = new((tag ?? string.Empty).Where(c => char.IsAsciiLetterOrDigit(c) || c == '_').ToArray());
        return s.Length > 0 ? s : "Tag";
    }

    /// <summary>Whether a row measures its question: by tag, when the tag is among the question's tags; by bank, the row names the question's bank.</summary>
    public static bool InRow(BreakdownRow row, string? bankId, IReadOnlyList<string> tags)
        => row.Kind == ResultBreakdown.ByBank
            ? string.Equals(row.Id, bankId, StringComparison.Ordinal)
            : HasTag(tags, row.Id);

    /// <summary>Whether an item matches a table-event filter, by bank, by tag, or by both (a blank filter matches all).</summary>
    public static bool MatchesFilter(string? filterBankId, string? filterTag, string? bankId, IReadOnlyList<string> tags)
        => (string.IsNullOrEmpty(filterBankId) || string.Equals(filterBankId, bankId, StringComparison.Ordinal))
        && (string.IsNullOrEmpty(filterTag) || HasTag(tags, filterTag));

    /// <summary>Whether a question's tags name a tag, ignoring case.</summary>
    public static bool HasTag(IReadOnlyList<string>? tags, string tag)
        => tag is not null && tags is not null && tags.Any(t => string.Equals(t, tag, StringComparison.OrdinalIgnoreCase));

    /// <summary>Whether a scope reaches a question's bank and tags; a scope without a basis reaches everything.</summary>
    public static bool InScope(ResultSlideScope? scope, string? bankId, IReadOnlyList<string> tags)
        => scope?.Calculates switch
        {
            ResultCalculation.Banks => bankId is not null && (scope.BankIds ?? []).Contains(bankId, StringComparer.Ordinal),
            ResultCalculation.Tags => (scope.Tags ?? []).Any(t => HasTag(tags, t)),
            _ => true,
        };

    /// <summary>The questions a result slide's scope reaches and can also score: those in its scored slides that fall inside the scope.</summary>
    public static IEnumerable<TaggedQuestion> QuestionsScoredBy(Project project, Slide resultSlide)
    {
        // A null set means the slide grades every question slide, so no slide is filtered out
        // below.
        IReadOnlySet<string>? slides = ResultSets.QuestionSlidesOf(project, resultSlide);
        ResultSlideScope? scope = resultSlide.ResultScope;
        // A question slide outside the graded set adds nothing, even when its questions would fall
        // inside the scope.
        return project.AllSlides()
            .Where(s => slides is null || slides.Contains(s.Id))
            .SelectMany(s => QuestionsOf(project, s))
            .Where(q => InScope(scope, q.BankId, q.Tags));
    }

    /// <summary>The questions of a slide: the eligible ones of its Draw's bank when it draws from one (none when that bank is gone), otherwise the questions on the slide.</summary>
    public static IEnumerable<TaggedQuestion> QuestionsOf(Project project, Slide slide)
    {
        // A Draw without a bank id falls through to the questions placed on the slide.
        if (slide.Draw is { } draw)
        {
            string? bid = draw.BankId;
            if (bid is not null)
            {
                // A missing bank yields no questions at all rather than the slide's own objects.
                // This keeps a drawing slide from counting placeholder questions.
                QuestionBank? bank = project.Banks.FirstOrDefault(b => b.Id == bid);
                if (bank is null)
                    yield break;
                // Questions of a bank carry its id. Questions placed on a slide carry a null bank,
                // so by-bank rows never count them.
                foreach (QuizQuestionObject q in bank.Eligible(draw))
                    yield return new TaggedQuestion(q, bank.Id, QuestionTags.Parse(q.Tags));
                yield break;
            }
        }
        foreach (QuizQuestionObject q in slide.AllObjects().OfType<QuizQuestionObject>())
            yield return new TaggedQuestion(q, null, QuestionTags.Parse(q.Tags));
    }

    /// <summary>The breakdown rows of one slide: none without a breakdown to make, otherwise one row per bank its questions use or one per distinct tag; row keys are unique per slide.</summary>
    public static IReadOnlyList<BreakdownRow> Rows(Project project, Slide resultSlide)
    {
        ResultSlideScope? scope = resultSlide.ResultScope;
        // With no scope or no breakdown there are no rows, and the slide offers no row variables.
        if (scope is null || scope.Breakdown == ResultBreakdown.None)
            return [];
        List<TaggedQuestion> questions = QuestionsScoredBy(project, resultSlide).ToList();
        var rows = new List<BreakdownRow>();
        var keys = new HashSet<string>(StringComparer.Ordinal);
        // Names a key in the tables' key space when free, else with a number behind it.
        string Unique(string key)
        {
            string k = key;
            // The first collision gets suffix 2, so keys "Math", "Math" and "Math" become "Math",
            // "Math2" and "Math3". The set is shared by both kinds of row, but only one kind is
            // built per slide.
            for (int n = 2; !keys.Add(k); n++)
                k = key + n;
            return k;
        }
        if (scope.Breakdown == ResultBreakdown.ByBank)
        {
            // Rows follow the order of project.Banks, not the order questions are met, and a bank
            // appears once however many questions use it.
            var used = questions.Select(q => q.BankId).OfType<string>().ToHashSet(StringComparer.Ordinal);
            foreach (QuestionBank bank in project.Banks.Where(b => used.Contains(b.Id)))
                rows.Add(new BreakdownRow(ResultBreakdown.ByBank, bank.Id,
                    Unique(BuiltInVariables.BankKey(bank.Name)), bank.Name));
        }
        else
        {
            // Tags differing only by case share one row, titled with the spelling met first, to
            // match HasTag's case-insensitive test.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string tag in questions.SelectMany(q => q.Tags))
                if (seen.Add(tag))
                    rows.Add(new BreakdownRow(ResultBreakdown.ByTag, tag, Unique(TagKey(tag)), tag));
        }
        return rows;
    }

    /// <summary>The score of a row's items under the quiz settings: only the viewed ones when Only score viewed is set, with a status of not attempted, incomplete, passed or failed.</summary>
    public static RowScore Score(IEnumerable<ScoredQuestion> items, QuizSettings settings)
    {
        // With OnlyScoreViewed set, unviewed items are left out of every count, including Total.
        List<ScoredQuestion> graded = items.Where(i => !settings.OnlyScoreViewed || i.Result.Viewed).ToList();
        QuizResult result = Scoring.ComputeResult(graded.Select(i => i.Result), settings);
        int answered = graded.Count(i => i.Result.Answered);
        // Survey items can be answered but never count as correct.
        int correct = graded.Count(i => i.Result.Answered && i.Result.Correct && !i.IsSurvey);
        // The order matters: no answers means "not attempted" even when the computed result would
        // pass, and any unanswered item means "incomplete" before pass or fail is checked. An
        // empty row is "not attempted".
        string status = answered == 0 ? "not attempted" : answered < graded.Count ? "incomplete" : result.Passed ? "passed" : "failed";
        return new RowScore(result.ScorePoints, result.MaxPoints, result.ScorePercent, result.Passed, graded.Count, answered, correct, status);
    }

    /// <summary>Every variable a slide's breakdown table offers: Results.&lt;Key&gt;.&lt;group&gt;.&lt;part&gt; for each result slide's table and each of its rows.</summary>
    public static IEnumerable<string> RowVariables(Project project)
        => project.AllSlides().Where(s => s.ResultScope is { Breakdown: not ResultBreakdown.None }).SelectMany(s
            => Rows(project, s).Select(r => r.Prefix(s.ResultScope!.Key))).Distinct(StringComparer.Ordinal)
            .SelectMany(p => RowParts.Select(part => p + part));

    /// <summary>Whether a variable name is one of a breakdown row's.</summary>
    public static bool IsRowVariable(string name)
    {
        // Unlike TagKey, this accepts any Unicode letter or digit, so it recognises more keys than
        // TagKey produces.
        static bool IsKey(string k) => k.Length > 0 && k.All(e => char.IsLetterOrDigit(e) || e == '_');
        if (name is null || !name.StartsWith("Results.", StringComparison.Ordinal))
            return false;
        // The name must have exactly five dot-separated parts, for example
        // "Results.Quiz1.Bank.Math.Passed". A key containing a dot is never recognised.
        string[] p = name.Split('.');
        return p.Length == 5 && IsKey(p[1]) && p[2] is "Bank" or "Tag" && IsKey(p[3]) && RowParts.Contains(p[4]);
    }

    /// <summary>A row variable's type, by its part.</summary>
    public static VariableType RowVariableType(string name)
        => name.EndsWith(".Passed", StringComparison.Ordinal) ? VariableType.TrueFalse
         : name.EndsWith(".Status", StringComparison.Ordinal) ? VariableType.Text : VariableType.Number;
}
