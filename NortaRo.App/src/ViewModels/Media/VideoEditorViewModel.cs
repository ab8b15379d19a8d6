/*
 * Manages the blur boxes stored in the editor's spec: adding one at the playhead, removing the
 * selected one, and editing its start, end, style and rectangle. Every edit replaces the whole
 * Blurs list through Change and normalizes it with VideoBlur.Normalize, which can reorder entries.
 * Because of that, each edit finds the selected index again and then calls RefreshBlurs, which
 * raises change notifications for the derived properties. SelectedBlurRect and SetBlurRect convert
 * a box between stored frame fractions and whole-pixel rectangles for pointer input. A few small
 * helpers set the selection, seek, set fades and map source time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.App.Services.Media;
using NortaRo.Core;
using NortaRo.Core.Media.Captions;
using NortaRo.Core.Media.Editing;
using NortaRo.Core.Media.Ffmpeg;
using NortaRo.Core.Model;
using NortaRo.Wpf;
using System;

namespace NortaRo.App.ViewModels.Media;

// Video editor blur: resizable boxes over a stretch of the video, each one
// either blurred or pixelated.
public sealed partial class VideoEditorViewModel : ObservableObject, IDisposable
{
    // Blur defaults are fractions of the frame, all editable afterwards.
    public const double NewBlurSeconds = 3;

    /// <summary>
    /// -1 means no blur is selected; SelectedBlur treats any index outside the Blurs list as none,
    /// and a change re-evaluates whether RemoveBlurCommand can run.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RemoveBlurCommand))]
    private int _selectedBlurIndex = -1;

    public const double MinFreezeSeconds = 0.1;
    public const double MaxFreezeSeconds = 60;
    public const string PictureFilter = "Pictures|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.webp|All files|*.*";
    public const string ClipFilter = "Videos|*.mp4;*.webm;*.mov;*.m4v;*.avi;*.mkv;*.wmv|All files|*.*";

    private readonly Dictionary<string, string> _clipPosters;
    private string _posterFolder = string.Empty;
    private DispatcherTimer? _holdTimer;

    public const int MaxFrames = 40;
    private const int FrameWidth = 120;

    private readonly ProjectDocument _doc;
    private readonly MediaServices _services;
    private readonly IMediaPlayback _playback;
    private readonly IDialogService _dialogs;
    private readonly MediaEditApplier _applier;
    private readonly MediaFileToolsViewModel _fileTools;
    private EditHistory<VideoEditSpec> _history;
    private string _path;
    private MediaInfo _info;
    private double _sourceLength;
    private bool _syncing;
    private IReadOnlyList<(double, double)>? _removed;
    private CancellationTokenSource? _filmCts;
    private bool _loadingSettings;

    [ObservableProperty] private bool _isAvailable;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string? _status;
    [ObservableProperty] private double _position;
    [ObservableProperty] private double _duration;
    [ObservableProperty] private double _pixelsPerSecond;
    [ObservableProperty] private bool _isPlaying;
    [ObservableProperty] private double? _selectionStart;
    [ObservableProperty] private double? _selectionEnd;
    [ObservableProperty] private float[]? _peaks;
    [ObservableProperty] private IReadOnlyList<ImageSource>? _frames;
    [ObservableProperty] private IReadOnlyList<(double, double)>? _removedRanges;
    [ObservableProperty] private IReadOnlyList<(double, double)>? _mutedRanges;
    [ObservableProperty] private IReadOnlyList<(double, double, double)>? _volumeRanges;
    [ObservableProperty] private double _selectionGainDb;
    [ObservableProperty] private double _selectionSpeed;
    [ObservableProperty] private double _stillMinSeconds;
    [ObservableProperty] private int _stillTolerance;
    [ObservableProperty] private double _pauseLongest;
    [ObservableProperty] private int _pauseLevel;
    [ObservableProperty] private int _cutStyle;
    [ObservableProperty] private IReadOnlyList<(double, double, double)>? _speedRanges;
    [ObservableProperty] private IReadOnlyList<double>? _boundaries;

    private (double, int, IReadOnlyList<SilenceRange>)? _pauseScan;
    private (double, int, IReadOnlyList<(double, double)>)? _stillScan;
    private readonly HashSet<long> _kept = [];

    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void AddBlur()
    {
        var length = Spec.ResultLength;
        // The playhead is mapped through the time map, falling back to 0 when it maps to nothing,
        // then clamped so at least 0.2 s remain; for example, with a length of 10 and a mapped
        // 9.95, at becomes 9.8. Math.Max keeps the upper bound at 0 for results shorter than 0.2
        // s.
        var at = Math.Clamp(Spec.TimeMap.Point(Position) ?? 0, 0, Math.Max(0, length - 0.2));
        // The end is capped at the result length, so at 9.8 with a length of 10 the box spans 9.8
        // to 10 instead of 12.8; it starts as a blur, not pixelation.
        var region = VideoBlur.Around(at,
            Math.Min(length, at + NewBlurSeconds), 0.5, 0.5, 0.3, 0.12, pixelate: false);
        // The new region is appended and the whole list is normalized, so it can land at any
        // position.
        Change(s => s with { Blurs = VideoBlur.Normalize([.. s.Blurs, region]) });
        // Clears the zoom selection so that only the new blur is selected.
        SelectedZoomIndex = -1;
        // The new region is found again after normalization by its start; Last picks the latest
        // entry among equal starts.
        SelectedBlurIndex = Spec.Blurs.ToList().IndexOf(Spec.Blurs.Last(
            r => r.Start == region.Start));
        RefreshBlurs();
    }

    [RelayCommand(CanExecute = nameof(HasSelectedBlur))]
    private void RemoveBlur()
    {
        if (SelectedBlur is null) return;
        // The index is captured before Change, and the filter drops only that position while
        // keeping the others in order.
        var index = SelectedBlurIndex;
        Change(s => s with { Blurs = s.Blurs.Where((_, i) => i != index).ToList() });
        // After removal the old index points at another blur or past the end, so the selection is
        // cleared.
        SelectedBlurIndex = -1;
        RefreshBlurs();
    }



    public const int TransitionFrameWidth = 960;

    private readonly Dictionary<long, ImageSource> _cutFrames = [];
    private readonly HashSet<long> _cutFramesLoading = [];
    private readonly CancellationTokenSource _cutFramesCts = new();

    public const double NewZoomSeconds = 3;


    public IReadOnlyList<BlurRegion> Blurs => Spec.Blurs;

    public bool HasBlurs => Spec.Blurs.Count > 0;

    /// <summary>True when something in the more-options drawer (brightness, contrast, zooms,
    /// blurs, music) is off its default.</summary>
    public bool HasMoreOptionsInUse => Brightness != 0 || Contrast != 1 || HasZooms || HasBlurs || HasMusic;

    /// <summary>
    /// Each entry reads "start - end", then the style, for a list the user picks from.
    /// </summary>
    public IReadOnlyList<string> BlurItems =>
        [.. Spec.Blurs.Select(b =>
            $"{FormatTime(b.Start)} - {FormatTime(b.End)}   {(b.Pixelate ? "Pixelate" : "Blur")}")];

    /// <summary>
    /// Any index from 0 up to Count - 1 yields a region; -1 and stale indices give null.
    /// </summary>
    private BlurRegion? SelectedBlur => SelectedBlurIndex is >= 0 and var i && i < Spec.Blurs.Count
        ? Spec.Blurs[i] : null;

    public bool HasSelectedBlur => SelectedBlur is not null;

    public double SelectedBlurStart
    {
        get => SelectedBlur?.Start ?? 0;
        // The start is clamped at 0; the end setter passes its value through unchanged.
        set => EditBlur(b => b with { Start = Math.Max(0, value) }, "blur-start");
    }

    public double SelectedBlurEnd
    {
        get => SelectedBlur?.End ?? 0;
        set => EditBlur(b => b with { End = value }, "blur-end");
    }

    public string SelectedBlurStyle
    {
        // BlurStyles[1] stands for pixelate; any other string assigned to the setter means blur.
        get => (SelectedBlur?.Pixelate ?? false) ? BlurStyles[1] : BlurStyles[0];
        set => EditBlur(b => b with { Pixelate = value == BlurStyles[1] }, "blur-style");
    }

    /// <summary>
    /// The preview size is rounded to whole pixels; a value of 0 or less means no frame size and
    /// disables rectangle mapping.
    /// </summary>
    public int BlurFrameWidth => (int)Math.Round(Preview.FrameWidth);

    public int BlurFrameHeight => (int)Math.Round(Preview.FrameHeight);

    // The stored one, mapped onto the frame; nothing when there is no frame size
    // or no selected blur.
    public NortaRo.Core.Media.Ffmpeg.CropRect? SelectedBlurRect
    {
        get
        {
            var blur = SelectedBlur;
            if (blur is null || BlurFrameWidth <= 0 || BlurFrameHeight <= 0) return null;
            // The fractions are scaled to pixels, with width and height at least 1; on a 1280x720
            // frame, X 0.35 gives 448 and Width 0.3 gives 384.
            return new NortaRo.Core.Media.Ffmpeg.CropRect(
                (int)Math.Round(blur.X * BlurFrameWidth),
                (int)Math.Round(blur.Y * BlurFrameHeight),
                Math.Max(1, (int)Math.Round(blur.Width * BlurFrameWidth)),
                Math.Max(1, (int)Math.Round(blur.Height * BlurFrameHeight)));
        }
    }

    // Pointer input shows the box while one is selected.
    public bool IsPlacingBlur => HasSelectedBlur && !IsPlaying && Preview.ShowResult && IsAvailable;

    /// <summary>
    /// This is the inverse of SelectedBlurRect: it divides pixels by the frame size, so 448 on a
    /// 1280-wide frame gives back 0.35. It does nothing without a frame size.
    /// </summary>
    public void SetBlurRect(NortaRo.Core.Media.Ffmpeg.CropRect rect)
    {
        if (BlurFrameWidth <= 0 || BlurFrameHeight <= 0) return;
        var frameWidth = (double)BlurFrameWidth;
        var frameHeight = (double)BlurFrameHeight;
        EditBlur(b => b with
        {
            X = rect.X / frameWidth,
            Y = rect.Y / frameHeight,
            Width = rect.Width / frameWidth,
            Height = rect.Height / frameHeight
        }, key: "blur-drag");
        EndGesture();
    }

    /// <summary>
    /// Clearing the selection makes IsPlacingBlur false, because that property requires a selected
    /// blur.
    /// </summary>
    public void FinishPlacingBlur() => SelectedBlurIndex = -1;

    /// <summary>
    /// Applies edit to the selected region, puts the result back at its index, normalizes the list
    /// and passes key on to Change. It does nothing when no blur is selected.
    /// </summary>
    private void EditBlur(Func<BlurRegion, BlurRegion> edit, string key)
    {
        var current = SelectedBlur;
        if (current is null) return;
        // The index is read before Change, because Change replaces Spec and SelectedBlur would
        // then read the new list.
        var index = SelectedBlurIndex;
        var changed = edit(current);
        Change(s => s with
        {
            Blurs = VideoBlur.Normalize(s.Blurs.Select((r, i) => i == index ? changed : r))
        }, key);
        // Editing start/end can reorder entries, so find the edited one again
        var newIndex = Spec.Blurs.ToList().IndexOf(
            Spec.Blurs.FirstOrDefault(r => r == VideoBlur.Normalize([changed]).FirstOrDefault()));
        // If the edited region can't be found, the old index is clamped to the last entry; an
        // empty list gives -1, meaning no selection.
        SelectedBlurIndex = newIndex >= 0 ? newIndex : Math.Min(index, Spec.Blurs.Count - 1);
        RefreshBlurs();
    }

    /// <summary>
    /// The blur properties are computed from Spec and raise no notifications of their own, so every
    /// edit must call this to refresh bindings.
    /// </summary>
    private void RefreshBlurs()
    {
        foreach (var property in new[]
                 {
                     nameof(Blurs), nameof(BlurItems), nameof(HasBlurs), nameof(HasSelectedBlur),
                     nameof(SelectedBlurStart), nameof(SelectedBlurEnd), nameof(SelectedBlurStyle),
                     nameof(SelectedBlurRect), nameof(BlurFrameWidth), nameof(BlurFrameHeight),
                     nameof(IsPlacingBlur), nameof(SelectedBlurIndex)
                 }) OnPropertyChanged(property);
        // The command's can-execute depends on HasSelectedBlur, which has just changed.
        RemoveBlurCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Either bound may be null and neither is checked against the other.
    /// </summary>
    public void SetSelection(double? start, double? end)
    {
        SelectionStart = start;
        SelectionEnd = end;
    }

    public void Seek(double seconds)
    {
        StopHold();
        // The position is clamped to 0..Duration before it reaches playback, so the player never
        // gets an out-of-range time.
        Position = Math.Clamp(seconds, 0, Duration);
        _playback.Position = Position;
    }

    public void SetFade(bool fadeIn, double seconds)
    {
        // true sets FadeIn, false sets FadeOut; seconds is stored without clamping.
        if (fadeIn) FadeIn = seconds;
        else FadeOut = seconds;
        EndGesture();
    }

    /// <summary>
    /// Maps a time in the source onto the cut list through Spec.Cuts, with snap passed along; the
    /// result is null when FromSource gives none.
    /// </summary>
    private double? SourceToList(double sourceTime, SnapDirection snap) =>
        Spec.Cuts.FromSource(sourceTime, snap);
}
