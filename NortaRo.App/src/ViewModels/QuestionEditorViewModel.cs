using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Questions;
using NortaRo.App.Services;
using NortaRo.App.Services.Imaging;
using NortaRo.App.Views;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels;

/// <summary>
/// The question-editing surface of the application: the <c>Question</c> tab's body (form or
/// slide), the contextual Design tab, and the formatting/clipboard commands of the focused
/// question text box.
/// </summary>
public sealed partial class QuestionEditorViewModel : ObservableObject
{
    private readonly MainViewModel _main;
    private DocumentViewModel? _hooked;
    private QuestionOptionsViewModel? _options;
    private QuizQuestionObject? _announced;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(FormatCommand), nameof(CutCommand), nameof(CopyCommand), nameof(PasteCommand))]
    private IQuestionTextTarget? _textTarget;

    [ObservableProperty]
    private bool _isSpellCheckOn = true;

    public QuestionEditorViewModel(MainViewModel main)
    {
        _main = main;
        main.PropertyChanged += OnMainChanged;
        Hook(main.Document);
    }

    public DocumentViewModel? Document => _main.Document;

    /// <summary>The question of the current slide; none in story view.</summary>
    public QuizQuestionObject? Question
    {
        get
        {
            DocumentViewModel? doc = Document;
            if (doc == null || doc.IsStoryView) return null;
            return doc.CurrentQuestion;
        }
    }

    public bool IsQuestionSlide => Question != null;

    public bool IsFormView
    {
        get => IsQuestionSlide && Document!.IsFormView;
        set
        {
            // Switching to the form is refused without a question slide, but switching away is
            // always passed on, so a document can leave form view from any slide.
            if (Document == null || value == IsFormView || (value && !IsQuestionSlide)) return;
            Document.IsFormView = value;
        }
    }

    public bool IsSlideView
    {
        get => IsQuestionSlide && !Document!.IsFormView;
        // Setting slide view false means setting form view true, which is refused off a question
        // slide.
        set => IsFormView = !value;
    }

    public string TabHeader => IsFormView ? "Question" : "Design";

    public QuestionOptionsViewModel? Options => _options;

    public ImageSource? Thumbnail => Document?.SelectedSlide?.Thumbnail;

    public event EventHandler? QuestionOpened;

    private void OnMainChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(MainViewModel.Document)) Hook(_main.Document);
    }

    private void Hook(DocumentViewModel? doc)
    {
        // Unsubscribe from the previous document first so a replaced document no longer drives
        // refreshes here.
        if (_hooked != null)
        {
            _hooked.PropertyChanged -= OnDocumentChanged;
            _hooked.ModelChanged -= OnModelChanged;
            _hooked.Selection.Changed -= OnModelChanged;
        }
        _hooked = doc;
        if (doc != null)
        {
            doc.PropertyChanged += OnDocumentChanged;
            doc.ModelChanged += OnModelChanged;
            doc.Selection.Changed += OnModelChanged;
        }
        // Hook runs for both a new document and a cleared one, so it counts as a fresh open either
        // way.
        Refresh(opened: true);
    }

    private void OnDocumentChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(DocumentViewModel.SelectedSlide):
            case nameof(DocumentViewModel.CurrentSlide):
            case nameof(DocumentViewModel.IsStoryView):
                Refresh(opened: true);
                break;
            case nameof(DocumentViewModel.IsFormView):
                // The user toggled the pane: the opened announcement is for switching to the
                // question, not for this toggle itself.
                Refresh(opened: false);
                break;
        }
        // The thumbnail belongs to the slide itself; follow it while the slide stays selected.
        if (e.PropertyName == nameof(DocumentViewModel.SelectedSlide) && sender is DocumentViewModel document)
        {
            if (document.SelectedSlide is { } slide)
            {
                slide.PropertyChanged -= OnSlideItemChanged;
                slide.PropertyChanged += OnSlideItemChanged;
            }
        }
    }

    private void OnSlideItemChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(SlideItemViewModel.Thumbnail) && sender == Document?.SelectedSlide)
        {
            OnPropertyChanged(nameof(Thumbnail));
        }
    }

    private void OnModelChanged(object? sender, EventArgs e) => Refresh(opened: false);

    /// <summary>
    /// Reloads the facade for the selected question.
    /// <paramref name="opened"/> names a fresh open (selection moved, or the pane switched to
    /// the question) — the moments worth announcing; an edit of an already-open question is
    /// not, and neither is an undo that returns to it.
    /// </summary>
    public void Refresh(bool opened)
    {
        bool wasQuestion = IsQuestionSlide;
        QuizQuestionObject? question = Question;
        if (question == null)
        {
            _options = null;
        }
        else if (_options == null || !ReferenceEquals(_options.Question, question)
            || _options.Capabilities != QuestionFormBodies.CapabilitiesOf(question))
        {
            _options = new QuestionOptionsViewModel(Document!, question, Document!.CurrentSlide, null);
            // The handler is attached once per facade; replaced facades are dropped rather than
            // unsubscribed.
            _options.NewResultsSlideRequested += () => _main.CreateResultSlide(select: true);
        }
        else _options.Refresh();
        // A stored text target is cleared only when no question is showing.
        if (question == null) TextTarget = null;    // the saved focus belonged to the old question
        // An empty property name raises change notification for every property, which covers
        // TabHeader, IsFormView, IsSlideView, Options and Thumbnail at once.
        OnPropertyChanged(string.Empty);            // every presentation flag may have changed
        // CanExecute delegates read Question and Document, which change without any property these
        // commands watch, so they are requeried by hand on each refresh.
        foreach (IRelayCommand command in new[]
        {
            EditQuestionCommand, InsertMediaCommand, InsertAudioCommand,
            ShowFormViewCommand, ShowSlideViewCommand, ConvertToResponsiveCommand
        })
            command.NotifyCanExecuteChanged();
        // Announce the same facade only once per open, however many refreshes follow: a change
        // of question always is one, but so is the pane switching to the question — the panel
        // constructs its facade lazily, so its first appearance is the one that counts.
        bool announce = IsQuestionSlide && (!wasQuestion || (opened && !ReferenceEquals(question, _announced)));
        // Record the shown question even when nothing is announced, so the next open of the same
        // question stays quiet; null is recorded too, so leaving and returning announces again.
        _announced = question;
        if (announce) QuestionOpened?.Invoke(this, EventArgs.Empty);
    }

    // --- the two presentations of the question (the add-in's bottom bar) ---

    [RelayCommand(CanExecute = nameof(IsQuestionSlide))]
    private void ShowFormView() => IsFormView = true;

    [RelayCommand(CanExecute = nameof(IsQuestionSlide))]
    private void ShowSlideView() => IsFormView = false;

    // --- question type ---

    private bool CanEditQuestion => Question != null && QuestionFormBodies.CapabilitiesOf(Question).CanChangeType;

    /// <summary>
    /// Opens the wizard and converts the current question in place on save. Multi-select in
    /// the wizard is for new question slides only, so the first type applies here.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanEditQuestion))]
    private void EditQuestion()
    {
        // The wizard needs an owner window; without one, such as during shutdown, the command does
        // nothing.
        if (Document == null || Question == null || Application.Current?.MainWindow is not { } owner) return;
        QuestionWizardResult? result = QuestionWizardWindow.Show(owner, Document);
        // Only the first chosen type applies; a cancelled wizard or an empty selection leaves the
        // question unchanged.
        if (result?.Entries is { Count: > 0 } entries) ChangeType(entries[0]);
    }

    /// <summary>Converts the current question in place, keeping prompt, choices and feedback.</summary>
    public void ChangeType(Core.Model.QuestionType type) => ChangeType(QuestionTypes.Info(type));

    /// <summary>
    /// Converts the current question in place (catalog entry, so answer/feedback do not mean
    /// "full feedback"). Undoable as one step; the form view stays.
    /// </summary>
    public void ChangeType(QuestionTypeInfo info)
    {
        if (Document is not { } doc || Question is not { } question) return;
        IModelCommand? command = QuestionTypeChange.Create(question, info, doc.CurrentSlide, doc.Project);
        // A null command means the conversion does not apply, and nothing is executed or reported.
        if (command == null) return;
        doc.Execute(command);
        // Form view is forced after the change so the converted question is shown in its editor.
        doc.IsFormView = true;
        _main.StatusText = $"Question changed to {info.Name}";
    }

    // --- convert to responsive ---

    public bool CanConvertToResponsive =>
        IsQuestionSlide && Document?.CurrentSlide is { Mode: SlideLayoutMode.Absolute };

    /// <summary>
    /// Converts a legacy Actions-document question slide to responsive layout, preserving
    /// its prompt, choices, media and feedback. The slide keeps its identity (onClick links
    /// reference it), is re-selected at its old index, and the conversion undoes as one step.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanConvertToResponsive))]
    private void ConvertToResponsive()
    {
        if (Document is not { } doc || doc.CurrentSlide is not { } slide
            || doc.Project.FindSceneOf(slide) is not { } sceneOfSlide) return;
        // The index is taken before conversion because the slide at that position is selected
        // afterwards by index rather than by reference.
        int index = sceneOfSlide.Slides.IndexOf(slide);
        IModelCommand? command = ResponsiveQuestionLayout.ConvertToResponsive(doc.Project, slide);
        if (command == null) return;
        doc.Execute(command);
        // Reselects whatever sits at the old index once the command has run, so the converted
        // slide is selected without reading it back from the command.
        doc.Select(sceneOfSlide.Slides[index]);
        _main.StatusText = "Question slide converted to responsive";
    }

    [RelayCommand]
    private void InsertQuestion() => _main.OpenQuestionWizardCommand.Execute(null);

    // --- picture / video / audio ---

    private bool HasQuestionSlide => Question != null && Document?.CurrentSlide != null;

    private static string PictureFilter => PictureImporter.DialogFilter(true, true);

    private const string VideoFilter = "Videos|*.mp4;*.webm;*.mov;*.m4v|All files|*.*";
    private const string AudioFilter = "Audio|*.mp3;*.wav;*.m4a;*.aac;*.ogg|All files|*.*";

    [RelayCommand(CanExecute = nameof(HasQuestionSlide))]
    private void InsertMedia(string? kind)
    {
        if (Document is not { } doc || doc.CurrentSlide is not { } slide || Question is not { } question) return;
        Asset? asset = null;
        // The "Remove" kind passes a null asset, which clears the media; any other kind opens a
        // picker, and "Video" chooses the video filter over pictures.
        if (kind != "Remove")
        {
            bool video = kind == "Video";
            string? path = doc.Dialogs.ShowOpenFile(video ? VideoFilter : PictureFilter, video ? "Question video" : "Question picture");
            // A cancelled dialog or a failed import ends the command before any model change, so
            // nothing lands on the undo stack.
            if (path == null) return;
            asset = Import(doc, path);
            if (asset == null) return;
        }
        IModelCommand? command = QuestionCommands.SetQuestionMedia(slide, question, asset, doc.Project);
        if (command != null) doc.Execute(command);
    }

    [RelayCommand(CanExecute = nameof(HasQuestionSlide))]
    private void InsertAudio(string? kind)
    {
        if (Document is not { } doc || doc.CurrentSlide is not { } slide || Question is not { } question) return;
        Asset? asset = null;
        if (kind != "Remove")
        {
            string? path = doc.Dialogs.ShowOpenFile(AudioFilter, "Question audio");
            if (path == null) return;
            asset = Import(doc, path);
            if (asset == null) return;
        }
        IModelCommand? command = QuestionCommands.SetQuestionAudio(slide, question, asset, doc.Project);
        if (command != null) doc.Execute(command);
    }

    /// <summary>Imports a file, surfacing the I/O failures the callers would otherwise crash on.</summary>
    private static Asset? Import(DocumentViewModel doc, string path)
    {
        try { return AssetImport.Import(doc.Document, path); }
        catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException)
        {
            doc.Dialogs.ShowError($"The file could not be read: {ex.Message}");
            return null;
        }
    }

    // --- feedback master (the checkbox menu: apply or edit) ---

    [RelayCommand]
    private void ApplyFeedbackMaster(FeedbackMasterItem? item)
    {
        if (item == null) return;
        Options?.ApplyFeedbackMaster(item.Master);
    }

    [RelayCommand]
    private void EditFeedbackMaster() => _main.ToggleFeedbackMasterViewCommand.Execute(null);

    // --- formatting of the focused text box ---

    private bool HasTarget => TextTarget != null;
    /// <summary>
    /// The parameter is ignored; every format string is enabled or disabled together by the
    /// target's CanFormat.
    /// </summary>
    private bool CanFormatTarget(string? _) => TextTarget is { CanFormat: true };

    [RelayCommand(CanExecute = nameof(CanFormatTarget))]
    private void Format(string? format)
    {
        if (format != null) TextTarget?.ToggleFormat(format);
    }

    [RelayCommand(CanExecute = nameof(HasTarget))] private void Cut() => TextTarget?.Cut();
    [RelayCommand(CanExecute = nameof(HasTarget))] private void Copy() => TextTarget?.Copy();
    [RelayCommand(CanExecute = nameof(HasTarget))] private void Paste() => TextTarget?.Paste();
}
