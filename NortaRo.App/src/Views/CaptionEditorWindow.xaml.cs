using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using System.Windows.Controls;
using NortaRo.App.Services;
using NortaRo.App.Services.Media;
using NortaRo.App.ViewModels.Media;
using NortaRo.Core;
using NortaRo.Core.Media;
using NortaRo.Core.Media.Captions;
using NortaRo.Core.Model;
using NortaRo.Wpf.Controls;

namespace NortaRo.App.Views;

// Non-modal editor for one media item's captions and transcript.
//
// Timeline layout: the playhead sits at `x = ViewModel.PixelsPerSecond * time` against the
// ScrollViewer; while playing, the view scrolls to keep it in sight.
// Ctrl + wheel zooms: PixelsPerSecond scales by 1.2 per notch (or 1/1.2 reversed).
public partial class CaptionEditorWindow : Window
{
    // Scale per wheel notch while zooming.
    private const double WheelZoomFactor = 1.2;

    private readonly CaptionEditorViewModel _vm;

    // Opens the captions window for a media item.
    public static void Show(
        Window owner,
        ProjectDocument doc,
        MediaObject media,
        Slide slide,
        IDialogService dialogs,
        MediaServices services = null)
    {
        // A null services argument falls back to MediaServices.Current, so callers that pass
        // nothing get the shared media services.
        new CaptionEditorWindow(doc, media, slide, dialogs, services ?? MediaServices.Current)
            { Owner = owner }.Show();
    }

    // ---- Event wiring (just code-behind glue; the ViewModel does the work) -------------------

    private CaptionEditorWindow(ProjectDocument doc, MediaObject media, Slide slide, IDialogService dialogs, MediaServices services)
    {
        InitializeComponent();
        _vm = new CaptionEditorViewModel(doc, media, new WpfMediaPlayback(Video), services.Waveform, dialogs, services.SpeechDetector, slide);
        DataContext = _vm;
        Title = "Captions and Transcript - " + media.Name;

        Strip.SeekRequested += (_, t) => _vm.Seek(t);
        Lane.SeekRequested  += (_, t) => _vm.Seek(t);
        Lane.CueSelected     += (_, c) => _vm.SelectedCue = c;
        Lane.CueTimingChanged += (_, e) => _vm.RetimeCue(e.Cue, e.Start, e.End);
        Lane.CueTextChanged   += (_, e) => _vm.SetCueText(e.Cue, e.Text);
        Lane.NextCueRequested += (_, _) => Lane.BeginEdit(_vm.SelectNextCue());

        _vm.PropertyChanged += OnViewModelChanged;
        // Viewport width is set before InitializeAsync so the first timeline layout uses the real
        // width. Before layout, ViewportWidth can be 0, which TimelineViewport clamps to 0 or
        // more.
        Loaded += async (_, _) => { _vm.ViewportWidth = TimelineViewport(); await _vm.InitializeAsync(); };
        // The view model is disposed only once the window has actually closed, not in Closing,
        // because Closing may still be cancelled.
        Closed += (_, _) => _vm.Dispose();
    }

    private double TimelineViewport() => Math.Max(0, TimelineScroll.ViewportWidth);

    private void OnTimelineSizeChanged(object sender, SizeChangedEventArgs e) => _vm.ViewportWidth = TimelineViewport();

    private void OnViewModelChanged(object sender, PropertyChangedEventArgs e)
    {
        // The view follows the playhead only while playing, so a timeline the user scrolled while
        // paused stays where it was.
        if (e.PropertyName != nameof(CaptionEditorViewModel.Position) || !_vm.IsPlaying) return;
        // Playhead x in timeline pixels: at 100 px/s and 12.5 s it is 1250.
        double playhead = _vm.Position * _vm.PixelsPerSecond;
        TimelineScroll.ScrollToHorizontalOffset(TimelineScale.FollowOffset(
            TimelineScroll.HorizontalOffset, TimelineScroll.ViewportWidth, playhead));
    }

    /// <summary>
    /// The slider binding is OneWay, so thumb movement reaches the player only through these
    /// explicit seeks, both during the drag and at its end.
    /// </summary>
    private void OnScrubDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        => _vm.Seek(((Slider)sender).Value);
    private void OnScrubCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        => _vm.Seek(((Slider)sender).Value);

    // Ctrl+wheel zooms the timeline by one step per notch; a plain wheel is left to the controls.
    private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control)) return;
        // One step per wheel event, whatever the size of Delta. For example, 100 px/s becomes 120
        // zooming in, or about 83.3 zooming out.
        _vm.ZoomBy(e.Delta > 0 ? WheelZoomFactor : 1 / WheelZoomFactor);
        // Marked handled so the ScrollViewer does not also scroll on Ctrl+wheel.
        e.Handled = true;
    }

    private void OnIssueSelected(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (e.AddedItems.OfType<CaptionIssue>().FirstOrDefault() is { } issue)
        {
            // The cue is selected before the seek, so the lane shows the issue's cue when the
            // playhead lands on its start.
            _vm.SelectedCue = issue.Cue;
            _vm.Seek(issue.Cue.Start);
        }
    }

    private void OnCloseClick(object sender, RoutedEventArgs e) => Close();
    private void OnClosing(object sender, CancelEventArgs e) { if (!_vm.ConfirmClose()) e.Cancel = true; }

    // Keyboard verbs. Text boxes and combo boxes inside the window keep their own keys;
    // everything else is handled here.
    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        var focus = Keyboard.FocusedElement as DependencyObject;
        // Focus in another window, such as the owner, does not count, so text boxes there do not
        // block these keys.
        bool inWindow = focus != null && IsAncestorOf(focus);
        // Items of an open drop-down live in a popup, outside the window's visual tree.
        bool inDropDown = focus is ComboBoxItem item
            && ItemsControl.ItemsControlFromItemContainer(item) is ComboBox box && IsAncestorOf(box);

        // Plain Escape closes the window, unless a text box inside it has focus or one of its
        // dropdowns is open.
        if (e.Key == Key.Escape && Keyboard.Modifiers == ModifierKeys.None)
        {
            if (inDropDown || (inWindow && (focus is TextBox || focus is ComboBox { IsDropDownOpen: true }))) return;
            e.Handled = true; Close(); return;
        }
        // This matches TextBox or ComboBox, so typing and list navigation in them never trigger
        // timeline verbs.
        if (inDropDown || (inWindow && focus is TextBox or ComboBox)) return;

        bool ctrl = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
        // Arrow steps are 0.1 s, or 1 s with Shift held.
        double seconds = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) ? 1 : 0.1;

        // With Alt held WPF reports Key.System, so the real key comes from SystemKey.
        ICommand command = (e.Key == Key.System ? e.SystemKey : e.Key) switch
        {
            Key.Space when !ctrl  => _vm.PlayPauseCommand,
            Key.Enter when !ctrl  => _vm.InsertCaptionCommand,
            Key.Enter when ctrl   => _vm.SplitAtPlayheadCommand,       // Ctrl+Enter
            Key.Delete when !ctrl => _vm.DeleteCueCommand,
            Key.M when ctrl    => _vm.MergeWithNextCommand,            // Ctrl+M
            Key.Z when ctrl    => _vm.UndoCommand,
            Key.Y when ctrl    => _vm.RedoCommand,
            Key.S when ctrl    => _vm.SaveCommand,
            _ => null
        };
        // The key is consumed even when the command cannot run, so it never falls through to the
        // focused control.
        if (command is not null) { if (command.CanExecute(null)) command.Execute(null); e.Handled = true; return; }

        switch (e.Key == Key.System ? e.SystemKey : e.Key)
        {
            case Key.Left:
                _vm.Step(-seconds); e.Handled = true; break;
            case Key.Right:
                _vm.Step(seconds); e.Handled = true; break;
            // Shift+Tab also moves to the next caption; only Ctrl or Alt leave Tab to normal focus
            // navigation.
            case Key.Tab when !ctrl && !Keyboard.Modifiers.HasFlag(ModifierKeys.Alt):
                Lane.BeginEdit(_vm.SelectNextCue()); e.Handled = true;       // Tab edits the next caption
                break;
        }
    }
}
