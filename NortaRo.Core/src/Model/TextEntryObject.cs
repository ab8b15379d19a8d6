namespace NortaRo.Core.Model;

    /// <summary>
    /// A free-text input control: the learner types into it and the response is recorded under
    /// <see cref="VariableName"/>. <see cref="Placeholder"/> is shown while the box is empty.
    /// </summary>
    public sealed class TextEntryObject : SlideObject, IVariableBound
    {
        /// <summary>
        /// The placeholder defaults to empty rather than null, and a set stores the value as given.
        /// </summary>
        private string _placeholder = string.Empty;
        private string _variableName;
        private bool _multiline;

        protected override string KindCore => "textEntry";
        public string Placeholder { get => _placeholder; set => SetProperty(ref _placeholder, value); }
        public string VariableName { get => _variableName; set => SetProperty(ref _variableName, value); }
        /// <summary>
        /// Multiline is only a flag here; it does not change how VariableName is bound.
        /// </summary>
        public bool Multiline { get => _multiline; set => SetProperty(ref _multiline, value); }
    }
