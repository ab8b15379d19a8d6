using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.App.ViewModels.Properties;
using NortaRo.App.ViewModels.Triggers;
using NortaRo.Core;
using NortaRo.Core.Charts;
using NortaRo.Core.Commands;
using NortaRo.Core.Linking;
using NortaRo.Core.Localization;
using NortaRo.Core.Model;
using NortaRo.Core.Review;
using NortaRo.Core.Responsive;
using NortaRo.Core.Runtime;
using NortaRo.App.Questions;
using NortaRo.Wpf.Controls;
using NortaRo.Wpf.Editing;
using System.Windows;
using System.Windows.Media;
using NortaRo.Core.IO;
using NortaRo.Wpf.Rendering;
using Serilog;

namespace NortaRo.App.ViewModels;

/// <summary>The aggregate ViewModel for one open document (DOCUMENT tabs)</summary>
public sealed partial class DocumentViewModel : ObservableObject, IDisposable
{
    public DocumentViewModel(ProjectDocument document, IDialogService dialogs)
    {
        Document = document;
        Dialogs = dialogs;
        Document.Undo.Changed += OnUndoChanged;
        Document.Undo.PropertyChanged += OnUndoPropertyChanged;
        // After each step, the follow-up fixes (text auto-fit, chart alt text, symbol sync)
        // run on the slides the step wrote plus the current slide.
        Document.Undo.FollowUp = () => SymbolSync.Chain(CurrentExtras(), SymbolSync.Begin(Document.Project,
            ids => Document.InvalidateSlideJson(ids),
            () =>
            {
                // Follow-up scope is the pages the step wrote plus the current slide. Null means
                // unknown, so the follow-up covers the whole project.
                if (_master is null && Undo.FollowUpStep is { } step
                    && ChangeScope.SlidesWritten(Project, step) is { } written)
                {
                    var ids = new HashSet<string>(written, StringComparer.Ordinal);
                    if (CurrentSlide is { } current)
                    {
                        ids.Add(current.Id);
                    }
                    return ids;
                }
                return null;
            },
            CurrentSlide));
        // Outside the master view this returns null, so the document falls back to its own slide
        // scope.
        Document.SlideJsonScope = MasterStepFollowers;           // exact: only what the step could write
        Document.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName is nameof(ProjectDocument.IsDirty) or nameof(ProjectDocument.DisplayName))
            {
                OnPropertyChanged(nameof(Caption));
            }
        };
        // A selection change ends the running merge group.
        Selection.Changed += (_, _) =>
        {
            // Sealing first means an edit after a selection change starts a new undo step instead
            // of merging into the previous one.
            Undo.SealMerge();
            // Selection changes made by undo, context restore or a slide switch are not user state
            // and must not become a command's after-state.
            if (!Undo.IsApplying && !_restoringContext && !_switchingSlide)
            {
                SettleAfterContext();   // the change arrived unannounced (no new timeline step)
            }
            // Selecting the owner or objects of its edited state keeps state editing; anything
            // else leaves it.
            if (EditingStateObject is { } edited
                && !Selection.Items.Contains(edited)
                && !SelectionStaysInEditedState(edited))
            {
                EditingStateName = null;     // selection left the edited state's objects: context ends
            }
            if (PreviewStateObject is { } previewed && !Selection.Items.Contains(previewed))
            {
                PreviewStateObject = null;
                PreviewStateName = null;
            }
        };
        // The cards must exist before SelectedSlide is set and before the child view models read
        // them.
        SyncSlides();
        SelectedSlide = Slides.FirstOrDefault();
        Properties = new PropertiesViewModel(this, dialogs);
        SlideSettings = new PropertiesViewModel(this, dialogs, slideOnly: true);
        PlayerSettings = new PlayerSettingsViewModel(this);
        Triggers = new TriggersViewModel(this);
        Layers = new LayersViewModel(this);
        States = new StatesViewModel(this);
        ModelChanged += (_, _) => OnPropertyChanged(nameof(SlideNotes));
        AttachQuestionEditing();
        AttachTimelinePlayback();
        AttachStoryLayout();

        // Thumbnails — owned by the document so they die with the document tab.
        // Attached lazily so a project with hundreds of slides doesn't raster them all at open.
        if (Application.Current is not null)
        {
            _thumbnails = new ThumbnailService();
            _thumbnails.AttachLazy(() => Project, AssetPath);
            _thumbnailRequest = item => _thumbnails.Request(item.Slide,
                img => item.Thumbnail = img,
                item.ClearThumbnail);
            foreach (var item in Slides)
            {
                item.ThumbnailRequested = _thumbnailRequest;
            }
            ModelChanged += (_, _) =>
            {
                if (_changedSlides is { } ids)
                {
                    _thumbnails.Invalidate(ids);
                }
                else
                {
                    _thumbnails.Invalidate();
                }
            };
        }
    }

    /// <summary>Cards whose thumbnail is actually rendered right now (the rest show a shared placeholder).</summary>
    public int ThumbnailsRequested => _thumbnails?.RequestedCount ?? 0;

    /// <summary>Objects re-serialized for thumbnails in the last refresh batch.</summary>
    public int ThumbnailsLastSerialized => _thumbnails?.LastBatchSerialized ?? 0;

    /// <summary>The running thumbnail refresher.</summary>
    public ThumbnailService? Thumbnails => _thumbnails;

    /// <summary>Moves a slide to a position in a scene.</summary>
    public void MoveSlide(Slide slide, Scene destination, int index)
    {
        var source = Project.FindSceneOf(slide);
        if (source is null)
        {
            return;
        }

        // Within one scene the command removes the slide before inserting. Example: moving index 1
        // to drop position 4 lands it at index 3. A drop on its own position or just after it
        // changes nothing and is skipped.
        var oldIndex = source.Slides.IndexOf(slide);
        if (source == destination)
        {
            if (index > oldIndex)
            {
                index--;   // the move removes the slide first
            }
            if (index == oldIndex)
            {
                return;
            }
        }

        // The upper bound is Count-1 within one scene, since the slide is already counted, and
        // Count for another scene, where it may go last.
        Execute(ModelCommands.MoveSlide(Project, slide, destination,
            Math.Clamp(index, 0, destination.Slides.Count - (source == destination ? 1 : 0))));
        Select(slide);
    }

    public ProjectDocument Document { get; }
    public IDialogService Dialogs { get; }
    public Project Project => Document.Project;

    /// <summary>The file of an asset in the document's store.</summary>
    public string AssetPath(Asset asset) => Document.Assets.GetFilePath(asset);
    public UndoManager Undo => Document.Undo;
    public string Caption => Document.DisplayName + (Document.IsDirty ? "*" : string.Empty);

    public Slide? CurrentSlide => _master?.EditSlide
        ?? _bankSlide
        ?? SelectedSlide?.Slide;

    public LayersViewModel Layers { get; }
    public StatesViewModel States { get; }

    /// <summary>Speaker notes of the current slide; an edit is one undoable step.</summary>
    public string SlideNotes
    {
        get => CurrentSlide?.Notes ?? string.Empty;
        set
        {
            // Null and empty notes count as equal, so clearing empty notes records no undo step.
            if (CurrentSlide is not { } slide || (slide.Notes ?? string.Empty) == value)
            {
                return;
            }
            // Empty text is stored as null.
            Execute(SetPropertyCommand.Create(slide, nameof(Slide.Notes), string.IsNullOrEmpty(value) ? null : value, "Edit Notes"));
            SlideNotesEdited?.Invoke(this, slide);
        }
    }

    public event EventHandler<Slide>? SlideNotesEdited;

    public TriggersViewModel Triggers { get; }
    public PlayerSettingsViewModel PlayerSettings { get; }
    public PropertiesViewModel Properties { get; }
    public PropertiesViewModel SlideSettings { get; }

    /// <summary>The bank slide open in the workspace, if any.</summary>
    public Slide? OpenBankSlideValue => _bankSlide;
    /// <summary>Whether the workspace is presenting a question bank's slide instead of the selected course slide.</summary>
    public bool IsBankSlideView => _bankSlide is not null;
    /// <summary>The question bank being shown, even when its slide has been removed.</summary>
    public QuestionBank? OpenBank => _bankSlide is null
        ? null
        : Project.Banks.FirstOrDefault(b => b.Slides.Contains(_bankSlide));
    public string? BankSlideText => _bankSlide is not { } slide
        ? null
        : $"Question bank slide: {slide.Name}  ·  Bank: {OpenBank?.Name ?? "?"}  ·  draw slides show it in the course";

    /// <summary>Opens one bank slide directly in the main workspace.</summary>
    public bool OpenBankSlide(Slide slide)
    {
        // Only slides held by a question bank can be opened this way. Any other slide returns
        // false without changing the view.
        if (!Project.Banks.Any(b => b.Slides.Contains(slide)))
        {
            return false;
        }
        if (IsMasterView)
        {
            ExitMasterView();
        }
        Selection.Clear();
        Undo.SealMerge();
        // The bank slide takes precedence over the selected course slide in CurrentSlide, but the
        // master session beats both.
        _bankSlide = slide;
        EditingStateObject = null;
        EditingStateName = null;
        ActiveLayer = slide.BaseLayer;
        RaiseSlideContext();
        RaiseBankSlideView();
        return true;
    }

    /// <summary>Returns from the direct bank editor to the current course slide.</summary>
    [RelayCommand]
    public void CloseBankSlide()
    {
        if (_bankSlide is null)
        {
            return;
        }
        _bankSlide = null;
        Selection.Clear();
        Undo.SealMerge();
        ActiveLayer = SelectedSlide?.Slide.BaseLayer;
        RaiseSlideContext();
        RaiseBankSlideView();
    }

    private void RaiseBankSlideView()
    {
        OnPropertyChanged(nameof(IsBankSlideView));
        OnPropertyChanged(nameof(BankSlideText));
    }

    /// <summary>Selects the course card showing this slide or, when there is none,
    /// opens the bank slide directly.</summary>
    public bool ShowSlide(Slide slide)
    {
        var card = Slides.FirstOrDefault(s => s.Slide == slide);
        if (card is not null)
        {
            if (SelectedSlide == card)
            {
                CloseBankSlide();
            }
            else
            {
                SelectedSlide = card;
            }
            return true;
        }
        return OpenBankSlide(slide);
    }

    private void CloseRemovedBankSlide()
    {
        // OpenBank becomes null once no bank holds the slide any more, for example after an undo
        // that removed it.
        if (_bankSlide is not null && OpenBank is null)
        {
            CloseBankSlide();
        }
    }

    /// <summary>The context each command was recorded in, captured at Do and restored
    /// on undo and redo — so an undo that navigated away returns to the page it edited.</summary>
    private readonly ConditionalWeakTable<IModelCommand, EditorContext> _contexts = new();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PreviewWidth))]
    private double _responsiveWidth = double.NaN;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DeviceCaption))]
    private double _responsiveHeight = double.NaN;

    /// <summary>All slides in story order.</summary>
    public ObservableCollection<SlideItemViewModel> Slides { get; } = [];
    public ObservableCollection<SceneItemViewModel> Scenes { get; } = [];
    public SelectionModel Selection { get; } = new();

    /// <summary>Pixels per second on the timeline.</summary>
    [ObservableProperty]
    private double _timelineScale = 60;

    private readonly HashSet<string> _prefetched = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The context right after each command, captured when the next change settles.</summary>
    private readonly ConditionalWeakTable<IModelCommand, EditorContext> _afterContexts = new();

    [ObservableProperty]
    private bool _dimOutsideEditedState = true;
    private readonly Stopwatch _playClock = new();
    private readonly QuestionTextLinks _questionLinks = new();

    private IReadOnlyList<CommentMarker> _commentMarkers = [];
    private bool _showCommentMarkers = true;
    private double _shownAspect = double.NaN;

    /// <summary>Zoom factor of the story view.</summary>
    [ObservableProperty]
    private double _storyZoom = 1;

    [ObservableProperty]
    private bool _showSceneLinks = true;

    /// <summary>Whether the question form view is shown.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowsQuestionForm))]
    private bool _isFormView;

    private ChoiceStatesViewModel? _choiceStates;
    private SlidesPanelViewModel? _slidesPanel;
    private DevicePresetBarViewModel? _devices;

    public SlidesPanelViewModel SlidesPanel => _slidesPanel ??= new SlidesPanelViewModel(this);

    public DevicePresetBarViewModel Devices => _devices ??= new DevicePresetBarViewModel(this);

    /// <summary>The preview width: the chosen viewport width, else the breakpoint's preview width.
    /// Setting it picks the breakpoint that fits the new viewport.</summary>
    public double PreviewWidth
    {
        get => !double.IsNaN(ResponsiveWidth)
            ? ResponsiveWidth
            : Project.Responsive.PreviewWidth(Breakpoint, Project.SlideWidth);
        set
        {
            // The viewport width is held to 320–1920 pixels. Example: 2500 becomes 1920 and 300.4
            // becomes 320.
            var width = Math.Clamp(Math.Round(value), 320.0, 1920.0);
            // _syncingWidth stops OnBreakpointChanged from wiping the custom viewport that was
            // just set.
            _syncingWidth = true;
            try
            {
                ResponsiveWidth = width;
                Breakpoint = Project.Responsive.FromViewport(width,
                    double.IsNaN(ResponsiveHeight) ? null : (double?)ResponsiveHeight);
            }
            finally
            {
                _syncingWidth = false;
            }
            Device = null;
            OnPropertyChanged(nameof(PreviewWidth));
            OnPropertyChanged(nameof(DeviceCaption));
            OnPropertyChanged(nameof(IsLandscape));
        }
    }

    /// <summary>The device preset being previewed, if any.</summary>
    public DeviceViewport? Device { get; private set; }

    public bool IsLandscape => !double.IsNaN(ResponsiveHeight) && PreviewWidth > ResponsiveHeight;

    public string? DeviceCaption => Device is { } device
        ? device.ToString()
        : !double.IsNaN(ResponsiveHeight) ? $"{PreviewWidth:0} x {ResponsiveHeight:0}" : null;

    public void ApplyDevice(DeviceProfile profile, bool landscape)
    {
        var viewport = profile.At(landscape, Project.Responsive);
        SetViewport(viewport.Width, viewport.Height, viewport.Breakpoint);
        Device = viewport;
        OnPropertyChanged(nameof(Device));
        OnPropertyChanged(nameof(DeviceCaption));
    }

    /// <summary>Shows a breakpoint; choosing the current one again drops any custom viewport.</summary>
    public void ShowBreakpoint(Breakpoint bp)
    {
        // A different breakpoint goes through OnBreakpointChanged, which already drops the custom
        // viewport.
        if (Breakpoint != bp)
        {
            Breakpoint = bp;
            return;
        }
        if (double.IsNaN(ResponsiveWidth) && double.IsNaN(ResponsiveHeight) && Device is null)
        {
            return;
        }
        ResponsiveWidth = double.NaN;
        ResponsiveHeight = double.NaN;
        Device = null;
        OnPropertyChanged(nameof(Device));
        OnPropertyChanged(nameof(DeviceCaption));
        OnPropertyChanged(nameof(PreviewWidth));
        OnPropertyChanged(nameof(IsLandscape));
        ModelChanged?.Invoke(this, EventArgs.Empty);
    }

    public void ToggleOrientation()
    {
        if (Device is { } device)
        {
            ApplyDevice(device.Profile, !device.Landscape);
            return;
        }
        var width = PreviewWidth;
        // Without a height, a portrait 16:9 height is assumed. Example: 390 wide gives 693, so the
        // landscape width becomes 693 and the height 390.
        var height = double.IsNaN(ResponsiveHeight) ? Math.Round(width * 16 / 9) : ResponsiveHeight;
        // The swapped height becomes the new width, so it is held to the same 320–1920 range as
        // every width.
        var newWidth = Math.Clamp(height, 320.0, 1920.0);
        SetViewport(newWidth, width, Project.Responsive.FromViewport(newWidth, width));
        OnPropertyChanged(nameof(DeviceCaption));
    }

    private void SetViewport(double width, double height, Breakpoint bp)
    {
        _syncingWidth = true;
        try
        {
            ResponsiveWidth = Math.Clamp(Math.Round(width), 320.0, 1920.0);
            ResponsiveHeight = Math.Round(height);
            Breakpoint = bp;
        }
        finally
        {
            _syncingWidth = false;
        }
        Device = null;
        OnPropertyChanged(nameof(PreviewWidth));
        OnPropertyChanged(nameof(IsLandscape));
    }

    /// <summary>Raised after every model change and context switch that previews must re-render for.</summary>
    public event EventHandler? ModelChanged;

    public void Execute(IModelCommand command) => Document.Execute(command);

    /// <summary>Makes the card of this slide current (no-op when it has none).</summary>
    public void Select(Slide slide)
    {
        SelectedSlide = Slides.FirstOrDefault(s => s.Slide == slide) ?? SelectedSlide;
    }

    /// <summary>The non-Normal state being edited on this object, if it exists.</summary>
    public string? StateFor(SlideObject o) =>
        ReferenceEquals(o, EditingStateObject) && EditingStateName is { } name
        && !string.Equals(name, "Normal", StringComparison.OrdinalIgnoreCase)
        && o.FindState(name) is not null
            ? name
            : null;

    /// <summary>Extracts large packed media of the neighbouring slides in the background.</summary>
    private void PrefetchNeighbourMedia(SlideItemViewModel? current)
    {
        if (Document.Assets is not PackageAssetStore lazy || current is null)
        {
            return;
        }
        var index = Slides.IndexOf(current);
        if (index < 0)
        {
            return;
        }
        // The window is the previous slide and the next two, clipped to the list ends.
        for (var i = Math.Max(0, index - 1); i <= Math.Min(Slides.Count - 1, index + 2); i++)
        {
            if (i == index)
            {
                continue;
            }
            foreach (var media in Slides[i].Slide.AllObjects().OfType<MediaObject>())
            {
                if (media.AssetId is not { } assetId || Project.FindAsset(assetId) is not { } asset)
                {
                    continue;
                }
                if (lazy.PackedLength(asset) is { } length && length >= PrefetchMinBytes
                    && _prefetched.Add(asset.FileName))
                {
                    // Extraction is fire-and-forget; the listed I/O errors are dropped, and the
                    // slide loads the media normally when shown.
                    Task.Run(() =>
                    {
                        try
                        {
                            lazy.GetFilePath(asset);
                        }
                        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
                            or InvalidDataException or ObjectDisposedException)
                        {
                        }
                    });
                }
            }
        }
    }

    /// <summary>Links question text to the model and keeps <see cref="ShowsQuestionForm"/> current.</summary>
    private void AttachQuestionEditing()
    {
        _questionLinks.Reconcile(Project);
        PropertyChanged += OnQuestionViewInputs;
        ModelChanged += (_, _) => OnPropertyChanged(nameof(ShowsQuestionForm));
        Selection.Changed += (_, _) => OnPropertyChanged(nameof(ShowsQuestionForm));
        // Reading Tabs creates the tab bar now rather than on first binding.
        _ = Tabs;
    }

    private void ReconcileQuestionText(IReadOnlySet<string>? only = null)
    {
        var changed = new HashSet<string>(StringComparer.Ordinal);
        if (_questionLinks.Reconcile(Project, changed, only) > 0)
        {
            Document.InvalidateSlideJson(changed);
        }
    }

    private void OnQuestionViewInputs(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(IsStoryView) or nameof(SelectedSlide) or nameof(CurrentSlide))
        {
            OnPropertyChanged(nameof(ShowsQuestionForm));
        }
    }

    /// <summary>Comment markers on the visible slide's objects (cached — invalidated on
    /// any model change or current-slide change).</summary>
    public IReadOnlyList<CommentMarker> CommentMarkers
    {
        get
        {
            // Hooks are added on first read, so a view that never shows markers never pays for
            // recomputing them.
            if (!_markersHooked)
            {
                _markersHooked = true;
                ModelChanged += (_, _) => RefreshCommentMarkers();
                PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName is nameof(SelectedSlide))
                    {
                        RefreshCommentMarkers();
                    }
                };
                _commentMarkers = ComputeMarkers();
            }
            return _commentMarkers;
        }
    }

    private void RefreshCommentMarkers()
    {
        var next = ComputeMarkers();
        // Sequence equality relies on CommentMarker's value equality.
        if (next.SequenceEqual(_commentMarkers))
        {
            return;                                  // an unrelated change (a move, a notes edit)
        }
        _commentMarkers = next;
        OnPropertyChanged(nameof(CommentMarkers));
    }

    /// <summary>The "show review comments" toggle — off hides the
    /// icons on every slide without touching the comments themselves.</summary>
    public bool ShowCommentMarkers
    {
        get => _showCommentMarkers;
        set
        {
            if (!SetProperty(ref _showCommentMarkers, value))
            {
                return;
            }
            if (_markersHooked)
            {
                RefreshCommentMarkers();
            }
        }
    }

    private List<CommentMarker> ComputeMarkers()
    {
        if (!ShowCommentMarkers || CurrentSlide is not { } slide || Project.Comments.Count == 0)
        {
            return [];
        }
        return CommentCommands.ForSlide(Project, slide.Id)
            .GroupBy(c => c.ObjectId)
            .Select(g => new CommentMarker(g.Key, g.Count(), g.All(c => c.Resolved))).ToList();
    }

    /// <summary>Raised after the slide marking changes.</summary>
    public event EventHandler? SlideMarksChanged;

    /// <summary>Number of marked slides.</summary>
    public int MarkedCount => Slides.Count(s => s.IsMarked);

    /// <summary>
    /// Marking never applies in the master view.
    /// </summary>
    public bool HasSeveralMarked => _master is null && Slides.Count(s => s.IsMarked) > 1;

    /// <summary>The marked slides when several are marked, else the current slide.</summary>
    public IReadOnlyList<Slide> MarkedSlides => HasSeveralMarked
        ? Slides.Where(s => s.IsMarked).Select(s => s.Slide).ToList()
        : CurrentSlide is { } current ? new[] { current } : [];

    /// <summary>The fixed end of a shift-range: the last slide acted on outside a marking.</summary>
    private Slide? _markAnchor;

    private void AfterCurrentSlideChanged(SlideItemViewModel? item)
    {
        if (_keepMarks)
        {
            return;
        }
        // The slide becoming current is the anchor for a later shift-range.
        _markAnchor = item?.Slide;    // a plain slide change ends the marking
        ClearMarks();
    }

    /// <summary>Selects without the marking-ending side effect — for the commands that mark
    /// first and then leave the result current (duplicate, move)</summary>
    public void SelectKeepingMarks(Slide slide)
    {
        _keepMarks = true;
        try
        {
            Select(slide);
        }
        finally
        {
            _keepMarks = false;
        }
    }

    private bool _markersHooked;
    private bool _keepMarks;

    private SlideItemViewModel? ItemOf(Slide slide) => Slides.FirstOrDefault(s => s.Slide == slide);

    public void ClearMarks()
    {
        var any = false;
        foreach (var slide in Slides)
        {
            if (slide.IsMarked)
            {
                slide.IsMarked = false;
                any = true;
            }
        }
        if (any)
        {
            SlideMarksChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public void ToggleMark(Slide slide)
    {
        if (_master is not null || ItemOf(slide) is not { } item)
        {
            return;
        }
        // Marking just the current slide is ignored; a marking needs two slides.
        if (!item.IsMarked && item == SelectedSlide && MarkedCount == 0)
        {
            return;                                  // the current slide alone is no marking
        }
        if (!item.IsMarked)
        {
            if (SelectedSlide is { } current && current != item)
            {
                current.IsMarked = true;             // the set is current + marked
            }
            item.IsMarked = true;
            _markAnchor = slide;
            SelectKeepingMarks(slide);
        }
        else
        {
            item.IsMarked = false;
            var rest = Slides.Where(s => s.IsMarked).ToList();
            // When the current slide is unmarked, the current moves to the next marked slide after
            // it, else the last marked one.
            if (item == SelectedSlide && rest.Count > 0)
            {
                var index = Slides.IndexOf(item);
                var next = rest.FirstOrDefault(s => Slides.IndexOf(s) > index) ?? rest[^1];
                SelectKeepingMarks(next.Slide);
            }
            // One remaining mark is no marking, so it is cleared too.
            if (rest.Count == 1)
            {
                rest[0].IsMarked = false;
            }
            _markAnchor = SelectedSlide?.Slide;
        }
        SlideMarksChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Marks the range from the anchor (else the current slide) to this slide.</summary>
    public void MarkRange(Slide slide)
    {
        if (_master is not null || ItemOf(slide) is not { } item)
        {
            return;
        }
        // The anchor is the last acted-on slide if its card still exists, else the current card,
        // else the clicked one, giving a range of one.
        var anchorItem = (_markAnchor is { } a ? ItemOf(a) : null) ?? SelectedSlide ?? item;
        var from = Slides.IndexOf(anchorItem);
        var to = Slides.IndexOf(item);
        if (from > to)
        {
            (from, to) = (to, from);
        }
        for (var i = 0; i < Slides.Count; i++)
        {
            Slides[i].IsMarked = from != to && i >= from && i <= to;   // a range of ONE is no marking
        }
        SelectKeepingMarks(slide);
        SlideMarksChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Marks exactly these slides; a single slide is not a marking.</summary>
    public void MarkSlides(IEnumerable<Slide> slides)
    {
        if (_master is not null)
        {
            return;
        }
        var wanted = new HashSet<Slide>(slides);
        // Duplicates collapse in the set, so the same slide listed twice is still one slide.
        var several = wanted.Count > 1;    // one selected slide is the current one, not a marking
        foreach (var item in Slides)
        {
            item.IsMarked = several && wanted.Contains(item.Slide);
        }
        // When the current card falls outside the new marking, the first marked card becomes
        // current.
        if (several && SelectedSlide is { IsMarked: false } current)
        {
            if (Slides.FirstOrDefault(s => s.IsMarked) is { } first)
            {
                SelectKeepingMarks(first.Slide);
            }
        }
        SlideMarksChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Restores the marking and the current slide after a multi-slide action.</summary>
    internal void RemarkAfterAction(IReadOnlyList<Slide> slides, Slide? current)
    {
        // Selecting first ends nothing here, because SelectKeepingMarks skips the clearing.
        if (current is not null)
        {
            SelectKeepingMarks(current);   // select first…
        }
        MarkSlides(slides);                // …then mark: the result of the step
        if (current is not null)
        {
            _markAnchor = current;         // the last acted-on slide is range's anchor
        }
    }

    /// <summary>Executes commands that belong together as one undo step.</summary>
    public bool ExecuteSequence(string description, IEnumerable<Func<IModelCommand?>> steps)
    {
        // Sealing on both sides keeps the transaction from merging with edits before or after it.
        Undo.SealMerge();
        var any = false;
        using (Undo.BeginTransaction(description))
        {
            foreach (var step in steps)
            {
                if (step() is { } command)
                {
                    Execute(command);
                    any = true;
                }
            }
        }
        Undo.SealMerge();
        return any;
    }

    public void MoveSlides(IReadOnlyList<Slide> slides, Scene destination, int index)
    {
        if (slides.Count == 0)
        {
            return;
        }
        if (slides.Count == 1)
        {
            MoveSlide(slides[0], destination, index);
            return;
        }
        // Selected slides keep their relative order; the whole block lands where the
        // drop line was. Positions are computed live, because moving one shifts them all.
        var moving = slides.ToHashSet();
        // The anchor is the first slide at or after the drop index that is not moving. Each move
        // inserts in front of it, so the block keeps its order. A null anchor means the block goes
        // to the end.
        var anchor = destination.Slides.Skip(Math.Max(0, index))
            .FirstOrDefault(s => !moving.Contains(s));
        var current = CurrentSlide;
        ExecuteSequence($"Move {slides.Count} Slides", slides.Select(s => (Func<IModelCommand?>)(() =>
        {
            if (Project.FindSceneOf(s) is not { } scene)
            {
                return null;
            }
            var sameScene = scene == destination;
            int to;
            if (anchor is null)
            {
                // When appending: Count-1 within the scene, because the slide is already counted;
                // -1 for another scene, which the move command is given as the end position.
                to = sameScene ? destination.Slides.Count - 1 : -1;
            }
            else
            {
                var anchorIndex = destination.Slides.IndexOf(anchor);
                to = sameScene && scene.Slides.IndexOf(s) < anchorIndex
                    ? anchorIndex - 1 : anchorIndex;   // the anchor moves up one as the gap opens
            }
            // A slide already at its target is skipped. A step returning null adds nothing, and
            // ExecuteSequence reports false if every step was skipped.
            return sameScene && scene.Slides.IndexOf(s) == to
                ? null : ModelCommands.MoveSlide(Project, s, destination, to);
        })));
        // The current slide stays current if it was moved; otherwise the first moved slide becomes
        // current.
        RemarkAfterAction(slides, current is not null && moving.Contains(current) ? current : slides[0]);
    }

    /// <summary>Height/width of the slides; 16:9 when the project geometry is degenerate.</summary>
    public double ThumbAspect => Project.SlideWidth > 0
        ? Project.SlideHeight / Project.SlideWidth : 9.0 / 16.0;

    /// <summary>Story view card width for the project's aspect.</summary>
    public double StoryCardWidth => CardGrid.CardWidthForAspect(StoryCardTargetWidth, ThumbAspect);

    /// <summary>Map view card width for the project's aspect.</summary>
    public double MapCardWidth => CardGrid.CardWidthForAspect(MapCardTargetWidth, ThumbAspect);

    public const double StoryCardTargetWidth = 160;
    public const double MapCardTargetWidth = 132;

    /// <summary>Reflows the shared-width cards when the project's aspect changes
    /// (new page, size preset, or a background import that sizes it — and undo).</summary>
    private void AttachStoryLayout()
    {
        _shownAspect = ThumbAspect;
        ModelChanged += (_, _) =>
        {
            var aspect = ThumbAspect;
            // A tolerance of 1e-9 ignores rounding noise, so the cards reflow only on a real
            // aspect change.
            if (Math.Abs(aspect - _shownAspect) < 1e-9)
            {
                return;
            }
            _shownAspect = aspect;
            OnPropertyChanged(nameof(ThumbAspect));
            OnPropertyChanged(nameof(StoryCardWidth));
            OnPropertyChanged(nameof(MapCardWidth));
        };
    }

    private int _themeRevision;

    /// <summary>Bumped after each theme-affecting command so themed previews re-render.</summary>
    public int ThemeRevision { get => _themeRevision; private set => SetProperty(ref _themeRevision, value); }

    // ── Master view: the working context's edits go to the master or one of its layouts ──
    private MasterEditSession? _master;

    public bool IsMasterView => _master is not null;
    public MasterEditSession? MasterSession => _master;
    public event EventHandler? MasterViewChanged;

    /// <summary>Executes a command as a theme-affecting step.</summary>
    public void ExecuteTheme(IModelCommand command) => Execute(command is IThemeAffecting ? command : new ThemeStep(command));

    /// <summary>Opens the master, or one of its layouts, in the workspace.</summary>
    public MasterEditSession EnterMasterView(SlideMaster master, SlideLayout? layout = null)
    {
        // Opening a master while one is open replaces the session, disposing the old one first.
        _master?.Dispose();
        _bankSlide = null;
        Selection.Clear();
        Undo.SealMerge();
        _master = layout is null
            ? MasterEditSession.ForMaster(Project, master)
            : MasterEditSession.ForLayout(Project, master, layout);
        EditingStateObject = null;
        EditingStateName = null;
        ActiveLayer = _master.EditSlide.BaseLayer;
        RaiseSlideContext();
        RaiseBankSlideView();
        return _master;
    }

    public void ExitMasterView()
    {
        if (_master is null)
        {
            return;
        }
        _master.Dispose();
        _master = null;
        Selection.Clear();
        Undo.SealMerge();
        ActiveLayer = SelectedSlide?.Slide.BaseLayer;
        RaiseSlideContext();
    }

    private void RaiseSlideContext()
    {
        OnPropertyChanged(nameof(IsMasterView));
        OnPropertyChanged(nameof(MasterSession));
        OnPropertyChanged(nameof(CurrentSlide));
        OnPropertyChanged(nameof(IsResponsiveSlide));
        OnPropertyChanged(nameof(EditBreakpoint));
        OnPropertyChanged(nameof(SlideNotes));   // speaker notes follow the context
        MasterViewChanged?.Invoke(this, EventArgs.Empty);
        ModelChanged?.Invoke(this, EventArgs.Empty);   // preview re-render
    }

    /// <summary>An empty page set: the step wrote no slide.</summary>
    private static readonly IReadOnlySet<string> NoSlides = new HashSet<string>();

    /// <summary>In the master view, the pages a Do, Undo or Redo that touched only the edited
    /// master slide can have written: its followers and the slide itself. <c>null</c> when unknown.</summary>
    private IReadOnlySet<string>? MasterStepFollowers(UndoChangedEventArgs e)
    {
        // Theme commands affect every themed page, so no follower set can bound them.
        if (_master is null || e.Command is null or IThemeAffecting || e.Step is IThemeAffecting)
        {
            return null;                  // theme commands have project-wide readers
        }
        if (e.Kind is not (UndoChangeKind.Do or UndoChangeKind.Undo or UndoChangeKind.Redo)
            || !ChangeScope.OnlyOn(_master.EditSlide, e.Command, ReferenceEquals(e.Step, e.Command) ? null : e.Step))
        {
            return null;
        }
        var followers = _master.Followers();
        // The returned set is the session's follower list, with the edited master slide's own id
        // added.
        followers.Add(_master.EditSlide.Id);
        return followers;
    }

    private void AfterCommand(IModelCommand command, UndoChangeKind kind,
        IReadOnlySet<string>? scope, IReadOnlySet<string>? followers = null)
    {
        // A theme-affecting command repairs every page and tells the themed previews.
        if (command is IThemeAffecting)
        {
            ThemeCommands.SyncAll(Project);
            ThemeRevision++;
        }
        // Outside the master view only an undo or redo whose pages are unknown needs
        // the follower sync.
        if (command is not IThemeAffecting
            && (_master is not null || (kind is UndoChangeKind.Undo or UndoChangeKind.Redo && scope is null)))
        {
            if (followers is not null)
            {
                ThemeCommands.SyncFollowers(Project, followers);
            }
            else
            {
                ThemeCommands.SyncAll(Project);
            }
            SymbolSync.Forget(Project);
        }
        // A master edit rewrites the blueprint every slide uses: refresh the open working context.
        if (_master is not null && _master.Refresh())
        {
            OnPropertyChanged(nameof(CurrentSlide));
        }
    }

    [ObservableProperty]
    private SlideItemViewModel? _selectedSlide;

    // ── Responsive context ──
    // The breakpoint cell edits target on a responsive slide; a fixed slide ignores it entirely.

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PreviewWidth))]
    private Breakpoint _breakpoint = Breakpoint.Base;

    /// <summary>Whether the current editing context is a responsive slide.</summary>
    public bool IsResponsiveSlide => CurrentSlide?.Mode == SlideLayoutMode.Responsive;

    /// <summary>The breakpoint cell the inspector writes into: the shown breakpoint on a
    /// responsive slide, else the base.</summary>
    public Breakpoint EditBreakpoint => IsResponsiveSlide ? Breakpoint : Breakpoint.Base;

    /// <summary>The active layer of the page being edited (base layer by default).</summary>
    [ObservableProperty] private Layer? _activeLayer;

    /// <summary>The object whose state the user is currently editing.</summary>
    [ObservableProperty] private SlideObject? _editingStateObject;

    /// <summary>The name of the state being edited on <see cref="EditingStateObject"/>.</summary>
    [ObservableProperty] private string? _editingStateName;

    /// <summary>Whether the slide list shows the story view (scenes with their slides).</summary>
    [ObservableProperty]
    private bool _isStoryView;

    private readonly ThumbnailService? _thumbnails;
    private readonly Action<SlideItemViewModel>? _thumbnailRequest;

    /// <summary>Packed media at least this large is extracted ahead when a neighbouring slide becomes current.</summary>
    internal const long PrefetchMinBytes = 8 * 1024 * 1024;

    /// <summary>The step last logged for a Do, so a merged step announced again logs once.</summary>
    private IModelCommand? _lastLoggedStep;

    private IReadOnlySet<string>? _changedSlides;

    private EditorContext? _txContext;               // pre-transaction context (innermost open)
    private EditorContext? _txContextForCommit;
    private List<IModelCommand>? _txKeys;            // the transaction's own steps
    private IModelCommand? _pendingAfter;            // the command waiting for its after-state

    [ObservableProperty]
    private SlideObject? _previewStateObject;

    [ObservableProperty]
    private string? _previewStateName;

    /// <summary>
    /// Runs for every undo-manager announcement: Do, Undo, Redo, CommitUnchanged and the rest. The
    /// order is fixed: close a removed bank slide, log, record contexts, compute the written-page
    /// scope, resync the cards, restore the recorded context, reconcile question text, run the
    /// theme and follower sync, then raise ModelChanged with ChangedSlides set for the duration of
    /// the event.
    /// </summary>
    private void OnUndoChanged(object? sender, UndoChangedEventArgs e)
    {
        // A step may have removed the bank slide being shown.
        CloseRemovedBankSlide();

        // One log line per change; a merged Do announces its step again, so log that once.
        if (e.Command is not null
            && (e.Kind != UndoChangeKind.Do || e.Step is null || !ReferenceEquals(e.Step, _lastLoggedStep)))
        {
            Log.Debug("{Kind}: {Description}", e.Kind, e.Command.Description);
            // Only a Do remembers its step. After an Undo or Redo, the next Do is always logged.
            _lastLoggedStep = e.Kind == UndoChangeKind.Do ? e.Step : null;
        }
        // The context from before the transaction that just committed, if any.
        var txContext = _txContextForCommit;
        _txContextForCommit = null;
        // The merged or composite step is the key when present, because Undo and Redo later
        // announce that step rather than the inner command. Keying by the inner command would lose
        // the recorded context.
        var key = e.Step ?? e.Command;   // the step a later Redo/Undo re-applies
        if (e.Kind == UndoChangeKind.Do)
        {
            if (e.Command is not null && key is not null)
            {
                // Steps inside a transaction record the context from before the transaction.
                var capture = Undo.InTransaction
                    ? _txContext ??= CaptureContext()
                    : FromTransaction(txContext, e) ?? CaptureContext();
                // Only the first capture is kept for a key. A merged Do announces the same step
                // again, and the context from before the first edit is the one an undo must return
                // to.
                if (!_contexts.TryGetValue(key, out _))
                {
                    _contexts.AddOrUpdate(key, capture);
                }
                if (Undo.InTransaction)
                {
                    (_txKeys ??= []).Add(e.Command);
                }
                else
                {
                    // A new Do settles the previous command's after-state first: the editor's
                    // current state is what that command left. Then this command waits for its own
                    // after-state.
                    SettleAfterContext();       // the previous command's own change was quiet
                    _pendingAfter = key;
                }
            }
        }
        else if (e.Kind is UndoChangeKind.Undo or UndoChangeKind.Redo)
        {
            // An undo or redo also settles a pending after-state before the context moves, so the
            // after-state records where the user actually was.
            SettleAfterContext();
            SymbolSync.Forget(Project);
        }

        // Outside the master view the touched pages come from the command. In the master view the
        // scope stays unknown here and is replaced by the followers below. CommitUnchanged wrote
        // nothing, so it yields the empty set and SyncSlides returns early.
        var scope = e.Kind switch
        {
            UndoChangeKind.Do or UndoChangeKind.Undo or UndoChangeKind.Redo when _master is null
                => ChangeScope.SlidesTouched(Project, e.Command),
            UndoChangeKind.CommitUnchanged => NoSlides,       // nothing was written
            _ => null,
        };
        var masterScope = scope;
        // Followers win over the command-level scope: a master edit writes every page that follows
        // the master, which the command scope cannot see.
        var followers = MasterStepFollowers(e);
        if (followers is not null)
        {
            masterScope = followers;
        }
        else if (masterScope is null && _master is null
            && e.Kind is UndoChangeKind.Do or UndoChangeKind.Undo or UndoChangeKind.Redo)
        {
            // The command-level scope is unknown: ask what the step actually wrote.
            masterScope = ChangeScope.SlidesWritten(Project, e.Command,
                ReferenceEquals(e.Step, e.Command) ? null : e.Step);
        }

        // The current slide is read before the resync so a deletion can be detected by its card
        // disappearing.
        var current = SelectedSlide?.Slide;
        SyncSlides(masterScope);
        // The current slide was deleted: fall back to the first one.
        if (current is not null && !Slides.Any(s => s.Slide == current))
        {
            SelectedSlide = Slides.FirstOrDefault();
        }
        // Only Undo and Redo restore a context. A Do leaves the editor where the user is.
        if (e.Kind is UndoChangeKind.Undo or UndoChangeKind.Redo && key is not null
            && _contexts.TryGetValue(key, out var context))
        {
            // A redo on the same page returns to the state the command left.
            if (e.Kind == UndoChangeKind.Redo && _afterContexts.TryGetValue(key, out var after)
                && ReferenceEquals(after.Slide, context.Slide))
            {
                context = after;
            }
            RestoreContext(context);
        }
        OnPropertyChanged(nameof(IsResponsiveSlide));
        ReconcileQuestionText(masterScope);

        AfterCommand(e.Command, e.Kind, scope, followers);
        // ChangedSlides is non-null only while ModelChanged runs. Handlers such as the thumbnail
        // invalidation read it to refresh just those pages; null means refresh everything.
        _changedSlides = masterScope;
        try
        {
            ModelChanged?.Invoke(this, EventArgs.Empty);
        }
        finally
        {
            _changedSlides = null;
        }
    }

    /// <summary>Which slides changed in the notification being announced (<c>null</c>: unknown,
    /// so every selector refreshes).</summary>
    public IReadOnlySet<string>? ChangedSlides => _changedSlides;

    /// <summary>
    /// Marked slides are recorded only outside the master view, since marking is disabled there
    /// (see ToggleMark and MarkSlides).
    /// </summary>
    private EditorContext CaptureContext() => new(CurrentSlide, Breakpoint, ActiveLayer,
        Selection.Items.ToArray(),
        _master is null ? Slides.Where(s => s.IsMarked).Select(s => s.Slide).ToArray() : []);

    private void OnUndoPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(UndoManager.InTransaction))
        {
            return;
        }
        // The outermost transaction's opening context is kept, because ??= skips nested openings.
        // On close it moves to _txContextForCommit so the commit's Do announcement can pick it up
        // exactly once.
        if (Undo.InTransaction)
        {
            _txContext ??= CaptureContext();
        }
        else
        {
            _txContextForCommit = _txContext;
            _txContext = null;
        }
    }

    /// <summary>The pre-transaction context when <paramref name="e"/> commits one of the
    /// transaction's own steps; otherwise none.</summary>
    private EditorContext? FromTransaction(EditorContext? txPre, UndoChangedEventArgs e)
    {
        // The transaction's own step list is consumed on every call, so a later unrelated Do
        // cannot reuse a stale pre-transaction context.
        var keys = _txKeys;
        _txKeys = null;
        if (txPre is null || keys is null)
        {
            return null;
        }
        var key = e.Step ?? e.Command;
        if (key is not null && keys.Contains(key))
        {
            return txPre;
        }
        // A committed transaction may be announced as a composite wrapping the recorded steps. Any
        // overlap between the composite's children and the recorded steps counts as the same
        // transaction.
        return keys.Contains(e.Command) || e.Command is CompositeCommand c && c.Commands.Any(keys.Contains)
            || key is CompositeCommand cs && cs.Commands.Any(keys.Contains)
                ? txPre : null;
    }

    /// <summary>Gives the command whose changes were just announced its resulting state.</summary>
    private void SettleAfterContext()
    {
        // Called on the next Do, on Undo or Redo, and on an unannounced selection change.
        // Whichever comes first records the state the pending command produced; later calls find
        // nothing pending.
        var command = _pendingAfter;
        if (command is null)
        {
            return;
        }
        _pendingAfter = null;
        _afterContexts.AddOrUpdate(command, CaptureContext());
    }

    /// <summary>
    /// Restores slide, breakpoint, layer, selection and marking after an undo or redo, skipping
    /// anything deleted since the context was captured.
    /// </summary>
    private void RestoreContext(EditorContext ctx)
    {
        // Selection changes made while restoring must not settle a pending after-state.
        _restoringContext = true;
        try
        {
            // Switching the page also leaves the story view, so the restored slide is actually
            // shown in the editor.
            if (ctx.Slide is not null && !ReferenceEquals(ctx.Slide, CurrentSlide)
                && Slides.FirstOrDefault(s => ReferenceEquals(s.Slide, ctx.Slide)) is { } target)
            {
                IsStoryView = false;
                SelectedSlide = target;
            }
            if (CurrentSlide is { } page)
            {
                // Breakpoint and layer are restored only on the page the context was taken on.
                if (ctx.Slide is not null && ReferenceEquals(ctx.Slide, page))
                {
                    if (Breakpoint != ctx.Breakpoint && page.Mode == SlideLayoutMode.Responsive)
                    {
                        Breakpoint = ctx.Breakpoint;
                    }
                    if (ctx.Layer is not null && page.AllLayers().Contains(ctx.Layer))
                    {
                        ActiveLayer = ctx.Layer;
                    }
                }
                // Only objects still on the page are reselected. If every recorded object is gone,
                // the current selection is left as is rather than cleared. An empty recorded
                // selection does clear it.
                var objects = page.AllObjects().ToHashSet();
                var objectSelection = ctx.Selection.Where(objects.Contains).ToList();
                if (objectSelection.Count > 0 || ctx.Selection.Length == 0)
                {
                    Selection.Set(objectSelection);
                }
            }
            // The recorded marking, without slides deleted since.
            var marked = ctx.Marked.Where(m => ItemOf(m) is not null).ToList();
            // A single surviving marked slide is no marking, so it is not restored as one. The
            // marks are cleared only when the context had none at all.
            if (marked.Count > 1)
            {
                MarkSlides(marked);
            }
            else if (ctx.Marked.Length == 0 && MarkedCount > 0)
            {
                ClearMarks();
            }
        }
        finally
        {
            _restoringContext = false;
        }
    }

    private bool _restoringContext;
    private bool _switchingSlide;
    private bool _syncingWidth;

    /// <summary>Reconcile the Scene/Slide models into observable items — touching only
    /// slides whose page was written by the announced command, if we know it.</summary>
    private void SyncSlides(IReadOnlySet<string>? touched = null)
    {
        // The fast path applies only when scenes, slides and numbering already match the model.
        // Then the written pages need only their comment counts and badges refreshed; any reorder
        // or insert takes the full rebuild below.
        if (touched is not null && SameSlideOrder())
        {
            if (touched.Count == 0)
            {
                return;       // no page was written
            }
            var counts = CommentCommands.OpenCountBySlide(Project);
            var startId = Project.GetStartSlide();
            foreach (var item in Slides)
            {
                if (touched.Contains(item.Slide.Id))
                {
                    // The existing scene and numbers are passed back unchanged; SameSlideOrder has
                    // just verified them.
                    item.Update(item.Scene, item.Number, item.NumberInScene);
                    item.SetOpenComments(counts.GetValueOrDefault(item.Slide.Id));
                    // The start slide is compared by reference with GetStartSlide's result, which
                    // is a slide, not an id.
                    item.SetBadges(ReferenceEquals(item.Slide, startId),
                        item.Slide.AllObjects().OfType<QuizQuestionObject>().Any());
                }
            }
            return;
        }
        // Existing cards are reused by slide, so thumbnails and card state survive a rebuild. Only
        // new slides get new cards, wired to the thumbnail requester.
        var previousBySlide = Slides.ToDictionary(s => s.Slide);
        var openCounts = CommentCommands.OpenCountBySlide(Project);
        var list = new List<SlideItemViewModel>();
        var startSlide = Project.GetStartSlide();
        var slideNumber = 0;
        foreach (var scene in Project.Scenes)
        {
            var numberInScene = 0;
            foreach (var slide in scene.Slides)
            {
                if (!previousBySlide.TryGetValue(slide, out var item))
                {
                    item = new SlideItemViewModel(slide) { ThumbnailRequested = _thumbnailRequest };
                }
                // Numbers are 1-based. The overall number runs across scenes, and the in-scene
                // number restarts per scene. Example: with scenes of 2 and 3 slides, the fourth
                // card is number 4 and number 2 in its scene.
                item.Update(scene, ++slideNumber, ++numberInScene);
                item.SetOpenComments(openCounts.GetValueOrDefault(slide.Id));
                item.SetBadges(
                    ReferenceEquals(slide, startSlide),
                    slide.AllObjects().OfType<QuizQuestionObject>().Any());
                list.Add(item);
            }
        }
        SyncList(Slides, list);

        var previousScenes = Scenes.ToDictionary(s => s.Scene);
        var sceneItems = new List<SceneItemViewModel>();
        var sceneNumber = 0;
        foreach (var scene in Project.Scenes)
        {
            if (!previousScenes.TryGetValue(scene, out var item))
            {
                item = new SceneItemViewModel(scene);
            }
            SyncList(item.Slides, list.Where(s => s.Scene == scene).ToList());
            item.Number = ++sceneNumber;
            sceneItems.Add(item);
        }
        SyncList(Scenes, sceneItems);
    }

    /// <summary>Whether the observable lists already mirror the model's scenes, slides
    /// and numbering, so only the written pages need refreshing.</summary>
    private bool SameSlideOrder()
    {
        if (Scenes.Count != Project.Scenes.Count)
        {
            return false;
        }
        var i = 0;
        for (var sceneIndex = 0; sceneIndex < Scenes.Count; sceneIndex++)
        {
            var item = Scenes[sceneIndex];
            var model = Project.Scenes[sceneIndex];
            if (item.Scene != model || item.Slides.Count != model.Slides.Count)
            {
                return false;
            }
            for (var ordinal = 0; ordinal < model.Slides.Count; ordinal++)
            {
                // Each card must match the model slide at the same overall position and also be
                // the same card in its scene's list.
                if (i >= Slides.Count || Slides[i].Slide != model.Slides[ordinal] || item.Slides[ordinal] != Slides[i])
                {
                    return false;
                }
                if (!ReferenceEquals(Slides[i].Scene, model) || Slides[i].NumberInScene != ordinal + 1
                    || Slides[i].Number != i + 1)
                {
                    return false;   // counters are stale: one reconcile fixes them
                }
                i++;
            }
        }
        // Extra cards beyond the model's slides also count as a mismatch.
        return i == Slides.Count;
    }

    /// <summary>Reconciles an observable list to a domain-ordered reference list with
    /// single moves/removals/inserts — never Clear/refill, so index-derived view state
    /// (drag indicators, row previews) never flashes mid-sync.</summary>
    internal static void SyncList<T>(ObservableCollection<T> target, IReadOnlyList<T> wanted) where T : class
    {
        // Membership uses reference equality, so items with value-based Equals are still treated
        // as distinct cards.
        var keep = new HashSet<T>(wanted, ReferenceEqualityComparer.Instance);
        // Removal runs backwards so each RemoveAt leaves the indexes still to visit unchanged.
        for (var i = target.Count - 1; i >= 0; i--)
        {
            if (!keep.Contains(target[i]))
            {
                target.RemoveAt(i);
            }
        }
        for (var index = 0; index < wanted.Count; index++)
        {
            if (index < target.Count && ReferenceEquals(target[index], wanted[index]))
            {
                continue;
            }
            // After removals, every wanted item is either already at a later index, where it is
            // moved, or absent, where it is inserted. Positions before the current index are
            // already final.
            var existing = target.IndexOf(wanted[index]);
            if (existing == index)
            {
                continue;
            }
            if (existing < 0)
            {
                target.Insert(index, wanted[index]);
            }
            else
            {
                target.Move(existing, index);
            }
        }
    }

    public void Dispose()
    {
        Document.Undo.Changed -= OnUndoChanged;
        // Clearing FollowUp drops the closure over this view model and the project.
        Document.Undo.FollowUp = null;    // don't keep the project alive through a pending job
        DisposeTimelinePlayback();
        _thumbnails?.Dispose();
        // Rendered images cached under this document's asset folder are released before the
        // document itself is disposed.
        SlideRenderer.ForgetImagesUnder(Document.Assets.RootDirectory);
        Document.Dispose();
    }

    // ── Edit context: which state + which layer the ribbon applies to ──

    /// <summary>A non-Normal state of an object is being edited.</summary>
    public bool IsEditingState => EditingStateObject is { } o && StateFor(o) is not null;

    /// <summary>A state is being entered on a target object — its fill can be edited even before it has states.</summary>
    public bool IsInEditStates => EditingStateObject is not null;

    /// <summary>Editing a content layer — not the base layer alone and not a master.</summary>
    public bool IsEditingLayer => ActiveLayer is { IsBase: false } && !IsMasterView;

    /// <summary>Whether the breadcrumb bar should show at all.</summary>
    public bool HasEditContext => IsInEditStates || IsEditingLayer;

    /// <summary>One line naming the current context and what edits apply to.</summary>
    public string? EditContextText
    {
        get
        {
            var parts = new List<string>();
            if (EditingStateObject is { } obj)
            {
                parts.Add($"Editing the {StateFor(obj) ?? "Normal"} state of {obj.Name}: Fill, Line, Effects, Picture and Text changes apply to this state only; objects you insert exist only in this state");
            }
            if (IsEditingLayer)
            {
                parts.Add($"Slide layer: {ActiveLayer!.Name}" + (IsInEditStates ? string.Empty : ": new objects and the background belong to this layer"));
            }
            return parts.Count > 0 ? string.Join("  ·  ", parts) : null;
        }
    }

    /// <summary>Short caption of the context; <c>null</c> when there is none.</summary>
    public string? EditContextCaption => EditingStateObject is { } o ? $"{StateFor(o) ?? "Normal"} state" : (IsEditingLayer ? $"Layer: {ActiveLayer!.Name}" : null);

    /// <summary>Caption of the button that leaves the edit context.</summary>
    public string ExitEditContextLabel => IsInEditStates ? "Done Editing States" : "Back to Base Layer";

    /// <summary>Leaves state editing, else returns from a content layer to the base layer.</summary>
    [RelayCommand]
    private void ExitEditContext()
    {
        PreviewStateObject = null;
        PreviewStateName = null;
        if (IsInEditStates)
        {
            EditingStateObject = null;
            EditingStateName = null;
        }
        else if (IsEditingLayer && CurrentSlide is { } page)
        {
            ActiveLayer = page.BaseLayer;
        }
    }

    /// <summary>Where Insert state adds to — the edited object and state, when both exist on the current slide.</summary>
    public (SlideObject Owner, string State)? InsertStateTarget =>
        EditingStateObject is { } owner && EditingStateName is { } state && owner.HasState(state)
        && CurrentSlide is { } slide && ObjectLocation.Find(slide, owner) is not null
            ? (owner, state)
            : null;

    /// <summary>Attach a just-inserted object to the state being edited (no-op outside that context).</summary>
    public SlideObject? AttachToEditedState(SlideObject newObject)
    {
        if (InsertStateTarget is not { } target || ReferenceEquals(target.Owner, newObject))
        {
            return null;
        }
        StateObjects.Attach(newObject, target.Owner, StateFor(target.Owner) ?? "Normal");
        return target.Owner;
    }

    /// <summary>Whether the selection holds only the owner and objects belonging to its edited state.</summary>
    private bool SelectionStaysInEditedState(SlideObject owner) =>
        Selection.Items.Count > 0 && EditingStateName is { } state
        && Selection.Items.All(i => ReferenceEquals(i, owner)
            || i.StateOf is { } sm
            && string.Equals(sm.ObjectId, owner.Id, StringComparison.Ordinal)
            && string.Equals(sm.State, state, StringComparison.OrdinalIgnoreCase));

    private void RaiseEditContext()
    {
        foreach (var name in new[] { nameof(IsEditingState), nameof(IsInEditStates), nameof(IsEditingLayer),
            nameof(HasEditContext), nameof(EditContextText), nameof(EditContextCaption), nameof(ExitEditContextLabel) })
        {
            OnPropertyChanged(name);
        }
    }

    private Slide? _bankSlide;

    private IObjectTextView? _textView;

    /// <summary>The text view used to show object text.</summary>
    public IObjectTextView? TextView
    {
        get => _textView;
        set => SetProperty(ref _textView, value);
    }

    /// <summary>While set, the timeline cannot be played.</summary>
    public bool IsTimelineRehearsing { get; set; }

    /// <summary>The playhead while playback is active; <c>NaN</c> otherwise.</summary>
    public double TimelinePlaybackTime => IsTimelinePlaybackActive
        ? Playhead
        : double.NaN;

    public string PlayPauseCaption => IsTimelinePlaying
        ? "Pause (Space)"
        : "Play the timeline (Space)";

    [RelayCommand]
    private void PlayPauseTimeline()
    {
        if (IsTimelinePlaying)
        {
            PauseTimeline();
            return;
        }
        if (ActiveLayer is not { } layer || CurrentSlide is null
            || IsStoryView || IsTimelineRehearsing)
        {
            return;
        }
        if (!IsTimelinePlaybackActive)
        {
            // The play start is taken only when a session begins, so Stop after a pause still
            // returns to where playback began.
            _playStartedAt = Playhead;
            // No edit merges into (or is undone with) the playback session.
            Undo.SealMerge();
        }
        // Play from the playhead; play from the start when there's already nothing ahead.
        if (Playhead >= layer.Duration - 1e-6)
        {
            Playhead = 0;
        }
        IsTimelinePlaybackActive = true;
        IsTimelinePlaying = true;
        _playClock.Restart();
        HookRendering(true);
    }

    /// <summary>Stays in the playback session — Play continues, Stop rewinds.</summary>
    public void PauseTimeline()
    {
        if (!IsTimelinePlaying)
        {
            return;
        }
        HookRendering(false);
        _playClock.Stop();
        IsTimelinePlaying = false;
    }

    [RelayCommand]
    private void StopTimeline()
    {
        if (!IsTimelinePlaybackActive)
        {
            return;
        }
        PauseTimeline();
        IsTimelinePlaybackActive = false;
        Playhead = _playStartedAt;
    }

    /// <summary>Advances the transport by wall-clock time; reaching the layer's Duration pauses at the
    /// <b>end</b> (the last displayed frame) rather than rewinding. The wall-clock hook
    /// calls this too, so the rule is testable without a WPF CompositionTarget.</summary>
    public void AdvanceTimelinePlayback(double seconds)
    {
        if (!IsTimelinePlaying)
        {
            return;
        }
        if (ActiveLayer is not { } layer)
        {
            StopTimeline();
            return;
        }
        // Negative elapsed time never moves the playhead backwards.
        var next = Playhead + Math.Max(0, seconds);
        if (next >= layer.Duration)
        {
            // Clamping at Duration leaves the last frame shown; the next Play restarts at 0.
            Playhead = layer.Duration;
            PauseTimeline();
        }
        else
        {
            Playhead = next;
        }
    }

    private void HookRendering(bool on)
    {
        // Hooking twice would double-advance each frame, so the flag keeps at most one handler.
        // Without a WPF application nothing hooks.
        if (on == _renderingHooked || Application.Current is null)
        {
            return;
        }
        if (on)
        {
            System.Windows.Media.CompositionTarget.Rendering += OnPlaybackRendering;
        }
        else
        {
            System.Windows.Media.CompositionTarget.Rendering -= OnPlaybackRendering;
        }
        _renderingHooked = on;
    }

    [ObservableProperty]
    private double _playhead;
    private double _playStartedAt;
    private bool _renderingHooked;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TimelinePlaybackTime), nameof(PlayPauseCaption))]
    private bool _isTimelinePlaying;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TimelinePlaybackTime))]
    private bool _isTimelinePlaybackActive;
    private DocumentTabsViewModel? _tabs;

    private void OnPlaybackRendering(object? sender, EventArgs e)
    {
        var seconds = _playClock.Elapsed.TotalSeconds;
        // Restarting each frame makes Elapsed the time since the previous frame only.
        _playClock.Restart();
        // Cap a single step so a long frame doesn't make the playhead jump.
        AdvanceTimelinePlayback(Math.Min(seconds, 0.25));
    }

    /// <summary>A real content change stops playback so the playhead returns to where it started;
    /// <see cref="UndoChangeKind.CommitUnchanged"/> is a no-op and must not interrupt it.
    /// A selection, page, layer, view, breakpoint or edited-state change also stops it.</summary>
    private void AttachTimelinePlayback()
    {
        Document.Undo.Changed += (_, e) =>
        {
            // Every state change below stops playback, which returns the playhead to its starting
            // point.
            if (e.Kind is UndoChangeKind.Do or UndoChangeKind.Undo or UndoChangeKind.Redo or UndoChangeKind.Composite)
            {
                StopTimeline();
            }
        };
        Selection.Changed += (_, _) => StopTimeline();
        PropertyChanged += (_, e) =>
        {
            if (e.PropertyName is nameof(CurrentSlide) or nameof(ActiveLayer) or nameof(IsStoryView) or nameof(Breakpoint)
                or nameof(EditingStateObject))
            {
                StopTimeline();
            }
        };
    }

    private void DisposeTimelinePlayback() => HookRendering(false);

    // ── Question design ──

    /// <summary>The question being edited: the selected question; otherwise the first
    /// question on the current slide's base layer.</summary>
    public QuizQuestionObject? CurrentQuestion =>
        Selection.Primary as QuizQuestionObject
        ?? CurrentSlide?.BaseLayer.AllObjects().OfType<QuizQuestionObject>().FirstOrDefault();

    /// <summary>Whether the question form is shown: form view is on, the slide view is
    /// active and there is a question to edit.</summary>
    public bool ShowsQuestionForm => IsFormView && !IsStoryView && CurrentQuestion is not null;

    /// <summary>The document's own tab bar.</summary>
    public DocumentTabsViewModel Tabs => _tabs ??= new DocumentTabsViewModel(this);

    /// <summary>The choice states editor of the current question.</summary>
    public ChoiceStatesViewModel ChoiceStates => _choiceStates ??= new ChoiceStatesViewModel(this);

    partial void OnSelectedSlideChanged(SlideItemViewModel? oldValue, SlideItemViewModel? newValue)
    {
        if (_bankSlide is not null && newValue is not null)
        {
            _bankSlide = null;
            RaiseBankSlideView();
        }
        OnPropertyChanged(nameof(CurrentSlide));
        OnPropertyChanged(nameof(SlideNotes));
        OnPropertyChanged(nameof(IsResponsiveSlide));
        OnPropertyChanged(nameof(EditBreakpoint));
        // These resets run only when the slide itself changes; reassigning the same slide keeps
        // selection, layer and state editing.
        if (!ReferenceEquals(oldValue?.Slide, newValue?.Slide))
        {
            Undo.SealMerge();
            _switchingSlide = true;
            try
            {
                // While a context is restored, the restore sets the selection itself, so it is not
                // cleared here.
                if (!_restoringContext)
                {
                    Selection.Clear();
                }
            }
            finally
            {
                _switchingSlide = false;
            }
            ActiveLayer = newValue?.Slide.BaseLayer;
            EditingStateObject = null;
            EditingStateName = null;
        }
        foreach (var item in Slides)
        {
            item.IsCurrent = item == newValue;
        }
        PrefetchNeighbourMedia(newValue);
        AfterCurrentSlideChanged(newValue);
    }

    partial void OnBreakpointChanged(Breakpoint value)
    {
        // A breakpoint chosen directly discards the custom viewport. One set by a viewport change
        // keeps it.
        if (!_syncingWidth)
        {
            ResponsiveWidth = double.NaN;
            ResponsiveHeight = double.NaN;
            Device = null;
            OnPropertyChanged(nameof(DeviceCaption));
        }
        OnPropertyChanged(nameof(EditBreakpoint));
        Undo.SealMerge();
        ModelChanged?.Invoke(this, EventArgs.Empty);
    }

    partial void OnActiveLayerChanged(Layer? value)
    {
        Selection.Clear();
        RaiseEditContext();
    }

    partial void OnEditingStateObjectChanged(SlideObject? value) => RaiseEditContext();

    partial void OnEditingStateNameChanged(string? value) => RaiseEditContext();

    partial void OnPlayheadChanged(double value)
    {
        if (IsTimelinePlaybackActive)
        {
            OnPropertyChanged(nameof(TimelinePlaybackTime));
        }
    }

    /// <summary>The current slide's text auto-fit and chart alt-text follow-ups, combined into one.</summary>
    private Func<IModelCommand?>? CurrentExtras()
    {
        var fit = TextAutoFitter.Begin(Document.Project, CurrentSlide);
        var alt = ChartAltText.Begin(CurrentSlide);
        // When only one follow-up exists it runs alone; with neither, this returns null.
        if (fit is null || alt is null)
        {
            return fit ?? alt;
        }
        return () =>
        {
            var fitted = fit();
            var described = alt();
            if (fitted is null)
            {
                return described;
            }
            // Both results run as one composite step under the fit command's description.
            return described is null
                ? fitted
                : new CompositeCommand(fitted.Description, [fitted, described]);
        };
    }

    /// <summary>Where the editor was: slide, breakpoint, layer, selected objects and marked slides.</summary>
    private sealed record EditorContext(Slide? Slide, Breakpoint Breakpoint, Layer? Layer, SlideObject[] Selection, Slide[] Marked);
}
