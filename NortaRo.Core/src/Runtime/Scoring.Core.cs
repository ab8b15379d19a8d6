using NortaRo.Core.Model;

namespace NortaRo.Core.Runtime;

/// <summary>
/// Scoring for Storyline quizzes, modelled on Storyline's documented defaults:
/// a right answer earns the full points, a wrong one earns the question's
/// incorrect points (0 unless set), multiple-response partial credit
/// uses (selected correct − selected incorrect) / total correct choices in the
/// slide, and the percentage rounds to two decimal places — with round-up
/// rounding the same value up to the next whole percent (Storyline's Round Up
/// in Results).
/// </summary>
public static class Scoring
{
    /// <summary>
    /// Scores a choice or typed answer. Surveys score 0 of 0 points. An unanswered question earns
    /// nothing but still counts its full points toward the quiz maximum.
    /// </summary>
    public static QuestionResult ScoreQuestion(
        QuizQuestionObject q,
        IReadOnlyCollection<string> selectedChoiceIds,
        string? typedText = null,
        bool viewed = true,
        bool answered = true)
    {
        // Surveys (Check Accuracy off) record answers but never score them.
        if (q.IsEffectiveSurvey)
            return new QuestionResult(q.Id, viewed, answered, false, 0, 0);
        if (!answered)
            return new QuestionResult(q.Id, viewed, false, false, 0, q.Points);

        bool correct = q.IsCorrect(selectedChoiceIds, typedText);
        double earned = correct ? q.Points : 0;

        // Partial credit (multiple response only), following Storyline's rule:
        // (corrections made − mistakes made) / total correct choices in the slide.
        if (!correct && q.PartialCredit && q.QuestionType == QuestionType.MultipleResponse)
        {
            var correctIds = q.Choices.Where(c => c.IsCorrect).Select(c => c.Id).ToHashSet();
            if (correctIds.Count > 0)
            {
                // A selection is a correction when it is a correct choice, and every other
                // selection is a mistake. For example, with 10 points and 3 correct choices,
                // picking 2 correct and 1 wrong earns 10 * (2 − 1) / 3 ≈ 3.33.
                int corrections = selectedChoiceIds.Count(correctIds.Contains);
                int mistakes = selectedChoiceIds.Count - corrections;
                // More mistakes than corrections floors at zero rather than going negative.
                var scored = Math.Max(corrections - mistakes, 0);
                earned = q.Points * scored / correctIds.Count;
            }
        }
        // Incorrect points apply only when nothing was earned, so any partial credit replaces
        // them.
        if (!correct && earned == 0)
            earned = q.IncorrectPoints;

        return new QuestionResult(q.Id, viewed, true, correct, earned, q.Points);
    }

    /// <summary>Earned points for a question once a hint is taken — Storyline's
    /// "lose the right to earn full points" trade-off: <paramref name="points"/>
    /// minus the question's <see cref="QuizQuestionObject.HintPenalty"/>, floored
    /// at zero. Pure, so a player renders the post-hint score exactly as the final
    /// result will compute it; a zero penalty or an unused hint changes nothing.</summary>
    public static double WithHintPenalty(QuizQuestionObject q, double points, bool hintUsed)
    {
        // Surveys and non-positive scores pass through unchanged. For example, 10 points with a
        // penalty of 3 gives 7, and a penalty of 12 gives 0.
        if (!hintUsed || q.HintPenalty <= 0 || points <= 0 || q.IsEffectiveSurvey)
            return points;
        return Math.Max(0, points - q.HintPenalty);
    }

    /// <summary>Score one answer of any interaction kind. A question scored by
    /// choice uses its point-per-choice accounting; any other earns the full
    /// points when right, the evaluated fraction with Partial Credit, and
    /// otherwise its incorrect points.</summary>
    public static QuestionResult ScoreQuestion(
        QuizQuestionObject q, QuestionAnswer answer, bool viewed = true, bool answered = true)
    {
        if (q.IsEffectiveSurvey)
            return new QuestionResult(q.Id, viewed, answered, false, 0, 0);
        if (!answered)
            return new QuestionResult(q.Id, viewed, false, false, 0, InteractionScoring.MaxPoints(q));

        // Choice-scored questions sum per-choice points against their own maximum. The others use
        // the evaluation's correctness and fraction against q.Points.
        var evaluation = InteractionScoring.Evaluate(q, answer);
        if (InteractionScoring.ScoresByChoice(q))
            return new QuestionResult(q.Id, viewed, true, evaluation.Correct,
                InteractionScoring.ChoicePoints(q, answer.Selected), InteractionScoring.MaxPoints(q));

        double earned = evaluation.Correct ? q.Points
            : (q.PartialCredit ? q.Points * evaluation.Fraction : 0);
        if (!evaluation.Correct && earned == 0)
            earned = q.IncorrectPoints;
        return new QuestionResult(q.Id, viewed, true, evaluation.Correct, earned, q.Points);
    }

    public static QuizResult ComputeResult(IEnumerable<QuestionResult> results, QuizSettings settings)
    {
        // With OnlyScoreViewed set, unviewed questions count toward neither earned nor maximum
        // points.
        var considered = results.Where(r => !settings.OnlyScoreViewed || r.Viewed).ToList();
        double max = considered.Sum(r => r.MaxPoints);
        double earned = considered.Sum(r => r.Points);
        // A zero maximum gives 0 percent instead of dividing by zero.
        double percent = max > 0 ? earned / max * 100.0 : 0;
        // The 1e-9 keeps floating-point noise such as 80.0000000001 from rounding up to 81. A true
        // 80.4 still becomes 81.
        percent = settings.RoundUp
            ? Math.Ceiling(percent - 1e-9)
            : Math.Round(percent, 2, MidpointRounding.AwayFromZero);
        // A quiz that carries no points passes once any question is answered.
        bool passed = max > 0
            ? percent >= settings.PassingPercent
            : considered.Any(r => r.Answered);
        return new QuizResult(earned, max, percent, passed);
    }

    /// <summary>
    /// An allowance of 0 means unlimited attempts.
    /// </summary>
    public static bool CanAttempt(int attemptsUsed, int allowedAttempts) =>
        allowedAttempts == 0 || attemptsUsed < allowedAttempts;
}
