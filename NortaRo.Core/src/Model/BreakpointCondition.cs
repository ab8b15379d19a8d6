namespace NortaRo.Core.Model;

/// <summary>Condition: active breakpoint equals a specific breakpoint.</summary>
public sealed record BreakpointCondition : TriggerCondition
{
    /// <summary>The breakpoint to compare against.</summary>
    public Breakpoint Breakpoint { get; set; } = Breakpoint.Mobile;

    /// <summary>If true, condition is satisfied when breakpoint does NOT match.</summary>
    public bool Negate { get; set; }
}
