using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using NortaRo.Core.Model;
using NortaRo.Wpf;
using CommunityToolkit.Mvvm.ComponentModel;

namespace NortaRo.App.ViewModels;

/// <summary>One slide in the outline: the persisted <see cref="Slide"/> plus its badges, shown as a gallery card.</summary>
public sealed partial class SlideItemViewModel : ObservableObject
{
    // The rendered thumbnail -- a scene snapshot, so generating it is the app's one costly per-slide step. It is therefore produced lazily, the card asking for it as it becomes visible, while it is OBSERVED (a TwoWay Image.Source) so the image it loads into is the tile that shows.
    private ImageSource? _thumbnail;
    internal Action<SlideItemViewModel>? ThumbnailRequested { get; set; }

    public ImageSource? Thumbnail
    {
        get
        {
            // The field stays null until a renderer sets Thumbnail, so every read before then
            // raises ThumbnailRequested again; the handler has to tolerate repeated requests for
            // the same card.
            if (_thumbnail is null)
            {
                ThumbnailRequested?.Invoke(this);   // drive the renderer from the first read, i.e. from binding
            }
            return _thumbnail;
        }
        set => SetProperty(ref _thumbnail, value);
    }

    /// <summary>
    /// Goes through the setter so bindings see null; the binding's next read then requests a fresh
    /// render.
    /// </summary>
    internal void ClearThumbnail() => Thumbnail = null;   // the next read asks to regenerate, to the slide's current look

    public Slide Slide { get; }

    [ObservableProperty] private bool _isCurrent;
    [ObservableProperty] private bool _isMarked;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Label))]
    private int _number;                // the GLOBAL number -- kept for assorted per-slide checks (Duplicate Slide's N, cache keys), where the presentation once numbered by position

    // What the list numbers a slide by: its own section's sequence, so scenes read 1-2-3 rather than counting on through the course. Set by the model while it rebuilds; the global Number stays.
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Label))]
    private int _numberInScene;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Label))]
    private Scene? _scene;   // the owning section; moving slides between sections recomputes
    /// <summary>
    /// Uses SceneNumber, set from the scene item, and NumberInScene, set through Update, so the
    /// label depends on both having run.
    /// </summary>
    public string Label => $"{SceneNumber}.{NumberInScene} {Slide.Name}";
    public int SceneNumber { get; private set; }

    /// <summary>
    /// -1 and NaN match no real count or duration, so the first Update raises every badge. NaN
    /// never equals itself, so the timing check passes on that call.
    /// </summary>
    public SlideItemViewModel(Slide slide) { Slide = slide; _shownLayers = -1; _shownTriggers = -1; _shownDuration = double.NaN; }

    public string Title => Slide.Name;
    public string ModeBadge => Slide.Mode == SlideLayoutMode.Responsive ? "Responsive" : "Fixed";
    public bool IsResponsive => Slide.Mode == SlideLayoutMode.Responsive;
    public int LayerCount => Slide.Layers.Count;
    public int TriggerCount => Slide.AllTriggers().Count();

    // Gallery cards are re-created rarely, but the MODEL's ref-equal diff can come out empty when a transaction RE-FETCHES an updated graph -- the fresh snapshots are equal-BY-VALUE, so it assumes nothing changed, and the list's freshness rests on refreshing each card anyway. So a card keeps what it last showed and raises only what moved: recreating every card at a Duration tick or a rename re-ran its media elements and flashed the icons.
    private string? _shownName;
    private SlideLayoutMode _shownMode;
    private int _shownLayers;
    private int _shownTriggers;
    private SlideTransition? _shownTransition;
    private bool _shownHidden;
    private double _shownDuration;
    private SlideAdvance? _shownAdvance;

    /// <summary>Display data only -- the caller handles option coupling and presence. Raises per property that actually moved.</summary>
    internal void Update(Scene scene, int number, int numberInScene)
    {
        // Assigning Scene, Number and NumberInScene raises Label only if the value differs, since
        // the generated setters compare first.
        Scene = scene;
        Number = number;
        NumberInScene = numberInScene;   // the section's own count, and its number in the list
        if (_shownName != Slide.Name)
        {
            _shownName = Slide.Name;
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(Label));
        }
        // _shownLayers is still -1 only on the first call, which forces the mode badge out even
        // when the slide's mode equals the field's default.
        if (_shownMode != Slide.Mode || _shownLayers < 0)
        {
            _shownMode = Slide.Mode;
            OnPropertyChanged(nameof(ModeBadge));
            OnPropertyChanged(nameof(IsResponsive));
        }
        if (_shownLayers != Slide.Layers.Count)
        {
            _shownLayers = Slide.Layers.Count;
            OnPropertyChanged(nameof(LayerCount));
        }
        // Read once, since counting walks every trigger and the value is used twice.
        var triggers = TriggerCount;
        if (_shownTriggers != triggers)
        {
            _shownTriggers = triggers;
            OnPropertyChanged(nameof(TriggerCount));
        }
        if (_shownHidden != Slide.Hidden)
        {
            _shownHidden = Slide.Hidden;
            OnPropertyChanged(nameof(IsHidden));
        }
        // The timing as a number — what it plays FOR and what happens next — not a picture of it.
        if (_shownDuration != Slide.BaseLayer.Duration || _shownAdvance != Slide.Advance)
        {
            _shownDuration = Slide.BaseLayer.Duration; _shownAdvance = Slide.Advance;
            OnPropertyChanged(nameof(TimingText));
            OnPropertyChanged(nameof(TimingTip));
        }
        if (_shownTransition != Slide.Transition)   // by value: an equal snapshot re-fetched after a transaction is the SAME transition
        {
            _shownTransition = Slide.Transition;
            OnPropertyChanged(nameof(HasTransition));
            OnPropertyChanged(nameof(TransitionIcon));
            OnPropertyChanged(nameof(TransitionTip));
        }
    }

    /// <summary>The transition badge: read only, like the comments one.</summary>
    public bool HasTransition => Slide.Transition.Kind != TransitionKind.None;
    public string TransitionIcon => "Icon.Transition" + Slide.Transition.Kind;   // the key of an icon resource per transition kind
    public string TransitionTip
    {
        get
        {
            var t = Slide.Transition;
            if (t is null || t.Kind == TransitionKind.None) return "No transition";
            // "0.##" trims trailing zeros: a 0.5 s transition reads "0.5 s", a 1 s one reads "1
            // s".
            return $"Transition: {MainViewModel.TransitionDisplayName(t.Kind)}, {t.Duration:0.##} s" + (t.Direction == AnimationDirection.None ? "" : $", {t.Direction}");
        }
    }

    public bool IsHidden => Slide.Hidden;

    /// <summary>The timing as a number — what the slide plays FOR, not what happens next.</summary>
    public string TimingText => FormatTiming(Slide.BaseLayer.Duration);
    public string TimingTip => "Timeline length " + TimingText + (Slide.Advance == SlideAdvance.Automatically ? ", then the next slide follows" : ", then the slide waits for Next");

    /// <summary>Timing as a clock: "8 s" under a minute, "1:34" from a minute up.</summary>
    public static string FormatTiming(double seconds)
    {
        // Negative input shows as "0 s". Rounding comes before the split, so 59.6 gives "1:00",
        // and 94 gives "1:34".
        var s = (int)Math.Round(Math.Max(0, seconds));
        // The minutes part has no upper limit, so 3725 seconds reads "62:05" rather than an hour
        // form.
        return s >= 60 ? $"{s / 60}:{s % 60:00}" : $"{s} s";
    }

    /// <summary>The slide's open comments count, updated by the MODEL when a comment is recorded or resolved.</summary>
    public int OpenComments { get; private set; }
    public bool HasComments => OpenComments > 0;

    /// <summary>Update by VALUE, not reference: a transaction that does not touch a slide re-fetches it as an EQUAL snapshot, and one that resolves a comment gets a FRESH snapshot, so only the count itself says whether anything changed.</summary>
    internal void SetOpenComments(int count)
    {
        // An unchanged count raises nothing, so refetching an equal snapshot leaves the badge
        // alone.
        if (OpenComments == count) return;
        OpenComments = count; OnPropertyChanged(nameof(OpenComments)); OnPropertyChanged(nameof(HasComments));
    }

    /// <summary>The course's start slide and the question slides, badged on their cards. Updated by value, like the comments badge.</summary>
    public bool IsStart { get; private set; }
    public bool IsQuestion { get; private set; }

    internal void SetBadges(bool isStart, bool isQuestion)
    {
        // Each flag is compared and raised separately, so changing one badge never re-notifies the
        // other.
        if (IsStart != isStart) { IsStart = isStart; OnPropertyChanged(nameof(IsStart)); }
        if (IsQuestion != isQuestion) { IsQuestion = isQuestion; OnPropertyChanged(nameof(IsQuestion)); }
    }

    /// <summary>
    /// Skips the Label notification when the scene's number is unchanged, which is most of the
    /// calls from SceneItemViewModel.Number.
    /// </summary>
    internal void SetSceneNumber(int n) { if (SceneNumber == n) return; SceneNumber = n; OnPropertyChanged(nameof(Label)); }
}

/// <summary>One Scene in the outline tree.</summary>
public sealed partial class SceneItemViewModel : ObservableObject
{
    private int _number;

    /// <summary>Whether the scene is open in the tree.</summary>
    [ObservableProperty] private bool _isExpanded = true;

    public SceneItemViewModel(Scene scene)
    {
        Scene = scene;
        Slides = [];
    }

    public Scene Scene { get; }
    public ObservableCollection<SlideItemViewModel> Slides { get; }

    public int Number
    {
        get => _number;
        set
        {
            // Header is raised here only when the number changed, and again unconditionally below.
            if (SetProperty(ref _number, value)) OnPropertyChanged(nameof(Header));
            // Runs even when the number is unchanged, so slides added after the last renumber pick
            // up the scene's number when Number is reassigned.
            foreach (var slide in Slides) slide.SetSceneNumber(value);
            OnPropertyChanged(nameof(Header));
        }
    }

    public string Header => $"{Number}. {Scene.Name}";
}
