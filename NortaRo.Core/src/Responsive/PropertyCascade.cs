namespace NortaRo.Core.Responsive;

using NortaRo.Core.Model;

/// <summary>
/// The editor's resolver. Per property, per breakpoint: the declared
/// override if there is one, otherwise what the breakpoint below resolved
/// to, and so on down to the base. <see cref="PropertyCascade.Resolve"/>
/// then folds one breakpoint's values into a base to get what that
/// breakpoint actually displays.
/// </summary>
public static class PropertyCascade
{
    /// <summary>
    /// The sizes the editor works at, widest first.
    /// </summary>
    public static IReadOnlyList<Breakpoint> Breakpoints { get; } =
        [Breakpoint.Desktop, Breakpoint.Tablet, Breakpoint.Mobile];

    /// <summary>
    /// The presentation one breakpoint calls for: the base, with each
    /// smaller breakpoint's declared values folded over it in order, then
    /// that state's patch last of all so a declared state always wins over
    /// what the breakpoints say. The normal state adds no patch.
    /// </summary>
    public static ResolvedProps Resolve(
        SlideObject obj,
        Breakpoint breakpoint = Breakpoint.Desktop,
        string? stateName = null)
    {
        ArgumentNullException.ThrowIfNull(obj);

        // The breakpoint is stamped onto the result so a caller can tell which size these values
        // were resolved for.
        var props = ResolvedProps.FromBase(obj) with { Breakpoint = breakpoint };

        // Breakpoint ordering runs Desktop < Tablet < Mobile, so asking for mobile folds tablet
        // first and mobile over it; reversing the two applies would let tablet beat mobile.
        if (breakpoint >= Breakpoint.Tablet)
            props = props.Apply(obj.Overrides.Tablet);
        if (breakpoint >= Breakpoint.Mobile)
            props = props.Apply(obj.Overrides.Mobile);

        // A state name that matches no state applies null, which leaves the breakpoint result as
        // it stands.
        if (stateName != null &&
            !string.Equals(stateName, "Normal", StringComparison.OrdinalIgnoreCase))
            props = props.Apply(obj.FindState(stateName)?.Props);

        return props;
    }

    // ---- the editor surface -------------------------------------------------

    /// <summary>
    /// What one property works out to at one breakpoint, for the Style
    /// panel to show as the thing the designer is editing.
    /// </summary>
    public static object? GetEffectiveValue(SlideObject obj, Breakpoint breakpoint, string propertyName)
    {
        var prop = OverridableProperties.Get(propertyName);
        var value = prop.GetBase(obj);

        // Desktop is skipped because its value is the base already taken above.
        foreach (var bp in Breakpoints.Skip(1))
        {
            // Breakpoints is widest first, so every size after the requested one is smaller and
            // must not contribute.
            if (bp > breakpoint)
                break;

            // A breakpoint that declares nothing here keeps the one
            // above: that is the cascade, not a gap in it.
            if (prop.GetOverride(obj.Overrides.For(bp)) is { } declared)
                value = declared;
        }
        return value;
    }

    /// <summary>
    /// The cast throws when the stored value is not a T; a null value comes back as default.
    /// </summary>
    public static T? GetEffectiveValue<T>(SlideObject obj, Breakpoint breakpoint, string propertyName)
        => (T?)GetEffectiveValue(obj, breakpoint, propertyName);

    /// <summary>
    /// True when this breakpoint declares its own value, which is what the
    /// inspector puts a dot against: the difference between a property and
    /// an override here.
    /// </summary>
    public static bool IsOverridden(SlideObject obj, Breakpoint breakpoint, string propertyName)
        => breakpoint != Breakpoint.Desktop
           && OverridableProperties.Get(propertyName).GetOverride(obj.Overrides.For(breakpoint)) != null;

    /// <summary>
    /// Which breakpoint a value was declared at: this breakpoint where it
    /// is overridden, failing that the nearest larger size that declares
    /// it, and the base if none does.
    /// </summary>
    public static Breakpoint GetValueSource(SlideObject obj, Breakpoint breakpoint, string propertyName)
    {
        var prop = OverridableProperties.Get(propertyName);
        // Walks from this size up towards Desktop, so the nearest declaring size wins; Desktop
        // itself never counts as an override.
        for (var bp = breakpoint; bp > Breakpoint.Desktop; bp--)
        {
            if (prop.GetOverride(obj.Overrides.For(bp)) != null)
                return bp;
        }
        return Breakpoint.Desktop;
    }

    /// <summary>Any override at this size: the row's "customised for this size" mark.</summary>
    public static bool HasOverrides(SlideObject obj, Breakpoint breakpoint)
        => breakpoint != Breakpoint.Desktop && !obj.Overrides.For(breakpoint).IsEmpty;
}
