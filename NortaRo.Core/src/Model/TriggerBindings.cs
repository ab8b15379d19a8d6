using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace NortaRo.Core.Model;

/// <summary>
/// Polymorphic base record for all trigger event types.
/// Event types that target a specific object override <see cref="GetSourceObjectId"/>.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "$type")]
[JsonDerivedType(typeof(TimelineStartsEvent), "timelineStarts")]
[JsonDerivedType(typeof(TimelineEndsEvent), "timelineEnds")]
[JsonDerivedType(typeof(TimeReachedEvent), "timeReached")]
[JsonDerivedType(typeof(ClickEvent), "click")]
[JsonDerivedType(typeof(HoverEvent), "hover")]
[JsonDerivedType(typeof(StateChangeEvent), "stateChange")]
[JsonDerivedType(typeof(VariableChangeEvent), "variableChange")]
[JsonDerivedType(typeof(MediaCompletesEvent), "mediaCompletes")]
[JsonDerivedType(typeof(KeyPressEvent), "keyPress")]
[JsonDerivedType(typeof(DoubleClickEvent), "doubleClick")]
[JsonDerivedType(typeof(RightClickEvent), "rightClick")]
[JsonDerivedType(typeof(SlideLeaveEvent), "slideLeave")]
[JsonDerivedType(typeof(CuePointReachedEvent), "cuePointReached")]
[JsonDerivedType(typeof(MediaCuePointReachedEvent), "mediaCuePointReached")]
[JsonDerivedType(typeof(SliderChangedEvent), "sliderChanged")]
[JsonDerivedType(typeof(ChoiceSelectionEvent), "choiceSelection")]
[JsonDerivedType(typeof(InteractionSubmittedEvent), "interactionSubmitted")]
[JsonDerivedType(typeof(DropEvent), "drop")]
[JsonDerivedType(typeof(IntersectEvent), "intersect")]
[JsonDerivedType(typeof(ObjectOnSlideEvent), "objectOnSlide")]
[JsonDerivedType(typeof(ClickOutsideEvent), "clickOutside")]
[JsonDerivedType(typeof(AnimationCompletedEvent), "animationCompleted")]
[JsonDerivedType(typeof(CourseCompletionChangedEvent), "courseCompletionChanged")]
[JsonDerivedType(typeof(TextEnteredEvent), "textEntered")]
[JsonDerivedType(typeof(PanoramaHotspotEvent), "panoramaHotspot")]
[JsonDerivedType(typeof(LayerVisibilityEvent), "layerVisibility")]
[JsonDerivedType(typeof(LightboxClosedEvent), "lightboxClosed")]
[JsonDerivedType(typeof(MouseDownEvent), "mouseDown")]
[JsonDerivedType(typeof(MouseUpEvent), "mouseUp")]
[JsonDerivedType(typeof(BreakpointChangedEvent), "breakpointChanged")]
[JsonDerivedType(typeof(OrientationChangedEvent), "orientationChanged")]
[JsonDerivedType(typeof(FocusGainedEvent), "focusGained")]
[JsonDerivedType(typeof(FocusLostEvent), "focusLost")]
[JsonDerivedType(typeof(SwipeEvent), "swipe")]
[JsonDerivedType(typeof(RepeatTimerEvent), "repeatTimer")]
[JsonDerivedType(typeof(TimerEndsEvent), "timerEnds")]
[JsonDerivedType(typeof(MediaChangedEvent), "mediaChanged")]
[JsonDerivedType(typeof(PlayerButtonClickEvent), "playerButtonClick")]
[JsonDerivedType(typeof(DragOverEvent), "dragOver")]
[JsonDerivedType(typeof(DragStartEvent), "dragStart")]
public abstract record TriggerEvent
{
    /// <summary>
    /// Returns the object ID if this event type references a specific object
    /// (e.g. ClickEvent returns ObjectId). Returns null by default — event types
    /// not tied to a specific object should not override this.
    /// </summary>
    public virtual string? GetSourceObjectId() => null;
}

/// <summary>Event: a Timeline is about to start playback.</summary>
public sealed record TimelineStartsEvent : TriggerEvent
{
    /// <summary>ID of the timeline/slide that starts.</summary>
    public string? TargetId { get; set; }
}

/// <summary>Event: a Timeline has finished playback.</summary>
public sealed record TimelineEndsEvent : TriggerEvent
{
    /// <summary>ID of the timeline/slide that ends.</summary>
    public string? TargetId { get; set; }
}

/// <summary>Event: a specific time position has been reached on the timeline.</summary>
public sealed record TimeReachedEvent : TriggerEvent
{
    /// <summary>Time in seconds at which this event fires.</summary>
    public double Time { get; set; }
}

/// <summary>Event: a media cue point has been reached.</summary>
public sealed record CuePointReachedEvent : TriggerEvent
{
    /// <summary>Identifier of the cue point on the media.</summary>
    public string CuePointId { get; set; } = string.Empty;
}

/// <summary>Event: the learner is leaving the current slide.</summary>
public sealed record SlideLeaveEvent : TriggerEvent
{
    /// <summary>ID of the slide being left.</summary>
    public string? SlideId { get; set; }
}

/// <summary>Event: a slide object is clicked.</summary>
public sealed record ClickEvent : TriggerEvent
{
    /// <summary>ID of the slide object that was clicked.</summary>
    public string ObjectId { get; set; } = string.Empty;

    /// <summary>
    /// Returns the ID even when it is still the empty-string default, so a click not yet bound to
    /// an object reports "" rather than null and callers cannot treat it as unbound by a null check
    /// alone.
    /// </summary>
    public override string? GetSourceObjectId() => ObjectId;
}

/// <summary>Event: the learner clicks outside any of the specified objects.</summary>
public sealed record ClickOutsideEvent : TriggerEvent
{
    /// <summary>IDs of the objects whose outside-click event should fire.</summary>
    public IReadOnlyList<string> ObjectIds { get; set; } = System.Array.Empty<string>();

    /// <summary>
    /// Reports only the first listed object, so callers that key on a single source object see just
    /// that one; an empty list yields null, the same as an event not tied to any object.
    /// </summary>
    public override string? GetSourceObjectId() => ObjectIds.FirstOrDefault();
}

/// <summary>Event: a slide object is double-clicked.</summary>
public sealed record DoubleClickEvent : TriggerEvent
{
    /// <summary>
    /// Defaults to empty rather than null so the property is never null after construction or after
    /// deserializing JSON that omits it.
    /// </summary>
    public string ObjectId { get; set; } = string.Empty;
    /// <summary>
    /// Like ClickEvent, reports the bound object so double-click triggers are found by the same
    /// per-object lookup as single clicks; an unset ID comes back as "".
    /// </summary>
    public override string? GetSourceObjectId() => ObjectId;
}

/// <summary>Event: a slide object is right-clicked.</summary>
public sealed record RightClickEvent : TriggerEvent
{
    /// <summary>
    /// Defaults to empty rather than null, matching the other single-object click events, so
    /// serialized triggers always carry a non-null object ID.
    /// </summary>
    public string ObjectId { get; set; } = string.Empty;
    /// <summary>
    /// Same contract as ClickEvent and DoubleClickEvent: the right-clicked object is the source,
    /// and an unset ID is returned as "" rather than null.
    /// </summary>
    public override string? GetSourceObjectId() => ObjectId;
}
