using System.Windows;
using Fluent;
using System.Windows.Threading;

namespace NortaRo.App.Tabs;

/// <summary>
/// The View ribbon tab (Course authoring): View modes (Editor/Slide Sorter/Gallery/Lightbox —
/// Lightbox needs the viewer), Show (Notes Panel), the proofing language, the Zoom dropdown,
/// and window-panel commands.
/// </summary>
public partial class ViewTab : RibbonTabItem, ILazyRibbonTab
{
    /// <summary>Fluent compares <see cref="RibbonTabItem.Header"/> ordinally against
    /// <c>Activate(string)</c>; this is the single source of truth for that label.</summary>
    public const string LazyHeader = "View";

    /// <summary>Access key (<c>W</c>) — must match the position in <see cref="MainWindow"/>.</summary>
    public const string LazyKeyTip = "W";

    /// <summary>
    /// When Defer reports the tab as deferred, the XAML waits for LoadContent on first open;
    /// otherwise it loads here.
    /// </summary>
    public ViewTab()
    {
        if (!LazyRibbonTabs.Defer(this, LazyHeader, LazyKeyTip))
            InitializeComponent();
    }

    // =====================================================================
    // Lazy panel.

    public bool IsContentLoaded => _contentLoaded;

    public event EventHandler? ContentLoaded;

    /// <summary>
    /// Safe to call repeatedly: the generated _contentLoaded flag stops a second load and a second
    /// ContentLoaded.
    /// </summary>
    public void LoadContent()
    {
        if (_contentLoaded) return;
        InitializeComponent();
        ContentLoaded?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Base first, then the lazy helper, which is what turns opening the tab into a LoadContent
    /// call.
    /// </summary>
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        LazyRibbonTabs.OnPropertyChanged(this, e);
    }
}
