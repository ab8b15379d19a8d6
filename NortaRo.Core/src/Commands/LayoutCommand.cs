using System.Collections.ObjectModel;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;

namespace NortaRo.Core.Commands;

/// <summary>
/// Apply / Reapply / Reset a slide's layout as ONE undoable step, and total over every object
/// property the applier touches: the OverridableProperties registry drives both the before-snapshot
/// (value + per-object override bool) and the restore, so any property gets restorable by adding a
/// registry entry. A null Layout in Apply mode removes the slide's layout.
/// </summary>
public sealed class LayoutCommand : IModelCommand, IThemeAffecting
{
    public enum Mode { Apply, Reapply, Reset }

    private readonly Project _project;
    private readonly Slide _slide;
    private readonly SlideLayout? _layout;
    private readonly Mode _mode;

    public LayoutCommand(Project project, Slide slide, SlideLayout? layout, Mode mode = Mode.Apply, string? description = null)
    {
        _project = project;
        _slide = slide;
        _layout = layout;
        _mode = mode;
        // An explicit description wins; otherwise a null layout in Apply mode reads as a removal.
        Description = description ?? mode switch
        {
            Mode.Apply => layout == null ? "Remove Layout" : $"Apply Layout '{layout.Name}'",
            Mode.Reapply => "Reapply Layout",
            _ => "Reset Slide",
        };
    }

    /// <summary>The apply/reapply/reset result (unplaced objects etc.).</summary>
    public LayoutApplyResult Result { get; private set; } = null!;

    public string Description { get; }

    // ---------------------------------------------------------------- snapshot ----------

    private sealed record ObjSnap(SlideObject Obj, int? Idx, List<string>? Overridden,
        BreakpointOverrides? Overrides, string? TextStyle, string? ShapeStyle,
        Dictionary<string, object?> Values);

    private sealed record Snap(string? LayoutId, bool? Hide, List<ObjSnap> Objects);

    private Snap Capture() => new(
        _slide.LayoutId, _slide.HideMasterGraphics,
        _slide.AllObjects().Select(o =>
        {
            var props = OverridableProperties.All
                .Where(p => p.AppliesTo(o))
                .ToDictionary(p => p.Name, p => p.GetBase(o));   // read the BASE (ignoring any overlay)
            return new ObjSnap(o, o.PlaceholderIdx,
                o.OverriddenProps == null ? null : o.OverriddenProps.ToList(),   // copy: the applier may replace this list
                o.Overrides, o.TextStyleId, o.ShapeStyleId, props);
        }).ToList());

    private void Restore(Snap s)
    {
        // Runs untracked so the layout applier does not journal the restore.
        LayoutApplier.Untracked(() => RestoreCore(s));
    }

    private void RestoreCore(Snap s)
    {
        _slide.LayoutId = s.LayoutId;
        _slide.HideMasterGraphics = s.Hide;
        // Overrides is reassigned by reference, so undo and redo both depend on the applier
        // replacing that object rather than mutating it.
        foreach (var (obj, idx, overridden, overrides, textStyle, shapeStyle, values) in s.Objects)
        {
            obj.PlaceholderIdx = idx;
            obj.OverriddenProps = overridden == null ? null : overridden.ToList();   // fresh copy (the snapshot stays reusable)
            obj.Overrides = overrides;
            obj.TextStyleId = textStyle;
            obj.ShapeStyleId = shapeStyle;
            // Put each registry property's base value back through the registry.
            foreach (var (name, v) in values)
                OverridableProperties.Get(name).SetBase(obj, v);
        }
    }

    // ------------------------------------------------------------------- Execute/Undo ----------

    public void Execute()
    {
        // The first Execute runs the applier and records both snapshots; later calls are redo.
        if (_before == null)
        {
            _before = Capture();
            Result = _mode switch
            {
                Mode.Apply => LayoutApplier.Apply(_project, _slide, _layout!),
                Mode.Reapply => LayoutApplier.Reapply(_project, _slide),
                _ => LayoutApplier.Reset(_project, _slide),
            };
            // Each added object's index is read now, while the applier's insertions are still in
            // place, so redo can put it back at the same position.
            _added = Result.Added.Select(a => (a.Target, a.Object, a.Target.IndexOf(a.Object))).ToList();
            _after = Capture();
        }
        else
        {
            // Redo replays the after-snapshot instead of rerunning the applier, so its result
            // matches the first run exactly.
            Restore(_after!);
            // Reinserting in ascending index order keeps earlier indices valid; the Math.Min clamp
            // covers a parent that has since shrunk, and Contains prevents a duplicate insert.
            foreach (var (parent, obj, idx) in _added.OrderBy(a => a.Order))
                if (!parent.Contains(obj)) parent.Insert(Math.Min(idx, parent.Count), obj);
        }
    }

    public void Undo()
    {
        // Added objects are removed before the restore, so only the objects that existed before
        // the apply keep their restored state.
        foreach (var (parent, obj, _) in _added) parent.Remove(obj);
        Restore(_before!);
    }

    private Snap? _before, _after;
    private List<(ObservableCollection<SlideObject> Parent, SlideObject Obj, int Order)> _added = new();
}
