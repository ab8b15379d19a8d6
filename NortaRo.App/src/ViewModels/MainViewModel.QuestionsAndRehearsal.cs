using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.App.Services.Busy;
using NortaRo.App.Services.Media;
using NortaRo.App.Services.Imaging;
using NortaRo.App.Views;
using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Validation;
using NortaRo.Publish;
using NortaRo.Wpf.Controls;
using NortaRo.Wpf.Rendering;
using Microsoft.Extensions.Logging;
using System.Windows;

namespace NortaRo.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Builds this project as a SCORM package and opens it in the Preview window, so it can be
    /// tried without an LMS.
    /// </summary>
    [RelayCommand]
    private async Task TestScorm(string version)
    {
        if (Document is null || IsBusy)
            return;
        // Any value other than "Scorm2004", including null, builds SCORM 1.2.
        var target = version == "Scorm2004" ? PublishTarget.Scorm2004 : PublishTarget.Scorm12;
        IsBusy = true;
        StatusText = "Building the SCORM test package…";
        try
        {
            // Project and assets are taken before the await, so the build uses the document that
            // was open when the command started.
            var project = Document.Project;
            var assets = Document.Document.Assets;
            var (result, folder) = await Busy.RunAsync("Building the SCORM test package…",
                (progress, ct) => PreviewBuilder.BuildScormTestAsync(
                    project, assets, target, progress.ForPublish(), ct),
                new BusyOptions { CanCancel = true });
            // Warnings do not stop the preview. Only their count is shown.
            StatusText = result.Warnings.Count > 0
                ? $"SCORM test ready ({result.Warnings.Count} warning(s))"
                : "SCORM test ready";
            PreviewWindow.Show(folder, $"SCORM Test Harness — {Document.Project.Title} ({(target == PublishTarget.Scorm2004 ? "SCORM 2004" : "SCORM 1.2")})");
        }
        catch (OperationCanceledException)
        {
            StatusText = "SCORM test cancelled";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException
            or ArgumentException or NotImplementedException)
        {
            _log.LogError(ex, "SCORM test failed");
            _dialogs.ShowError("The SCORM test could not be built:\n" + ex.Message);
            StatusText = "SCORM test failed";
        }
        finally
        {
            IsBusy = false;
        }
    }

    // --- Media integrity ---

    /// <summary>
    /// Background packaging can repair a placeholder the user is currently looking at, and damaged
    /// pictures can turn up lazily while rendering. Mutations go through the document dispatcher, and
    /// only for the document that is still open when the problem arrives.
    /// </summary>
    private void HookAssetIntegrity(ProjectDocument doc)
    {
        if (doc.Assets is not PackageAssetStore store)
            return;

        // The dispatcher is captured now, while on the calling thread. Reading CurrentDispatcher
        // inside the event handler would return the raising thread's dispatcher instead.
        var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        foreach (var recovery in AutosaveAssetSources(doc.FilePath))
            store.ExtraRecoverySources.Add(recovery);
        store.IntegrityProblem += (_, problem) =>
        {
            // IntegrityProblem can be raised from background packaging or render threads.
            // BeginInvoke moves the work onto the dispatcher captured when the hook was set, which
            // is the thread that called HookAssetIntegrity.
            dispatcher.BeginInvoke(() =>
            {
                // The handler keeps the captured document alive for as long as the store raises
                // events. This check drops reports that arrive after another project was opened,
                // so they never touch the current status or issues.
                if (!ReferenceEquals(Document?.Document, doc))
                    return; // a different project is open by now
                _log.LogWarning("Damaged media {File} in {Path}: {Problem}; restored from {From}",
                    problem.FileName, doc.FilePath, problem.Problem, problem.RecoveredFrom ?? "nowhere");
                StatusText = problem.Recovered
                    ? "A damaged media file was restored - see the Warnings panel"
                    : "A media file is damaged and could not be restored - see the Issues panel";
                UpdateIssues();
            });
        };
    }

    /// <summary>
    /// Recent autosave copies of this project: when the project file itself is damaged
    /// an autosaved file can still supply a good copy of a picture.
    /// </summary>
    private IEnumerable<IAssetRecoverySource> AutosaveAssetSources(string path)
    {
        if (path is null || Autosave is null)
            yield break;
        // At most the two copies the autosave service lists first are offered as recovery sources.
        // The enumeration is lazy and runs during the foreach in HookAssetIntegrity.
        foreach (var item in Autosave.FindCopiesOf(path).Take(2))
        {
            var copy = item.ProjectPath;
            // The label is shown to the user as where the file was restored from. The time is
            // converted to local time and uses the short date/time format.
            yield return new PackageAssetSource(copy, $"the autosave copy ({item.SavedAt.ToLocalTime():g})");
        }
    }

    /// <summary>Every media problem found while loading the open project or reported by its package store.</summary>
    private IEnumerable<IssueRow> AssetIntegrityRows(ProjectDocument doc)
    {
        var problems = doc.LoadReport.AssetProblems.AsEnumerable();
        if (doc.Assets is PackageAssetStore store)
            problems = problems.Concat(store.Problems);

        foreach (var problem in problems)
        {
            // Assets are matched by file name only, ignoring case. If the problem file has no
            // matching asset, Describe gets null for the original name.
            var asset = doc.Project.Assets.FirstOrDefault(a =>
                string.Equals(Path.GetFileName(a.FileName), problem.FileName, StringComparison.OrdinalIgnoreCase));
            yield return new IssueRow(
                problem.Recovered ? IssueSeverity.Warning : IssueSeverity.Error,
                problem.Describe(asset?.OriginalName), null, "Media");
        }
    }

    /// <summary>
    /// Checks the saved project file and, when problems are found and the user agrees, repairs it:
    /// damaged media is restored where possible and the file is rewritten from the open project.
    /// </summary>
    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task CheckAndRepairProjectAsync()
    {
        var doc = Document?.Document;
        if (doc is null)
            return;

        var path = doc.FilePath;
        if (path is null || !File.Exists(path))
        {
            _dialogs.ShowMessage("The project has not been saved to a file yet, so there is nothing to check. Save it first.",
                CheckTitle);
            return;
        }

        IsBusy = true;
        try
        {
            StatusText = "Checking the project file…";
            // The check runs on the thread pool so the UI stays responsive. The token is passed
            // both to Task.Run and to the checker, so cancelling before or during the check ends
            // with OperationCanceledException.
            var report = await Busy.RunAsync($"Checking {Path.GetFileNameWithoutExtension(path)}…",
                (_, ct) => Task.Run(() => ProjectChecker.Check(path, ct), ct),
                new BusyOptions { CanCancel = true });
            if (!report.HasProblems)
            {
                StatusText = "The project file is healthy";
                _dialogs.ShowMessage(report.Describe(), CheckTitle);
                return;
            }

            // A file that cannot be read is never repaired. RepairAsync is only reached when the
            // report is readable and the user answers yes.
            if (!report.Readable)
            {
                StatusText = "The project file cannot be read";
                _dialogs.ShowMessage(report.Describe() +
                    "\n\nThe open project is not affected: use Save As to write a new, healthy file.", CheckTitle);
                return;
            }

            var question = report.Describe() +
                "\n\nRepair the file now? NortaRo restores damaged media from version history or a backup copy " +
                "where it can, then rewrites the file from the open project (this also saves your unsaved changes).";
            if (!_dialogs.AskYesNo(question, CheckTitle))
            {
                StatusText = "Check finished - problems were found and not repaired";
                return;
            }

            // No cancel option is passed here, unlike the check above. The repair rewrites the
            // project file.
            var result = await Busy.RunAsync($"Repairing {Path.GetFileNameWithoutExtension(path)}…",
                (_, ct) => doc.RepairAsync(report, ct));
            // The repair has just written the file, so the autosave copy is discarded.
            Autosave?.Discard();
            _log.LogInformation("Repaired {Path}: {Restored} media restored, {Lost} lost, healthy {Ok}",
                path, result.RestoredMedia.Count, result.LostMedia.Count, result.Succeeded);
            StatusText = result.Succeeded
                ? "The project file was repaired"
                : "The project file was rewritten; some problems remain";
            UpdateIssues();
            _dialogs.ShowMessage(result.Describe(), CheckTitle);
        }
        catch (OperationCanceledException)
        {
            StatusText = "Check cancelled";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Only file-system errors are caught here. Other exceptions reach the caller, and
            // IsBusy is still reset in the finally block.
            _log.LogError(ex, "Check and repair failed for {Path}", path);
            _dialogs.ShowError("The project file could not be checked or repaired:\n" + ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    // --- Question slides ---
    public bool HasQuestion => Document?.CurrentQuestion is not null;

    [RelayCommand]
    private void OpenQuestionWizard()
    {
        if (Document is null || Application.Current?.MainWindow is not { } owner)
            return;
        var doc = Document;
        var result = QuestionWizardWindow.Show(owner, doc);
        if (result is null)
            return;

        if (result.Target == QuestionTarget.Bank)
        {
            // All new questions, and a bank created on the fly, undo as one step.
            using var group = doc.Undo.BeginTransaction("Add questions to bank");
            var bank = result.Bank;
            if (bank is null)
            {
                // The default name numbers banks by the current count plus one. Deleting a bank
                // can therefore produce a duplicate name.
                var (created, bankCommand) = QuestionBankCommands.CreateBank(doc.Project, "Question bank " + (doc.Project.Banks.Count + 1));
                doc.Execute(bankCommand);
                bank = created;
            }

            foreach (var info in result.Entries)
                doc.Execute(QuestionSlideGenerator.CreateBankQuestion(bank, info).Item2);
            StatusText = $"{result.Entries.Count} question(s) added to '{bank.Name}'";
            return;
        }

        // Insert into the slides, after the current slide.
        var scene = doc.SelectedSlide?.Scene ?? doc.Project.Scenes.First();
        // An index of -1 is passed when no slide is current. It stays -1 and is not incremented,
        // so every entry gets the same index.
        var index = doc.CurrentSlide is { } current ? scene.Slides.IndexOf(current) + 1 : -1;
        Slide created2 = null;
        using (var group = doc.Undo.BeginTransaction("Insert question slide(s)"))
        {
            foreach (var info in result.Entries)
            {
                var (slide, _, command) = QuestionSlideGenerator.CreateQuestionSlide(scene, info, index, doc.Project, result.Mode);
                doc.Execute(command);
                created2 = slide;
                // The index moves forward after each insert, so multiple questions keep the
                // wizard's order after the current slide.
                if (index >= 0)
                    index++;
            }
        }

        // When the wizard returns no entries, nothing is selected and the status is left
        // unchanged.
        if (created2 is null)
            return;
        doc.Select(created2);
        doc.IsFormView = true;
        OnPropertyChanged(nameof(HasQuestion));
        StatusText = "Question added - edit it in the form (Form View / Slide View on the right)";
    }

    [RelayCommand]
    private void ToggleFormView()
    {
        if (Document is null)
            return;
        // The form view can always be switched off. It can only be switched on when the current
        // slide holds a question.
        if (!Document.IsFormView && Document.CurrentQuestion is null)
        {
            StatusText = "Form view is available on slides that contain a question";
            return;
        }
        Document.IsFormView = !Document.IsFormView;
        // Form view and story view are never on at the same time.
        if (Document.IsFormView)
            Document.IsStoryView = false;
    }

    [RelayCommand]
    private void ShowBankManager()
    {
        if (Document is null || Application.Current?.MainWindow is not { } owner)
            return;
        BankManagerWindow.Show(owner, Document);
    }

    [RelayCommand]
    private void RegenerateQuestionSlide()
    {
        if (Document?.CurrentSlide is not { } slide || Document.CurrentQuestion is not { } question)
            return;
        // When the prompt box can be linked, it is linked and synced as one composite command, so
        // a single undo reverts both.
        var link = QuestionSlideGenerator.LinkPromptBox(slide, question);
        if (link is not null)
        {
            Document.Execute(new CompositeCommand("Regenerate question slide",
                [link, new SyncQuestionSlideCommand(slide, question, Document.Project)]));
            StatusText = "Question slide regenerated: the question text is now a text box on the slide";
            return;
        }

        var regenerate = QuestionSlideGenerator.Regenerate(slide, question, Document.Project);
        if (regenerate is not null)
        {
            Document.Execute(regenerate);
            StatusText = "Question slide regenerated";
        }
        else
            StatusText = "Nothing to regenerate - the slide already has its Submit button and feedback layers";
    }

    /// <summary>
    /// Adds a results slide of the given kind ("survey", "blended", or anything else for a
    /// plain one) to the scene of the selected slide and selects it.
    /// </summary>
    [RelayCommand]
    private void NewQuestionResultSlide(string kind)
    {
        var resultKind = kind?.ToLowerInvariant() switch
        {
            "survey" => ResultSlideKind.Survey,
            "blended" => ResultSlideKind.Blended,
            _ => ResultSlideKind.Graded,
        };
        if (CreateResultSlide(select: true, kind: resultKind) is null)
            return;
        StatusText = resultKind switch
        {
            ResultSlideKind.Survey => "Survey results slide added: thank-you message, questions answered, review and change-answers buttons (scores the survey questions)",
            ResultSlideKind.Blended => "Blended results slide added: it adds up the other results slides (Results Slide Properties)",
            _ => "Result slide added (score, passed / failed layers, review, retry and print buttons)",
        };
    }

    /// <summary>
    /// Creates a results slide in the scene of the selected slide and wires up what it scores,
    /// as one undoable step.
    /// </summary>
    public Slide CreateResultSlide(bool select, ResultSlideKind kind = ResultSlideKind.Graded)
    {
        if (Document is null)
            return null;
        var scene = Document.SelectedSlide?.Scene ?? Document.Project.Scenes.First();
        var slide = ResultSlideTemplate.Create(new ResultSlideOptions
        {
            Kind = kind,
            Name = kind == ResultSlideKind.Blended ? "Blended Results" : new ResultSlideOptions().Name,
            PassingPercent = Document.Project.Quiz.PassingPercent,
            // The survey screen has no grade to print or make into a certificate.
            PrintButton = kind != ResultSlideKind.Survey,
            CertificateButton = kind != ResultSlideKind.Survey,
            Responsive = QuizSettings.QuestionSlideModeFor(Document.Project) is SlideLayoutMode.Responsive,
        });
        var project = Document.Project;
        // This is read before the transaction, so it reflects the quiz as it was. It is used both
        // to decide the scoping below and to pick the status text at the end.
        var existingClassic = project.Quiz.ResultSlideId is { } id ? project.FindSlide(id) : null;
        using (var group = Document.Undo.BeginTransaction("New Results Slide"))
        {
            Document.Execute(ModelCommands.AddSlide(scene, slide));
            // NextKey is called here and again in the fallback branch. The result is only used in
            // the branch that runs.
            var scope = ResultSlideTemplate.ScopeFor(project, scene, slide, kind, ProjectDialogs.NextKey(project));
            if (scope is not null)
            {
                Document.Execute(ResultScopeCommands.SetScope(project, slide, scope));
                // A blended slide also becomes the quiz's results slide when there is none yet.
                if (kind == ResultSlideKind.Blended && existingClassic is null)
                    Document.Execute(QuestionCommands.SetResultSlide(project, slide.Id));
            }
            else if (existingClassic is null)
                Document.Execute(QuestionCommands.SetResultSlide(project, slide.Id));
            else
            {
                // The classic slide scores only the questions that name it when anything in
                // this quiz scene declares a slide of its own, so a scope slide after it has to
                // carry every unclaimed question or the two groups silently lose their scores.
                var covered = project.AllSlides()
                    .Select(s => s.ResultScope)
                    .OfType<ResultSlideScope>()
                    .SelectMany(s => s.QuestionSlideIds)
                    .ToHashSet(StringComparer.Ordinal);
                // Only question slides placed before this one in the scene are collected, and only
                // those no scope slide claims yet. If none are left, the scope is still set with
                // an empty list.
                var preceding = scene.Slides
                    .TakeWhile(s => s != slide).Where(ProjectDialogs.IsQuestionSlide).Select(s => s.Id)
                    .Where(id => !covered.Contains(id)).ToList();
                Document.Execute(ResultScopeCommands.SetScope(project, slide,
                    new ResultSlideScope { Calculates = ResultCalculation.ResultSlides, QuestionSlideIds = preceding, Key = ProjectDialogs.NextKey(project) }));
            }
        }
        if (select)
            Document.Select(slide);
        else
            StatusText = existingClassic is null
                ? $"Results slide '{slide.Name}' added; this quiz reports to it"
                : $"Results slide '{slide.Name}' added; it scores its own questions (Results Slide Properties)";
        return slide;
    }

    // --- Q&A editor panel ---

    /// <summary>
    /// View model of the "Questions &amp; Answers" panel, created on first use and reused.
    /// </summary>
    public QuestionEditorViewModel QuestionEditor => _questionEditor ??= new QuestionEditorViewModel(this);

    /// <summary>
    /// Plays a rehearse run; while it is unset, Rehearse Timings does nothing.
    /// </summary>
    public Action<RehearseTimingsViewModel> RunRehearsal { get; set; }

    /// <summary>
    /// The clock handed to each rehearse run.
    /// </summary>
    public Func<double> RehearsalClock { get; set; }

    /// <summary>
    /// Rehearses the active layer's object timings: the timeline is stopped first, the run is
    /// played, and a finished run's timings are stored (see <see cref="RehearseTimingsViewModel"/>).
    /// </summary>
    [RelayCommand]
    private void RehearseTimings()
    {
        if (Document?.ActiveLayer is not { } layer || RunRehearsal is null)
            return;
        // RehearsalClock may be null and is passed through to the view model as it is.
        var vm = new RehearseTimingsViewModel(layer, RehearsalClock);
        if (vm.Objects.Count == 0)
        {
            StatusText = "Rehearse Timings: this layer has no objects to time";
            return;
        }
        // The timeline is stopped before the run so that playback does not overlap the rehearsal
        // clock.
        Document.StopTimelineCommand.Execute(null);
        Document.IsTimelineRehearsing = true;
        try
        {
            RunRehearsal(vm);
        }
        finally
        {
            // The rehearsing flag is cleared even if RunRehearsal throws. In that case the timings
            // are not applied.
            Document.IsTimelineRehearsing = false;
        }
        ApplyRehearsal(vm);
    }

    /// <summary>
    /// Writes a finished run's timings as one undoable command and seals merging, so later
    /// edits stay separate undo steps.
    /// </summary>
    private void ApplyRehearsal(RehearseTimingsViewModel vm)
    {
        if (Document is null || !vm.IsFinished)
        {
            StatusText = "Rehearse Timings cancelled";
            return;
        }
        if (vm.Command is not { } command)
        {
            StatusText = "Rehearse Timings: no timing changed";
            return;
        }
        Document.Execute(command);
        // SealMerge keeps the next edit from merging into this command's undo step.
        Document.Undo.SealMerge();
        StatusText = $"Rehearse Timings: {vm.Marks.Count} of {vm.Objects.Count} object start(s) stored";
    }

    // --- Remove Background (image editing) ---

    /// <summary>
    /// The Picture Tools' Remove Background command. When the slide canvas can start its own
    /// background removal tool over the selected pictures, that is used; otherwise the first
    /// selected picture opens in the Remove Background window.
    /// </summary>
    [RelayCommand]
    private void RemoveBackground()
    {
        if (Document is null || !Document.Selection.Items.OfType<ImageObject>().Any())
            return;
        // The canvas tool takes priority. The window is the fallback and only handles the first
        // selected picture.
        if (TextTarget is SlideCanvas canvas && canvas.BeginBackgroundRemoval())
        {
            var count = canvas.BackgroundRemovalTargets.Count;
            StatusText = "Remove Background: mark the " + (count == 1 ? "picture" : $"{count} pictures") + " on the slide, then Keep Changes (Enter) or Esc";
            return;
        }
        var image = Document.Selection.Items.OfType<ImageObject>().FirstOrDefault();
        if (image is null || Application.Current?.MainWindow is not { } owner)
            return;
        // A missing asset id, a missing asset, a missing file path or an image that fails to load
        // all end in the same "could not be read" error.
        var asset = image.AssetId is null ? null : Document.Project.FindAsset(image.AssetId);
        var path = asset is null ? null : Document.Document.Assets.GetFilePath(asset);
        var source = path is null ? null : SlideRenderer.LoadImage(path);
        if (source is null)
        {
            _dialogs.ShowError("The picture file could not be read.", "Remove Background");
            return;
        }
        var window = RemoveBackgroundWindow.Show(owner, image, source);
        if (window is not null)
            ApplyRemoveBackground(image, window.Value);
    }

    /// <summary>
    /// Applies a Remove Background result as one undoable edit; a null value restores the
    /// original picture.
    /// </summary>
    public void ApplyRemoveBackground(ImageObject image, string value)
    {
        ArgumentNullException.ThrowIfNull(image);
        // Setting the same value again does nothing, so no empty undo steps are added.
        if (Document is null || image.BackgroundRemoval == value)
            return;
        Document.Execute(NortaRo.Core.Commands.SetPropertyCommand.Create(image, nameof(ImageObject.BackgroundRemoval), value));
        Document.Undo.SealMerge();
        StatusText = value is null ? "Background restored" : "Background removed";
    }

    // --- Responsive design preview ---

    /// <summary>The presets offered by the Devices toolbar menu (NortaRo.Core.Responsive.DeviceProfiles).</summary>
    public IReadOnlyList<NortaRo.Core.Responsive.DeviceProfile> Devices => NortaRo.Core.Responsive.DeviceProfiles.All;

    [RelayCommand]
    private void ApplyDevice(NortaRo.Core.Responsive.DeviceProfile profile)
    {
        if (Document is null || profile is null)
            return;
        // Desktop profiles start in landscape. Tablets and phones start in portrait.
        bool landscape = profile.Class == NortaRo.Core.Responsive.DeviceClass.Desktop;
        Document.ApplyDevice(profile, landscape);
        StatusText = $"{Document.Device} ({Document.Breakpoint})";
    }

    [RelayCommand]
    private void ToggleOrientation()
    {
        if (Document is null)
            return;
        Document.ToggleOrientation();
        StatusText = $"Preview {Document.PreviewWidth:0} x {Document.ResponsiveHeight:0} ({Document.Breakpoint})";
    }
}
