using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Media.Recording;
using NortaRo.Core.Templates;

namespace NortaRo.App.ViewModels.Recording;

/// <summary>
/// The step carousel: one card per captured step, reorder, optional caption, delete.
/// Edits mutate a working COPY; the recording is untouched until the caller rewrites
/// it, so Cancel walks away clean. Selection controls are commands (FluentButton is
/// not ICommandSource).
/// </summary>
public sealed partial class StepReviewViewModel : ObservableObject
{
    private readonly Stack<(IReadOnlyList<StepDraft> Steps, int Selected)> _undo = [];
    private IReadOnlyList<StepDraft> _steps;

    public StepReviewViewModel(IReadOnlyList<StepDraft> steps, SimulationScoring? scoring = null)
    {
        _steps = steps;
        // Absent scoring hides both toggles and seeds them false.
        ShowScoreTryMe = scoring?.HasTryMe == true;
        ShowScoreTestMe = scoring?.HasTestMe == true;
        _scoreTryMe = scoring?.TryMeGraded == true;
        _scoreTestMe = scoring?.TestMeGraded == true;
        Items = Build();
        SelectedIndex = steps.Count > 0 ? 0 : -1;
    }

    /// <summary>Step gradability decisions for this Visual Simulation (bullet 40).
    /// Only the stages the template graded are offered; the rest are fixed false.</summary>
    public bool ShowScoreTryMe { get; }
    public bool ShowScoreTestMe { get; }
    public bool ShowScoring => ShowScoreTryMe || ShowScoreTestMe;

    /// <summary>Reapplies the toggles over the prompt seed, leaving whatever a template
    /// graded that this screen does not show untouched.</summary>
    public SimulationScoring Scoring(SimulationScoring now) => now with
    {
        TryMeGraded = ShowScoreTryMe ? ScoreTryMe : now.TryMeGraded,
        TestMeGraded = ShowScoreTestMe ? ScoreTestMe : now.TestMeGraded,
    };

    /// <summary>The edited recording, for the caller to rewrite.</summary>
    public IReadOnlyList<StepDraft> Steps => _steps;

    public string Summary => _steps.Count == 1 ? "1 step" : $"{_steps.Count} steps";
    public bool CanUndo => _undo.Count > 0;

    [ObservableProperty]
    private bool _scoreTryMe;

    [ObservableProperty]
    private bool _scoreTestMe;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(MoveUpCommand), nameof(MoveDownCommand), nameof(DeleteCommand), nameof(MergeWithNextCommand))]
    private int _selectedIndex = -1;

    [ObservableProperty]
    private IReadOnlyList<StepRow> _items;

    /// <summary>Raised once the user commits or walks away; true = insert.</summary>
    public event EventHandler<bool>? Closed;

    private bool HasSelection => SelectedIndex >= 0 && SelectedIndex < _steps.Count;
    private bool CanMoveUp => SelectedIndex > 0 && HasSelection;
    private bool CanMoveDown => HasSelection && SelectedIndex < _steps.Count - 1;

    [RelayCommand(CanExecute = nameof(CanMoveUp))]
    private void MoveUp() => Apply(StepEdits.Move(_steps, SelectedIndex, -1), SelectedIndex - 1);

    [RelayCommand(CanExecute = nameof(CanMoveDown))]
    private void MoveDown() => Apply(StepEdits.Move(_steps, SelectedIndex, 1), SelectedIndex + 1);

    [RelayCommand(CanExecute = nameof(HasSelection))]
    private void Delete() => Apply(StepEdits.Delete(_steps, SelectedIndex), Math.Min(SelectedIndex, _steps.Count - 2));

    /// <summary>
    /// Shares CanMoveDown because merging needs a following step; the last step cannot merge.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanMoveDown))]
    private void MergeWithNext() => Apply(StepEdits.MergeWithNext(_steps, SelectedIndex), SelectedIndex);

    [RelayCommand]
    private void Undo()
    {
        if (_undo.Count == 0) return;
        var (steps, selected) = _undo.Pop();
        _steps = steps;
        Refresh(selected);
    }

    [RelayCommand]
    private void Insert() => Closed?.Invoke(this, true);

    [RelayCommand]
    private void Cancel() => Closed?.Invoke(this, false);

    /// <summary>A caption edit lands on the working copy (undoable); it must not
    /// drag the editor focus, so only the surviving row's text is pushed back.</summary>
    public void SetCaption(int index, string caption)
    {
        // Compares against the trimmed text, so whitespace-only differences never create an undo
        // entry.
        if (index < 0 || index >= _steps.Count || _steps[index].Caption == caption.Trim()) return;
        _undo.Push((_steps, SelectedIndex));
        _steps = StepEdits.SetCaption(_steps, index, caption);
        OnPropertyChanged(nameof(Steps));
        OnPropertyChanged(nameof(CanUndo));
        // Only pushes text back when trimming or normalising changed it, so the row being typed
        // into is not rebuilt and keeps focus; Items is deliberately not rebuilt here.
        if (_steps[index].Caption != Items[index].Caption)
            Items[index].ShowCaption(_steps[index].Caption);
    }

    private void Apply(IReadOnlyList<StepDraft> next, int selected)
    {
        // StepEdits returning the same list means no change; skipping here keeps a no-op out of
        // the undo stack.
        if (ReferenceEquals(next, _steps)) return;
        _undo.Push((_steps, SelectedIndex));
        _steps = next;
        Refresh(selected);
    }

    private void Refresh(int selected)
    {
        Items = Build();
        // Clamp guards stale or out-of-range selections from undo or edits; an empty list always
        // selects -1.
        SelectedIndex = _steps.Count == 0 ? -1 : Math.Clamp(selected, 0, _steps.Count - 1);
        OnPropertyChanged(nameof(Steps));
        OnPropertyChanged(nameof(Summary));
        OnPropertyChanged(nameof(CanUndo));
        // Commands must be re-queried even when SelectedIndex keeps its value, since the step
        // count may have changed what is allowed.
        MoveUpCommand.NotifyCanExecuteChanged();
        MoveDownCommand.NotifyCanExecuteChanged();
        DeleteCommand.NotifyCanExecuteChanged();
        MergeWithNextCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Row indices are positions in the current list, so rows are rebuilt after every structural
    /// edit.
    /// </summary>
    private IReadOnlyList<StepRow> Build() => [.. _steps.Select((s, i) => new StepRow(this, i, s))];
}

/// <summary>One reorderable step card; the caption writes through to the working copy.</summary>
public sealed class StepRow : ObservableObject
{
    private readonly StepReviewViewModel _owner;
    private readonly string _picture;
    private ImageSource? _thumbnail;
    private string _caption;

    internal StepRow(StepReviewViewModel owner, int index, StepDraft step)
    {
        _owner = owner;
        Index = index;
        _picture = step.Picture;
        _caption = step.Caption;
        TypedText = step.TypedText;
    }

    public int Index { get; }
    public string Number => $"Step {Index + 1}";

    /// <summary>Text a typing step captured.</summary>
    public string? TypedText { get; }
    public string? TypedLine => TypedText is null ? null : "Types: " + TypedText;

    public string Caption
    {
        get => _caption;
        set
        {
            // Null from the binding becomes empty so the working copy never holds a null caption;
            // the owner is only told when the value actually changed.
            if (SetProperty(ref _caption, value ?? string.Empty))
                _owner.SetCaption(Index, _caption);
        }
    }

    internal void ShowCaption(string caption)
    {
        _caption = caption;
        OnPropertyChanged(nameof(Caption));
    }

    /// <summary>
    /// Decoded lazily on first bind and cached, so off-screen cards cost nothing until shown; a
    /// failed load returns null and is retried on each read.
    /// </summary>
    public ImageSource? Thumbnail => _thumbnail ??= Load(_picture);

    private static ImageSource? Load(string path)
    {
        try
        {
            var image = new System.Windows.Media.Imaging.BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(path);
            // Decodes at thumbnail width only, keeping memory small for large screenshots.
            image.DecodePixelWidth = 200;
            // OnLoad reads the file fully during EndInit so the file is not held open, and load
            // errors surface inside this try.
            image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            image.EndInit();
            // Frozen so the image can be shared across threads and is immutable.
            image.Freeze();
            return image;
        }
        catch (Exception e) when (e is IOException or NotSupportedException or UriFormatException or UnauthorizedAccessException)
        {
            return null;
        }
    }
}
