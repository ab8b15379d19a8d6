/*
 * Picture-format ribbon tab whose content is created in the constructor unless
 * LazyRibbonTabs.Defer takes it, and otherwise in LoadContent. Each dependency property change is
 * also passed on to the shared lazy-tab helper.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace NortaRo.App.Tabs
{
    /// <summary>
    /// Picture format tab.
    /// </summary>
    public partial class PictureFormatTab : Fluent.RibbonTabItem, ILazyRibbonTab
    {
        public const string LazyHeader = "Format";
        public const string LazyKeyTip = "JP";
        public PictureFormatTab()
        {
            if (!LazyRibbonTabs.Defer(this, LazyHeader, LazyKeyTip, true)) InitializeComponent();
        }

        public bool IsContentLoaded => _contentLoaded;
        public event EventHandler? ContentLoaded;
        public void LoadContent()
        {
            // Content that is already built is skipped, so only the call that builds it raises
            // ContentLoaded.
            if (_contentLoaded) return;
            InitializeComponent();
            ContentLoaded?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            LazyRibbonTabs.OnPropertyChanged(this, e);
        }

        /// <summary>
        /// Does nothing when the DataContext is not a MainViewModel, which includes before one is
        /// set.
        /// </summary>
        private void OnArtisticOpened(object sender, EventArgs e)
        {
            // Render style previews of the selected image.
            (DataContext as ViewModels.MainViewModel)?.RefreshArtisticPreviews();
        }

    }
}
