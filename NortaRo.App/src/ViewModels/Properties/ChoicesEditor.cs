/*
 * Keeps one row view model per choice of a quiz question and turns each row edit into a model
 * command passed to the supplied execute action. Rows forward text, correctness, removal and moves
 * to the editor, which builds the command, runs it and refreshes. RefreshValue then either
 * re-raises each row's bindings or rebuilds all rows when the choice list has changed.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels.Properties;

/// <summary>Authoring rows for a quiz question's choices; every edit runs as an undoable
/// model command.</summary>
public sealed partial class ChoicesEditor : PropertyEditor
{
    private readonly QuizQuestionObject _question;
    private readonly Action<IModelCommand> _execute;

    public ObservableCollection<ChoiceRow> Rows { get; } = new();

    public ChoicesEditor(QuizQuestionObject question, Action<IModelCommand> execute)
        : base("Choices")
    {
        _question = question;
        _execute = execute;
    }

    /// <summary>
    /// Multiple choice and true/false questions keep one correct choice; for any other question
    /// type SetCorrect changes only the choice it is given.
    /// </summary>
    public bool SingleAnswer => _question.QuestionType is QuestionType.MultipleChoice or QuestionType.TrueFalse;

    [RelayCommand]
    private void AddChoice()
    {
        // With two existing choices the new one is named "Choice 3".
        var c = new QuizChoice { Text = $"Choice {_question.Choices.Count + 1}" };

        _execute(new InsertItemCommand<QuizChoice>(_question.Choices, c, -1, "Add Choice"));
        Refresh();
    }

    protected override void RefreshValue()
    {
        // Rows are kept only when they hold the same choices in the same order; an added, removed
        // or moved choice rebuilds every row.
        if (Rows.Count == _question.Choices.Count && Rows.Select(r => r.Choice).SequenceEqual(_question.Choices))
        {
            // Same choices: refresh the rows in place.
            foreach (var row in Rows)
                row.Refresh();

            return;
        }

        Rows.Clear();

        foreach (var c in _question.Choices)
            Rows.Add(new ChoiceRow(this, c));

        // SingleAnswer is raised only on a rebuild, not on the in-place path above.
        OnPropertyChanged(nameof(SingleAnswer));
    }

    internal void SetText(QuizChoice c, string text)
        => _execute(SetPropertyCommand.Create(c, nameof(QuizChoice.Text), text, "Edit Choice"));

    internal void SetCorrect(QuizChoice c, bool value)
    {
        // Single-answer questions keep exactly one correct choice: checking one clears
        // the rest through one composite command, so the change undoes as one step.
        if (SingleAnswer && value)
        {
            // For three choices with the second checked, this yields IsCorrect false, true, false.
            // Unchecking in a single-answer question takes the else branch instead and can leave
            // no choice correct.
            var frames = _question.Choices
                .Select(x => SetPropertyCommand.Create((object)x, nameof(QuizChoice.IsCorrect), x == c, "Set Correct Answer"))
                .ToList();

            _execute(new CompositeCommand("Set Correct Answer", frames));
        }
        else
        {
            _execute(SetPropertyCommand.Create(c, nameof(QuizChoice.IsCorrect), value, "Set Correct Answer"));
        }

        Refresh();
    }

    internal void Remove(QuizChoice c)
    {
        _execute(new RemoveItemCommand<QuizChoice>(_question.Choices, c, "Delete Choice"));
        Refresh();
    }

    internal void Move(QuizChoice c, int delta)
    {
        var from = _question.Choices.IndexOf(c);
        var to = from + delta;

        // Moving the first choice up gives -1 and moving the last one down gives Count; both are
        // ignored with no command.
        if (to < 0 || to >= _question.Choices.Count)
            return;

        _execute(new MoveItemCommand<QuizChoice>(_question.Choices, c, to, "Move Choice"));
        Refresh();
    }
}

public sealed partial class ChoiceRow : ObservableObject
{
    private ChoicesEditor _owner;

    public ChoiceRow(ChoicesEditor owner, QuizChoice choice)
    {
        _owner = owner;
        Choice = choice;
    }

    public QuizChoice Choice { get; }

    public string Text
    {
        get => Choice.Text;
        set
        {
            // Skipping an unchanged value keeps a binding that writes back the same text from
            // issuing a command that changes nothing.
            if (value != Choice.Text)
                _owner.SetText(Choice, value);
        }
    }

    public bool IsCorrect
    {
        get => Choice.IsCorrect;
        set
        {
            if (value != Choice.IsCorrect)
                _owner.SetCorrect(Choice, value);
        }
    }

    [RelayCommand]
    private void Remove() => _owner.Remove(Choice);

    [RelayCommand]
    private void MoveUp() => _owner.Move(Choice, -1);

    [RelayCommand]
    private void MoveDown() => _owner.Move(Choice, 1);

    /// <summary>
    /// Raising both names makes the bindings read Text and IsCorrect again from the QuizChoice.
    /// </summary>
    public void Refresh()
    {
        OnPropertyChanged(nameof(Text));
        OnPropertyChanged(nameof(IsCorrect));
    }
}
