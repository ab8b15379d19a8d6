/*
 * Turns triggers, their events, actions and conditions into English sentences by pattern matching
 * on each concrete type, filling in names looked up from the project and falling back to "?" when
 * an id does not resolve. Unknown action, event and condition types fall back to their type name.
 * Two thread-static settings shape the lookups: an index and a preferred slide. Each is installed
 * by a method that returns a disposable scope, and disposing the scope restores the previous
 * value, so scopes nest when they are disposed in reverse order. Object and layer lookups try the
 * preferred slide first, then the index if it was built from the same project instance, then a
 * scan of the project.
 */
using System.Globalization;
using System.Linq;
using NortaRo.Core.Media;
using NortaRo.Core.Model;
using NortaRo.Core.Models3D;

namespace NortaRo.Core.Runtime;

/// <summary>Plain-language descriptions of triggers, actions and conditions.</summary>
/// <remarks>
/// <para>Lookups of slide, scene, layer and object names go through a <see cref="ProjectIndex"/> that the caller
/// installs with <see cref="UseIndex"/> when it was built from the same project; without one each lookup scans
/// the project.</para>
/// <para><see cref="PreferSlide"/> makes objects and layers resolve against one slide first.</para>
/// </remarks>
public static class TriggerDescriber
{
    /// <summary>
    /// Because the field is ThreadStatic, each thread sees its own value, and it starts null on
    /// every thread. The index is consulted only when its Project is the very same instance as the
    /// project being described.
    /// </summary>
    [ThreadStatic] private static ProjectIndex? s_index;
    /// <summary>
    /// Holds the lazily cached lookup for the preferred slide. Null means there is no preference,
    /// and lookups go straight to the index or the project.
    /// </summary>
    [ThreadStatic] private static NearSlide? s_near;

    /// <summary>Installs <paramref name="index"/> (built from the same project) for the duration of the returned scope.</summary>
    public static IDisposable UseIndex(ProjectIndex index)
    {
        // The previous value is captured so that disposing the scope restores it rather than
        // clearing it, which lets nested UseIndex scopes unwind correctly. Disposing an outer
        // scope before an inner one would leave the outer scope's previous value in place.
        var previous = s_index;
        s_index = index;
        // The restore lambda writes the thread-static field of whichever thread calls Dispose, so
        // the scope must be disposed on the thread that opened it.
        return new Scope(() => s_index = previous);
    }

    /// <summary>
    /// For the duration of the returned scope, objects and layers are looked up on <paramref name="slide"/>
    /// before the rest of the project.
    /// </summary>
    public static IDisposable PreferSlide(Slide? slide)
    {
        var previous = s_near;
        // Each call creates a fresh NearSlide, so its caches start empty and are built from the
        // slide as it is at the first lookup. A null slide removes the preference for the length
        // of the scope.
        s_near = slide is null ? null : new NearSlide(slide);
        return new Scope(() => s_near = previous);
    }

    /// <summary>The object with that id on the slide <see cref="PreferSlide"/> is describing, for callers that already know it.</summary>
    public static SlideObject? NearObject(string id) => s_near?.Object(id);

    /// <summary>
    /// The reference check means an index built from a different Project instance is ignored, and
    /// the lookup falls back to scanning p.
    /// </summary>
    private static ProjectIndex? IndexFor(Project p) => s_index is { } i && ReferenceEquals(i.Project, p) ? i : null;

    /// <summary>
    /// Slide and scene lookups never consult the preferred slide, only the index or the project.
    /// </summary>
    private static Slide? LookupSlide(string id, Project p) =>
        IndexFor(p) is { } i ? i.FindSlide(id) : p.FindSlide(id);

    private static Scene? LookupScene(string id, Project p) =>
        IndexFor(p) is { } i ? i.FindScene(id) : p.FindScene(id);

    /// <summary>
    /// Because of the ?? operator, an id that is not on the preferred slide falls through to the
    /// index, or to the project scan when no matching index is installed.
    /// </summary>
    private static Layer? LookupLayer(string id, Project p) =>
        s_near?.Layer(id) ?? (IndexFor(p) is { } i ? i.FindLayer(id) : p.FindLayer(id));

    /// <summary>
    /// Objects resolve in the same order as layers: preferred slide, then matching index, then
    /// project scan.
    /// </summary>
    private static SlideObject? LookupObject(string id, Project p) =>
        s_near?.Object(id) ?? (IndexFor(p) is { } i ? i.FindObject(id) : p.FindObject(id));

    // ---- Actions -----------------------------------------------------------

    /// <summary>Human readable description of a trigger: "Action when Event [if conditions]".</summary>
    public static string Describe(Trigger trigger, Project project)
    {
        // For example, this produces "Jump to next slide when the user clicks Start". Action texts
        // begin with a capital letter and event texts begin in lower case, which is what makes the
        // sentence read naturally.
        var text = $"{DescribeAction(trigger.Action, project)} when {DescribeEvent(trigger.Event, project)}";
        // ElseIf branches and else actions are rendered only when the main trigger has conditions,
        // so a trigger without conditions shows none of its else parts.
        if (trigger.Conditions.Count > 0) text += $" if {DescribeConditions(trigger.Conditions, project)}";
        if (trigger.Conditions.Count > 0)
            foreach (var branch in trigger.ElseIfs)
                text += $" else {DescribeElseIf(branch, project)}";
        // Each else action is lower-cased and joined with ", then ", for example "else show layer
        // Help, then jump to next slide".
        if (trigger.Conditions.Count > 0 && trigger.ElseActions.Count > 0)
            text += " else " + string.Join(", then ", trigger.ElseActions.Select(a => Lower(DescribeAction(a, project))));
        // The "(disabled)" suffix is appended last, after any condition and else text.
        return trigger.Enabled ? text : text + " (disabled)";
    }

    /// <summary>Description of one "If ... then ..." branch.</summary>
    public static string DescribeElseIf(ElseIfBranch branch, Project project) =>
        $"{(branch.Conditions.Count == 0 ? "always" : "if " + DescribeConditions(branch.Conditions, project))}: "
        + (branch.Actions.Count == 0
            ? "do nothing"
            : string.Join(", then ", branch.Actions.Select(a => Lower(DescribeAction(a, project)))));

    /// <summary>
    /// Arms are tested in order, so the more specific arms must stay above the general ones.
    /// ChangeStateAction with a ChoiceId comes before the plain form, and the filtered Retry/Review
    /// arm comes before the plain Retry and Review arms. Add reads as list wording only when the
    /// variable's type is List. Otherwise it takes the default arm, where Add on Score with value 5
    /// gives "Add Score + 5". Volumes are clamped to 0–100 and shown whole, so 150 becomes "100%",
    /// and speeds are clamped to 0.25–4. Numbers in interpolated strings use the current culture.
    /// </summary>
    public static string DescribeAction(TriggerAction action, Project project) => action switch
    {
        JumpToSlideAction a => $"Jump to slide {SlideName(a.SlideId, project)}",
        JumpToSceneAction a => $"Jump to scene {LookupScene(a.SceneId, project)?.Name ?? "?"}",
        NextSlideAction => "Jump to next slide",
        PreviousSlideAction => "Jump to previous slide",
        ShowLayerAction a => $"Show layer {LookupLayer(a.LayerId, project)?.Name ?? "?"}",
        HideLayerAction a => a.LayerId is null ? "Hide this layer" : $"Hide layer {LookupLayer(a.LayerId, project)?.Name ?? "?"}",
        ChangeStateAction { ChoiceId: not null } a => $"Change state of choice {ChoiceName(a.ChoiceId, project)} of {ObjName(a.ObjectId, project)} to {a.StateName}",
        ChangeStateAction a => $"Change state of {ObjName(a.ObjectId, project)} to {a.StateName}",
        AdjustVariableAction a => a.Operation switch
        {
            VariableOperation.Toggle => $"Toggle {a.VariableName}",
            VariableOperation.Clear => $"Clear list {a.VariableName}",
            VariableOperation.Shuffle => $"Shuffle list {a.VariableName}",
            VariableOperation.Remove => $"Remove {a.Value} from list {a.VariableName}",
            VariableOperation.RemoveAt => $"Remove item {a.Index?.ToString() ?? "?"} of list {a.VariableName}",
            VariableOperation.SetAt => $"Set item {a.Index?.ToString() ?? "?"} of list {a.VariableName} to {a.Value}",
            VariableOperation.Add when VariableOperators.TypeOf(project, a.VariableName).GetValueOrDefault() == VariableType.List
                => $"Add {a.Value} to list {a.VariableName}",
            _ => $"{a.Operation} {a.VariableName} {OpWord(a.Operation)} {a.Value}",
        },
        ResetVariablesAction a => a.VariableName is { } name ? $"Reset {name} to its initial value" : "Reset all variables to their initial values",
        PlayMediaAction a => $"Play media {ObjName(a.ObjectId, project)}",
        PauseMediaAction a => $"Pause media {ObjName(a.ObjectId, project)}",
        StopMediaAction a => $"Stop media {ObjName(a.ObjectId, project)}",
        SeekMediaAction a => $"Seek media {ObjName(a.ObjectId, project)} to {MediaSeekText(a, project)}",
        PlayAnimationAction a => $"Play animation on {ObjName(a.ObjectId, project)}",
        MoveAlongPathAction a => $"Move {ObjName(a.ObjectId, project)} along path",
        RotateModelAction a => $"Rotate 3D model {ObjName(a.ObjectId, project)} to {RotateTarget(a)}",
        SetPanoramaViewAction a => $"Turn 360° view of {ObjName(a.ObjectId, project)} to {PanoramaTarget(a)}",
        LightboxSlideAction a => $"Lightbox slide {SlideName(a.SlideId, project)}",
        CloseLightboxAction => "Close lightbox",
        SubmitInteractionAction a => a.ObjectId is null ? "Submit interaction" : $"Submit interaction {ObjName(a.ObjectId, project)}",
        JumpToUrlAction a => $"Jump to URL {a.Url}",
        ExecuteJavaScriptAction => "Execute JavaScript",
        PauseTimelineAction a => a.TargetId is null ? "Pause this timeline" : $"Pause timeline of {TargetName(a.TargetId, project)}",
        ResumeTimelineAction a => a.TargetId is null ? "Resume this timeline" : $"Resume timeline of {TargetName(a.TargetId, project)}",
        SeekTimelineAction a => $"Seek {(a.TargetId is null ? "this timeline" : $"timeline of {TargetName(a.TargetId, project)}")} to {SeekText(a, project)}{a.Then switch { SeekPlayback.Play => " and play", SeekPlayback.Pause => " and pause", _ => "" }}",
        SetFocusAction a => $"Set focus to {ObjName(a.ObjectId, project)}",
        RetryQuizAction or ReviewQuizAction when ResultBreakdownText.IsFiltered(action) => ResultBreakdownText.Describe(action, project),
        RetryQuizAction a => a.ResultSlideId is { } id ? $"Retry quiz of results slide {SlideName(id, project)}" : "Retry quiz",
        ReviewQuizAction a => a.ResultSlideId is { } id ? $"Review quiz of results slide {SlideName(id, project)}" : "Review quiz",
        CopyToClipboardAction a => $"Copy \"{a.Text}\" to the clipboard",
        DownloadFileAction a => $"Download {ResourceName(a.ResourceId, project)}",
        XapiStatementAction a => $"Send the xAPI statement \"{(string.IsNullOrWhiteSpace(a.Verb) ? "experienced" : a.Verb.Trim())}\"" + (string.IsNullOrWhiteSpace(a.ActivityId) ? " about this slide" : $" about {a.ActivityId.Trim()}"),
        GradeQuestionAction a =>
            (a.ObjectId is null ? "Grade the questions on the slide" : $"Grade question {ObjName(a.ObjectId, project)}")
            + (a.ShowFeedback ? " with feedback" : ""),
        ResetQuestionAction a => a.ObjectId is null ? "Reset the questions on the slide" : $"Reset question {ObjName(a.ObjectId, project)}",
        PrintCertificateAction a => "Print a certificate of completion" + (a.OnlyWhenPassed ? " (when passed)" : ""),
        ControlTimerAction a => $"{a.Operation} timer {ObjName(a.ObjectId, project)}",
        ScrollToObjectAction a => $"Scroll to {ObjName(a.ObjectId, project)}",
        LmsSetValueAction a => a.Field == LmsField.DataElement
            ? $"Set LMS {(string.IsNullOrWhiteSpace(a.Element) ? "?" : a.Element)} to \"{a.Value}\""
            : $"Set LMS {a.Field.ToString().ToLowerInvariant()} to \"{a.Value}\"",
        ToggleTriggerAction a => $"{a.Operation} the trigger \"{TriggerName(a.TriggerId, project)}\"",
        PlayerPanelAction a => a.Panel == PlayerPanel.FullScreen
            ? a.Operation switch { PanelOperation.Open => "Enter full screen", PanelOperation.Close => "Exit full screen", _ => "Toggle full screen" }
            : a.Panel == PlayerPanel.Captions
                ? a.Operation switch { PanelOperation.Open => "Turn captions on", PanelOperation.Close => "Turn captions off", _ => "Toggle captions" }
                : $"{a.Operation} the {a.Panel switch { PlayerPanel.Menu => "menu", PlayerPanel.Transcript => "transcript", _ => a.Panel.ToString().ToLowerInvariant() + " panel" }}",
        AdjustMediaAction a => a.Adjustment switch
        {
            MediaAdjustment.SetVolume => $"Set the volume of {ObjName(a.ObjectId, project)} to {Math.Clamp(a.Volume, 0d, 100d):0}%",
            MediaAdjustment.Mute => $"Mute {ObjName(a.ObjectId, project)}",
            MediaAdjustment.Unmute => $"Unmute {ObjName(a.ObjectId, project)}",
            MediaAdjustment.ToggleMute => $"Mute or unmute {ObjName(a.ObjectId, project)}",
            _ => $"Set the speed of {ObjName(a.ObjectId, project)} to {Math.Clamp(a.Speed, .25d, 4d):0.##}x",
        },
        PlayerButtonAction a =>
            (a.Enabled ? "Enable" : "Disable") + " the player's " +
            (a.Control switch { PlayerControl.Navigation => "Next and Previous buttons", PlayerControl.Menu => "menu", _ => a.Control + " button" }),
        BackgroundAudioAction a => a.Operation switch
        {
            BackgroundAudioOperation.Play => "Play background audio",
            BackgroundAudioOperation.Stop => "Stop background audio",
            BackgroundAudioOperation.NextTrack => "Play the next background audio track",
            BackgroundAudioOperation.SetTrack => $"Play background audio track {Math.Max(1, a.Track)}",
            BackgroundAudioOperation.SetVolume => $"Set background audio volume to {Math.Clamp(a.Volume, 0d, 100d):0}%",
            _ => "Pause background audio",
        },
        PrintResultsAction a => "Print quiz results" + (a.IncludeQuestions ? (a.ShowCorrectAnswers ? " with answers and correct answers" : " with answers") : string.Empty),
        RestartCourseAction => "Restart course",
        ExitCourseAction => "Exit course",
        CancelJumpAction => "Cancel the jump (stay on this slide)",
        SubmitResultsAction a => a.ResultSlideId is { } id ? $"Submit results of results slide {SlideName(id, project)}" : "Submit results",
        PrintSlideAction => "Print the slide",
        WaitAction a => $"Wait {TriggerExecutor.WaitSeconds(a.Seconds):0.##} s",
        SetLanguageAction a => $"Set the language to {(string.IsNullOrWhiteSpace(a.Language) ? "?" : LanguageName(a.Language.Trim()))}",
        SendEmailAction a => $"Send an email to {(string.IsNullOrWhiteSpace(a.To) ? "?" : a.To)}"
            + (string.IsNullOrWhiteSpace(a.Subject) ? "" : $" about \"{a.Subject}\""),
        ShowTooltipAction a => $"Show the tooltip of {ObjName(a.ObjectId, project)}",
        HighlightObjectAction a => $"Highlight {ObjName(a.ObjectId, project)}",
        CompleteCourseAction a =>
            a.Status == CourseCompletionStatus.Completed ? "Complete course"
            : $"Complete course as {a.Status.ToString().ToLowerInvariant()}",
        _ => action.GetType().Name,
    };

    // ---- Events ------------------------------------------------------------

    public static string DescribeEvent(TriggerEvent e, Project project) => e switch
    {
        TimelineStartsEvent a => a.TargetId is null ? "the timeline starts" : $"the timeline starts on {TargetName(a.TargetId, project)}",
        TimelineEndsEvent a => a.TargetId is null ? "the timeline ends" : $"the timeline ends on {TargetName(a.TargetId, project)}",
        TimeReachedEvent a => $"the timeline reaches {a.Time:0.##}s",
        CuePointReachedEvent a => $"the timeline reaches cue point {CueName(a.CuePointId, project)}",
        SliderChangedEvent a => $"slider {ObjName(a.ObjectId, project)} changes",
        ChoiceSelectionEvent a => $"the user {(a.Selected ? "selects" : "deselects")} {(a.ChoiceId is null ? "a choice" : $"choice {ChoiceName(a.ChoiceId, project)}")} of {ObjName(a.ObjectId, project)}",
        InteractionSubmittedEvent a => a.ObjectId is null ? "an interaction is submitted" : $"{ObjName(a.ObjectId, project)} is submitted",
        MediaCuePointReachedEvent a => $"media {ObjName(a.ObjectId, project)} reaches cue point {CueName(a.CuePointId, project)}",
        LayerVisibilityEvent a => $"{(a.LayerId is null ? "this layer" : $"layer {TargetName(a.LayerId, project)}")} is {(a.Shown ? "shown" : "hidden")}",
        BreakpointChangedEvent a => a.Breakpoint is { } breakpoint ? $"the screen becomes {breakpoint}" : "the screen size (breakpoint) changes",
        OrientationChangedEvent a => a.Orientation is { } orientation ? $"the screen turns to {orientation.ToString().ToLowerInvariant()}" : "the screen orientation changes",
        PlayerButtonClickEvent a => $"the user clicks the {a.Button} button",
        LightboxClosedEvent a => a.SlideId is null ? "a lightbox closes" : $"lightbox {SlideName(a.SlideId, project)} closes",
        SlideLeaveEvent a => a.SlideId is null ? "the user leaves the slide" : $"the user leaves slide {SlideName(a.SlideId, project)}",
        DoubleClickEvent a => $"the user double-clicks {ObjName(a.ObjectId, project)}",
        RightClickEvent a => $"the user right-clicks {ObjName(a.ObjectId, project)}",
        MouseDownEvent a => $"the user presses the mouse on {ObjName(a.ObjectId, project)}",
        MouseUpEvent a => $"the user releases the mouse from {ObjName(a.ObjectId, project)}",
        FocusGainedEvent a => $"{ObjName(a.ObjectId, project)} gains focus",
        FocusLostEvent a => $"{ObjName(a.ObjectId, project)} loses focus",
        DragStartEvent a => $"the user starts dragging {ObjName(a.ObjectId, project)}",
        DragOverEvent a => $"the user drags {ObjName(a.ObjectId, project)} {(a.Kind == DragOverKind.DraggedOver ? "over" : "out of")} {(a.TargetIds.Count == 0 ? "any of its drop targets" : Names(a.TargetIds, project))}",
        RepeatTimerEvent a => $"every {Math.Max(0.1, a.IntervalSeconds):0.##}s{(a.Repeat <= 0 ? "" : $" ({a.Repeat} times)")}",
        TimerEndsEvent a => $"timer {ObjName(a.ObjectId, project)} ends",
        SwipeEvent a => $"the user swipes {a.Direction.ToString().ToLowerInvariant()}{(a.ObjectId is null ? "" : $" on {ObjName(a.ObjectId, project)}")}",
        ClickOutsideEvent a => $"the user clicks outside {Names(a.ObjectIds, project)}",
        DropEvent a => $"the user drops {ObjName(a.ObjectId, project)} {(a.Kind == DropKind.DroppedOn ? "on" : "outside")} {Names(a.TargetIds, project)}",
        ObjectOnSlideEvent a => $"{ObjName(a.ObjectId, project)} {(a.Kind == OnSlideKind.Enters ? "enters" : "leaves")} the slide",
        IntersectEvent a => $"{ObjName(a.ObjectId, project)} {(a.Kind == IntersectKind.Begins ? "intersects" : "stops intersecting")} {Names(a.OtherObjectIds, project)}",
        ClickEvent a => $"the user clicks {ObjName(a.ObjectId, project)}",
        HoverEvent a => $"the user hovers over {ObjName(a.ObjectId, project)}",
        StateChangeEvent a => a.OtherObjectIds.Count != 0
            ? $"the state of {a.Match.ToString().ToLowerInvariant()} of {Names(a.AllObjectIds().ToList(), project)} {(a.Becomes ? "is" : "is no longer")} {a.StateName}"
            : $"the state of {ObjName(a.ObjectId, project)} {(a.Becomes ? "is" : "is no longer")} {a.StateName}",
        VariableChangeEvent a => $"{a.VariableName} changes",
        MediaCompletesEvent a => $"media {ObjName(a.ObjectId, project)} completes",
        MediaChangedEvent a => a.Change switch
        {
            MediaChange.Seek => $"the user seeks in {ObjName(a.ObjectId, project)}",
            MediaChange.Speed => $"the user changes the speed of {ObjName(a.ObjectId, project)}",
            MediaChange.Volume => $"the user changes the volume of {ObjName(a.ObjectId, project)}",
            _ => $"the user seeks or changes the speed or volume of {ObjName(a.ObjectId, project)}",
        },
        AnimationCompletedEvent a => string.IsNullOrEmpty(a.AnimationId) ? $"an animation of {ObjName(a.ObjectId, project)} completes" : $"animation {a.AnimationId} of {ObjName(a.ObjectId, project)} completes",
        CourseCompletionChangedEvent a => a.Status == CompletionStatusFilter.Any ? "the course completion status changes" : $"the course becomes {a.Status.ToString().ToLowerInvariant()}",
        PanoramaHotspotEvent a => $"the user clicks {(a.HotspotId is null ? "a hotspot" : $"hotspot {HotspotName(a, project)}")} of {ObjName(a.ObjectId, project)}",
        TextEnteredEvent a => a.Timing == TextEntryTiming.OnChange ? $"the user finishes entering text in {ObjName(a.ObjectId, project)}" : $"the user types in {ObjName(a.ObjectId, project)} (after {a.DebounceMs} ms)",
        KeyPressEvent a => $"the user presses {KeyCombo(a)}{(a.ObjectId is null ? "" : $" on {ObjName(a.ObjectId, project)}")}",
        _ => e.GetType().Name,
    };

    // ---- Conditions --------------------------------------------------------

    public static string DescribeConditions(IReadOnlyList<TriggerCondition> conditions, Project project) =>
        string.Join(" ", conditions.Select((c, i) =>
            (i > 0 ? c.Logic.ToString().ToUpperInvariant() + " " : "")
            + new string('(', Math.Max(0, c.OpenGroups))
            + DescribeCondition(c, project)
            + new string(')', Math.Max(0, c.CloseGroups))));

    /// <summary>
    /// The Between and IsEmpty arms sit above the general VariableCondition arm so they do not get
    /// an operator symbol. A missing Value2 repeats Value, so Between with Value 5 reads "Score is
    /// between 5 and 5". Scene names here come from project.FindScene directly, without the
    /// installed index.
    /// </summary>
    public static string DescribeCondition(TriggerCondition c, Project project) => c switch
    {
        VariableCondition { Operator: CompareOperator.Between or CompareOperator.NotBetween } v =>
            $"{LeftText(v)} {(v.Operator == CompareOperator.Between ? "is between" : "is not between")} {v.Value} and {v.Value2 ?? v.Value}",
        VariableCondition { Operator: CompareOperator.IsEmpty or CompareOperator.IsNotEmpty } v =>
            $"{LeftText(v)} {(v.Operator == CompareOperator.IsEmpty ? "is empty" : "is not empty")}",
        VariableCondition v => $"{LeftText(v)} {OpSymbol(v.Operator)} {v.Value}{(v.MatchCase ? " (match case)" : "")}",
        ObjectStateCondition e => $"state of {ObjName(e.ObjectId, project)} {(e.Negate ? "is not" : "is")} {e.StateName}",
        SlideVisitedCondition s => $"slide {SlideName(s.SlideId, project)} {(s.Negate ? "has not been" : "has been")} visited",
        SceneVisitedCondition s => $"scene {project.FindScene(s.SceneId)?.Name ?? "?"} {(s.Negate ? "has not been" : "has been")} visited",
        AttemptsCondition a => $"{(a.ObjectId is null ? "quiz attempts" : $"attempts on {ObjName(a.ObjectId, project)}")} {OpSymbol(a.Operator)} {a.Count:0.##}",
        BreakpointCondition b => $"the screen {(b.Negate ? "is not" : "is")} {b.Breakpoint}",
        TimeOnSlideCondition t => $"time on slide {OpSymbol(t.Operator)} {t.Seconds:0.##}s",
        _ => c.GetType().Name,
    };

    // ---- Lookups -----------------------------------------------------------

    static string TriggerName(string id, Project p)
    {
        // Every layer of every slide is scanned, and the first trigger with the id wins. The
        // target is described by its action and event only, without conditions or enabled state. A
        // target that is itself a ToggleTriggerAction is named "toggle trigger" instead of being
        // described, which stops a toggle that targets itself, or another toggle, from recursing
        // through DescribeAction without end.
        foreach (var slide in p.AllSlides())
            foreach (var layer in slide.AllLayers())
                foreach (var trigger in layer.Triggers)
                    if (trigger.Id == id)
                        return trigger.Action is ToggleTriggerAction
                            ? "toggle trigger"
                            : $"{DescribeAction(trigger.Action, p)} when {DescribeEvent(trigger.Event, p)}";
        // Returns "?" when no trigger has the id, as the other lookups do.
        return "?";
    }

    /// <summary>
    /// The resources are searched linearly and the first id match is used. A missing resource or a
    /// null title gives "?".
    /// </summary>
    static string ResourceName(string id, Project p) => p.Resources.FirstOrDefault(r => r.Id == id)?.Title ?? "?";
    /// <summary>
    /// An unresolved slide id gives "?".
    /// </summary>
    static string SlideName(string id, Project p) => LookupSlide(id, p)?.Name ?? "?";
    /// <summary>
    /// An unresolved object id gives "?". The object may come from the preferred slide even when
    /// another object with the same id exists elsewhere.
    /// </summary>
    static string ObjName(string id, Project p) => LookupObject(id, p)?.Name ?? "?";

    static string ChoiceName(string id, Project p)
    {
        // Choices are found by scanning quiz questions across all scenes' slides, without the
        // preferred slide or the index, and the first choice with the id wins.
        var text = p.Scenes
            .SelectMany(s => s.Slides)
            .SelectMany(s => s.AllObjects())
            .OfType<QuizQuestionObject>()
            .SelectMany(q => q.Choices)
            .FirstOrDefault(c => c.Id == id)?.Text;
        // Found text is wrapped in quotes. A missing, empty or whitespace-only text gives "?".
        return string.IsNullOrWhiteSpace(text) ? "?" : $"\"{text}\"";
    }

    static string HotspotName(PanoramaHotspotEvent e, Project p)
    {
        // The object's type decides where its hotspots live. Any other type, or an unresolved
        // object, leaves label null.
        var label = LookupObject(e.ObjectId, p) switch
        {
            IPanoramaView pano => pano.Hotspots.FirstOrDefault(h => h.Id == e.HotspotId)?.Label,
            Model3DObject model => model.Hotspots.FirstOrDefault(h => h.Id == e.HotspotId)?.Label,
            _ => null,
        };
        // A blank or missing label gives "?", and a found label is quoted.
        return string.IsNullOrWhiteSpace(label) ? "?" : $"\"{label}\"";
    }

    static string PanoramaTarget(SetPanoramaViewAction a)
    {
        // Invariant formatting keeps '.' as the decimal separator whatever the current culture.
        // For example, Yaw 12.34 and Pitch -5 give "12.3° right, -5° up".
        var direction = FormattableString.Invariant($"{a.Yaw:0.#}° right, {a.Pitch:0.#}° up");
        // The field of view is added only when set, so Fov 90 appends ", 90° wide".
        return direction + (a.Fov is { } fov ? FormattableString.Invariant($", {fov:0.#}° wide") : string.Empty);
    }

    /// <summary>
    /// The slide is tried before the layer, so an id that matches both gives the slide's name.
    /// </summary>
    static string TargetName(string id, Project p) => LookupSlide(id, p)?.Name ?? LookupLayer(id, p)?.Name ?? "?";

    /// <summary>
    /// A single space character is shown as "Space". Every other key string is shown as it is.
    /// </summary>
    static string KeyName(string key) => key == " " ? "Space" : key;

    /// <summary>
    /// The literal key "Any" ignores the modifiers. Otherwise the modifiers are listed in the fixed
    /// order Ctrl, Alt, Shift, for example "Ctrl+Shift+S".
    /// </summary>
    static string KeyCombo(KeyPressEvent k) =>
        k.Key == "Any"
            ? "any key"
            : (k.Ctrl ? "Ctrl+" : "") + (k.Alt ? "Alt+" : "") + (k.Shift ? "Shift+" : "") + KeyName(k.Key);

    /// <summary>A language tag (e.g. "de-DE") as its display name.</summary>
    internal static string LanguageName(string code)
    {
        // CultureInfo.GetCultureInfo throws CultureNotFoundException for names it rejects. That
        // exception is caught below and the code is returned as it is.
        try
        {
            var culture = CultureInfo.GetCultureInfo(code);
            // Some culture names are accepted but yield an EnglishName that starts with "Unknown"
            // or just repeats the code. Those names also return the bare code. A known tag such as
            // "de-DE" gives "German (Germany) (de-DE)".
            return culture.EnglishName.StartsWith("Unknown", StringComparison.Ordinal) || string.Equals(culture.EnglishName, code, StringComparison.OrdinalIgnoreCase)
                ? code
                : $"{culture.EnglishName} ({code})";
        }
        catch (CultureNotFoundException) { return code; }
    }

    /// <summary>
    /// An empty list gives "?". Each id that does not resolve also shows as "?", for example "Box,
    /// ?".
    /// </summary>
    static string Names(IReadOnlyList<string> ids, Project p)
        => (ids.Count == 0 ? "?" : string.Join(", ", ids.Select(i => ObjName(i, p))));

    /// <summary>
    /// Every call gathers all cue points of the project through MediaCues.AllIn and takes the first
    /// with the id.
    /// </summary>
    static string CueName(string id, Project p)
        => MediaCues.AllIn(p).FirstOrDefault(c => c.Id == id)?.Name ?? "?";

    /// <summary>The first letter lower-cased so a description reads after some other text.</summary>
    static string Lower(string s) => s.Length == 0 ? s : char.ToLowerInvariant(s[0]) + s[1..];

    static string RotateTarget(RotateModelAction a)
    {
        // When the view matches a preset, the text names that preset. Otherwise it falls back to
        // the raw X/Y/Z rotation with one decimal.
        var preset = ModelViewPresets.Find(a.View);
        return preset is null
            ? FormattableString.Invariant($"X {a.RotationX:0.#}°, Y {a.RotationY:0.#}°, Z {a.RotationZ:0.#}°")
            : $"the {preset.Name} view";
    }

    /// <summary>
    /// Relative seeks show an explicit plus for zero or positive times, so 2.5 becomes "+2.5s" and
    /// -3 becomes "-3s". Absolute seeks show "12s", and a null cue point id gives "cue point ?".
    /// </summary>
    static string MediaSeekText(SeekMediaAction a, Project p) => a.Mode switch
    {
        SeekMode.Start => "start",
        SeekMode.End => "end",
        SeekMode.CuePoint => "cue point " + (a.CuePointId == null ? "?" : CueName(a.CuePointId, p)),
        SeekMode.Relative => $"{(a.Time >= 0d ? "+" : "")}{a.Time:0.##}s",
        _ => $"{a.Time:0.##}s",
    };

    /// <summary>
    /// Unlike media seeks, a timeline seek can take its time from a variable. In relative mode that
    /// always reads with a plus, such as "+Delays", and the variable wins over Time whenever it is
    /// set.
    /// </summary>
    static string SeekText(SeekTimelineAction a, Project p) => a.Mode switch
    {
        SeekMode.Start => "start",
        SeekMode.End => "end",
        SeekMode.CuePoint => "cue point " + (a.CuePointId == null ? "?" : CueName(a.CuePointId, p)),
        SeekMode.Relative => a.VariableName is { } variable ? $"+{variable}s" : $"{(a.Time >= 0d ? "+" : "")}{a.Time:0.##}s",
        _ => a.VariableName is { } name ? $"{name}s" : $"{a.Time:0.##}s",
    };

    /// <summary>
    /// ItemAt with no index shows item 1.
    /// </summary>
    static string LeftText(VariableCondition v) => v.Part switch
    {
        ListPart.Count => $"count of {v.VariableName}",
        ListPart.ItemAt => $"item {v.Index?.ToString() ?? "1"} of {v.VariableName}",
        _ => v.VariableName,
    };

    /// <summary>
    /// Only the arithmetic operations map to a symbol. Every other operation gives an empty string.
    /// </summary>
    static string OpWord(VariableOperation op) => op switch
    {
        VariableOperation.Assign => "=",
        VariableOperation.Add => "+",
        VariableOperation.Subtract => "-",
        VariableOperation.Multiply => "×",
        VariableOperation.Divide => "÷",
        _ => "",
    };

    /// <summary>
    /// Operators not listed here show their enum name.
    /// </summary>
    static string OpSymbol(CompareOperator op) => op switch
    {
        CompareOperator.Equal => "==",
        CompareOperator.NotEqual => "!=",
        CompareOperator.LessThan => "<",
        CompareOperator.LessOrEqual => "<=",
        CompareOperator.GreaterThan => ">",
        CompareOperator.GreaterOrEqual => ">=",
        CompareOperator.Contains => "contains",
        CompareOperator.NotContains => "does not contain",
        _ => op.ToString(),
    };

    /// <summary>
    /// A scope returned by UseIndex and PreferSlide. Disposing it runs the restore action, and each
    /// further Dispose runs it again.
    /// </summary>
    private sealed class Scope : IDisposable
    {
        private readonly Action _restore;

        public Scope(Action restore) => _restore = restore;

        public void Dispose() => _restore();
    }

    /// <summary>
    /// Caches one slide's objects and layers by id for the length of a PreferSlide scope. Each
    /// dictionary is built on its first lookup and then kept, so objects or layers added to the
    /// slide after that lookup are not seen.
    /// </summary>
    private sealed class NearSlide
    {
        private readonly Slide _slide;
        /// <summary>
        /// Stays null until the first call to Object.
        /// </summary>
        private Dictionary<string, SlideObject>? _objects;
        /// <summary>
        /// Stays null until the first call to Layer.
        /// </summary>
        private Dictionary<string, Layer>? _layers;

        public NearSlide(Slide slide) => _slide = slide;

        public SlideObject? Object(string id)
        {
            if (_objects is null)
            {
                // The comparer is ordinal, so ids match case-sensitively and byte for byte.
                _objects = new Dictionary<string, SlideObject>(StringComparer.Ordinal);
                // TryAdd keeps the first object met for a duplicate id, in the order AllObjects
                // yields them.
                foreach (var obj in _slide.AllObjects())
                    _objects.TryAdd(obj.Id, obj);
            }
            // Returns null when the id is not on the slide, which sends LookupObject on to the
            // index or the project.
            return _objects.GetValueOrDefault(id);
        }

        public Layer? Layer(string id)
        {
            if (_layers is null)
            {
                _layers = new Dictionary<string, Layer>(StringComparer.Ordinal);
                // As with objects, the first layer met for a duplicate id is kept.
                foreach (var layer in _slide.AllLayers())
                    _layers.TryAdd(layer.Id, layer);
            }
            // Returns null for ids not on the slide, which lets LookupLayer fall through to the
            // index or the project.
            return _layers.GetValueOrDefault(id);
        }
    }
}
