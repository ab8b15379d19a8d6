using NortaRo.Core.Model;
using NortaRo.Core.Theming;

namespace NortaRo.Core.Tools;

/// <summary>Whether a named font is available to learners: installed where the course is authored, or carried with it.</summary>
public enum FontAvailability
{
    /// <summary>Installed on this computer.</summary>
    Installed,
    /// <summary>Not installed here, but embedded in the project — it travels with the package.</summary>
    Embedded,
    /// <summary>Neither: the slide falls back to a generic font.</summary>
    Missing
}

/// <summary>
/// The font audit: which families a project's slides, variants and themes use, and of those which are missing — not installed and not embedded.
/// Missing fonts are the most common authoring surprise: text that looks right here silently falls back on the learner's machine.
/// </summary>
public static class MissingFonts
{
    /// <summary>Generic families that always resolve, or that say "no particular font".</summary>
    private static readonly HashSet<string> s_generic = new(StringComparer.OrdinalIgnoreCase)
    {
        "serif", "sans-serif", "monospace", "cursive", "fantasy", "system-ui", "ui-sans-serif", "ui-serif", "ui-monospace", "inherit", "initial"
    };

    /// <summary>The families the project carries with it: embedded font assets and the embedded theme fonts.</summary>
    public static IReadOnlySet<string> EmbeddedFamilies(Project project)
    {
        // Case-insensitive, matching how families are looked up in Check.
        var embedded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // A font asset's original file base name ("Lato.woff2" -> Lato).
        foreach (var a in project.Assets.Where(a => a.Kind == AssetKind.Font))
        {
            var baseName = Path.GetFileNameWithoutExtension(a.OriginalName);
            // A file name made of only an extension gives an empty base name, which is not added.
            if (baseName is { Length: > 0 }) embedded.Add(baseName);
        }
        // A theme font that points at an embedded asset is always carried, whatever it is called.
        foreach (var theme in project.ThemeLibrary.Themes)
            foreach (var set in new[] { theme.Fonts.Major, theme.Fonts.Minor })
                if (set.EmbedAssetId is not null && !string.IsNullOrWhiteSpace(set.Latin)) embedded.Add(set.Latin.Trim());
        return embedded;
    }

    /// <summary>What a single family is worth, given what is installed here.</summary>
    public static FontAvailability Check(string family, IReadOnlySet<string> installed, IReadOnlySet<string> embedded)
    {
        // Role names such as "+major" count as available, since they name no file to install.
        if (family.StartsWith('+')) return FontAvailability.Installed; // theme font roles are resolved by the theme
        var names = family.Split(',').Select(n => n.Trim().Trim('"', '\'').Trim()).Where(n => n.Length > 0).ToList();
        // A value made only of commas or quotes names no font and is not reported.
        if (names.Count == 0) return FontAvailability.Installed;
        // A family stack is written with its generic fallback last ("Calibri, sans-serif"): one resolvable entry is enough, as CSS picks.
        if (names.Any(n => installed.Contains(n) || s_generic.Contains(n))) return FontAvailability.Installed;
        // A stack whose every entry is absent is Missing; "Lato, Foo" with Lato embedded is
        // Embedded.
        return names.Any(embedded.Contains) ? FontAvailability.Embedded : FontAvailability.Missing;
    }

    /// <summary>The missing families <paramref name="installedFonts"/> cannot resolve, most-used first.</summary>
    public static IReadOnlyList<FontUsage> Find(Project project, IEnumerable<string> installedFonts)
    {
        // Installed names compare case-insensitively, like the scan and the embedded set.
        var installed = installedFonts.ToHashSet(StringComparer.OrdinalIgnoreCase);
        var embedded = EmbeddedFamilies(project);
        // Scan's order is kept, so the most-used missing font comes first in the warning.
        return FontReplacement.Scan(project).Where(u => Check(u.Family, installed, embedded) == FontAvailability.Missing).ToList();
    }

    /// <summary>The single warning: every missing family, counted, in one sentence. Empty when there is nothing missing.</summary>
    public static string Message(IReadOnlyList<FontUsage> missing)
    {
        if (missing.Count == 0) return string.Empty;
        // At most six families are named; with nine missing, the rest read as " and 3 more".
        var names = string.Join(", ", missing.Take(6).Select(u => $"{u.Family} ({u.Total} use{(u.Total == 1 ? "" : "s")})"));
        var more = missing.Count > 6 ? $" and {missing.Count - 6} more" : "";
        // Singular and plural wording follows the number of families missing, not the number of
        // uses.
        return $"This project uses {(missing.Count == 1 ? "a font that is" : "fonts that are")} not installed on this computer and not embedded: {names}{more}. " +
               $"Text in {(missing.Count == 1 ? "it" : "them")} shows in a substitute font. Install the font, or replace it with Project > Replace Fonts.";
    }
}
