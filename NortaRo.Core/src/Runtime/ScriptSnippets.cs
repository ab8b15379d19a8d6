using System.Globalization;
using System.Text;
using NortaRo.Core.Model;

namespace NortaRo.Core.Runtime;

/// <summary>One code snippet of the script editor's reference panel.</summary>
public sealed record ScriptSnippet(string Group, string Label, string Code);

/// <summary>
/// The script editor's code-snippet catalogue: ready-made lines for the
/// player.* API's most common chores, inserted at the caret so a learning
/// designer assembles scripts without memorising the API. Variable and object
/// snippets are generated from the project and the open slide, so they always
/// match the real names.
/// </summary>
public static class ScriptSnippets
{
    public const string Variables = "Variables";
    public const string Objects = "Objects";
    public const string Player = "Player";

    /// <summary>
    /// Builds the snippets in a fixed order: variable getters and setters, then the slide's objects
    /// when a slide is given, then the fixed player actions.
    /// </summary>
    public static IReadOnlyList<ScriptSnippet> For(Project project, Slide? slide)
    {
        var list = new List<ScriptSnippet>();
        // Sorting case-insensitively keeps the list order stable regardless of how the names are
        // cased.
        foreach (var v in project.Variables.OrderBy(v => v.Name, StringComparer.OrdinalIgnoreCase))
        {
            // Names go through Literal so a name containing a quote or backslash still yields a
            // valid script line.
            string lit = Literal(v.Name);
            list.Add(new ScriptSnippet(Variables, "Get " + v.Name, $"player.getVar({lit})"));
            // The setter uses a placeholder of the variable's type: 0 for numbers, true for
            // true/false, and an empty string for anything else.
            string typed = v.Type switch
            {
                VariableType.Number => "0",
                VariableType.TrueFalse => "true",
                _ => "''",
            };
            list.Add(new ScriptSnippet(Variables, "Set " + v.Name, $"player.setVar({lit}, {typed});"));
        }
        if (slide is not null)
        {
            // Responsive roots already answer player.object(...) directly.
            var roots = slide.AllLayers().Select(l => l.ResponsiveRoot).OfType<SlideObject>().ToHashSet();
            foreach (var o in slide.AllObjects().Where(o => !roots.Contains(o))
                                         .OrderBy(o => o.Name, StringComparer.OrdinalIgnoreCase))
            {
                list.Add(new ScriptSnippet(Objects, o.Name, $"player.object({Literal(o.Name)})"));
            }
        }
        list.Add(new ScriptSnippet(Player, "Go to the next slide", "player.next();"));
        list.Add(new ScriptSnippet(Player, "Go to the previous slide", "player.previous();"));
        list.Add(new ScriptSnippet(Player, "Go to a slide", "player.goTo('Slide name');"));
        list.Add(new ScriptSnippet(Player, "Show a layer", "player.showLayer('Layer name');"));
        list.Add(new ScriptSnippet(Player, "Hide a layer", "player.hideLayer('Layer name');"));
        list.Add(new ScriptSnippet(Player, "Move an object", "player.object('Object name').x += 50;"));
        list.Add(new ScriptSnippet(Player, "Animate an object",
            "player.object('Object name').animate({ x: 100, opacity: 0.5 }, 1);"));
        list.Add(new ScriptSnippet(Player, "Read for screen readers", "player.announce('Message');"));
        list.Add(new ScriptSnippet(Player, "Log to the browser console", "player.log('Message');"));
        return list;
    }

    /// <summary>A JavaScript single-quoted literal, escaping backslashes, quotes,
    /// control characters and the line and paragraph separators.</summary>
    public static string Literal(string text)
    {
        // The result is always wrapped in single quotes, so an empty name gives the literal ''.
        var sb = new StringBuilder("'");
        foreach (char c in text)
        {
            switch (c)
            {
                case '\\': sb.Append(@"\\"); break;
                case '\'': sb.Append(@"\'"); break;
                default:
                    if (c < ' ' || c == '\u2028' || c == '\u2029')
                        sb.Append(@"\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                    else
                        sb.Append(c);
                    break;
            }
        }
        return sb.Append('\'').ToString();
    }
}
