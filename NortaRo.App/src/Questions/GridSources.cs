using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.App.Questions;

/// <summary>Adapts a backing list to the grid, with per-editor behavior plugged in as delegates.</summary>
public sealed class ListGridSource<T>(
    IList<T> list,
    Func<T, int, string> get,
    Func<int, T, int, string, IModelCommand> set,
    Func<int, string, T> create) : IEntryGridSource
{
    /// <summary>
    /// Null leaves the grid without correctness: IsCorrect then reports false for every row and
    /// SetCorrect returns no command.
    /// </summary>
    public Func<T, bool>? CorrectOf { get; init; }
    /// <summary>
    /// When this is null or returns null, Remove falls back to a plain list removal of the same
    /// item.
    /// </summary>
    public Func<T, IModelCommand>? RemoveOf { get; init; }
    public Func<T, bool, IModelCommand>? SetCorrectOf { get; init; }
    /// <summary>
    /// Receives the item and its target index; null falls back to a plain list move.
    /// </summary>
    public Func<T, int, IModelCommand>? MoveOf { get; init; }

    public int Count => list.Count;

    public string Text(int row, int column) => get(list[row], column);

    /// <summary>
    /// The row index goes to the setter alongside the item, so a value-typed list such as strings
    /// can be replaced by position.
    /// </summary>
    public IModelCommand SetText(int row, int column, string text) => set(row, list[row], column, text);
    /// <summary>
    /// The new item is built from the typed column, so text typed into the second placeholder cell
    /// lands in the second field.
    /// </summary>
    public IModelCommand Insert(int index, int column, string text) => new InsertItemCommand<T>(list, create(column, text), index, "Add row");
    public IModelCommand Remove(int row) => RemoveOf?.Invoke(list[row]) ?? new RemoveItemCommand<T>(list, list[row], "Delete row");
    public IModelCommand Move(int row, int newIndex) => MoveOf?.Invoke(list[row], newIndex) ?? new MoveItemCommand<T>(list, list[row], newIndex, "Move row");

    public bool IsCorrect(int row) => CorrectOf?.Invoke(list[row]) ?? false;
    public IModelCommand? SetCorrect(int row, bool correct) => SetCorrectOf?.Invoke(list[row], correct);
    /// <summary>
    /// Null for any element type other than QuizChoice, so only choice grids expose a choice per
    /// row.
    /// </summary>
    public QuizChoice? Choice(int row) => list[row] as QuizChoice;
}

/// <summary>The presets, so each editor is one line.</summary>
public static class GridSources
{
    /// <summary>Choices-only: Text, no correctness column — survey and short-answer. Wired to return commands.</summary>
    public static ListGridSource<QuizChoice> Choices(IList<QuizChoice> list, Core.Model.Project? project = null,
        QuizQuestionObject? question = null) => new(list,
        get: (c, _) => c.Text,
        set: (_, c, _, t) => SetPropertyCommand.Create(c, nameof(QuizChoice.Text), t, "Edit choice"),
        create: (_, t) => new QuizChoice { Text = t })
    {
        // With a project, remove and reorder go through the question commands. Without a project
        // the base commands apply.
        RemoveOf = project is null ? null : c => QuestionCommands.RemoveChoice(project, list, c, true),
        MoveOf = project is null || question is null || !ReferenceEquals(list, question.Choices) ? null
            : (c, i) => Core.Interactions.ChoiceObjects.MoveChoice(
                Core.Interactions.ChoiceObjects.SlideOf(project, question), question, c, i),
    };

    /// <summary>Graded: Text + correctness — multiple-choice and likert (MC-likert rule 7: one row set).</summary>
    public static ListGridSource<QuizChoice> GradedChoices(QuizQuestionObject q, Core.Model.Project? project = null) => new(q.Choices,
        get: (c, _) => c.Text,
        set: (_, c, _, t) => SetPropertyCommand.Create(c, nameof(QuizChoice.Text), t, "Edit choice"),
        create: (_, t) => new QuizChoice { Text = t })
    {
        CorrectOf = c => c.IsCorrect,
        SetCorrectOf = (c, on) => QuestionCommands.SetCorrect(q, c, on),
        RemoveOf = project is null ? null : c => QuestionCommands.RemoveChoice(project, q.Choices, c, true),
        MoveOf = project is null ? null : (c, i) => Core.Interactions.ChoiceObjects.MoveChoice(
            Core.Interactions.ChoiceObjects.SlideOf(project, q), q, c, i),
    };

    /// <summary>One-column blank-corpus / feedback grid: a single string list.</summary>
    public static ListGridSource<string> Strings(IList<string> list, string description)
        => new(list, get: (s, _) => s,
            set: (i, _, _, t) => new SetListItemCommand<string>(list, i, t, description),
            create: (_, t) => t);

    /// <summary>Two-column matching grid: a Pairs list.</summary>
    public static ListGridSource<MatchPair> Pairs(IList<MatchPair> list)
        => new(list, get: (p, col) => col == 0 ? p.Prompt : p.Answer,
            set: (_, p, col, t) => SetPropertyCommand.Create(p, col == 0 ? nameof(MatchPair.Prompt) : nameof(MatchPair.Answer), t, "Edit pair"),
            create: (col, t) => col == 0 ? new MatchPair { Prompt = t } : new MatchPair { Answer = t });
}

/// <summary>Replaces a string-list element in place, undoable — for the blank corpus and feedback lists.</summary>
public sealed class SetListItemCommand<T>(IList<T> list, int index, T value, string description) : IModelCommand
{
    /// <summary>
    /// Captured on Execute rather than construction, so a redo after other edits restores what was
    /// there at that time.
    /// </summary>
    private T _old = default!;
    public string Description { get; } = description;
    /// <summary>
    /// The index is fixed when the command is built, so any insert, removal or move before it must
    /// be undone first or Undo writes to the wrong slot.
    /// </summary>
    public void Execute() { _old = list[index]; list[index] = value; }
    public void Undo() => list[index] = _old;
}
