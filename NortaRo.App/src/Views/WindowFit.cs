/*
 * Keeps ordinary dialogs and tool windows within the monitor work area and gives them theme
 * colours when they load. Install runs once: it calls the other installers, then registers a class
 * handler for the Loaded event of every Window. On each load, WindowTheme.Apply runs first and Fit
 * second. MainWindow, borderless windows and windows that are not in the Normal state are left
 * alone by both steps or by Fit.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using NortaRo.App.Tabs;

namespace NortaRo.App.Views;

/// <summary>Plain application windows limit to the monitor.</summary>
public static class WindowFit
{
    /// <summary>Exposed seam: test doubles substitute the monitor area.</summary>
    public static Func<Rect> WorkArea { get; set; } = () => SystemParameters.WorkArea;

    /// <summary>
    /// Guards Install so repeated calls cannot register the Loaded class handler a second time.
    /// </summary>
    private static bool s_installed;

    public static void Install()
    {
        if (s_installed)
        {
            return;
        }
        s_installed = true;
        KeyboardFocus.Install();
        AutomationNames.Install();
        ScrollCorner.Install();
        GalleryDropDownFit.InstallForAll();

        EventManager.RegisterClassHandler(
            typeof(Window),
            FrameworkElement.LoadedEvent,
            new RoutedEventHandler((s, _) => { if (s is Window w) { WindowTheme.Apply(w); Fit(w); } }));
    }

    /// <summary>
    /// Returns true when any size, minimum or position was changed.
    /// </summary>
    public static bool Fit(Window w)
    {
        if (w is MainWindow || w.WindowStyle == WindowStyle.None || w.WindowState != WindowState.Normal)
        {
            return false;
        }
        var work = WorkArea();
        // An empty work area, such as one supplied by a test, leaves the window untouched.
        if (work.Width <= 0 || work.Height <= 0)
        {
            return false;
        }
        var changed = false;
        // The minimums are lowered first because a MinWidth or MinHeight above the work area would
        // override the smaller Width or Height set below.
        if (w.MinWidth > work.Width) { w.MinWidth = work.Width; changed = true; }
        if (w.MinHeight > work.Height) { w.MinHeight = work.Height; changed = true; }
        // The 0.5 margin ignores rounding. With a 1280-wide area, an ActualWidth of 1280.3 is
        // kept.
        if (w.ActualWidth > work.Width + 0.5)
        {
            // SizeToContent overrides an explicit Width, so only the width part is dropped:
            // WidthAndHeight becomes Height, and Width becomes Manual.
            if (w.SizeToContent is SizeToContent.Width or SizeToContent.WidthAndHeight)
            {
                w.SizeToContent = w.SizeToContent == SizeToContent.WidthAndHeight
                    ? SizeToContent.Height : SizeToContent.Manual;
            }
            w.Width = work.Width;
            changed = true;
        }
        if (w.ActualHeight > work.Height + 0.5)
        {
            if (w.SizeToContent is SizeToContent.Height or SizeToContent.WidthAndHeight)
            {
                w.SizeToContent = w.SizeToContent == SizeToContent.WidthAndHeight
                    ? SizeToContent.Width : SizeToContent.Manual;
            }
            w.Height = work.Height;
            changed = true;
        }
        // Positions more than 4000 units beyond the top-left corner are not moved, and neither are
        // NaN positions, because a comparison with NaN is false.
        if (w.Left > work.Left - 4000 && w.Top > work.Top - 4000)
        {
            // An unset (NaN) Width falls back to the rendered width.
            var ww = double.IsNaN(w.Width) ? w.ActualWidth : w.Width;
            var hh = double.IsNaN(w.Height) ? w.ActualHeight : w.Height;
            // The right edge is corrected before the left, so a window wider than the area ends up
            // at work.Left. Example: area 0–1280, Left 1000, width 500 gives Left 780.
            if (w.Left + ww > work.Right) { w.Left = Math.Max(work.Left, work.Right - ww); changed = true; }
            if (w.Top + hh > work.Bottom) { w.Top = Math.Max(work.Top, work.Bottom - hh); changed = true; }
            if (w.Left < work.Left) { w.Left = work.Left; changed = true; }
            if (w.Top < work.Top) { w.Top = work.Top; changed = true; }
        }
        return changed;
    }
}

/// <summary>Paints unpainted shells with theme colors so a mid-open theme switch
/// cannot leave light text on light ground.</summary>
public static class WindowTheme
{
    public static void Apply(Window w)
    {
        if (w is MainWindow || w.AllowsTransparency || w.WindowStyle == WindowStyle.None)
        {
            return;
        }
        // Only properties with no local value, binding included, are filled. The resource
        // reference follows later brush swaps.
        if (w.ReadLocalValue(Control.ForegroundProperty) == DependencyProperty.UnsetValue)
        {
            w.SetResourceReference(Control.ForegroundProperty, "TextPrimaryBrush");
        }
        if (w.ReadLocalValue(Control.BackgroundProperty) == DependencyProperty.UnsetValue)
        {
            w.SetResourceReference(Control.BackgroundProperty, "PaneBackgroundBrush");
        }
    }
}
