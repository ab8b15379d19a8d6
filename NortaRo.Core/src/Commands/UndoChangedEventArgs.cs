namespace NortaRo.Core.Commands;

/// <summary>The <see cref="UndoStack.UndoChanged"/> payload.</summary>
/// <param name="Kind">Append / Undo / Redo.</param>
/// <param name="Command">The command that was appended, or the command that executed on Undo/Redo.</param>
public sealed record UndoChangedEventArgs(UndoChangeKind Kind, IModelCommand Command)
{
	/// <summary>The exact stepped-over command on Undo/Redo. Null on Append.</summary>
	public IModelCommand? Step { get; init; }
}
