using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Media.Captions;
using NortaRo.Core.Model;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// A timeline track for captions: each cue is a block positioned on a shared
/// time axis. Blocks show their text directly and can be moved, resized and
/// edited inline. Timing and text edits are reported to the host through events.
/// </summary>
public sealed class CaptionLane : Canvas
{
    private const double BlockMargin = 6, EdgeGrab = 6, DragThreshold = 3, MinBlockWidth = 14;
    private const double LaneHeight = 96, PlayheadWidth = 1.5;

    // Captions are a dark content block; the accent marks selection and the playhead.
    private static readonly Color BlockColor = Color.FromRgb(74, 77, 85);
    private static readonly Color BlockSelectedColor = Color.FromRgb(47, 78, 134);
    private static readonly Color BlockBorderColor = Color.FromRgb(42, 45, 51);
    private static readonly Color AccentColor = Color.FromRgb(79, 134, 247);

    private const string Placeholder = "Type a caption";

    public static readonly DependencyProperty DurationProperty =
        Reg(nameof(Duration), 0, layout: true);
    public static readonly DependencyProperty PixelsPerSecondProperty =
        Reg(nameof(PixelsPerSecond), 80, layout: true);
    public static readonly DependencyProperty PositionProperty =
        Reg(nameof(Position), 0, layout: false);
    public static readonly DependencyProperty CuesProperty =
        DependencyProperty.Register(nameof(Cues), typeof(IEnumerable<CaptionCue>), typeof(CaptionLane),
            new PropertyMetadata(null, (d, e) => ((CaptionLane)d).OnCuesChanged((IEnumerable<CaptionCue>?)e.NewValue)));
    public static readonly DependencyProperty SelectedCueProperty =
        DependencyProperty.Register(nameof(SelectedCue), typeof(CaptionCue), typeof(CaptionLane),
            new PropertyMetadata(null, (d, _) => ((CaptionLane)d).RefreshSelection()));
    public static readonly DependencyProperty PreviewRegionsProperty =
        DependencyProperty.Register(nameof(PreviewRegions), typeof(IReadOnlyList<SpeechRegion>), typeof(CaptionLane),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Registers a double property that triggers a repaint. Layout-affecting properties, such as
    /// Duration and zoom, also re-place every block; all of them move the playhead.
    /// </summary>
    private static DependencyProperty Reg(string name, double def, bool layout) =>
        DependencyProperty.Register(name, typeof(double), typeof(CaptionLane),
            new FrameworkPropertyMetadata(def, FrameworkPropertyMetadataOptions.AffectsRender,
                (d, _) => { var l = (CaptionLane)d; if (layout) { l.InvalidateMeasure(); l.LayoutAll(); } l.UpdatePlayhead(); }));

    private readonly Dictionary<CaptionCue, CaptionBlock> _blocks = new();
    private readonly Rectangle _playhead;

    public event EventHandler<double>? SeekRequested;
    /// <summary>Raised with the pressed cue, or with null when the empty lane is clicked.</summary>
    public event EventHandler<CaptionCue?>? CueSelected;
    /// <summary>A block's in/out was moved or resized — the host applies the timing
    /// and reports it as ONE undoable action (the history is the host's).</summary>
    public event EventHandler<CueTimingEventArgs>? CueTimingChanged;
    /// <summary>A caption's text was committed by typing — the host applies it and
    /// reports it as ONE undoable action (the history is the host's), not on every
    /// keystroke.</summary>
    public event EventHandler<CueTextEventArgs>? CueTextChanged;
    /// <summary>Tab from a block's editor: the host can move editing on to the next
    /// cue with <see cref="BeginEdit"/>.</summary>
    public event EventHandler<CaptionCue>? NextCueRequested;

    public double Duration { get => (double)GetValue(DurationProperty); set => SetValue(DurationProperty, value); }
    public double PixelsPerSecond { get => (double)GetValue(PixelsPerSecondProperty); set => SetValue(PixelsPerSecondProperty, value); }
    public double Position { get => (double)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
    public IEnumerable<CaptionCue>? Cues { get => (IEnumerable<CaptionCue>?)GetValue(CuesProperty); set => SetValue(CuesProperty, value); }
    public CaptionCue? SelectedCue { get => (CaptionCue?)GetValue(SelectedCueProperty); set => SetValue(SelectedCueProperty, value); }
    /// <summary>The estimated speech of the CURRENT candidate, outlined on this track.</summary>
    public IReadOnlyList<SpeechRegion>? PreviewRegions
    { get => (IReadOnlyList<SpeechRegion>?)GetValue(PreviewRegionsProperty); set => SetValue(PreviewRegionsProperty, value); }

    /// <summary>Begins inline editing of <paramref name="cue"/>'s block — used after
    /// a new caption is added, so the user types immediately.</summary>
    public void BeginEdit(CaptionCue cue)
    {
        if (cue != null && _blocks.TryGetValue(cue, out var b))
            b.BeginEdit();
    }

    public CaptionLane()
    {
        _playhead = new Rectangle { Width = PlayheadWidth, IsHitTestVisible = false };
        Height = LaneHeight;
        Focusable = false; // clicking the lane must not pull focus off the preview
        // Z-index 50 keeps the playhead above the blocks, which are added later at the default
        // z-index of 0.
        SetZIndex(_playhead, 50); // on top of the blocks

        Children.Add(_playhead);
        Loaded += (_, _) => { LayoutAll(); UpdatePlayhead(); };
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        foreach (UIElement c in Children) c.Measure(new Size(double.PositiveInfinity, LaneHeight));
        // Width spans the whole duration at the current zoom, with a 40 px floor so that an empty
        // or zero-length timeline can still be clicked.
        return new Size(Math.Max(Duration * PixelsPerSecond, 40), LaneHeight);
    }

    /// <summary>Renders the track background (the theme's pane brush when present)
    /// and outlines the estimated speech regions of the current candidate.</summary>
    protected override void OnRender(DrawingContext dc)
    {
        base.OnRender(dc);
        double h = ActualHeight > 0 ? ActualHeight : LaneHeight;
        // The background is painted so that clicks on empty space hit-test on this Canvas.
        dc.DrawRectangle(Res("PaneBackgroundBrush", Color.FromRgb(243, 243, 243)), null, new Rect(0, 0, Math.Max(ActualWidth, 1), h));

        var regions = PreviewRegions;
        if (regions == null) return;
        // Accent = speech actually found (the app's one accent color).
        var fill = new SolidColorBrush(Color.FromArgb(80, AccentColor.R, AccentColor.G, AccentColor.B));
        var pen = new Pen(new SolidColorBrush(AccentColor), 1) { DashStyle = DashStyles.Dash };
        foreach (var r in regions)
            dc.DrawRoundedRectangle(fill, pen,
                new Rect(r.Start * PixelsPerSecond, 6, Math.Max(2, r.Length * PixelsPerSecond), h - 12), 4, 4);
    }

    private Brush Res(string key, Color fallback) =>
        TryFindResource(key) as Brush ?? new SolidColorBrush(fallback);

    // ----------------------------------------------------------------- cues

    private INotifyCollectionChanged? _watchedList;
    private readonly List<CaptionCue> _watched = new();

    private void OnCuesChanged(IEnumerable<CaptionCue>? newValue)
    {
        // Only one list is subscribed at a time. A Cues value that does not raise collection
        // notifications is read once and not watched afterwards.
        if (_watchedList != null) _watchedList.CollectionChanged -= OnListChanged;
        _watchedList = newValue as INotifyCollectionChanged;
        if (_watchedList != null) _watchedList.CollectionChanged += OnListChanged;
        Rebuild();
    }

    private void OnListChanged(object? sender, NotifyCollectionChangedEventArgs e) => Rebuild();

    /// <summary>
    /// Every change to the list discards and recreates all the blocks. This also drops any drag or
    /// edit that is in progress, and the handlers on the old cues are removed first so that
    /// discarded cues do not keep updating the lane.
    /// </summary>
    private void Rebuild()
    {
        foreach (var cue in _watched) cue.PropertyChanged -= OnCueChanged;
        _watched.Clear();

        foreach (var b in _blocks.Values) Children.Remove(b);
        _blocks.Clear();

        if (Cues != null)
        {
            foreach (var cue in Cues)
            {
                var b = new CaptionBlock(cue);
                b.MouseLeftButtonDown += OnBlockDown;
                b.MouseMove += OnBlockMove;
                b.MouseLeftButtonUp += OnBlockUp;
                b.TextCommitted += (_, text) => CueTextChanged?.Invoke(this, new CueTextEventArgs(cue, text));
                b.TabPressed += (_, _) => NextCueRequested?.Invoke(this, cue);
                _blocks[cue] = b;
                Children.Add(b);
                cue.PropertyChanged += OnCueChanged;
                _watched.Add(cue);
            }
        }
        LayoutAll();
        RefreshSelection();
    }

    private void OnCueChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Sender lookup ignores cues that Rebuild has already dropped.
        if (sender is CaptionCue cue && _blocks.TryGetValue(cue, out var b)) { b.Refresh(); LayoutBlock(cue, b); }
    }

    private void RefreshSelection()
    {
        // Selection is compared by reference, so two equal cue values never both show as selected.
        foreach (var (cue, b) in _blocks) b.IsSelectedCue = ReferenceEquals(cue, SelectedCue);
    }

    private void LayoutAll()
    {
        foreach (var (cue, b) in _blocks) LayoutBlock(cue, b);
    }

    /// <summary>
    /// While this block is being dragged, it is laid out from the in-progress drag times rather
    /// than the cue's stored times, so the cue itself changes only when the host applies
    /// CueTimingChanged. A cue change arriving mid-drag therefore does not make the block jump
    /// back.
    /// </summary>
    private void LayoutBlock(CaptionCue cue, CaptionBlock block)
    {
        // Both conditions are needed: _dragStart/_dragEnd are overwritten on every press, but
        // until the pointer passes DragThreshold they still hold the cue's own times.
        double start = block == _dragBlock && _dragged ? _dragStart : cue.Start;
        double end = block == _dragBlock && _dragged ? _dragEnd : cue.End;
        // Very short cues keep a 14 px block so they stay grabbable; the time-to-x mapping is
        // unaffected.
        block.Width = Math.Max(MinBlockWidth, (end - start) * PixelsPerSecond);
        block.Height = Math.Max(20, LaneHeight - 12);
        SetLeft(block, start * PixelsPerSecond);
        SetTop(block, BlockMargin);
    }

    private void UpdatePlayhead()
    {
        _playhead.Height = LaneHeight;
        _playhead.Fill = Res("AccentBrush", AccentColor);
        // The playhead is centred on the position: its 1.5 px width is halved and subtracted.
        SetLeft(_playhead, Position * PixelsPerSecond - PlayheadWidth / 2);
        SetTop(_playhead, 0);
    }

    // ----------------------------------------------------------------- scrub

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnMouseLeftButtonDown(e);
        // Block presses set Handled, so only presses on empty lane space reach the seek below.
        if (e.Handled) return;

        // On a PRESS drop whatever still has keyboard focus, so a click that started
        // a seek can never leave a caption block/caret grabbing Space/J/K from the
        // transport.
        Keyboard.ClearFocus();

        CueSelected?.Invoke(this, null);
        // The seek target is clamped to the range [0, Duration], so a press past the last second
        // seeks to the end.
        SeekRequested?.Invoke(this, Math.Clamp(e.GetPosition(this).X / PixelsPerSecond, 0, Duration));
    }

    // ----------------------------------------------------------- cue drag

    private CaptionBlock? _dragBlock;
    private DragKind _drag = DragKind.None;
    private Point _downPoint;
    private double _downStart, _downEnd, _dragStart, _dragEnd, _downTime;
    private bool _dragged;
    private enum DragKind { None, Move, ResizeStart, ResizeEnd }

    private void OnBlockDown(object sender, MouseButtonEventArgs e)
    {
        var block = (CaptionBlock)sender;
        // While the editor is open, presses are not handled here, so they stay with the text box
        // for caret placement and selection.
        if (block.IsEditing) return; // typing in the block — let the text box have it
        e.Handled = true;
        _dragBlock = block;
        _downPoint = e.GetPosition(this);
        // Time under the cursor is fixed, so this delta keeps the whole block under
        // the cursor — at any zoom.
        _downTime = _downPoint.X / PixelsPerSecond;
        _downStart = _dragStart = block.Cue.Start;
        _downEnd = _dragEnd = block.Cue.End;
        _dragged = false;
        // A small grab band at each edge resizes; the rest of the block moves it.
        double x = e.GetPosition(block).X;
        // A press within 6 px of either edge resizes that edge. On blocks narrower than 12 px the
        // start edge wins, because it is tested first.
        _drag = x <= EdgeGrab ? DragKind.ResizeStart
              : x >= block.ActualWidth - EdgeGrab ? DragKind.ResizeEnd
              : DragKind.Move;
        block.CaptureMouse();
        CueSelected?.Invoke(this, block.Cue);
    }

    private void OnBlockMove(object sender, MouseEventArgs e)
    {
        var block = (CaptionBlock)sender;
        var p = e.GetPosition(this);

        if (ReferenceEquals(block, _dragBlock) && _drag != DragKind.None && e.LeftButton == MouseButtonState.Pressed)
        {
            // Movement under 3 px counts as a click. A click opens the editor on release instead
            // of moving the cue.
            if (!_dragged && Math.Abs(p.X - _downPoint.X) < DragThreshold) return;
            _dragged = true;
            var cue = block.Cue;
            var (gapStart, gapEnd) = Gap(cue);
            // Snap bound: ~8 screen px converted to time by the CURRENT zoom,
            // recomputed every move.
            double epsTime = 8 / PixelsPerSecond;
            var anchors = CaptionSnap.Anchors(
                _blocks.Keys.Where(c => !ReferenceEquals(c, cue)).Select(c => (c.Start, c.End)), Position, Duration);
            // The delta is measured in time from the press, not in pixels from the last move, so
            // the block keeps the same offset under the cursor at any zoom. For example, at 80
            // px/s, a press at x=400 (5 s) followed by a move to x=480 gives a delta of +1 s.
            double delta = p.X / PixelsPerSecond - _downTime;
            if (_drag == DragKind.Move)
            {
                _dragStart = CaptionSnap.Move(_downStart + delta,
                    _downEnd - _downStart, anchors, epsTime, gapStart, gapEnd);
                // A move keeps the length as it was at the press, so only the start is snapped and
                // the end follows from it.
                _dragEnd = _dragStart + (_downEnd - _downStart);
            }
            else if (_drag == DragKind.ResizeStart)
            {
                _dragStart = CaptionSnap.Edge(_downStart + delta,
                    true, _downEnd, anchors, epsTime, gapStart, gapEnd);
            }
            else
            {
                _dragEnd = CaptionSnap.Edge(_downEnd + delta,
                    false, _downStart, anchors, epsTime, gapStart, gapEnd);
            }
            LayoutBlock(cue, block);
        }
        else if (!block.IsEditing)
        {
            double x = e.GetPosition(block).X;
            block.Cursor = (x <= EdgeGrab || x >= block.ActualWidth - EdgeGrab) ? Cursors.SizeWE : Cursors.SizeAll;
        }
    }

    private void OnBlockUp(object sender, MouseButtonEventArgs e)
    {
        var block = (CaptionBlock)sender;
        // Only the block that took the press handles the release; a release on any other block is
        // ignored.
        if (!ReferenceEquals(block, _dragBlock)) return;
        block.ReleaseMouseCapture();
        e.Handled = true;
        // Copy the drag state before clearing it: the LayoutBlock call below must see _dragged as
        // false so it lays out from the cue's stored times again.
        bool dragged = _dragged;
        double ns = _dragStart, ne = _dragEnd;
        _drag = DragKind.None; _dragBlock = null; _dragged = false;

        if (dragged)
        {
            LayoutBlock(block.Cue, block);
            // Tap = select + type; drag = a timing move, reported only when the
            // timing actually changed.
            if (Math.Abs(ns - _downStart) > 1e-6 || Math.Abs(ne - _downEnd) > 1e-6)
                CueTimingChanged?.Invoke(this, new CueTimingEventArgs(block.Cue, ns, ne));
        }
        else
            block.BeginEdit();
    }

    /// <summary>The FIFO constraint for <paramref name="cue"/> — the nearest boundary
    /// clipping it on each side, derived from the other cues.</summary>
    private (double Start, double End) Gap(CaptionCue cue)
    {
        var others = _blocks.Keys.Where(c => !ReferenceEquals(c, cue)).Select(c => (c.Start, c.End)).ToArray();
        return CaptionSnap.Gap(others, cue.Start, cue.End, Duration);
    }

    /// <summary>
    /// One cue as a timeline block showing its text directly; a click without a
    /// drag edits the text inline.
    /// </summary>
    private sealed class CaptionBlock : Border
    {
        private readonly TextBlock _label;
        private readonly TextBox _editor;
        private bool _selected;

        public CaptionBlock(CaptionCue cue)
        {
            _label = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center,
            };
            _editor = new TextBox
            {
                Visibility = Visibility.Collapsed,
                AcceptsReturn = false,
                TextWrapping = TextWrapping.Wrap,
                // Over the block's dark fill: white text, no box of its own.
                BorderThickness = new Thickness(0),
                Background = Brushes.Transparent,
                VerticalAlignment = VerticalAlignment.Center,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            };
            Cue = cue;

            CornerRadius = new CornerRadius(5);
            BorderThickness = new Thickness(CaptionLane.PlayheadWidth);
            Padding = new Thickness(6, 3, 6, 3);
            ClipToBounds = true;
            var host = new Grid();
            host.Children.Add(_label);
            host.Children.Add(_editor);
            Child = host;
            AutomationProperties.SetName(this, "Caption");

            // Clicking elsewhere or switching away commits the text, just as Enter does.
            _editor.LostKeyboardFocus += (_, _) => EndEdit(commit: true);
            _editor.PreviewKeyDown += OnEditorKey;

            _editor.Foreground = Brushes.White;
            _editor.CaretBrush = Brushes.White;
            Refresh();
        }

        public CaptionCue Cue { get; }
        public bool IsEditing => _editor.Visibility == Visibility.Visible;

        public event EventHandler<string>? TextCommitted;

        /// <summary>A selected block takes the selection fill and an accent border.</summary>
        public bool IsSelectedCue { get => _selected; set { _selected = value; Refresh(); } }

        public void Refresh()
        {
            bool empty = string.IsNullOrEmpty(Cue.Text);
            _label.Text = empty ? CaptionLane.Placeholder : Cue.Text;
            _label.FontStyle = empty ? FontStyles.Italic : FontStyles.Normal;
            _label.Foreground = empty
                ? new SolidColorBrush(Color.FromRgb(181, 185, 194))
                : Brushes.White;
            Background = new SolidColorBrush(_selected ? CaptionLane.BlockSelectedColor : CaptionLane.BlockColor);
            BorderBrush = new SolidColorBrush(_selected ? CaptionLane.AccentColor : CaptionLane.BlockBorderColor);
            ToolTip = empty ? null : Cue.Text;
        }

        public void BeginEdit()
        {
            if (IsEditing) return;
            _label.Visibility = Visibility.Collapsed;
            _editor.Visibility = Visibility.Visible;
            // The editor is loaded from the cue each time it opens, so text left over from an
            // earlier Escape never carries over.
            _editor.Text = Cue.Text;
            _editor.Focus();
            _editor.CaretIndex = _editor.Text.Length;
        }

        private void OnEditorKey(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Enter commits and collapses; Shift+Enter inserts a newline.
                case Key.Return when Keyboard.Modifiers.HasFlag(ModifierKeys.Shift):
                    int i = _editor.CaretIndex;
                    _editor.Text = _editor.Text.Insert(i, "\n");
                    _editor.CaretIndex = i + 1;
                    e.Handled = true;
                    break;
                case Key.Return:
                    EndEdit(commit: true);
                    Keyboard.ClearFocus(); // hand keys (Space/J/K) back to the transport
                    e.Handled = true;
                    break;
                // Escape reverts by NOT committing — but it must still RELEASE the
                // editor, so the transport keys work again.
                case Key.Escape:
                    EndEdit(commit: false);
                    Keyboard.ClearFocus();
                    e.Handled = true;
                    break;
                // Tab hands off to the host (it moves editing to the next cue) instead
                // of dropping out of the lane entirely.
                case Key.Tab when Keyboard.Modifiers == ModifierKeys.None:
                    // The commit is raised before TabPressed, so the host applies this text before
                    // it moves editing on.
                    EndEdit(commit: true);
                    TabPressed?.Invoke(this, EventArgs.Empty);
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>Tab with no modifiers, while editing this block.</summary>
        public event EventHandler? TabPressed;

        private void EndEdit(bool commit)
        {
            // The guard makes EndEdit run once. The focus loss caused by ClearFocus after Enter or
            // Escape re-enters it harmlessly, and an Escape is not turned into a commit.
            if (!IsEditing) return;
            var newText = _editor.Text;
            _editor.Visibility = Visibility.Collapsed;
            _label.Visibility = Visibility.Visible;
            // Commits only when the text actually changed, so opening and closing the editor adds
            // no undo entry.
            if (commit && newText != Cue.Text) TextCommitted?.Invoke(this, newText);
            Refresh();
        }
    }
}
