using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Fluent;

namespace NortaRo.App.Views;

/// <summary>
/// Splits a ribbon command's tooltip into the bold title (the command's own
/// Header, when it has one) and a quiet grey body. A trailing keyboard shortcut
/// in parentheses is lifted off the tip's first line and shown after the title.
/// When the first line only restates the Header, it is dropped. When it starts
/// with the Header followed by ": " or " - ", only the rest is kept, and that rest
/// starts the body with a capital letter.
/// </summary>
public static class RibbonTip
{
    /// <summary>A shortcut in parentheses at the end of a line: a modifier chord such as
    /// <c>(Ctrl+S)</c>, a function key, or a single named key such as <c>(Del)</c>.</summary>
    private static readonly Regex ShortcutAtEnd = new(
        @"\s*\(((?:Ctrl|Shift|Alt|Win)\+[^()]+|F\d{1,2}|Del(?:ete)?|Esc(?:ape)?|Enter|Tab|Space|Backspace|Home|End|PageUp|PageDown)\)\s*$",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Only Fluent ribbon controls and gallery items get a split tip; everything else keeps the
    /// stock tooltip.
    /// </summary>
    public static bool IsRibbonCommand(DependencyObject d) =>
        d is IRibbonControl or GalleryItem;

    /// <summary>The title line and the body of a split ribbon tip.</summary>
    public sealed record Parts(string Title, string Body);

    public static Parts? Split(DependencyObject? target, string? text)
    {
        // Null means "cannot split", which the converter turns into showing the plain tooltip.
        if (target is null || string.IsNullOrWhiteSpace(text) || !IsRibbonCommand(target))
            return null;

        // Normalising CRLF first keeps a stray '\r' off the end of each line, where it would stop
        // the shortcut pattern matching at the end.
        var lines = text.Replace("\r\n", "\n").Split('\n');
        var title = lines[0].Trim();
        // A trailing shortcut is metadata: it leaves the first line and is shown after the title.
        string? suffix = null;
        var m = ShortcutAtEnd.Match(title);
        if (m.Success)
        {
            suffix = m.Groups[1].Value;
            // The title is cut at the start of the match, so the spaces before the parenthesis go
            // too. "Save (Ctrl+S)" gives the title "Save" and the suffix "Ctrl+S".
            title = title[..m.Index].TrimEnd();
        }

        // Blank and indented lines in the rest of the tip collapse to trimmed, non-empty lines.
        var body = string.Join("\n", lines.Skip(1).Select(l => l.Trim()).Where(l => l.Length > 0));

        var header = (target as IHeaderedControl)?.Header as string;
        header = header?.Trim();

        string headline;
        if (!string.IsNullOrEmpty(header))
        {
            // The visible Header is the title. The tip's first line joins the body,
            // unless it only restates the Header.
            headline = header;
            // Trailing dots and colons are ignored on both sides, so "Save." still counts as
            // restating a Header of "Save".
            var stem = title.TrimEnd('.', ':');
            var head = header.TrimEnd('.', ':');

            if (string.Equals(stem, head, StringComparison.OrdinalIgnoreCase))
            {
                // The first line adds nothing to the title.
            }
            else if (title.StartsWith(header + ":", StringComparison.OrdinalIgnoreCase)
                     || title.StartsWith(header + " -", StringComparison.OrdinalIgnoreCase))
            {
                // Skipping Header.Length + 1 drops the ':' or the space, and TrimStart removes
                // what is left of the separator. "Copy - duplicates the slide" with Header "Copy"
                // gives "duplicates the slide", which is then capitalised.
                var rest = title[(header.Length + 1)..].TrimStart(' ', '-', ':');
                // An empty rest leaves the body unchanged, because Join drops an empty title.
                body = Join(rest.Length > 0 ? char.ToUpperInvariant(rest[0]) + rest[1..] : rest, body);
            }
            else
            {
                body = Join(title, body);
            }
        }
        else
        {
            // No visible header: the tip's first line is its own title.
            headline = title;
        }

        // The shortcut follows whichever headline was chosen, so it stays visible even when the
        // first line itself was dropped.
        if (suffix is not null)
            headline = headline + " (" + suffix + ")";

        return new Parts(headline, body);
    }

    /// <summary>Puts the title line above the body, leaving out whichever of them is empty.</summary>
    private static string Join(string title, string body) =>
        string.IsNullOrEmpty(body) ? title
        : string.IsNullOrEmpty(title) ? body
        : title + "\n" + body;
}

/// <summary>
/// Feeds a ribbon tooltip template from the control and its tip text. The parameter
/// <c>"title"</c> returns the title, <c>"body"</c> returns the body, and <c>"plain"</c>
/// returns the visibility of the stock tooltip, which is shown only when the tip cannot be split.
/// </summary>
public sealed class RibbonTipConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        var parts = RibbonTip.Split(
            values.Length != 0 ? values[0] as DependencyObject : null,
            values.Length > 1 ? values[1] as string : null);

        // An unknown parameter leaves the target property as it is instead of writing a value.
        return (parameter as string) switch
        {
            "title" => parts?.Title ?? string.Empty,
            "body" => parts?.Body ?? string.Empty,
            "plain" => parts is null ? Visibility.Visible : Visibility.Collapsed,
            _ => Binding.DoNothing,
        };
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        => throw new NotSupportedException();
}
