/*
 * Edits a course theme through a separate draft copy, so the original is untouched until a save
 * command runs. Build fills grouped collections of editor rows whose getter and setter closures
 * read and write the draft. A setter returns null on success or an error message, and every
 * accepted edit ends in Touch. Touch rebuilds the resolver, revalidates, refreshes derived rows
 * and raises DraftChanged. The constructor and Reset both re-clone the draft, create a resolver,
 * then run Build and Revalidate in that order. Commit and CommitAsNew hand the draft to the
 * document as a single theme command.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;
using NortaRo.Core.Validation;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;

namespace NortaRo.App.ViewModels.Design;

/// <summary>
/// Editor for a course theme. Edits a clone of the original theme; Save
/// commits one undoable command, Save as adds a copy.
///
/// Derived semantic roles show the color the resolver computes right now.
/// </summary>
public sealed class ThemeEditorViewModel : ObservableObject
{
    /// <summary>
    /// Replaced rather than mutated on every Touch and Reset; closures read this field at call
    /// time, so they always use the resolver for the current draft.
    /// </summary>
    private ThemeResolver _resolver;

    public Project Project { get; }
    public CourseTheme Original { get; }
    /// <summary>
    /// Replaced only by the constructor and Reset. Some rows capture sub-objects of the draft
    /// directly, so Build must run again after each replacement.
    /// </summary>
    public CourseTheme Draft { get; private set; }

    public ObservableCollection<EditorRow> Palette { get; } = [];
    public ObservableCollection<EditorRow> Semantic { get; } = [];
    public ObservableCollection<EditorRow> Fonts { get; } = [];
    public ObservableCollection<EditorRow> Effects { get; } = [];
    public ObservableCollection<TextStyleRow> TextStyles { get; } = [];
    public ObservableCollection<EditorRow> Chrome { get; } = [];
    public ObservableCollection<EditorRow> Quiz { get; } = [];
    public ObservableCollection<EditorRow> Tokens { get; } = [];
    public ObservableCollection<string> Warnings { get; } = [];

    /// <summary>
    /// Does not call Touch, so a name change does not rebuild the resolver, warnings or
    /// DraftChanged. IsValid reads Draft.Name directly.
    /// </summary>
    public string Name { get => Draft.Name; set { if (Draft.Name != value) { Draft.Name = value; OnPropertyChanged(); } } }

    public event EventHandler? DraftChanged;
    public ThemeResolver Resolver => _resolver;

    public ThemeEditorViewModel(Project project, CourseTheme theme)
    {
        Project = project;
        Original = theme;
        // Edits go to this copy, so Original stays unchanged until a save command runs.
        Draft = theme.Clone(keepIds: false);
        if (theme.LegacyBound)
        {
            // Fold in any still-unmigrated legacy colors before editing, so what
            // you see matches what learners will see.
            ProjectThemes.SyncLegacy(project);
        }
        // The flag is checked again after SyncLegacy has run. The draft is then rebuilt from the
        // refreshed theme, and the project's legacy values are copied into it.
        if (theme.LegacyBound)
        {
            // The legacy slots may have just changed this builtin; re-clone from
            // the refreshed theme so Original and Draft agree.
            Draft = theme.Clone(keepIds: false);
            LegacyThemeAdapter.CopyInto(project.Theme, Draft);
        }

        // Must come after the final Draft is chosen, because Build's getters, info texts and
        // swatches resolve through it.
        _resolver = new ThemeResolver(Draft);
        Build();
        Revalidate();
    }

    /// <summary>
    /// Resolves a literal or a reference to a CSS color and turns it into an opaque or translucent
    /// brush. Returns null when either the resolution or the parse fails, so the row shows no
    /// swatch.
    /// </summary>
    private System.Windows.Media.Brush? Swatch(string? v)
    {
        var css = _resolver.ResolveColor(v);
        if (css is null || !Rgba.TryParse(css, out var c)) return null;
        return new SolidColorBrush(Color.FromArgb(c.A, c.R, c.G, c.B));
    }

    /// <summary>
    /// Accepts a literal that Rgba parses or a theme reference. Both callers here handle blank
    /// input before calling, so the allowEmpty branch is not reached from them.
    /// </summary>
    private static string? ColorError(string? text, bool allowEmpty = false)
    {
        if (string.IsNullOrWhiteSpace(text)) return allowEmpty ? null : "Enter a color";
        if (!Rgba.TryParse(text, out _) && !ThemeColorRef.IsRef(text))
            return "Enter #RRGGBB, #RRGGBBAA or a reference like @accent1/lighter40";
        return null;
    }

    private void Touch()
    {
        // The resolver is rebuilt first because the semantic getters and the info texts refreshed
        // below fall back to it. Only palette, semantic, chrome and quiz rows are refreshed.
        _resolver = new ThemeResolver(Draft);
        Revalidate();
        foreach (var row in Palette.Concat(Semantic).Concat(Chrome).Concat(Quiz)) row.RefreshDerived();
        DraftChanged?.Invoke(this, EventArgs.Empty);
    }

    /// Short advice about a foreground/background pair, shown under the row.
    private string Contrast(string fg, string bg, double min)
    {
        // Returns an empty string when either role cannot be resolved, so the row shows only its
        // prefix.
        if (_resolver.Role(fg) is not { } a || _resolver.Role(bg) is not { } b) return "";
        double ratio = ThemeColorMath.Contrast(a, b);
        // For example, a ratio of 3.24 with min 4.5 gives "hard to read (3.2:1, needs 4.5:1)".
        return ratio >= min ? $"easy to read ({ratio:0.0}:1)" : $"hard to read ({ratio:0.0}:1, needs {min:0.#}:1)";
    }

    private void Build()
    {
        // Build also runs from Reset, so stale rows bound to the old draft are cleared first.
        Palette.Clear(); Semantic.Clear(); Fonts.Clear(); Effects.Clear();
        TextStyles.Clear(); Chrome.Clear(); Quiz.Clear(); Tokens.Clear();

        // followedhyperlink may be empty (the hyperlink color, darkened) and
        // its hint says so.
        foreach (var slot in ThemeRoles.PaletteSlots)
            Palette.Add(new EditorRow(
                Title(slot),
                get: () => slot == "followedhyperlink" ? Draft.Colors.FollowedHyperlink ?? "" : Draft.Colors.GetSlot(slot),
                set: v =>
                {
                    // Only followedhyperlink may be cleared, which stores null. Other slots accept
                    // only a literal that Rgba parses, not a reference, and the trimmed text is
                    // stored.
                    if (slot == "followedhyperlink" && string.IsNullOrWhiteSpace(v)) { Draft.Colors.FollowedHyperlink = null; Touch(); return null; }
                    if (!Rgba.TryParse(v, out _)) return "Enter #RRGGBB";
                    Draft.Colors.SetSlot(slot, v!.Trim()); Touch(); return null;
                },
                hint: slot == "followedhyperlink" ? "Empty = the hyperlink color, darkened" : null,
                info: () => slot switch
                {
                    "dark1" => "On the background: " + Contrast("dark1", "light1", 4.5),
                    "hyperlink" => "On the background: " + Contrast("hyperlink", "background", 4.5),
                    _ => null,
                },
                swatch: v => Swatch(v)));

        // Semantic roles, minus the onaccent ones; a base role paired with an
        // On role shows their contrast. A blank cell derives from the palette.
        foreach (var role in ThemeRoles.Semantic.Where(r => !r.StartsWith("onaccent")))
        {
            (string? On, string Base) onPair = ThemeRoles.OnPairs.FirstOrDefault(p => p.Item2 == role);

            // The getter shows the override when there is one, otherwise the currently resolved
            // hex. The cell is therefore blank only when the resolver cannot produce the role.
            // With no OnPairs match, onPair.On is null and only "text" shows a contrast.
            Semantic.Add(new EditorRow(
                Title(role),
                get: () => Draft.Colors.SemanticOverrides.GetValueOrDefault(role) ?? _resolver.Role(role)?.ToHex() ?? "",
                set: v =>
                {
                    // Removing the override lets the resolver derive the role again on the next
                    // Touch.
                    if (string.IsNullOrWhiteSpace(v)) { Draft.Colors.SemanticOverrides.Remove(role); Touch(); return null; }
                    if (ColorError(v) is { } e) return e;
                    Draft.Colors.SemanticOverrides[role] = v!.Trim(); Touch(); return null;
                },
                hint: "Derived from the palette; type a color or reference to override, clear to derive again",
                info: () => onPair.On is null
                    ? role == "text" ? "on background: " + Contrast("text", "background", 4.5) : null
                    : $"on {onPair.On}: " + Contrast(role, onPair.On!, 4.5),
                swatch: v => Swatch(v)));
        }

        // Fonts.
        Faces("Heading", Draft.Fonts.Major);
        Faces("Body", Draft.Fonts.Minor);
        // The range check is inclusive: 8 and 40 are accepted and 7.9 is rejected.
        Fonts.Add(new EditorRow("Base size", () => Draft.Fonts.BaseSize.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture), v =>
            Dbl(v, 8, 40, d => Draft.Fonts.BaseSize = d), "px at scale step 0"));
        Fonts.Add(new EditorRow("Scale ratio", () => Draft.Fonts.Ratio.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture), v =>
            Dbl(v, 1.05, 2.0, d => Draft.Fonts.Ratio = d), "Size multiplier between steps"));

        // Effects: three levels.
        for (int i = 0; i < 3; i++)
        {
            // Copied so each closure captures its own level; the loop variable is shared across
            // iterations. The loop assumes at least three entries in LevelNames and in the line,
            // effect and fill style lists.
            int lvl = i;
            // Upper-cases the first letter of the level name and appends " shapes".
            var name = $"{char.ToUpperInvariant(FormatScheme.LevelNames[lvl][0])}{FormatScheme.LevelNames[lvl][1..]} shapes";
            Effects.Add(new EditorRow(name + ": outline width",
                () => Draft.Formats.LineStyles[lvl].Width.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture),
                v => Dbl(v, 0, 20, d => Draft.Formats.LineStyles[lvl].Width = d), "In pixels; 0 = no outline"));
            Effects.Add(new EditorRow(name + ": shadow softness",
                () => Draft.Formats.EffectStyles[lvl].ShadowBlur.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture),
                v => Dbl(v, 0, 100, d => Draft.Formats.EffectStyles[lvl].ShadowBlur = d), "Shadow blur in pixels; 0 = no shadow"));
            Effects.Add(new EditorRow(name + ": corner rounding",
                () => Draft.Formats.EffectStyles[lvl].CornerRadius.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture),
                v => Dbl(v, 0, 200, d => Draft.Formats.EffectStyles[lvl].CornerRadius = d),
                "Corner radius in pixels; 0 = square corners"));
            // Free text with no validation; it is stored trimmed, and an empty value is kept as
            // empty.
            Effects.Add(new EditorRow(name + ": fill tint (advanced)",
                () => Draft.Formats.FillStyles[lvl].Transform,
                v => { Draft.Formats.FillStyles[lvl].Transform = v.Trim(); Touch(); return null; },
                "Color change applied to the fill, e.g. lighter80 (empty = the plain color)"));
        }

        // Text styles.
        foreach (var s in Draft.TextStyles.Styles)
            TextStyles.Add(new TextStyleRow(s, Touch));

        // Keys get a "chrome-" or "quiz-" prefix, which is also the key in Draft.Chrome.Overrides.
        foreach (var k in ChromePalette.ChromeKeys) Chrome.Add(PaletteRow("chrome-" + k));
        foreach (var k in ChromePalette.QuizKeys) Quiz.Add(PaletteRow("quiz-" + k));

        // One row per space entry that exists when Build runs. Its index becomes the $space token
        // number.
        for (int i = 0; i < Draft.Tokens.Space.Length; i++)
        {
            int idx = i;
            Tokens.Add(new EditorRow($"Space {idx}", () => Draft.Tokens.Space[idx].ToString("0.##", System.Globalization.CultureInfo.InvariantCulture),
                v => Dbl(v, 0, 400, d => Draft.Tokens.Space[idx] = d), $"px; used as $space.{idx}"));
        }
        // Rows are created for the radius keys present at Build time; new keys are never added
        // from here.
        foreach (var n in Draft.Tokens.Radius.Keys.ToList())
            Tokens.Add(new EditorRow($"Radius {n}", () => Draft.Tokens.Radius[n].ToString("0.##", System.Globalization.CultureInfo.InvariantCulture),
                v => Dbl(v, 0, 10000, d => Draft.Tokens.Radius[n] = d), $"px; used as $radius.{n}"));
        // The three breakpoints are fixed. A missing entry reads as 1.0, and a valid edit adds it.
        foreach (var b in new[] { "desktop", "tablet", "mobile" })
            Tokens.Add(new EditorRow($"Type scale {b}", () => Draft.Tokens.ScaleByBreakpoint.GetValueOrDefault(b, 1.0).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture),
                v => Dbl(v, 0.5, 2.0, d => Draft.Tokens.ScaleByBreakpoint[b] = d), "Multiplier for all text at this breakpoint"));
        Tokens.Add(new EditorRow("Content max width", () => Draft.Tokens.ContentMaxWidth.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture),
            v => Dbl(v, 320, 4000, d => Draft.Tokens.ContentMaxWidth = d)));
        Tokens.Add(new EditorRow("Default gap", () => Draft.Tokens.GapDefault.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture),
            v => Dbl(v, 0, 200, d => Draft.Tokens.GapDefault = d)));
    }

    /// <summary>
    /// The FontSet is captured directly rather than through Draft, so these rows stay bound to that
    /// instance until Build runs again.
    /// </summary>
    private void Faces(string prefix, FontSet set)
    {
        Fonts.Add(new EditorRow(prefix + " font", () => set.Latin,
            v =>
            {
                if (string.IsNullOrWhiteSpace(v)) return "Enter a font family";
                set.Latin = v.Trim(); Touch(); return null;
            },
            prefix == "Heading" ? "Font for titles and headings" : "Font for body text, buttons and captions"));
        Fonts.Add(new EditorRow(prefix + " East Asian", () => set.EastAsian,
            v => { set.EastAsian = string.IsNullOrWhiteSpace(v) ? null : v.Trim(); Touch(); return null; }));
        Fonts.Add(new EditorRow(prefix + " complex script", () => set.Complex,
            v => { set.Complex = string.IsNullOrWhiteSpace(v) ? null : v.Trim(); Touch(); return null; }));
        Fonts.Add(new EditorRow(prefix + " per language",
            () => string.Join("; ", set.Scripts.Select(k => k.Key + "=" + k.Value)),
            v =>
            {
                var scripts = new Dictionary<string, string>();
                // For example, "ja=Yu Gothic; ar=Segoe UI" gives {ja: Yu Gothic, ar: Segoe UI}.
                // Only the first '=' splits, keys are lower-cased and a repeated key keeps its
                // last value. Empty input yields an empty map.
                foreach (var part in v.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    var kv = part.Split('=', 2, StringSplitOptions.TrimEntries);
                    // One bad part rejects the whole input, leaving set.Scripts as it was. Keys
                    // must be 1 to 8 characters and values non-empty.
                    if (kv.Length != 2 || kv[0].Length is 0 or > 8 || kv[1].Length == 0)
                        return "Use ja=Yu Gothic; ar=Segoe UI";
                    scripts[kv[0].ToLowerInvariant()] = kv[1];
                }
                set.Scripts = scripts; Touch(); return null;
            },
            "Language subtag = face, separated by semicolons"));
        Fonts.Add(new EditorRow(prefix + " fallback", () => string.Join(", ", set.Fallbacks),
            v =>
            {
                // Blank parts are dropped, so empty input gives an empty fallback list.
                set.Fallbacks = v.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
                Touch(); return null;
            },
            "Generic stack, e.g. sans-serif"));
        Fonts.Add(new EditorRow(prefix + " weight", () => set.Weight.ToString(System.Globalization.CultureInfo.InvariantCulture),
            v => Int(v, 100, 900, n => set.Weight = n)));
    }

    /// <summary>
    /// The title is the full key with dashes turned into spaces. Clearing the cell removes the
    /// override, and the swatch then shows the default color.
    /// </summary>
    private EditorRow PaletteRow(string fullKey) => new(
        fullKey.Replace('-', ' '),
        get: () => Draft.Chrome.Overrides.GetValueOrDefault(fullKey) ?? "",
        set: v =>
        {
            if (string.IsNullOrWhiteSpace(v)) { Draft.Chrome.Overrides.Remove(fullKey); Touch(); return null; }
            if (ColorError(v) is { } e) return e;
            Draft.Chrome.Overrides[fullKey] = v!.Trim(); Touch(); return null;
        },
        hint: "Empty = the default (" + (ChromePalette.Defaults.GetValueOrDefault(fullKey) ?? "derived") + "), which follows light, dark and high contrast",
        info: () => _resolver.Chrome().TryGetValue(fullKey, out var w) ? "now " + w : null,
        swatch: v => Swatch(string.IsNullOrWhiteSpace(v) ? ChromePalette.Defaults.GetValueOrDefault(fullKey) : v));

    /// <summary>
    /// Parses with the invariant culture and no thousands separators, so "2,5" fails and "2.5"
    /// passes. Bounds are inclusive, and the value is applied and Touch runs only on success.
    /// </summary>
    private string? Dbl(string? text, double min, double max, Action<double> set)
    {
        if (!double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d))
            return "Enter a number";
        if (d < min || d > max) return $"Between {min:0.##} and {max:0.##}";
        set(d); Touch(); return null;
    }

    /// <summary>
    /// "450" is accepted for weight; "450.5" fails to parse and returns the whole-number message.
    /// </summary>
    private string? Int(string? text, int min, int max, Action<int> set)
    {
        if (!int.TryParse(text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var n))
            return "Enter a whole number";
        if (n < min || n > max) return $"Between {min} and {max}";
        set(n); Touch(); return null;
    }

    /// <summary>
    /// The fixed names are matched first, then the "accent" and "on" prefixes. For example,
    /// "accent3" becomes "Accent 3", "onsurface" becomes "On surface" and "background" becomes
    /// "Background".
    /// </summary>
    private static string Title(string role) => role switch
    {
        "dark1" => "Text - Dark 1",
        "light1" => "Background - Light 1",
        "dark2" => "Text 2 - Dark 2",
        "light2" => "Background 2 - Light 2",
        "hyperlink" => "Hyperlink",
        "followedhyperlink" => "Followed hyperlink",
        "surfacealt" => "Surface (alt)",
        _ when role.StartsWith("accent") => "Accent " + role[6..],
        _ when role.StartsWith("on") && role.Length > 2 => "On " + role[2..],
        _ => $"{char.ToUpperInvariant(role[0])}{role[1..]}",
    };

    private void Revalidate()
    {
        // Warnings are rebuilt from scratch on every revalidation rather than merged.
        Warnings.Clear();
        foreach (var i in ThemeValidator.CheckTheme(Draft))
            Warnings.Add(i.Message);
        // Probably fine, but a learner without it sees a fallback: say so.
        foreach (var (role, set) in new[] { ("heading", Draft.Fonts.Major), ("body", Draft.Fonts.Minor) })
            if (set.EmbedAssetId is null && !SafeFonts.Contains(set.Latin))
                Warnings.Add($"The {role} font '{set.Latin}' is not embedded; learners without it see a fallback.");
        // Clearing and refilling Warnings does not notify HasWarnings by itself.
        OnPropertyChanged(nameof(HasWarnings));
    }

    // Web-safe faces a learner is expected to have; anything else is flagged.
    private static readonly HashSet<string> SafeFonts = new(StringComparer.OrdinalIgnoreCase)
        { "Segoe UI", "Segoe UI Semibold", "Arial", "Helvetica", "Georgia", "Times New Roman",
          "Verdana", "Trebuchet MS", "Tahoma", "Calibri", "Cambria", "Consolas", "Courier New", "system-ui" };

    public bool HasWarnings => Warnings.Count > 0;

    /// <summary>
    /// Computed on each read and never notified. A row counts as bad when its Error is non-null,
    /// and text-style fields are included through Rows.
    /// </summary>
    public bool IsValid => !Rows().Any(r => r.Error is not null) && !string.IsNullOrWhiteSpace(Draft.Name);

    private IEnumerable<EditorRow> Rows()
        => Palette.Concat(Semantic).Concat(Fonts).Concat(Effects).Concat(Chrome).Concat(Quiz).Concat(Tokens)
           .Concat(TextStyles.SelectMany(t => t.Fields));

    /// Discard edits: a fresh draft of the original.
    public void Reset()
    {
        // Unlike the constructor, this does not run SyncLegacy; it copies the project's current
        // legacy values instead. Build must run because some rows captured objects of the old
        // draft.
        Draft = Original.Clone(keepIds: false);
        if (Original.LegacyBound) LegacyThemeAdapter.CopyInto(Project.Theme, Draft);
        _resolver = new ThemeResolver(Draft);
        Build();
        Revalidate();
        // Name reads from Draft, which has just been replaced.
        OnPropertyChanged(nameof(Name));
        DraftChanged?.Invoke(this, EventArgs.Empty);
    }

    /// Save into the existing theme, one step, one Ctrl+Z.
    public bool Commit(DocumentViewModel doc)
    {
        // Returns false with nothing changed when any row has an error or the name is blank.
        if (!IsValid) return false;
        // Cleared on the draft before the command is built, so the saved theme no longer carries
        // the flag.
        Draft.LegacyBound = false; // an explicit theme stops tracking the legacy mirror
        doc.ExecuteTheme(DesignCommands.ApplyThemeBody(Project, Original, Draft));
        return true;
    }

    /// Save as: a new, owned, unlocked theme.
    public CourseTheme? CommitAsNew(DocumentViewModel doc, string name)
    {
        // Returns null and adds nothing when the draft is invalid or the new name is blank.
        if (!IsValid || string.IsNullOrWhiteSpace(name)) return null;
        // A separate clone, so further edits to Draft do not reach the added theme.
        var theme = Draft.Clone(keepIds: true);
        theme.Name = name.Trim();
        theme.BuiltIn = false;
        theme.LegacyBound = false; // owns its own values from now on
        doc.ExecuteTheme(ThemeCommands.AddTheme(Project, theme));
        return theme;
    }

}
