/*
 * Groups commands into one undoable step: Execute runs them in list order and Undo calls each Undo
 * in reverse order, so later commands are unwound before earlier ones.
 */
namespace NortaRo.Core.Commands;

/// <summary>A sequence of commands that undoes as one — reordering several
/// objects is one action.</summary>
public sealed class CompositeCommand : IModelCommand
{
    private readonly List<IModelCommand> _commands;

    public CompositeCommand(string description, params IEnumerable<IModelCommand> commands)
    {
        Description = description;
        _commands = commands.ToList();
    }

    public string Description { get; }
    public IReadOnlyList<IModelCommand> Commands => _commands;

    public void Execute()
    {
        foreach (var c in _commands) c.Execute();
    }

    public void Undo()
    {
        for (int i = _commands.Count - 1; i >= 0; i--) _commands[i].Undo();
    }

    internal void Add(IModelCommand c) => _commands.Add(c);
}
