/*
 * Turns preset tables into lists of Chip objects for editor pickers, each with a label, a numeric
 * value and a tooltip. Spacing, radius and opacity come from SizeLayoutViewModel; durations come
 * from a local list. Every list is built once, when the class is first used.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using NortaRo.Core.Charts;
using NortaRo.Core.Theming;
using NortaRo.Wpf.Controls;

namespace NortaRo.App.ViewModels.Properties;

/// <summary>
/// Editor preset lists.
/// </summary>
public static class PresetSets
{
    /// <summary>
    /// A value of 0 always gets the "None: 0 px" tooltip whatever its label; otherwise a pair such
    /// as (label, 8) gives "label: 8 px".
    /// </summary>
    public static IReadOnlyList<Chip> Spacing { get; } = SizeLayoutViewModel.SpacingPresets
        .Select(p => new Chip { Label = p.Item1, Value = p.Item2, ToolTip = p.Item2 == 0
        ? "None: 0 px" : $"{p.Item1}: {p.Item2:0} px" }).ToList();

    public static IReadOnlyList<Chip> Radius { get; } = SizeLayoutViewModel.RadiusPresets
        .Select(p => new Chip { Label = p.Item1, Value = p.Item2, ToolTip = p.Item2 == 0
        ? "Square corners" : $"{p.Item2:0} px corners" }).ToList();

    /// <summary>
    /// The label is the value as a whole percent, so 50 gives "50%" and "50% opaque"; 100 or more
    /// reads "Fully opaque".
    /// </summary>
    public static IReadOnlyList<Chip> Opacity { get; } = SizeLayoutViewModel.OpacityPresets
        .Select(v => new Chip { Label = $"{v:0}%", Value = v, ToolTip = v >= 100
        ? "Fully opaque" : $"{v:0}% opaque" }).ToList();

    public static IReadOnlyList<(string Label, double Seconds)> DurationValues { get; }
        = [("Fast", 0.25), ("Normal", 0.5), ("Slow", 1.0),];

    /// <summary>
    /// The "0.##" format drops trailing zeros, so 0.25 gives "Fast: 0.25 s" and 1.0 gives "Slow: 1
    /// s".
    /// </summary>
    public static IReadOnlyList<Chip> Duration { get; } = DurationValues
        .Select(d => new Chip { Label = d.Item1, Value = d.Item2, ToolTip = $"{d.Item1}: {d.Item2:0.##} s" }).ToList();
}
