/*
 * Size and layout ribbon tab, plus three one-way value converters used by its bindings. The tab
 * builds its XAML at construction unless LazyRibbonTabs.Defer takes it, in which case LoadContent
 * builds it later. While the content is deferred, the tab's visibility is bound to the view
 * model's ShowTab flag. The converters map a mixed flag to an opacity, a lock flag to a link or
 * unlink icon, and a resource key to its resource.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NortaRo.App.ViewModels;
using NortaRo.Core.Model;
using Fluent;
using RadioButton = System.Windows.Controls.RadioButton;

namespace NortaRo.App.Tabs
{
    /// <summary>
    /// Size &amp; Layout ribbon tab: device visibility, size, ratio limits,
    /// focal point, position alignment and flip, margin and padding, layout
    /// (flow / wrap / gap / align / justify) and flex item controls (grow,
    /// align self, priority, order).
    /// </summary>
    public partial class SizeLayoutTab : Fluent.RibbonTabItem, ILazyRibbonTab
    {
        public const string LazyHeader = "Size & Layout";
        public const string LazyKeyTip = "JL";

        public SizeLayoutTab()
        {
            if (!LazyRibbonTabs.Defer(this, LazyHeader, LazyKeyTip))
            {
                InitializeComponent();
            }
            else
            {
                // Only the deferred branch sets this binding; when ShowTab is false the converter
                // yields Collapsed.
                SetBinding(VisibilityProperty, new Binding(
                        nameof(MainViewModel.SizeLayout) + "." + nameof(SizeLayoutViewModel.ShowTab))
                    { Converter = new BooleanToVisibilityConverter() });
            }
        }

        public bool IsContentLoaded => _contentLoaded;
        public event EventHandler? ContentLoaded;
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

    // --- Converters ------------------------------------------------------------

    /// <summary>Dims controls while the value is mixed.</summary>
    public sealed class MixedOpacityConverter : IValueConverter
    {
        /// <summary>
        /// true gives 0.55; false, null or any value that is not a bool gives full opacity, 1.0.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => value is true ? 0.55 : 1.0;

        /// <summary>
        /// Binding.DoNothing leaves the source untouched, so these converters work only one way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => Binding.DoNothing;
    }

    /// <summary>Link icon for the width/height ratio lock.</summary>
    public sealed class LinkIconConverter : IValueConverter
    {
        /// <summary>
        /// Returns null when there is no current Application or the key is not found, because
        /// TryFindResource returns null rather than throwing.
        /// </summary>
        public object? Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => System.Windows.Application.Current?.TryFindResource(
                value is true ? "Icon.Link" : "Icon.Unlink");

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => Binding.DoNothing;
    }

    /// <summary>Resource-key string to actual resource (none when blank).</summary>
    public sealed class ResourceIconConverter : IValueConverter
    {
        /// <summary>
        /// Null, non-string and empty keys all give null, so the target shows no icon. A key such
        /// as "Icon.Edit" is looked up in the application resources.
        /// </summary>
        public object? Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => value is string key && key.Length > 0 ? System.Windows.Application.Current?.TryFindResource(key) : null;

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => Binding.DoNothing;
    }
}
