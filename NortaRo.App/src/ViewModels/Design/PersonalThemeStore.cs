using System.Text.Json;
using NortaRo.Core.Theming;

namespace NortaRo.App.ViewModels.Design;

/// <summary>
/// The author's own saved themes (one <c>.cftheme</c> file each), theme color sets and theme font
/// pairs (<c>colors.json</c>, <c>fonts.json</c>), kept in one folder outside any project.
/// </summary>
public sealed class PersonalThemeStore
{
    private static readonly JsonSerializerOptions s_json = new() { WriteIndented = true };

    private readonly string _folder;

    public PersonalThemeStore(string folder) => _folder = folder;

    /// <summary>The store under the program's data folder.</summary>
    public static string DefaultFolder => Path.Combine(App.DataDirectory, "personal-themes");

    private string ColorsFile => Path.Combine(_folder, "colors.json");
    private string FontsFile => Path.Combine(_folder, "fonts.json");

    /// <summary>The saved color sets, in the order they were saved.</summary>
    public IReadOnlyList<CustomColorSet> Colors => Read<List<CustomColorSet>>(ColorsFile) ?? [];

    /// <summary>The saved font pairs, in the order they were saved.</summary>
    public IReadOnlyList<CustomFontSet> Fonts => Read<List<CustomFontSet>>(FontsFile) ?? [];

    /// <summary>Saves a color set under <paramref name="name"/>, replacing the set named
    /// <paramref name="replacing"/> (or one of the same name) in its place.</summary>
    public CustomColorSet SaveColors(string name, ColorScheme colors, string? replacing = null)
    {
        var set = new CustomColorSet(name, colors.Clone());
        Write(ColorsFile, Replace(Colors, set, s => s.Name, replacing));
        return set;
    }

    /// <summary>Saves a font pair, as <see cref="SaveColors"/> does for colors.</summary>
    public CustomFontSet SaveFonts(string name, string heading, string body, string? replacing = null)
    {
        var set = new CustomFontSet(name, heading, body);
        Write(FontsFile, Replace(Fonts, set, s => s.Name, replacing));
        return set;
    }

    /// <summary>Removes the color set of that name; false when there is none.</summary>
    public bool DeleteColors(string name) => Delete(ColorsFile, Colors, s => s.Name, name);

    /// <summary>Removes the font pair of that name; false when there is none.</summary>
    public bool DeleteFonts(string name) => Delete(FontsFile, Fonts, s => s.Name, name);

    /// <summary>The first free "Custom n" name for a color set.</summary>
    public string NextColorsName() => NextName(Colors.Select(c => c.Name));

    /// <summary>The first free "Custom n" name for a font pair.</summary>
    public string NextFontsName() => NextName(Fonts.Select(f => f.Name));

    /// <summary>True when a theme is saved under that name.</summary>
    public bool HasTheme(string name) => ThemePath(name) is { } path && File.Exists(path);

    /// <summary>Saves <paramref name="theme"/> as a theme file named <paramref name="name"/>,
    /// replacing one of that name.</summary>
    public void SaveTheme(CourseTheme theme, string name)
    {
        var path = ThemePath(name) ?? throw new ArgumentException($"\"{name}\" cannot be used as a file name.", nameof(name));
        Directory.CreateDirectory(_folder);
        File.WriteAllText(path, ThemeFile.Export(theme));
    }

    /// <summary>Removes the saved theme of that name; false when there is none.</summary>
    public bool DeleteTheme(string name)
    {
        if (ThemePath(name) is not { } path || !File.Exists(path)) return false;
        File.Delete(path);
        return true;
    }

    /// <summary>The saved themes, each named after its file; files that cannot be read are skipped.</summary>
    public IEnumerable<CourseTheme> Themes()
    {
        if (!Directory.Exists(_folder)) yield break;
        foreach (var path in Directory.EnumerateFiles(_folder, "*" + ThemeFile.Extension).Order(StringComparer.OrdinalIgnoreCase))
        {
            CourseTheme theme;
            try { theme = ThemeFile.Import(File.ReadAllText(path)).Theme; }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ThemeFormatException) { continue; }
            theme.Name = Path.GetFileNameWithoutExtension(path);
            yield return theme;
        }
    }

    private string? ThemePath(string name) =>
        ThemeFile.SafeName(name?.Trim()) is { } safe ? Path.Combine(_folder, safe + ThemeFile.Extension) : null;

    private static List<T> Replace<T>(IReadOnlyList<T> list, T item, Func<T, string> nameOf, string? replacing)
    {
        static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        var key = replacing ?? nameOf(item);
        var at = list.ToList().FindIndex(x => Same(nameOf(x), key));
        // The replaced set goes, and so does any other set that already had the new name.
        var result = list.Where((x, i) => i != at && !Same(nameOf(x), nameOf(item))).ToList();
        if (at >= 0) result.Insert(Math.Min(at, result.Count), item);
        else result.Add(item);
        return result;
    }

    private bool Delete<T>(string file, IReadOnlyList<T> list, Func<T, string> nameOf, string name)
    {
        var result = list.Where(x => !string.Equals(nameOf(x), name, StringComparison.OrdinalIgnoreCase)).ToList();
        if (result.Count == list.Count) return false;
        Write(file, result);
        return true;
    }

    private static string NextName(IEnumerable<string> taken)
    {
        var names = taken.ToHashSet(StringComparer.OrdinalIgnoreCase);
        for (var n = 1; ; n++)
        {
            var candidate = $"Custom {n}";
            if (!names.Contains(candidate)) return candidate;
        }
    }

    private static T? Read<T>(string file) where T : class
    {
        try { return File.Exists(file) ? JsonSerializer.Deserialize<T>(File.ReadAllText(file), s_json) : null; }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException) { return null; }
    }

    private void Write<T>(string file, T value)
    {
        Directory.CreateDirectory(_folder);
        File.WriteAllText(file, JsonSerializer.Serialize(value, s_json));
    }
}
