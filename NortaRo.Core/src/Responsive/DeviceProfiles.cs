using System.Globalization;
using NortaRo.Core.Model;

namespace NortaRo.Core.Responsive;

/// <summary>A device the responsive preview can show: its screen in portrait, in CSS pixels.</summary>
public sealed record DeviceProfile(string Name, DeviceClass Class, double PortraitWidth, double PortraitHeight)
{
    /// <summary>The viewport in one orientation, with the breakpoint its width falls in.</summary>
    public DeviceViewport At(bool landscape, ResponsiveSettings settings)
    {
        var (small, large) = (Math.Min(PortraitWidth, PortraitHeight), Math.Max(PortraitWidth, PortraitHeight));
        var (w, h) = landscape ? (large, small) : (small, large);
        var breakpoint = w >= settings.DesktopMinWidth ? Breakpoint.Desktop
            : w >= settings.TabletMinWidth ? Breakpoint.Tablet
            : Breakpoint.Mobile;
        return new DeviceViewport(this, w, h, landscape, breakpoint);
    }
}

/// <summary>A device shown in one orientation.</summary>
public sealed record DeviceViewport(DeviceProfile Profile, double Width, double Height, bool Landscape, Breakpoint Breakpoint)
{
    public override string ToString() =>
        string.Create(CultureInfo.InvariantCulture, $"{Profile.Name} {(Landscape ? "landscape" : "portrait")} {Width:0} x {Height:0}");
}

/// <summary>The device catalogue of the preview's Devices menu.</summary>
public static class DeviceProfiles
{
    public static IReadOnlyList<DeviceProfile> All { get; } =
    [
        new("Desktop", DeviceClass.Desktop, 1920, 1080),
        new("Laptop", DeviceClass.Laptop, 1280, 800),
        new("iPad", DeviceClass.Tablet, 820, 1180),
        new("iPad mini", DeviceClass.Tablet, 744, 1133),
        new("Galaxy Tab", DeviceClass.Tablet, 800, 1280),
        new("iPhone 14", DeviceClass.Phone, 390, 844),
        new("iPhone SE", DeviceClass.Phone, 375, 667),
        new("Pixel 7", DeviceClass.Phone, 412, 915),
        new("Galaxy S", DeviceClass.Phone, 360, 800),
    ];

    /// <summary>A device by name (ignoring case); null when the catalogue has none.</summary>
    public static DeviceProfile? Find(string? name) =>
        All.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
}
