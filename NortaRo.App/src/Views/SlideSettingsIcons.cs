using NortaRo.App.ViewModels.Properties;

namespace NortaRo.App.Views;

/// <summary>
/// The icon next to each visual setting in the slide sidebar.
///
/// A setting is looked up first by its section and label together, then by its label alone.
/// </summary>
public static class SlideSettingsIcons
{
    /// <summary>
    /// The sections that are left out of the sidebar: the project's and a slide's notes.
    /// </summary>
    public static readonly IReadOnlySet<string> LeftOut =
        new HashSet<string>(StringComparer.Ordinal) { "project", "notes" };

    /// <summary>The icon for a setting, by its section and label.</summary>
    private static readonly Dictionary<string, string> BySectionLabel =
        new(StringComparer.OrdinalIgnoreCase)
    {
        ["slide|Duration"] = "Icon.SlideDuration",
        ["transition|Duration"] = "Icon.TransitionDuration",
        ["layer|Background"] = "Icon.Background",
    };

    /// <summary>The icon for a setting, by its label.</summary>
    private static readonly Dictionary<string, string> ByLabel =
        new(StringComparer.OrdinalIgnoreCase)
    {
        ["Title"] = "Icon.SlideTitle",
        ["Background"] = "Icon.Background",
        ["Advance"] = "Icon.SlideAdvance",
        ["Menu"] = "Icon.ShowInMenu",
        ["Menu title"] = "Icon.MenuTitle",
        ["Duration"] = "Icon.SlideDuration",
        ["Layout"] = "Icon.SlideLayout",
        ["Master graphics"] = "Icon.HideBackgroundGraphics",
        ["Layout actions"] = "Icon.ResetLayout",
        ["Effect"] = "Icon.Transition",
        ["Height"] = "Icon.ShapeHeight",
        ["Landscape phone"] = "Icon.PhoneLandscape",
        ["Min font size"] = "Icon.FontSizeDown",
        ["Direction"] = "Icon.FlowRow",
        ["Gap"] = "Icon.Gap",
        ["Justify"] = "Icon.AlignCenter",
        ["Align items"] = "Icon.AlignMiddle",
        ["Fill"] = "Icon.ShapeFill",
        ["Name"] = "Icon.Rename",
        ["Other layers"] = "Icon.Layers",
        ["Base objects"] = "Icon.EyeOff",
        ["Base clicks"] = "Icon.Lock",
        ["Base timeline"] = "Icon.TimelinePause",
        ["Present as"] = "Icon.NewLayer",
        ["At end"] = "Icon.TimelineStop",
        ["Dim"] = "Icon.Opacity",
        ["Layers"] = "Icon.Layers",
    };

    /// <summary>Whether a settings section is shown at all.</summary>
    public static bool IncludeSection(PropertySection section) => !LeftOut.Contains(section.Key);

    /// <summary>The icon for one setting, falling back to the editor's own icon.</summary>
    public static string For(PropertySection section, PropertyEditor editor)
    {
        // The section-and-label key is tried first so one label can carry different icons per
        // section, e.g. "transition|Duration" beats the plain "Duration". Keys compare
        // case-insensitively; a setting in neither table keeps its editor's own icon.
        return BySectionLabel.GetValueOrDefault(section.Key + "|" + editor.Label)
               ?? ByLabel.GetValueOrDefault(editor.Label)
               ?? editor.Icon;
    }
}
