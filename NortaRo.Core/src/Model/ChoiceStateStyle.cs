using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using System.Linq;
namespace NortaRo.Core.Model;

/// <summary>The four built-in state names every quiz choice has. Any other state name is the
/// author's own.</summary>
public static class ChoiceStates
{
    /// <summary>
    /// Names compare ignoring case everywhere below, so "hover" matches Hover.
    /// </summary>
    public const string Normal = "Normal", Hover = "Hover", Selected = "Selected", Disabled = "Disabled";

    public static IReadOnlyList<string> BuiltIn { get; } = [Normal, Hover, Selected, Disabled];

    /// <summary>
    /// Returns the first match if a choice holds two states differing only in case; null when none
    /// exists.
    /// </summary>
    public static ChoiceStateStyle? Find(QuizChoice choice, string name) =>
        choice.States.FirstOrDefault(s => string.Equals(s.Name, name, System.StringComparison.OrdinalIgnoreCase));

    /// <summary>The state names of a choice, the built-ins first, then the author's own.</summary>
    public static IEnumerable<string> NamesOf(QuizChoice choice) =>
        BuiltIn.Concat(choice.States.Select(s => s.Name)
            .Where(n => !BuiltIn.Contains(n, System.StringComparer.OrdinalIgnoreCase)));
}

/// <summary>Direct overrides for one choice in one named state. Empty fields keep the widget's
/// default for that state.</summary>
public sealed class ChoiceStateStyle : ModelObject
{
    public string Name { get => _name; set => SetProperty(ref _name, value); }
    /// <summary>
    /// A new style starts as the Normal state.
    /// </summary>
    private string _name = "Normal";
    public string? Fill  { get => _fill; set => SetProperty(ref _fill, value); }
    public string? TextColor { get => _textColor; set => SetProperty(ref _textColor, value); }
    public string? BorderColor { get => _borderColor; set => SetProperty(ref _borderColor, value); }
    public bool? Bold { get => _bold; set => SetProperty(ref _bold, value); }
    private string? _fill;
    private string? _textColor;
    private string? _borderColor;
    private bool? _bold;

    /// <summary>
    /// True when every override is null; Name does not count.
    /// </summary>
    public bool IsEmpty => Fill is null && TextColor is null && BorderColor is null && Bold is null;
}
