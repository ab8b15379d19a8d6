namespace NortaRo.Core.Templates;

using System.Security.Cryptography;
using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Theming;

public static class TemplateService
{
    // ------------------------------------------------------------------
    // Import
    // ------------------------------------------------------------------
    public static TemplateVariant DefaultVariant(TemplatePackage pkg) =>
        pkg.Variants.FirstOrDefault(v => v.Id == pkg.Manifest.DefaultVariantId) ?? pkg.Variants.FirstOrDefault();

    /// <summary>Loads a template's designs into memory with **fresh ids**, baking the variant,
    /// choosing a master, and importing media through <paramref name="store"/>. Nothing here
    /// touches a project; the caller adds the results.</summary>
    public static ImportedDesign Import(TemplatePackage pkg, TemplateVariant variant, bool includeFeedback, Project target = null, IAssetStore store = null, bool remapMasterAssets = true)
    {
        // A template without a content master can't be imported at all. This is the only hard
        // failure in Import.
        var content = pkg.Masters.FirstOrDefault(m => m.Kind == MasterKind.Content) ?? throw new InvalidOperationException("The template has no content master.");
        var feedback = includeFeedback ? pkg.Masters.FirstOrDefault(m => m.Kind == MasterKind.Feedback) : null;
        var themeMap = new Dictionary<string, CourseTheme>();
        var layoutMap = new Dictionary<string, string>();
        CourseTheme cloneTheme(string id)
        {
            // An unknown or null theme id falls back to the package's first theme. If the package
            // has no themes at all, this throws.
            var src = pkg.Themes.FirstOrDefault(t => t.Id == id) ?? pkg.Themes[0];
            // The cache is keyed by the source theme id. Masters that share a theme get one clone,
            // and the variant is baked into it only once.
            if (!themeMap.TryGetValue(src.Id, out var t))
            {
                t = src.Clone(false);
                t.BuiltIn = false; t.LegacyBound = false;
                if (variant != null && variant.ThemeId == src.Id) TemplateVariants.Bake(t, variant);
                themeMap[src.Id] = t;
            }
            return t;
        }
        SlideMaster cloneMaster(SlideMaster m)
        {
            var c = ModelCloner.Clone(m, true);
            PairLayouts(m, c, layoutMap);
            c.ThemeId = cloneTheme(m.ThemeId).Id;
            return c;
        }
        // The content master is cloned first, so its theme is the first entry in Themes.
        // CreateProject relies on that when it syncs the legacy theme.
        var masterC = cloneMaster(content);
        var feedbackC = feedback == null ? null : cloneMaster(feedback);
        var d = new ImportedDesign { Content = masterC, Feedback = feedbackC, Package = pkg, Variant = variant };
        foreach (var (k, v) in layoutMap) d.LayoutMap[k] = v;
        d.Themes.AddRange(themeMap.Values);
        var assetMasters = new List<SlideMaster>();
        // With remapping off, the master clones keep the package's asset ids, and their media is
        // never imported. Only font embeds are remapped, because the themes are always processed.
        if (remapMasterAssets) { assetMasters.Add(masterC); if (feedbackC != null) assetMasters.Add(feedbackC); }
        RemapAssets(d, assetMasters, [], target, store);
        return d;
    }

    /// <summary>Maps each layout id of <paramref name="source"/> to its copy's. Layouts are paired by position,
    /// which relies on the clone keeping the source's layout order; surplus layouts on either side are not
    /// mapped.</summary>
    private static void PairLayouts(SlideMaster source, SlideMaster copy, Dictionary<string, string> map)
    {
        for (int i = 0; i < source.Layouts.Count && i < copy.Layouts.Count; i++) map[source.Layouts[i].Id] = copy.Layouts[i].Id;
    }

    /// <summary>Copies one sample, pointing it at the right *imported* layout.</summary>
    public static Slide CopySample(ImportedDesign design, TemplateSample sample)
    {
        var s = ModelCloner.CloneSlide(sample.Slide, true);
        // A sample whose layout was not imported, or that has no layout, ends up with a null
        // LayoutId rather than an id from the package.
        s.LayoutId = s.LayoutId != null && design.LayoutMap.TryGetValue(s.LayoutId, out var n) ? n : null;
        return s;
    }

    /// <summary>Copies the template's media into the project's store once and points every
    /// reference — slide objects, decorations, skeletons, placeholder prompts, backgrounds, and
    /// theme fonts — at the project's own copy. Identical files share a copy.</summary>
    static void RemapAssets(ImportedDesign d, IEnumerable<SlideMaster> masters, IEnumerable<Slide> slides, Project target, IAssetStore store)
    {
        var pkg = d.Package;
        var hashes = new Dictionary<string, string>();
        Dictionary<string, string> existing = null;
        string NewId(string id)
        {
            if (id == null) return null;
            // AssetMap is shared across calls on the same design. Assets already remapped for the
            // masters are not imported again when the slides are remapped later.
            if (d.AssetMap.TryGetValue(id, out var done)) return done;
            var a = pkg.Assets.FirstOrDefault(x => x.Id == id);
            // A missing asset becomes a null reference plus a warning. The import goes on instead
            // of failing.
            if (a == null || !pkg.AssetData.TryGetValue(a.FileName, out var bytes)) { d.Warnings.Add("An asset used by the template is missing and was dropped."); return null; }
            // Without a store, nothing can be copied, so the reference is cleared rather than left
            // pointing into the package.
            if (store == null) { d.Warnings.Add($"Asset '{a.OriginalName}' was not imported (no asset store)."); return null; }
            // Hashing the raw template bytes is what lets identical files share one stored copy,
            // both with assets already in the project and with other template assets imported in
            // this pass.
            var hash = Convert.ToHexString(SHA256.HashData(bytes));
            // The project's existing assets are hashed only once, on the first asset that actually
            // needs importing, and only when there is a target project. Without a target, every
            // asset is imported fresh.
            if (existing == null && target != null)
            {
                existing = [];
                foreach (var x in target.Assets)
                    try { if (store.Exists(x)) using (var s = store.OpenRead(x)) using (var ms = new MemoryStream()) { s.CopyTo(ms); existing.TryAdd(Convert.ToHexString(SHA256.HashData(ms.ToArray())), x.Id); } }
                    catch (IOException) { }
            }
            // A byte-identical asset already in the project is reused. Nothing is imported, and
            // NewAssets does not grow.
            if (existing != null && existing.TryGetValue(hash, out var reused)) { d.AssetMap[id] = reused; return reused; }
            var made = store.Import(new MemoryStream(bytes), a.OriginalName);
            d.NewAssets.Add(made);
            d.AssetMap[id] = made.Id;
            // Adding the fresh copy to the lookup means a second template asset with the same
            // bytes but a different id reuses this copy instead of importing again.
            existing?.TryAdd(hash, made.Id);
            hashes[hash] = made.Id;
            return made.Id;
        }
        void Objs(IEnumerable<SlideObject> objs)
        {
            foreach (var o in objs.SelectMany(x => x.SelfAndDescendants()))
            {
                switch (o)
                {
                    case ImageObject im: im.AssetId = NewId(im.AssetId); break;
                    case VideoObject v: v.AssetId = NewId(v.AssetId); v.PosterAssetId = NewId(v.PosterAssetId); break;
                    case MediaObject m: m.AssetId = NewId(m.AssetId); break;
                }
            }
        }
        foreach (var m in masters)
        {
            m.BackgroundAssetId = NewId(m.BackgroundAssetId);
            Objs(m.Decorations);
            foreach (var l in m.Layouts)
            {
                l.BackgroundAssetId = NewId(l.BackgroundAssetId);
                Objs(l.Decorations);
                if (l.Skeleton != null) Objs([l.Skeleton]);
                Objs(l.Placeholders.Where(p => p.Template != null).Select(p => p.Template));
            }
        }
        foreach (var s in slides)
        {
            s.BackgroundAssetId = NewId(s.BackgroundAssetId);
            foreach (var l in s.AllLayers()) Objs(l.Objects);
        }
        foreach (var t in d.Themes)
        {
            t.Fonts.Major.EmbedAssetId = NewId(t.Fonts.Major.EmbedAssetId);
            t.Fonts.Minor.EmbedAssetId = NewId(t.Fonts.Minor.EmbedAssetId);
        }
    }
    // ------------------------------------------------------------------
    // New project from a template
    // ------------------------------------------------------------------
    public static Project CreateProject(TemplatePackage pkg, CreateProjectOptions options = null, IAssetStore store = null)
    {
        options ??= new();
        var variant = options.Variant ?? DefaultVariant(pkg);
        var p = new Project { Title = options.Title ?? "Untitled Course" };
        var d = Import(pkg, variant, options.IncludeFeedbackMaster, target: p, store: store);
        foreach (var t in d.Themes) p.ThemeLibrary.Themes.Add(t);
        p.Masters.Add(d.Content);
        if (d.Feedback != null) p.Masters.Add(d.Feedback);
        foreach (var a in d.NewAssets) p.Assets.Add(a);
        // This is the content master's theme, because it was cloned first during import.
        SyncLegacyTheme(p, d.Themes[0]);
        var scene = new Scene { Name = "Scene 1" };
        p.Scenes.Add(scene);
        var samples = new List<Slide>();
        if (options.IncludeSamples)
            foreach (var s in pkg.Samples) samples.Add(CopySample(d, s));
        // Sample media is imported after the masters. Only the assets this call creates are added
        // here, because the master assets were already added above.
        RemapSlideAssets(d, samples, p, store, addToProject: true);
        foreach (var s in samples) scene.Slides.Add(s);
        // If there is no "titleContent" layout, the master's first layout is used. A content
        // master without layouts throws here.
        var content = d.Content.Layouts.FirstOrDefault(l => l.TypeKey == "titleContent") ?? d.Content.Layouts.First();
        p.DefaultLayoutId = content.Id;
        // An empty course still opens on one slide. It uses the "title" layout when there is one,
        // otherwise the default layout.
        if (samples.Count == 0)
        {
            var first = Slide.CreateResponsive("Slide 1");
            scene.Slides.Add(first);
            LayoutApplier.Apply(p, first, d.Content.Layouts.FirstOrDefault(l => l.TypeKey == "title") ?? content);
        }
        p.Template = new ProjectTemplateInfo { Id = pkg.Manifest.Id, Name = pkg.Manifest.Name, Variant = variant?.Name };
        ThemeCommands.SyncAll(p);
        return p;
    }

    static void RemapSlideAssets(ImportedDesign d, List<Slide> slides, Project p, IAssetStore store, bool addToProject = false)
    {
        if (slides.Count == 0) return;
        var before = d.NewAssets.Count;
        RemapAssets(d, [], slides, p, store);
        // Only assets created by this call (those past before) are considered. The Contains check
        // keeps the project from listing the same asset twice.
        if (!addToProject || d.NewAssets.Count == before) return;
        foreach (var a in d.NewAssets.Skip(before)) if (!p.Assets.Contains(a)) p.Assets.Add(a);
    }

    /// <summary>Points the project's legacy theme colours at the template's default scheme, so
    /// Inspector pickers and remote layouts see the same palette the renderer does.</summary>
    public static void SyncLegacyTheme(Project p, CourseTheme theme)
    {
        var r = new ThemeResolver(theme, ThemeScheme.Light);
        string Hex(string role) => r.Role(role)?.ToHex() ?? "#000000";
        p.Theme.Name = theme.Name;
        p.Theme.HeadingFont = theme.Fonts.Major.Latin;
        p.Theme.BodyFont = theme.Fonts.Minor.Latin;
        var c = p.Theme.Colors;
        c.Background = Hex("background"); c.Text = Hex("text");
        c.Accent1 = Hex("accent1"); c.Accent2 = Hex("accent2"); c.Accent3 = Hex("accent3");
        c.Accent4 = Hex("accent4"); c.Accent5 = Hex("accent5"); c.Accent6 = Hex("accent6");
        c.Hyperlink = Hex("hyperlink");
    }

    // ------------------------------------------------------------------
    // Insert slides
    // ------------------------------------------------------------------
    /// <returns>The command (undoable as one entry), the inserted slides, and any warnings
    /// about assets that could not be imported.</returns>
    public static (IModelCommand Command, List<Slide> Inserted, List<string> Warnings) InsertSlides(Project p, TemplatePackage pkg, IEnumerable<int> sampleIndexes, InsertDesignMode mode, Scene scene, int index = -1, TemplateVariant variant = null, IAssetStore store = null)
    {
        var steps = new List<IModelCommand>();
        var warnings = new List<string>();
        var inserted = new List<Slide>();
        // Out-of-range indexes are dropped and duplicates collapsed. Slides are inserted in
        // ascending sample order, whatever order the caller gave.
        var indexes = sampleIndexes.Where(i => i >= 0 && i < pkg.Samples.Count).Distinct().OrderBy(i => i).ToList();
        variant ??= DefaultVariant(pkg);
        // In MatchProject mode, neither the feedback master nor the content master's media is
        // imported, since only the slides are added. Theme font embeds are still remapped.
        var d = Import(pkg, variant, mode == InsertDesignMode.KeepSourceDesign, target: p, store: store, remapMasterAssets: mode == InsertDesignMode.KeepSourceDesign);
        warnings.AddRange(d.Warnings);
        // This is the package's own master, not the imported clone. Sample LayoutIds still carry
        // the package ids, which this lookup needs.
        var matchMaster = pkg.Masters.First(m => m.Kind == MasterKind.Content);
        var projectLayouts = p.Masters.Where(m => m.Kind == MasterKind.Content).SelectMany(m => m.Layouts).Where(l => l.Mode == SlideLayoutMode.Responsive).ToList();
        if (mode == InsertDesignMode.KeepSourceDesign)
        {
            foreach (var t in d.Themes) steps.Add(ThemeCommands.AddTheme(p, t));
            steps.Add(ThemeCommands.InsertMaster(p, d.Content));
            if (d.Feedback != null) steps.Add(ThemeCommands.InsertMaster(p, d.Feedback));
        }
        foreach (var i in indexes)
        {
            var s = CopySample(d, pkg.Samples[i]);
            if (mode == InsertDesignMode.KeepCurrentDesign)
            {
                // Without a matching layout, the project's default responsive layout is used,
                // then its first responsive one.
                var origin = matchMaster.Layouts.FirstOrDefault(l => l.Id == pkg.Samples[i].Slide.LayoutId);
                // The role-based match is tried first. A sample with no layout, or one not in the
                // content master, goes straight to the fallbacks.
                SlideLayout target = origin == null ? null : TemplateRemapper.FindTarget(origin, projectLayouts).Match;
                if (target == null)
                {
                    var def = p.FindLayout(p.DefaultLayoutId);
                    // The default layout is accepted only if it is responsive. Otherwise the first
                    // responsive content layout in the project is used.
                    target = def?.Mode == SlideLayoutMode.Responsive ? def : projectLayouts.FirstOrDefault();
                }
                if (target == null) { s.LayoutId = null; warnings.Add($"No layout in the project fits '{s.Name}'; it was inserted without one."); }
                else Retarget(p, s, origin, target);
            }
            inserted.Add(s);
        }
        RemapSlideAssets(d, inserted, p, store);
        // This covers every asset the import created: master media in KeepSourceDesign mode, plus
        // sample media in either mode.
        foreach (var a in d.NewAssets) steps.Add(ModelCommands.AddAsset(p, a));
        // A negative index appends. A larger one is clamped to the end, and consecutive slides
        // follow in order.
        int at = index < 0 ? scene.Slides.Count : Math.Min(index, scene.Slides.Count);
        foreach (var s in inserted) steps.Add(ModelCommands.AddSlide(scene, s, at++));
        // A sync runs at both ends. Steps execute in order and undo in reverse, so the theme state
        // is re-synced last whichever direction runs.
        steps.Insert(0, new DelegateCommand("sync", () => ThemeCommands.SyncAll(p), () => ThemeCommands.SyncAll(p)));
        steps.Add(new DelegateCommand("sync", () => ThemeCommands.SyncAll(p), () => ThemeCommands.SyncAll(p)));
        return (new ThemeStep(new CompositeCommand(inserted.Count == 1 ? "Insert Slide from Template" : $"Insert {inserted.Count} Slides from Template", steps)), inserted, warnings);
    }

    /// <summary>Moves <paramref name="slide"/> onto <paramref name="target"/>, remapping each
    /// object's placeholder by ROLE and freezing whatever has no counterpart. Runs
    /// untracked: this edit is not on the command stack.</summary>
    /// <returns>The reconciliation, so a caller can report what was frozen; the layout is
    /// changed either way.</returns>
    public static LayoutApplyResult Retarget(Project p, Slide slide, SlideLayout oldLayout, SlideLayout target)
    {
        LayoutApplyResult r = null;
        LayoutApplier.Untracked(() =>
        {
            // Each target placeholder can be claimed only once. Two objects with the same kind do
            // not land in the same slot.
            var used = new HashSet<int>();
            // The object list is copied first, because the loop changes the objects it walks.
            foreach (var o in slide.AllObjects().Where(o => o.PlaceholderIdx != null).ToList())
            {
                // Without an old layout, or a placeholder found on it, the kind is unknown and the
                // object is frozen.
                var kind = oldLayout?.FindPlaceholder(o.PlaceholderIdx.Value)?.Kind;
                var match = kind == null ? null : LayoutApplier.MatchPlaceholder(kind.Value, o.PlaceholderIdx.Value, target, used);
                if (match == null) LayoutApplier.Freeze(o);
                else { used.Add(match.Idx); o.PlaceholderIdx = match.Idx; }
            }
            slide.LayoutId = target.Id;
            r = LayoutApplier.Reapply(p, slide);
        });
        return r;
    }

    // ------------------------------------------------------------------
    // Change a project's template
    // ------------------------------------------------------------------
    /// <summary>Computes the per-slide plan for switching <paramref name="p"/> to
    /// <paramref name="pkg"/>, without changing anything — so the UI can show the plan
    /// and let the author adjust it before committing. <paramref name="variant"/> defaults to
    /// the template's default; it is imported (baked) for the variant colours, then discarded.</summary>
    public static (ImportedDesign Design, RemapPlan Plan) PlanChange(Project p, TemplatePackage pkg, TemplateVariant variant, RemapOptions options = null, IAssetStore store = null)
    {
        var d = Import(pkg, variant ?? DefaultVariant(pkg), includeFeedback: true, target: p, store: store);
        return (d, TemplateRemapper.Plan(p, d.Content, d.Feedback, options));
    }

    /// <summary>Commits a (possibly UI-edited) plan: appends the incoming masters and their
    /// themes, re-points every slide at its mapped layout, carries feedback-master layer
    /// references across, and updates the template identity — one undoable step. With
    /// <paramref name="removeUnusedOldMasters"/>, any *other* master left without a single slide
    /// is removed in the same step; the checkbox in the confirm sheet drives it.</summary>
    public static IModelCommand ChangeTemplate(Project p, ImportedDesign design, RemapPlan plan, bool removeUnusedOldMasters = false)
    {
        var cmds = new List<IModelCommand> { new DelegateCommand("sync", () => ThemeCommands.SyncAll(p), () => ThemeCommands.SyncAll(p)) };
        foreach (var t in design.Themes) cmds.Add(ThemeCommands.AddTheme(p, t));
        // The new masters go to the front, content at 0 and feedback at 1, ahead of the old ones.
        cmds.Add(new InsertItemCommand<SlideMaster>(p.Masters, design.Content, 0, "Insert Master"));
        if (design.Feedback != null) cmds.Add(new InsertItemCommand<SlideMaster>(p.Masters, design.Feedback, 1, "Insert Master"));
        foreach (var a in design.NewAssets) cmds.Add(ModelCommands.AddAsset(p, a));
        foreach (var (slide, layout) in plan.Assignments)
            // Wipe-on-change: switching a project's template is a wholesale restructure,
            // and mapping content slots by position invents wrong content — prompt text "filling"
            // a content box, or the old template's bullets pasted into a new layout.
            cmds.Add(new LayoutCommand(p, slide, layout, LayoutCommand.Mode.Apply, null));
        // Feedback-layer references move to the mapped feedback layouts.
        var fb = plan.Rows.Where(r => r.IsFeedback && r.New != null).ToDictionary(r => r.Old.Id, r => r.New.Id);
        if (fb.Count > 0)
        {
            // Old layer ids are captured now, when the command is built, so undo can restore them.
            // The layer list is also fixed at that point.
            var layers = p.AllSlides().SelectMany(s => s.AllLayers()).Where(l => l.LayoutId != null && fb.ContainsKey(l.LayoutId)).Select(l => (l, old: l.LayoutId)).ToList();
            cmds.Add(new DelegateCommand("Re-point feedback layers", () => { foreach (var (l, old) in layers) l.LayoutId = fb[old]; }, () => { foreach (var (l, old) in layers) l.LayoutId = old; }));
        }
        var def = design.Content.Layouts.FirstOrDefault(l => l.TypeKey == "titleContent")?.Id;
        if (def != null) cmds.Add(ThemeCommands.SetDefaultLayout(p, def));
        var oldInfo = p.Template;
        var newInfo = new ProjectTemplateInfo { Id = design.Package.Manifest.Id, Name = design.Package.Manifest.Name, Variant = design.Variant?.Name };
        cmds.Add(new DelegateCommand("Template info", () => p.Template = newInfo, () => p.Template = oldInfo));
        // Optionally drop any other master no slide references any more — checked at commit
        // today. A feedback master stays put while new slides still point at its layouts
        // (wiping layer references belongs to a different gesture); other still-referenced
        // masters are kept, never silently broken.
        if (removeUnusedOldMasters)
        {
            // Slides being moved no longer hold on to their old master, so they don't count as
            // referencing it.
            var moved = plan.Assignments.Select(a => a.Slide).ToHashSet();
            // Masters marked Preserve are never removed, and neither are the incoming ones.
            var unused = p.Masters.Where(m => m != design.Content && m != design.Feedback && !m.Preserve).ToList();
            foreach (var m in unused)
                if (!p.AllSlides().Any(s => !moved.Contains(s) && s.LayoutId != null && m.Layouts.Any(l => l.Id == s.LayoutId))
                    && !(m.Kind == MasterKind.Feedback && fb.Count == 0 && p.AllSlides().SelectMany(s => s.AllLayers()).Any(l => m.Layouts.Any(x => x.Id == l.LayoutId))))
                    cmds.Add(new RemoveItemCommand<SlideMaster>(p.Masters, m, "Remove Master"));
        }
        cmds.Add(new DelegateCommand("sync", () => ThemeCommands.SyncAll(p), () => ThemeCommands.SyncAll(p)));
        return new ThemeStep(new CompositeCommand($"Change Template to '{design.Package.Manifest.Name}'", cmds));
    }
    // ------------------------------------------------------------------
    // Save as template
    // ------------------------------------------------------------------
    public sealed record SaveOptions
    {
        public string Name { get; init; } = "My Template";
        public string Description { get; init; } = "";
        public string Author { get; init; } = "";
        public string License { get; init; } = "";
        public IReadOnlyList<string> Categories { get; init; } = [];
        public IReadOnlyList<string> Tags { get; init; } = [];
        /// <summary>Null = all content masters.</summary>
        public IReadOnlyCollection<string> MasterIds { get; init; }
        public IReadOnlyList<string> SlideIds { get; init; }
        public bool StripTriggers { get; init; } = true;
        public bool IncludeMedia { get; init; }
    }

    public sealed record SaveResult(TemplatePackage Package, IReadOnlyList<string> Skipped, IReadOnlyList<string> Warnings);

    public static SaveResult SaveAsTemplate(Project p, SaveOptions o, IAssetStore store = null)
    {
        var skipped = new List<string>();
        var warnings = new List<string>();
        var pkg = new TemplatePackage
        {
            Manifest = new TemplateManifest
            {
                Id = Ids.New(), Name = o.Name, Description = o.Description, Author = o.Author, License = o.License,
                Categories = [.. o.Categories], Tags = [.. o.Tags], CreatedUtc = DateTime.UtcNow,
            },
        };
        var masters = p.Masters.Where(m => o.MasterIds == null || o.MasterIds.Contains(m.Id)).ToList();
        if (!masters.Any(m => m.Kind == MasterKind.Content)) throw new InvalidOperationException("Choose at least one content master.");
        ProjectThemes.SyncLegacy(p);
        var layoutMap = new Dictionary<string, string>();
        foreach (var m in masters)
        {
            // The copy gets fresh ids, so the saved package shares no ids with the project. Its
            // layouts are paired with the project's, so samples can be pointed at the copies.
            var c = ModelCloner.Clone(m, newIds: true);
            PairLayouts(m, c, layoutMap);
            if (m.Kind == MasterKind.Content)
            {
                foreach (var l in c.Layouts.ToList())
                    if (l.Mode != SlideLayoutMode.Responsive || l.Skeleton == null) { c.Layouts.Remove(l); skipped.Add($"Layout '{l.Name}' (not responsive)"); }
                // A missing TypeKey is derived from the matching name, falling back to the display
                // name. The matching name then defaults to the display name.
                foreach (var l in c.Layouts) { l.TypeKey ??= LayoutTypeKeys.FromName(l.MatchingName ?? l.Name); l.MatchingName ??= l.Name; }
                // The checks EVERY template must pass wherever it lands: a main slide to build
                // from, and an opener even at position one.
                foreach (var key in new[] { "title", "blank" })
                    if (!c.Layouts.Any(l => l.TypeKey == key))
                    {
                        var add = TemplateLayoutCatalog.Create(key, null);
                        // The suffix avoids a name clash when a layout already has the catalogue
                        // name but a different role.
                        add.Name = c.Layouts.Any(l => l.Name == add.Name) ? add.Name + " (template)" : add.Name;
                        c.Layouts.Add(add);
                        warnings.Add($"Added a '{add.Name}' layout so the template is complete.");
                    }
                // Two layouts can no longer share a role; demote the weaker copies rather than
                // refusing to save — topic-organised masters naturally carry seven 'quote's.
                foreach (var g in c.Layouts.Where(l => l.TypeKey != null).GroupBy(l => l.TypeKey).Where(g => g.Count() > 1))
                    foreach (var l in g.Skip(1)) l.TypeKey = null;
            }
            var theme = (p.ThemeLibrary.Find(m.ThemeId) ?? ProjectThemes.Primary(p)).Clone(keepIds: false);
            if (!pkg.Themes.Any(t => t.Id == theme.Id)) { theme.BuiltIn = false; theme.LegacyBound = false; pkg.Themes.Add(theme); }
            c.ThemeId = theme.Id;
            pkg.Masters.Add(c);
        }
        var layoutIds = pkg.AllLayouts().Select(l => l.Id).ToHashSet();
        foreach (var id in o.SlideIds ?? [])
        {
            var s = p.FindSlide(id);
            if (s == null) continue;
            if (s.Mode != SlideLayoutMode.Responsive) { skipped.Add($"Slide '{s.Name}' (not responsive)"); continue; }
            var c = ModelCloner.Clone(s, false, layoutMap);
            if (c.LayoutId != null && !layoutIds.Contains(c.LayoutId)) c.LayoutId = null;
            if (o.StripTriggers) foreach (var l in c.AllLayers()) l.Triggers.Clear();
            pkg.Samples.Add(new TemplateSample { Slide = c, Kind = KindOf(c, pkg) });
        }
        // Gather referenced assets.
        var used = new HashSet<string>();
        foreach (var m in pkg.Masters)
        {
            if (m.BackgroundAssetId != null) used.Add(m.BackgroundAssetId);
            Objs(m.Decorations);
            foreach (var l in m.Layouts) { if (l.BackgroundAssetId != null) used.Add(l.BackgroundAssetId); Objs(l.Decorations); if (l.Skeleton != null) Objs([l.Skeleton]); }
        }
        foreach (var s in pkg.Samples) { if (s.Slide.BackgroundAssetId != null) used.Add(s.Slide.BackgroundAssetId); foreach (var l in s.Slide.AllLayers()) Objs(l.Objects); }
        foreach (var t in pkg.Themes) foreach (var f in new[] { t.Fonts.Major.EmbedAssetId, t.Fonts.Minor.EmbedAssetId }) if (f != null) used.Add(f);
        void Objs(IEnumerable<SlideObject> objs)
        {
            foreach (var o2 in objs.SelectMany(x => x.SelfAndDescendants()))
            {
                if (o2 is ImageObject { AssetId: { } image }) used.Add(image);
                // Images and other media are always gathered. Video and audio are gathered only
                // with IncludeMedia, while video posters are always kept.
                if (o2 is MediaObject { AssetId: { } media } && (o.IncludeMedia || o2 is not (VideoObject or AudioObject))) used.Add(media);
                if (o2 is VideoObject { PosterAssetId: { } poster }) used.Add(poster);
            }
        }
        foreach (var id in used)
        {
            var a = p.FindAsset(id);
            if (a == null || store == null || !store.Exists(a)) { warnings.Add("An asset used by the template could not be read and was left out."); continue; }
            var ext = Path.GetExtension(a.FileName).ToLowerInvariant();
            if (!TemplateSanitizer.AssetExtensions.Contains(ext)) { warnings.Add($"Asset '{a.OriginalName}' has an unsupported type and was left out."); continue; }
            // This repeats the media rule by asset kind, so video and audio reached through other
            // references are also left out without IncludeMedia.
            if ((a.Kind is AssetKind.Video or AssetKind.Audio) && !o.IncludeMedia) continue;
            using var s = store.OpenRead(a);
            using var ms = new MemoryStream();
            s.CopyTo(ms);
            pkg.Assets.Add(new Asset { Id = a.Id, FileName = a.FileName, OriginalName = a.OriginalName, Kind = a.Kind, ContentType = a.ContentType, Size = ms.Length });
            // Bytes are keyed by file name, the same key Import uses to read them back.
            pkg.AssetData[a.FileName] = ms.ToArray();
        }
        // Variants.
        var first = pkg.Themes[0];
        // The first variant is the base theme with no theme variant applied. It becomes the
        // default.
        pkg.Variants.Add(new TemplateVariant { Name = first.Name, ThemeId = first.Id });
        foreach (var v in first.Variants)
            pkg.Variants.Add(new TemplateVariant { Name = v.Name, ThemeId = first.Id, ThemeVariantId = v.Id, Mode = v.Kind switch { VariantKind.Dark => "dark", VariantKind.HighContrast => "hc", _ => "light" } });
        pkg.Manifest.DefaultVariantId = pkg.Variants[0].Id;
        var report = TemplateValidator.Validate(pkg);
        // The package is built fully before validation. An invalid result throws instead of
        // returning a partial package.
        if (!report.IsValid) throw new InvalidOperationException("The template is not valid: " + string.Join(" ", report.Errors));
        warnings.AddRange(report.Warnings);
        return new(pkg, skipped, warnings);
    }

    static string KindOf(Slide s, TemplatePackage pkg)
    {
        var role = pkg.AllLayouts().FirstOrDefault(x => x.Id == s.LayoutId)?.Role;
        // Title and section layouts both map to "section". Slides with no layout, or an unknown
        // role, count as "content".
        return role switch { LayoutRole.Title or LayoutRole.Section => "section", LayoutRole.Quiz => "question", LayoutRole.Results => "results", _ => "content" };
    }
}
