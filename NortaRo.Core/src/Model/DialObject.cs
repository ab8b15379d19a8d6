/*
 * Holds a dial's range, current value, arc geometry and colors as observable properties, each
 * setter going through SetProperty. Only Step and SweepAngle normalize input; Value is stored as
 * given, even outside Minimum–Maximum.
 */
using System;
using System.Text.Json.Serialization;

namespace NortaRo.Core.Model;

    /// <summary>A dial rendered on the slide and bound to a variable.</summary>
    public sealed class DialObject : SlideObject, IVariableBound
    {
        private double _minimum;
        private double _maximum = 100;
        private double _step = 1;
        private double _value;
        private double _startAngle = -135;
        private double _sweepAngle = 270;
        private string _variableName;
        private string _trackColor = "#D0D5DD";
        private string _valueColor = "@accent1";
        private bool _showValue = true;

        protected override string KindCore => "dial";

        public double Minimum { get => _minimum; set => SetProperty(ref _minimum, value); }
        public double Maximum { get => _maximum; set => SetProperty(ref _maximum, value); }
        /// <summary>
        /// A zero or negative step is stored as 1, so setting -0.5 yields 1.
        /// </summary>
        public double Step { get => _step; set => SetProperty(ref _step, value <= 0 ? 1 : value); }
        public double Value { get => _value; set => SetProperty(ref _value, value); }
        public double StartAngle { get => _startAngle; set => SetProperty(ref _startAngle, value); }
        /// <summary>
        /// Clamped to 30–360 degrees, so 400 becomes 360 and 10 becomes 30; the defaults sweep from
        /// -135 to 135.
        /// </summary>
        public double SweepAngle { get => _sweepAngle; set => SetProperty(ref _sweepAngle, Math.Clamp(value, 30, 360)); }
        public string VariableName { get => _variableName; set => SetProperty(ref _variableName, value); }
        public string TrackColor { get => _trackColor; set => SetProperty(ref _trackColor, value); }
        public string ValueColor { get => _valueColor; set => SetProperty(ref _valueColor, value); }
        public bool ShowValue { get => _showValue; set => SetProperty(ref _showValue, value); }
    }
