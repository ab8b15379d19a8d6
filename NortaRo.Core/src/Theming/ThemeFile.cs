using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Core.Theming;

/// <summary>
/// The shareable theme file (.cftheme).
///
/// A theme without its imagery is half a theme: SVG stickers, photos, dividers and hero images
/// travel as base64, so exporting and re-importing is lossless.
///
/// Import is UNTRUSTED input: capped sizes, strict asset names, colour validation.
/// </summary>
public static class ThemeFile
{
    public const string Extension = ".cftheme";
    public const string Format = "cftheme";
    public const int Version = 1;

    /// <summary>Cap on the whole file. Big enough for a theme with several photos.</summary>
    public const int MaxBytes = 8 * 1024 * 1024;

    /// <summary>
    /// The exported text. <paramref name="assets"/> is the theme's imagery keyed by file name —
    /// the caller reads it; this layer does not touch disk.
    /// </summary>
    public static string Export(CourseTheme theme, IReadOnlyDictionary<string, byte[]>? assets = null)
    {
        // format and version go first; Import checks them before it reads "theme".
        var root = new JsonObject
        {
            ["format"] = Format,
            ["version"] = Version,
            ["theme"] = JsonNode.Parse(ProjectSerializer.SerializeFragment(theme))
        };
        if (assets is { Count: > 0 })
        {
            var obj = new JsonObject();
            foreach (var (name, bytes) in assets)
                obj[SafeName(name) ?? throw new ArgumentException($"Unsafe asset name '{name}'.")] =
                    Convert.ToBase64String(bytes);
            root["assets"] = obj;
        }
        return root.ToJsonString(JsonFormats.Indented);
    }

    /// <summary>
    /// Imports a .cftheme. The theme gets a fresh id and, when <paramref name="existing"/> is
    /// given, a name that is unique in that library.
    /// </summary>
    public static ThemeImportResult Import(string json, ThemeLibrary? existing = null)
    {
        // The check counts UTF-16 characters, not encoded bytes, so a file that is mostly
        // non-ASCII can be larger than MaxBytes on disk.
        if (json.Length > MaxBytes)
            throw new ThemeFormatException("The theme file is too large.");

        JsonNode? doc;
        // MaxDepth 32 limits nesting in untrusted input. Comments and trailing commas are
        // tolerated so hand-edited files still load.
        try { doc = JsonNode.Parse(json, documentOptions: new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip, MaxDepth = 32 }); }
        catch (JsonException ex) { throw new ThemeFormatException("The file is not valid JSON.", ex); }

        // A "format" that is present but not a string makes GetValue throw
        // InvalidOperationException, not ThemeFormatException.
        if (doc is not JsonObject root || root["format"]?.GetValue<string>() != Format)
            throw new ThemeFormatException("This is not a NortaRo theme file.");

        // A missing or non-integer version reads as 0 and is rejected. A file from a newer format
        // version is refused instead of half-read.
        var version = root["version"] is JsonValue vv && vv.TryGetValue<int>(out var vvv) ? vvv : 0;
        if (version is < 1 or > Version)
            throw new ThemeFormatException($"Unsupported theme file version {version}.");

        if (root["theme"] is not JsonObject themeNode)
            throw new ThemeFormatException("The file has no theme.");

        CourseTheme theme;
        try { theme = ProjectSerializer.DeserializeFragment<CourseTheme>(themeNode.ToJsonString()); }
        catch (Exception ex) when (ex is JsonException or NotSupportedException or InvalidOperationException or ProjectFormatException)
        { throw new ThemeFormatException("The theme could not be read: " + ex.Message, ex); }

        var warnings = new List<string>();
        // Sanitize runs before the id and name are replaced, so its name default ("Imported
        // theme") is what UniqueName then de-duplicates.
        Sanitize(theme, warnings);

        // A fresh id. Two imports of one file must be two themes, not an undo of each other.
        theme.Id = Ids.New();
        // An imported theme is never treated as built-in or legacy-bound, whatever the file says.
        theme.BuiltIn = false;
        theme.LegacyBound = false;
        if (existing is not null) theme.Name = existing.UniqueName(theme.Name);

        // Names are case-insensitive, so a later entry that differs only in case replaces the
        // earlier one without a warning.
        var assets = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        if (root["assets"] is JsonObject assetsNode)
        {
            foreach (var (rawName, node) in assetsNode)
            {
                // The cap counts accepted assets only; names that were skipped do not use up the
                // 64 slots.
                if (assets.Count >= 64) { warnings.Add("Too many embedded files; the rest were ignored."); break; }
                var name = SafeName(rawName);
                if (name is null) { warnings.Add($"Embedded file '{rawName}' has an unsafe name and was ignored."); continue; }
                // A null or non-string node is read as empty or throws InvalidOperationException.
                // Only FormatException is caught as a warning.
                try { assets[name] = Convert.FromBase64String(node?.GetValue<string>() ?? ""); }
                catch (FormatException) { warnings.Add($"Embedded file '{rawName}' is not valid base64 and was ignored."); }
            }
        }

        return new ThemeImportResult(theme, warnings, assets);
    }

    /// <summary>
    /// The name itself when it is a plain file name: not blank, at most 128 characters, no path
    /// separators, no "..", no ':' and no characters invalid in a file name. Null otherwise.
    /// </summary>
    public static string? SafeName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name) || name.Length > 128) return null;
        // ".." is refused anywhere in the name, so "a..png" is rejected as well as path traversal.
        if (name.Contains('/') || name.Contains('\\') || name.Contains("..") || name.Contains(':'))
            return null;
        if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) return null;
        return name;
    }

    // ---------------------------------------------------------------- sanitise

    private static string Cap(string? s, int max = 512) => s is null ? "" : s.Length <= max ? s : s[..max];

    private static void Sanitize(CourseTheme t, List<string> warnings)
    {
        // A blank name is replaced before capping, so the name is never empty.
        t.Name = Cap(string.IsNullOrWhiteSpace(t.Name) ? "Imported theme" : t.Name, 120)!;
        t.Author = t.Author is null ? null : Cap(t.Author, 120);

        void CapList<T>(List<T> l, int max, string what)
        {
            if (l.Count <= max) return;
            l.RemoveRange(max, l.Count - max);
            warnings.Add($"Too many {what}; extra entries were dropped.");
        }

        // A colour is kept only as a literal, a theme colour reference or a gradient.
        string? SanitizeColor(string? c, string where)
        {
            if (c is null) return null;
            // Rgba, references and gradients all pass. The 256 cap can cut a long gradient in the
            // middle.
            if (Rgba.TryParse(c, out _) || ThemeColorRef.IsRef(c) || GradientPaint.IsGradient(c))
                return Cap(c, 256);
            warnings.Add($"Invalid color '{Cap(c, 40)}' in {where} was dropped.");
            return null;
        }

        // Lists are capped so one file cannot grow a theme without bound.
        CapList(t.Variants, 16, "variants");
        CapList(t.TextStyles.Styles, 100, "text styles");
        CapList(t.Formats.ShapeStyles, 200, "shape styles");
        CapList(t.Formats.FillStyles, 3, "fill styles");
        CapList(t.Formats.LineStyles, 3, "line styles");
        CapList(t.Formats.EffectStyles, 3, "effect styles");
        CapList(t.Formats.BackgroundStyles, 3, "background styles");
        if (t.Tokens.Space.Length > 32) { t.Tokens.Space = t.Tokens.Space[..32]; warnings.Add("Space scale truncated."); }
        // Extra elevation entries are dropped without a warning, unlike the space scale.
        if (t.Tokens.Elevation.Length > 8) t.Tokens.Elevation = t.Tokens.Elevation[..8];
        // An elevation shadow is pasted as CSS; nothing in a .cftheme gets to break out of it.
        t.Tokens.Elevation = t.Tokens.Elevation.Select(e => SafeCss(e) ? e : "none").ToArray();

        // Font names and lists are capped in length and count.
        foreach (var fs in new[] { t.Fonts.Major, t.Fonts.Minor })
        {
            fs.Latin = Cap(fs.Latin, 100)!;
            fs.EastAsian = fs.EastAsian is null ? null : Cap(fs.EastAsian, 100);
            fs.Complex = fs.Complex is null ? null : Cap(fs.Complex, 100);
            if (fs.Scripts.Count > 64)
                fs.Scripts = fs.Scripts.Take(64).ToDictionary(k => k.Key, k => k.Value);
            CapList(fs.Fallbacks, 8, "fallback fonts");
        }

        foreach (var s in t.TextStyles.Styles)
        {
            s.Id = Cap(s.Id, 60)!;
            s.Name = Cap(s.Name, 80)!;
            // Ids are capped first so the warning text stays bounded.
            s.Color = SanitizeColor(s.Color, "text style " + s.Id);
            s.Font = s.Font is null ? null : Cap(s.Font, 100);
        }
        // Colour overrides that are not a valid colour are dropped.
        foreach (var k in t.Chrome.Overrides.Keys.ToList())
        {
            var c = SanitizeColor(t.Chrome.Overrides[k], "chrome " + k);
            if (c is null) t.Chrome.Overrides.Remove(k); else t.Chrome.Overrides[k] = c;
        }
        foreach (var k in t.Chrome.DarkOverrides.Keys.ToList())
        {
            var c = SanitizeColor(t.Chrome.DarkOverrides[k], "chrome " + k);
            if (c is null) t.Chrome.DarkOverrides.Remove(k); else t.Chrome.DarkOverrides[k] = c;
        }
        foreach (var k in t.Colors.SemanticOverrides.Keys.ToList())
        {
            var c = SanitizeColor(t.Colors.SemanticOverrides[k], "semantic " + k);
            if (c is null) t.Colors.SemanticOverrides.Remove(k); else t.Colors.SemanticOverrides[k] = c;
        }

        // A palette slot that is not a literal colour is reset to its default.
        foreach (var n in ThemeRoles.PaletteSlots)
        {
            var v = t.Colors.GetSlot(n);
            if (v is not null && !Rgba.TryParse(v, out _))
            {
                warnings.Add($"Invalid palette color {n}; reset to default.");
                // followedhyperlink goes back to null, an unset slot. Every other slot takes the
                // value from a fresh ColorScheme. References are not accepted in palette slots.
                t.Colors.SetSlot(n, n == "followedhyperlink" ? null : new ColorScheme().GetSlot(n));
            }
        }
        foreach (var v in t.Variants)
            foreach (var n in ThemeRoles.PaletteSlots)
            {
                var c = v.Colors.GetSlot(n);
                // Variant slots are reset without a warning.
                if (c is not null && !Rgba.TryParse(c, out _))
                    v.Colors.SetSlot(n, n == "followedhyperlink" ? null : new ColorScheme().GetSlot(n));
            }

        // An embedded font asset id must be a safe file name.
        foreach (var fs in new[] { t.Fonts.Major, t.Fonts.Minor })
        {
            var id = fs.EmbedAssetId;
            if (id is not null && SafeName(id) is null)
            {
                fs.EmbedAssetId = null;
                warnings.Add("Unsafe font asset id was dropped.");
            }
        }
    }

    private static bool SafeCss(string v) =>
        v.Length <= 200 && v.IndexOfAny(new[] { '{', '}', ';', '<', '>', '@', '\\' }) < 0;
}

public sealed class ThemeFormatException : Exception
{
    public ThemeFormatException(string message, Exception? inner = null) : base(message, inner) { }
}
