/*
 * Project ribbon tab that builds its XAML content at construction or, when LazyRibbonTabs.Defer
 * takes it, on a later LoadContent call, which then raises ContentLoaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NortaRo.App.ViewModels;
using NortaRo.Core.Accessibility;
using NortaRo.Core.Model;
using NortaRo.Imaging;
using NortaRo.Imaging.Magick;
using NortaRo.Wpf;
using Microsoft.Win32;
using Fluent;
using Button = System.Windows.Controls.Button;

namespace NortaRo.App.Tabs
{
    /// <summary>
    /// Project ribbon tab.
    /// </summary>
    public partial class ProjectTab : Fluent.RibbonTabItem, ILazyRibbonTab
    {
        public const string LazyHeader = "Project";
        public const string LazyKeyTip = "P";
        public ProjectTab()
        {
            // The literal key tip has the same value as LazyKeyTip. When Defer returns true, the
            // tab stays empty until LoadContent runs.
            if (!LazyRibbonTabs.Defer(this, LazyHeader, "P")) InitializeComponent();
        }

        public bool IsContentLoaded => _contentLoaded;
        public event EventHandler? ContentLoaded;

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Each dependency property change on the tab reaches the shared lazy-tab helper after
            // the base class has handled it.
            LazyRibbonTabs.OnPropertyChanged(this, e);
        }

        public void LoadContent()
        {
            if (_contentLoaded) return;
            InitializeComponent();
            ContentLoaded?.Invoke(this, EventArgs.Empty);
        }
    }
}
