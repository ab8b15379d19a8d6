/*
 * Lists every id that a trigger's event, action, conditions, else-actions and else-if branches
 * point to, each tagged with a RefKind. It also rebuilds those parts with the ids passed through a
 * map the caller supplies. The Of overloads are lazy iterators that switch on the concrete
 * subtype. The trigger-level Of fans out to the event, action and condition overloads, and the
 * action and condition overloads descend into ValueOperand. The Rewrite overloads cover the same
 * cases with record `with` copies, so a new object carries the mapped ids. Of throws for a subtype
 * it does not know, while Rewrite returns such a subtype unchanged.
 */
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;

namespace NortaRo.Core.Integrity;

/// <summary>
/// Walks every <see cref="TriggerEvent"/> / <see cref="TriggerAction"/> / <see cref="TriggerCondition"/> and reports the ids it references
/// (slides, scenes, layers, objects, choices, cue points, variables), and rebuilds them with those ids swapped through a map.
/// </summary>
public static class TriggerReferences
{
    /// <summary>An id(s) an <i>action</i> references — <see cref="RefKind"/> says what kind.</summary>
    public static IEnumerable<IdRef> Of(TriggerAction action)
    {
        // Because this is an iterator, nothing here runs until the result is enumerated. The
        // NotSupportedException for an unknown action therefore surfaces on the caller's first
        // MoveNext, not at the call to Of.
        switch (action)
        {
            // Required ids are yielded without a check; the cases below that test `is { }` skip a
            // null id instead of reporting it.
            case JumpToSlideAction j: yield return new IdRef(RefKind.Slide, j.SlideId); break;
            case LightboxSlideAction l: yield return new IdRef(RefKind.Slide, l.SlideId); break;
            case JumpToSceneAction j: yield return new IdRef(RefKind.Scene, j.SceneId); break;
            case ShowLayerAction sl: yield return new IdRef(RefKind.Layer, sl.LayerId); break;
            // A hide-layer action may carry no layer id, in which case nothing is yielded.
            case HideLayerAction hl:
                if (hl.LayerId is { } hlLayer) yield return new IdRef(RefKind.Layer, hlLayer);
                break;
            // Yields the object first and then the choice only when it is set, so this action
            // gives one or two refs.
            case ChangeStateAction cs:
                yield return new IdRef(RefKind.Object, cs.ObjectId);
                if (cs.ChoiceId is { } choice)
                    yield return new IdRef(RefKind.Choice, choice);
                break;
            case PlayMediaAction pm: yield return new IdRef(RefKind.Object, pm.ObjectId); break;
            case PauseMediaAction pm: yield return new IdRef(RefKind.Object, pm.ObjectId); break;
            case StopMediaAction sm: yield return new IdRef(RefKind.Object, sm.ObjectId); break;
            // The cue point counts as a reference only when Mode is CuePoint; in any other mode a
            // stored CuePointId is not listed.
            case SeekMediaAction sk:
                yield return new IdRef(RefKind.Object, sk.ObjectId);
                if (sk.Mode == SeekMode.CuePoint && sk.CuePointId is { } cue)
                    yield return new IdRef(RefKind.CuePoint, cue);
                break;
            case PlayAnimationAction pa: yield return new IdRef(RefKind.Object, pa.ObjectId); break;
            case MoveAlongPathAction ma: yield return new IdRef(RefKind.Object, ma.ObjectId); break;
            case RotateModelAction rm: yield return new IdRef(RefKind.Object, rm.ObjectId); break;
            case SetPanoramaViewAction sp: yield return new IdRef(RefKind.Object, sp.ObjectId); break;
            case SetFocusAction sf: yield return new IdRef(RefKind.Object, sf.ObjectId); break;
            case ShowTooltipAction st: yield return new IdRef(RefKind.Object, st.ObjectId); break;
            case HighlightObjectAction ho: yield return new IdRef(RefKind.Object, ho.ObjectId); break;
            // The submitted object is optional; a null ObjectId yields nothing.
            case SubmitInteractionAction si: if (si.ObjectId is { } o2) yield return new IdRef(RefKind.Object, o2); break;
            // Reports the written variable, then recurses into the operand overload for whatever
            // the new value reads; setting score from an operand that names total yields score,
            // then total.
            case AdjustVariableAction av:
                yield return new IdRef(RefKind.Variable, av.VariableName);
                foreach (var r in Of(av.Value)) yield return r;
                break;
            case ResetVariablesAction ra: if (ra.VariableName is { } vn) yield return new IdRef(RefKind.Variable, vn); break;
            // Timeline targets are tagged as layers, for pause, resume and seek alike.
            case PauseTimelineAction pt: if (pt.TargetId is { } t) yield return new IdRef(RefKind.Layer, t); break;
            case ResumeTimelineAction rt: if (rt.TargetId is { } rtTarget) yield return new IdRef(RefKind.Layer, rtTarget); break;
            // Gives up to three refs in this order: target layer, variable, then cue point, the
            // cue point again only in cue-point mode.
            case SeekTimelineAction sk:
                if (sk.TargetId is { } skTarget) yield return new IdRef(RefKind.Layer, skTarget);
                if (sk.VariableName is { } skVariable) yield return new IdRef(RefKind.Variable, skVariable);
                if (sk.Mode == SeekMode.CuePoint && sk.CuePointId is { } skCue) yield return new IdRef(RefKind.CuePoint, skCue);
                break;
            case AdjustMediaAction am: yield return new IdRef(RefKind.Object, am.ObjectId); break;
            case GradeQuestionAction gq: if (gq.ObjectId is { } qo) yield return new IdRef(RefKind.Object, qo); break;
            case ResetQuestionAction rq: if (rq.ObjectId is { } rqo) yield return new IdRef(RefKind.Object, rqo); break;
            case ControlTimerAction ct: yield return new IdRef(RefKind.Object, ct.ObjectId); break;
            case ScrollToObjectAction so: yield return new IdRef(RefKind.Object, so.ObjectId); break;
            // The quiz actions name a result slide only optionally, so each yields zero or one
            // slide ref.
            case RetryQuizAction rq: if (rq.ResultSlideId is { } s) yield return new IdRef(RefKind.Slide, s); break;
            case ReviewQuizAction rqa: if (rqa.ResultSlideId is { } reviewSlide) yield return new IdRef(RefKind.Slide, reviewSlide); break;
            case SubmitResultsAction sra: if (sra.ResultSlideId is { } resultsSlide) yield return new IdRef(RefKind.Slide, resultsSlide); break;
            // These subtypes are listed by name so they pass with no ids instead of reaching the
            // default throw; a new action subtype has to be added here or as a case with ids.
            case NextSlideAction:
            case PreviousSlideAction:
            case CloseLightboxAction:
            case JumpToUrlAction:
            case ExecuteJavaScriptAction:
            case RestartCourseAction:
            case ExitCourseAction:
            case CancelJumpAction:
            case PrintSlideAction:
            case CompleteCourseAction:
            case SendEmailAction:
            case PrintResultsAction:
            case BackgroundAudioAction:
            case PlayerButtonAction:
            case PlayerPanelAction:
            case ToggleTriggerAction:
            case CopyToClipboardAction:
            case DownloadFileAction:
            case XapiStatementAction:
            case PrintCertificateAction:
            case LmsSetValueAction:
            case WaitAction:
            case SetLanguageAction:
                break;                                                      // no ids
            // An unknown subtype fails instead of yielding an empty sequence that would look like
            // an action with no references.
            default: throw new NotSupportedException($"Unhandled action {action.GetType().Name}.");
        }
    }

    /// <summary>An id(s) an <i>event</i> references — the object it's about, the layer / slide / cue point it names, the variable it watches.</summary>
    public static IEnumerable<IdRef> Of(TriggerEvent e)
    {
        // This is the same lazy switch as the action overload, so the throw for an unknown event
        // also happens on enumeration.
        switch (e)
        {
            // Timeline start and end targets are optional and tagged as layers.
            case TimelineStartsEvent ts: if (ts.TargetId is { } startLane) yield return new IdRef(RefKind.Layer, startLane); break;
            case TimelineEndsEvent te: if (te.TargetId is { } endLane) yield return new IdRef(RefKind.Layer, endLane); break;
            case SlideLeaveEvent sl: if (sl.SlideId is { } leftSlide) yield return new IdRef(RefKind.Slide, leftSlide); break;
            case LayerVisibilityEvent lv: if (lv.LayerId is { } layer) yield return new IdRef(RefKind.Layer, layer); break;
            case LightboxClosedEvent lc: if (lc.SlideId is { } lightboxSlide) yield return new IdRef(RefKind.Slide, lightboxSlide); break;
            // This cue point is reported with no object, unlike the media case below.
            case CuePointReachedEvent cp: yield return new IdRef(RefKind.CuePoint, cp.CuePointId); break;
            case InteractionSubmittedEvent isub: if (isub.ObjectId is { } submitted) yield return new IdRef(RefKind.Object, submitted); break;
            case ChoiceSelectionEvent cs:
                yield return new IdRef(RefKind.Object, cs.ObjectId);
                if (cs.ChoiceId is { } choice) yield return new IdRef(RefKind.Choice, choice);
                break;
            // Both ids are required here, so exactly two refs come out: the media object, then its
            // cue point.
            case MediaCuePointReachedEvent mp:
                yield return new IdRef(RefKind.Object, mp.ObjectId);
                yield return new IdRef(RefKind.CuePoint, mp.CuePointId);
                break;
            case VariableChangeEvent vc: yield return new IdRef(RefKind.Variable, vc.VariableName); break;
            // The object ids come from AllObjectIds on the event, each tagged as an object;
            // Rewrite maps this event's ObjectId and OtherObjectIds.
            case StateChangeEvent sc: foreach (var id in sc.AllObjectIds()) yield return new IdRef(RefKind.Object, id); break;
            // The dragged object comes first, then each target in list order; an empty TargetIds
            // yields only the dragged object.
            case DropEvent d: yield return new IdRef(RefKind.Object, d.ObjectId); foreach (var id in d.TargetIds) yield return new IdRef(RefKind.Object, id); break;
            case DragOverEvent dov: yield return new IdRef(RefKind.Object, dov.ObjectId); foreach (var id in dov.TargetIds) yield return new IdRef(RefKind.Object, id); break;
            case ObjectOnSlideEvent oo: yield return new IdRef(RefKind.Object, oo.ObjectId); break;
            // The intersecting object comes first, then every other object in list order.
            case IntersectEvent i: yield return new IdRef(RefKind.Object, i.ObjectId); foreach (var id in i.OtherObjectIds) yield return new IdRef(RefKind.Object, id); break;
            // No primary object here, so an empty ObjectIds list yields nothing.
            case ClickOutsideEvent co: foreach (var id in co.ObjectIds) yield return new IdRef(RefKind.Object, id); break;
            case CourseCompletionChangedEvent: break; // no ids
            // These events share one path: the object comes from GetSourceObjectId, and nothing is
            // yielded when it returns null. Rewrite maps each of them through its ObjectId, with N
            // for SwipeEvent and KeyPressEvent and with R for the rest.
            case ClickEvent:
            case DoubleClickEvent:
            case RightClickEvent:
            case MouseDownEvent:
            case MouseUpEvent:
            case FocusGainedEvent:
            case FocusLostEvent:
            case SwipeEvent:
            case TimerEndsEvent:
            case MediaChangedEvent:
            case HoverEvent:
            case MediaCompletesEvent:
            case KeyPressEvent:
            case SliderChangedEvent:
            case AnimationCompletedEvent:
            case TextEnteredEvent:
            case PanoramaHotspotEvent:
            case DragStartEvent:
                if (e.GetSourceObjectId() is { } source) yield return new IdRef(RefKind.Object, source);
                break;
            case TimeReachedEvent: case BreakpointChangedEvent: case OrientationChangedEvent: case RepeatTimerEvent: case PlayerButtonClickEvent: break; // no ids
            // Like the action overload, this fails on enumeration rather than reporting an unknown
            // event as id-free.
            default: throw new NotSupportedException($"Unhandled event {e.GetType().Name}.");
        }
    }

    /// <summary>An id(s) a <i>condition</i> references.</summary>
    public static IEnumerable<IdRef> Of(TriggerCondition c)
    {
        // Conditions on a variable also report every variable their operands read.
        switch (c)
        {
            // Yields the compared variable, then the variables Value reads, then those of Value2
            // when present; a condition on x whose Value names a and whose Value2 names b gives x,
            // a, b.
            case VariableCondition vc:
                yield return new IdRef(RefKind.Variable, vc.VariableName);
                foreach (var r in Of(vc.Value)) yield return r;
                if (vc.Value2 is { } v2) foreach (var r in Of(v2)) yield return r;
                break;
            // These ids are required, so each of these conditions yields exactly one ref.
            case ObjectStateCondition os: yield return new IdRef(RefKind.Object, os.ObjectId); break;
            case SlideVisitedCondition sv: yield return new IdRef(RefKind.Slide, sv.SlideId); break;
            case SceneVisitedCondition sv: yield return new IdRef(RefKind.Scene, sv.SceneId); break;
            // Only a non-null, non-empty ObjectId is reported.
            case AttemptsCondition ac:
                if (ac.ObjectId is { Length: > 0 } attemptsObject) yield return new IdRef(RefKind.Object, attemptsObject);
                break;
            case BreakpointCondition:
            case TimeOnSlideCondition:
                break;                                                               // no ids
            default: throw new NotSupportedException($"Unhandled condition {c.GetType().Name}.");
        }
    }

    /// <summary>The variables a <see cref="ValueOperand"/> reads — every variable named in its expression, or else its variable name.
    /// A random operand reads none.</summary>
    public static IEnumerable<IdRef> Of(ValueOperand o)
    {
        // A random operand reports no variables, even if an expression or a variable name is also
        // set on it.
        if (o.IsRandom) yield break;
        // An expression takes precedence: when one is present, VariableName is not reported at
        // all.
        if (o.Expression is { } e)
        {
            // Each name ValueExpression.Variables returns becomes a Variable ref, in the order
            // that method returns them.
            foreach (var v in ValueExpression.Variables(e))
                yield return new IdRef(RefKind.Variable, v);
        }
        else if (o.VariableName is { } name)
            yield return new IdRef(RefKind.Variable, name);
    }

    /// <summary>Every id a trigger's event, action, else-actions, conditions and else-if branches reference, each tagged with
    /// where it sits.</summary>
    public static IEnumerable<(TriggerPart Part, int Index, IdRef Ref)> Of(Trigger t)
    {
        // Event and action have no position and use index 0; for an else-action or condition the
        // index is its position in that list.
        foreach (var x in Of(t.Event)) yield return (TriggerPart.Event, 0, x);
        foreach (var x in Of(t.Action)) yield return (TriggerPart.Action, 0, x);
        for (var i = 0; i < t.ElseActions.Count; i++) foreach (var x in Of(t.ElseActions[i])) yield return (TriggerPart.ElseAction, i, x);
        for (var i = 0; i < t.Conditions.Count; i++) foreach (var x in Of(t.Conditions[i])) yield return (TriggerPart.Condition, i, x);
        // For an else-if, Index is the branch position, not the item's place within the branch.
        // All of branch i's condition refs come first, then its action refs, each tagged (ElseIf,
        // i). With two branches where the second checks variable x and jumps to slide s, both refs
        // arrive as (ElseIf, 1, …).
        for (var i = 0; i < t.ElseIfs.Count; i++)
        {
            var eib = t.ElseIfs[i];
            // The method group Of resolves to the condition and action overloads by element type,
            // and the concatenation stays lazy, so an unknown subtype throws only when it is
            // reached.
            foreach (var x in System.Linq.Enumerable.Concat(
                System.Linq.Enumerable.SelectMany(eib.Conditions, Of),
                System.Linq.Enumerable.SelectMany(eib.Actions, Of))) yield return (TriggerPart.ElseIf, i, x);
        }
    }

    /// <summary>Rebuild <paramref name="branches"/> with every nested id swapped via <paramref name="map"/>.</summary>
    public static IReadOnlyList<ElseIfBranch> Rewrite(IReadOnlyList<ElseIfBranch> branches, Func<IdRef, string> map)
        => branches.Select(b => b.Map(a => Rewrite(a, map), c => Rewrite(c, map))).ToList();

    /// <summary>Rebuild <paramref name="a"/> with every nested id swapped via <paramref name="map"/>. Null ids stay null.</summary>
    public static TriggerAction Rewrite(TriggerAction a, Func<IdRef, string> map)
    {
        // R maps a required id. map is called for every such id, including ones it leaves
        // unchanged, and must return a string for each.
        string R(RefKind k, string id) => map(new(k, id));
        // N keeps null as null without calling map, so an optional id that was absent stays absent
        // after rewriting.
        string? N(RefKind k, string? id) => id is null ? null : map(new(k, id));
        // Each case copies the record with `with` and replaces only the id fields, so other
        // settings carry over. For example, a JumpToSlideAction with SlideId s1 and a map sending
        // (Slide, s1) to s2 becomes a new JumpToSlideAction with SlideId s2. AdjustVariableAction
        // also rewrites its operand through the ValueOperand overload. Unmatched subtypes come
        // back as the same instance.
        return a switch
        {
            JumpToSlideAction x => x with { SlideId = R(RefKind.Slide, x.SlideId) },
            LightboxSlideAction x => x with { SlideId = R(RefKind.Slide, x.SlideId) },
            JumpToSceneAction x => x with { SceneId = R(RefKind.Scene, x.SceneId) },
            ShowLayerAction x => x with { LayerId = R(RefKind.Layer, x.LayerId) },
            HideLayerAction x => x with { LayerId = N(RefKind.Layer, x.LayerId) },
            ChangeStateAction x => x with { ObjectId = R(RefKind.Object, x.ObjectId), ChoiceId = N(RefKind.Choice, x.ChoiceId) },
            PlayMediaAction x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            PauseMediaAction x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            StopMediaAction x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            AdjustMediaAction x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            SeekMediaAction x => x with { ObjectId = R(RefKind.Object, x.ObjectId), CuePointId = N(RefKind.CuePoint, x.CuePointId) },
            PlayAnimationAction x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            MoveAlongPathAction x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            RotateModelAction x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            SetPanoramaViewAction x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            SetFocusAction x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            ShowTooltipAction x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            HighlightObjectAction x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            SubmitInteractionAction x => x with { ObjectId = N(RefKind.Object, x.ObjectId) },
            GradeQuestionAction x => x with { ObjectId = N(RefKind.Object, x.ObjectId) },
            ResetQuestionAction x => x with { ObjectId = N(RefKind.Object, x.ObjectId) },
            ControlTimerAction x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            ScrollToObjectAction x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            RetryQuizAction x => x with { ResultSlideId = N(RefKind.Slide, x.ResultSlideId) },
            ReviewQuizAction x => x with { ResultSlideId = N(RefKind.Slide, x.ResultSlideId) },
            SubmitResultsAction x => x with { ResultSlideId = N(RefKind.Slide, x.ResultSlideId) },
            AdjustVariableAction x => x with { VariableName = R(RefKind.Variable, x.VariableName), Value = Rewrite(x.Value, map) },
            ResetVariablesAction x => x with { VariableName = N(RefKind.Variable, x.VariableName) },
            PauseTimelineAction x => x with { TargetId = N(RefKind.Layer, x.TargetId) },
            ResumeTimelineAction x => x with { TargetId = N(RefKind.Layer, x.TargetId) },
            SeekTimelineAction x => x with { TargetId = N(RefKind.Layer, x.TargetId), VariableName = N(RefKind.Variable, x.VariableName), CuePointId = N(RefKind.CuePoint, x.CuePointId) },
            _ => a, // id-free actions (NextSlide, …) — and an unhandled subtype, which Of(TriggerAction) flags loudly anyway
        };
    }

    /// <summary>Rebuild <paramref name="e"/> with every nested id swapped via <paramref name="map"/>.</summary>
    public static TriggerEvent Rewrite(TriggerEvent e, Func<IdRef, string> map)
    {
        // These are the same R and N helpers as in the action overload: R always calls map, and N
        // skips it for null.
        string R(RefKind k, string id) => map(new(k, id));
        string? N(RefKind k, string? id) => id is null ? null : map(new(k, id));
        // RL maps every id of a list, in order, into a new list, so the count is kept and an empty
        // list stays empty.
        IReadOnlyList<string> RL(RefKind k, IReadOnlyList<string> ids) => ids.Select(i => map(new(k, i))).ToList();
        // The cases follow Of(TriggerEvent), except that the single-object events are mapped by
        // their ObjectId here rather than through GetSourceObjectId. Anything unmatched, such as
        // TimeReachedEvent, is returned as is.
        return e switch
        {
            TimelineStartsEvent x => x with { TargetId = N(RefKind.Layer, x.TargetId) },
            TimelineEndsEvent x => x with { TargetId = N(RefKind.Layer, x.TargetId) },
            SlideLeaveEvent x => x with { SlideId = N(RefKind.Slide, x.SlideId) },
            LayerVisibilityEvent x => x with { LayerId = N(RefKind.Layer, x.LayerId) },
            LightboxClosedEvent x => x with { SlideId = N(RefKind.Slide, x.SlideId) },
            CuePointReachedEvent x => x with { CuePointId = R(RefKind.CuePoint, x.CuePointId) },
            MediaCuePointReachedEvent x => x with { ObjectId = R(RefKind.Object, x.ObjectId), CuePointId = R(RefKind.CuePoint, x.CuePointId) },
            VariableChangeEvent x => x with { VariableName = R(RefKind.Variable, x.VariableName) },
            StateChangeEvent x => x with { ObjectId = R(RefKind.Object, x.ObjectId), OtherObjectIds = RL(RefKind.Object, x.OtherObjectIds) },
            DropEvent x => x with { ObjectId = R(RefKind.Object, x.ObjectId), TargetIds = RL(RefKind.Object, x.TargetIds) },
            DragOverEvent x => x with { ObjectId = R(RefKind.Object, x.ObjectId), TargetIds = RL(RefKind.Object, x.TargetIds) },
            IntersectEvent x => x with { ObjectId = R(RefKind.Object, x.ObjectId), OtherObjectIds = RL(RefKind.Object, x.OtherObjectIds) },
            ObjectOnSlideEvent x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            ClickOutsideEvent x => x with { ObjectIds = RL(RefKind.Object, x.ObjectIds) },
            ClickEvent x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            DoubleClickEvent x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            RightClickEvent x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            MouseDownEvent x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            MouseUpEvent x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            FocusGainedEvent x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            DragStartEvent x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            FocusLostEvent x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            SwipeEvent x => x with { ObjectId = N(RefKind.Object, x.ObjectId) },
            TimerEndsEvent x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            MediaChangedEvent x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            HoverEvent x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            MediaCompletesEvent x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            KeyPressEvent x => x with { ObjectId = N(RefKind.Object, x.ObjectId) },
            SliderChangedEvent x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            AnimationCompletedEvent x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            TextEnteredEvent x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            PanoramaHotspotEvent x => x with { ObjectId = R(RefKind.Object, x.ObjectId) },
            InteractionSubmittedEvent x => x with { ObjectId = N(RefKind.Object, x.ObjectId) },
            ChoiceSelectionEvent x => x with { ObjectId = R(RefKind.Object, x.ObjectId), ChoiceId = N(RefKind.Choice, x.ChoiceId) },
            _ => e,
        };
    }

    /// <summary>Rebuild <paramref name="c"/> with every nested id swapped via <paramref name="map"/> — same id → new-id shape as the event/action overloads.</summary>
    public static TriggerCondition Rewrite(TriggerCondition c, Func<IdRef, string> map)
        => c switch
        {
            VariableCondition x => x with { VariableName = map(new(RefKind.Variable, x.VariableName)), Value = Rewrite(x.Value, map), Value2 = x.Value2 is null ? null : Rewrite(x.Value2, map) },
            ObjectStateCondition x => x with { ObjectId = map(new(RefKind.Object, x.ObjectId)) },
            SlideVisitedCondition x => x with { SlideId = map(new(RefKind.Slide, x.SlideId)) },
            SceneVisitedCondition x => x with { SceneId = map(new(RefKind.Scene, x.SceneId)) },
            AttemptsCondition x when x.ObjectId is { } oid => x with { ObjectId = map(new(RefKind.Object, oid)) },
            _ => c, // id-free conditions — an unhandled subtype, which Of(TriggerCondition) flags loudly anyway
        };

    /// <summary>Rebuild a <see cref="ValueOperand"/> with its variable name, or every variable its expression references, swapped via
    /// <paramref name="map"/>. An operand with neither is returned as it is.</summary>
    public static ValueOperand Rewrite(ValueOperand o, Func<IdRef, string> map)
    {
        // An expression is renamed one variable at a time via ValueExpression.RenameVariables,
        // each name going to map as a Variable ref; VariableName is then left untouched, which
        // matches the precedence Of uses.
        if (o.Expression is { } rawExpr) return o with { Expression = ValueExpression.RenameVariables(rawExpr, v => map(new(RefKind.Variable, v))) };
        // Without an expression, only a non-null VariableName is mapped. IsRandom is not checked
        // here, so a random operand that has a name still gets that name mapped.
        return o.VariableName is { } rawName ? o with { VariableName = map(new(RefKind.Variable, rawName)) } : o;
    }
}
