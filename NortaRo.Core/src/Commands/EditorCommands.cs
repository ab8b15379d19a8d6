using NortaRo.Core.Responsive;
using NortaRo.Core.Model;

namespace NortaRo.Core.Commands;

/// <summary>An executable change: the write you'd perform and how to take it back.</summary>
/// <param name="Target">The object being mutated — the merge identity's other half.</param>
/// <param name="Property">Property name — with <see cref="Target"/> this identifies the<br/>
/// snapshot a repeated slider drag should keep rather than overwrite.</param>
public sealed record PropertyWrite(
    object Target,
    string Property,
    Func<object?> Get,
    Action<object?> Set,
    object? Value);

/// <summary>
/// One undo step making several property writes: every selected object nudged, a whole row of
/// a table's cells recoloured. Collapsing them into one command is what makes a multi-select
/// move Ctrl+Z in one step rather than once an object.
/// </summary>
public sealed class PropertyBatchCommand : IMergeableCommand
{
    private readonly PropertyWrite[] _writes;
    /// <summary>
    /// Snapshotted once, when the command is built, so Undo returns to the state before the first
    /// write, even after later writes merge into it.
    /// </summary>
    private readonly object?[] _old;
    /// <summary>
    /// Not readonly, because TryMerge replaces it with the newest batch's values while _old stays
    /// at the starting snapshot.
    /// </summary>
    private object?[] _new;

    public PropertyBatchCommand(string description, params IEnumerable<PropertyWrite> writes)
    {
        Description = description;
        _writes = writes.ToArray();
        // Must run before anything calls Set: a getter read after the writes ran would snapshot
        // the new values and make Undo a no-op.
        _old = _writes.Select(w => w.Get()).ToArray();
        _new = _writes.Select(w => w.Value).ToArray();
    }

    public string Description { get; }

    /// <summary>How many properties this changes.</summary>
    public int Count => _writes.Length;

    /// <summary>What's being mutated, for the undo journal to mark as edited.</summary>
    public IEnumerable<object> Targets => _writes.Select(w => w.Target);

    public void Execute()
    {
        for (var i = 0; i < _writes.Length; i++) _writes[i].Set(_new[i]);
    }

    public void Undo()
    {
        // Undoes in reverse order, so when two writes hit the same target and property, the
        // earlier write's snapshot is the last one applied.
        for (var i = _writes.Length - 1; i >= 0; i--) _writes[i].Set(_old[i]);
    }

    public bool TryMerge(IModelCommand next)
    {
        // Merging needs the same description and the same number of writes; a batch of three
        // objects never absorbs a batch of four.
        if (next is not PropertyBatchCommand rest || rest.Description != Description ||
            rest._writes.Length != _writes.Length)
            return false;

        // A drag of the same objects collapses to one step — anything else is a different kind
        // of change that should sit in the stack on its own.
        for (var i = 0; i < _writes.Length; i++)
            if (!ReferenceEquals(rest._writes[i].Target, _writes[i].Target) ||
                rest._writes[i].Property != _writes[i].Property)
                return false;

        // Takes the whole value array by reference; the merged command's own _old is dropped, so
        // the kept start point is this command's.
        _new = rest._new;
        return true;
    }
}

/// <summary>
/// Changes to a slide's content as undoable commands.
///
/// <para>
/// The rule this module exists to enforce: <b>content goes through here</b>. UI code that writes
/// <c>obj.X = 45</c> directly changes the document, but never reaches the undo stack, the dirty
/// flag, or the other instances watching the package — Ctrl+Z can't undo it and the status bar
/// still says saved. So every mutation that should be undoable is built here: a target, a
/// property name, a getter to snapshot, a setter to apply, and the old/new pair to replay.
/// </para>
///
/// <para>
/// This is a breadth-first gate, not a ban on <c>obj.Property = …</c> everywhere. New code uses
/// these commands; the assignment sites that predate this file migrate as each surface is
/// touched, rather than in one sweeping rewrite nobody could test.
/// </para>
/// </summary>
public static class EditorCommands
{
    /// <summary>One of several objects moved or resized as a single undo step.</summary>
    public readonly record struct Bounds(
        SlideObject Object, double X, double Y, double Width, double Height);

    /// <summary>
    /// Move and/or resize several objects in one undo step — a rubber-band drag, or an arrow
    /// nudge that's holding down. One Ctrl+Z puts them all back, instead of one object.
    /// Undo restores every one to where it was when the batch was built.
    /// </summary>
    public static PropertyBatchCommand SetBoundsMany(IEnumerable<Bounds> bounds,
        string description = "Move")
    {
        // Each object becomes four writes in X, Y, Width, Height order, so two drags of the same
        // selection line up write for write and can merge.
        return new PropertyBatchCommand(description,
            bounds.SelectMany(b => new[]
            {
                Write(b.Object, nameof(SlideObject.X), b.X),
                Write(b.Object, nameof(SlideObject.Y), b.Y),
                Write(b.Object, nameof(SlideObject.Width), b.Width),
                Write(b.Object, nameof(SlideObject.Height), b.Height),
            }));
    }

    /// <summary>
    /// A property write, without committing it. For when the change needs to join <i>other</i>
    /// writes in one undo step — deleting an object that a trigger points at clears the trigger's
    /// target in the same step, or Ctrl+Z would restore the object but not the dead reference.
    /// </summary>
    public static PropertyWrite Write(SlideObject obj, string propertyName, object? value,
        Breakpoint breakpoint = Breakpoint.Desktop, string? stateName = null)
    {
        // Resolved before the branches, so an unknown property name fails here whichever storage
        // the write ends up in.
        var prop = OverridableProperties.Get(propertyName);
        // "Normal" (any case) is the base look, not a state override, so it falls through to the
        // breakpoint or Desktop path.
        if (stateName != null &&
            !string.Equals(stateName, "Normal", StringComparison.OrdinalIgnoreCase) &&
            StateLook.IsPerState(propertyName))
        {
            // A missing state throws instead of falling back, so a per-state edit never lands in
            // the base look by accident.
            var state = obj.FindState(stateName) ??
                throw new ArgumentException($"{obj.Name} has no state '{stateName}'.", nameof(stateName));
            var overrides = state.Props;
            // The state's override bag is the Target, not the object, so merge identity and the
            // journal's edited set point at the overrides.
            return new PropertyWrite(overrides, propertyName,
                () => prop.GetOverride(overrides), v => prop.SetOverride(overrides, v), value);
        }
        // Desktop writes the base value directly; every other breakpoint writes into that
        // viewport's override set.
        if (breakpoint == Breakpoint.Desktop)
            return new PropertyWrite(obj, propertyName,
                () => prop.GetBase(obj), v => prop.SetBase(obj, v), value);

        var breakpointOverrides = obj.Overrides.For(breakpoint);
        return new PropertyWrite(breakpointOverrides, propertyName,
            () => prop.GetOverride(breakpointOverrides),
            v => prop.SetOverride(breakpointOverrides, v), value);
    }

    /// <summary>
    /// Set an editable property by name — one undo step per call, merged with the previous one
    /// while dragging a slider.
    ///
    /// With a <paramref name="breakpoint"/>, instead of overriding the theme the change goes in
    /// that viewport's delta (<see cref="OverridableProperty.GetOverride"/>), and Clear returns
    /// it to Desktop.
    ///
    /// <para>
    /// With a <paramref name="stateName"/> and a <b>per-state</b> property the change is the
    /// interaction state's <em>own</em> look, without touching Normal. That takes precedence over
    /// the responsive <paramref name="breakpoint"/> for those properties, because the state is the
    /// more specific condition.
    /// </para>
    /// </summary>
    public static PropertyBatchCommand Set(
        SlideObject obj, string propertyName, object? value,
        Breakpoint breakpoint = Breakpoint.Desktop, string? stateName = null,
        string? description = null)
    {
        // A single-object change is a multi-select of one.
        var write = Write(obj, propertyName, value, breakpoint, stateName);

        // With no description given, the text comes from DescribeChange, so two slider writes to
        // the same property, breakpoint and state describe alike and can merge.
        return new PropertyBatchCommand(
            description ?? DescribeChange(propertyName, breakpoint, stateName), [write]);
    }

    /// <summary>
    /// Every object gets the change in <b>one</b> undo step — nudging a multi-select with the
    /// arrow keys is one operation, so it should be one Ctrl+Z, not as many as the objects.
    /// </summary>
    public static PropertyBatchCommand SetMany(
        IEnumerable<SlideObject> objects, string propertyName, object? value,
        Breakpoint breakpoint = Breakpoint.Desktop, string? stateName = null)
    {
        // An empty sequence still gives a command, one whose Execute and Undo do nothing.
        return new PropertyBatchCommand(
            DescribeChange(propertyName, breakpoint, stateName),
            objects.Select(o => Write(o, propertyName, value, breakpoint, stateName)));
    }

    private const string Timeline = "Change Timing";

    /// <summary>
    /// One object's Timeline: when it appears and how long it lasts — the bar dragged along the
    /// ruler and its two ends dragged to resize.
    ///
    /// <para>
    /// One undo step takes <em>both</em>, not two: dragging a timing bar changes <c>Start</c>
    /// and <c>Duration</c> together in the <em>same</em> gesture, so they have to come back
    /// together.
    /// </para>
    ///
    /// <para>
    /// Not responsive and not per-state: what's written is the base <see cref="TimelineInfo"/>
    /// and nothing else.
    /// </para>
    /// </summary>
    public static PropertyBatchCommand SetTiming(SlideObject obj, double start, double? duration,
        string description = Timeline)
    {
        // Captured once, so the writes keep pointing at this TimelineInfo instance even if
        // obj.Timeline is later replaced.
        var t = obj.Timeline;
        // Start is written before Duration and restored after it, as PropertyBatchCommand replays
        // in order and undoes in reverse.
        return new PropertyBatchCommand(description,
        [
            new PropertyWrite(t, nameof(TimelineInfo.Start),
                () => t.Start, v => t.Start = (double)v!, start),
            new PropertyWrite(t, nameof(TimelineInfo.Duration),
                () => t.Duration, v => t.Duration = (double?)v, duration),
        ]);
    }

    /// <summary>
    /// Several objects' timing in one undo step — dragging a selected bar along the ruler moves
    /// each by the <i>same</i> offset, and one Ctrl+Z puts them all back, like a rubber-band
    /// move does. Undo restores every one to where it was when the batch is built.
    /// </summary>
    /// <param name="items">Each object with when it appears and how long it lasts
    /// (<c>null</c> for the rest of the slide).</param>
    public static PropertyBatchCommand SetTimingMany(
        IEnumerable<(SlideObject Object, double Start, double? Duration)> items,
        string description = "Move on Timeline")
    {
        var writes = new List<PropertyWrite>();
        // Every item adds exactly two writes, so the same items in the same order merge with the
        // previous drag step.
        foreach (var (obj, start, duration) in items)
        {
            // Copied per iteration so each lambda captures its own object's timeline, not the last
            // one in the loop.
            var t = obj.Timeline;
            writes.Add(new PropertyWrite(t, nameof(TimelineInfo.Start),
                () => t.Start, v => t.Start = (double)v!, start));
            writes.Add(new PropertyWrite(t, nameof(TimelineInfo.Duration),
                () => t.Duration, v => t.Duration = (double?)v, duration));
        }
        return new PropertyBatchCommand(description, writes);
    }

    public static string DescribeChange(string propertyName, Breakpoint breakpoint,
        string? stateName)
    {
        // State wins over breakpoint in the text too, matching Write's precedence: Hover at Tablet
        // reads "Change Fill (Hover state)".
        if (stateName != null && !string.Equals(stateName, "Normal", StringComparison.OrdinalIgnoreCase))
            return $"Change {propertyName} ({stateName} state)";
        return breakpoint == Breakpoint.Desktop ? $"Change {propertyName}" : $"Change {propertyName} ({breakpoint})";
    }
}
