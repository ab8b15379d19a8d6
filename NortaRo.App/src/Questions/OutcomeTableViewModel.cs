using System.ComponentModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.ViewModels;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.App.Questions;

/// <summary>
/// The outcomes table of a quiz question: one row per outcome, with feedback
/// editing inline, a functional "go to slide" for the branch outcomes, and
/// editable success/failure points for them.
/// </summary>
public sealed class OutcomeTableViewModel : INotifyPropertyChanged
{
    /// <summary>The shown number for an outcome with nothing to score.</summary>
    public const string NoPoints = "–";

    // Never raised; the rows report their own changes.
    public event PropertyChangedEventHandler? PropertyChanged { add { } remove { } }

    public OutcomeTableViewModel(DocumentViewModel document, QuizQuestionObject question,
        Slide? slide, Action<IModelCommand> execute, Func<OutcomeDialogViewModel, bool> showMore)
    {
        Document = document;
        Question = question;
        Slide = slide;
        Execute = execute;
        ShowMore = showMore;
        // Rows are built once; outcomes that become visible later need a new table.
        Rows = QuestionOutcomes.Visible(question).Select(o => new OutcomeRowViewModel(this, o)).ToList();
    }

    internal DocumentViewModel Document { get; }
    internal QuizQuestionObject Question { get; }
    internal Slide? Slide { get; }
    internal Action<IModelCommand> Execute { get; }
    internal Func<OutcomeDialogViewModel, bool> ShowMore { get; }

    public IReadOnlyList<OutcomeRowViewModel> Rows { get; }

    /// <summary>Whether any row has editable points — the points column.</summary>
    public bool ShowPoints => !Question.IsEffectiveSurvey && Question.ScoreMode == ScoreMode.ByQuestion;

    /// <summary>Whether feedback is off — the rows still allow branching points etc.</summary>
    public bool FeedbackOff => Question.FeedbackMode == OutcomeMode.Off;

    /// <summary>The note shown above the rows when feedback is not used as usual.</summary>
    public string? Note =>
        Question.FeedbackMode switch
        {
            OutcomeMode.Off => "Feedback is off for this question (Question tab > Feedback). Branching still applies.",
            OutcomeMode.PerChoice => "Feedback is given per choice in the grid above; these texts are used when no choice feedback applies.",
            _ => null,
        };
}

/// <summary>
/// One row of the outcomes table. Editing writes the change straight onto the
/// project's command stack (one undo step per edit); the feedback box title, the
/// points and the branch label repaint on it.
/// </summary>
public sealed partial class OutcomeRowViewModel : ObservableObject
{
    private readonly OutcomeTableViewModel _table;

    internal OutcomeRowViewModel(OutcomeTableViewModel table, QuestionOutcome outcome)
    {
        _table = table;
        Outcome = outcome;
    }

    /// <summary>The outcome of this row.</summary>
    public QuestionOutcome Outcome { get; }

    /// <summary>"Correct", "Incorrect" "No attempts left" etc.</summary>
    public string Label => QuestionOutcomes.Label(_table.Question, Outcome);

    /// <summary>The feedback name of the row — not shown, for the accessibility label.</summary>
    public string FeedbackName => Label + " feedback";

    /// <summary>The feedback text — edited inline, one undo step when left.</summary>
    public string Feedback
    {
        get => QuestionOutcomes.Feedback(_table.Question, Outcome);
        set
        {
            // Skips identical text so leaving the box unchanged adds no undo step.
            if (value == Feedback) return;
            _table.Execute(QuestionCommands.SetOutcomeFeedback(
                _table.Question, Outcome, value, _table.Slide, _table.Document.Project));
            // Raised after execution so the getter rereads the model, which may have normalised
            // the text.
            OnPropertyChanged();
        }
    }

    /// <summary>Whether the points cell is shown for this row — Correct, Incorrect and attempt penalty.</summary>
    public bool PointsEditable => Outcome is QuestionOutcome.Correct or QuestionOutcome.Incorrect
        or QuestionOutcome.Hint;

    /// <summary>The success/failure points — editable; the others show the dash.</summary>
    public string Points
    {
        get
        {
            return Outcome switch
            {
                QuestionOutcome.Correct => _table.Question.Points.ToString("0.##", CultureInfo.InvariantCulture),
                QuestionOutcome.Incorrect => _table.Question.IncorrectPoints.ToString("0.##", CultureInfo.InvariantCulture),
                QuestionOutcome.Hint => (-_table.Question.HintPenalty).ToString("0.##", CultureInfo.InvariantCulture),
                _ => OutcomeTableViewModel.NoPoints,
            };
        }
        set
        {
            // A comma is taken as the decimal point, so "1,5" reads as 1.5; non-numbers,
            // infinities and NaN are ignored and the cell repaints the stored value.
            if (!PointsEditable ||
                !double.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double points) ||
                !double.IsFinite(points)) return;
            var question = _table.Question;
            // Negative success points are dropped silently and the cell reverts.
            if (Outcome == QuestionOutcome.Correct && points >= 0 && points != question.Points)
            {
                _table.Execute(QuestionCommands.SetPoints(question, points));
            }
            else if (Outcome == QuestionOutcome.Incorrect && points != question.IncorrectPoints)
            {
                _table.Execute(QuestionCommands.SetIncorrectPoints(question, points));
            }
            else if (Outcome == QuestionOutcome.Hint && Math.Abs(points) != question.HintPenalty)
            {
                _table.Execute(QuestionCommands.SetHintPenalty(question, Math.Abs(points)));
            }
            // Raised even when nothing was applied, so a rejected entry is replaced by the stored
            // value.
            OnPropertyChanged();
        }
    }

    /// <summary>The branch target label ("Branch to: ..."), empty for the others.</summary>
    public string BranchSummary
    {
        get
        {
            // No label unless the outcome branches, has a target and the question branches per
            // outcome.
            if (!QuestionOutcomes.CanBranch(Outcome) || QuestionOutcomes.GoTo(_table.Question, Outcome) is not { } goTo ||
                _table.Question.BranchMode != OutcomeMode.PerOutcome)
            {
                return string.Empty;
            }
            string name = GoToTargets.Options(_table.Document.Project)
                .FirstOrDefault(o => o.Value == goTo).Label ?? "a deleted slide";
            return "Branch to: " + name;
        }
    }

    /// <summary>Opens the full dialog — rich feedback text, audio, branching.</summary>
    [RelayCommand]
    private void More()
    {
        var dialog = new OutcomeDialogViewModel(_table.Document, _table.Question, _table.Slide, Outcome);
        // A cancelled dialog or one with no changes executes nothing.
        if (!_table.ShowMore(dialog) || dialog.BuildCommand() is not { } command) return;
        _table.Execute(command);
        // The dialog can change feedback and branch together, so both cells repaint.
        OnPropertyChanged(nameof(Feedback));
        OnPropertyChanged(nameof(BranchSummary));
    }
}
