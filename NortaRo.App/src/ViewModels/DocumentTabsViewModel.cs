using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels;

/// <summary>
/// The tab strip above the slide panel: one pinned story tab plus one tab per slide the
/// presenter has opened.
///
/// Tabs are a workspace over the document's one-slide-at-a-time selection: a slide tab
/// activates by selecting its slide, the story tab by entering story view, and the two
/// stay in lockstep — selecting a slide elsewhere focuses the slide's tab or makes a tab
/// show it.
/// </summary>
public sealed partial class DocumentTabsViewModel : ObservableObject
{
    private readonly DocumentViewModel _doc;
    // The sync guard: activating one of our own tabs drives SelectedSlide /
    // IsStoryView, and the resulting document notification must not be mirrored back
    // as a second activation.
    private bool _applying;

    /// <summary>
    /// The pinned story tab — present for the life of the strip, the tab shown when no
    /// slide is active.
    /// </summary>
    public DocumentTabViewModel StoryTab { get; }

    /// <summary>The opened slide tabs, in the order they were opened.</summary>
    public ObservableCollection<DocumentTabViewModel> SlideTabs { get; } = [];

    /// <summary>The focused tab — drives which content the preview area shows.</summary>
    [ObservableProperty]
    private DocumentTabViewModel? _active;

    /// <summary>Recency of activation, oldest first — where focus falls back to on close.</summary>
    private readonly List<DocumentTabViewModel> _history = [];

    /// <summary>
    /// Starts the strip with the story tab and no slide tabs, then follows the document's
    /// current content.
    /// </summary>
    public DocumentTabsViewModel(DocumentViewModel doc)
    {
        _doc = doc;
        StoryTab = new DocumentTabViewModel(this, slide: null);
        doc.PropertyChanged += OnDocumentChanged;
        doc.ModelChanged += (_, _) => Prune();
        Sync();
    }

    partial void OnActiveChanged(DocumentTabViewModel? oldValue, DocumentTabViewModel? newValue)
    {
        // Both tabs raise IsActive because IsActive is computed from the strip's Active property.
        oldValue?.RaiseActive();
        newValue?.RaiseActive();
        if (newValue is null) return;
        // Remove, then Add, keeps each tab in the history once, with the most recent activation at
        // the end.
        _history.Remove(newValue);
        _history.Add(newValue);
    }

    private void OnDocumentChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Changes caused by our own Activate are skipped; Activate sets Active itself once it is
        // done.
        if (_applying) return;
        if (e.PropertyName is nameof(DocumentViewModel.SelectedSlide) or nameof(DocumentViewModel.IsStoryView))
            Sync();
    }

    /// <summary>
    /// Focuses the tab showing the document's current content: the story tab in story
    /// view, otherwise the selected slide's tab. A slide without a tab is taken over by
    /// the active slide tab, or else by the most recently focused slide tab; only when
    /// there is none is a new tab added.
    /// </summary>
    private void Sync()
    {
        if (_doc.IsStoryView || _doc.SelectedSlide?.Slide is not { } slide)
        {
            Active = StoryTab;
            return;
        }
        if (TabFor(slide) is { } existing)
        {
            Active = existing;
            return;
        }
        // Retargeting the focused slide tab makes selection elsewhere browse within one tab rather
        // than opening a new tab each time.
        var tab = Active is { Slide: not null } active && SlideTabs.Contains(active)
            ? active
            // The story tab is active, or the active tab is gone: reuse the most recently focused slide tab that is
            // still open instead of re-representing the story tab itself.
            : _history.LastOrDefault(t => t.Slide is not null && SlideTabs.Contains(t));
        if (tab is not null)
        {
            tab.Retarget(slide);
            Active = tab;
            return;
        }
        Active = Add(slide);
    }

    private DocumentTabViewModel? TabFor(Slide slide) => SlideTabs.FirstOrDefault(t => t.Slide == slide);

    private DocumentTabViewModel Add(Slide slide)
    {
        var tab = new DocumentTabViewModel(this, slide);
        SlideTabs.Add(tab);
        return tab;
    }

    /// <summary>
    /// Opens a slide in its own tab — raising the existing tab when the slide is already
    /// open, adding one otherwise — and activates it.
    /// </summary>
    public void OpenInNewTab(Slide slide)
    {
        var tab = TabFor(slide) ?? Add(slide);
        Activate(tab);
    }

    /// <summary>
    /// Focuses a tab's content: the story tab enters story view, a slide tab selects
    /// its slide.
    /// </summary>
    public void Activate(DocumentTabViewModel tab)
    {
        // The guard must be cleared in finally; if it stayed set, every later document change
        // would be ignored.
        _applying = true;
        try
        {
            if (tab.Slide is null)
                _doc.IsStoryView = true;
            else
            {
                // The slide is selected before story view is turned off, so the document is never
                // left outside story view with the old slide selected.
                _doc.Select(tab.Slide);
                _doc.IsStoryView = false;
            }
        }
        finally
        {
            _applying = false;
        }
        Active = tab;
    }

    /// <summary>
    /// Closes a slide tab; closing the active one moves to the most recently focused
    /// remaining tab, falling back to the story tab.
    /// </summary>
    public void Close(DocumentTabViewModel tab)
    {
        // The story tab and tabs already closed are ignored, so closing twice is harmless.
        if (tab.Slide is null || !SlideTabs.Contains(tab)) return;
        SlideTabs.Remove(tab);
        _history.Remove(tab);
        if (Active != tab) return;
        // The story tab stays in the history with a null Slide, so it can be the fallback too.
        var next = _history.LastOrDefault(t => t.Slide is null || SlideTabs.Contains(t))
            ?? StoryTab;
        Activate(next);
    }

    /// <summary>
    /// Closes every slide tab except <paramref name="keep"/> (when given). null closes
    /// them all and focuses the story tab; otherwise the kept tab becomes active.
    /// </summary>
    public void CloseAll(DocumentTabViewModel? keep = null)
    {
        foreach (var tab in SlideTabs.Where(t => t != keep).ToList())
        {
            SlideTabs.Remove(tab);
            _history.Remove(tab);
        }
        // A kept tab that is already closed, or the story tab, falls back to the story tab.
        if (keep is { Slide: not null } && SlideTabs.Contains(keep))
            Activate(keep);
        else
            Activate(StoryTab);
    }

    /// <summary>
    /// Drops tabs of slides that are no longer in the course and refreshes the surviving
    /// titles.
    /// </summary>
    private void Prune()
    {
        var alive = _doc.Slides.Select(s => s.Slide).ToHashSet();
        // Slide is non-null for every tab in SlideTabs; the story tab is never added there.
        foreach (var tab in SlideTabs.Where(t => !alive.Contains(t.Slide!)).ToList())
        {
            SlideTabs.Remove(tab);
            _history.Remove(tab);
        }
        foreach (var tab in SlideTabs) tab.RaiseTitle();
        // Sync runs only when the active slide was removed; it may retarget a surviving tab to the
        // new selection.
        if (Active is { Slide: { } slide } && !alive.Contains(slide)) Sync();
    }
}

/// <summary>
/// One tab of the document tab strip — a slide's tab (<see cref="Slide"/> non-null) or
/// the pinned story tab (null <see cref="Slide"/>). Activation is owned by the strip.
/// </summary>
public sealed partial class DocumentTabViewModel : ObservableObject
{
    private readonly DocumentTabsViewModel _strip;

    internal DocumentTabViewModel(DocumentTabsViewModel strip, Slide? slide)
    {
        _strip = strip;
        Slide = slide;
    }

    /// <summary>The slide this tab edits, or null for the story tab.</summary>
    public Slide? Slide { get; private set; }

    /// <summary>
    /// The tab's caption: the slide's name, "Untitled slide" for an untitled slide,
    /// "Story View" for the story tab.
    /// </summary>
    public string Title => Slide?.Name switch
    {
        { Length: > 0 } name => name,
        _ when Slide is not null => "Untitled slide",
        _ => "Story View",
    };

    /// <summary>
    /// The tab's glyph — the story tab's story view icon, a slide with quiz questions
    /// the quiz icon, any other slide the normal view icon.
    /// </summary>
    public string Icon => Slide is null
        ? "Icon.StoryView"
        : Slide.AllObjects().OfType<QuizQuestionObject>().Any() ? "Icon.Quiz" : "Icon.NormalView";

    /// <summary>Slide tabs can be closed; the story tab cannot.</summary>
    public bool CanClose => Slide is not null;

    /// <summary>True when the tab is the focused one.</summary>
    public bool IsActive => _strip.Active == this;

    internal void RaiseActive() => OnPropertyChanged(nameof(IsActive));

    internal void RaiseTitle()
    {
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(Icon));
    }

    internal void Retarget(Slide slide)
    {
        // The story tab is never retargeted, and the same slide raises no notification.
        if (Slide is null || Slide == slide) return;
        Slide = slide;
        OnPropertyChanged(nameof(Slide));
        RaiseTitle();
    }

    [RelayCommand]
    private void Activate() => _strip.Activate(this);

    [RelayCommand]
    private void Close() => _strip.Close(this);

    [RelayCommand]
    private void CloseOthers() => _strip.CloseAll(this);

    [RelayCommand]
    private void CloseAll() => _strip.CloseAll();
}
