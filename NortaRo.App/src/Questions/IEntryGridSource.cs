using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.App.Questions;

/// <summary>
/// The rows an entry grid edits (see <see cref="ListGridSource{T}"/>): their text per column,
/// the correct mark, and the commands that change, add, remove and move rows.
/// </summary>
public interface IEntryGridSource
{
    int Count { get; }

    string Text(int row, int column);

    IModelCommand SetText(int row, int column, string text);

    IModelCommand Insert(int index, int column, string text);

    IModelCommand Remove(int row);

    IModelCommand Move(int row, int newIndex);

    bool IsCorrect(int row);

    /// <summary>The command that marks the row correct or not; null where rows carry no mark.</summary>
    IModelCommand? SetCorrect(int row, bool correct);

    /// <summary>The quiz choice behind the row, when the rows are choices.</summary>
    QuizChoice? Choice(int row);
}
