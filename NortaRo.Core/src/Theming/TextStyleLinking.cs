using System;
using System.Linq;

namespace NortaRo.Core.Theming;

/// <summary>
/// The link rule between a named style and an element's overrides.
///
/// A property set in the <see cref="TextDiff"/> overrides the style; an unset
/// one resolves from the style. Resetting a property means clearing it in the
/// diff, so the style's value applies again.
/// </summary>
public static class TextStyleLinking
{
    /// <summary>style composed with its diff's set fields.</summary>
    public static ResolvedTextStyle Effective(ResolvedTextStyle style, TextDiff diff)
    {
        // A null diff means no overrides, so the linked style applies unchanged.
        if (diff == null) return style;
        // Each field takes the diff's value when set and falls back to the style's, so an unset
        // diff field never hides the style.
        var e = style with
        {
            Font = diff.Font ?? style.Font,
            SizePx = diff.SizePx ?? style.SizePx,
            Weight = diff.Weight ?? style.Weight,
            Italic = diff.Italic ?? style.Italic,
            Color = diff.Color ?? style.Color,
            LineHeight = diff.LineHeight ?? style.LineHeight,
            LetterSpacing = diff.LetterSpacing ?? style.LetterSpacing,
            SpaceBefore = diff.SpaceBefore ?? style.SpaceBefore,
            SpaceAfter = diff.SpaceAfter ?? style.SpaceAfter,
            Case = diff.Case ?? style.Case,
        };
        // Unlink returns this same composition, so baked styles match what linked elements show.
        return e;
    }

    /// <summary>the overrides that turn style into actual — a field is set only
    /// where the two differ beyond a small tolerance.</summary>
    public static TextDiff Diff(ResolvedTextStyle style, ResolvedTextStyle actual) => new()
    {
        Font = actual.Font != style.Font ? actual.Font : null,
        SizePx = Math.Abs(actual.SizePx - style.SizePx) > 0.001 ? actual.SizePx : null,
        Weight = actual.Weight != style.Weight ? actual.Weight : null,
        Italic = actual.Italic != style.Italic ? actual.Italic : null,
        Color = actual.Color != style.Color ? actual.Color : null,
        LineHeight = Math.Abs(actual.LineHeight - style.LineHeight) > 0.0001 ? actual.LineHeight : null,
        LetterSpacing = Math.Abs(actual.LetterSpacing - style.LetterSpacing) > 0.0001 ? actual.LetterSpacing : null,
        SpaceBefore = Math.Abs(actual.SpaceBefore - style.SpaceBefore) > 0.001 ? actual.SpaceBefore : null,
        SpaceAfter = Math.Abs(actual.SpaceAfter - style.SpaceAfter) > 0.001 ? actual.SpaceAfter : null,
        Case = actual.Case != style.Case ? actual.Case : null,
    };

    /// <summary>fields (diff member names) reset to the linked style; no fields
    /// resets the whole diff.</summary>
    public static TextDiff Reset(TextDiff diff, params string[] fields)
    {
        // Names match the diff's member names exactly, case included, so "size" resets nothing.
        bool Has(string f) => fields.Contains(f, StringComparer.Ordinal);
        // An empty field list clears every override, not none; any unknown name is ignored since
        // no field matches it.
        if (fields.Length == 0) return new();
        return diff with
        {
            Font = Has("Font") ? null : diff.Font,
            SizePx = Has("SizePx") ? null : diff.SizePx,
            Weight = Has("Weight") ? null : diff.Weight,
            Italic = Has("Italic") ? null : diff.Italic,
            Color = Has("Color") ? null : diff.Color,
            LineHeight = Has("LineHeight") ? null : diff.LineHeight,
            LetterSpacing = Has("LetterSpacing") ? null : diff.LetterSpacing,
            SpaceBefore = Has("SpaceBefore") ? null : diff.SpaceBefore,
            SpaceAfter = Has("SpaceAfter") ? null : diff.SpaceAfter,
            Case = Has("Case") ? null : diff.Case,
        };
    }

    /// <summary>unlinking bakes the diff into a standalone resolved style.</summary>
    public static ResolvedTextStyle Unlink(ResolvedTextStyle style, TextDiff diff) =>
        Effective(style, diff);
}
