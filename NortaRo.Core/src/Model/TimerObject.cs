/*
 * Holds the settings of a slide timer: its mode, display and format, a duration in seconds,
 * whether it starts on its own, two optional variable names and two colours. Setters store through
 * the base SetProperty helper, and Duration is the only one that reshapes its input. StartSeconds
 * is not stored; each read computes it from Mode and Duration through TimerMath.Shown, with zero
 * elapsed time.
 */
using NortaRo.Core.Interactions;

namespace NortaRo.Core.Model;

public sealed class TimerObject : SlideObject, IVariableBound
{
    private TimerMode _mode;
    private TimerDisplay _display = TimerDisplay.Dial;
    private TimerFormat _format;
    private double _duration = 60;
    private bool _autoStart = true;
    /// <summary>
    /// Both names start null, unlike ProgressObject, which starts with a variable name set.
    /// </summary>
    private string? _variableName;
    private string? _runVariableName;
    private string _trackColor = "#D0D5DD";
    private string _valueColor = "@accent1";

    protected override string KindCore => "timer";

    public TimerMode Mode { get => _mode; set => SetProperty(ref _mode, value); }
    public TimerDisplay Display { get => _display; set => SetProperty(ref _display, value); }
    public TimerFormat Format { get => _format; set => SetProperty(ref _format, value); }
    public double Duration
    {
        get => _duration;
        // NaN becomes 0, and other values are rounded to whole seconds and clamped to 0..86400, so
        // 90.6 is stored as 91, -5 as 0 and positive infinity as 86400.
        set => SetProperty(ref _duration, Math.Clamp(double.IsNaN(value) ? 0 : Math.Round(value), 0, 86400));
    }
    public bool AutoStart { get => _autoStart; set => SetProperty(ref _autoStart, value); }
    public string? VariableName { get => _variableName; set => SetProperty(ref _variableName, value); }
    public string? RunVariableName { get => _runVariableName; set => SetProperty(ref _runVariableName, value); }
    public string TrackColor { get => _trackColor; set => SetProperty(ref _trackColor, value); }
    public string ValueColor { get => _valueColor; set => SetProperty(ref _valueColor, value); }

    /// <summary>
    /// The whole-second reading shown before any time has elapsed. See
    /// <see cref="TimerMath.Shown(TimerMode,double,double)"/>.
    /// </summary>
    public int StartSeconds => TimerMath.Shown(Mode, Duration, 0);

    public TimerObject() { }
}
