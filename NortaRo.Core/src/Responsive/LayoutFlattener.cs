using NortaRo.Core.Integrity;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;
using System.Runtime.CompilerServices;

namespace NortaRo.Core.Responsive;

/// <summary>
/// Materializes the master → layout → slide cascade into each project slide's own data.
/// </summary>
public static class LayoutFlattener
{
    /// <summary>
    /// Resolved as a whole where it actually changes something; the project untouched
    /// wherever nothing needs resolving. Returns the resolved view — same object when the
    /// project already sits where the slides do, a discarded copy otherwise. Safe on every
    /// current project: while a slide has no layout and no style those flatten rules are
    /// identity rules.
    /// </summary>
    public static Project Flatten(Project project)
    {
        // Cached on the project it resolved. A resolved view is not itself in the
        // model, so a consumer that asks again is asking for that same view.
        if (s_flat.TryGetValue(project, out _))
            return project;

        // A project loaded with no master put its legacy Theme into BackgroundStyle;
        // restore it before resolving, or that look is lost on the standard path.
        ProjectThemes.SyncLegacy(project);

        // Only a slide whose layout actually resolves, or an object carrying a style, makes the
        // project worth copying. Otherwise the input itself is returned.
        var flattenable =
            project.AllSlides().Any(s => s.LayoutId is not null && project.FindLayout(s.LayoutId) is not null)
            || project.AllSlides().Any(s => s.AllObjects().Any(o => o.ShapeStyleId is not null));
        if (!flattenable)
            return project;

        // Flattening mutates the project, so a resolved view works on its own copy. Make it
        // first and flatten that.
        var resolved = ModelCloner.Clone(project, newIds: false);
        foreach (var slide in resolved.AllSlides())
            FlattenSlide(resolved, slide);
        // The copy is registered so that passing it in again returns it unchanged instead of
        // flattening a second time.
        s_flat.Add(resolved, new object());
        return resolved;
    }

    /// <summary>
    /// Keys are held weakly, so a cached view does not keep a project alive.
    /// </summary>
    private static readonly ConditionalWeakTable<Project, object> s_flat = new();

    /// <summary>
    /// Writes the resolved inheritance into the slide, one slide at a time: properties
    /// first, then background and chrome, then master→slide references, once the cascade
    /// is in place.
    /// </summary>
    public static void FlattenSlide(Project project, Slide slide)
    {
        var ctx = CascadeContext.For(project, slide);

        // The list is materialized because states are added to these objects inside the loop.
        foreach (var obj in slide.AllObjects().Where(o => o.PlaceholderIdx.HasValue || o.ShapeStyleId is not null).ToList())
        {
            foreach (var prop in OverridableProperties.All)
            {
                if (!prop.AppliesTo(obj))
                    continue;
                // A property the author chose stays put: reconciling placeholders must
                // not undo a hand edit.
                if (obj.OverriddenProps?.Contains(prop.Name) == true)
                    continue;

                var desktop = LayeredCascade.EffectiveValue(ctx, obj, prop.Name, Breakpoint.Desktop);
                var value   = desktop.Value;
                var tablet  = LayeredCascade.EffectiveValue(ctx, obj, prop.Name, Breakpoint.Tablet).Value;
                var mobile  = LayeredCascade.EffectiveValue(ctx, obj, prop.Name, Breakpoint.Mobile).Value;

                // Inline values already live on the object, and defaults come from no inherited
                // level, so only layout- or master-sourced values are written into the base.
                if (desktop.Source.Level is not (ValueLevel.Slide or ValueLevel.Default))
                    prop.SetBase(obj, value);

                // Tablet/mobile become explicit overrides only where they differ from
                // the value the chain already supplies for them.
                if (prop.GetOverride(obj.Overrides.Tablet) is null && !Equals(tablet, value))
                    prop.SetOverride(obj.Overrides.Tablet, tablet);
                // Mobile is compared with the resolved tablet value, not desktop, because mobile
                // falls back to tablet first. Example: desktop 24, tablet 18, mobile 18 gives a
                // tablet override of 18 and no mobile override.
                if (prop.GetOverride(obj.Overrides.Mobile) is null && !Equals(mobile, tablet))
                    prop.SetOverride(obj.Overrides.Mobile, mobile);
            }

            var layoutSrc = ctx.LayoutSource(obj.PlaceholderIdx);
            var masterSrc = ctx.MasterSource(obj.PlaceholderIdx);
            // Layout states are added before master states, so when both define a state with the
            // same name (ignoring case), the layout's copy wins. A state the slide already has is
            // never replaced.
            foreach (var src in new[] { layoutSrc, masterSrc }.OfType<SlideObject>())
                foreach (var state in src.States)
                    if (!obj.States.Any(s => string.Equals(s.Name, state.Name, StringComparison.OrdinalIgnoreCase)))
                        obj.States.Add(state.Clone());
        }

        var (background, asset, level) = LayeredCascade.ResolveBackground(ctx);
        // Inline or default backgrounds are left as the slide holds them; only inherited ones are
        // written in.
        if (level is ValueLevel.Layout or ValueLevel.Master)
        {
            slide.Background = background;
            slide.BackgroundAssetId = asset;
        }

        var decorations = LayeredCascade.ShowsDecorations(ctx)
            ? (ctx.Master?.Decorations ?? new()).Concat(ctx.Layout?.Decorations ?? new()).ToList()
            : new List<SlideObject>();
        // Triggers are inherited even when decorations are hidden, so the early return needs both
        // lists to be empty.
        var triggers = (ctx.Master?.Triggers ?? new()).Concat(ctx.Layout?.Triggers ?? new()).ToList();
        if (decorations.Count == 0 && triggers.Count == 0)
            return;

        // The master→slide references go in last.
        var carrier = ModelCloner.Clone(new Layer
        {
            Objects = new(decorations),
            Triggers = new(triggers)
        }, newIds: false);
        // These are the carrier's cloned copies, so locking them and clearing their index leaves
        // the master's and layout's own objects unchanged.
        var flattened = carrier.Objects.ToList();
        foreach (var o in flattened)
        {
            o.Locked = true;
            o.PlaceholderIdx = null;
        }
        // Decorations are inserted at the front, master first and then layout, so they stay in
        // that order beneath the slide's own objects.
        if (slide.Mode == SlideLayoutMode.Responsive && slide.BaseLayer.ResponsiveRoot is { } frame)
            for (var i = 0; i < flattened.Count; i++)
                frame.Children.Insert(i, flattened[i]);
        else
            for (var i = 0; i < flattened.Count; i++)
                slide.BaseLayer.Objects.Insert(i, flattened[i]);

        AddMasterTriggers(ctx, slide, carrier.Triggers);
    }

    private static void AddMasterTriggers(CascadeContext ctx, Slide slide, IEnumerable<Trigger> triggers)
    {
        // Inherited `ph-*` targets name the master's/layout's placeholder ids; once the
        // placeholders are gone, the slide copy that shares the placeholder's index is
        // where the reference points.
        var placeholderIds = new Dictionary<string, string>(StringComparer.Ordinal);
        // Snapshot taken after the decorations are inserted, so the set of present ids includes
        // them.
        var layer0 = slide.AllObjects().ToList();
        foreach (var ph in (ctx.Master?.Placeholders ?? new()).Concat(ctx.Layout?.Placeholders ?? new()))
            if (ph.Template is { } template
                && layer0.FirstOrDefault(o => o.PlaceholderIdx == ph.Idx) is { } copy)
                placeholderIds[template.Id] = copy.Id;
        // Only object references are remapped. Ids with no placeholder match pass through
        // unchanged.
        string Remap(IdRef r) => r.Kind == RefKind.Object && placeholderIds.TryGetValue(r.Id, out var id) ? id : r.Id;

        // A trigger may still point at an inherited piece the slide did not receive.
        // Left in, it would name an object that does not exist, so it is left out instead.
        // This is checked against the copies the slide actually holds.
        var present = new HashSet<string>(
            layer0.Select(o => o.Id).Concat(slide.BaseLayer.Objects.SelectMany(o => o.SelfAndDescendants()).Select(o => o.Id)),
            StringComparer.Ordinal);
        // An empty id counts as no target, so it does not drop the trigger.
        bool Named(IdRef r) => r.Kind == RefKind.Object && !string.IsNullOrEmpty(r.Id) && !present.Contains(r.Id);

        foreach (var t in triggers)
        {
            t.Action = TriggerReferences.Rewrite(t.Action, Remap);
            t.Event = TriggerReferences.Rewrite(t.Event, Remap);
            t.Conditions = t.Conditions.Select(c => TriggerReferences.Rewrite(c, Remap)).ToList();
            t.ElseActions = t.ElseActions.Select(a => TriggerReferences.Rewrite(a, Remap)).ToList();
            t.ElseIfs = TriggerReferences.Rewrite(t.ElseIfs, Remap);

            // Checked after remapping, so a reference that was redirected to a placeholder copy
            // counts as present.
            if (TriggerReferences.Of(t).Any(x => Named(x.Ref)))
                continue;

            slide.BaseLayer.Triggers.Add(t);
        }
    }
}
