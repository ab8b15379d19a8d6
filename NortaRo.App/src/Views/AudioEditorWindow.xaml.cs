using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using NortaRo.App.Services;
using NortaRo.App.Services.Media;
using NortaRo.App.ViewModels.Media;
using NortaRo.Core;
using NortaRo.Core.Model;
using NortaRo.Wpf.Controls;

namespace NortaRo.App.Views
{
    // Audio editor: a waveform edit strip above the effects, playback, and the
    // editing shortcuts.
    public partial class AudioEditorWindow : Window
    {
        private readonly AudioEditorViewModel _vm;

        private AudioEditorWindow(ProjectDocument doc, AudioObject media, IDialogService dialogs,
            MediaServices services, bool everyUse = false)
        {
            InitializeComponent();
            _vm = new AudioEditorViewModel(doc, media, services, new WpfMediaPlayback(Player), dialogs)
            {
                Recorder = () => RecordNarrationWindow.Show(this)
            };
            _vm.EveryUse = everyUse;
            DataContext = _vm;
            Title = "Audio Editor - " + EditorTitle(doc, media, everyUse);

            Strip.SeekRequested += (_, t) => _vm.Seek(t);
            Strip.MarkerSelected += (_, m) => _vm.Playback.SelectedMarker = m;
            Strip.MarkerMoved += (_, e) => _vm.Playback.MoveMarker(e.Marker, e.Time);
            // A null argument leaves both ends null.
            Strip.SelectionDragged += (_, e) => _vm.SetSelection(e?.Start, e?.End);
            Strip.FadeEdited += (_, e) => _vm.SetFade(e.Edge == FadeEdge.In, e.Seconds);
            _vm.CloseRequested += (_, _) => Close();
            // Any property change re-checks, so the expander opens but is never closed here.
            _vm.PropertyChanged += (_, _) =>
            {
                // Effects in use under "More effects" keep the expander open.
                if (_vm.HasMoreEffectsInUse) MoreEffects.IsExpanded = true;
            };

            // Loads the narration once the window appears, then fits it to the strip.
            Loaded += async (_, _) =>
            {
                await _vm.InitializeAsync();
                // Fitting waits until the narration is loaded and uses the scroller's width, which
                // is only measured once the window is shown.
                _vm.FitZoom(StripScroll.ActualWidth);
            };

            // The effects panel can never outgrow the window - so resizing, or a taller
            // toolbar, scrolls inside whatever is left instead of pushing Apply
            // off-screen.
            EditorGrid.SizeChanged += (_, _) => LimitEffects();
            // The toolbar is a WrapPanel, so a narrow window wraps its buttons onto more rows and
            // leaves less height for the effects.
            Toolbar.SizeChanged += (_, _) => LimitEffects();

            // The view model is created by this window, so the window disposes it on close.
            Closed += (_, _) => _vm.Dispose();
        }

        /// <summary>Opens an editor for a narration.</summary>
        public static Window Show(Window owner, ProjectDocument doc, AudioObject media,
            IDialogService dialogs, MediaServices services = null, bool everyUse = false)
        {
            // Without services passed in, the shared MediaServices.Current is used.
            var w = new AudioEditorWindow(doc, media, dialogs, services ?? MediaServices.Current, everyUse)
            { Owner = owner };
            w.Show();
            return w;
        }

        /// <summary>The window title: the narration's own name - or, for every
        /// use, the original name of the shared recording, marked as applying
        /// to every use.</summary>
        internal static string EditorTitle(ProjectDocument doc, MediaObject media, bool everyUse)
        {
            if (!everyUse) return media.Name;
            string asset = media.AssetId;
            // Falls back to the narration's own name when it has no asset id, or the asset or its
            // original name isn't found.
            return ((asset != null ? doc.Project.FindAsset(asset)?.OriginalName : null)
                ?? media.Name) + " (changes apply to every use)";
        }

        // ----------------------------------------------------------------- Mouse
        // The menu is rebuilt on each opening: over a marked pause it offers to
        // keep that pause rather than cut it.
        private void OnStripContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var menu = Strip.ContextMenu;
            // Items from the previous opening are removed before the menu is rebuilt.
            menu.Items.Clear();
            // A negative CursorLeft means the menu was opened without a mouse position, so the
            // playhead is used instead. Otherwise pixels become seconds; the 1e-6 floor keeps a
            // zero scale from dividing by zero. Example: 300 px at 100 px/s is 3 s.
            double at = e.CursorLeft >= 0 ? e.CursorLeft / Math.Max(1e-6, Strip.PixelsPerSecond) : _vm.Position;
            if (_vm.IsMarkedAt(at))
            {
                menu.Items.Add(Item("Keep this pause (do not cut it)", "Icon.MarkKeep", "Keep this marked pause",
                    () => _vm.KeepMarkAt(at)));
                menu.Items.Add(new Separator());
            }
            menu.Items.Add(Item("Show pauses", "Icon.ShowMarks", "Show pauses",
                () => _vm.ShowPausesCommand.ExecuteAsync(null), _vm.ShowPausesCommand.CanExecute(null)));
            if (_vm.ShowingPauses)
            {
                menu.Items.Add(Item("Shorten the marked pauses", "Icon.ShortenPauses", "Shorten the marked pauses",
                    () => _vm.ShortenPausesCommand.ExecuteAsync(null), _vm.ShortenPausesCommand.CanExecute(null)));
                menu.Items.Add(Item("Hide the marks", "Icon.HideMarks", "Hide the marks",
                    () => _vm.HideMarksCommand.Execute(null), true));
            }
        }

        private MenuItem Item(string header, string icon, string name, Action click, bool enabled = true)
        {
            var item = new MenuItem { Header = header, IsEnabled = enabled };
            // A missing icon resource leaves the image empty rather than failing.
            item.Icon = new Image { Source = TryFindResource(icon) as System.Windows.Media.ImageSource, Width = 16, Height = 16 };
            // The accessible name is set separately from the header text.
            AutomationProperties.SetName(item, name);
            item.Click += (_, _) => click();
            return item;
        }

        // Fits the narration across the strip.
        private void OnFitZoom(object sender, RoutedEventArgs e) => _vm.FitZoom(StripScroll.ActualWidth);

        // Release forwarded by the window so a gesture that released outside the
        // strip still ends.
        private void OnMouseReleased(object sender, MouseButtonEventArgs e) => _vm.EndGesture();

        // ------------------------------------------------------------- Keyboard
        // Editing shortcuts. Preview rather than the default phase so the
        // handler runs before the focused control grabs Space.
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Typed letters belong to the text box.
            if (Keyboard.FocusedElement is TextBox) return;
            // Only Control is tested, so Shift or Alt held together with a key still counts as the
            // plain or Ctrl shortcut.
            bool ctrl = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
            ICommand command = e.Key switch
            {
                Key.Space when !ctrl => _vm.PlayPauseCommand,                 // Space
                Key.Back or Key.Delete when !ctrl => _vm.DeleteSelectionCommand, // Backspace, Delete
                Key.S when !ctrl => _vm.SplitCommand,                        // S
                Key.I when !ctrl => _vm.MarkInCommand,                       // I
                Key.O when !ctrl => _vm.MarkOutCommand,                      // O
                Key.I when ctrl => _vm.InsertSilenceCommand,                 // Ctrl+I
                Key.L when ctrl => _vm.SilenceSelectionCommand,              // Ctrl+L
                Key.U when ctrl => _vm.SetSelectionVolumeCommand,            // Ctrl+U - Change Volume
                Key.J when ctrl => _vm.SetSelectionSpeedCommand,             // Ctrl+J - Change Speed
                Key.C when ctrl => _vm.CopySelectionCommand,                 // Ctrl+C
                Key.X when ctrl => _vm.CutSelectionCommand,                  // Ctrl+X
                Key.V when ctrl => _vm.PasteCommand,                          // Ctrl+V
                Key.M when ctrl => _vm.InsertAudioCommand,                   // Ctrl+M
                Key.R when ctrl => _vm.RecordCommand,                        // Ctrl+R
                Key.A when ctrl => _vm.SelectAllCommand,                     // Ctrl+A
                Key.Z when ctrl => _vm.UndoCommand,                           // Ctrl+Z
                Key.Y when ctrl => _vm.RedoCommand,                           // Ctrl+Y
                _ => null
            };
            // Keys without a shortcut fall through untouched to the focused control.
            if (command == null) return;
            // A shortcut whose command can't run now is still marked handled, so the key never
            // reaches the focused control.
            if (command.CanExecute(null)) command.Execute(null);
            e.Handled = true;
        }

        // --------------------------------------------------------------- Layout

        /// <summary>Keeps the effects panel from outgrowing what's below it.</summary>
        private void LimitEffects()
        {
            // Sums everything else that stacks above and below the effects row: 150 and 2 are the
            // strip row's MinHeight and bottom margin from the XAML, so changing either there must
            // change them here.
            double others = Toolbar.ActualHeight + Toolbar.Margin.Bottom +
                150 + 2 +
                Readout.ActualHeight + Readout.Margin.Top + Readout.Margin.Bottom +
                ApplyRow.ActualHeight + ApplyRow.Margin.Top;
            // Height left for the effects panel once everything else in the grid is subtracted,
            // but never under 80 so the effects stay usable in a short window. Example: grid 600,
            // others 420 gives 180; grid 450 gives 30, raised to 80.
            EffectsScroll.MaxHeight = Math.Max(80, EditorGrid.ActualHeight - others);
        }
    }
}
