namespace NortaRo.Core.Commands;

/// <summary>An undoable change to the model: what it does, and how to take it back.</summary>
public interface IModelCommand
{
    /// <summary>The undo/redo menu text.</summary>
    string Description { get; }

    void Execute();

    void Undo();
}

/// <summary>A command that can absorb the next one into the same undo step (a typing run, a drag).</summary>
public interface IMergeableCommand : IModelCommand
{
    /// <summary>Takes <paramref name="next"/> into this step; false when it stays a step of its own.</summary>
    bool TryMerge(IModelCommand next);
}

/// <summary>A command that writes properties of one model object.</summary>
public interface IPropertyWriteCommand : IModelCommand
{
    /// <summary>The object whose properties are written.</summary>
    object Target { get; }
}

/// <summary>A history step made of several commands, reported part by part.</summary>
public interface IStepParts
{
    IEnumerable<IModelCommand> Parts { get; }
}

/// <summary>Marks a command that changes the theme or layouts, so every slide is refreshed.</summary>
public interface IThemeAffecting
{
}

/// <summary>What changed in the undo history (<see cref="UndoChangedEventArgs.Kind"/>).</summary>
public enum UndoChangeKind
{
    Executed,
    Undone,
    Redone,
    Saved,
    Cleared,
    Reloaded,
    /// <summary>A transaction closed with nothing written.</summary>
    CommitUnchanged,
    /// <summary>A grouped step.</summary>
    Composite,
    Do = Executed,
    Undo = Undone,
    Redo = Redone,
}
