using System.Text.Json;
using System.Text.Json.Nodes;
using NortaRo.Core.Model;

namespace NortaRo.Publish;

/// <summary>
/// Serialises the shared model (<see cref="BehaviorDefinition"/> /
/// <see cref="ActionStep"/> / <see cref="TriggerEvent"/> / <see cref="Condition"/>) to the JSON
/// the runtime's StoryEngine expects (docs/story-json.md). The same model drives both players and
/// export;
/// there is one authoring vocabulary, so the authored story segment stays as-authored here
/// rather than being flattened to a timer for playback. All numbers emit with the invariant
/// culture; enum names are camelCase.
/// </summary>
public sealed partial class StoryBuilder
{
    /// <summary>Serialize one trigger event to its story JSON. The player's NEW enum-driven
    /// vocabulary — a completely separate wire; the older vocabulary and event names are
    /// purged. There is no named action type any more: cross-object actions and the branching control block publish
    /// alongside the events as their own payload pieces — as do the typed next-slide navigation
    /// and the DSL escape hatch.</summary>
    public static JsonObject BuildEvent(TriggerEvent e)
    {
        // Each call builds a fresh object; "type" is always written first by every case, and
        // optional fields go through Set so that an unset value adds no key.
        var o = new JsonObject();
        // Type patterns are tested in order, so a subtype must appear before any base type it
        // derives from, or the base case would capture it.
        switch (e)
        {
            // timelineStarts / timelineEnds gained an object lifecycle overload: when TargetId is
            // set the event fires per object (the same entity instance running the behavior),
            // otherwise the global slide timeline (back-compat). The runtime reads "targetId";
            // the field is emitted only when set, so existing payloads keep their shape.
            case TimelineStartsEvent t: o["type"] = "timelineStarts"; Set(o, "targetId", t.TargetId); break;
            // Same lifecycle rule as timelineStarts: without TargetId the event refers to the
            // slide timeline.
            case TimelineEndsEvent t: o["type"] = "timelineEnds"; Set(o, "targetId", t.TargetId); break;
            // The time goes through R so the number is written in the culture-independent form the
            // runtime parses.
            case TimeReachedEvent t: o["type"] = "timeReached"; o["time"] = R(t.Time); break;
            case ClickEvent t: o["type"] = "click"; o["objectId"] = t.ObjectId; break;
            case HoverEvent t: o["type"] = "hover"; o["objectId"] = t.ObjectId; o["restoreOnLeave"] = t.RestoreOnLeave; break;
            case StateChangeEvent t:
                o["type"] = "stateChange"; o["objectId"] = t.ObjectId; o["stateName"] = t.StateName; o["becomes"] = t.Becomes;
                // The combined-target form: the primary is objectId, the trimmed extras otherObjectIds.
                // Like the lifecycle emit, only written when there ARE extras — an un-trimmed project's payload is unchanged.
                if (t.OtherObjectIds.Count > 0) { o["otherObjectIds"] = Ids(t.OtherObjectIds); }
                // match is emitted when there are extras OR it is not the default — an un-trimmed single-target
                // project's payload stays unchanged (no match on it), a multi-target's reads back faithfully.
                if (t.OtherObjectIds.Count > 0 || t.Match != default(StateMatch)) { o["match"] = E(t.Match); }
                // Single-target events with the default match emit neither "otherObjectIds" nor
                // "match".
                break;
            case VariableChangeEvent t: o["type"] = "variableChange"; o["variableName"] = t.VariableName; break;
            case MediaCompletesEvent t: o["type"] = "mediaCompletes"; o["objectId"] = t.ObjectId; break;
            case SliderChangedEvent t: o["type"] = "sliderChanged"; o["objectId"] = t.ObjectId; break;
            case ChoiceSelectionEvent t: o["type"] = "choiceSelection"; o["objectId"] = t.ObjectId; Set(o, "choiceId", t.ChoiceId); o["selected"] = t.Selected; break;
            // The question-level "answer submitted" event: the owner a Submit button scopes to
            // (ObjectId), emitted only when set.
            case InteractionSubmittedEvent t: o["type"] = "interactionSubmitted"; Set(o, "objectId", t.ObjectId); break;
            // Cue points: the CuePointsReached trigger fires once per media cue a media object's
            // playback passes — the id names the authored cue point.
            case MediaCuePointReachedEvent t: o["type"] = "mediaCuePointReached"; o["objectId"] = t.ObjectId; o["cuePointId"] = t.CuePointId; break;
            // Keyboard: an app-wide key press. Key is the canonical name; the
            // restricting object/modifier filters come along only when set, keeping every
            // payload without them byte-identical to before they existed.
            case KeyPressEvent t:
                // Key is always written; objectId only when set.
                o["type"] = "keyPress"; o["key"] = t.Key; Set(o, "objectId", t.ObjectId);
                // Each modifier is written only when true, so a false modifier and an absent one
                // read the same and unmodified key presses stay minimal.
                if (t.Shift) { o["shift"] = true; }
                if (t.Ctrl) { o["ctrl"] = true; }
                if (t.Alt) { o["alt"] = true; }
                break;
            // FSLM-2 additions: per-object mouse events, repeating timer, timer-ended,
            // and user-defined media-state change.
            case DoubleClickEvent t: o["type"] = "doubleClick"; o["objectId"] = t.ObjectId; break;
            case RightClickEvent t: o["type"] = "rightClick"; o["objectId"] = t.ObjectId; break;
            case MouseDownEvent t: o["type"] = "mouseDown"; o["objectId"] = t.ObjectId; break;
            case MouseUpEvent t: o["type"] = "mouseUp"; o["objectId"] = t.ObjectId; break;
            case FocusGainedEvent t: o["type"] = "focusGained"; o["objectId"] = t.ObjectId; break;
            case FocusLostEvent t: o["type"] = "focusLost"; o["objectId"] = t.ObjectId; break;
            case RepeatTimerEvent t:
                o["type"] = "repeatTimer";
                // Intervals under 0.1 are raised to 0.1, so a 0 or negative interval emits 0.1
                // rather than a zero-period timer; e.g. IntervalSeconds 0.02 publishes as 0.1, 2.5
                // stays 2.5.
                o["interval"] = R(Math.Max(0.1, t.IntervalSeconds));
                // A negative Repeat is clamped to 0; positive counts pass through unchanged, e.g.
                // -3 emits 0 and 4 emits 4.
                o["repeat"] = Math.Max(0, t.Repeat);
                break;
            case TimerEndsEvent t: o["type"] = "timerEnds"; o["objectId"] = t.ObjectId; break;
            case MediaChangedEvent t:
                o["type"] = "mediaChanged"; o["objectId"] = t.ObjectId;
                // Change is optional; when it has no value the "change" key is omitted rather than
                // written as null.
                if (t.Change is { } c) { o["change"] = E(c); }
                break;
            // FSLM-4 gesture events.
            case SwipeEvent t:
                // Without an ObjectId the swipe carries no "objectId" key.
                o["type"] = "swipe"; o["direction"] = E(t.Direction); Set(o, "objectId", t.ObjectId);
                break;
            case ClickOutsideEvent t:
                // ObjectIds is always written, even when it holds no ids.
                o["type"] = "clickOutside"; o["objectIds"] = Ids(t.ObjectIds);
                break;
            // FSLM-3 additions (on-slide / visual events).
            case SlideLeaveEvent t: o["type"] = "slideLeave"; Set(o, "slideId", t.SlideId); break;
            // "shown" is always present, while "layerId" appears only when set.
            case LayerVisibilityEvent t: o["type"] = "layerVisibility"; Set(o, "layerId", t.LayerId); o["shown"] = t.Shown; break;
            // FSLM-5 additions (runtime state).
            case BreakpointChangedEvent t:
                o["type"] = "breakpointChanged";
                // A missing breakpoint omits the key, leaving only "type".
                if (t.Breakpoint is { } b) { o["breakpoint"] = E(b); }
                break;
            case OrientationChangedEvent t:
                o["type"] = "orientationChanged";
                // A missing orientation omits the key, leaving only "type".
                if (t.Orientation is { } ori) { o["orientation"] = E(ori); }
                break;
            // FSLM-6 additions (custom player / slide objects / course).
            case PlayerButtonClickEvent t: o["type"] = "playerButtonClick"; o["button"] = E(t.Button); break;
            case LightboxClosedEvent t: o["type"] = "lightboxClosed"; Set(o, "slideId", t.SlideId); break;
            case AnimationCompletedEvent t:
                o["type"] = "animationCompleted"; o["objectId"] = t.ObjectId;
                // An empty AnimationId is treated the same as null, so "animationId" is left out
                // rather than written as an empty string.
                Set(o, "animationId", string.IsNullOrEmpty(t.AnimationId) ? null : t.AnimationId);
                break;
            // The status goes through E, so it publishes as its camelCase name.
            case CourseCompletionChangedEvent t: o["type"] = "courseCompletionChanged"; o["status"] = E(t.Status); break;
            // Text-entry submitted: the typed-answer book-end. Object is the authored text-entry box, Timing
            // its commit cadence, DebounceMs the live-typing trailing quiet window; the runtime fires the event on Return/Tab
            // (EnterOrTab), on focus loss (OnExit) or after the quiet window (AfterTyping).
            case TextEnteredEvent t: o["type"] = "textEntered"; o["objectId"] = t.ObjectId; o["timing"] = E(t.Timing); o["debounce"] = Math.Max(0, t.DebounceMs); break;
            // 3D panorama nav hotspot: the panorama object every per-hotspot instance of
            // this event is scoped to (ObjectId), and the authored hotspot (HotspotId). Both ride the payload so one trigger
            // on the single behavior reaches whichever hotspot was clicked (result continuity). The
            // runtime fires it on the Panorama360State viewed transition to "hotspot:<id>".
            case PanoramaHotspotEvent t: o["type"] = "panoramaHotspot"; o["objectId"] = t.ObjectId; Set(o, "hotspotId", t.HotspotId); break;
            // Unlike mediaCuePointReached, this form carries no objectId, only the cue point id.
            case CuePointReachedEvent t: o["type"] = "cuePointReached"; o["cuePointId"] = t.CuePointId; break;
            // Drag-and-drop gestures: the dragged object (ObjectId) plus the drop
            // targets hit-tested at release (TargetIds); the enums ride as camelCase names.
            case DropEvent t: o["type"] = "drop"; o["objectId"] = t.ObjectId; o["targetIds"] = Ids(t.TargetIds); o["kind"] = E(t.Kind); break;
            // Same payload shape as drop, so the runtime can read both with one field layout.
            case DragOverEvent t: o["type"] = "dragOver"; o["objectId"] = t.ObjectId; o["targetIds"] = Ids(t.TargetIds); o["kind"] = E(t.Kind); break;
            // Drag start carries only the dragged object; targets are known only at drop or
            // drag-over time.
            case DragStartEvent t: o["type"] = "dragStart"; o["objectId"] = t.ObjectId; break;
            // Per-object on-slide transition, boolean-tested by the engine's ObjectOnSlide.
            case ObjectOnSlideEvent t: o["type"] = "objectOnSlide"; o["objectId"] = t.ObjectId; o["kind"] = E(t.Kind); break;
            // Per-object intersect gesture — the drag of ObjectId lands on another instance.
            case IntersectEvent t: o["type"] = "intersect"; o["objectId"] = t.ObjectId; o["otherObjectIds"] = Ids(t.OtherObjectIds); o["kind"] = E(t.Kind); break;
            // Any TriggerEvent subtype without a case here fails the whole publish instead of
            // emitting a partial or untyped event, so each new trigger kind needs its own case
            // above.
            default: throw new NotSupportedException($"Trigger event '{e.GetType().Name}' is not supported by the publisher.");
        }

        // The caller receives the object unparented, so it can be attached into a larger story
        // payload.
        return o;
    }
}
