using System.Windows;
using Fluent;

namespace NortaRo.App.Tabs;

/// <summary>
/// The Insert ribbon tab. Its content is built on first use, like the other lazy tabs.
/// </summary>
public partial class InsertTab : RibbonTabItem, ILazyRibbonTab
{
    /// <summary>The tab's header; other code finds the tab by it.</summary>
    public const string LazyHeader = "Insert";

    /// <summary>Access key; must match the position in <see cref="MainWindow"/>.</summary>
    public const string LazyKeyTip = "N";

    public InsertTab()
    {
        if (!LazyRibbonTabs.Defer(this, LazyHeader, LazyKeyTip))
            InitializeComponent();
    }

    public bool IsContentLoaded => _contentLoaded;

    public event EventHandler? ContentLoaded;

    /// <summary>Builds the content once; a second call does nothing.</summary>
    public void LoadContent()
    {
        if (_contentLoaded) return;
        InitializeComponent();
        ContentLoaded?.Invoke(this, EventArgs.Empty);
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        LazyRibbonTabs.OnPropertyChanged(this, e);
    }
}
