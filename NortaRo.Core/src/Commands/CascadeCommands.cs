using NortaRo.Core.Model;
using NortaRo.Core.Responsive;

namespace NortaRo.Core.Commands;

/// <summary>Undoable writes into the responsive cascade (<see cref="PropertyCascade"/>): a value
/// declared at one breakpoint, or cleared so the breakpoint inherits again.</summary>
public static class CascadeCommands
{
    /// <summary>Declares <paramref name="value"/> for one property at one breakpoint; at Desktop
    /// the object's own value is written.</summary>
    public static IModelCommand Set(SlideObject obj, Breakpoint breakpoint, string propertyName, object? value)
    {
        var p = OverridableProperties.Get(propertyName);
        if (breakpoint == Breakpoint.Desktop)
            return new SetPropertyCommand<object?>(obj, propertyName, () => p.GetBase(obj), v => p.SetBase(obj, v),
                value, "Change " + propertyName);
        var slot = obj.Overrides.For(breakpoint);
        return new SetPropertyCommand<object?>(slot, propertyName, () => p.GetOverride(slot), v => p.SetOverride(slot, v),
            value, $"Change {propertyName} ({breakpoint})");
    }

    /// <summary>Clears one property's declaration at a breakpoint, so it inherits from the size above.</summary>
    public static IModelCommand ResetToInherited(SlideObject obj, Breakpoint breakpoint, string propertyName)
        => breakpoint == Breakpoint.Desktop
            ? new CompositeCommand("Reset " + propertyName)
            : Set(obj, breakpoint, propertyName, null);

    /// <summary>Clears every declaration an object holds at a breakpoint, as one step.</summary>
    public static IModelCommand ResetAll(SlideObject obj, Breakpoint breakpoint)
        => new CompositeCommand($"Reset {breakpoint} overrides", breakpoint == Breakpoint.Desktop
            ? []
            : OverridableProperties.All
                .Where(p => p.GetOverride(obj.Overrides.For(breakpoint)) is not null)
                .Select(p => ResetToInherited(obj, breakpoint, p.Name))
                .ToList());
}
