/*
 * Holds the settings of a progress indicator on a slide: shape, label style, numeric range,
 * current value, bar thickness, a bound variable name and two colours. Every setter stores through
 * the base SetProperty helper, and Thickness is the only one that changes its input first.
 */
using NortaRo.Core.Interactions;

namespace NortaRo.Core.Model;

public sealed class ProgressObject : SlideObject, IVariableBound
{
    private ProgressShape _shape;
    private ProgressLabel _label = ProgressLabel.Percent;
    /// <summary>
    /// Defaults give a range of 0 to 100 with the value at 40, and the three setters store
    /// independently of one another.
    /// </summary>
    private double _minimum;
    private double _maximum = 100;
    private double _value = 40;
    private double _thickness = 12;
    private string _variableName = "Project.Progress";
    private string _trackColor = "#E4E7EC";
    private string _valueColor = "@accent1";

    protected override string KindCore => "progress";

    public ProgressShape Shape { get => _shape; set => SetProperty(ref _shape, value); }
    public ProgressLabel Label { get => _label; set => SetProperty(ref _label, value); }
    public double Minimum { get => _minimum; set => SetProperty(ref _minimum, value); }
    public double Maximum { get => _maximum; set => SetProperty(ref _maximum, value); }
    public double Value { get => _value; set => SetProperty(ref _value, value); }
    public double Thickness
    {
        get => _thickness;
        // Clamped to 1..100 before storing, so 0.5 is kept as 1 and 250 as 100.
        set => SetProperty(ref _thickness, Math.Clamp(value, 1, 100));
    }
    public string VariableName { get => _variableName; set => SetProperty(ref _variableName, value); }
    public string TrackColor { get => _trackColor; set => SetProperty(ref _trackColor, value); }
    public string ValueColor { get => _valueColor; set => SetProperty(ref _valueColor, value); }

    public ProgressObject() { }
}
