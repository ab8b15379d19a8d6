using System.Collections.ObjectModel;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;

namespace NortaRo.Core.Responsive;

/// <summary>
/// Layouts (PowerPoint model), responsive edition.
///
/// A responsive layout may carry a <b>skeleton</b>: a container tree holding placeholder nodes.
///
/// Applying a layout copies its placeholder nodes in as ordinary, normal nodes. A copied node is
/// identified not by where it is but by carrying the role number in <see cref="SlideObject.PlaceholderIdx"/>.
/// On a responsive slide the copies land in the slide's root container; on a fixed slide they land
/// at the back of the base layer.
///
/// Ownership: what the author sets is recorded in <see cref="SlideObject.OverriddenProps"/>; every
/// other overridable value tracks the layout (see <see cref="SyncInherited"/>). Nodes whose role has
/// no match in the new layout are frozen (<see cref="Freeze"/>): plain objects, overrides cleared.
///
/// Applying a layout merges — every role the destination lacks is created, and anything already
/// there is kept.
/// </summary>
public static class LayoutApplier
{
    /// <summary>Placeholder kinds that are not materialised as nodes of their own from the layout's
    /// placeholder list.</summary>
    private static readonly HashSet<PlaceholderKind> s_noInstance = new()
    {
        PlaceholderKind.Date, PlaceholderKind.Footer, PlaceholderKind.SlideNumber,
        PlaceholderKind.Quiz, PlaceholderKind.Chart, PlaceholderKind.CutOut,
        PlaceholderKind.WebEmbed, PlaceholderKind.Table
    };

    /// <summary>Whether a role of the layout can take an existing node: any kind outside
    /// <see cref="s_noInstance"/>, any role with a template, or a footer-area role that the
    /// layout's skeleton supplies.</summary>
    private static bool CanInstance(SlideLayout layout, Placeholder p) =>
        !s_noInstance.Contains(p.Kind) || p.Template is not null
        || (layout.Skeleton is not null
            && p.Kind is PlaceholderKind.Date or PlaceholderKind.Footer or PlaceholderKind.SlideNumber
            && layout.SourceFor(p.Idx) is not null);

    /// <summary>Whether a node of kind <paramref name="a"/> may satisfy a role of kind
    /// <paramref name="b"/>. Title and body are interchangeable slots that both carry text.</summary>
    public static bool KindsCompatible(PlaceholderKind a, PlaceholderKind b) =>
        a == b || (a is PlaceholderKind.Title or PlaceholderKind.Body
                   && b is PlaceholderKind.Title or PlaceholderKind.Body);

    /// <summary>Finds the layout's unclaimed instance of <paramref name="kind"/>: exactly @(idx),
    /// else any of the role, else the same idx, else a compatible kind (title/body interchangeable).
    /// <paramref name="claimed"/> holds the role numbers already taken, which this skips.</summary>
    public static Placeholder? MatchPlaceholder(PlaceholderKind kind, int idx, SlideLayout target, ISet<int> claimed)
    {
        // Candidates are ordered by role number, so within each tier below the lowest free idx
        // wins and repeated calls with the same claimed set pick the same role.
        var candidates = target.Placeholders.Where(p => !claimed.Contains(p.Idx) && CanInstance(target, p))
                                             .OrderBy(p => p.Idx).ToList();
        // Tiers run from strictest to loosest: same kind and same idx keeps a node on its own
        // role, and only when no role of the same kind is free does title/body interchange apply.
        return candidates.FirstOrDefault(p => p.Kind == kind && p.Idx == idx)
            ?? candidates.FirstOrDefault(p => p.Kind == kind)
            ?? candidates.FirstOrDefault(p => p.Idx == idx && KindsCompatible(p.Kind, kind))
            ?? candidates.FirstOrDefault(p => KindsCompatible(p.Kind, kind));
    }

    /// <summary>Runs <paramref name="action"/> with this thread's untracked flag raised, so the
    /// writes it performs are seen as layout syncing (see <see cref="Syncing"/>).</summary>
    public static void Untracked(Action action)
    {
        // A counter rather than a bool, so nested Untracked calls (Apply calls SyncInherited,
        // which raises it again) leave the flag up until the outermost call unwinds.
        s_untracked++;
        // The decrement sits in finally so an exception from the action cannot leave this thread
        // reporting Syncing forever.
        try { action(); } finally { s_untracked--; }
    }

    /// <summary>Whether this thread's writes should go untracked — see <see cref="Untracked"/>.</summary>
    public static bool Syncing => s_untracked > 0;

    /// <summary>Nesting depth of <see cref="Untracked"/> on this thread.</summary>
    [ThreadStatic] private static int s_untracked;

    /// <summary>Applies a layout to a slide. Merging: existing placeholder nodes are remapped to the
    /// new layout's roles or frozen, and missing roles are added.</summary>
    public static LayoutApplyResult Apply(Project project, Slide slide, SlideLayout layout)
    {
        // The result is captured through the closure because Untracked takes an Action; it is
        // always assigned before Untracked returns unless ApplyCore throws.
        LayoutApplyResult result = null!;
        Untracked(() => result = ApplyCore(project, slide, layout));
        return result;
    }

    private static LayoutApplyResult ApplyCore(Project project, Slide slide, SlideLayout layout)
    {
        // The old layout must be looked up before LayoutId is overwritten, since the old
        // placeholder kinds are needed to remap nodes below.
        var oldLayout = project.FindLayout(slide.LayoutId);
        slide.LayoutId = layout?.Id;

        var adopted = new List<SlideObject>();   // rendering or placeholder index changes
        var frozen = new List<SlideObject>();    // converted to local nodes
        var warnings = new List<string>();

        // Snapshot taken before AddMissing runs, so the remap loop only visits nodes that were on
        // the slide before this call.
        var nodes = slide.AllObjects().Where(o => o.PlaceholderIdx is not null).ToList();
        var claimed = new HashSet<int>();
        // Roles are pre-claimed only when the same layout is reapplied; with a new layout claimed
        // starts empty and fills as nodes are matched in slide order.
        if (layout is not null)
            foreach (var o in nodes.Where(o => ReferenceEquals(layout, oldLayout)
                                              && layout.FindPlaceholder(o.PlaceholderIdx!.Value) is not null))
                claimed.Add(o.PlaceholderIdx!.Value);
        // Re-applying the current layout skips remapping entirely, so no node is frozen or
        // renumbered in that case.
        var layoutChanged = !ReferenceEquals(layout, oldLayout);
        if (layoutChanged)
        {
            foreach (var o in nodes)
            {
                // A node whose idx has no role in the old layout (or when there was no old layout)
                // gets a null kind and is frozen rather than guessed at.
                var kind = oldLayout?.FindPlaceholder(o.PlaceholderIdx!.Value)?.Kind;
                var dest = (layout is null || kind is null) ? null
                         : MatchPlaceholder(kind.Value, o.PlaceholderIdx!.Value, layout, claimed);
                if (dest is null)
                {
                    Freeze(o);
                    frozen.Add(o);
                    continue;
                }
                // Claiming before the next node is matched stops two nodes from landing on the
                // same role.
                claimed.Add(dest.Idx);
                if (o.PlaceholderIdx != dest.Idx)
                    adopted.Add(o);
                // The idx is written even when unchanged; only an actual renumbering counts as
                // adopted.
                o.PlaceholderIdx = dest.Idx;
            }
        }
        // A null layout adds nothing; existing placeholder nodes were already frozen by the loop
        // above.
        var placed = layout is null ? new List<(ObservableCollection<SlideObject>, SlideObject)>()
                                    : AddMissing(project, slide, layout, warnings);

        // Runs after remapping and adding, so renumbered and new nodes pick up values from their
        // new roles.
        SyncInherited(project, slide);

        return new LayoutApplyResult(placed, adopted, frozen, warnings);
    }

    // ---- Reapply ----

    /// <summary>Re-materialises a slide's existing layout: adds anything the layout now defines
    /// that the slide doesn't have.</summary>
    public static LayoutApplyResult Reapply(Project project, Slide slide)
    {
        LayoutApplyResult result = null!;
        Untracked(() => result = ReapplyCore(project, slide));
        return result;
    }

    /// <summary>Like <see cref="ApplyCore"/> but without remapping existing nodes.</summary>
    private static LayoutApplyResult ReapplyCore(Project project, Slide slide)
    {
        var layout = project.FindLayout(slide.LayoutId);
        var warnings = new List<string>();
        var placed = layout is null ? new List<(ObservableCollection<SlideObject>, SlideObject)>()
                                    : AddMissing(project, slide, layout, warnings);
        SyncInherited(project, slide);
        return new LayoutApplyResult(placed, Array.Empty<SlideObject>(), Array.Empty<SlideObject>(), warnings);
    }

    // ---- Reset (Home → Layout → Reset) ----

    /// <summary>Discards the slide's adaptations of its placeholder nodes: overrides and per-node
    /// style references are cleared, then the layout is reapplied.</summary>
    public static LayoutApplyResult Reset(Project project, Slide slide)
    {
        // Style ids are cleared here, outside the untracked scope that Reapply opens, so these
        // writes are not flagged as syncing.
        foreach (var o in slide.AllObjects().Where(o => o.PlaceholderIdx is not null))
        {
            o.OverriddenProps = null;
            o.Overrides = new BreakpointOverrides();
            o.TextStyleId = null;
            o.ShapeStyleId = null;
        }
        return Reapply(project, slide);
    }

    // ---- Eager materialisation of inherited overrides ----

    /// <summary>Copies the cascade's effective value for each overridable property the author has
    /// not overridden onto the node's base value, for every placeholder or styled node. Values that
    /// only come from the default level are left alone. Runs untracked.</summary>
    public static void SyncInherited(Project project, Slide slide) => Untracked(() => SyncInheritedCore(project, slide));

    private static void SyncInheritedCore(Project project, Slide slide)
    {
        var cx = CascadeContext.For(project, slide);
        // Styled nodes are included too, so a shape style's values reach nodes that are not
        // placeholders.
        foreach (var o in slide.AllObjects().Where(o => o.PlaceholderIdx is not null || o.ShapeStyleId is not null))
            foreach (var p in OverridableProperties.All)
            {
                if (!p.AppliesTo(o)) continue;
                // Author-owned properties are never touched; ClearLocal is what hands one back to
                // the layout.
                if (o.OverriddenProps?.Contains(p.Name) ?? false) continue;
                var (value, src) = LayeredCascade.EffectiveValue(cx, o, p.Name);
                // Default-level values are skipped so the node's base keeps its own value instead
                // of a fallback.
                if (src.Level is ValueLevel.Default) continue;
                // Writing only on change avoids change notifications for values that already
                // match.
                if (!Equals(p.GetBase(o), value))
                {
                    p.SetBase(o, value);
                }
            }
    }

    /// <summary>Copies each layout placeholder template's non-overridden values from the master's
    /// template of the same kind, and its <c>TextStyleId</c> when the layout template has none.</summary>
    public static void SyncTemplates(Project project) => Untracked(() =>
    {
        foreach (var master in project.Masters)
            foreach (var layout in master.Layouts)
                foreach (var ph in layout.Placeholders)
                {
                    if (ph.Template is not { } t) continue;
                    // The first master placeholder of the same kind supplies the values; layout
                    // templates with no such master kind are left as they are.
                    if (master.Placeholders.FirstOrDefault(m => m.Kind == ph.Kind)?.Template is not { } newT) continue;
                    foreach (var p in OverridableProperties.All)
                    {
                        if (!p.AppliesTo(t) || !p.AppliesTo(newT)) continue;
                        if ((t.OverriddenProps?.Contains(p.Name) ?? false)) continue;
                        var want = p.GetBase(newT);
                        if (!Equals(p.GetBase(t), want)) p.SetBase(t, want);
                    }
                    // An existing layout text style is kept; the master's only fills a gap.
                    if (t.TextStyleId is null && newT.TextStyleId is not null) t.TextStyleId = newT.TextStyleId;
                }
    });

    // ---- Adoption and ownership bookkeeping ----

    /// <summary>Records that a node holds the author's own value for a property, so syncing with
    /// the layout leaves it alone.</summary>
    public static void MarkLocal(SlideObject o, string propertyName)
    {
        o.OverriddenProps ??= new();
        if (!o.OverriddenProps.Contains(propertyName)) o.OverriddenProps.Add(propertyName);
    }

    /// <summary>Removes the author's opinion on a property, so the next sync puts the layout's
    /// value on the node again.</summary>
    public static void ClearLocal(SlideObject o, string propertyName)
    {
        o.OverriddenProps?.Remove(propertyName);
        // An empty set is collapsed to null so "no overrides" has one representation, matching
        // Freeze and Reset.
        if (o.OverriddenProps is { Count: 0 }) o.OverriddenProps = null;
    }

    /// <summary>Decouples a node from its layout: it loses its role number and its override
    /// bookkeeping.</summary>
    public static void Freeze(SlideObject o)
    {
        o.PlaceholderIdx = null;
        o.OverriddenProps = null;
    }

    // ---- Merge: add what the slide doesn't have ----

    private static List<(ObservableCollection<SlideObject>, SlideObject)> AddMissing(
        Project project, Slide slide, SlideLayout layout, List<string> warnings)
    {
        var added = new List<(ObservableCollection<SlideObject>, SlideObject)>();
        // Role numbers already on the slide, in any container, are never created again, which is
        // what makes applying a merge.
        var present = slide.AllObjects().Where(o => o.PlaceholderIdx is not null)
                           .Select(o => o.PlaceholderIdx!.Value).ToHashSet();
        var baseLayer = slide.BaseLayer;

        // A fixed slide cannot take a responsive layout's placeholders.
        if (slide.Mode == SlideLayoutMode.Fixed && layout.Mode == SlideLayoutMode.Responsive)
        {
            warnings.Add("The layout is responsive but the slide is fixed; placeholders were not created. Convert the slide to responsive first.");
            return added;
        }
        bool responsive = slide.Mode == SlideLayoutMode.Responsive;
        var root = baseLayer.ResponsiveRoot;
        // Nothing is added without a root, since responsive copies have nowhere to go.
        if (responsive && root is null) { warnings.Add("The responsive slide has no root container."); return added; }

        if (responsive && layout.Skeleton is not null)
        {
            // Only visible roles count; an empty list means every skeleton role is already
            // present.
            var skeletonIdxs = layout.Placeholders.Where(p => p.Visible && !present.Contains(p.Idx))
                                     .Select(p => p.Idx).ToList();
            if (skeletonIdxs.Count == 0) return added;
            // With no placeholders at all the whole skeleton is copied, keeping its container
            // structure.
            if (present.Count == 0)
            {
                // Nothing of the layout exists: the skeleton goes across whole.
                var copy = ModelCloner.CloneObject(layout.Skeleton);
                Normalise(copy, structureOnly: true);
                BlankPrompts(project, slide, copy);
                root.Children.Add(copy);
                added.Add((root.Children, copy));
            }
            else
            {
                // Some instances exist: land each missing role next to them.
                var target = slide.AllObjects().OfType<ContainerObject>().FirstOrDefault(
                                 c => c.Children.Any(ch => ch.PlaceholderIdx is not null)) ?? root;
                foreach (var idx in skeletonIdxs)
                {
                    var node = layout.Skeleton.SelfAndDescendants().FirstOrDefault(n => n.PlaceholderIdx == idx);
                    // A role listed in the layout but absent from the skeleton tree is skipped
                    // without a warning.
                    if (node is null) continue;
                    var copy = ModelCloner.CloneObject(node);
                    Normalise(copy, structureOnly: true);
                    BlankPrompts(project, slide, copy);
                    target.Children.Add(copy);
                    added.Add((target.Children, copy));
                }
            }
            return added;
        }

        // Into the back of the base layer in role order, so new placeholders land behind what
        // the slide already draws.
        int insertAt = 0;
        // Roles without a template or of a kind in s_noInstance are never created on this path.
        foreach (var ph in layout.Placeholders.Where(p => p.Visible && p.Template is not null
                                                         && !s_noInstance.Contains(p.Kind)
                                                         && !present.Contains(p.Idx))
                                              .OrderBy(p => p.Idx))
        {
            var copy = ModelCloner.CloneObject(ph.Template!);
            copy.Name = ph.Name;                           // readable layer name, not "Title 1 copy"
            copy.PlaceholderIdx = ph.Idx;                  // the role's number
            Normalise(copy);
            if (copy.SupportsText)
            {
                var theme = ProjectThemes.ThemeFor(project, slide);
                var style = theme.TextStyles.Resolve(copy.TextStyleId, theme.Fonts);
                // Text starts empty at the theme style's size and colour; weight 600 or more
                // counts as bold.
                copy.Text = RichText.FromPlain("", style.SizePx, style.Weight >= 600,
                                               style.Color, TextAlign.Left, style.Font);
            }
            ObservableCollection<SlideObject> dst;
            if (responsive)
            {
                dst = root!.Children;
                copy.WidthMode = SizeMode.Fill;
                copy.HeightMode = SizeMode.Hug;
                // Fill width with Width 100 is assumed to mean the full width of the root; height
                // hugs the content.
                copy.Width = 100;
                dst.Add(copy);
            }
            else
            {
                dst = baseLayer.Objects;
                // insertAt counts up from 0 so successive roles stay in idx order at the back;
                // Math.Min guards the index against the collection's current size.
                dst.Insert(Math.Min(insertAt++, dst.Count), copy);
            }
            added.Add((dst, copy));
        }
        return added;
    }

    // ---- Normalisation: what lands on a slide starts clean ----

    private static void BlankPrompts(Project project, Slide slide, SlideObject tree)
    {
        var theme = ProjectThemes.ThemeFor(project, slide);
        var layout = project.FindLayout(slide.LayoutId);
        // Slide-number text boxes keep their content.
        foreach (var n in tree.SelfAndDescendants().Where(n => n.PlaceholderIdx is not null
                                                         && n is TextBoxObject))
        {
            // This looks up the slide's layout, which ApplyCore has already set to the new one, so
            // kinds come from the layout being applied.
            if (layout?.FindPlaceholder(n.PlaceholderIdx!.Value)?.Kind == PlaceholderKind.SlideNumber)
                continue;
            var style = theme.TextStyles.Resolve(n.TextStyleId, theme.Fonts);
            // The first paragraph's alignment survives blanking; everything else comes from the
            // theme style.
            n.Text = RichText.FromPlain("", style.SizePx, style.Weight >= 600,
                                        style.Color, n.Text?.Paragraphs.FirstOrDefault()?.Align ?? TextAlign.Left, style.Font);
        }
    }

    private static void Normalise(SlideObject o, bool structureOnly = false)
    {
        // Only placeholder nodes are reset; other nodes copied with a skeleton keep their
        // overrides, states and timeline.
        foreach (var n in o.SelfAndDescendants().Where(n => n.PlaceholderIdx is not null))
        {
            // Runtime state is per-document, reset on every instance.
            n.OverriddenProps = null;
            n.Overrides = new();
            n.States = new();
            n.Timeline = new();
        }
    }

}
