using System.Collections.Generic;
using System.IO;
using System.Linq;
using NortaRo.App.Services;
using NortaRo.App.ViewModels;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.App.Questions;

/// <summary>Everything a QUESTION FORM's body needs from its panel: the document, the question
/// and its slide, the panel's execute, run and rebuild actions, and the entry-grid setup every
/// editor's grid shares.
///
/// <para>Capabilities are recomputed per call.</para></summary>
public sealed class QuestionFormContext
{
    private readonly System.Action<IModelCommand> _execute;
    private readonly System.Action<IModelCommand, string?> _run;
    private readonly System.Action _rebuild;

    public QuestionFormContext(DocumentViewModel document, QuizQuestionObject question, Slide slide, bool spellCheck,
        System.Action<IModelCommand> execute, System.Action<IModelCommand, string?> run, System.Action rebuild)
    {
        Document = document;
        Question = question;
        Slide = slide;
        SpellCheck = spellCheck;
        _execute = execute;
        _run = run;
        _rebuild = rebuild;
    }

    public DocumentViewModel Document { get; }
    public Project Project => Document.Project;
    public QuizQuestionObject Question { get; }
    public Slide Slide { get; }
    public bool SpellCheck { get; }

    /// <summary>
    /// Recomputed on each read, unlike the options view model, so a type change shows up on the
    /// next grid build.
    /// </summary>
    public QuestionFormCapabilities Capabilities => QuestionFormBodies.CapabilitiesOf(Question);

    /// <summary>Runs a command through the panel's execute action.</summary>
    public void Execute(IModelCommand command) => _execute(command);

    /// <summary>Runs a command through the panel's run action. <paramref name="focusTag"/> names
    /// what keyboard focus lands on afterwards; null keeps the current focus.</summary>
    public void Run(IModelCommand command, string? focusTag = null) => _run(command, focusTag);

    /// <summary>Refreshes the panel for a change the grid's Run could not reach.</summary>
    public void Rebuild() => _rebuild();

    /// <summary>Scopes a command to this editor's slide and question.</summary>
    public IModelCommand Synced(IModelCommand command) =>
        QuestionCommands.Synced(command, Slide, Question, Project);

    public EntryGridViewModel Grid(IEntryGridSource source, EntryGridOptions options)
    {
        QuestionFormCapabilities capabilities = Capabilities;
        QuizQuestionObject q = Question;
        // Each column is shown when the question calls for it; the caller's own ask rides
        // alongside.
        bool graded = !q.IsEffectiveSurvey;
        // Each flag is an OR, so the question can turn a column on but never hides one the caller
        // asked for.
        options = options with
        {
            ShowFeedback = options.ShowFeedback
                || (capabilities.SupportsFeedbackByChoice && q.FeedbackMode == OutcomeMode.Specific),
            ShowPoints = options.ShowPoints
                || (capabilities.SupportsScoreByChoice && graded && q.ScoreMode == ScoreMode.ByChoice),
            // The pin column shows whenever this question's answers are shuffled.
            ShowPin = options.ShowPin || (capabilities.SupportsShuffle && QuestionCommands.IsShuffled(q))
        };
        // Only filled when the caller left it null; branch targets appear only for per-choice
        // branching on a choice-based type.
        options.BranchOptions ??= q.BranchMode == OutcomeMode.Specific && QuestionTypes.UsesChoices(q.QuestionType)
            ? GoToTargets.Options(Project).Select(o => new BranchOption(o.Label, o.Value)).ToList() : null;
        options.SpellCheck = SpellCheck;

        // Every grid edit is scoped to this slide and question before it runs, so grid edits get
        // the same syncing as the option buttons.
        return new EntryGridViewModel(source, options, c => this.Execute(this.Synced(c)));
    }

    /// <summary>Picks a file and imports it as an asset; a read failure is reported and yields
    /// null.</summary>
    public NortaRo.Core.Model.Asset? ImportAsset(string filter, string title)
    {
        // A cancelled dialog returns null with no error shown.
        string? path = Document.Dialogs.ShowOpenFile(filter, title);
        if (path == null) { return null; }
        try
        {
            return AssetImport.Import(Document.Document, path);
        }
        catch (System.Exception ex) when (ex is IOException or System.UnauthorizedAccessException)
        {
            Document.Dialogs.ShowError($"The file could not be read: {ex.Message}");
            return null;
        }
    }

    /// <summary>"(none)" then every image asset in the project.</summary>
    public IEnumerable<(string Name, object? Value)> ImageAssets()
    {
        // The none entry comes first with a null value, so a picker can clear the image.
        yield return ("(none)", null);
        foreach (Asset a in Project.Assets.Where(a => a.Kind == AssetKind.Image))
        {
            yield return (a.FileName, a.Id);
        }
    }

    /// <summary>The file path for an asset id, or null when there is no such file.</summary>
    public string? AssetFile(string? assetId)
    {
        Asset? a = assetId == null ? null : Project.FindAsset(assetId);
        string? p = a == null ? null : Document.AssetPath(a);
        // A recorded asset whose file is gone from disk gives null, the same as an unknown id.
        return p != null && File.Exists(p) ? p : null;
    }

}
