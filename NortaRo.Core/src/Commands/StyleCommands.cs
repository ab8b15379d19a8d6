/*
 * Builds undoable commands that attach, detach or reset shape and text styles on slide objects,
 * wrapping each in ThemeStep. Shape-style and placeholder commands change objects inside
 * LayoutApplier.Untracked, let LayoutApplier.SyncInherited recompute inherited values, and
 * snapshot objects before and after so redo and undo can restore them directly. Each undo relies
 * on snapshots its execute or constructor took, so Execute must run before Undo.
 */
using System.Linq;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Theming;

namespace NortaRo.Core.Commands;

public static class StyleCommands
{
    /// <summary>
    /// Snapshot of one object: its shape style id, a copy of its override list, and the base values
    /// of the styled properties that apply to it.
    /// </summary>
    private sealed record Snap(SlideObject Obj, string? StyleId, List<string>? Local,
                               Dictionary<string, object?> Values);

    /// <summary>
    /// The override list is copied so later edits to the object's list cannot change the snapshot;
    /// only names in s_styled that apply to the object are recorded.
    /// </summary>
    private static Snap Capture(SlideObject o) =>
        new(o, o.ShapeStyleId,
            o.OverriddenProps is null ? null : [.. o.OverriddenProps],
            s_styled
                .Where(n => OverridableProperties.Get(n).AppliesTo(o))
                .ToDictionary(n => n, n => OverridableProperties.Get(n).GetBase(o)));

    private static readonly string[] s_styled = ["Fill", "Stroke", "StrokeWidth", "CornerRadius"];

    /// <summary>Apply (or clear, with null) a shape style. Local overrides are dropped.</summary>
    public static IModelCommand SetShapeStyle(Project project, Slide slide,
                                              IReadOnlyList<SlideObject> objs,
                                              string? styleId, string? description = null)
    {
        // Both snapshots are shared across runs: before is taken on the first execute, and after
        // marks that the first run has completed.
        List<Snap>? before = null, after = null;
        var cmd = new DelegateCommand(description ?? (styleId is null ? "Remove Shape Style" : "Apply Shape Style"), () =>
        {
            // On redo, the recorded result is restored rather than recomputed, so the sync is not
            // repeated.
            if (after is not null)
            {
                foreach (var s in after) Restore(s);
                return;
            }
            before = objs.Select(Capture).ToList();
            LayoutApplier.Untracked(() =>
            {
                foreach (var o in objs)
                {
                    o.ShapeStyleId = styleId;
                    o.OverriddenProps = null;
                }
            });
            // Runs after clearing overrides so properties pick up the newly linked style's values
            // before the after snapshot is taken.
            LayoutApplier.SyncInherited(project, slide);
            after = objs.Select(Capture).ToList();
        }, () => { foreach (var s in before!) Restore(s); });
        return new ThemeStep(cmd);
    }

    /// <summary>Drop local edits and apply the object's current shape style — same as applying it.</summary>
    public static IModelCommand ResetToShapeStyle(Project project, Slide slide,
                                                  IReadOnlyList<SlideObject> objs)
    {
        // Objects with no style are skipped, and objects sharing a style are handled by one step;
        // for example, two objects on "A" and one on "B" give two steps.
        var steps = objs.Where(o => o.ShapeStyleId is not null).GroupBy(o => o.ShapeStyleId)
            .Select(g => SetShapeStyle(project, slide, g.ToList(), g.Key, "Reset to Style")).ToList();
        // Undo walks the steps backwards so each step restores the state that existed when it ran.
        return new ThemeStep(new DelegateCommand("Reset to Style",
            () => { foreach (var c in steps) c.Execute(); },
            () => { for (var i = steps.Count - 1; i >= 0; i--) steps[i].Undo(); }));
    }

    /// <summary>Detach from the shape style, keeping every property. The override record is cleared,
    /// except on placeholders, which keep theirs.</summary>
    public static IModelCommand UnlinkShapeStyle(Project project, Slide slide,
                                                 IReadOnlyList<SlideObject> objs)
    {
        List<Snap>? before = null;
        return new ThemeStep(new DelegateCommand("Unlink Shape Style", () =>
        {
            // Only the first execute captures, so redo does not overwrite the original state with
            // the unlinked state.
            before ??= objs.Select(Capture).ToList();
            LayoutApplier.Untracked(() =>
            {
                foreach (var o in objs)
                {
                    o.ShapeStyleId = null;
                    // Property values are not touched, so each object keeps what it currently
                    // shows; only the link is removed. A non-placeholder object loses its override
                    // list and a placeholder keeps it.
                    o.OverriddenProps = o.PlaceholderIdx is not null ? o.OverriddenProps : null;
                }
            });
        }, () => { foreach (var s in before!) Restore(s); }));
    }

    /// <summary>
    /// The list is copied again on restore so the snapshot stays reusable for later undo or redo
    /// runs.
    /// </summary>
    private static void Restore(Snap s) => LayoutApplier.Untracked(() =>
    {
        s.Obj.ShapeStyleId = s.StyleId;
        s.Obj.OverriddenProps = s.Local is null ? null : [.. s.Local];
        foreach (var (name, v) in s.Values)
            OverridableProperties.Get(name).SetBase(s.Obj, v);
    });

    /// <summary>Run styling.</summary>
    private static RichText Styled(RichText text, ResolvedTextStyle rs) =>
        text.WithParagraphs(text.Paragraphs.Select(p => p.WithRuns(
            p.Runs.Select(r => r with
            {
                FontFamily = rs.Font, FontSize = rs.SizePx, Bold = rs.Weight >= 600,
                Italic = rs.Italic, Color = rs.Color,
                AllCaps = rs.Case == TextCase.Upper,
            }).ToList())).ToList());

    /// <summary>
    /// Wider than Snap: it records every applicable overridable property, the breakpoint overrides
    /// and both style ids.
    /// </summary>
    private sealed record PlaceholderSnap(SlideObject Obj, List<string>? Local,
                                          BreakpointOverrides Overrides,
                                          Dictionary<string, object?> Values,
                                          string? TextStyle, string? ShapeStyle);

    private static PlaceholderSnap CapturePlaceholder(SlideObject o) => new(o,
        o.OverriddenProps is null ? null : [.. o.OverriddenProps],
        o.Overrides,
        OverridableProperties.All.Where(p => p.AppliesTo(o)).ToDictionary(p => p.Name, p => p.GetBase(o)),
        o.TextStyleId, o.ShapeStyleId);

    /// <summary>
    /// Drop a placeholder's local edits — overridden properties, breakpoint overrides and the shape
    /// style link — so it reads the inherited look again.
    ///
    /// The inherited values are settled by <c>LayoutApplier.SyncInherited</c>, so the first run
    /// resets, syncs and snapshots the result; redo restores that snapshot, and undo restores the
    /// state captured when the command was created.
    /// </summary>
    public static IModelCommand ResetPlaceholders(Project project, Slide slide,
                                                  IReadOnlyList<SlideObject> objs)
    {
        // Objects without a placeholder index are ignored entirely and never change.
        var targets = objs.Where(o => o.PlaceholderIdx is not null).ToList();
        // Captured when the command is built, not on execute, so undo returns to the state at
        // creation.
        var before = targets.Select(CapturePlaceholder).ToList();
        List<PlaceholderSnap>? after = null;
        return new ThemeStep(new DelegateCommand("Reset to Layout", () =>
        {
            if (after is not null) { Apply(after); return; }

            LayoutApplier.Untracked(() =>
            {
                foreach (var o in targets)
                {
                    o.OverriddenProps = null;
                    // A new instance replaces Overrides instead of emptying it, so the instance
                    // held in the before snapshot is left untouched by the reset.
                    o.Overrides = new();
                    o.ShapeStyleId = null;
                }
            });
            LayoutApplier.SyncInherited(project, slide);
            // Local is forced to null so redo reproduces a cleared override list even if the sync
            // recorded new overrides.
            after = targets.Select(o => CapturePlaceholder(o) with { Local = null }).ToList();
        }, () => Apply(before)));
    }

    /// <summary>
    /// Restores style ids and base values together, in the same order for undo and redo.
    /// </summary>
    private static void Apply(List<PlaceholderSnap> snaps) => LayoutApplier.Untracked(() =>
    {
        foreach (var s in snaps)
        {
            s.Obj.OverriddenProps = s.Local is null ? null : [.. s.Local];
            s.Obj.Overrides = s.Overrides;
            s.Obj.TextStyleId = s.TextStyle;
            s.Obj.ShapeStyleId = s.ShapeStyle;
            foreach (var (name, v) in s.Values)
                OverridableProperties.Get(name).SetBase(s.Obj, v);
        }
    });

    /// <summary>Apply a text style by id. <c>null</c> removes the style.</summary>
    public static IModelCommand SetTextStyle(CourseTheme theme, IReadOnlyList<SlideObject> objs,
                                             string? styleId, string? description = null)
    {
        // Original ids and text are captured at creation, so undo restores those values no matter
        // how many times the command ran.
        var before = objs.Select(o => (o, o.TextStyleId, o.Text)).ToList();
        return new ThemeStep(new DelegateCommand(description ?? (styleId is null ? "Unlink Text Style" : "Apply Text Style"), () =>
        {
            // The style is resolved against the theme's fonts on each execute; with a null id
            // nothing is resolved, and existing run formatting stays as it is.
            var rs = styleId is null ? null : theme.TextStyles.Resolve(styleId, theme.Fonts);
            foreach (var o in objs)
            {
                o.TextStyleId = styleId;
                // Every run is restyled; bold is set from weight, so 600 gives bold and 500 does
                // not, and all caps only for the Upper case.
                if (rs is not null && o.Text is { } t) o.Text = Styled(t, rs);
            }
        }, () =>
        {
            foreach (var (o, id, text) in before) { o.TextStyleId = id; o.Text = text; }
        }));
    }
}

/// <summary>
/// A style or theme change, which affects every slide at once.
/// </summary>
public sealed class ThemeStep(IModelCommand inner) : IModelCommand, IThemeAffecting
{
    /// <summary>
    /// Description, Execute and Undo all pass straight to the wrapped command; the wrapper only
    /// adds IThemeAffecting.
    /// </summary>
    public IModelCommand Inner { get; } = inner;
    public string Description => Inner.Description;
    public void Execute() => Inner.Execute();
    public void Undo() => Inner.Undo();
}
