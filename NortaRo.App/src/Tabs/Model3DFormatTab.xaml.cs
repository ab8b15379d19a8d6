/*
 * Ribbon tab whose XAML content may be built lazily: LazyRibbonTabs.Defer decides in the
 * constructor, and LoadContent builds deferred content later and raises ContentLoaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace NortaRo.App.Tabs
{
    /// <summary>
    /// 3D Model format tab.
    /// </summary>
    public partial class Model3DFormatTab : Fluent.RibbonTabItem, ILazyRibbonTab
    {
        public const string LazyHeader = "3D Model";
        public const string LazyKeyTip = "J3";
        public Model3DFormatTab()
        {
            if (!LazyRibbonTabs.Defer(this, LazyHeader, LazyKeyTip, true)) InitializeComponent();
        }

        public bool IsContentLoaded => _contentLoaded;
        public event EventHandler? ContentLoaded;
        public void LoadContent()
        {
            // The generated InitializeComponent sets _contentLoaded, so a second call stops here
            // and ContentLoaded fires at most once.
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
}
