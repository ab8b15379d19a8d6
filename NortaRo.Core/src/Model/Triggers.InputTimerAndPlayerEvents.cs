/*
 * Sealed record types describe the input, timer, focus, layout, media and player events that
 * triggers can react to, each deriving from TriggerEvent. Records that carry an ObjectId override
 * GetSourceObjectId to return it, an empty string by default. Breakpoint, orientation,
 * repeat-timer and player-button events carry no object and inherit the base GetSourceObjectId.
 */
namespace NortaRo.Core.Model;

public sealed record MouseUpEvent : TriggerEvent
{
    public string ObjectId { get; set; } = string.Empty;

    public override string? GetSourceObjectId() => ObjectId;
}

public sealed record BreakpointChangedEvent : TriggerEvent
{
    public Breakpoint? Breakpoint { get; set; }
}

public sealed record OrientationChangedEvent : TriggerEvent
{
    public ScreenOrientation? Orientation { get; set; }
}

public sealed record FocusGainedEvent : TriggerEvent
{
    public string ObjectId { get; set; } = string.Empty;

    public override string? GetSourceObjectId() => ObjectId;
}

public sealed record FocusLostEvent : TriggerEvent
{
    public string ObjectId { get; set; } = string.Empty;

    public override string? GetSourceObjectId() => ObjectId;
}

public sealed record SwipeEvent : TriggerEvent
{
    public SwipeDirection Direction { get; set; }
    public string ObjectId { get; set; } = string.Empty;

    public override string? GetSourceObjectId() => ObjectId;
}

public sealed record RepeatTimerEvent : TriggerEvent
{
    /// <summary>
    /// A new instance uses an interval of 5 seconds until set, and Repeat starts at 0.
    /// </summary>
    public double IntervalSeconds { get; set; } = 5;
    public int Repeat { get; set; }
}

public sealed record TimerEndsEvent : TriggerEvent
{
    public string ObjectId { get; set; } = string.Empty;

    public override string? GetSourceObjectId() => ObjectId;
}

public sealed record MediaChangedEvent : TriggerEvent
{
    public string ObjectId { get; set; } = string.Empty;
    /// <summary>
    /// Change stays null until set, so readers must allow for an unspecified change.
    /// </summary>
    public MediaChange? Change { get; set; }

    public override string? GetSourceObjectId() => ObjectId;
}

public sealed record PlayerButtonClickEvent : TriggerEvent
{
    /// <summary>
    /// Without an override, this event's source object comes from the base TriggerEvent.
    /// </summary>
    public PlayerNavButton Button { get; set; }
}
