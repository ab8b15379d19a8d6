using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Fluent;
using NortaRo.App.Services;
using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.Properties;
using NortaRo.Core.Model;
using NortaRo.Wpf.Editing;

namespace NortaRo.App;

/// <summary>
/// Application shell. The ribbon, menus and side panel are bound to the
/// MainViewModel; the central slide canvas follows the current document's
/// model, with the WPF pointer loops layered on top.
/// </summary>
public partial class MainWindow : RibbonWindow
{
    /// <summary>
    /// Set once in the constructor and disposed in OnClosed; every handler below reads it, so none
    /// of them may run before the assignment or after the window has closed.
    /// </summary>
    private readonly NortaRo.App.ViewModels.MainViewModel _vm;
    private ShortcutService? _shortcuts;
    private NortaRo.App.Views.RibbonDisplayOptions? _ribbonDisplay;
    private readonly NortaRo.App.Docking.MainWorkspace _workspace;
    /// <summary>
    /// Set only after ConfirmCloseAsync returns true, so the Close repeated from OnClosing goes
    /// through instead of asking again.
    /// </summary>
    private bool _closeConfirmed;
    /// <summary>
    /// The document whose ModelChanged this window is subscribed to. It is kept apart from
    /// _vm.Document so the old document can still be unhooked after the view model has moved on.
    /// </summary>
    private NortaRo.App.ViewModels.DocumentViewModel? _canvasDocument;

    /// <summary>
    /// Share given to the properties panel when it is revealed.
    /// </summary>
    public const double PropertiesRevealShare = 0.5;

    /// <summary>
    /// Set while a fit pass for the status message is queued, so several size
    /// changes in one layout pass fit the message only once.
    /// </summary>
    private bool _fitStatusQueued;

    /// <summary>The slide canvas's normal right-click menu.</summary>
    private System.Windows.Controls.ContextMenu? _objectMenu;

    public MainWindow(NortaRo.App.ViewModels.MainViewModel viewModel)
    {
        InitializeComponent();
        StartupProgress.Mark("window:xaml");

        // Created before the rest of the wiring, because the panel toggles and workspace hooks
        // below all go through it.
        _workspace = NortaRo.App.Docking.MainWorkspace.Create(
            this, viewModel.Settings, new[] { WorkspaceGrid, RightStackGrid });

        // The Animations tab is not in this list, so ShareNames is never called for it here.
        foreach (RibbonTabItem tab in new RibbonTabItem[]
        {
            InsertRibbonTab, SlidesRibbonTab, ViewRibbonTab, ResponsiveRibbonTab, HelpRibbonTab
        })
        {
            NortaRo.App.Tabs.LazyRibbonTabs.ShareNames(this, tab);
        }

        // The View tab builds its content lazily; its panels menu and notes
        // toggle are wired once it has been built.
        NortaRo.App.Tabs.LazyRibbonTabs.WhenBuilt(ViewRibbonTab, () =>
        {
            _workspace.BuildPanelsMenu(ViewRibbonTab.PanelsMenu);
            _workspace.BindPanelToggle(ViewRibbonTab.ShowNotesCheck, "notes");
        });

        _workspace.BindPanelToggle(StatusNotesToggle, "notes");

        // The ViewTab callback above runs only once the tab is built, later on. Handlers that read
        // _vm do so only after this line has set it.
        _vm = viewModel;
        DataContext = viewModel;
        IssuesTab.DataContext = viewModel;

        // The pointer text is formatted with no decimals. A slide point of (120.6, 45.2) shows as
        // "X 121  Y 45".
        Canvas.DuplicateInPlace = objs => viewModel.DuplicateInPlace(objs);
        // The status bar shows the pointer's slide coordinates, or nothing
        // while the pointer is off the slide.
        Canvas.PointerPositionChanged += (_, p) =>
            viewModel.PointerText = p is { } s ? $"X {s.X:0}  Y {s.Y:0}" : string.Empty;

        // Must run before any document switch. It hooks the current document now and follows later
        // ones through PropertyChanged.
        WatchCanvasDocument(viewModel);
        viewModel.ViewRequested += OnViewRequested;
        viewModel.PickSlidesFromProject = p => NortaRo.App.Views.InsertFromProjectWindow.Pick(this, p);
        viewModel.PickPhotoAlbum = () => NortaRo.App.Views.PhotoAlbumWindow.Pick(this);
        viewModel.PickSimulation = () => NortaRo.App.Views.SimulationRecorderWindow.Pick(this);
        viewModel.PickClickBoxOptions = (o, p, e) => NortaRo.App.Views.ClickBoxOptionsWindow.Pick(this, o, p, e);
        viewModel.RunRehearsal = vm => NortaRo.App.Views.RehearseTimingsWindow.Run(this, vm);
        viewModel.PickHeaderFooter = c => NortaRo.App.Views.HeaderFooterWindow.Pick(this, c);
        viewModel.PickVariableReference = c => NortaRo.App.Views.VariableReferenceWindow
            .Pick(this, c, viewModel.Document?.Project.Language);
        viewModel.PickFocusOrder = (row, where) => NortaRo.App.Views.FocusOrderWindow.Pick(this, row, where);
        viewModel.ShowDiagnosticsWindow = () =>
        {
            string? file = viewModel.Document?.Document.FilePath;
            int slideCount = viewModel.Document?.Project.AllSlides().Count() ?? 0;
            var window = new NortaRo.App.Views.DiagnosticsWindow(
                DiagnosticsInfo.Collect(file, slideCount))
            { Owner = this };
            window.ShowDialog();
        };
        viewModel.ShowTextWindow = (title, text) =>
        {
            var window = new NortaRo.App.Views.TextViewerWindow(title, text) { Owner = this };
            window.ShowDialog();
        };
        viewModel.ShowAboutWindow = text =>
        {
            var window = new NortaRo.App.Views.AboutWindow(text) { Owner = this };
            window.ShowDialog();
        };

        // Both the status bar and its right-hand panel can change width, and either one changes
        // the room left for the message.
        MainStatusBar.SizeChanged += (_, _) => QueueFitStatusMessage();
        StatusRightPanel.SizeChanged += (_, _) => QueueFitStatusMessage();
        viewModel.PropertyChanged += (_, e) =>
        {
            // Every view model property change queues a fit. The queue flag in
            // QueueFitStatusMessage folds a burst of changes into one pass.
            QueueFitStatusMessage();
            if (e.PropertyName is nameof(MainViewModel.IsFormatPainterActive)
                or nameof(MainViewModel.IsAnimationPainterActive))
            {
                UpdatePainterCursor();
            }

            // Close the backstage once another document has taken over.
            if (e.PropertyName == nameof(MainViewModel.Document)
                && Ribbon.Menu is Backstage opened && opened.IsOpen)
            {
                opened.IsOpen = false;
            }
        };
        // True only for Yes. Closing the box any other way counts as No.
        viewModel.ConfirmMissingFonts = message => MessageBox.Show(this,
                message + "\n\nOpen Replace Fonts now?", "Missing Fonts",
                MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
        viewModel.EditOutline = (text, preview) => NortaRo.App.Views.OutlineWindow.Edit(this, text, preview);
        viewModel.ThemeEditorRequested += () =>
        {
            // Nothing happens in master view or when there is no document, and also when the slide
            // resolves to no theme.
            if (_vm.Document is not { IsMasterView: false } doc)
            {
                return;
            }
            var theme = NortaRo.Core.Theming.ProjectThemes.ThemeFor(doc.Project, doc.CurrentSlide);
            if (theme is null)
            {
                return;
            }
            var editor = new NortaRo.App.Views.ThemeEditorWindow(doc, theme, new DialogService()) { Owner = this };
            editor.ShowDialog();
        };
        viewModel.FileMenuCloseRequested += (_, _) =>
        {
            // The backstage hosts Save As (a dialog that opens over the window), so
            // it must close *after* that dialog. The view model raises this once
            // the pipeline has completed, whichever surface started it.
            if (Ribbon.Menu is Backstage menu)
            {
                menu.IsOpen = false;
            }
        };

        viewModel.TextTarget = Canvas;
        NortaRo.App.Views.EmbedEditorHost.Register();
        MainViewModel.ShowHyperlinkDialog = NortaRo.App.Views.HyperlinkWindow.Show;
        NortaRo.App.ViewModels.Properties.PropertiesViewModel.PickMarkerIcon = NortaRo.App.Views.MarkerIconPicker.Pick;

        viewModel.TableTarget = Canvas;
        NortaRo.App.Services.RichTextEditing.TableRange = t => ReferenceEquals(Canvas.Table, t) ? Canvas.CellSelection : null;
        viewModel.AnimationTarget = Canvas;
        // Animation badges show only while the Animations tab is selected.
        Ribbon.SelectedTabChanged += (_, _) =>
            Canvas.ShowAnimationBadges = Ribbon.SelectedTabItem is NortaRo.App.Tabs.AnimationsTab;
        viewModel.HotspotCanvas = Canvas;
        viewModel.FreeformCanvas = Canvas;
        viewModel.ShapeDrawCanvas = Canvas;
        InstallTextEditorMenu();
        NortaRo.App.Views.TableRibbon.Install(Ribbon, SelectionTools);
        NortaRo.App.Views.StructureRibbon.Install(Ribbon);
        NortaRo.App.Views.Content.ContentRibbon.Install(Ribbon, this, viewModel);
        InstallStructure();
        NortaRo.App.Views.ProductivityRibbon.Install(Ribbon);
        NortaRo.App.Views.CommandSearchBox.Install(Ribbon, this);
        NortaRo.App.Views.TranslationPanel.Install(BottomTabs, viewModel);
        if (viewModel.Translation is { } translation)
        {
            // Adding a language is the view's cue (it creates the localised twins);
            // the panel listens, so the two stay decoupled.
            translation.LanguageAdded += (_, _) => ShowTab("translation");
        }
        NortaRo.App.Views.AccessibilityPanel.Install(BottomTabs, viewModel);
        viewModel.AccessibilityRequested += (_, _) => ShowTab("accessibility");
        NortaRo.App.Views.Review.CommentsPanel.Install(BottomTabs, viewModel);
        viewModel.CommentsRequested += (_, _) => ShowTab("comments");
        InstallWorkspaceHooks(viewModel);
        viewModel.LinkedObjectsRequested += (_, _) =>
            NortaRo.App.Views.LinkedObjectsWindow.Show(this, _vm);
        viewModel.FindRequested += (_, replace) =>
            NortaRo.App.Views.FindReplaceWindow.ShowFor(this, _vm, replace,
                Canvas.SelectedText);
        // Ctrl+F and Ctrl+H are bound on the window, so they work whichever child holds keyboard
        // focus.
        InputBindings.Add(new KeyBinding(viewModel.ShowFindCommand, Key.F, ModifierKeys.Control));
        InputBindings.Add(new KeyBinding(viewModel.ShowReplaceCommand, Key.H, ModifierKeys.Control));
        NortaRo.App.Views.RibbonSectionTabs.Install(
            Ribbon, SelectionTools, viewModel);
        NortaRo.App.Views.ContextualTabBinder.Install(Ribbon, viewModel);
        NortaRo.App.Views.ContextualGroupHeaderFit.Install(Ribbon);
        // Runs after every installer above has added its tabs, so the contextual order it sets
        // covers all of them.
        NortaRo.App.Views.RibbonContextualOrder.Normalize(Ribbon);
        StartupProgress.Mark("window:ribbon");

        // These need the loaded window and its visual tree.
        Loaded += (_, _) =>
        {
            NortaRo.App.Views.RibbonPolish.Install(Ribbon, this, viewModel);
        };

        // The returned service is kept so OnClosed can release it.
        Loaded += (_, _) => _shortcuts = ShortcutService.Attach(this, viewModel.Settings, true);

        Loaded += (_, _) => NortaRo.App.Services.RibbonCustomizer.Install(Ribbon, viewModel.Settings);

        // InstallRibbonDisplay ignores repeat calls, so a second Loaded event does not install a
        // second display handler.
        Loaded += (_, _) => InstallRibbonDisplay(viewModel.Settings);

        // Contextual tab headers stay in the title bar.
        ShowContextualHeaders();

        // When the editor comes into view, reselect the first visible main tab.
        EditorHost.IsVisibleChanged += (_, e) =>
        {
            if (e.NewValue is true)
            {
                // Deferred to Loaded priority, so the tabs' Visibility has settled before the
                // first visible tab is picked.
                Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Loaded, () =>
                    {
                        // Only main tabs count. Contextual tabs, which have a Group, are never
                        // picked here.
                        var first = Ribbon.Tabs.FirstOrDefault(t => t.Visibility == Visibility.Visible && t.Group is null);
                        // Clearing the selection first makes the next assignment register as a
                        // change even when the same tab was selected before.
                        Ribbon.SelectedTabItem = null;
                        if (first is not null)
                        {
                            Ribbon.SelectedTabItem = first;
                        }
                    });
            }
        };

    }

    /// <summary>
    /// Point the slide canvas at the document it should draw, and leave the old
    /// one's notifications behind, so a notification still arriving from the
    /// previous document cannot repaint over the one now in place.
    /// </summary>
    private void WatchCanvasDocument(MainViewModel vm)
    {
        // Unhooks the old document before hooking the new one. Without that, each switch would
        // leave a live handler behind and keep the old document reachable.
        void Retarget()
        {
            if (_canvasDocument is not null)
            {
                _canvasDocument.ModelChanged -= OnCanvasDocumentChanged;
            }
            _canvasDocument = vm.Document;
            if (_canvasDocument is not null)
            {
                _canvasDocument.ModelChanged += OnCanvasDocumentChanged;
            }
        }

        Retarget();
        vm.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName != nameof(MainViewModel.Document))
            {
                return;
            }
            Retarget();
            // Lets the previous document finish collecting once its editors
            // have released it; a no-op while work is still queued.
            WpfBindingCaches.ReleaseInactiveViewsWhenIdle();
        };
    }

    private void OnCanvasDocumentChanged(object? sender, EventArgs e)
    {
        // ChangedSlides is passed as null when the sender is not a DocumentViewModel.
        Canvas.NoteModelChanged((sender as DocumentViewModel)?.ChangedSlides);
    }

    /// <summary>
    /// Keeps the workspace layout in step with the view model's modes and the
    /// current document.
    /// </summary>
    private void InstallWorkspaceHooks(NortaRo.App.ViewModels.MainViewModel vm)
    {
        void ApplyWorkspaceMode()
        {
            // The layout controller stays inactive until the window has loaded and while the start
            // screen is showing.
            _workspace.Controller.IsActive = IsLoaded && !vm.IsStartScreenVisible;

            // Master view works through the slides panel.
            if (vm.IsMasterView)
            {
                _workspace.Controller.Reveal("slides");
            }

            // A panel that was never on screen has to be docked, not shown, or it
            // would rejoin the window at its floating defaults.
            if (vm.IsSidePaneOpen && !_workspace.Layout.IsSlotOccupied("right"))
            {
                _workspace.Layout.Dock("properties");
            }

            // The comparison with == true treats a missing document the same as a non-responsive
            // slide.
            _workspace.Layout.SetSlideMode(vm.Document?.IsResponsiveSlide == true);
            // Focused layout needs all four conditions: story view, no start screen, not master
            // view, and no side pane open.
            _workspace.Layout.SetFocused(
                vm.Document?.IsStoryView == true
                && !vm.IsStartScreenVisible
                && !vm.IsMasterView
                && !vm.IsSidePaneOpen);
        }

        // A second document replaces this one; unhooking is what keeps the old
        // one collectable.
        DocumentViewModel? watched = null;
        void Watch()
        {
            if (watched is not null)
            {
                watched.PropertyChanged -= OnDocumentPropertyChanged;
            }
            watched = vm.Document;
            if (watched is not null)
            {
                watched.PropertyChanged += OnDocumentPropertyChanged;
            }
            ApplyWorkspaceMode();
        }
        void OnDocumentPropertyChanged(object? s, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName is nameof(DocumentViewModel.IsStoryView) or nameof(DocumentViewModel.IsResponsiveSlide))
            {
                ApplyWorkspaceMode();
            }
        }
        // The first Watch waits for Loaded, because ApplyWorkspaceMode reads IsLoaded and would
        // otherwise deactivate the controller.
        Loaded += (_, _) => Watch();
        vm.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName is nameof(vm.IsStartScreenVisible) or nameof(vm.IsMasterView)
                or nameof(vm.IsSidePaneOpen))
            {
                ApplyWorkspaceMode();
            }
            else if (e.PropertyName == nameof(vm.Document))
            {
                Watch();
            }
        };
    }

    /// <summary>
    /// Shows the properties panel (docking it if it was removed) and focuses
    /// its search box.
    /// </summary>
    public void RevealPropertiesPanel()
    {
        if (_vm.IsSidePaneOpen)
        {
            // Clearing SidePane closes the side pane so the properties panel can take its place.
            _vm.SidePane = string.Empty;
        }
        var layout = _workspace.Layout;
        _workspace.Controller.Reveal("properties");
        // Makes sure the panel gets at least PropertiesRevealShare (half) of its space when it is
        // revealed.
        layout.EnsureShare("properties", PropertiesRevealShare);
        // Focus after the panel has been arranged; otherwise the search box is
        // still collapsed when the focus is applied.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, () =>
        {
            // A floating panel lives in its own window, so the search happens in that window's
            // content rather than in PropertiesHost.
            var visual = layout.ModeOf("properties")
                == NortaRo.App.Docking.PanelMode.Floating
                ? _workspace.Controller.WindowOf("properties")
                    ?.HostedContent as FrameworkElement
                : PropertiesHost;
            if (visual is null)
            {
                return;
            }
            visual.BringIntoView();
            var panel = FindDescendant<NortaRo.App.Views.PropertiesPanel>(visual);
            if (panel?.FindName("SearchBox") is System.Windows.Controls.TextBox box)
            {
                box.Focus();
            }
        });
    }

    /// <summary>
    /// Walks the visual tree depth first and returns the first match, or null. Content is checked
    /// before the visual children, so a ContentControl's content is still found when it has no
    /// generated visual children yet.
    /// </summary>
    private static T? FindDescendant<T>(System.Windows.DependencyObject root) where T : System.Windows.DependencyObject
    {
        if (root is T hit)
        {
            return hit;
        }
        if (root is System.Windows.Controls.ContentControl cc && cc.Content is System.Windows.DependencyObject c)
        {
            var r = FindDescendant<T>(c);
            if (r is not null)
            {
                return r;
            }
        }
        for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(root); i++)
        {
            var r = FindDescendant<T>(System.Windows.Media.VisualTreeHelper.GetChild(root, i));
            if (r is not null)
            {
                return r;
            }
        }
        return null;
    }

    /// <summary>
    /// Shows one of the bottom tabs, docking its panel first if it was
    /// removed, and selects the tab.
    /// </summary>
    private void ShowTab(string panelId)
    {
        _workspace.Controller.Reveal(panelId);
        if (BottomTabs.TabOf(panelId) is { } tab)
        {
            BottomTabs.SelectedItem = tab;
        }
    }

    /// <summary>
    /// Toggles the timeline: shows and selects it when it is not open, and
    /// otherwise collapses or hides it. Returns whether it is now shown.
    /// </summary>
    internal bool ToggleTimeline()
    {
        var layout = _workspace.Controller.Layout;
        const string id = "timeline";
        var mode = layout.ModeOf(id);
        // The panel counts as open when it is floating, or when it is docked, not collapsed, and
        // either has no tab or its tab is selected. A docked panel behind another selected tab
        // therefore counts as closed and gets selected.
        bool open = mode switch
        {
            NortaRo.App.Docking.PanelMode.Docked => !layout.IsCollapsed(id)
                && (BottomTabs.TabOf(id) is not { } tab || BottomTabs.SelectedItem == tab),
            NortaRo.App.Docking.PanelMode.Floating => true,
            _ => false
        };
        if (open)
        {
            // A docked panel collapses; a floating one hides.
            if (mode == NortaRo.App.Docking.PanelMode.Docked)
            {
                layout.Collapse(id);
            }
            else
            {
                layout.Hide(id);
            }
            return false;
        }
        ShowTab(id);
        return true;
    }

    /// <summary>Queues one fit pass for once the current layout has settled.</summary>
    private void QueueFitStatusMessage()
    {
        // Only one fit pass is queued at a time. The flag is cleared when the pass runs, so later
        // changes queue a fresh pass.
        if (_fitStatusQueued)
        {
            return;
        }
        _fitStatusQueued = true;
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, () =>
        {
            _fitStatusQueued = false;
            FitStatusMessage();
        });
    }

    /// <summary>
    /// Caps the status message to the width the rest of the status bar leaves it.
    /// </summary>
    internal void FitStatusMessage()
    {
        // Before the first layout the width is 0. Fitting then would cap the message at 0, so the
        // pass is skipped.
        if (MainStatusBar.ActualWidth <= 0)
        {
            return;
        }
        var unbounded = new Size(double.PositiveInfinity, double.PositiveInfinity);
        double others = 0;
        foreach (UIElement child in StatusLeftPanel.Children)
        {
            if (child != StatusMessage && child.Visibility != Visibility.Collapsed)
            {
                child.Measure(unbounded);
                others += child.DesiredSize.Width;
            }
        }
        StatusRightPanel.Measure(unbounded);
        // The 24 is a fixed gap. For example, a bar 800 wide with a right panel of 300, nothing
        // else on the left and margins of 8 and 8 leaves 800 - 300 - 0 - 16 - 24 = 460.
        double room = MainStatusBar.ActualWidth - StatusRightPanel.DesiredSize.Width - others
            - StatusMessage.Margin.Left - StatusMessage.Margin.Right - 24;
        double maxWidth = Math.Max(0, Math.Floor(room));
        // MaxWidth is only written when it changes, which avoids a layout pass that would set it
        // to the same value again.
        if (!maxWidth.Equals(StatusMessage.MaxWidth))
        {
            StatusMessage.MaxWidth = maxWidth;
        }
    }

    /// <summary>Shows the painter cursor over the canvas while a painter is armed.</summary>
    private void UpdatePainterCursor()
    {
        string? icon = _vm.IsFormatPainterActive ? "Icon.FormatPainter"
            : _vm.IsAnimationPainterActive ? "Icon.AnimationPainter" : null;
        Cursor? cursor = icon is null ? null : PainterCursor.For(icon);
        Canvas.Cursor = cursor;
        // ForceCursor keeps the painter cursor in place over child elements. It is turned off
        // together with the cursor.
        Canvas.ForceCursor = cursor is not null;
    }

    protected override void OnClosed(EventArgs e)
    {
        // The base call comes first, and every unsubscribe follows it.
        base.OnClosed(e);
        _vm.ViewRequested -= OnViewRequested;
        _shortcuts?.Release();
        _shortcuts = null;
        if (_canvasDocument is not null)
        {
            _canvasDocument.ModelChanged -= OnCanvasDocumentChanged;
        }
        _canvasDocument = null;
        // The canvas subscriptions are dropped before the view model is disposed, so no model
        // notification can reach the canvas afterwards.
        Canvas.ReleaseModelSubscriptions();
        WpfBindingCaches.ReleaseInactiveViewsWhenIdle();
        _workspace.Dispose();
        _vm.Dispose();
    }

    /// <summary>
    /// Asks before closing over unsaved work; the close is repeated once the
    /// user has confirmed.
    /// </summary>
    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        // Only the live document's IsDirty is checked here. A clean document, or no document at
        // all, closes at once.
        base.OnClosing(e);
        if (!_closeConfirmed && _vm.Document?.Document is { IsDirty: true })
        {
            e.Cancel = true;
            // The close is cancelled now and the question is asked asynchronously. Close is called
            // again only on confirmation, with _closeConfirmed set so the check passes the second
            // time.
            Dispatcher.BeginInvoke(async () =>
            {
                if (await _vm.ConfirmCloseAsync())
                {
                    _closeConfirmed = true;
                    Close();
                }
            });
        }
    }

    /// <summary>
    /// Double-clicking the Format Painter keeps it armed.
    /// </summary>
    private void OnFormatPainterDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (_vm.IsFormatPainterActive)
        {
            // An armed painter is stopped first, so the sticky start below does not toggle it off.
            _vm.StopFormatPainterCommand.Execute(null);
        }
        _vm.FormatPainterCommand.Execute("sticky");
        e.Handled = true;
    }

    /// <summary>
    /// Right-clicking a Shapes item arms it in Lock Drawing Mode: it keeps drawing until Esc.
    /// </summary>
    private void OnShapeItemRightClick(object sender, MouseButtonEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is not ShapeCommandItem item) return;
        HomeShapes.IsDropDownOpen = false;
        _vm.DrawShapeLockedCommand.Execute(item.Key);
        e.Handled = true;
    }

    private void OnIssueDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // When nothing is selected, or the selection is not an IssueRow, null is passed to the
        // command.
        _vm.GoToIssueCommand.Execute(IssuesList.SelectedItem as IssueRow);
    }

    private void OnIssueKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter)
        {
            return;
        }
        _vm.GoToIssueCommand.Execute(IssuesList.SelectedItem as IssueRow);
        e.Handled = true;
    }

    /// <summary>
    /// The session's ribbon-display state, for callers (command search) that
    /// need to move the window between its three modes.
    /// </summary>
    public NortaRo.App.Views.RibbonDisplayOptions? RibbonDisplay => _ribbonDisplay;

    /// <summary>
    /// Keeps the ribbon's title bar from hiding the contextual tab headers.
    /// </summary>
    private void ShowContextualHeaders()
    {
        void Apply() => Ribbon.TitleBar?.SetCurrentValue(RibbonTitleBar.HideContextTabsProperty, false);

        Apply();
        // Reapply whenever the ribbon gets a new title bar.
        var descriptor = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(
            Ribbon.TitleBarProperty, typeof(Ribbon));
        EventHandler handler = (_, _) => Apply();
        // A DependencyPropertyDescriptor value-changed handler is held statically and would keep
        // the window alive. It is removed on Closed for that reason.
        descriptor.AddValueChanged(Ribbon, handler);
        Closed += (_, _) => descriptor.RemoveValueChanged(Ribbon, handler);
    }

    private void InstallRibbonDisplay(NortaRo.App.Services.SettingsService settings)
    {
        if (_ribbonDisplay is not null)
        {
            return;
        }
        _ribbonDisplay = NortaRo.App.Views.RibbonDisplayOptions.Install(
            this,
            Ribbon,
            RibbonRevealBar,
            NortaRo.App.Views.RibbonDisplayOptions.Parse(settings.Current.RibbonDisplay),
            mode =>
            {
                // Full is stored as null, so only a non-default display mode is written to
                // settings.
                settings.Current.RibbonDisplay = mode == NortaRo.App.Views.RibbonDisplayMode.Full
                    ? null
                    : mode.ToString();
                settings.SaveInBackground();
            });
    }
}
