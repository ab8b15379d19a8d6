using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Responsive;

/// <summary>
/// Show or hide an object per device (desktop, tablet, phone) on a responsive slide. The
/// object's <see cref="SlideObject.Hidden"/> value cascades desktop → tablet → phone, so a
/// switch on one device pins the smaller devices to what they showed before.
/// </summary>
public static class DeviceVisibility
{
    private const string Hidden = nameof(SlideObject.Hidden);

    /// <summary>Whether the object shows at the breakpoint.</summary>
    public static bool IsShown(SlideObject o, Breakpoint bp) => !PropertyCascade.GetEffectiveValue<bool>(o, bp, Hidden);

    /// <summary>Shown on desktop, tablet and phone.</summary>
    public static (bool, bool, bool) Get(SlideObject o) =>
        (IsShown(o, Breakpoint.Desktop), IsShown(o, Breakpoint.Tablet), IsShown(o, Breakpoint.Mobile));

    /// <summary>The commands that show (or hide) the object at one breakpoint and leave the
    /// other devices as they were; none when it already is.</summary>
    public static IReadOnlyList<IModelCommand> Plan(SlideObject o, Breakpoint bp, bool shown)
    {
        if (IsShown(o, bp) == shown) return [];
        var before = PropertyCascade.Breakpoints.ToDictionary(b => b, b => IsShown(o, b));
        var cmds = new List<IModelCommand> { CascadeCommands.Set(o, bp, Hidden, !shown) };
        // The smaller devices that inherit the value are pinned to what they showed.
        foreach (var smaller in PropertyCascade.Breakpoints.Where(b => b > bp))
            if (!PropertyCascade.IsOverridden(o, smaller, Hidden))
                cmds.Add(CascadeCommands.Set(o, smaller, Hidden, !before[smaller]));
        return cmds;
    }

    /// <summary>The devices an object shows on, in words.</summary>
    public static string Describe(bool desktop, bool tablet, bool mobile) => (desktop, tablet, mobile) switch
    {
        (true, true, true) => "All devices",
        (false, false, false) => "No device",
        _ => string.Join(", ", new[] { (desktop, "Desktop"), (tablet, "Tablet"), (mobile, "Mobile") }.Where(x => x.Item1).Select(x => x.Item2)),
    };
}
