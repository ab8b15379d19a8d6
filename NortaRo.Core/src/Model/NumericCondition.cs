namespace NortaRo.Core.Model
{
    /// <summary>
    /// One comparison used when a Numeric interaction has extra correct-answer combinations.
    /// </summary>
    public sealed class NumericCondition : ModelObject
    {
        /// <summary>
        /// A parameterless constructor, with every value at its default until it is set.
        /// </summary>
        public NumericCondition()
        {
        }

        private NumericComparison _comparison;
        /// <summary>
        /// How the learner's answer is evaluated against this condition.
        /// </summary>
        public NumericComparison Comparison { get { return _comparison; } set { SetProperty(ref _comparison, value, nameof(Comparison)); } }

        private double _value;
        /// <summary>
        /// The value the answer is compared against.
        /// </summary>
        public double Value { get { return _value; } set { SetProperty(ref _value, value, nameof(Value)); } }

        /// <summary>
        /// Only range comparisons read Max; the other comparisons use Value alone.
        /// </summary>
        private double _max;
        /// <summary>
        /// The upper bound of a range comparison.
        /// </summary>
        public double Max { get { return _max; } set { SetProperty(ref _max, value, nameof(Max)); } }

        /// <summary>
        /// Negative tolerances are stored as 0, so a margin can only widen the set of accepted
        /// answers, never narrow it.
        /// </summary>
        private double _tolerance;
        /// <summary>
        /// The acceptable margin around the answer.
        /// </summary>
        public double Tolerance { get { return _tolerance; } set { SetProperty(ref _tolerance, Math.Max(0, value), nameof(Tolerance)); } }
    }
}
