using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text.Json.Serialization;

    namespace NortaRo.Core.Model
    {
        /// <summary>
        /// A quiz question with its prompt, choices or accepted answers, scoring, feedback,
        /// branching, timing, and the ids of slide objects it uses.
        /// </summary>
        public sealed class QuizQuestionObject : SlideObject
    {
        public const string DefaultCorrectFeedback = "That's right!";
        private string _prompt = string.Empty;
        private QuestionType _questionType;
        /// <summary>
        /// Each question is worth 10 points and gets one attempt until set otherwise.
        /// </summary>
        private double _points = 10;
        private int _attempts = 1;
        private string _correctFeedback = DefaultCorrectFeedback;
        private string _incorrectFeedback = "That's not quite right.";

        /// <summary>The question's unified spec. Lazily created (see <see cref="EnsureSpec"/>).</summary>
        private QuestionSpec _spec;
        /// <summary>
        /// Feedback defaults to ByQuestion, while BranchMode and ScoreMode start at their enums'
        /// default member.
        /// </summary>
        private OutcomeMode _feedbackMode = OutcomeMode.ByQuestion;
        private OutcomeMode _branchMode;
        private ScoreMode _scoreMode;
        private bool _maySkip;
        private bool _required;
        private double _timeLimitSeconds;
        private QuestionTimeoutAction _timeoutAction;
        private string _timeoutFeedback;
        private string _correctGoTo, _incorrectGoTo, _tryAgainGoTo;
        private string _tryAgainFeedback;
        private string _correctLayerId, _incorrectLayerId, _tryAgainLayerId, _timeoutLayerId;
        private string _reviewFeedback;
        private string _promptBoxId;
        private string _mediaObjectId, _audioObjectId;
        private bool _caseSensitive, _shuffleChoices, _partialCredit, _isSurvey;
        private double _incorrectPoints;
        private string _reportingId;
        private bool _submitWithPlayer;
        private string _hintText;
        private double _hintPenalty;
        /// <summary>Free-form content tags, normalized by <c>QuestionTags.Normalize</c>; empty when unset.</summary>
        private string _tags = string.Empty;
        private QuestionDifficulty _difficulty;
        private string _inputObjectId;
        private bool _choiceObjects;
        private bool _answerObjects;

        protected override string KindCore => "quiz";
        public QuestionType QuestionType { get => _questionType; set => SetProperty(ref _questionType, value); }

        /// <summary>The question text itself (separate from the slide's instructional content paragraphs).</summary>
        public string Prompt { get => _prompt; set => SetProperty(ref _prompt, value); }
        public bool CaseSensitive { get => _caseSensitive; set => SetProperty(ref _caseSensitive, value); }
        public bool ShuffleChoices { get => _shuffleChoices; set => SetProperty(ref _shuffleChoices, value); }
        public bool PartialCredit { get => _partialCredit; set => SetProperty(ref _partialCredit, value); }
        public bool IsSurvey { get => _isSurvey; set => SetProperty(ref _isSurvey, value); }

        /// <summary>True when the question is flagged as a survey or its type is a survey type.</summary>
        [JsonIgnore]
        public bool IsEffectiveSurvey => IsSurvey || QuestionTypes.IsSurveyType(QuestionType);

        /// <summary>Free-form content tags (comma-separated; stored <see cref="QuestionTags.Normalize"/>d) a course
        /// pool question-selection rule filters on.</summary>
        public string Tags { get => _tags; set => SetProperty(ref _tags, QuestionTags.Normalize(value)); }

        public QuestionDifficulty Difficulty { get => _difficulty; set => SetProperty(ref _difficulty, value); }
        /// <summary>
        /// Negative points are stored as 0. A NaN value is passed to Math.Max as given.
        /// </summary>
        public double Points { get => _points; set => SetProperty(ref _points, Math.Max(0, value)); }

        /// <summary>Maximum number of attempts the learner gets on this question; never negative.</summary>
        public int Attempts { get => _attempts; set => SetProperty(ref _attempts, Math.Max(0, value)); }

        public string CorrectFeedback { get => _correctFeedback; set => SetProperty(ref _correctFeedback, value); }
        public string IncorrectFeedback { get => _incorrectFeedback; set => SetProperty(ref _incorrectFeedback, value); }

        #region v2 unified question spec

        /// <summary>The question's unified spec. Lazily created.</summary>
        public QuestionSpec Spec { get => _spec; set => SetProperty(ref _spec, value); }

        /// <summary>Ensure the spec exists and return it, so editors and the reconcile pass can populate it in place.</summary>
        public QuestionSpec EnsureSpec() => _spec ?? (_spec = new QuestionSpec());
        public string TryAgainFeedback { get => _tryAgainFeedback; set => SetProperty(ref _tryAgainFeedback, value); }
        public string CorrectLayerId { get => _correctLayerId; set => SetProperty(ref _correctLayerId, value); }
        public string IncorrectLayerId { get => _incorrectLayerId; set => SetProperty(ref _incorrectLayerId, value); }
        public string TryAgainLayerId { get => _tryAgainLayerId; set => SetProperty(ref _tryAgainLayerId, value); }
        public string TimeoutLayerId { get => _timeoutLayerId; set => SetProperty(ref _timeoutLayerId, value); }

        /// <summary>When feedback is shown for this question.</summary>
        public OutcomeMode FeedbackMode { get => _feedbackMode; set => SetProperty(ref _feedbackMode, value); }

        /// <summary>When an attempt branches (navigates) and when it is a retry.</summary>
        public OutcomeMode BranchMode { get => _branchMode; set => SetProperty(ref _branchMode, value); }

        /// <summary>How a round's recorded score is produced from its attempts.</summary>
        public ScoreMode ScoreMode { get => _scoreMode; set => SetProperty(ref _scoreMode, value); }

        /// <summary>Whether the learner may pass this question without answering.</summary>
        public bool MaySkip { get => _maySkip; set => SetProperty(ref _maySkip, value); }

        /// <summary>Whether this question requires an answer before the learner may advance.</summary>
        public bool Required { get => _required; set => SetProperty(ref _required, value); }

        /// <summary>Optional per-question response time limit in seconds. 0 means no timer.</summary>
        public double TimeLimitSeconds { get => _timeLimitSeconds; set => SetProperty(ref _timeLimitSeconds, QuestionTimeLimits.Clamp(value)); }

        /// <summary>What happens when the authored <see cref="TimeLimitSeconds"/> elapses on an unanswered question.</summary>
        public QuestionTimeoutAction TimeoutAction { get => _timeoutAction; set => SetProperty(ref _timeoutAction, value); }

        /// <summary>Text shown when the question times out. Empty is stored as null.</summary>
        public string TimeoutFeedback { get => _timeoutFeedback; set => SetProperty(ref _timeoutFeedback, string.IsNullOrEmpty(value) ? null : value); }

        /// <summary>goto target (scene/slide id) taken on a correct outcome.</summary>
        public string CorrectGoTo { get => _correctGoTo; set => SetProperty(ref _correctGoTo, value); }

        /// <summary>goto target taken on an incorrect outcome.</summary>
        public string IncorrectGoTo { get => _incorrectGoTo; set => SetProperty(ref _incorrectGoTo, value); }

        /// <summary>goto target taken on a try-again outcome.</summary>
        public string TryAgainGoTo { get => _tryAgainGoTo; set => SetProperty(ref _tryAgainGoTo, value); }

        /// <summary>Points applied on an incorrect outcome (may be negative; non-finite values become 0).</summary>
        public double IncorrectPoints { get => _incorrectPoints; set => SetProperty(ref _incorrectPoints, double.IsFinite(value) ? value : 0); }

        /// <summary>Reporting identifier, distinct from Name. Blank is stored as null, otherwise trimmed.</summary>
        public string ReportingId { get => _reportingId; set => SetProperty(ref _reportingId, string.IsNullOrWhiteSpace(value) ? null : value.Trim()); }
        /// <summary>Whether this question's bound object variables are submitted with the player. Off by default.</summary>
        public bool SubmitWithPlayer { get => _submitWithPlayer; set => SetProperty(ref _submitWithPlayer, value); }

        public string HintText { get => _hintText; set => SetProperty(ref _hintText, value); }

        /// <summary>Points deducted if the learner requests the hint; 0 = no penalty.</summary>
        public double HintPenalty { get => _hintPenalty; set => SetProperty(ref _hintPenalty, double.IsFinite(value) ? Math.Max(0, value) : 0); }

        /// <summary>
        /// An empty string is stored as null, so an unset review text is always null.
        /// </summary>
        public string ReviewFeedback { get => _reviewFeedback; set => SetProperty(ref _reviewFeedback, string.IsNullOrEmpty(value) ? null : value); }

        // Ids of objects on the same slide that this question uses for its prompt, input, choices and media.
        /// <summary>The id of a text object on the slide to show the question prompt in.</summary>
        public string PromptBoxId { get => _promptBoxId; set => SetProperty(ref _promptBoxId, value); }

        /// <summary>The id of a <see cref="TextEntryObject"/> on the slide the typed answer is read from.</summary>
        public string InputObjectId { get => _inputObjectId; set => SetProperty(ref _inputObjectId, value); }

        /// <summary>When set, the question's choices are the slide's own objects.</summary>
        public bool ChoiceObjects { get => _choiceObjects; set => SetProperty(ref _choiceObjects, value); }
        /// <summary>When set, each answer is read from its own text-entry object.</summary>
        public bool AnswerObjects { get => _answerObjects; set => SetProperty(ref _answerObjects, value); }
        /// <summary>The id of an image object shown on the slide for this question.</summary>
        public string MediaObjectId { get => _mediaObjectId; set => SetProperty(ref _mediaObjectId, value); }

        /// <summary>The id of an audio object on the slide played with the question.</summary>
        public string AudioObjectId { get => _audioObjectId; set => SetProperty(ref _audioObjectId, value); }

        /// <summary>Choices for multiple-choice and multiple-response questions. Empty for fill-in.</summary>
        public ObservableCollection<QuizChoice> Choices { get; set; } = new();

        /// <summary>
        /// Accepted answers for fill-in questions — every string counts as correct on comparison.
        /// </summary>
        public ObservableCollection<string> AcceptedAnswers { get; set; } = new();

        /// <summary>Whether a given set of selected choice ids (or typed answer, for fill-in) counts as correct.</summary>
        public bool IsCorrect(System.Collections.Generic.IReadOnlyCollection<string> selectedChoiceIds, string typedText = null)
        {
            // Any type other than MultipleResponse and FillIn is graded as a single choice.
            switch (QuestionType)
            {
                case Model.QuestionType.MultipleResponse:
                    // Set equality ignores order and duplicate ids. A question with no correct
                    // choices matches only an empty selection.
                    return Choices.Where(c => c.IsCorrect).Select(c => c.Id).ToHashSet()
                        .SetEquals(selectedChoiceIds);
                case Model.QuestionType.FillIn:
                {
                    // Both the accepted answers and the typed text are trimmed, so leading and
                    // trailing spaces never affect a match.
                    var cmp = CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
                    var trimmed = (typedText ?? string.Empty).Trim();
                    // An empty AcceptedAnswers collection means no typed answer is ever correct.
                    return AcceptedAnswers.Any(a => string.Equals(a.Trim(), trimmed, cmp));
                }
                default:
                    // Exactly one id must be selected and must belong to a correct choice, so a
                    // selection of two ids fails even if both are correct.
                    return selectedChoiceIds.Count == 1 && Choices.Any(c => c.IsCorrect && c.Id == selectedChoiceIds.First());
            }
        }

        #endregion
    }
    }
