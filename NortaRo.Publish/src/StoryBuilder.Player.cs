using NortaRo.Core.Model;
using NortaRo.Core.Shapes;
using NortaRo.Layout;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace NortaRo.Publish;
public sealed partial class StoryBuilder
{
    /// <summary>
    /// The course's title-bar link buttons (<c>docs/titlebar.md</c>) — <c>player.links</c>,
    /// skipped with a warning when a rule refuses them at publish.
    /// </summary>
    private void AddPlayerLinks(JsonObject player, ISet<string> slideIds)
    {
        var links = new JsonArray();
        foreach (var link in _project.Player.Links)
        {
            // A link refused by a rule is skipped with a warning and never reaches the slide
            // check.
            if (PlayerLinkRules.Problem(link, _project) is { } reason)
            {
                _warnings.Add($"Title bar link '{(string.IsNullOrWhiteSpace(link.Title) ? "(no title)" : link.Title)}' was left out: {reason}");
                continue;
            }
            // The title is trimmed, but the slide warning below quotes the untrimmed title.
            JsonObject node = new() { ["title"] = link.Title.Trim() };
            if (link.Kind == PlayerLinkKind.Slide)
            {
                // A link to a slide outside this output would lead nowhere, so it is dropped here
                // instead.
                if (!slideIds.Contains(link.SlideId))
                {
                    _warnings.Add($"Title bar link '{link.Title}' was left out: its slide is not in this output.");
                    continue;
                }
                node["slideId"] = link.SlideId;
            }
            else node["url"] = link.Url.Trim();
            links.Add(node);
        }
        if (links.Count > 0) player["links"] = links;
    }

    /// <summary>
    /// The course's title-bar customisation (<c>docs/titlebar.md</c>) — banner text, play/pause,
    /// font and the bar's two colours — omitted whenever the course keeps the defaults, and a colour
    /// the theme doesn't resolve is left out for the player's own fallback.
    /// </summary>
    private void AddPlayerChrome(JsonObject player)
    {
        var p = _project.Player;
        if (p.TitleText is { } title) player["titleText"] = title;
        if (p.ShowPlayPause) player["showPlayPause"] = true;
        if (p.PlayerFont is { } playerFont) player["font"] = FontStack(_project.Theme.ResolveFont(playerFont));
        var bg = _project.Theme.ResolveColor(p.ChromeBackground);
        var text = _project.Theme.ResolveColor(p.ChromeText);
        // Only the colours the theme resolves are written; if neither resolves, "chrome" is
        // omitted entirely.
        if (bg is not null || text is not null)
        {
            JsonObject chrome = new();
            Set(chrome, "background", bg);
            Set(chrome, "text", text);
            player["chrome"] = chrome;
        }
    }

    /// <summary>
    /// The course's sidebar panel layout (<c>docs/sidebar-panels.md</c>): the tab order when it
    /// isn't the default, and a sidebar-panel list only while some panel pins to that column.
    /// </summary>
    private void AddPanelLayout(JsonObject player)
    {
        var settings = _project.Player;
        var order = PlayerPanelLayout.Parse(settings.PanelOrder);
        // The default is checked on the normalized string, so a differently spelled default order
        // still writes nothing.
        if (PlayerPanelLayout.Normalize(settings.PanelOrder) != "glossary,resources,notes")
            player["panelOrder"] = new JsonArray(order.Select(id => (JsonNode?)JsonValue.Create(id)).ToArray());
        // The pinned list follows the parsed tab order, not the order in the settings.
        var pinned = order.Where(id => PlayerPanelLayout.PlacementOf(settings, id) == PanelPlacement.Sidebar).ToList();
        if (pinned.Count > 0) player["sidebarPanels"] = new JsonArray(pinned.Select(id => (JsonNode?)JsonValue.Create(id)).ToArray());
    }

    /// <summary>A font token's value as the player reads it: the quoted family, then two
    /// generic fallbacks; a plain <c>sans-serif</c> when nothing usable is left.</summary>
    public static string FontStack(string family)
    {
        // A family typed into the theme editor's custom box, interpolated raw — a quote or
        // a brace would end the string early, so we plainly keep only what can't.
        var clean = new string(family.Where(ch => ch is not ('"' or '\\' or ';' or '{' or '}') && !char.IsControl(ch)).ToArray()).Trim();
        // A family that is all blanks or removed characters falls back to plain sans-serif, with
        // no quotes.
        return clean.Length == 0
            ? "sans-serif"
            : $"\"{clean}\", system-ui, sans-serif";
    }

    /// <summary>A quiz choice's own appearance overrides, keyed by state name (camelCase) —
    /// only the states that set anything, and only the properties they set; null when no
    /// state does, so the record is left out entirely.</summary>
    private static JsonObject? ChoiceStatesJson(QuizChoice c)
    {
        JsonObject states = [];
        // Empty states are skipped, so a state with nothing set never becomes an empty record.
        foreach (var st in c.States.Where(st => !st.IsEmpty))
        {
            JsonObject style = [];
            Set(style, "fill", st.Fill);
            Set(style, "text", st.TextColor);
            Set(style, "border", st.BorderColor);
            if (st.Bold is { } bold) style["bold"] = bold;
            // Two states whose names give the same camelCase key: the later one replaces the
            // earlier.
            states[JsonNamingPolicy.CamelCase.ConvertName(st.Name)] = style;
        }
        return states.Count == 0 ? null : states;
    }
}
