/*
 * Responsive ribbon tab, built at construction or later through LoadContent when
 * LazyRibbonTabs.Defer takes it. Its breakpoints drop-down is filled again from the main view
 * model each time it opens.
 */
using System;
using System.Windows;

namespace NortaRo.App.Tabs
{
    /// <summary>
    /// Responsive ribbon tab.
    /// </summary>
    public partial class ResponsiveTab : Fluent.RibbonTabItem, ILazyRibbonTab
    {
        public const string LazyHeader = "Responsive";
        public const string LazyKeyTip = "R";
        public ResponsiveTab()
        {
            if (!LazyRibbonTabs.Defer(this, LazyHeader, "R")) InitializeComponent();
        }

        public bool IsContentLoaded => _contentLoaded;
        public event EventHandler? ContentLoaded;
        public void LoadContent()
        {
            // The generated InitializeComponent sets _contentLoaded, so repeated calls neither
            // rebuild the content nor raise ContentLoaded again.
            if (_contentLoaded) return;
            InitializeComponent();
            ContentLoaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Leaves the menu as it is when the DataContext is not a MainViewModel.
        /// </summary>
        private void OnBreakpointsOpened(object? sender, EventArgs e)
        {
            // Built on every open, so the check marks show the current breakpoints and settings.
            if (DataContext is ViewModels.MainViewModel vm) Views.ResponsiveMenu.Populate(BreakpointsButton, vm);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            LazyRibbonTabs.OnPropertyChanged(this, e);
        }
    }
}
