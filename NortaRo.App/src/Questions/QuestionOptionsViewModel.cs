using System.Collections.Generic;
using System.Linq;
using NortaRo.App.ViewModels;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using CommunityToolkit.Mvvm.ComponentModel;

namespace NortaRo.App.Questions;

/// <summary>One choice in a value button's menu: the text shown, the stored value it stands for,
/// and its icon.</summary>
public sealed record OptionItem(string Label, object? Value, string Icon);

/// <summary>One entry in the feedback-master menu: a master (null for none) and whether it is the
/// one currently in use.</summary>
public sealed record FeedbackMasterItem(string Name, SlideMaster? Master, bool IsActive);

/// <summary>Everything the quiz-question editor's value buttons read and write, bound once to
/// the selected question. The buttons show the current value and are the control — a value is
/// picked in a menu, never typed — so each property here is one stamp: read the model, name the
/// menu choices, write back the chosen value.
///
/// <para>Most writes are plain property edits (<see cref="SetPropertyCommand"/>), since the
/// metadata really is a property of the question. A write that must keep two stored fields in
/// step — Feedback mode and the slide's active feedback layer — goes through
/// <see cref="QuestionCommands"/>.</para></summary>
public sealed class QuestionOptionsViewModel : ObservableObject
{
    // The option lists, in menu order.
    private static readonly OptionItem FeedbackByQuestion = new("By Question", OutcomeMode.Inherit, "Icon.FeedbackMode");
    private static readonly OptionItem FeedbackByChoice = new("By Choice", OutcomeMode.Specific, "Icon.FeedbackMode");
    private static readonly OptionItem FeedbackNone = new("None", OutcomeMode.None, "Icon.FeedbackMode");

    private static readonly OptionItem BranchByQuestion = new("By Question", OutcomeMode.Inherit, "Icon.BranchArrows");
    private static readonly OptionItem BranchByChoice = new("By Choice", OutcomeMode.Specific, "Icon.BranchArrows");
    private static readonly OptionItem BranchNone = new("None", OutcomeMode.None, "Icon.BranchArrows");

    private static readonly OptionItem SubmitOnSlide = new("Slide Button", false, "Icon.Button");
    private static readonly OptionItem SubmitWithPlayer = new("Player Button", true, "Icon.PlayerSettings");

    private static readonly OptionItem ShuffleAnswers = new("Answers", true, "Icon.Shuffle");
    private static readonly OptionItem ShuffleNone = new("None", false, "Icon.Shuffle");

    private static readonly OptionItem ScoreByQuestion = new("By Question", ScoreMode.ByQuestion, "Icon.Score");
    private static readonly OptionItem ScoreByChoice = new("By Choice", ScoreMode.ByChoice, "Icon.Score");

    /// <summary>
    /// Ten counted entries and then Unlimited with value 0, giving 11 items; the Attempts getter
    /// relies on Unlimited staying last.
    /// </summary>
    private static readonly IReadOnlyList<OptionItem> s_attempts =
        Enumerable.Range(1, 10).Select(n => new OptionItem(n.ToString(System.Globalization.CultureInfo.InvariantCulture), n, "Icon.Attempts"))
            .Concat(new[] { new OptionItem("Unlimited", 0, "Icon.Attempts") }).ToList();

    private static readonly OptionItem TimeoutMarkIncorrect = new("Mark Incorrect", QuestionTimeoutAction.MarkIncorrect, "Icon.TimeOut");
    private static readonly OptionItem TimeoutSubmitAnswer = new("Submit Answer", QuestionTimeoutAction.SubmitAnswer, "Icon.TimeOut");

    public QuestionOptionsViewModel(DocumentViewModel document, QuizQuestionObject question, Slide slide,
        System.Action<IModelCommand>? execute = null)
    {
        _document = document;
        Question = question;
        Slide = slide;
        // Tests or hosts can pass their own execute; otherwise commands go to the document and its
        // undo stack.
        _execute = execute ?? document.Execute;
        // Capabilities are fixed at construction, so a question-type change needs a new instance.
        Capabilities = QuestionFormBodies.CapabilitiesOf(question);
    }

    public IReadOnlyList<OptionItem> ShuffleOptions { get; } = new[] { ShuffleAnswers, ShuffleNone };
    public IReadOnlyList<OptionItem> TimeoutOptions { get; } = new[] { TimeoutMarkIncorrect, TimeoutSubmitAnswer };
    public IReadOnlyList<OptionItem> SubmitOptions { get; } = new[] { SubmitOnSlide, SubmitWithPlayer };

    public QuizQuestionObject Question { get; }
    public Slide? Slide { get; }
    public QuestionFormCapabilities Capabilities { get; }
    private bool Graded => !Question.IsEffectiveSurvey;
    private Project Project => _document.Project;

    /// <summary>The feedback modes this question type offers; By Choice only where the type
    /// supports per-choice feedback.</summary>
    public IReadOnlyList<OptionItem> FeedbackOptions => !Capabilities.SupportsFeedbackByChoice
        ? new[] { FeedbackByQuestion, FeedbackNone } : new[] { FeedbackByQuestion, FeedbackByChoice, FeedbackNone };

    /// <summary>Where this question's feedback comes from: the question as a whole, each choice,
    /// or none.</summary>
    public OptionItem Feedback
    {
        // A stored mode not offered by this type, such as By Choice where per-choice feedback is
        // unsupported, reads back as By Question rather than leaving the button blank.
        get => FeedbackOptions.FirstOrDefault(o => Equals(o.Value, Question.FeedbackMode)) ?? FeedbackByQuestion;
        set
        {
            if (value == null || Equals(value.Value, Question.FeedbackMode)) { return; }
            // Feedback mode goes through QuestionCommands with the slide and project because it is
            // kept in step with the slide's active feedback layer; a plain property edit would let
            // the two drift.
            _execute(QuestionCommands.SetFeedbackMode(Question, (OutcomeMode)value.Value!, Slide, Project));
            OnPropertyChanged(nameof(Feedback));
        }
    }

    /// <summary>The branching modes this question type offers.</summary>
    public IReadOnlyList<OptionItem> BranchOptions => !Capabilities.SupportsFeedbackByChoice
        ? new[] { BranchByQuestion, BranchNone } : new[] { BranchByQuestion, BranchByChoice, BranchNone };

    public OptionItem Branch
    {
        // Unlike Feedback, an unmatched branch mode falls back to None.
        get => BranchOptions.FirstOrDefault(o => Equals(o.Value, Question.BranchMode)) ?? BranchNone;
        set
        {
            if (value == null || Equals(value.Value, Question.BranchMode)) { return; }
            _execute(QuestionCommands.SetBranchMode(Question, (OutcomeMode)value.Value!));
            OnPropertyChanged(nameof(Branch));
        }
    }

    /// <summary>Whether this question type has answer choices to shuffle — the one reason the
    /// Shuffle stamp ever appears.</summary>
    public bool CanShuffle => Capabilities.SupportsShuffle;

    /// <summary>Whether the answer order is shuffled.</summary>
    public OptionItem Shuffle
    {
        get => !CanShuffle || !QuestionCommands.IsShuffled(Question) ? ShuffleNone : ShuffleAnswers;
        set
        {
            // The CanShuffle guard keeps a type without choices from gaining a shuffle flag even
            // if a stale binding writes here.
            if (value == null || !CanShuffle || (bool)value.Value! == QuestionCommands.IsShuffled(Question)) { return; }
            _execute(QuestionCommands.SetShuffle(Question, (bool)value.Value));
            OnPropertyChanged(nameof(Shuffle));
        }
    }

    public bool Required
    {
        get => Question.Required;
        set
        {
            if (value == Question.Required) { return; }
            _execute(SetPropertyCommand.Create(Question, nameof(QuizQuestionObject.Required), value,
                value ? "Require Answer" : "Allow Skipping"));
            OnPropertyChanged(nameof(Required));
        }
    }

    public bool HasHint
    {
        get => Question.HintText != null;
        set
        {
            if (value == HasHint) { return; }
            _execute(QuestionCommands.SetHint(Question, value));
            OnPropertyChanged(nameof(HasHint));
        }
    }

    // The dropdowns. Each change is a command on the undo stack.
    public IReadOnlyList<OptionItem> TimeLimitOptions =>
        QuestionTimeLimits.OptionsWith(Question.TimeLimitSeconds).Select(
            s => new OptionItem(QuestionTimeLimits.Label(s), s, "Icon.QuestionTimer")).ToList();

    /// <summary>The selected question's time limit as a dropdown; None is zero seconds — the
    /// stored no-limit value. The write is synced with the question's slide.</summary>
    public OptionItem TimeLimit
    {
        // First, not FirstOrDefault: OptionsWith is given the stored limit, so the current value
        // is expected always to be among the options; an option list missing it would throw here.
        get => TimeLimitOptions.First(o => (double)o.Value! == Question.TimeLimitSeconds);
        set
        {
            // Values are boxed doubles; the cast throws if an option's value is of any other type.
            if (value == null || (double)value.Value! == Question.TimeLimitSeconds) { return; }
            double stepped = (double)value.Value;
            // Wrapped in Synced so the limit change is kept in step with the question's slide
            // within the same command.
            _execute(QuestionCommands.Synced(SetPropertyCommand.Create(Question, nameof(QuizQuestionObject.TimeLimitSeconds),
                stepped, stepped > 0 ? "Set Time Limit" : "Remove Time Limit"), Slide, Question, Project));
            OnPropertyChanged(nameof(TimeLimit));
            // HasTimeLimit depends on the same field, and the Timeout stamp shows only while it is
            // true.
            OnPropertyChanged(nameof(HasTimeLimit));
        }
    }

    /// <summary>Whether a time limit is set — the Timeout stamp is offered only then.</summary>
    public bool HasTimeLimit => Question.TimeLimitSeconds > 0;

    public OptionItem Timeout
    {
        // Any action other than SubmitAnswer reads as Mark Incorrect.
        get => Question.TimeoutAction == QuestionTimeoutAction.SubmitAnswer ? TimeoutSubmitAnswer : TimeoutMarkIncorrect;
        set
        {
            if (value == null || Equals(value.Value, Question.TimeoutAction)) { return; }
            _execute(SetPropertyCommand.Create(Question, nameof(QuizQuestionObject.TimeoutAction),
                (QuestionTimeoutAction)value.Value!, "Set Time-Out Action"));
            OnPropertyChanged(nameof(Timeout));
        }
    }

    // Scoring by choice is offered only on a graded question whose type supports it.
    public IReadOnlyList<OptionItem> ScoreOptions => !CanScoreByChoice
        ? new[] { ScoreByQuestion } : new[] { ScoreByQuestion, ScoreByChoice };
    public bool CanScoreByChoice => Graded && Capabilities.SupportsScoreByChoice;
    public bool IsScored => Graded;

    /// <summary>Whether this question's choices are scored individually or as a whole.</summary>
    public OptionItem Score
    {
        get => !CanScoreByChoice || Question.ScoreMode != ScoreMode.ByChoice ? ScoreByQuestion : ScoreByChoice;
        set
        {
            // A By Choice pick on an ungraded question, or on a type that can't score by choice,
            // is ignored, matching the getter which then always reads By Question.
            if (value == null || !CanScoreByChoice || Equals(value.Value, Question.ScoreMode)) { return; }
            _execute(QuestionCommands.SetScoreMode(Question, (ScoreMode)value.Value!));
            OnPropertyChanged(nameof(Score));
        }
    }

    // Whether the answer is submitted with a button on the slide or the player's own button.
    public OptionItem Submit
    {
        get => Question.SubmitWithPlayer ? SubmitWithPlayer : SubmitOnSlide;
        set
        {
            if (value == null || (bool)value.Value! == Question.SubmitWithPlayer) { return; }
            _execute(QuestionCommands.SetSubmitWithPlayer(Question, (bool)value.Value, Slide, Project));
            OnPropertyChanged(nameof(Submit));
        }
    }

    // One to ten attempts, then Unlimited.
    public IReadOnlyList<OptionItem> AttemptOptions => s_attempts;

    /// <summary>How many attempts the learner gets — 0 is unlimited. A count not in the list
    /// reads back as Unlimited.</summary>
    public OptionItem Attempts
    {
        // Unlimited is the last entry, so s_attempts[^1] is the fallback; a stored count above
        // ten, or a negative one, shows as Unlimited while the model still holds the original
        // number.
        get => s_attempts.FirstOrDefault(o => (int)o.Value! == Question.Attempts) ?? s_attempts[^1];
        set
        {
            if (value == null || (int)value.Value! == Question.Attempts) { return; }
            // Attempts goes through QuestionCommands with the slide and project rather than as a
            // plain property edit.
            _execute(QuestionCommands.SetAttempts(Question, (int)value.Value, Slide, Project));
            OnPropertyChanged(nameof(Attempts));
        }
    }

    /// <summary>A slide whose layers give it away as a result slide — it has both a "Passed"
    /// and a "Failed" layer.</summary>
    public static bool IsResultSlide(Slide s) =>
        s.Layers.Any(l => l.Name == "Passed") && s.Layers.Any(l => l.Name == "Failed");

    /// <summary>The quiz's result slide choices: "None" first, then every result slide the
    /// project has along with the quiz's current one, then creating a new one. Rebuilt on each
    /// read.</summary>
    public IReadOnlyList<OptionItem> ResultSlideOptions
    {
        get
        {
            // A fresh list on each read, so the None item is a new instance every time; the getter
            // matches by value, not by reference.
            var options = new List<OptionItem> { new("None", null, "Icon.ResultsSlide") };
            foreach (Slide s in Project.AllSlides().Where(s =>
                         IsResultSlide(s) || s.Id == Project.Quiz.ResultSlideId))
            {
                options.Add(new OptionItem(s.Name, s.Id, "Icon.ResultsSlide"));
            }
            // The sentinel string sits in the same Value slot as slide ids, so no slide id may
            // equal NewResultsSlide.
            options.Add(new OptionItem("New results slide...", NewResultsSlide, "Icon.Add"));
            return options;
        }
    }

    /// <summary>Raised when the user picks creating a new result slide.</summary>
    public event System.Action? NewResultsSlideRequested;

    public OptionItem ResultSlide
    {
        get
        {
            IReadOnlyList<OptionItem> options = ResultSlideOptions;
            // The quiz's current result slide is always in the options, even if it lacks Passed
            // and Failed layers, so it matches here; options[0] ("None") covers a null or stale
            // id.
            return options.FirstOrDefault(o => Equals(o.Value, Project.Quiz.ResultSlideId)) ?? options[0];
        }
        set
        {
            if (value == null) { return; }
            // "New results slide..." is a request rather than a destination — the value does not
            // stick, so the button keeps reading the quiz's own result slide.
            if (Equals(value.Value, NewResultsSlide)) { NewResultsSlideRequested?.Invoke(); }
            else if (!Equals(value.Value, Project.Quiz.ResultSlideId))
            {
                // A non-string value becomes null, which clears the result slide just as "None"
                // does.
                _execute(QuestionCommands.SetResultSlide(Project, value.Value as string));
            }
            // Options are raised too, since a new or changed result slide can change what the list
            // holds.
            OnPropertyChanged(nameof(ResultSlideOptions));
            OnPropertyChanged(nameof(ResultSlide));
        }
    }

    /// <summary>The project's feedback masters with the one this question's slide uses marked,
    /// followed by the choice of no master.</summary>
    public IReadOnlyList<FeedbackMasterItem> FeedbackMasters
    {
        get
        {
            // Without a slide there is no current master, so only the plain entry is marked
            // active.
            SlideMaster? current = Slide == null ? null : QuestionCommands.FeedbackMasterOf(Slide, Question, Project);
            var list = Project.Masters.Where(m => m.Kind == MasterKind.Feedback)
                .Select(m => new FeedbackMasterItem(m.Name, m, m == current)).ToList();
            // The choice to go plain is always there.
            list.Add(new FeedbackMasterItem("No master (plain colours)", null, current == null));
            return list;
        }
    }

    /// <summary>Whether a feedback master applies here: a graded question on a slide whose
    /// feedback is by question.</summary>
    public bool CanUseFeedbackMaster => Slide != null && Graded && Question.FeedbackMode == OutcomeMode.Inherit;

    /// <summary>One step — one undo entry (QuestionCommands.SetFeedbackMaster).</summary>
    public void ApplyFeedbackMaster(SlideMaster? master)
    {
        // Re-picking the active master adds no undo entry.
        if (Slide == null || master == QuestionCommands.FeedbackMasterOf(Slide, Question, Project)) { return; }
        _execute(QuestionCommands.SetFeedbackMaster(Slide, Question, Project, master));
        OnPropertyChanged(nameof(FeedbackMasters));
    }

    /// <summary>Tells the buttons the question changed from somewhere this object didn't
    /// edit.</summary>
    public void Refresh() => OnPropertyChanged(string.Empty);

    /// <summary>The value of the "New results slide..." choice, which asks for a new slide
    /// rather than naming one.</summary>
    public const string NewResultsSlide = "new-results-slide";

    private readonly DocumentViewModel _document;
    private readonly System.Action<IModelCommand> _execute;
}
