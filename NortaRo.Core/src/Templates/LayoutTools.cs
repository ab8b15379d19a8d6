using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;

namespace NortaRo.Core.Templates;

/// <summary>
/// One row of the master's layout vocabulary: either a canonical type with its existing layout, or a
/// canonical type the master doesn't have yet (<see cref="IsVirtual"/> — materialised on first use).
/// </summary>
public sealed record LayoutVocabularyEntry(string Key, string Name, string Group, LayoutRole Role, SlideLayout? Existing)
{
    /// <summary>
    /// A virtual entry has no backing layout until Materialize creates it.
    /// </summary>
    public bool IsVirtual => Existing == null;
}

/// <summary>
/// Layout maintenance commands for a master: vocabulary, materialising canonical types, footer toggles,
/// unused-layout cleanup, copying layouts between masters and setting a layout's type key.
/// </summary>
public static class LayoutTools
{
    /// <summary>Footers-only filter: footer text, page number and date — not the body placeholders.</summary>
    public static bool IsFooterKind(PlaceholderKind k) => k is PlaceholderKind.Footer or PlaceholderKind.SlideNumber or PlaceholderKind.Date;

    /// <summary>The style a new layout's default geometry derives from: the theme's radius.md,
    /// gap-default, and ContentMaxWidth capped at 1120. Themeless masters get the fallbacks (radius 8, default style otherwise).</summary>
    public static TemplateStyle StyleFromTheme(CourseTheme? t)
    {
        if (t == null) return new TemplateStyle();
        // If the theme has no "md" radius, 8 is used instead.
        double radius = t.Tokens.Radius.TryGetValue("md", out var r) ? r : 8;
        // The content width is capped at 1120, even when the theme allows a wider one.
        return new TemplateStyle { Radius = radius, Gap = t.Tokens.GapDefault, ContentMax = Math.Min(1120, t.Tokens.ContentMaxWidth) };
    }

    /// <summary>Every canonical type with its layout if the master has one, in canonical order — plus any custom
    /// layouts the master has that no canonical type claims. Virtual entries are created on first use (Materialize).</summary>
    public static IReadOnlyList<LayoutVocabularyEntry> Vocabulary(SlideMaster master)
    {
        var entries = new List<LayoutVocabularyEntry>();
        var used = new HashSet<SlideLayout>();
        foreach (var info in LayoutTypeKeys.All)
        {
            // Only the first layout of each type is claimed. Further layouts with the same key
            // fall through to the Custom group below.
            var l = master.Layouts.FirstOrDefault(x => string.Equals(x.TypeKey, info.Key, StringComparison.OrdinalIgnoreCase));
            if (l != null) used.Add(l);
            // An existing layout's own name and role take precedence over the catalog defaults.
            entries.Add(new LayoutVocabularyEntry(info.Key, l?.Name ?? info.Name, info.Group, l?.Role ?? info.Role, l));
        }
        // Layouts no canonical type claimed — keyed by their own TypeKey (or "cust"), name as-is, group "Custom".
        foreach (var l in master.Layouts.Where(l => !used.Contains(l))) entries.Add(new LayoutVocabularyEntry(l.TypeKey ?? "cust", l.Name, "Custom", l.Role, l));
        return entries;
    }

    /// <summary>
    /// Returns the command that makes <paramref name="typeKey"/> exist in <paramref name="master"/> (creating a
    /// never-built canonical type with <paramref name="style"/>'s geometry — default <see cref="StyleFromTheme"/>),
    /// wrapped in a ThemeStep, plus the layout it ended up with either way.
    /// </summary>
    public static (IModelCommand Command, SlideLayout Layout) Materialize(Project p, SlideMaster master, string typeKey, TemplateStyle? style = null)
    {
        var existing = master.Layouts.FirstOrDefault(l => string.Equals(l.TypeKey, typeKey, StringComparison.OrdinalIgnoreCase));
        // When the type already exists, a no-op command is still returned, so callers can run and
        // undo it the same way in every case.
        if (existing != null) return (new DelegateCommand("No change", () => { }, () => { }), existing);

        var layout = TemplateLayoutCatalog.Create(typeKey, style ?? StyleFromTheme(p.ThemeLibrary.Find(master.ThemeId)));
        var baseName = layout.Name; int numeral = 2;
        // The numeral climbs until no name on the master matches, ignoring case. "Section" becomes
        // "Section 2", then "Section 3", and so on.
        while (master.Layouts.Any(l => string.Equals(l.Name, layout.Name, StringComparison.OrdinalIgnoreCase))) { layout.Name = $"{baseName} {numeral}"; numeral++; }   // keep layout names unique
        return (new ThemeStep(new CompositeCommand($"Add Layout '{layout.Name}'", [ThemeCommands.InsertLayout(master, layout)])), layout);
    }

    // ---- footers ---------------------------------------------------------------------------------------------

    /// <summary>
    /// Every (node, its containing zone) pair in a tree whose placeholder index matches one of the footer-kind
    /// placeholders on the layout.
    /// </summary>
    private static IEnumerable<(SlideObject Node, ContainerObject? Zone)> FooterNodes(SlideLayout layout, SlideObject tree)
    {
        var kinds = layout.Placeholders.Where(p => IsFooterKind(p.Kind)).Select(p => p.Idx).ToHashSet();
        foreach (var n in tree.SelfAndDescendants().Where(n => n.PlaceholderIdx is int i && kinds.Contains(i)))
            yield return (n, tree.SelfAndDescendants().OfType<ContainerObject>().FirstOrDefault(c => c.Children.Contains(n)));
    }

    /// <summary>True iff at least one footer placeholder the layout has is currently Visible.</summary>
    public static bool LayoutHasFooters(SlideLayout layout) => layout.Placeholders.Any(p => IsFooterKind(p.Kind) && p.Visible);

    /// <summary>Toggle every footer-kind Placeholder on a layout AND every skeleton node bound to one (with its zone),
    /// as one undo entry.</summary>
    public static IModelCommand SetLayoutFooters(SlideLayout layout, bool on)
    {
        // The prior Visible and Hidden values are captured when the command is built, not when it
        // runs, so undo restores the state as it was at creation time.
        var phs = layout.Placeholders.Where(p => IsFooterKind(p.Kind)).Select(p => (P: p, was: p.Visible)).ToList();
        var nodes = layout.Skeleton == null
            ? new List<(SlideObject Node, bool was)>()
            : FooterNodes(layout, layout.Skeleton).SelectMany(x => x.Zone == null ? new[] { x.Node } : new[] { x.Node, (SlideObject)x.Zone }).Distinct().Select(n => (N: n, was: n.Hidden)).ToList();
        return new ThemeStep(new DelegateCommand(on ? "Show Footers" : "Hide Footers",
            () => { foreach (var (p, _) in phs) p.Visible = on; foreach (var (n, _) in nodes) n.Hidden = !on; },
            () => { foreach (var (p, was2) in phs) p.Visible = was2; foreach (var (n, was2) in nodes) n.Hidden = was2; }));
    }

    /// <summary>The per-selected-slide footer verb: every object on the slides' layers that is bound to a footer
    /// placeholder of its slide's layout (and its containing zone) gets Hidden set to match, as one undo entry.
    /// Empty when no such object exists.</summary>
    public static IModelCommand SetSlideFooters(Project p, IEnumerable<Slide> slides, bool on)
    {
        var changes = new List<(SlideObject n, bool was)>();
        foreach (var s in slides)
        {
            var sl = p.FindLayout(s.LayoutId);
            // Slides whose layout cannot be found are skipped, so they contribute no changes. If
            // nothing matches, the command's do and undo are empty.
            if (sl == null) continue;
            foreach (var layer in s.AllLayers())
                foreach (var root in layer.Objects)
                    foreach (var (node, zone) in FooterNodes(sl, root))
                    {
                        // Each node is added once per footer placeholder match, with no duplicate
                        // check. Each is set to the same value, so repeats do no harm.
                        changes.Add((node, node.Hidden));
                        // A zone holding several footer nodes, or reached again from another
                        // slide, is recorded only once, so undo restores its first captured Hidden
                        // value.
                        if (zone != null && !changes.Any(c => c.n == zone)) changes.Add((zone, zone.Hidden));
                    }
        }
        // Unlike the layout toggle, this is not wrapped in a ThemeStep, because it changes slide
        // content rather than the master.
        return new DelegateCommand(on ? "Show Footers" : "Hide Footers",
            () => { foreach (var (n, _) in changes) n.Hidden = !on; },
            () => { foreach (var (n, was) in changes) n.Hidden = was; });
    }

    // ---- unused / remove -------------------------------------------------------------------------------------

    /// <summary>
    /// Layouts on the master that are neither any slide's <c>LayoutId</c> nor any layer's <c>Layer.LayoutId</c>
    /// anywhere in the project, and also not the project's <c>DefaultLayoutId</c>.
    /// </summary>
    public static IReadOnlyList<SlideLayout> UnusedLayouts(Project p, SlideMaster master)
    {
        // Both a slide's own LayoutId and any layer's LayoutId count as a use; null ids are
        // dropped so that a layer without a layout never matches.
        var used = p.AllSlides().Select(s => s.LayoutId).Concat(p.AllSlides().SelectMany(s => s.AllLayers()).Select(l => l.LayoutId!)).Where(i => i != null).ToHashSet();
        // The project's default layout is kept even when no slide uses it, so that it can never be
        // removed as unused.
        return master.Layouts.Where(l => !used.Contains(l.Id) && l.Id != p.DefaultLayoutId).ToList();
    }

    /// <summary>Multiple unused layouts in one press — one undo entry.</summary>
    public static IModelCommand RemoveUnusedLayouts(Project p, SlideMaster master)
    {
        // Every removal is collected into one composite, so a single undo brings back all the
        // deleted layouts.
        var removes = UnusedLayouts(p, master).Select(l => (IModelCommand)new RemoveItemCommand<SlideLayout>(master.Layouts, l, "Delete Layout")).ToList();
        return new ThemeStep(new CompositeCommand("Remove Unused Layouts", removes));
    }

    // ---- copy a layout across to another master --------------------------------------------------------------

    /// <summary>
    /// Copy any layout (typed or custom) to <paramref name="target"/> under a free name, untouched otherwise.
    /// Returns the command (a ThemeStep) alongside the new layout, so the caller can select it.
    /// </summary>
    public static (IModelCommand Command, SlideLayout Layout) CopyLayoutToMaster(SlideLayout layout, SlideMaster target)
    {
        var copy = ModelCloner.Clone(layout, true);
        var baseName = layout.Name; int numeral = 2;
        // The loop starts from the source name. A copy of "Title" on a master that already has
        // "Title" and "Title 2" becomes "Title 3".
        while (target.Layouts.Any(l => string.Equals(l.Name, copy.Name, StringComparison.OrdinalIgnoreCase))) { copy.Name = $"{baseName} {numeral}"; numeral++; }   // free name on the target too
        // A typed layout brings its TypeKey along unless the target already has a layout of that type.
        if (target.Layouts.Any(l => l.TypeKey != null && l.TypeKey == copy.TypeKey)) copy.TypeKey = null;
        return (new ThemeStep(ThemeCommands.InsertLayout(target, copy)), copy);
    }

    /// <summary>Set (or clear, on "cust" or null) a layout's canonical type key.</summary>
    public static IModelCommand SetTypeKey(SlideLayout layout, string? key) => new ThemeStep(SetPropertyCommand.Create(layout, nameof(SlideLayout.TypeKey), () => layout.TypeKey, v => layout.TypeKey = v, key == "cust" ? null : key, "Set Layout Type"));
}
