using System;
using System.Collections.Generic;
using System.Linq;

namespace NortaRo.App.ViewModels.Properties;

/// <summary>One numeric property with optional unit suffix, step, range
/// and slider.</summary>
public sealed class NumberEditor(
    string label,
    Func<IReadOnlyList<double>> read,
    Action<double> write) : PropertyEditor(label)
{
    private double? _value;

    public string? Unit { get; init; }
    public double Step { get; init; } = 1;
    public double Minimum { get; init; } = double.NaN;
    public double Maximum { get; init; } = double.NaN;
    public int Decimals { get; init; } = 2;

    // ── Slider ──

    /// <summary>Opt-in for a slider under the entry.</summary>
    public bool Slider { get; init; }

    /// <summary>The slider only exists where the row opted in and both
    /// bounds are finite.</summary>
    public bool HasSlider => Slider
        && !double.IsNaN(Minimum) && !double.IsNaN(Maximum)
        && !double.IsInfinity(Minimum) && !double.IsInfinity(Maximum);

    /// <summary>
    /// Unbounded ends fall back to a 0..1 track so the slider binding always gets finite limits,
    /// even where HasSlider is false.
    /// </summary>
    public double SliderMinimum => !double.IsFinite(Minimum) ? 0 : Minimum;
    public double SliderMaximum => !double.IsFinite(Maximum) ? 1 : Maximum;

    /// <summary>Two-way bridge for the slider: commits through the same
    /// write path (rounded first, like the entry).</summary>
    public double SliderValue
    {
        // A mixed or empty value puts the thumb at Minimum, or at 0 when Minimum is not finite.
        get => _value ?? (!double.IsFinite(Minimum) ? 0 : Minimum);
        set => Value = Math.Round(value, Decimals);
    }

    /// <summary>Step buttons: commit through the same Value setter as the
    /// entry. Direction is `+1` / `-1`; respects Min/Max.</summary>
    public void StepBy(int direction)
    {
        // Stepping from mixed starts at 0. With Step 0.5 and Maximum 10, stepping up from 9.8
        // gives 10.3, clamped to 10.
        var val = _value ?? 0;
        val += direction * Step;
        if (double.IsFinite(Minimum)) val = Math.Max(Minimum, val);
        if (double.IsFinite(Maximum)) val = Math.Min(Maximum, val);
        // Rounds to at least 4 decimals, so small steps are not lost when Decimals is lower, for
        // example 0.001 with Decimals 2.
        Value = Math.Round(val, Math.Max(Decimals, 4));
    }

    /// <summary>Preset chips for the row's entry.
    /// <c>null</c> keeps the strip hidden.</summary>
    public IReadOnlyList<NortaRo.Wpf.Controls.Chip>? Presets { get; set; }

    public bool HasPresets => Presets is { Count: > 0 };

    /// <summary>
    /// Each read builds a new command; the view should bind these once.
    /// </summary>
    public System.Windows.Input.ICommand BeginGestureCommand =>
        new CommunityToolkit.Mvvm.Input.RelayCommand(BeginScrub);
    public System.Windows.Input.ICommand EndGestureCommand =>
        new CommunityToolkit.Mvvm.Input.RelayCommand(EndScrub);
    public System.Windows.Input.ICommand StepUpCommand =>
        new CommunityToolkit.Mvvm.Input.RelayCommand(() => StepBy(1));
    public System.Windows.Input.ICommand StepDownCommand =>
        new CommunityToolkit.Mvvm.Input.RelayCommand(() => StepBy(-1));

    public double? Value
    {
        get => _value;
        set
        {
            // Writing the same value is allowed while mixed, because it makes the selection
            // unanimous.
            if (value is null || (value == _value && !IsMixed)) return;
            write(value.Value);
            Refresh();
        }
    }

    protected override void RefreshValue()
    {
        var (v, mixed) = Common(read());
        IsMixed = mixed;
        // Mixed shows as null, so the entry box appears blank.
        _value = mixed ? null : v;
        OnPropertyChanged(nameof(Value));
        OnPropertyChanged(nameof(SliderValue));
    }
}
