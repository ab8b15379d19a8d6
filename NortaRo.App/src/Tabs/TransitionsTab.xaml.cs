using System.Windows;
using Fluent;
using NortaRo.App.Views;

namespace NortaRo.App.Tabs;

/// <summary>
/// The Transitions ribbon tab: the entrance/exit gallery on the active
/// slide, its effect options and duration, and advance-on-click / auto-advance (Course &gt;
/// Transitions). The gallery is a <see cref="InRibbonGallery"/> of
/// <see cref="EffectGalleryItem"/>.
/// </summary>
public partial class TransitionsTab : RibbonTabItem, ILazyRibbonTab
{
    /// <summary>Fluent compares <see cref="RibbonTabItem.Header"/> ordinally against
    /// <c>Activate(string)</c>; this is the single source of truth for that label.</summary>
    public const string LazyHeader = "Transitions";

    /// <summary>Access key (<c>T</c>) — must match the position in <see cref="MainWindow"/>.</summary>
    public const string LazyKeyTip = "T";

    /// <summary>The shared gallery sync — created when the tab is built
    /// (<see cref="Build"/>) and attached as soon as the view-model arrives.</summary>
    private EffectGallerySync? _sync;

    /// <summary>
    /// The handler is hooked before any build so a DataContext that arrives later still attaches
    /// the sync; while _sync is null (tab not yet built) the event does nothing.
    /// </summary>
    public TransitionsTab()
    {
        // The view-model lands late, so the gallery sync attaches then.
        DataContextChanged += (_, _) => _sync?.Attach();
        if (!LazyRibbonTabs.Defer(this, LazyHeader, LazyKeyTip))
            Build();
    }

    // =====================================================================
    // Lazy panel.

    public bool IsContentLoaded => _contentLoaded;

    public event EventHandler? ContentLoaded;

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        LazyRibbonTabs.OnPropertyChanged(this, e);
    }

    /// <summary>
    /// Unlike the constructor path, the DataContext may already be set by the time the tab is first
    /// opened, so no DataContextChanged will follow and the sync is attached here directly.
    /// </summary>
    public void LoadContent()
    {
        if (_contentLoaded) return;
        Build();
        // Build always assigns _sync just above, so it is non-null at this point.
        _sync!.Attach();
        ContentLoaded?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// InitializeComponent must run first: it creates TransitionGallery, which both the sync and
    /// the drop-down fit are wired to.
    /// </summary>
    private void Build()
    {
        InitializeComponent();
        // The view-model is read lazily through DataContext on each use, so the sync works with
        // whatever MainViewModel is current rather than one captured at build time.
        _sync = new EffectGallerySync(
            TransitionGallery,
            () => DataContext as ViewModels.MainViewModel,
            static vm => vm.TransitionGallery,
            static vm => vm.CurrentTransitionItem,
            static (vm, item) => vm.ApplyTransitionItemCommand.Execute(item),
            nameof(ViewModels.MainViewModel.CurrentTransitionItem));
        GalleryDropDownFit.Install(TransitionGallery, 8);
    }
}
