using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.App.Services;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App.ViewModels.Design;

public sealed partial class DesignViewModel : ObservableObject
{
    private readonly Func<DocumentViewModel?> _doc;
    private readonly IDialogService _dialogs;
    private readonly Action<string> _status;

    /// <summary>Live gallery preview: the theme shown while an item is under
    /// the cursor; null when nothing is hovered.</summary>
    [ObservableProperty]
    private NortaRo.Core.Model.Theme? _previewTheme;

    /// <summary>The background fill shown in preview instead of the permanent
    /// one; null when no background is being previewed.</summary>
    [ObservableProperty] private string? _previewBackground;

    public DesignViewModel(Func<DocumentViewModel?> document, IDialogService dialogs, Action<string>? status = null)
    {
        _doc = document;
        _dialogs = dialogs;
        // A missing status sink becomes a no-op, so callers never check for null.
        _status = status ?? (_ => { });
    }

    private DocumentViewModel? Doc => _doc();
    private Project? Project => Doc?.Project;

    /// <summary>The real, non-base layer of the current slide the Design tab is
    /// editing, or null in master view or when no such layer is active.</summary>
    public Layer? EditingLayer
    {
        get
        {
            var doc = Doc;
            if (doc is null || doc.IsMasterView) return null;
            var layer = doc.ActiveLayer;
            if (layer is null || layer.IsBase) return null;
            var slide = doc.CurrentSlide;
            // A layer that is active but not on the current slide counts as no edited layer, so
            // edits never reach another slide's layer.
            return slide is not null && slide.Layers.Contains(layer) ? layer : null;
        }
    }

    /// <summary>The theme of the current slide: what the Design tab shows and what
    /// a plain gallery click applies to.</summary>
    public CourseTheme? CurrentTheme
    {
        get
        {
            var project = Project;
            // Doc is non-null here because Project came from Doc; the slide may still be null, and
            // ThemeFor receives it unchanged.
            return project is null ? null : ProjectThemes.ThemeFor(project, Doc!.CurrentSlide);
        }
    }

    public IReadOnlyList<GalleryItem> ThemeItems()
    {
        var list = new List<GalleryItem>();
        // Ids are compared case-sensitively here, while ThemeTiles collapses names
        // case-insensitively.
        var seen = new HashSet<string>();
        var current = CurrentTheme;

        // The project's themes first.
        if (Project is { } project)
            foreach (var t in project.ThemeLibrary.Themes)
                if (seen.Add(t.Id))
                    list.Add(new GalleryItem(t.Name, t, Safe(() => ThemePreview.ThemeThumbnail(t)), "In this project", ReferenceEquals(t, current)));

        // Then the built-in designs.
        foreach (var t in BuiltInThemes.All())
            if (seen.Add(t.Id) && !list.Any(i => i.Name == t.Name))
                list.Add(new GalleryItem(t.Name, t, Safe(() => ThemePreview.ThemeThumbnail(t)), "Built-in theme", false));
        return list;
    }

    public IReadOnlyList<GalleryItem> ColorItems()
    {
        var map = CurrentTheme?.Map ?? new ColorMap();
        var list = new List<GalleryItem>();
        // The user's own palettes lead the gallery and keep a right-click
        // Edit/Delete.
        foreach (var c in this.Personal.Colors)
            list.Add(new GalleryItem(c.Name, new CustomColorPayload(c),
                Safe(() => ThemePreview.PaletteThumbnail(c.Colors, map, 120, 40)),
                c.Name + " (right-click to edit or delete)",
                CurrentTheme is not null && SamePalette(CurrentTheme.Colors, c.Colors), CustomGroup));
        foreach (var (name, colors, pMap) in DesignPresets.ColorSchemes())
            list.Add(new GalleryItem(name, new ColorPayload(name, colors, pMap),
                Safe(() => ThemePreview.PaletteThumbnail(colors, pMap, 120, 40)), name,
                CurrentTheme is not null && !list.Any(i => i.IsCurrent) && SamePalette(CurrentTheme.Colors, colors),
                "Built-in"));
        return list;
    }

    public IReadOnlyList<GalleryItem> FontItems()
    {
        var current = CurrentTheme?.Fonts;
        var list = new List<GalleryItem>();
        // Custom sets lead the list.
        foreach (var c in this.Personal.Fonts)
        {
            var scheme = c.ApplyTo(current ?? new FontScheme());
            list.Add(new GalleryItem(c.Name, new CustomFontPayload(c),
                Safe(() => ThemePreview.FontThumbnail(scheme)),
                $"{c.Name}: {c.Heading} / {c.Body} (right-click to edit or delete)",
                current is not null && SameFonts(current, c.Heading, c.Body), CustomGroup));
        }
        foreach (var (name, fonts) in BuiltInThemes.FontPairs())
            list.Add(new GalleryItem(name, new FontPayload(name, fonts),
                Safe(() => ThemePreview.FontThumbnail(fonts)),
                $"{name}: {fonts.Major.Latin} / {fonts.Minor.Latin}",
                current is not null && !list.Any(i => i.IsCurrent) && SameFonts(current, fonts.Major.Latin, fonts.Minor.Latin), "Built-in"));
        return list;
    }

    public static bool SamePalette(ColorScheme a, ColorScheme b) =>
        ThemeRoles.PaletteSlots.All(s => string.Equals(a.GetSlot(s), b.GetSlot(s), StringComparison.OrdinalIgnoreCase));

    private static bool SameFonts(FontScheme f, string heading, string body) =>
        string.Equals(f.Major.Latin, heading, StringComparison.OrdinalIgnoreCase) &&
        string.Equals(f.Minor.Latin, body, StringComparison.OrdinalIgnoreCase);

    public IReadOnlyList<GalleryItem> EffectItems()
    {
        var theme = CurrentTheme ?? BuiltInThemes.CreateDefault();
        return DesignPresets.EffectSchemes()
            .Select(e => new GalleryItem(e.Name, new EffectPayload(e.Name, e.Scheme),
                Safe(() => ThemePreview.EffectThumbnail(e.Scheme, theme)), e.Name)).ToList();
    }

    public IReadOnlyList<GalleryItem> VariantItems()
    {
        var theme = CurrentTheme;
        // Without a current theme there is nothing to derive variants from, so the gallery is
        // empty.
        if (theme is null) return Array.Empty<GalleryItem>();

        // Named color variants persisted on the theme, then the derived Dark /
        // High-contrast variants - derived once here, not once per item.
        var variants = new List<ColorSchemeVariant>();
        variants.AddRange(theme.Variants.Where(v => v.Kind == VariantKind.Custom));
        // A persisted Dark or High-contrast variant is preferred; otherwise one is derived, so
        // both entries are always present.
        variants.Add(theme.VariantOf(VariantKind.Dark) ?? DesignPresets.DarkVariant(theme));
        variants.Add(theme.VariantOf(VariantKind.HighContrast) ?? DesignPresets.HighContrastVariant(theme));

        return variants.Select(v => new GalleryItem(v.Name, new VariantPayload(v.Name, v),
            Safe(() => ThemePreview.PaletteThumbnail(v.Colors, v.Map)), v.Name)).ToList();
    }

    /// <summary>Friendly caption for one of the four background roles.</summary>
    public static string BackgroundRoleName(string role) => role switch
    {
        "background" => "Background color",
        "surface" => "Panel color",
        "primary" => "Main accent",
        "text" => "Text color",
        _ => role
    };

    public static string BackgroundStyleName(int style) => style switch
    {
        1 => "Solid",
        2 => "Shaded",
        _ => "Gradient",
    };

    /// <summary>The Background Styles group: a row of solid fills, then a row of
    /// shaded, then a row of gradients. A leading "no background" swatch
    /// restores the theme default.</summary>
    public IReadOnlyList<GalleryItem> BackgroundItems()
    {
        var theme = CurrentTheme ?? BuiltInThemes.CreateDefault();
        var resolver = new ThemeResolver(theme);
        // The Theme Background swatch is current when neither the edited layer nor the resolved
        // master sets a background.
        var fill = CurrentBackgroundFill();
        var list = new List<GalleryItem>
        {
            new("Theme Background", new BackgroundPayload("Theme Background", null),
                Safe(() => FillThumbnail(resolver, "@background")),
                "No background style: the theme's own background color", fill is null, "Theme")
        };
        // Styles 1, 2 and 3 give the Solid, Shaded and Gradient rows; any style other than 1 or 2
        // is captioned "Gradient".
        foreach (var style in new[] { 1, 2, 3 })
            foreach (var role in DesignPresets.BackgroundRoles)
            {
                var fillValue = DesignPresets.BackgroundStyle(style, role);
                var caption = $"{BackgroundStyleName(style)} - {BackgroundRoleName(role)}";
                list.Add(new GalleryItem(caption, new BackgroundPayload(caption, fillValue),
                    Safe(() => FillThumbnail(resolver, fillValue)),
                    caption + " (right-click for Apply to Selected Slides)", fill == fillValue, BackgroundStyleName(style)));
            }
        return list;
    }

    /// <summary>The background currently shown for what the Design tab is
    /// editing: the real layer's own property, or failing that the resolved
    /// master's.</summary>
    private string? CurrentBackgroundFill()
    {
        var layer = EditingLayer;
        if (layer is not null) return layer.Background;
        var slide = Doc?.CurrentSlide;
        var project = Project;
        var layout = slide is not null && project is not null ? project.FindLayout(slide.LayoutId) : null;
        var master = layout is not null ? project!.FindMasterOf(layout) : null;
        return master?.Background;
    }

    /// <summary>Swatch drawn in the given background fill.</summary>
    private static ImageSource? FillThumbnail(ThemeResolver r, string fill)
    {
        var visual = new DrawingVisual();
        using (var dc = visual.RenderOpen())
        {
            var brush = WpfColors.ToBrush(fill, ThemeViewOf(r)) ?? Brushes.White;
            // The 0.5 offsets centre the 1-px pen on pixel boundaries, so the 47×27 border stays
            // crisp inside the 48×28 bitmap.
            dc.DrawRectangle(brush, new Pen(Brushes.LightGray, 1), new Rect(0.5, 0.5, 47, 27));
        }
        return ThemePreview.ToBitmap(visual, 48, 28);
    }

    /// <summary>The color view behind the resolver, so the thumbnail renders
    /// against its scheme.</summary>
    private static NortaRo.Core.Model.Theme ThemeViewOf(ThemeResolver r) =>
        ThemeView.Build(r.Theme, r.Scheme);

    /// <summary>Swallowing a failed render per item keeps one bad render from
    /// emptying the whole gallery.</summary>
    private static ImageSource? Safe(Func<ImageSource?> make)
    {
        // Only render-type failures are caught; any other exception still propagates.
        try { return make(); }
        catch (Exception ex) when (ex is InvalidOperationException or System.ComponentModel.Win32Exception or ArgumentException) { return null; }
    }

    public void Preview(GalleryItem? item)
    {
        // The background preview is cleared first, so moving from a background swatch to any other
        // item never leaves a stale fill on the canvas.
        PreviewBackground = null;
        if (item is null || Project is null)
        {
            PreviewTheme = null;
            return;
        }
        var basis = CurrentTheme ?? BuiltInThemes.CreateDefault();
        switch (item.Payload)
        {
            case CourseTheme t:
                PreviewTheme = ThemeView.Build(t);
                break;
            case ColorPayload c:
                // Each preview works on a clone with a fresh Id, so the hovered choice never
                // changes the real theme and is never taken for it.
                var pc = basis.Clone(keepIds: false);
                pc.Colors = c.Colors.Clone(); pc.Map = c.Map.Clone();
                PreviewTheme = ThemeView.Build(pc);
                break;
            case FontPayload f:
                var pf = basis.Clone(keepIds: false);
                pf.Fonts = f.Fonts.Clone();
                PreviewTheme = ThemeView.Build(pf);
                break;
            case CustomColorPayload cc:
                var pcc = basis.Clone(keepIds: false);
                pcc.Colors = cc.Set.Colors.Clone();
                PreviewTheme = ThemeView.Build(pcc);
                break;
            case CustomFontPayload cf:
                var pcf = basis.Clone(keepIds: false);
                pcf.Fonts = cf.Set.ApplyTo(basis.Fonts);
                PreviewTheme = ThemeView.Build(pcf);
                break;
            case VariantPayload v:
                var pv = basis.Clone(keepIds: false);
                pv.Colors = v.Variant.Colors.Clone(); pv.Map = v.Variant.Map.Clone();
                PreviewTheme = ThemeView.Build(pv);
                break;
            case EffectPayload e:
                var pe = basis.Clone(keepIds: false);
                pe.Formats = e.Formats.Clone();
                PreviewTheme = ThemeView.Build(pe);
                break;
            case BackgroundPayload b:
                // A background swatch changes only the canvas fill, not the
                // theme.
                PreviewTheme = null;
                PreviewBackground = BackgroundPreviewFill(b);
                break;
            default:
                PreviewTheme = null;
                break;
        }
    }

    /// <summary>The fill a background hover should show on the current slide:
    /// only when no real layer is being edited and the slide's background
    /// resolves at the slide-layering or active-layer level. Null otherwise.</summary>
    private string? BackgroundPreviewFill(BackgroundPayload b)
    {
        if (EditingLayer is not null) return null;
        var slide = Doc?.CurrentSlide;
        var project = Project;
        if (slide is null || project is null) return null;
        // A hover preview is shown only when the slide has a layout and its background resolves at
        // the slide-layering or active-layer level; at other levels the preview fill would not
        // match what Apply changes.
        var applies = slide.LayoutId is not null && NortaRo.Core.Responsive.LayeredCascade.ResolveBackground(NortaRo.Core.Responsive.CascadeContext.For(project, slide)).Source is NortaRo.Core.Responsive.ValueLevel.Layout or NortaRo.Core.Responsive.ValueLevel.Master;
        // A null fill means "Theme Background", which previews as the theme's own background role.
        return applies ? b.Fill ?? "@background" : null;
    }

    public void ClearPreview()
    {
        PreviewTheme = null;
        PreviewBackground = null;
    }

    private void Run(IModelCommand cmd, string status)
    {
        var doc = Doc;
        if (doc is null) return;
        // Any hover preview is cleared before the command runs, so the canvas shows the applied
        // result, not the last hovered item.
        ClearPreview();
        doc.ExecuteTheme(cmd);
        _status(status);
    }

    /// <summary>How the Themes pane's one selected theme is applied.</summary>
    public void ApplyTheme(CourseTheme theme, ThemeApplyMode mode = ThemeApplyMode.All)
    {
        if (Doc is not { } doc || Project is not { } project) return;
        switch (mode)
        {
            case ThemeApplyMode.All:
                Run(DesignCommands.ApplyThemeToAll(project, theme), "Applied theme " + theme.Name + " to all slides");
                break;
            case ThemeApplyMode.Selected:
                // "Select a slide first" is reported in master view too, since marked slides have
                // no meaning there.
                if (doc.CurrentSlide is null || doc.IsMasterView)
                {
                    _status("Select a slide first");
                    break;
                }
                Run(DesignCommands.ApplyThemeToSlides(project, doc.MarkedSlides, theme),
                    "Applied theme " + theme.Name + " to the selected slide" + (doc.MarkedSlides.Count > 1 ? "s" : ""));
                break;
            case ThemeApplyMode.NewMaster:
                var (cmd, master) = DesignCommands.AddThemeAsMaster(project, theme);
                Run(cmd, "Added master " + master.Name);
                break;
            case ThemeApplyMode.DefaultForNew:
                // The theme is made sure to be in the library first, so the master lookup compares
                // against the library copy's Id, not the passed-in object's.
                var (themeInLibrary, _) = DesignCommands.EnsureInLibrary(project, theme);
                var existing = project.Masters.FirstOrDefault(m =>
                    m.Kind == MasterKind.Content && m.ThemeId == themeInLibrary.Id);
                var steps = new List<IModelCommand>();
                if (existing is null)
                {
                    // The chosen theme owns no master yet: add one.
                    var (addCmd, addedMaster) = DesignCommands.AddThemeAsMaster(project, theme);
                    steps.Add(addCmd);
                    existing = addedMaster;
                }
                // The default layout is the master's Title layout, or its first layout; with no
                // layouts the default is set to null.
                var title = existing.Layouts.FirstOrDefault(l => l.Role == LayoutRole.Title) ?? existing.Layouts.FirstOrDefault();
                steps.Add(NortaRo.Core.Commands.ThemeCommands.SetDefaultLayout(project, title?.Id));
                // The master addition and the default-layout change form one composite, so a
                // single undo reverts both.
                Run(new ThemeStep(new CompositeCommand("Default Theme for New Slides", steps)),
                    "New slides will use theme " + theme.Name);
                break;
        }
    }

    public void Apply(GalleryItem item) => Apply(item, DesignApplyScope.Default);
    public void Apply(GalleryItem item, DesignApplyScope scope)
    {
        if (Project is not { } project) return;
        // Selected Slides: the choice applies to the marked slides only.
        if (scope == DesignApplyScope.Selected)
        {
            ApplyToSelected(project, item);
            return;
        }
        switch (item.Payload)
        {
            case CourseTheme t:
                ApplyTheme(t);
                break;
            case ColorPayload c:
                Run(DesignCommands.ApplyColors(project, c.Colors, c.Map, c.Name), "Colors: " + c.Name);
                break;
            case FontPayload f:
                Run(DesignCommands.ApplyFonts(project, f.Fonts, f.Name), "Fonts: " + f.Name);
                break;
            case CustomColorPayload cc:
                // A custom color set stores no color map, so the map comes from the current theme,
                // then the library's primary theme, then a fresh ColorMap.
                Run(DesignCommands.ApplyColors(project, cc.Set.Colors, (CurrentTheme ?? project.ThemeLibrary.Primary)?.Map ?? new ColorMap(), cc.Set.Name), "Colors: " + cc.Set.Name);
                break;
            case CustomFontPayload cf:
                // Custom font sets are applied on top of the current theme's font scheme, so slots
                // the set does not name keep their current fonts.
                Run(DesignCommands.ApplyFonts(project, cf.Set.ApplyTo((CurrentTheme ?? project.ThemeLibrary.Primary)?.Fonts ?? new FontScheme()), cf.Set.Name), "Fonts: " + cf.Set.Name);
                break;
            case EffectPayload e:
                Run(DesignCommands.ApplyEffects(project, e.Formats, e.Name), "Effects: " + e.Name);
                break;
            case VariantPayload v:
                Run(DesignCommands.ApplyVariant(project, v.Variant), "Variant: " + v.Name);
                break;
            case BackgroundPayload b:
                // Editing a real, non-base layer means only that layer - not
                // every slide the master happens to feed.
                if (scope != DesignApplyScope.All) if (EditingLayer is { } layer)
                    {
                        Run(DesignCommands.SetLayerBackground(layer, b.Fill), $"Background of layer {layer.Name}: " + b.Name);
                        break;
                    }
                Run(DesignCommands.SetBackground(project, b.Fill), "Background: " + b.Name + " on all slides");
                break;
        }
    }

    /// <summary>Applies a chosen gallery item to just the slide on screen (or
    /// the Shift/Ctrl-marked ones): a whole-theme choice goes through
    /// <see cref="ApplyTheme"/> for the selected slides, a background is set on
    /// those slides, and every other choice amends the selected slides' current
    /// theme (see DesignCommands.ApplyToSlides).</summary>
    private void ApplyToSelected(Project project, GalleryItem item)
    {
        if (Doc is not { } doc || doc.CurrentSlide is not { } slide || doc.IsMasterView)
        {
            _status("Select a slide first");
            return;
        }
        var slides = doc.MarkedSlides;
        var basis = ProjectThemes.ThemeFor(project, slide);
        switch (item.Payload)
        {
            case CourseTheme t:
                ApplyTheme(t, ThemeApplyMode.Selected);
                break;
            case ColorPayload c:
                Run(DesignCommands.ApplyToSlides(project, slides, c.Name, e => { e.Colors = c.Colors.Clone(); e.Map = c.Map.Clone(); }),
                    "Colors " + c.Name + " on the selected slide");
                break;
            case CustomColorPayload cc:
                // Only the colors are replaced; each slide keeps its own color map, unlike
                // ColorPayload, which replaces both.
                Run(DesignCommands.ApplyToSlides(project, slides, cc.Set.Name, e => { e.Colors = cc.Set.Colors.Clone(); }),
                    "Colors " + cc.Set.Name + " on the selected slide");
                break;
            case FontPayload f:
                Run(DesignCommands.ApplyToSlides(project, slides, f.Name, e => { e.Fonts = f.Fonts.Clone(); }),
                    "Fonts " + f.Name + " on the selected slide");
                break;
            case CustomFontPayload cf:
                // The custom fonts are layered on the on-screen slide's theme, and that same
                // scheme is written to every marked slide.
                Run(DesignCommands.ApplyToSlides(project, slides, cf.Set.Name, e => { e.Fonts = cf.Set.ApplyTo(basis.Fonts); }),
                    "Fonts " + cf.Set.Name + " on the selected slide");
                break;
            case EffectPayload e:
                Run(DesignCommands.ApplyToSlides(project, slides, e.Name, t => { t.Formats = e.Formats.Clone(); }),
                    "Effects " + e.Name + " on the selected slide");
                break;
            case VariantPayload v:
                Run(DesignCommands.ApplyToSlides(project, slides, v.Name, e => { e.Colors = v.Variant.Colors.Clone(); e.Map = v.Variant.Map.Clone(); }),
                    "Variant " + v.Name + " on the selected slide");
                break;
            case BackgroundPayload b:
                Run(DesignCommands.SetSlideBackground(slides, b.Fill), "Background " + b.Name + " on the selected slide");
                break;
        }
    }

    public void SaveVariant()
    {
        if (Project is not { } project) return;
        var name = _dialogs.Prompt("Variant name:", "My variant", "Save Variant");
        if (string.IsNullOrWhiteSpace(name)) return;
        Run(DesignCommands.AddCurrentAsVariant(project, name.Trim()), "Saved variant " + name);
    }

    public bool HideBackgroundGraphics
    {
        get => Doc?.CurrentSlide?.HideMasterGraphics == true;
        set
        {
            if (Doc is not { } doc || doc.CurrentSlide is not { } slide || doc.IsMasterView) return;
            // False is stored as null rather than false, which clears the slide's own setting
            // instead of pinning it off.
            doc.ExecuteTheme(ThemeCommands.SetHideMasterGraphics(slide, value ? true : (bool?)null));
            OnPropertyChanged(nameof(HideBackgroundGraphics));
        }
    }

    /// <summary>Imports a .cftheme into the project without applying it - the
    /// result lands in the Themes gallery, where the author picks how it applies.</summary>
    public CourseTheme? Import(string? path = null)
    {
        if (Project is not { } project) return null;
        path ??= _dialogs.ShowOpenFile("NortaRo theme (*.cftheme)|*.cftheme", "Import Theme");
        if (path is null) return null;
        try
        {
            // Warnings do not stop the import; the theme is added and the warnings are listed
            // afterwards in one message.
            var result = ThemeFile.Import(File.ReadAllText(path), project.ThemeLibrary);
            Run(ThemeCommands.AddTheme(project, result.Theme), "Imported theme " + result.Theme.Name +
                (result.Warnings.Count > 0 ? $" ({result.Warnings.Count} warning(s))" : ""));
            if (result.Warnings.Count > 0)
                _dialogs.ShowMessage(string.Join("\n", result.Warnings), "Theme import");
            return result.Theme;
        }
        catch (Exception ex) when (ex is ThemeFormatException or IOException or UnauthorizedAccessException)
        {
            _dialogs.ShowError("The theme could not be imported: " + ex.Message, "Import Theme");
            return null;
        }
    }

    /// <summary>Exports the chosen theme - the given one, else the current slide's
    /// effective theme - as a .cftheme file.</summary>
    public bool Export(CourseTheme? theme = null, string? path = null)
    {
        theme ??= CurrentTheme;
        if (theme is null) return false;
        path ??= _dialogs.ShowSaveFile("NortaRo theme (*.cftheme)|*.cftheme", theme.Name + ".cftheme", "Export Theme");
        if (path is null) return false;
        try
        {
            // A legacy-bound theme keeps its material on the project; sync it
            // back into the library theme so the exported file is current.
            if (theme.LegacyBound && Project is { } project) ProjectThemes.SyncLegacy(project);
            File.WriteAllText(path, ThemeFile.Export(theme));
            _status("Exported theme " + theme.Name);
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _dialogs.ShowError("The theme could not be saved: " + ex.Message, "Export Theme");
            return false;
        }
    }

    /// <summary>The user's saved themes / color sets / font sets - swappable so
    /// tests never touch the user profile.</summary>
    public PersonalThemeStore Personal
    {
        // The store is created lazily on first use, so a replacement set before that point never
        // touches the default folder.
        get => _personal ??= new PersonalThemeStore(PersonalThemeStore.DefaultFolder);
        // Swapping the store bumps the revision, so galleries rebuild from the new store's sets.
        set { _personal = value; PersonalRevision++; }
    }
    private PersonalThemeStore? _personal;

    /// <summary>Bumped whenever the personal sets change, so the galleries know
    /// to refresh.</summary>
    public int PersonalRevision
    {
        get => _personalRevision;
        private set => SetProperty(ref _personalRevision, value);
    }
    private int _personalRevision;

    /// <summary>
    /// The same fallback chain seeds both editors, so they open even when the current slide has no
    /// theme.
    /// </summary>
    private CourseTheme Basis => CurrentTheme ?? Project?.ThemeLibrary.Primary ?? BuiltInThemes.CreateDefault();

    /// <summary>Opens the dialog for a new set of theme colors, named with the
    /// store's next free name and seeded from the current theme; or to edit
    /// <paramref name="editing"/>. The saved result is then applied to the
    /// project.</summary>
    public CustomColorSet? CreateThemeColors(CustomColorSet? editing = null)
    {
        if (Project is not { } project) return null;
        var basis = Basis;
        var baseline = editing?.Colors ?? basis.Colors;
        var suggested = editing?.Name ?? Personal.NextColorsName();
        var result = _dialogs.EditThemeColors(basis, baseline, suggested, editing is not null);
        if (result is null) return null;
        // A replaced duplicate name would silently destroy another set; renaming a
        // set onto its own current name is not a conflict with itself.
        if (Personal.Colors.Any(c => Same(c.Name, result.Name) && (editing is null || !Same(c.Name, editing.Name)))
            && !_dialogs.AskYesNo($"Theme colors named \"{result.Name}\" already exist. Replace them?", "Create New Theme Colors"))
            return null;
        // Passing the old name lets the store rename the edited set rather than add a second one.
        var saved = Personal.SaveColors(result.Name, result.Colors, editing?.Name);
        PersonalRevision++;
        // The new colors are applied with the basis theme's map, since a custom set carries only
        // colors.
        Run(DesignCommands.ApplyColors(project, saved.Colors, basis.Map, saved.Name), "Colors: " + saved.Name);
        return saved;
    }

    /// <summary>The Theme Fonts counterpart of <see cref="CreateThemeColors"/>.</summary>
    public CustomFontSet? CreateThemeFonts(CustomFontSet? editing = null)
    {
        if (Project is not { } project) return null;
        var basis = Basis;
        var suggested = editing?.Name ?? Personal.NextFontsName();
        var heading = editing?.Heading ?? basis.Fonts.Major.Latin;
        var body = editing?.Body ?? basis.Fonts.Minor.Latin;
        var result = _dialogs.EditThemeFonts(basis, heading, body, suggested, editing is not null);
        if (result is null) return null;
        if (Personal.Fonts.Any(f => Same(f.Name, result.Name) && (editing is null || !Same(f.Name, editing.Name)))
            && !_dialogs.AskYesNo($"Theme fonts named \"{result.Name}\" already exist. Replace them?", "Create New Theme Fonts"))
            return null;
        CustomFontSet saved;
        // The store may reject the font pair with ArgumentException; that is shown to the user,
        // and nothing is applied or bumped.
        try { saved = Personal.SaveFonts(result.Name, result.Heading, result.Body, editing?.Name); }
        catch (ArgumentException ex) { _dialogs.ShowError(ex.Message, "Create New Theme Fonts"); return null; }
        PersonalRevision++;
        Run(DesignCommands.ApplyFonts(project, saved.ApplyTo(basis.Fonts), saved.Name), "Fonts: " + saved.Name);
        return saved;
    }

    public bool DeleteCustomColors(CustomColorSet set)
    {
        if (!_dialogs.AskYesNo($"Delete the theme colors \"{set.Name}\"? Slides that use them keep their colors.", "Delete Theme Colors"))
            return false;
        // When the store reports nothing was deleted, the revision is not bumped and no status is
        // shown.
        if (!Personal.DeleteColors(set.Name)) return false;
        PersonalRevision++;
        _status("Deleted theme colors " + set.Name);
        return true;
    }

    public bool DeleteCustomFonts(CustomFontSet set)
    {
        if (!_dialogs.AskYesNo($"Delete the theme fonts \"{set.Name}\"? Slides that use them keep their fonts.", "Delete Theme Fonts"))
            return false;
        if (!Personal.DeleteFonts(set.Name)) return false;
        PersonalRevision++;
        _status("Deleted theme fonts " + set.Name);
        return true;
    }

    /// <summary>Saves the current slide's effective theme into the personal
    /// library under a name asked for here, and bumps
    /// <see cref="PersonalRevision"/> so the galleries show it at once.
    /// Returns the saved name, or null on cancel.</summary>
    public string? SaveCurrentTheme()
    {
        if (CurrentTheme is not { } theme) return null;
        var typed = _dialogs.Prompt("Theme name:", theme.Name, "Save Current Theme");
        if (string.IsNullOrWhiteSpace(typed)) return null;
        // Trim here too: the store trims Name, so this message must name the
        // theme that will actually be saved.
        var name = typed.Trim();
        if (Personal.HasTheme(name) && !_dialogs.AskYesNo($"A saved theme named \"{name}\" already exists. Replace it?", "Save Current Theme"))
            return null;
        try
        {
            // A legacy-bound theme's material lives on the project, not the
            // theme object - sync it back first, the same reason Export() does.
            if (theme.LegacyBound && Project is { } project) ProjectThemes.SyncLegacy(project);
            Personal.SaveTheme(theme, name);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A full disk or a locked file is reported, not thrown.
            _dialogs.ShowError("The theme could not be saved: " + ex.Message, "Save Current Theme");
            return null;
        }
        PersonalRevision++;
        _status("Saved theme " + name + ": it is listed under Custom in the Themes gallery");
        return name;
    }

    /// <summary>Removes a saved theme file by its display name. Only the saved
    /// file is gone - a deck that adopted the theme earlier keeps its own copy.</summary>
    public bool DeleteSavedTheme(CourseTheme theme)
    {
        if (!_dialogs.AskYesNo($"Delete the saved theme \"{theme.Name}\"? Projects that use it keep their copy.", "Delete Theme"))
            return false;
        try
        {
            // A false from the store is a plain "not found" and is not reported as an error.
            if (!Personal.DeleteTheme(theme.Name)) return false;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _dialogs.ShowError("The theme could not be deleted: " + ex.Message, "Delete Theme");
            return false;
        }
        PersonalRevision++;
        _status("Deleted saved theme " + theme.Name);
        return true;
    }

    private static bool Same(string a, string b) => string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

    /// <summary>The single picker collection: project themes, then personal
    /// saved themes, then built-ins, then the shipped template themes, then
    /// themes from imported packages. Duplicates collapse by name; the first
    /// group wins.</summary>
    public IReadOnlyList<ThemeTileItem> ThemeTiles(NortaRo.Core.Templates.TemplateLibrary? library = null)
    {
        var list = new List<ThemeTileItem>();
        // Names are compared ignoring case, so "Ocean" from the project hides "ocean" in any later
        // group; the earlier group always wins.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var current = CurrentTheme;
        if (Project is { } project)
            foreach (var theme in project.ThemeLibrary.Themes)
                if (seen.Add(theme.Name))
                    list.Add(new ThemeTileItem(theme.Name, theme, "This Project", ReferenceEquals(theme, current)));
        foreach (var theme in Personal.Themes())
            if (seen.Add(theme.Name))
                list.Add(new ThemeTileItem(theme.Name, theme, CustomGroup, false));
        foreach (var theme in BuiltInThemes.All())
            if (seen.Add(theme.Name))
                list.Add(new ThemeTileItem(theme.Name, theme, "Built-in", false));
        // The themes that ship with the template library.
        var shipped = library ?? new NortaRo.Core.Templates.TemplateLibrary();
        foreach (var (_, theme) in shipped.BuiltInTemplateThemes())
            if (seen.Add(theme.Name))
                list.Add(new ThemeTileItem(theme.Name, theme, "Templates", false));
        // Themes carried by imported packages. A broken entry just has no
        // themes to show.
        if (library is not null)
            foreach (var entry in library.List().Where(e => e.Source != NortaRo.Core.Templates.TemplateSource.BuiltIn && e.Error is null))
            {
                try
                {
                    // Only the first theme of each package is listed. Format or IO failures while
                    // loading skip that entry and leave the rest of the list intact.
                    var theme = library.Load(entry).Package.Themes.FirstOrDefault();
                    if (theme is not null && seen.Add(theme.Name))
                        list.Add(new ThemeTileItem(theme.Name, theme, "Personal and Imported", false));
                }
                catch (Exception ex) when (ex is NortaRo.Core.Templates.TemplateFormatException or IOException) { }
            }
        return list;
    }

    /// <summary>Group captions shared by the gallery strips and tile preview.</summary>
    public const string CustomGroup = "Custom";

    public void ApplyThemeTile(ThemeTileItem tile) => ApplyTheme(tile.Theme);

    /// <summary>True when the project already uses this preset's breakpoints.</summary>
    public bool IsPresetCurrent(BreakpointPreset p) =>
        Project is { } proj && proj.Responsive.DesktopMinWidth == p.Desktop && proj.Responsive.TabletMinWidth == p.Tablet;

    public void ApplyBreakpointPreset(BreakpointPreset preset)
    {
        if (Doc is not { } doc || Project is not { } project) return;
        var r = project.Responsive;
        // The old widths are captured before Execute runs, so undo restores the values from before
        // this change even when the preset matches them.
        var oldD = r.DesktopMinWidth; var oldT = r.TabletMinWidth;
        // Only the part of the preset name before its first double space becomes the undo caption,
        // so "Standard  (Desktop 1024, Tablet 768)" is recorded as "Breakpoints: Standard".
        doc.Execute(new DelegateCommand("Breakpoints: " + preset.Name.Split("  ")[0],
            () => { r.DesktopMinWidth = preset.Desktop; r.TabletMinWidth = preset.Tablet; },
            () => { r.DesktopMinWidth = oldD; r.TabletMinWidth = oldT; }));
        _status("Breakpoints changed");
    }

    /// <summary>The current slide's height mode; null when no slide shows.</summary>
    public SlideHeightMode? CurrentHeightMode => Doc?.CurrentSlide?.HeightMode;

    /// <summary>Sets the height mode on the current slide, or on every
    /// style-mode slide of the deck. It changes no element.</summary>
    public void SetHeightMode(SlideHeightMode mode, bool allSlides)
    {
        if (Doc is not { } doc || Project is not { } project) return;
        var slides = allSlides
            ? project.AllSlides().Where(s => s.Mode == SlideLayoutMode.Responsive).ToList()
            : doc.CurrentSlide is { } cur ? [cur] : [];
        // Each slide's own previous mode is snapshotted, so undo restores mixed modes slide by
        // slide rather than setting one value on all of them.
        var old = slides.ToDictionary(s => s, s => s.HeightMode);
        // With no current slide, or no style-mode slides, nothing is executed, so no empty undo
        // step is recorded.
        if (slides.Count == 0) return;
        doc.Execute(new DelegateCommand($"Slide height: {mode}",
            () => { foreach (var s in slides) s.HeightMode = mode; },
            () => { foreach (var s in slides) s.HeightMode = old[s]; }));
        _status($"Slide height: {mode}");
    }

    /// <summary>Whether a landscape phone renders on the Mobile canvas rather
    /// than Tablet/Desktop.</summary>
    public bool ShortLandscapeAsMobile
    {
        get => Project?.Responsive.ShortLandscapeAsMobile ?? false;
        set
        {
            // Setting the value it already has returns early, so re-binding the same value never
            // pushes a no-op undo step.
            if (Doc is not { } doc || Project?.Responsive is not { } r || r.ShortLandscapeAsMobile == value) return;
            var old = r.ShortLandscapeAsMobile;
            doc.Execute(new DelegateCommand("Landscape phones use Mobile",
                () => r.ShortLandscapeAsMobile = value, () => r.ShortLandscapeAsMobile = old));
            OnPropertyChanged(nameof(ShortLandscapeAsMobile));
        }
    }

    /// <summary>The minimum scaled font size warnings measure, in canvas px.</summary>
    public void SetMinFontSize(double px)
    {
        if (Doc is not { } doc || Project?.Responsive is not { } r) return;
        var old = r.MinFontSize;
        doc.Execute(new DelegateCommand($"Minimum text size {px:0} px",
            () => r.MinFontSize = px, () => r.MinFontSize = old));
    }

    /// <summary>The standard breakpoint configurations: the desktop and tablet
    /// minimum widths a deck is built against.</summary>
    public static IReadOnlyList<BreakpointPreset> BreakpointPresets { get; } =
    [
        new("Standard  (Desktop 1024, Tablet 768)", 1024, 768),
        new("Wide  (Desktop 1280, Tablet 900)", 1280, 900),
        new("Compact  (Desktop 900, Tablet 600)", 900, 600),
    ];
}
