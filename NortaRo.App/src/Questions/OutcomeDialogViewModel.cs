using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.App.ViewModels;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.App.Questions;

/// <summary>A named goto-slide target: shown name, stored identity (empty = quit).</summary>
public sealed record BranchOption(string Label, string Value);

/// <summary>
/// The "More..." dialog for one outcome: feedback text (rich when the slide has
/// one designed for it), "go to slide" and — rich — feedback audio. Backs
/// <c>OutcomeDialog</c> from the outcomes table, where feedback, branching and
/// points are edited inline instead.
/// </summary>
public sealed partial class OutcomeDialogViewModel : ObservableObject
{
    private const string AudioFilter = "Audio|*.mp3;*.wav;*.m4a;*.aac;*.ogg|All files|*.*";
    /// <summary>The shown audio name when no audio is picked.</summary>
    public const string NoAudio = "(no audio)";

    private readonly DocumentViewModel _document;
    private readonly AudioObject? _existingAudio;
    private Asset? _newAudio;
    private bool _audioRemoved;

    public OutcomeDialogViewModel(DocumentViewModel document, QuizQuestionObject question,
        Slide? slide, QuestionOutcome outcome)
    {
        _document = document;
        Question = question;
        Slide = slide;
        Outcome = outcome;

        FeedbackText = QuestionOutcomes.Feedback(question, outcome);
        // Only a text box named exactly "Feedback Text" on the outcome's layer counts as rich
        // feedback; a missing slide, layer or box leaves the dialog plain.
        FeedbackBox = (slide != null && QuestionOutcomes.LayerId(question, outcome) is { } layerId ? slide.FindLayer(layerId) : null)
            ?.AllObjects().OfType<TextBoxObject>().FirstOrDefault(o => o.Name == "Feedback Text");

        BranchOptions = GoToTargets.Options(document.Project).Select(o => new BranchOption(o.Label, o.Value)).ToList();
        string current = QuestionOutcomes.GoTo(question, outcome);
        // An unknown stored target falls back to the first option; this needs at least one option
        // or indexing throws.
        SelectedBranch = BranchOptions.FirstOrDefault(b => b.Value == current) ?? BranchOptions[0];

        _existingAudio = slide == null ? null : QuestionCommands.FeedbackAudio(slide, question, outcome);
        // A missing asset id or asset shows the no-audio name rather than failing.
        AudioName = (_existingAudio?.AssetId is { } assetId ? document.Project.FindAsset(assetId)?.FileName : null) ?? NoAudio;
    }

    public Project Project => _document.Project;
    public QuizQuestionObject Question { get; }
    public Slide? Slide { get; }
    public QuestionOutcome Outcome { get; }
    public string Title => "Feedback: " + QuestionOutcomes.Label(Question, Outcome);

    /// <summary>The designed feedback text box, or <c>null</c> for a bare question.</summary>
    public TextBoxObject? FeedbackBox { get; }
    /// <summary>Whether the feedback is a rich text box the author edits.</summary>
    public bool IsRich => FeedbackBox != null;
    /// <summary>Whether the outcome's branch ("go to slide") is functional.</summary>
    public bool CanBranch => QuestionOutcomes.CanBranch(Outcome);
    /// <summary>Whether the dialog has an audio row at all (rich outcomes only).</summary>
    public bool CanHaveAudio => IsRich && (CanBranch || Outcome == QuestionOutcome.TimeOut);

    [ObservableProperty]
    private string _feedbackText;

    /// <summary>The rich text of the feedback box, read when saving (RTF view).</summary>
    public RichText? EditedRichText { get; set; }

    [ObservableProperty]
    private BranchOption _selectedBranch;

    [ObservableProperty]
    private string _audioName;

    public IReadOnlyList<BranchOption> BranchOptions { get; }

    [RelayCommand]
    private void ChooseAudio()
    {
        string? path = _document.Dialogs.ShowOpenFile(AudioFilter, "Feedback audio");
        if (path == null) return;
        try
        {
            SetAudio(AssetImport.Import(_document.Document, path));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _document.Dialogs.ShowError("The file could not be read: " + ex.Message);
        }
    }

    /// <summary>Sets the picked audio; the project gains the asset when it applies.</summary>
    public void SetAudio(Asset asset)
    {
        _newAudio = asset;
        // A new pick cancels an earlier removal in the same dialog session.
        _audioRemoved = false;
        AudioName = asset.FileName;
    }

    [RelayCommand]
    private void RemoveAudio()
    {
        _newAudio = null;
        _audioRemoved = true;
        AudioName = NoAudio;
    }

    /// <summary>The command for the edits — still unapplied — or <c>null</c> when nothing changed.</summary>
    public IModelCommand? BuildCommand()
    {
        Project project = _document.Project;
        var commands = new List<IModelCommand>();

        // The rich text wins over the plain box when both exist, so the plain feedback stays in
        // step with what the formatted box shows.
        string plainText = EditedRichText?.PlainText ?? FeedbackText;
        // A missing current text counts as changed, so the edited rich text is always written when
        // the box had none.
        if (FeedbackBox != null && EditedRichText != null &&
            !RichTextEquals(FeedbackBox.Text, EditedRichText))
        {
            commands.Add(SetPropertyCommand.Create(FeedbackBox, nameof(TextBoxObject.Text), EditedRichText, "Format feedback"));
        }
        if (plainText != QuestionOutcomes.Feedback(Question, Outcome))
        {
            commands.Add(QuestionCommands.SetOutcomeFeedback(Question, Outcome, plainText, Slide, project));
        }
        // Non-branch outcomes keep their stored target even if the combo box moved, since their
        // branch has no effect.
        if (CanBranch && SelectedBranch.Value != QuestionOutcomes.GoTo(Question, Outcome))
        {
            commands.Add(QuestionCommands.SetOutcomeGoTo(Question, Outcome, SelectedBranch.Value));
        }
        // Audio is touched only on a new pick or a removal of audio that was there; removing when
        // none existed adds no step.
        if (Slide != null && CanHaveAudio && (_newAudio != null || (_audioRemoved && _existingAudio != null)))
        {
            // A null new asset here means removal; the call may still return null, and then no
            // step is added.
            IModelCommand? audio = QuestionCommands.SetFeedbackAudio(Slide, Question, Outcome, _newAudio, project);
            if (audio != null) commands.Add(audio);
        }

        // All edits go into one composite so the whole dialog is undone as one step; nothing
        // changed gives null so no empty step is pushed.
        return commands.Count == 0
            ? null
            : new CompositeCommand("Edit " + QuestionOutcomes.Label(Question, Outcome).ToLowerInvariant() +
                " feedback", commands);
    }

    /// <summary>
    /// A missing current text never equals the edit.
    /// </summary>
    private static bool RichTextEquals(RichText? a, RichText b) =>
        a != null && NortaRo.Core.IO.ProjectSerializer.FragmentEquals(a, b);
}
