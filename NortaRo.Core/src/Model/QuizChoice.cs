using System;
using System.Collections.ObjectModel;

    namespace NortaRo.Core.Model
    {
        /// <summary>
        /// One answer option of a quiz question, which may be bound to a slide object by id.
        /// </summary>
        public sealed class QuizChoice : ModelObject
        {
            private string _text = string.Empty;
            private bool _isCorrect;
            // Optional slide object this choice is bound to.
            private string _objectId;
            private bool _anchored;
        /// <summary>
        /// Feedback is the choice's own response text and is stored as given, including null.
        /// </summary>
        private string _feedback;
        /// <summary>Per-choice goto target; null = no jump.</summary>
        private string _goTo;
        /// <summary>
        /// Points are stored unclamped and may be negative or non-finite, unlike the question's
        /// Points.
        /// </summary>
        private double _points; // per-choice score

        public string Text { get => _text; set => SetProperty(ref _text, value); }
        public bool IsCorrect { get => _isCorrect; set => SetProperty(ref _isCorrect, value); }
        public string Feedback { get => _feedback; set => SetProperty(ref _feedback, value); }
        /// <summary>Points credited for selecting this choice.</summary>
        public double Points { get => _points; set => SetProperty(ref _points, value); }
        /// <summary>Per-choice goto target (scene/slide id); null = no jump.</summary>
        public string GoTo { get => _goTo; set => SetProperty(ref _goTo, value); }
        /// <summary>Flags a choice whose <see cref="ObjectId"/> names an anchored object.</summary>
        public bool Anchored { get => _anchored; set => SetProperty(ref _anchored, value); }
        /// <summary>The slide object this choice is bound to; null when unbound.</summary>
        public string ObjectId { get => _objectId; set => SetProperty(ref _objectId, value); }

        /// <summary>
        /// Per-choice state styles applied to the bound object.
        /// </summary>
        public ObservableCollection<ChoiceStateStyle> States { get; set; } = new();
    }
    }
