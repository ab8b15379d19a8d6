using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Automation;
using NortaRo.App.ViewModels.Media;
using NortaRo.App.Services;
using NortaRo.App.Services.Media;
using NortaRo.Core.Media.Ffmpeg;
using NortaRo.Core;
using NortaRo.Core.Model;
using NortaRo.Core.Media.Editing;
using NortaRo.Wpf.Controls;
using MediaBrushes = System.Windows.Media.Brushes;
using MessageBox = System.Windows.MessageBox;

namespace NortaRo.App.Views;

public partial class VideoEditorWindow : Window
{
    private readonly VideoEditorViewModel _vm;

    /// <summary>Opens the Video Editor window and returns it. <paramref name="everyUse"/> toggles the
    /// settings for every video rather than this one.</summary>
    public static Window Show(Window owner, ProjectDocument doc, VideoObject media, IDialogService dialogs,
        MediaServices? services = null, bool everyUse = false)
    {
        // When no services are passed in, the shared MediaServices.Current instance is used.
        var window = new VideoEditorWindow(doc, media, dialogs, services ?? MediaServices.Current, everyUse) { Owner = owner };
        window.Show();
        return window;
    }

    private VideoEditorWindow(ProjectDocument doc, VideoObject media, IDialogService dialogs, MediaServices services,
        bool everyUse = false)
    {
        InitializeComponent();
        _vm = new VideoEditorViewModel(doc, media, services, new WpfMediaPlayback(Video), dialogs);
        _vm.EveryUse = everyUse;
        DataContext = _vm;
        Title = $"Video Editor - {AudioEditorWindow.EditorTitle(doc, media, everyUse)}";
        // Dragging the strip playhead scrubs the player.
        Strip.SeekRequested += (_, t) => _vm.Seek(t);
        Strip.MarkerSelected += (_, m) => _vm.Playback.SelectedMarker = m;
        Strip.MarkerMoved += (_, e) => _vm.Playback.MoveMarker(e.Marker, e.Time);
        Strip.SelectionDragged += (_, e) => _vm.SetSelection(e?.Start, e?.End);
        Strip.FadeEdited += (_, e) => _vm.SetFade(e.Edge == FadeEdge.In, e.Seconds);
        // Preview editing surface.
        Crop.CropEdited += (_, rect) => _vm.SetCrop(rect);
        ZoomFrame.RegionEdited += (_, region) => _vm.SetZoomWindow(region);
        ZoomFrame.ClickedOutside += (_, _) => _vm.FinishPlacingZoom();
        BlurFrame.CropEdited += (_, rect) => _vm.SetBlurRect(rect);
        BlurFrame.ClickedOutside += (_, _) => _vm.FinishPlacingBlur();
        _vm.Preview.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName is nameof(VideoLivePreview.BlurBoxes) or nameof(VideoLivePreview.OffsetX)
                or nameof(VideoLivePreview.OffsetY))
            {
                DrawBlurs();
            }
        };
        _vm.Preview.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(VideoLivePreview.TransitionMask))
            {
                ClipTransitionFrame();
            }
        };
        // The clip depends on the frame's and grid's actual sizes, so it is recomputed whenever
        // they change, not only when the mask changes.
        DissolveFrame.SizeChanged += (_, _) => ClipTransitionFrame();
        PictureGrid.SizeChanged += (_, _) => ClipTransitionFrame();
        // The view model closes the window when it is done (OK / Cancel).
        _vm.CloseRequested += (_, _) => Close();
        // Unfold the extra options whenever any of them is in use.
        _vm.PropertyChanged += (_, _) =>
        {
            // This only ever expands the panel. It never collapses it again, so the user's own
            // expansion is kept once options stop being used.
            if (_vm.HasMoreOptionsInUse)
            {
                MoreOptions.IsExpanded = true;
            }
        };
        Loaded += async (_, _) =>
        {
            await _vm.InitializeAsync();
            // Fitting runs after initialization, so the strip's length is known by the time it is
            // scaled to the scroll viewer's width.
            _vm.FitZoom(StripScroll.ActualWidth);   // fit the whole strip to the view
        };
        // The view model is disposed when the window closes. Its event subscriptions and playback
        // should not outlive the window.
        Closed += (_, _) => _vm.Dispose();
    }

    /// <summary>Clips the incoming picture to its share of the transition mask shape (the span ahead
    /// of the sweep) and, scratch and push, shifts both layers with the respective travel.</summary>
    private void ClipTransitionFrame()
    {
        // The incoming picture clipped to its share of the mask shape over the playing picture,
        // and both layers shifted with the travel.
        var mask = _vm.Preview.TransitionMask;
        DissolveFrame.Clip = VideoLivePreview.ClipFor(mask, DissolveFrame.ActualWidth, DissolveFrame.ActualHeight);
        var width = PictureGrid.ActualWidth;
        // The shifts are fractions of the picture width. For example, 0.25 at 800 px moves the
        // layer 200 px. A zero shift uses the identity transform instead of allocating a new one.
        Video.RenderTransform = mask.PlayingShift == 0 ? Transform.Identity : new TranslateTransform(mask.PlayingShift * width, 0);
        DissolveFrame.RenderTransform = mask.OtherShift == 0 ? Transform.Identity
            : new TranslateTransform(mask.OtherShift * width, 0);
        // Only the scratch shape clips the picture grid. For other shapes, shifted layers can show
        // beyond the grid's bounds.
        PictureGrid.ClipToBounds = mask.Shape == TransitionMaskShape.Scratch;     // slide off the bounds
    }

    /// <summary>Builds the strip's right-click menu: keeping a marked part, and the transition and
    /// length of the cut or cuts under the pointer.</summary>
    private void OnStripContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        var menu = Strip.ContextMenu!;
        // The menu is rebuilt on every opening, so items from the previous right-click must be
        // cleared first.
        menu.Items.Clear();
        // The strip's time at the press.
        double t = e.CursorLeft / Math.Max(1e-6, Strip.PixelsPerSecond);
        // The search zone is a fixed 6 pixels turned into seconds, so the hit area stays the same
        // width on screen at any zoom. At 50 px/s it is 0.12 s; at 200 px/s it is 0.03 s.
        var cuts = _vm.CutsNear(t, zone: 6.0 / Math.Max(1e-6, Strip.PixelsPerSecond));
        // The first cut in reach is used only as a found/not-found flag and for the single-cut
        // case. When several cuts are near, each one gets its own submenu below.
        int cut = cuts.Count > 0 ? cuts[0] : -1;
        if (_vm.IsMarkedAt(t))
        {
        // A still marked part: the keep action, right up top.
        var keep = new MenuItem
        {
            Header = _vm.Marking == MarkKind.Pauses
                ? "Keep this pause (do not cut it)" : "Keep this still part at its speed",
            Icon = new System.Windows.Controls.Image
            {
                Source = TryFindResource("Icon.MarkKeep") as ImageSource, Width = 16, Height = 16
            },
        };
        AutomationProperties.SetName(keep, "Keep this marked part");
        keep.Click += (_, _) => _vm.KeepMarkAt(t);
        menu.Items.Add(keep);
        // A separator before the cut items when a cut is here too.
        if (cut >= 0)
        {
            menu.Items.Add(new Separator());
        }
        }
        if (cut < 0)
        {
            // The disabled hint appears only when nothing else was added. A marked part without a
            // cut shows just its keep item.
            if (menu.Items.Count == 0)
            {
                menu.Items.Add(new MenuItem
                {
                    Header = "Right-click a cut (a striped part or a hold) to pick its transition",
                    IsEnabled = false,
                });
            }
            return;     // no cut here
        }
        if (cuts.Count == 1)
        {
            // One cut: its items directly in the menu.
            AddCutItems(menu, cut);
            return;
        }
        // Several cuts in reach: one submenu per cut, its header naming the cut.
        foreach (int i in cuts)
        {
            var sub = new MenuItem
            {
                Header = _vm.CutName(i),
                Icon = new System.Windows.Controls.Image
                {
                    Source = TryFindResource("Icon.Transition") as ImageSource, Width = 16, Height = 16
                },
            };
            AutomationProperties.SetName(sub, _vm.CutName(i));
            AddCutItems(sub, i);
            menu.Items.Add(sub);
        }
    }

    private void AddCutItems(ItemsControl menu, int cut)
    {
        // A disabled title, then one checkable item per choice with the current one checked.
        var current = _vm.CutChoiceAt(cut);
        menu.Items.Add(new MenuItem { Header = "Transition at this cut", IsEnabled = false, FontWeight = FontWeights.SemiBold });
        foreach (var (name, icon, kind) in VideoEditorViewModel.CutChoices)
        {
            var item = new MenuItem
            {
                Header = name,
                IsCheckable = true,
                IsChecked = current == kind,
                Icon = new System.Windows.Controls.Image
                {
                    Source = TryFindResource(icon) as ImageSource, Width = 16, Height = 16
                },
            };
            // The screen reader name says which setting the item changes.
            AutomationProperties.SetName(item, $"Cut transition {name}");
            item.Click += (_, _) => _vm.SetCutChoice(cut, kind);
            menu.Items.Add(item);
        }
        // The fade length at this cut as a submenu; no length means the At cuts default.
        double? current2 = _vm.CutLengthAt(cut);
        var length = new MenuItem
        {
            Header = "Length at this cut",
            Icon = new System.Windows.Controls.Image
            {
                Source = TryFindResource("Icon.Timer") as ImageSource, Width = 16, Height = 16
            },
        };
        AutomationProperties.SetName(length, "Length at this cut");
        foreach (double? seconds in VideoEditorViewModel.CutLengths)
        {
            string text = seconds is double s
                ? $"{s:0.##} s"
                : $"Same as At cuts ({_vm.Spec.CutFade:0.##} s)";
            var item = new MenuItem
            {
                Header = text,
                IsCheckable = true,
                IsChecked = current2 is double v ? seconds is double t && Math.Abs(v - t) < 1e-9 : seconds is null,
                Icon = new System.Windows.Controls.Image
                {
                    Source = TryFindResource("Icon.Timer") as ImageSource, Width = 16, Height = 16
                },
            };
            AutomationProperties.SetName(item, $"Cut length {text}");
            // Each handler captures this loop's own seconds and cut, so every item sets its own
            // value.
            item.Click += (_, _) => _vm.SetCutLength(cut, seconds);
            length.Items.Add(item);
        }
        menu.Items.Add(new Separator());
        menu.Items.Add(length);
    }

    private void DrawBlurs()
    {
        // Each blurred spot shows a copy of the picture with a blur clipped to it, drawn over
        // what is behind. Later boxes paint on top.
        BlurLayer.Children.Clear();
        var ox = _vm.Preview.OffsetX;
        var oy = _vm.Preview.OffsetY;
        // Boxes are added in list order, so later boxes cover earlier ones where they overlap.
        foreach (var box in _vm.Preview.BlurBoxes)
        {
            // Boxes smaller than one pixel in either direction are skipped. They would give a
            // zero-size brush viewbox.
            if (box.Width < 1 || box.Height < 1)
            {
                continue;
            }
            var backdrop = new VisualBrush(PictureGrid)  // a live copy of the picture
            {
                ViewboxUnits = BrushMappingMode.Absolute,
                Viewbox = new Rect(box.X - ox, box.Y - oy, box.Width, box.Height),
                Stretch = Stretch.Fill,
            };
            FrameworkElement spot;
            if (box.Pixelate)
            {
                const double mosaicTarget = 0.02;   // mosaic fraction of the frame height
                const int mosaicFloor = 4;          // smallest block size
                // The block size is 2% of the frame height, but never below 4 px. For a 1080 px
                // frame that is 21.6 px, so a 216×108 box becomes a 10×5 mosaic.
                var block = Math.Max(mosaicFloor, _vm.Preview.FrameHeight * mosaicTarget);
                var mosaic = new System.Windows.Shapes.Rectangle
                {
                    Width = Math.Max(1, Math.Round(box.Width / block)),
                    Height = Math.Max(1, Math.Round(box.Height / block)),
                    Fill = backdrop,
                    // Rasterized once at low resolution, then scaled up as one surface.
                    CacheMode = new BitmapCache { RenderAtScale = 1, SnapsToDevicePixels = true },
                };
                spot = new Viewbox
                {
                    Child = mosaic,
                    Stretch = Stretch.Fill,
                    Width = box.Width,
                    Height = box.Height,
                };
                // The upscale magnifies the pixel blocks; point sampling keeps them hard-edged.
                RenderOptions.SetBitmapScalingMode(spot, BitmapScalingMode.NearestNeighbor);
            }
            else
            {
                // Sized from VideoBlur.Radius; the canvas is cut to the spot below, so the larger
                // rectangle costs nothing.
                var blur = VideoBlur.Radius((int)box.Width, (int)box.Height) * 2.5;
                backdrop.Viewbox = new Rect(box.X - ox - blur, box.Y - oy - blur,
                    box.Width + 2 * blur, box.Height + 2 * blur);
                var glass = new System.Windows.Shapes.Rectangle
                {
                    Width = box.Width + 2 * blur,
                    Height = box.Height + 2 * blur,
                    Fill = backdrop,
                    Effect = new System.Windows.Media.Effects.BlurEffect
                    {
                        Radius = blur,
                        KernelType = System.Windows.Media.Effects.KernelType.Box,
                    },
                };
                // The glass is offset by minus the blur distance, so its centre lines up with the
                // spot. The spot's ClipToBounds trims the extra margin.
                Canvas.SetLeft(glass, -blur);
                Canvas.SetTop(glass, -blur);
                spot = new Canvas
                {
                    Width = box.Width,
                    Height = box.Height,
                    ClipToBounds = true,
                    Background = MediaBrushes.Gray,
                    Children = { glass },
                };
            }
            Canvas.SetLeft(spot, box.X);
            Canvas.SetTop(spot, box.Y);
            BlurLayer.Children.Add(spot);
        }
    }

    private void OnFitZoom(object sender, RoutedEventArgs e)
    {
        _vm.FitZoom(StripScroll.ActualWidth);
    }

    private void OnMouseReleased(object sender, MouseButtonEventArgs e)
    {
        // Releasing the mouse ends the current drag gesture.
        _vm.EndGesture();
    }

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (Keyboard.FocusedElement is System.Windows.Controls.TextBox)
        {
            return;     // typing in a text field
        }

        // Control is read from the modifier flags, so Ctrl+Shift+K still counts as Ctrl+K.
        // Ctrl+Shift+P and Ctrl+Shift+V are the only pairs that also require Shift.
        ICommand? command = (e.Key, (Keyboard.Modifiers & ModifierKeys.Control) != 0) switch
        {
            (Key.Space, false) => _vm.PlayPauseCommand,
            (Key.Delete, false) => _vm.DeleteSelectionCommand,
            (Key.Back, false) => _vm.DeleteSelectionCommand,
            (Key.S, false) => _vm.SplitCommand,
            (Key.I, false) => _vm.MarkInCommand,
            (Key.O, false) => _vm.MarkOutCommand,
            (Key.K, true) => _vm.KeepSelectionCommand,
            (Key.A, true) => _vm.SelectAllCommand,
            (Key.H, true) => _vm.FreezeFrameCommand,
            (Key.L, true) => _vm.SilenceSelectionCommand,
            (Key.U, true) => _vm.SetSelectionVolumeCommand,
            (Key.J, true) => _vm.SetSelectionSpeedCommand,
            (Key.P, true) when (Keyboard.Modifiers & ModifierKeys.Shift) != 0 => _vm.InsertPictureCommand,
            (Key.V, true) when (Keyboard.Modifiers & ModifierKeys.Shift) != 0 => _vm.InsertClipCommand,
            (Key.Z, true) => _vm.UndoCommand,
            (Key.Y, true) => _vm.RedoCommand,
            _ => null,
        };
        if (command is null)
        {
            return;
        }
        if (command.CanExecute(null))
        {
            command.Execute(null);
        }
        // The key is marked handled even when the command cannot run. This keeps a disabled
        // shortcut such as Space from falling through to a focused button or slider.
        e.Handled = true;
    }
}
