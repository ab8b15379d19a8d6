using System.Windows;
using Fluent;

namespace NortaRo.App.Tabs;

/// <summary>
/// The Slides ribbon tab: Slide (layouts + management), Quizzing
/// (per-page question types, interaction behavior, question-bank authoring — all Course &gt; Quizzes),
/// and Results (what the viewer shows learners – Course &gt; Results).
/// </summary>
public partial class SlidesTab : RibbonTabItem, ILazyRibbonTab
{
    /// <summary>Fluent compares <see cref="RibbonTabItem.Header"/> ordinally against
    /// <c>Activate(string)</c>; this is the single source of truth for that label.</summary>
    public const string LazyHeader = "Slides";

    /// <summary>Access key (<c>S</c>) — must match the position in <see cref="MainWindow"/>.</summary>
    public const string LazyKeyTip = "S";

    /// <summary>
    /// When Defer reports the tab as deferred, the XAML is not loaded here and LoadContent builds
    /// it on first open; otherwise the tab is built at once, as a plain tab.
    /// </summary>
    public SlidesTab()
    {
        if (!LazyRibbonTabs.Defer(this, LazyHeader, LazyKeyTip))
            InitializeComponent();
    }

    // =====================================================================
    // Lazy panel.

    public bool IsContentLoaded => _contentLoaded;

    /// <summary>Fires once when the panel is materialized.</summary>
    public event EventHandler? ContentLoaded;

    /// <summary>
    /// Idempotent: _contentLoaded is the field the generated InitializeComponent sets, so a second
    /// call returns before loading the XAML again or raising ContentLoaded twice.
    /// </summary>
    public void LoadContent()
    {
        if (_contentLoaded) return;
        InitializeComponent();
        ContentLoaded?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The base runs first so the tab's own state is current before the lazy helper reacts to the
    /// change, which is how opening the tab reaches LoadContent.
    /// </summary>
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        LazyRibbonTabs.OnPropertyChanged(this, e);
    }
}
