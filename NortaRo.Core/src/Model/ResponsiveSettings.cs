/*
 * Stores the responsive breakpoint thresholds and preview widths and maps widths to a Breakpoint.
 * FromWidth classifies page widths, while FromContainerWidth applies the same rule with smaller
 * container thresholds. FromViewport adds an opt-in rule that treats short landscape viewports as
 * mobile. PreviewWidth picks the width shown when previewing each breakpoint. The setters do no
 * validation, so nothing keeps the desktop threshold above the tablet one.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace NortaRo.Core.Model;

/// <summary>
/// Breakpoints and preview widths.
/// </summary>
public sealed class ResponsiveSettings : ObservableObject
{
    private double _desktopMinWidth = 1024;
    private double _tabletMinWidth = 768;
    private double _tabletPreviewWidth = 820;
    private double _mobilePreviewWidth = 390;
    private bool _shortLandscapeAsMobile;
    /// <summary>
    /// Only heights strictly below this value count as short landscape, so a height of exactly 500
    /// does not.
    /// </summary>
    private double _shortLandscapeMaxHeight = 500;
    private double _minFontSize = 12;
    private double _fluidMinWidth = 360;
    private double _fluidMaxWidth = 1440;
    private double _containerDesktopMinWidth = 640;
    private double _containerTabletMinWidth = 420;

    public double DesktopMinWidth
    {
        get => _desktopMinWidth;
        set => SetProperty(ref _desktopMinWidth, value);
    }
    public double TabletMinWidth
    {
        get => _tabletMinWidth;
        set => SetProperty(ref _tabletMinWidth, value);
    }
    public double TabletPreviewWidth
    {
        get => _tabletPreviewWidth;
        set => SetProperty(ref _tabletPreviewWidth, value);
    }
    public double MobilePreviewWidth
    {
        get => _mobilePreviewWidth;
        set => SetProperty(ref _mobilePreviewWidth, value);
    }

    /// <summary>
    /// Landscape phones are short: wide enough to pass a plain width test, yet the course
    /// and its controls then have to share the height. By default that case is classified
    /// by width alone; a project can opt into the mobile layout.
    /// </summary>
    public bool ShortLandscapeAsMobile
    {
        get => _shortLandscapeAsMobile;
        set => SetProperty(ref _shortLandscapeAsMobile, value);
    }
    public double ShortLandscapeMaxHeight
    {
        get => _shortLandscapeMaxHeight;
        set => SetProperty(ref _shortLandscapeMaxHeight, value);
    }
    public double MinFontSize
    {
        get => _minFontSize;
        set => SetProperty(ref _minFontSize, value);
    }
    public double FluidMinWidth
    {
        get => _fluidMinWidth;
        set => SetProperty(ref _fluidMinWidth, value);
    }
    public double FluidMaxWidth
    {
        get => _fluidMaxWidth;
        set => SetProperty(ref _fluidMaxWidth, value);
    }
    public double ContainerDesktopMinWidth
    {
        get => _containerDesktopMinWidth;
        set => SetProperty(ref _containerDesktopMinWidth, value);
    }
    public double ContainerTabletMinWidth
    {
        get => _containerTabletMinWidth;
        set => SetProperty(ref _containerTabletMinWidth, value);
    }

    /// <summary>
    /// Both thresholds are inclusive; with the defaults, 1024 is Desktop, 900 is Tablet and 767 is
    /// Mobile. If TabletMinWidth is not below DesktopMinWidth, Tablet can never be returned.
    /// </summary>
    public Breakpoint FromWidth(double width) =>
        width >= DesktopMinWidth ? Breakpoint.Desktop
        : width >= TabletMinWidth ? Breakpoint.Tablet
        : Breakpoint.Mobile;

    /// <summary>
    /// Page viewport breakpoint. Height only changes the result when
    /// <see cref="ShortLandscapeAsMobile"/> is explicitly enabled.
    /// </summary>
    public Breakpoint FromViewport(double width, double? height) =>
        ShortLandscapeAsMobile && IsShortLandscape(width, height)
            ? Breakpoint.Mobile
            : FromWidth(width);

    /// <summary>
    /// A null or NaN height always gives false; with the defaults, an 844×390 viewport is short
    /// landscape because it is wider than it is tall and 390 &lt; 500, while 390×844 is not.
    /// </summary>
    public bool IsShortLandscape(double width, double? height) =>
        height is { } h && !double.IsNaN(h) && width > h && h < ShortLandscapeMaxHeight;

    /// <summary>
    /// With the defaults, a 500-wide container is Tablet and a 400-wide one is Mobile, even though
    /// both widths would be Mobile as page widths.
    /// </summary>
    public Breakpoint FromContainerWidth(double width) =>
        width >= ContainerDesktopMinWidth ? Breakpoint.Desktop
        : width >= ContainerTabletMinWidth ? Breakpoint.Tablet
        : Breakpoint.Mobile;

    /// <summary>
    /// Desktop, and any other value, falls to the default arm, which never goes below
    /// DesktopMinWidth; with the defaults, a desktop width of 800 previews at 1024 and 1280 stays
    /// 1280.
    /// </summary>
    public double PreviewWidth(Breakpoint bp, double desktopWidth) => bp switch
    {
        Breakpoint.Tablet => TabletPreviewWidth,
        Breakpoint.Mobile => MobilePreviewWidth,
        _ => Math.Max(desktopWidth, DesktopMinWidth),
    };
}
