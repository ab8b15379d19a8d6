/*
 * Resolves a section key to an icon resource key in three steps: an ordinal lookup in the exact
 * table, then a scan of the prefix table in declaration order, then a fixed fallback. The tables
 * are static and built once when the class is first used, so For needs no setup. Several prefixes
 * share an icon, and the "general" prefix yields the same icon as the fallback.
 */
namespace NortaRo.App.ViewModels.Properties;

/// <summary>Maps a property section key to its icon resource key: exact keys first,
/// then the first matching prefix, defaulting to the properties icon.</summary>
public static class SectionIcons
{
    /// <summary>
    /// Order matters because the first matching prefix wins: "slider" precedes "slide",
    /// "websandbox" precedes "web" and "model3dhotspots" precedes "model3d", so "sliderTrack" gives
    /// Icon.Slider rather than Icon.Slide.
    /// </summary>
    private static readonly (string Prefix, string Icon)[] s_map =
    {
        ("general", "Icon.Properties"), ("geometry", "Icon.SizePosition"),
        ("fill", "Icon.ShapeFill"), ("effects", "Icon.Effects"),
        ("text", "Icon.Text"), ("container", "Icon.Container"), ("timing", "Icon.Timer"),
        ("a11y", "Icon.Accessibility"), ("overrides", "Icon.Breakpoint"),
        ("slider", "Icon.Slider"), ("slide", "Icon.Slide"),
        ("responsive", "Icon.Responsive"), ("transition", "Icon.Transition"),
        ("notes", "Icon.Comment"), ("root", "Icon.Container"),
        ("project", "Icon.Settings"), ("shape", "Icon.Shape"), ("hotspot", "Icon.Hotspot"),
        ("picture", "Icon.Picture"), ("media", "Icon.Video"),
        ("checkbox", "Icon.Checkbox"), ("radio", "Icon.RadioButton"),
        ("entry", "Icon.TextEntry"), ("marker", "Icon.Marker"),
        ("dial", "Icon.Dial"), ("chart", "Icon.Chart"), ("timer", "Icon.Timer"),
        ("progress", "Icon.ProgressBar"), ("dropdown", "Icon.Dropdown"),
        ("zoomregion", "Icon.ZoomArea"), ("scroll", "Icon.ScrollPanel"),
        ("websandbox", "Icon.WebSecurity"), ("web", "Icon.WebObject"),
        ("panohotspots", "Icon.Hotspot"), ("panorama", "Icon.Panorama"),
        ("tooltip", "Icon.Tooltip"), ("buttonset", "Icon.ButtonSet"), ("layer", "Icon.Layers"),
        ("quiz", "Icon.Quiz"), ("scoring", "Icon.Success"), ("qbank", "Icon.QuestionBank"),
        ("player", "Icon.PlayerSettings"), ("lms", "Icon.Lms"),
        ("model3dhotspots", "Icon.Hotspot"), ("model3d", "Icon.Model3D"),
        ("qscore", "Icon.Success"), ("qattempts", "Icon.Redo"),
        ("qtimer", "Icon.Timer"), ("qextratime", "Icon.Stopwatch"),
        ("proj.", "Icon.Settings")
    };

    /// <summary>Section keys whose icon differs from what their prefix would give.</summary>
    private static readonly Dictionary<string, string> s_exact = new(StringComparer.Ordinal)
    {
        ["ffill"] = "Icon.ShapeFill", ["fgrad"] = "Icon.Gradient", ["fpic"] = "Icon.Picture",
        ["fpattern"] = "Icon.PatternFill",
        ["fline"] = "Icon.ShapeOutline", ["fcorner"] = "Icon.CornerRadius",
        ["fshadow"] = "Icon.Shadow", ["fglow"] = "Icon.Glow", ["freflection"] = "Icon.Reflection",
        ["fsoftedges"] = "Icon.SoftEdges",
        ["ftext"] = "Icon.TextBox", ["fcolumns"] = "Icon.TextColumns", ["font"] = "Icon.Fonts",
        ["fontcolor"] = "Icon.FontColor", ["fonteffects"] = "Icon.TextEffects",
        ["fontspacing"] = "Icon.CharacterSpacing", ["fontlanguage"] = "Icon.ProofingLanguage",
        ["pgeneral"] = "Icon.TextLeft", ["pindent"] = "Icon.Indent",
        ["pspacing"] = "Icon.LineSpacing", ["ptabs"] = "Icon.TabStops",
        ["bulleted"] = "Icon.BulletList", ["numbered"] = "Icon.NumberList",
        ["ssize"] = "Icon.SizePosition", ["spos"] = "Icon.PositionX", ["sa11y"] = "Icon.AltText",
        ["scrop"] = "Icon.Crop",
        ["lmsrep"] = "Icon.Lms", ["lmstrack"] = "Icon.ProgressBar", ["lmslrs"] = "Icon.XapiStatement",
        ["rsscope"] = "Icon.Score", ["rsmore"] = "Icon.More", ["rsreport"] = "Icon.Lms",
        ["rsrows"] = "Icon.ScoreRows",
        ["layout"] = "Icon.SlideLayout",
        ["playermenu"] = "Icon.Menu",
        ["player.menu"] = "Icon.Menu",
        ["player.branding"] = "Icon.Picture", ["player.panels"] = "Icon.SidebarContent",
        ["player.captions"] = "Icon.Captions",
        ["player.labels"] = "Icon.Text",
        ["player.audio"] = "Icon.BackgroundMusic",
        ["markerlabel"] = "Icon.Tooltip"
    };

    /// <summary>
    /// Matching is ordinal and therefore case-sensitive: "Slider" matches no prefix and falls back
    /// to Icon.Properties. A null key throws from the dictionary lookup.
    /// </summary>
    public static string For(string key)
    {
        // Exact keys win over prefixes: "playermenu" gives Icon.Menu although the "player" prefix
        // would give Icon.PlayerSettings.
        if (s_exact.TryGetValue(key, out var exact))
            return exact;

        foreach (var (prefix, icon) in s_map)
        {
            // For example, "player.volume" has no exact entry and first matches "player", giving
            // Icon.PlayerSettings; "proj.x" passes every earlier entry and matches "proj.", giving
            // Icon.Settings.
            if (key.StartsWith(prefix, StringComparison.Ordinal))
                return icon;
        }

        // "layout" exists only as an exact key, so "layouts" matches neither table and ends here,
        // as does any unknown key.
        return "Icon.Properties";
    }
}
