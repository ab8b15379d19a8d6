namespace NortaRo.App.ViewModels;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Model;

/// <summary>
/// The left panel's Slides tab: a scene selector carrying both scenes and question banks,
/// then the chosen scene's slides as either a vertical <b>list</b> or a horizontal
/// <b>flow</b>.
/// </summary>
public sealed partial class SlidesPanelViewModel : ObservableObject
{
    private readonly DocumentViewModel _doc;

    public SlidesPanelViewModel(DocumentViewModel doc)
    {
        _doc = doc;
        // Each of these three sources can change what the choices list, so each one rebuilds or
        // re-follows.
        doc.ModelChanged += (_, _) => Refresh();
        doc.Scenes.CollectionChanged += (_, _) => Refresh();
        doc.PropertyChanged += OnDocumentChanged;
        Refresh();
        // Runs after Refresh so that Choices is filled before a matching scene is looked for.
        FollowSlide();
    }

    public ObservableCollection<SceneChoiceViewModel> Choices { get; } = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Slides), nameof(IsBankSelected), nameof(IsSceneSelected),
                              nameof(ShowsList), nameof(ShowsFlow), nameof(Details),
                              nameof(Questions), nameof(IsEmptyScene))]
    private SceneChoiceViewModel? _selectedChoice;

    /// <summary>The slides of the chosen scene; empty when a bank is chosen instead.</summary>
    public IReadOnlyList<SlideItemViewModel> Slides => (IReadOnlyList<SlideItemViewModel>?)SelectedChoice?.Scene?.Slides ?? System.Array.Empty<SlideItemViewModel>();

    public bool IsBankSelected => SelectedChoice?.IsBank == true;

    public bool IsSceneSelected => SelectedChoice?.Scene is not null;

    /// <summary>The scene exists but holds no slides <i>yet</i>.</summary>
    public bool IsEmptyScene => SelectedChoice?.Scene is { Slides.Count: 0 };

    /// <summary>Flow is scenes only, hence <see cref="IsSceneSelected"/>.</summary>
    public bool ShowsList => IsSceneSelected && !IsFlowView;

    public bool ShowsFlow => IsSceneSelected && IsFlowView;

    /// <summary>Banks are assemblies of questions, not decks, so this - not a slide count - is what they are summed up by.</summary>
    public string Details => SelectedChoice?.Details ?? "";

    /// <summary>The chosen bank's questions, or the quiz questions on the chosen scene's slides.</summary>
    public IReadOnlyList<string> Questions => SelectedChoice?.QuestionTitles ?? System.Array.Empty<string>();

    /// <summary>
    /// Layout toggle for the slide well - list and flow show the same slides.
    /// Only the well's layout: the Details page still replaces the whole well.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowsList), nameof(ShowsFlow))]
    private bool _isFlowView;

    /// <summary>
    /// Zoom for the <b>flow</b> only. The list is always fit to the well at full width
    /// (its stage letterboxes instead of scaling up), because the list is the canvas
    /// editor and a slide's thumbnail is WYSIWYG - zooming it would misreport what the
    /// slide renders at.
    /// </summary>
    [ObservableProperty]
    private double _flowZoom = 1.0;

    /// <summary>
    /// Keeps the chip from going blank, and opens the newly chosen entry unless the change came
    /// from following the document.
    /// </summary>
    partial void OnSelectedChoiceChanged(SceneChoiceViewModel? oldValue, SceneChoiceViewModel? newValue)
    {
        if (newValue is null && Choices.Count > 0)
        {
            // The chip is never allowed to say nothing: put the old one back, or failing
            // that go to the first choice.
            _following = true;
            // _following is set so this restoring assignment does not open the choice again or
            // move the document.
            try { SelectedChoice = oldValue is not null && Choices.Contains(oldValue) ? oldValue : Choices[0]; }
            finally { _following = false; }
            return;
        }

        // Selections made by FollowSlide or Refresh only mirror the document; only a user's pick
        // opens a slide.
        if (!_following && newValue is not null)
        {
            OpenChoice(newValue);
        }
    }

    private void OpenChoice(SceneChoiceViewModel choice)
    {
        if (choice.Scene is { } scene)
        {
            // Already where you are: switching would rebuild Slides (and re-render
            // every thumbnail) for nothing. Only a bank slide view still needs closing.
            if (_doc.SelectedSlide is { } open && ReferenceEquals(open.Scene, scene.Scene))
            {
                // The scene's slide is already open, but a bank slide view on top of it still has
                // to close.
                if (_doc.IsBankSlideView) _doc.CloseBankSlide();
                return;
            }

            // FirstOrDefault, not a bare index: a scene that exists but hasn't got a
            // slide yet is a real choice to have made.
            if (scene.Slides.FirstOrDefault() is { } first)
            {
                _doc.ShowSlide(first.Slide);
            }
        }
        else if (choice.Bank is { } bank)
        {
            // Already open: picking it again would restart the bank from its first
            // question and throw away anything answered so far, for no reason.
            if (ReferenceEquals(_doc.OpenBank, bank))
            {
                return;
            }

            // A bank may have no slide to open on.
            if (bank.Slides.FirstOrDefault() is { } first)
            {
                _doc.OpenBankSlide(first);
            }
        }
    }

    [RelayCommand]
    private void ToggleFlow() => IsFlowView = !IsFlowView;

    /// <summary>
    /// Set while the panel itself assigns SelectedChoice, so OnSelectedChoiceChanged skips
    /// OpenChoice. The try/finally blocks always clear it again.
    /// </summary>
    private bool _following;

    private void OnDocumentChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(DocumentViewModel.SelectedSlide))
        {
            FollowSlide();
        }
    }

    /// <summary>Keep the chip on the scene of the slide being edited, whichever way the slide was chosen.</summary>
    private void FollowSlide()
    {
        // Nothing to follow when no slide is selected or the slide has no scene, for example a
        // bank slide.
        if (_doc.SelectedSlide is not { } slide || slide.Scene is not { } scene)
        {
            return;
        }

        if (SelectedChoice?.Scene?.Scene == scene)
        {
            return;
        }

        // No match leaves the chip where it is.
        if (Choices.FirstOrDefault(c => c.Scene?.Scene == scene) is { } match)
        {
            _following = true;
            try { SelectedChoice = match; }
            finally { _following = false; }
        }
    }

    private void Refresh()
    {
        var rebuilt = new List<SceneChoiceViewModel>();

        foreach (var scene in _doc.Scenes)
        {
            // Existing view models are reused by reference so that the selection and any bindings
            // to them survive a rebuild.
            rebuilt.Add(Choices.FirstOrDefault(c => c.Scene == scene) ?? new SceneChoiceViewModel(scene));
        }

        var bankNumber = 0;
        foreach (var bank in _doc.Project.Banks)
        {
            // Only new banks take a number. bankNumber counts only the banks created in this pass,
            // so with two banks already listed a newly added third one is created as 1.
            rebuilt.Add(Choices.FirstOrDefault(c => c.Bank == bank) ?? new SceneChoiceViewModel(bank, ++bankNumber));
        }

        // Captured before the sync because SyncList can remove the selected choice.
        var keep = SelectedChoice;

        _following = true;
        try
        {
            // Runs under _following: if the selected item drops out, the selector can clear it,
            // and the restore in OnSelectedChoiceChanged must not open a slide.
            DocumentViewModel.SyncList(Choices, rebuilt);

            // Retitle the survivors even when the list didn't change: the chip can be
            // showing exactly one of them, and a rename has to reach it.
            foreach (var choice in Choices)
            {
                choice.Refresh();
            }

            if (keep is null || !Choices.Contains(keep))
            {
                // When nothing survives, the first choice is taken, or null when there are no
                // choices at all. This change does not open a slide.
                SelectedChoice = Choices.FirstOrDefault();
            }
            else
            {
                // Same object, but what it sums up may have changed.
                OnPropertyChanged(nameof(Details));
                // These are recomputed when SelectedChoice changes, which does not happen on this
                // path, so they are raised by hand.
                OnPropertyChanged(nameof(IsEmptyScene));
            }
        }
        finally
        {
            _following = false;
        }
    }
}
