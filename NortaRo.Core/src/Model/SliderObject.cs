namespace NortaRo.Core.Model;

    /// <summary>
    /// In-player range slider. The learner drags to a value; the chosen value is recorded on the bound variable.
    /// </summary>
    public sealed class SliderObject : SlideObject, IVariableBound
    {
        private double _minimum;
        private double _maximum = 10;
        private double _step = 1;
        private double _value;
        private string _variableName;

        protected override string KindCore => "slider";
        /// <summary>
        /// Minimum, Maximum and Value are not checked against one another, so Value may lie outside
        /// the range.
        /// </summary>
        public double Minimum { get => _minimum; set => SetProperty(ref _minimum, value); }
        public double Maximum { get => _maximum; set => SetProperty(ref _maximum, value); }
        /// <summary>
        /// A zero or negative step is stored as 1, which keeps the step usable as a divisor.
        /// </summary>
        public double Step { get => _step; set => SetProperty(ref _step, value <= 0 ? 1 : value); }
        public double Value { get => _value; set => SetProperty(ref _value, value); }
        public string VariableName { get => _variableName; set => SetProperty(ref _variableName, value); }
    }
