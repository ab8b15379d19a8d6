using CommunityToolkit.Mvvm.ComponentModel;

namespace NortaRo.Core.Commands;

/// <summary>
/// The single-window undo/redo stack. Holds two stacks of
/// <see cref="IModelCommand"/>s, supports transactions that group commands
/// into one undo step, and tracks the save marker for the dirty state.
/// </summary>
public sealed class UndoManager : ObservableObject
{
    private CompositeCommand? _openTransaction;
    private int _transactionDepth;
    private object? _savedMarker;
    private bool _isApplying;
    private Func<IModelCommand?>? _txFollowUp;
    private readonly Stack<int> _txStarts = new();

    private readonly List<IModelCommand> _undo = [];
    private readonly Stack<IModelCommand> _redo = new();
    private bool _mergeSealed = true;

    public UndoManager(int maxDepth = 500)
    {
        if (maxDepth < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(maxDepth));
        }

        MaxDepth = maxDepth;
        _savedMarker = null; // pristine equals saved
    }

    public int MaxDepth { get; }

    /// <summary>Raised after every history change for one command.</summary>
    public event EventHandler<UndoChangedEventArgs>? Changed;

    /// <summary>
    /// Optional provider of commands that derived behaviors submit after a user
    /// command, applied as part of the same undo step.
    /// </summary>
    // Called before a user command is applied; returns a producer of the derived step to append, if any.
    public Func<Func<IModelCommand?>?>? FollowUp { get; set; }

    private Func<IModelCommand?>? BeginFollowUp()
    {
        try
        {
            return FollowUp?.Invoke();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>The command whose derived step is currently being produced, if any.</summary>
    public IModelCommand? FollowUpStep { get; private set; }

    private IModelCommand? RunFollowUp(Func<IModelCommand?>? after, IModelCommand? step)
    {
        if (after is null)
        {
            return null;
        }

        FollowUpStep = step;
        IModelCommand? cmd;
        try
        {
            cmd = after();
        }
        catch
        {
            return null;
        }
        finally
        {
            FollowUpStep = null;
        }

        if (cmd is not null)
        {
            Apply(cmd.Execute);
        }

        return cmd;
    }

    public bool CanUndo => _undo.Count > 0 && _transactionDepth == 0;

    public bool CanRedo => _redo.Count > 0 && _transactionDepth == 0;

    /// <summary>
    /// Description of the next undo step (the most recent stack item), or null
    /// when the undo stack is empty.
    /// </summary>
    public string? UndoDescription
    {
        get => _undo.Count > 0 ? _undo[^1].Description : null;
    }

    /// <summary>
    /// Description of the next redo step (the most recently undone item), or
    /// null when the redo stack is empty.
    /// </summary>
    public string? RedoDescription => _redo.Count > 0 ? _redo.Peek().Description : null;

    public int UndoCount => _undo.Count;

    public int RedoCount => _redo.Count;

    public bool InTransaction => _transactionDepth > 0;

    /// <summary>True while a command is being executed/undone/redone by
    /// this manager (guards against re-entrant command chains).</summary>
    public bool IsApplying => _isApplying;

    public bool IsDirty => !ReferenceEquals(_savedMarker, _undo.Count > 0 ? _undo[^1] : null);

    public void Execute(IModelCommand command)
    {
        ArgumentNullException.ThrowIfNull(command);
        if (_isApplying)
        {
            throw new InvalidOperationException("Commands must not execute other commands through the UndoManager; compose them instead.");
        }

        if (_openTransaction is not null)
        {
            Apply(command.Execute);

            // Merge rule within the open transaction: a typing burst
            // coalesces whether or not the user wrapped it in one. Composites
            // handle their own inner merging.
            if (_openTransaction.Commands.Count > 0
                && _openTransaction.Commands[^1] is IMergeableCommand m
                && m.TryMerge(command))
            {
                Raise(UndoChangeKind.Executed, command);
                return;
            }

            _openTransaction.Add(command);
            Raise(UndoChangeKind.Executed, command);
            return;
        }

        var follow = BeginFollowUp();
        Apply(command.Execute);
        var applied = RunFollowUp(follow, command);
        var merged = false;
        if (!_mergeSealed && _undo.Count > 0
            && _undo[^1] is IMergeableCommand mergeable
            && !ReferenceEquals(mergeable, _savedMarker))
        {
            merged = mergeable.TryMerge(command);
        }

        if (merged && applied is not null)
        {
            // The step's derived command joins the command it merged with, so
            // a merged typing run stays one undo step.
            if (_undo[^1] is FollowedCommand f)
            {
                f.Add(applied);
            }
            else
            {
                _undo[^1] = new FollowedCommand(_undo[^1], applied);
            }
        }
        else if (!merged)
        {
            var step = applied is null
                ? command
                : new FollowedCommand(command, applied);
            Push(step);
        }

        _mergeSealed = false;
        _redo.Clear(); // a fresh action invalidates the redo branch
        Raise(UndoChangeKind.Executed, command, _undo.Count > 0 ? _undo[^1] : null);
    }

    /// <summary>Convenience: executes a batch as one undo step.</summary>
    public void ExecuteAll(string description, IEnumerable<IModelCommand> commands)
    {
        using var _ = BeginTransaction(description);
        foreach (var cmd in commands)
        {
            Execute(cmd);
        }
    }

    public bool Undo()
    {
        if (!CanUndo)
        {
            return false;
        }

        var cmd = _undo[^1];
        _undo.RemoveAt(_undo.Count - 1);
        Apply(cmd.Undo);
        _redo.Push(cmd);
        _mergeSealed = true;
        Raise(UndoChangeKind.Undone, cmd, cmd);
        return true;
    }

    public bool Redo()
    {
        if (!CanRedo)
        {
            return false;
        }

        var cmd = _redo.Pop();
        Apply(cmd.Execute);
        Push(cmd);
        _mergeSealed = true;
        Raise(UndoChangeKind.Redone, cmd, cmd);
        return true;
    }

    /// <summary>
    /// Closes the current typing-run merge window (the next edit starts a new
    /// undo step).
    /// </summary>
    public void SealMerge() => _mergeSealed = true;

    public void Clear()
    {
        if (InTransaction)
        {
            throw new InvalidOperationException("Cannot clear while a transaction is open.");
        }

        _undo.Clear();
        _redo.Clear();
        _savedMarker = null;
        _mergeSealed = true;
        Raise(UndoChangeKind.Cleared, null);
    }

    /// <summary>
    /// Marks the document unsaved without adding a history step.
    /// </summary>
    public void MarkUnsaved()
    {
        _savedMarker = new(); // distinct from every history item
        OnPropertyChanged(nameof(IsDirty));
    }

    /// <summary>Called after a successful document save.</summary>
    public void MarkSaved()
    {
        _savedMarker = _undo.Count > 0 ? _undo[^1] : null;
        _mergeSealed = true;
        Raise(UndoChangeKind.Saved, null);
    }

    public Transaction BeginTransaction(string description)
    {
        _transactionDepth++;
        if (_transactionDepth == 1)
        {
            _openTransaction = new CompositeCommand(description, []);
            _txFollowUp = BeginFollowUp();
        }
        _txStarts.Push(_openTransaction!.Commands.Count);
        OnPropertyChanged(nameof(InTransaction));
        return new Transaction(this, _transactionDepth == 1);
    }

    private void EndTransaction(bool outermost, bool rollback)
    {
        var start = _txStarts.Pop();
        if (rollback && _openTransaction is not null)
        {
            var tx = _openTransaction;
            Apply(() =>
            {
                for (var i = tx.Commands.Count - 1; i >= start; i--)
                {
                    tx.Commands[i].Undo();
                }
            });
            _openTransaction = new CompositeCommand(tx.Description, [.. tx.Commands.Take(start)]);
        }

        _transactionDepth--;
        if (!outermost)
        {
            return;
        }

        var to = _openTransaction!;
        var af = _txFollowUp;
        _txFollowUp = null;
        if (to.Commands.Count > 0)
        {
            // One history step: the batch plus its derived step.
            var follow = RunFollowUp(af, to);
            if (follow is not null)
            {
                to.Add(follow);
            }
        }
        _openTransaction = null;
        OnPropertyChanged(nameof(InTransaction));
        if (to.Commands.Count > 0)
        {
            Push(to.Commands.Count == 1 && to.Commands[0] is not IMergeableCommand
                ? to.Commands[0]
                : to);
            _redo.Clear();
            _mergeSealed = true;
            Raise(UndoChangeKind.Executed, to, _undo[^1]);
        }
        else
        {
            RaiseStateProperties();
        }
    }

    private void Push(IModelCommand c)
    {
        _undo.Add(c);
        if (_undo.Count > MaxDepth)
        {
            // When the saved step drops out of the history, the saved state
            // can no longer be reached, so the document stays dirty.
            if (ReferenceEquals(_savedMarker, _undo[0]))
            {
                _savedMarker = new object();
            }
            _undo.RemoveAt(0);
        }
    }

    private void Apply(Action a)
    {
        _isApplying = true;
        try
        {
            a();
        }
        finally
        {
            _isApplying = false;
        }
    }

    private void Raise(UndoChangeKind kind, IModelCommand? c, IModelCommand? step = null)
    {
        RaiseStateProperties();
        Changed?.Invoke(this, new UndoChangedEventArgs(kind, c) { Step = step });
    }

    private void RaiseStateProperties()
    {
        OnPropertyChanged(nameof(CanUndo));
        OnPropertyChanged(nameof(CanRedo));
        OnPropertyChanged(nameof(UndoDescription));
        OnPropertyChanged(nameof(RedoDescription));
        OnPropertyChanged(nameof(IsDirty));
    }

    /// <summary>Disposable scope grouping a command batch into one undo step.</summary>
    public sealed class Transaction : IDisposable
    {
        private readonly UndoManager _owner;
        private readonly bool _outermost;
        private bool _done;

        internal Transaction(UndoManager owner, bool outermost)
        {
            _owner = owner;
            _outermost = outermost;
        }

        public void Commit()
        {
            if (_done)
            {
                return;
            }

            _done = true;
            _owner.EndTransaction(_outermost, false);
        }

        /// <summary>Undoes the batch and discards it entirely.</summary>
        public void Rollback()
        {
            if (_done)
            {
                return;
            }

            _done = true;
            _owner.EndTransaction(_outermost, true);
        }

        public void Dispose() => Commit();
    }

    // A main command plus its derived steps: one undo step, all parts
    // reported so derived entries can be told apart.
    private sealed class FollowedCommand(IModelCommand main, IModelCommand follow) : IMergeableCommand, IStepParts
    {
        private readonly IModelCommand _main = main;
        private readonly List<IModelCommand> _follows = [follow];

        public IEnumerable<IModelCommand> Parts => [_main, .. _follows];

        public string Description => _main.Description;

        public void Execute()
        {
            _main.Execute();
            foreach (var f in _follows)
            {
                f.Execute();
            }
        }

        public void Undo()
        {
            for (var i = _follows.Count - 1; i >= 0; i--)
            {
                _follows[i].Undo();
            }

            _main.Undo();
        }

        // Only the MAIN command decides coalescing — the derived suffix
        // extends with it.
        public bool TryMerge(IModelCommand next) =>
            _main is IMergeableCommand m && m.TryMerge(next);

        public void Add(IModelCommand f) => _follows.Add(f);
    }
}
