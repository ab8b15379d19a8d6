using System.Collections.Generic;
using System.Linq;
using NortaRo.Core.Theming;
using NortaRo.Wpf.Controls;

namespace NortaRo.App.ViewModels.Properties;

/// <summary>
/// The theme's own tokens, as the <see cref="Chip"/>s the inspector puts along a picker: for a
/// length, a radius, or a text size, one tap swaps in the value, each labelled with its token's name.
/// <para>
/// The radius scale is shown small to large, leaving out values of 1000 or more, which no corner
/// can usefully bend to. The spacing scale is shown as it is, and the text sizes in step order.
/// </para>
/// </summary>
public static class TokenChips
{
    /// <summary>$space: the gaps, labelled by their index.</summary>
    public static IReadOnlyList<Chip> Spacing(CourseTheme theme) =>
        theme.Tokens.Space.Select((double v, int i) => new Chip
        {
            Label = i.ToString(),
            Value = v,
            ToolTip = $"$space.{i}: {v:0.##} px",
        }).ToList();

    /// <summary>$radius: a corner's bend, small to large. Values of 1000 or more are left out.</summary>
    public static IReadOnlyList<Chip> Radius(CourseTheme theme) =>
        theme.Tokens.Radius
            .Where(r => r.Value < 1000)
            .OrderBy(r => r.Value)
            .Select(r => new Chip { Label = r.Key, Value = r.Value, ToolTip = $"$radius.{r.Key}: {r.Value:0.##} px" })
            .ToList();

    /// <summary>$type: a text size, by its step — shown as it is drawn (a step's size follows the
    /// theme's own fonts), with that size in the tooltip since the chip's own words already carry
    /// the token's name.</summary>
    public static IReadOnlyList<Chip> Type(CourseTheme theme) =>
        theme.Tokens.Type
            .OrderBy(t => t.Value)
            .Select(t => new Chip
            {
                Label = t.Key,
                Value = theme.Fonts.SizeForStep(t.Value),
                ToolTip = $"$type.{t.Key}: {theme.Fonts.SizeForStep(t.Value):0.#} px",
            })
            .ToList();
}
