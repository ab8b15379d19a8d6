using System.Text.Json.Nodes;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Linking;

/// <summary>
/// One slide element's visual properties replaced with a Custom Symbol's
/// library values (or reverted to its pre-link snapshot), recorded as a single undoable
/// operation. The shared apply mechanism behind manual apply and synced apply
/// — <see cref="SymbolSync"/>; it owns no project-wide consistency work.
/// </summary>
public sealed class SymbolApplyCommand : IPropertyWriteCommand
{
    private readonly SlideObject _target;
    private readonly JsonObject _before;
    private readonly JsonObject _after;
    private bool _fresh;

    /// <summary>
    /// Records a completed apply. <paramref name="before"/> and
    /// <paramref name="after"/> are captured by the CALLER AFTER its write has
    /// landed, so replaying the same recorded snapshot asserts a value the host
    /// normalized rather than reverting on top of it (see the
    /// <see cref="ElementEditingService.SetElementPropertyJson"/> contract).
    /// </summary>
    public SymbolApplyCommand(SlideObject target, JsonObject before, JsonObject after, string description)
        : this(target, (JsonObject)before.DeepClone(), (JsonObject)after.DeepClone(), description, false)
    {
    }

    /// <summary>
    /// Fresh-at-first-execute variant for a sync replay whose recorded before/after
    /// (captured at that link's record time) are STALE: the first Execute reads the
    /// live current properties as the ones to assert, so the displaced state is never
    /// restored. Later replays (redo) assert the recorded after-snapshot; Undo still
    /// restores the recorded before.
    /// </summary>
    internal static SymbolApplyCommand Fresh(SlideObject target, JsonObject before, JsonObject after, string description)
        => new(target, before, after, description, true);

    /// <summary>
    /// Stores the snapshots as given; only the public constructor deep-clones them, so the objects
    /// passed to Fresh stay shared with its caller.
    /// </summary>
    private SymbolApplyCommand(SlideObject target, JsonObject before, JsonObject after, string description, bool fresh)
    {
        _target = target;
        _before = before;
        _after = after;
        Description = description;
        _fresh = fresh;
    }

    public object Target => _target;

    public string Description { get; }

    public void Execute()
    {
        // Only the first Execute of a Fresh command passes the recorded before as the state to
        // preserve; every later Execute passes null.
        var preserve = _fresh ? _before : null;
        // Cleared before applying, so a redo asserts the recorded after-snapshot instead of
        // reading live properties again.
        _fresh = false;
        SymbolSync.ApplyJson(_target, _after, preserve);
    }

    public void Undo()
    {
        // Also cleared here, so an Undo before any Execute still makes the next Execute a plain
        // replay.
        _fresh = false;
        SymbolSync.ApplyJson(_target, _before);
    }
}
