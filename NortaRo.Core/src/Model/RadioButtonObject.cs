using System;

namespace NortaRo.Core.Model;

    /// <summary>
    /// One choice in an exclusive-choice group. Radio buttons sharing the same <see cref="GroupName"/> form a single
    /// group; picking one deselects the others. See <see cref="CheckboxObject"/> for the shared conventions.
    /// </summary>
    public sealed class RadioButtonObject : SlideObject, IVariableBound
    {
        private bool _isChecked;
        /// <summary>
        /// The value is stored trimmed, or as null when blank, so null stands for "use the button's
        /// text".
        /// </summary>
        private string _value;
        private string _variableName;
        private string _questionId;
        /// <summary>
        /// New buttons all default to "group1", so buttons added to a slide are one group until
        /// renamed.
        /// </summary>
        private string _groupName = "group1";

        protected override string KindCore => "radio";

        /// <summary>The response recorded when this button is the one the student selected. Null/empty means the button's
        /// own text; set it when the displayed label and the recorded response differ (e.g. "A" → "multiplication").</summary>
        public string Value { get => _value; set => SetProperty(ref _value, string.IsNullOrWhiteSpace(value) ? null : value.Trim()); }
        /// <summary>
        /// This class does not clear IsChecked on the other buttons in the group.
        /// </summary>
        public bool IsChecked { get => _isChecked; set => SetProperty(ref _isChecked, value); }
        /// <summary>Buttons with the same group name are one exclusive choice.</summary>
        public string GroupName { get => _groupName; set => SetProperty(ref _groupName, value); }
        public string VariableName { get => _variableName; set => SetProperty(ref _variableName, value); }
        public string QuestionId { get => _questionId; set => SetProperty(ref _questionId, value); }

        /// <summary>
        /// Like a checkbox, a radio button carries its own label text.
        /// </summary>
        protected override bool SupportsTextCore => true;
    }
