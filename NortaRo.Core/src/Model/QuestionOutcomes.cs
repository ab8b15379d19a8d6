namespace NortaRo.Core.Model
{
    /// <summary>
    /// The per-outcome settings of a question: a distinct feedback message each, and branching for
    /// the outcomes that move on. Correct and Incorrect always exist; Try Again appears only where a
    /// second attempt is allowed, Time Out only when the question is timed.
    /// </summary>
    public static class QuestionOutcomes
    {
        /// <summary>The outcomes a question offers at all, in the order Studio edits them.</summary>
        public static IReadOnlyList<QuestionOutcome> Visible(QuizQuestionObject q)
        {
            // Correct is always offered first; a survey shows it with the "Thank you" heading.
            var outcomes = new List<QuestionOutcome> { QuestionOutcome.Correct };
            if (!q.IsEffectiveSurvey)
            {
                // A survey has no notion of right and wrong.
                outcomes.Add(QuestionOutcome.Incorrect);
                // Try Again is offered for any attempts value other than 1, so it depends only on
                // whether the question allows exactly one attempt.
                if (q.Attempts != 1)
                {
                    outcomes.Add(QuestionOutcome.TryAgain);
                }
            }
            // Time Out appears only when a positive limit is set; zero means the question is
            // untimed.
            if (q.TimeLimitSeconds > 0) outcomes.Add(QuestionOutcome.TimeOut);
            // A hint outcome exists whenever HintText is non-null, even when it is empty.
            if (q.HintText != null) outcomes.Add(QuestionOutcome.Hint);
            // Review is always offered last, and it is what the fallback arms of the other
            // switches resolve to.
            outcomes.Add(QuestionOutcome.Review);
            return outcomes;
        }

        /// <summary>A heading for the group Studio gives that outcome's settings.</summary>
        public static string Label(QuizQuestionObject q, QuestionOutcome o) => o switch
        {
            QuestionOutcome.Correct => q.IsEffectiveSurvey ? "Thank you" : "Correct",
            QuestionOutcome.Incorrect => "Incorrect",
            QuestionOutcome.TryAgain => "Try Again",
            QuestionOutcome.TimeOut => "Time Out",
            QuestionOutcome.Hint => "Hint",
            _ => "Post-quiz review",
        };

        /// <summary>The property holding an outcome's feedback; empty text means none is given.</summary>
        public static string FeedbackProperty(QuestionOutcome o) => o switch
        {
            QuestionOutcome.Correct => nameof(QuizQuestionObject.CorrectFeedback),
            QuestionOutcome.Incorrect => nameof(QuizQuestionObject.IncorrectFeedback),
            QuestionOutcome.TryAgain => nameof(QuizQuestionObject.TryAgainFeedback),
            QuestionOutcome.TimeOut => nameof(QuizQuestionObject.TimeoutFeedback),
            QuestionOutcome.Hint => nameof(QuizQuestionObject.HintText),
            _ => nameof(QuizQuestionObject.ReviewFeedback),
        };

        /// <summary>The feedback text of an outcome; the optional ones read as empty when unset.</summary>
        public static string Feedback(QuizQuestionObject q, QuestionOutcome o) => o switch
        {
            QuestionOutcome.Correct => q.CorrectFeedback,
            QuestionOutcome.Incorrect => q.IncorrectFeedback,
            QuestionOutcome.TryAgain => q.TryAgainFeedback ?? string.Empty,
            QuestionOutcome.TimeOut => q.TimeoutFeedback ?? string.Empty,
            QuestionOutcome.Hint => q.HintText ?? string.Empty,
            _ => q.ReviewFeedback ?? string.Empty,
        };

        /// <summary>
        /// The feedback text to show in the question panel, or null when the outcome gives none.
        /// Correct, incorrect and review feedback pass through; try-again, timeout and hint text may
        /// be empty and must then read as "nothing to show" rather than a blank box.
        /// </summary>
        public static object FeedbackValue(QuestionOutcome o, string text)
            => o is not (QuestionOutcome.TryAgain or QuestionOutcome.TimeOut or QuestionOutcome.Hint) || text.Length > 0 ? text : null;

        /// <summary>
        /// Whether an outcome branches. Only an answered slide moves anywhere; a timeout, a hint and
        /// the post-quiz review are shown wherever they occur.
        /// </summary>
        public static bool CanBranch(QuestionOutcome o) =>
            o is not (QuestionOutcome.TimeOut or QuestionOutcome.Hint or QuestionOutcome.Review);

        /// <summary>The property holding an outcome's branch target.</summary>
        public static string GoToProperty(QuestionOutcome o) => o switch
        {
            QuestionOutcome.Correct => nameof(QuizQuestionObject.CorrectGoTo),
            QuestionOutcome.Incorrect => nameof(QuizQuestionObject.IncorrectGoTo),
            QuestionOutcome.TryAgain => nameof(QuizQuestionObject.TryAgainGoTo),
            _ => null,
        };

        /// <summary>The branch target of an outcome, or null when it stays on the slide.</summary>
        public static string GoTo(QuizQuestionObject q, QuestionOutcome o) => o switch
        {
            QuestionOutcome.Correct => q.CorrectGoTo,
            QuestionOutcome.Incorrect => q.IncorrectGoTo,
            QuestionOutcome.TryAgain => q.TryAgainGoTo,
            _ => null,
        };

        /// <summary>The content cue layer an outcome reveals, or null when nothing reveals it.</summary>
        public static string LayerId(QuizQuestionObject q, QuestionOutcome o) => o switch
        {
            QuestionOutcome.Correct => q.CorrectLayerId,
            QuestionOutcome.Incorrect => q.IncorrectLayerId,
            QuestionOutcome.TryAgain => q.TryAgainLayerId,
            QuestionOutcome.TimeOut => q.TimeoutLayerId,
            _ => null,
        };
    }
}
