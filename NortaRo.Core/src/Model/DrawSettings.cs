using System;
using System.Collections.ObjectModel;

namespace NortaRo.Core.Model
{
    /// <summary>
    /// Random-draw settings for a question bank.
    /// </summary>
    public sealed class DrawSettings : ModelObject
    {
        /// <summary>
        /// Ids of questions placed at their positions before the remaining spots are random.
        /// </summary>
        public ObservableCollection<string> LockedQuestionIds { get; set; } = new();

        /// <summary>
        /// Ids of questions that are allowed in this bank but set aside rather than deleted, so they may be added back.
        /// </summary>
        public ObservableCollection<string> ExcludedQuestionIds { get; set; } = new();

        /// <summary>
        /// Id of the bank these settings draw from.
        /// </summary>
        private string _bankId;

        /// <summary>
        /// Id of the question bank this applies to.
        /// </summary>
        public string BankId
        {
            get { return _bankId; }
            set { SetProperty(ref _bankId, value, nameof(BankId)); }
        }

        private int _count = 1;

        /// <summary>
        /// Number of questions presented when the bank is drawn.
        /// </summary>
        public int Count
        {
            get { return _count; }
            // Count is kept at one or more, so a draw always presents at least one question; zero
            // or a negative value is stored as 1.
            set { SetProperty(ref _count, Math.Max(1, value), nameof(Count)); }
        }

        private bool _shuffle = true;

        /// <summary>
        /// Whether the drawn subset is shuffled.
        /// </summary>
        public bool Shuffle
        {
            get { return _shuffle; }
            set { SetProperty(ref _shuffle, value, nameof(Shuffle)); }
        }

        private bool _excludeAlreadyDrawn = true;

        /// <summary>
        /// Whether a question already drawn on this pass is excluded until the pass is complete.
        /// </summary>
        public bool ExcludeAlreadyDrawn
        {
            get { return _excludeAlreadyDrawn; }
            set { SetProperty(ref _excludeAlreadyDrawn, value, nameof(ExcludeAlreadyDrawn)); }
        }

        /// <summary>
        /// Default placement of a drawn question, in the same units as other canvas positions.
        /// </summary>
        private double _questionX = 320;
        private double _questionY = 180;

        /// <summary>
        /// Position where each drawn question is placed.
        /// </summary>
        public double QuestionX { get { return _questionX; } set { SetProperty(ref _questionX, value, nameof(QuestionX)); } }
        public double QuestionY { get { return _questionY; } set { SetProperty(ref _questionY, value, nameof(QuestionY)); } }

        private string _tags = string.Empty;

        /// <summary>
        /// Comma-separated keywords; when non-empty only questions carrying at least one of them are included.
        /// </summary>
        public string Tags
        {
            get { return _tags; }
            // Tags are normalized on every set, so HasFilter and Matches always see the normalized
            // form and never the raw text typed in.
            set { SetProperty(ref _tags, QuestionTags.Normalize(value), nameof(Tags)); }
        }

        private QuestionDifficulty _difficulty;

        /// <summary>
        /// When not None only questions of this difficulty are included.
        /// </summary>
        public QuestionDifficulty Difficulty
        {
            get { return _difficulty; }
            set { SetProperty(ref _difficulty, value, nameof(Difficulty)); }
        }

        /// <summary>
        /// Whether a filter narrows which questions may be drawn.
        /// </summary>
        public bool HasFilter => Tags.Length > 0 || Difficulty != QuestionDifficulty.None;

        /// <summary>
        /// Whether a question passes this draw's filter.
        /// </summary>
        public bool Matches(QuizQuestionObject q)
        {
            // Each filter that is unset lets every question through, so with no tags and
            // difficulty None every question matches.
            return (Tags.Length == 0 || QuestionTags.Overlap(Tags, q.Tags))
                && (Difficulty == QuestionDifficulty.None || q.Difficulty == Difficulty);
        }
    }
}
