using System.Collections.Generic;

namespace NortaRo.Core.Media.Editing;

/// <summary>
/// Undo/redo over immutable snapshots. A snapshot is never edited, so stepping back is just
/// returning a different reference.
///
/// On push:
///   undo &lt;- current,  current &lt;- next,  redo &lt;- &#8709;
///
/// <para><b>Keyed coalescing.</b> Pushes that share one non-null key fold into a single undo
/// step, so a drag does not bury the rest of the history.</para></summary>
public sealed class EditHistory<T> where T : class {
    /// <summary>Most undo steps kept; the oldest is dropped past it.</summary>
    private int _capacity;
    private readonly List<T> _undo = new();
    private readonly Stack<T> _redo = new();
    private string _lastKey;

    public T Current { get; private set; }

    /// <summary>Starts at <paramref name="initial"/>, keeping at most <paramref name="limit"/> undo steps.</summary>
    public EditHistory(T initial, int limit) { Current = initial; _capacity = limit; }

    public bool CanUndo => _undo.Count > 0;
    public bool CanRedo => _redo.Count > 0;

    /// <summary>Record a new state. Pass the same non-null `coalesceKey` for every push of one
    /// ongoing gesture and they fold into a single step (the first push's "before" is kept).
    /// Clears redo. A push equal to the current state is ignored.</summary>
    public bool Push(T next, string coalesceKey = null) {
        // Equals on the list type compares the pieces in order, so pushing an edit that changed
        // nothing leaves undo and redo as they were.
        if (Equals(next, Current)) return false;
        // All three conditions must hold: a null key never coalesces, and an empty undo list would
        // leave no "before" to fold into.
        if (coalesceKey != null && coalesceKey == _lastKey && _undo.Count > 0) {
            // Same gesture: only the moving "after" is recorded. The "before" stays the same,
            // so one Undo takes the whole drag back and the rest of the history survives.
            Current = next;
            _redo.Clear();
            return true;
        }
        _undo.Add(Current);
        // Drops the oldest step once the limit is passed, so a List is used rather than a Stack.
        if (_undo.Count > _capacity) _undo.RemoveAt(0);
        _redo.Clear();
        Current = next;
        _lastKey = coalesceKey;
        return true;
    }

    /// <summary>Close the current gesture so the next push starts a new undo step.</summary>
    public void EndGesture() => _lastKey = null;

    public bool Undo() {
        if (_undo.Count == 0) return false;
        // Undo or Redo ends any gesture, so a drag that starts again with the same key records a
        // fresh step.
        _lastKey = null;
        _redo.Push(Current);
        Current = _undo[^1];
        _undo.RemoveAt(_undo.Count - 1);
        return true;
    }

    public bool Redo() {
        if (_redo.Count == 0) return false;
        _lastKey = null;
        _undo.Add(Current);
        Current = _redo.Pop();
        return true;
    }
}
