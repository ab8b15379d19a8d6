using static NortaRo.Core.Commands.EditorCommands;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;

namespace NortaRo.Core.Tools;

/// <summary>Paste Options.</summary>
public enum PasteMode
{
    /// <summary>Neutralize paste: onto the active slide, text unstyled.</summary>
    KeepTextOnly,
    /// <summary>References re-resolved against the destination project; shortfalls warned.</summary>
    UseDestinationTheme,
    /// <summary>Referenced styles copied into the destination project; local formatting kept.</summary>
    KeepSourceFormatting,
    /// <summary>Image at a fixed native size.</summary>
    Picture
}

/// <summary>Paste mode captions and the Keep-Source-Formatting style mapping.</summary>
public static class PasteSpecial
{
    public static string Caption(PasteMode mode) => mode switch
    {
        PasteMode.UseDestinationTheme => "Use Destination Theme",
        PasteMode.KeepSourceFormatting => "Keep Source Formatting",
        PasteMode.Picture => "Picture",
        _ => "Keep Text Only"
    };

    /// <summary>Source-token -> resolved value map for Keep-Source-Formatting: theme font roles, theme color
    /// references and gradient fills map to what the source theme resolves them to.</summary>
    public static Dictionary<string, string> KeepSourceMap<T>(T fragment, ThemeResolver source)
    {
        // Keys compare ordinally, so differently cased tokens get separate entries even though the
        // role test ignores case.
        var map = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var value in ModelCloner.StringValues(fragment))
        {
            // Font roles are resolved against the source theme.
            if (value.Equals("+major", StringComparison.OrdinalIgnoreCase)
                || value.Equals("+minor", StringComparison.OrdinalIgnoreCase))
            {
                // Both role tokens are always mapped, whatever the resolver returns.
                map[value] = source.ResolveFont(value);
            }
            // A color reference travels as its resolved color — the colors the source slide showed.
            else if (value.Contains('@'))
            {
                // Values containing '@' that are neither color references nor gradients are left
                // out of the map.
                if (ThemeColorRef.IsRef(value))
                {
                    var resolved = source.ResolveColor(value);
                    // Unresolvable references get no entry, so they pass through unchanged.
                    if (resolved is not null) map[value] = resolved;
                }
                else if (GradientPaint.TryParse(value, out _))
                {
                    var resolved = source.ResolveFill(value);
                    // A gradient that resolves to itself is left unmapped, because there is
                    // nothing to rewrite.
                    if (resolved is not null && resolved != value) map[value] = resolved;
                }
            }
        }
        return map;
    }

    /// <summary>Clipboard-export text for a selection: non-empty text, document order, descendants too.</summary>
    public static string PlainText(IEnumerable<SlideObject> objects)
    {
        var lines = new List<string>();
        // Each object comes before its descendants, so grouped text follows its group's position
        // in the selection.
        foreach (var o in objects.SelectMany(o => o.SelfAndDescendants()))
        {
            var text = o.Text?.PlainText;
            // Whitespace-only text is skipped, and trailing whitespace is trimmed while leading
            // indentation is kept.
            if (text is { } t && t.Trim().Length > 0) lines.Add(t.TrimEnd());
        }
        return string.Join('\n', lines);
    }

    /// <summary>Plain clipboard text -> an editable text-box object via the shared model
    /// factory, at a workable default size clamped to the destination slide.</summary>
    public static TextBoxObject TextBox(string text, string name, double maxWidth)
    {
        var lines = text.Replace("\r\n", "\n").Split('\n');
        // Max throws on an empty sequence, but Split always returns at least one element, so an
        // empty string gives one zero-length line.
        var longest = lines.Max(l => l.Length);
        // About 9.5 units per character plus 24 of padding, clamped from 160 up to the slide
        // width, with the lower bound winning if the slide is narrower: 20 characters give
        // round(214) = 214.
        var width = Math.Round(Math.Clamp(longest * 9.5 + 24, 160, Math.Max(160, maxWidth)));
        // Each line wraps by the usable width after padding, and an empty line still takes a row;
        // the divisor is at least 1.
        var rows = lines.Sum(l => Math.Max(1, (int)Math.Ceiling(l.Length * 9.5 / Math.Max(1.0, width - 24))));
        return new TextBoxObject
        {
            Name = name,
            Text = RichText.FromPlain(text),
            Width = width,
            Height = Math.Max(40, rows * 22 + 16),
            AutoHeight = true
        };
    }
}
