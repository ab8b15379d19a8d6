namespace NortaRo.Core.Model;

    /// <summary>
    /// Form controls author a student response that the course records. They are slide objects so they are laid out
    /// and themed like every other object, and they write their state into the bound variable (and, when set, the
    /// quiz question identified by <see cref="QuestionId"/>).
    /// </summary>
    public sealed class CheckboxObject : SlideObject, IVariableBound
    {
        /// <summary>
        /// The checked state is stored as given. Nothing here writes it to the variable or to the
        /// question.
        /// </summary>
        private bool _isChecked;
        private string _variableName;
        private string _questionId;

        protected override string KindCore => "checkbox";
        public bool IsChecked { get => _isChecked; set => SetProperty(ref _isChecked, value); }
        public string VariableName { get => _variableName; set => SetProperty(ref _variableName, value); }
        /// <summary>
        /// QuestionId is optional; null leaves the checkbox unlinked from any question.
        /// </summary>
        public string QuestionId { get => _questionId; set => SetProperty(ref _questionId, value); }

        // A checkbox carries its own label text.
        protected override bool SupportsTextCore => true;
    }
