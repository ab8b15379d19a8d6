using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;

namespace NortaRo.Core.Commands;

/// <summary>
/// Composite theme/design edits. Each edit is one undo step: library themes are
/// updated, masters are re-bound or derived, and the legacy flat project theme
/// is kept in sync with the primary theme.
/// </summary>
public static class DesignCommands
{
    /// <summary>The builtin theme plus every theme a master is bound to, deduplicated:
    /// all theme edits reach every master's colors, not just the primary theme's.</summary>
    public static IReadOnlyList<CourseTheme> TargetThemes(Project p)
    {
        ProjectThemes.EnsureLibrary(p);
        // Index 0 is the primary theme and is always the first target. OnTargets relies on this to
        // pick the one theme that is synced into the legacy flat theme.
        var targets = new List<CourseTheme> { p.ThemeLibrary.Themes[0] };
        foreach (var mm in p.Masters)
        {
            var t = p.ThemeLibrary.Find(mm.ThemeId);
            // Masters bound to an unknown id, or sharing one theme, add nothing. A theme used by
            // five masters is edited once.
            if (t is not null && !targets.Contains(t)) targets.Add(t);
        }
        return targets;
    }

    /// <summary>Mirrors the source theme's resolved colors, fonts and name into the
    /// legacy flat project theme.</summary>
    private static IModelCommand LegacySync(Project p, CourseTheme source)
    {
        // Colors are resolved from the source theme and written into the flat theme.
        var tr = new ThemeResolver(source, NortaRo.Core.Theming.ThemeScheme.Light);
        var tc = p.Theme.Colors;
        var cmds = new List<IModelCommand>();
        // A role the resolver cannot resolve is written as black, so every flat colour property
        // always gets a value.
        string C(string role) => tr.ResolveColor("@" + role) ?? "#000000";
        void Set(object target, string prop, string value) => cmds.Add(SetPropertyCommand.Create(target, prop, value, "Sync theme"));
        Set(tc, nameof(ThemeColors.Background), C("background"));
        Set(tc, nameof(ThemeColors.Text), C("text"));
        Set(tc, nameof(ThemeColors.Accent1), C("accent1"));
        Set(tc, nameof(ThemeColors.Accent2), C("accent2"));
        Set(tc, nameof(ThemeColors.Accent3), C("accent3"));
        Set(tc, nameof(ThemeColors.Accent4), C("accent4"));
        Set(tc, nameof(ThemeColors.Accent5), C("accent5"));
        Set(tc, nameof(ThemeColors.Accent6), C("accent6"));
        Set(tc, nameof(ThemeColors.Hyperlink), C("hyperlink"));
        // Fonts.
        Set(p.Theme, nameof(CourseTheme.HeadingFont), source.Fonts.Major.Latin);
        Set(p.Theme, nameof(CourseTheme.BodyFont), source.Fonts.Minor.Latin);
        Set(p.Theme, nameof(CourseTheme.Name), source.Name);
        return new CompositeCommand("Sync theme", cmds);
    }

    /// <summary>Edits must target a library theme — auto-copies an external one first.
    /// Returns the in-library theme and an optional add command folded into the
    /// caller's undo step.</summary>
    public static (CourseTheme theme, IModelCommand? add) EnsureInLibrary(Project p, CourseTheme theme)
    {
        ProjectThemes.EnsureLibrary(p);
        var inLib = p.ThemeLibrary.Find(theme.Id);
        if (inLib is not null) return (inLib, null);
        // Non-builtin themes keep their ids in the copy, while builtin themes get a copy with new
        // ids. The add command is returned unexecuted so it lands in the caller's undo step.
        var copy = theme.Clone(!theme.BuiltIn);
        copy.LegacyBound = false;  // library members are always explicit
        return (copy, ThemeCommands.AddTheme(p, copy));
    }

    /// <summary>"Apply everywhere": the theme becomes the primary library theme and
    /// every master switches to it. The old primary is kept unless it is a bound
    /// theme no master uses any longer (then it is removed quietly).</summary>
    public static IModelCommand ApplyThemeToAll(Project p, CourseTheme theme)
    {
        var (t, add) = EnsureInLibrary(p, theme);
        var cmds = new List<IModelCommand>();
        if (add is not null) cmds.Add(add);
        // The old primary is read before any part executes. This is the theme that may be removed
        // once no master uses it.
        var old = p.ThemeLibrary.Themes[0];
        // Moves the applied theme to index 0, which every other method treats as the primary
        // theme. The undo delegate is empty because Sequence.Undo restores the whole list.
        cmds.Add(new DelegateCommand("Make primary", () => { p.ThemeLibrary.Themes.Remove(t); p.ThemeLibrary.Themes.Insert(0, t); }, () => { }));
        cmds.Add(ThemeCommands.ApplyTheme(p, t.Id, p.Masters, "Apply Theme"));
        cmds.Add(LegacySync(p, t));
        return new ThemeStep(new Sequence($"Apply Theme '{t.Name}'", cmds, p, t, old));
    }

    /// <summary>Selected slides only: derive copies of each affected source master
    /// bound to the theme and move those slides onto the copy. Unselected
    /// slides/masters keep their theme — true per-slide themes.</summary>
    public static IModelCommand ApplyThemeToSlides(Project p, IReadOnlyList<Slide> slides, CourseTheme theme)
    {
        var (t, add) = EnsureInLibrary(p, theme);
        var cmds = new List<IModelCommand>();
        if (add is not null) cmds.Add(add);
        // One derived master per source master, reused for all its slides; an
        // existing derivative with the same theme and name is reused too.
        var derived = new Dictionary<SlideMaster, (SlideMaster copy, bool isNew)>();
        // Slides whose layout id no longer resolves fall back to the first content master. If
        // there is no content master, such slides are skipped.
        var contentFallback = p.Masters.FirstOrDefault(m => m.Kind == MasterKind.Content);
        foreach (var s in slides)
        {
            var from = p.FindLayout(s.LayoutId);
            var src = from is null ? contentFallback : p.FindMasterOf(from);
            if (src is null) continue;
            if (!derived.TryGetValue(src, out var d))
            {
                // Matched by theme id plus the composed name. A source master "Title" with theme
                // "Ocean" reuses an existing "Title - Ocean" master instead of inserting a second
                // copy.
                var existing = p.Masters.FirstOrDefault(m => m.ThemeId == t.Id && m.Name == src.Name + " - " + t.Name);
                var copy = existing ?? ModelCloner.Clone(src, true);
                if (existing is null)
                {
                    copy.Name = src.Name + " - " + t.Name;
                    copy.ThemeId = t.Id;
                    copy.Preserve = false;
                    cmds.Add(ThemeCommands.InsertMaster(p, copy));
                }
                // isNew records whether the copy was inserted by this command or reused from an
                // existing master.
                d = (copy, existing is null);
                derived[src] = d;
            }
            // The slide keeps the same layout position in the copy. Without a resolvable layout,
            // the source master's blank layout index is used instead.
            var position = from is null ? src.Layouts.ToList().FindIndex(l => l.Role == LayoutRole.Blank) : src.Layouts.IndexOf(from);
            // An index of -1, or one past the copy's layout count, falls back to the copy's first
            // layout. A copy with no layouts leaves the slide unchanged.
            var target = position >= 0 && position < d.copy.Layouts.Count ? d.copy.Layouts[position] : d.copy.Layouts.FirstOrDefault();
            if (target is not null) cmds.Add(new LayoutCommand(p, s, target, LayoutCommand.Mode.Apply));
        }
        return new ThemeStep(new CompositeCommand($"Apply Theme '{t.Name}' to Selected Slides", cmds));
    }

    /// <summary>Adds the theme as an extra content master. Built on the library theme —
    /// the new master references a theme in p.ThemeLibrary.</summary>
    public static (IModelCommand command, SlideMaster master) AddThemeAsMaster(Project p, CourseTheme theme)
    {
        var (t, add) = EnsureInLibrary(p, theme);
        var master = MasterFactory.CreateContentMaster(t.Name, t.Id);
        var cmds = new List<IModelCommand>();
        if (add is not null) cmds.Add(add);
        cmds.Add(ThemeCommands.InsertMaster(p, master));
        return (new ThemeStep(new CompositeCommand($"Add Master '{t.Name}'", cmds)), master);
    }

    /// <summary>Applies a property edit to the body of each targeted library theme;
    /// the primary theme is also synced into the legacy flat theme.</summary>
    private static IModelCommand OnTargets(Project p, string description, Action<CourseTheme> edit)
    {
        var cmds = new List<IModelCommand>();
        var targets = TargetThemes(p);
        foreach (var t in targets)
        {
            // The edit works on a clone, so the live theme only changes when the replace command
            // executes. The replace command also allows the change to be undone.
            var edited = t.Clone(false);
            edit(edited);
            edited.LegacyBound = false;
            cmds.Add(ThemeCommands.ReplaceThemeBody(t, edited, description));
            // A reference comparison: only the primary theme feeds the legacy flat theme. The sync
            // uses the edited body, not the current one.
            if (t == targets[0]) cmds.Add(LegacySync(p, edited));  // theme1 part (legacy flat)
        }
        return new ThemeStep(new CompositeCommand(description, cmds));
    }

    /// <summary>Wholesale theme hand-off: commits the edited clone's colors, fonts,
    /// effects and variants as a body swap of the target theme.</summary>
    public static IModelCommand ApplyThemeBody(Project p, CourseTheme target, CourseTheme edited)
    {
        ProjectThemes.EnsureLibrary(p);
        var cmds = new List<IModelCommand> { ThemeCommands.ReplaceThemeBody(target, edited, $"Edit Theme '{edited.Name}'") };
        // Only edits to the primary theme, at library index 0, are mirrored into the legacy flat
        // theme.
        if (target == p.ThemeLibrary.Themes[0]) cmds.Add(LegacySync(p, edited));
        return new ThemeStep(new CompositeCommand($"Edit Theme '{edited.Name}'", cmds));
    }

    public static IModelCommand ApplyColors(Project p, ColorScheme colors, ColorMap map, string name) =>
        OnTargets(p, $"Colors '{name}'", e => { e.Colors = colors.Clone(); e.Map = map.Clone(); });

    public static IModelCommand ApplyFonts(Project p, FontScheme fonts, string name) =>
        OnTargets(p, $"Fonts '{name}'", e => e.Fonts = fonts.Clone());

    public static IModelCommand ApplyEffects(Project p, FormatScheme formats, string name) =>
        OnTargets(p, $"Effects '{name}'", e => e.Formats = formats.Clone());

    /// <summary>Apply a variant: keeps the theme's current colors as a "previous"
    /// variant if there is none yet, then swaps the live scheme for the variant's.</summary>
    public static IModelCommand ApplyVariant(Project p, ColorSchemeVariant variant) =>
        OnTargets(p, $"Variant '{variant.Name}'", e =>
        {
            // After a second variant is applied, "previous" still holds the colours from before
            // the first variant. It is not updated again.
            if (!e.Variants.Any(v => v.Id == "previous")) // inserted once per theme
                e.Variants.Add(new ColorSchemeVariant { Id = "previous", Name = "Previous colors", Colors = e.Colors.Clone(), Map = e.Map.Clone() });
            // Colours and map are cloned, so later edits to a theme never alter the variant object
            // passed in.
            e.Colors = variant.Colors.Clone();
            e.Map = variant.Map.Clone();
        });

    public static IModelCommand AddCurrentAsVariant(Project p, string name)
    {
        // A color-only edit: replaces the body in place (reference unchanged) so a
        // library theme STAYS in the library.
        var first = TargetThemes(p)[0];
        var edited = first.Clone(false);
        // The variant snapshots the current colours and map as clones, so later colour edits leave
        // it unchanged.
        edited.Variants.Add(new ColorSchemeVariant { Name = name, Colors = edited.Colors.Clone(), Map = edited.Map.Clone() });
        return new ThemeStep(ThemeCommands.ReplaceThemeBody(first, edited, $"Add Variant '{name}'"));
    }

    /// Project-level background style for the selected masters (all content masters when unset).
    public static IModelCommand SetBackground(Project p, string? background, IEnumerable<SlideMaster>? masters = null)
    {
        // The master list is materialised when the command is built. Masters added later are not
        // affected by redo.
        var list = (masters ?? p.Masters.Where(m => m.Kind == MasterKind.Content)).ToList();
        return new ThemeStep(new CompositeCommand("Background Style", list.Select(m => (IModelCommand)SetPropertyCommand.Create(m, nameof(SlideMaster.Background), () => m.Background, v => m.Background = v, background, "Background Style")).ToList()));
    }

    /// Slide-scope background override ("selected slides"): sets each slide's
    /// content-background style AND clears any content image so the style shows.
    /// One undo step covers the whole batch.
    public static IModelCommand SetSlideBackground(IEnumerable<Slide> slides, string background)
    {
        var cmds = new List<IModelCommand>();
        foreach (var s in slides)
        {
            cmds.Add(SetPropertyCommand.Create(s, nameof(Slide.Background), () => s.Background, v => s.Background = v, background, "Background Style"));
            // A content image would cover the style, so it is cleared. Undo restores both the
            // style and the image id.
            cmds.Add(SetPropertyCommand.Create(s, nameof(Slide.BackgroundAssetId), () => s.BackgroundAssetId, v => s.BackgroundAssetId = v, null, "Background Style"));
        }
        return new ThemeStep(new CompositeCommand("Background Style", cmds));
    }

    /// Layer-scope background override ("this layer only").
    public static IModelCommand SetLayerBackground(Layer layer, string background) =>
        new ThemeStep(SetPropertyCommand.Create(layer, nameof(Layer.Background), () => layer.Background, v => layer.Background = v, background, "Layer Background"));

    /// <summary>Theme edit for selected slides: derives a clone of the theme of the
    /// first slide, applies the edit to it and gives the selection its own masters.</summary>
    public static IModelCommand ApplyToSlides(Project p, IReadOnlyList<Slide> slides, string what, Action<CourseTheme> edit)
    {
        var source = ProjectThemes.ThemeFor(p, slides.FirstOrDefault());
        // The edit is applied to this clone, which gets its own id. The source theme and its
        // other slides keep their theme.
        var derived = source.Clone(keepIds: false);
        derived.BuiltIn = false;
        derived.LegacyBound = false;
        // A source "Ocean" edited with what "Colors" becomes "Ocean (Colors)". This also names the
        // derived masters, for example "Title - Ocean (Colors)".
        derived.Name = $"{source.Name} ({what})";
        edit(derived);
        return ApplyThemeToSlides(p, slides, derived);
    }

    /// <summary>Runs a whole-project theme application as one command: executes the
    /// parts in order, removes a displaced bound primary theme no master uses any
    /// more, and on undo restores the theme library as it was.</summary>
    private sealed class Sequence : IModelCommand
    {
        public string Description => description;
        private readonly string description;
        private readonly List<IModelCommand> commands;
        private readonly Project project;
        private readonly CourseTheme applied, oldPrimary;
        private List<CourseTheme>? _before;
        private bool _removedOld;
        public Sequence(string description, List<IModelCommand> commands, Project p, CourseTheme applied, CourseTheme oldPrimary)
        {
            this.description = description; this.commands = commands; project = p;
            this.applied = applied; this.oldPrimary = oldPrimary;
        }
        public void Execute()
        {
            // Captured only on the first Execute, so a redo after undo keeps the snapshot of the
            // library as it was before this step first ran.
            _before ??= project.ThemeLibrary.Themes.ToList();
            foreach (var c in commands) c.Execute();
            // A bound, displaced primary that lost its last master binding is
            // removed. A named theme (LegacyBound false) is never removed.
            if (oldPrimary.LegacyBound && oldPrimary != applied && project.Masters.All(m => m.ThemeId != oldPrimary.Id) && project.ThemeLibrary.Themes.Contains(oldPrimary))
            {
                project.ThemeLibrary.Themes.Remove(oldPrimary);
                _removedOld = true;
            }
        }
        public void Undo()
        {
            // The removed old primary is put back before the parts are undone, so that part undos
            // see it in the library. Its position is then fixed by the snapshot restore below.
            if (_removedOld) { project.ThemeLibrary.Themes.Add(oldPrimary); _removedOld = false; }
            for (int i = commands.Count - 1; i >= 0; i--) commands[i].Undo();
            // Restores the library list as it was before the first execution.
            if (_before is not null) { project.ThemeLibrary.Themes.Clear(); foreach (var t in _before) project.ThemeLibrary.Themes.Add(t); }
        }
    }
}
