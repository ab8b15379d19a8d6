/*
 * Defines the run-time trigger rule. A trigger pairs one event with AND-ed conditions, a main
 * action, an ordered chain of else-if branches and a final list of else actions, and it also
 * carries an enabled flag and an optional folder name. Every property setter routes through
 * SetProperty from ModelObject, after normalizing null lists to empty and rejecting a null action
 * or event. AllActions and AllConditions flatten the whole chain for traversals, and Clone copies
 * the lists while sharing the action, event and condition objects. TriggerAction is the abstract
 * base that System.Text.Json serializes with a "$type" discriminator, one name per derived action
 * record.
 */
using System.Text.Json.Serialization;

namespace NortaRo.Core.Model;

/// <summary>
/// A rule evaluated at run time: when <see cref="Event"/> fires and all
/// <see cref="Conditions"/> hold, run <see cref="Action"/>.
/// </summary>
public sealed class Trigger : ModelObject
{
    /// <summary>
    /// A new trigger starts with a working rule, NextSlideAction on TimelineEndsEvent, so Action
    /// and Event are never null, even before anyone assigns them.
    /// </summary>
    private TriggerAction _action = new NextSlideAction();
    private TriggerEvent _event = new TimelineEndsEvent();
    /// <summary>
    /// The three lists start empty, and their setters turn null back into empty, so readers can
    /// enumerate them without null checks.
    /// </summary>
    private IReadOnlyList<TriggerCondition> _conditions = [];
    private IReadOnlyList<TriggerAction>    _elseActions = [];
    private IReadOnlyList<ElseIfBranch>     _elseIfs = [];
    private bool _enabled = true;
    private string? _folder;

    public TriggerAction Action
    {
        get => _action;
        // Unlike the lists, a null Action cannot fall back to a default, so the setter throws
        // instead of storing it, which keeps the non-null rule set up by the field initializer.
        set => SetProperty(ref _action, value ?? throw new ArgumentNullException(nameof(value)));
    }

    public TriggerEvent Event
    {
        get => _event;
        set => SetProperty(ref _event, value ?? throw new ArgumentNullException(nameof(value)));
    }

    /// <summary>
    /// All must hold (AND) for the trigger to fire. Empty = unconditional.
    /// </summary>
    public IReadOnlyList<TriggerCondition> Conditions
    {
        get => _conditions;
        // Assigning null gives an empty list, which by the rule above makes the trigger
        // unconditional rather than never firing.
        set => SetProperty(ref _conditions, value ?? []);
    }

    /// <summary>
    /// The final else arm of the chain, after the main <see cref="Conditions"/> and the
    /// <see cref="ElseIfs"/> branches.
    /// </summary>
    public IReadOnlyList<TriggerAction> ElseActions
    {
        get => _elseActions;
        set => SetProperty(ref _elseActions, value ?? []);
    }

    /// <summary>The branches tested in order after the main event before <see cref="ElseActions"/>.</summary>
    public IReadOnlyList<ElseIfBranch> ElseIfs
    {
        get => _elseIfs;
        set => SetProperty(ref _elseIfs, value ?? []);
    }

    /// <summary>Every action the trigger can run (main + else-if + else), for traversals.</summary>
    public IEnumerable<TriggerAction> AllActions() =>
        new[] { Action }.Concat(ElseIfs.SelectMany(b => b.Actions)).Concat(ElseActions);

    /// <summary>Every condition the trigger can test (main + else-if), for traversals.</summary>
    public IEnumerable<TriggerCondition> AllConditions() =>
        Conditions.Concat(ElseIfs.SelectMany(b => b.Conditions));

    /// <summary>
    /// The params array is passed to the Conditions setter as is, because an array already
    /// satisfies IReadOnlyList. Calling Create(action, evt) with no conditions yields an empty
    /// array, which gives an unconditional trigger.
    /// </summary>
    public static Trigger Create(TriggerAction action, TriggerEvent @event, params TriggerCondition[] conditions) =>
        new() { Action = action, Event = @event, Conditions = conditions };

    /// <summary>
    /// A copy with fresh lists.
    /// </summary>
    public Trigger Clone() => new()
    {
        Action = Action,
        Event = Event,
        Conditions = Conditions.ToList(),
        ElseActions = ElseActions.ToList(),
        ElseIfs = ElseIfs.ToList(),
        Enabled = Enabled,
        Folder = Folder,
    };

    /// <summary>
    /// Whether the trigger is active. Defaults enabled.
    /// </summary>
    public bool Enabled
    {
        get => _enabled;
        // Setting this to false leaves all other state untouched, so re-enabling restores the same
        // rule.
        set => SetProperty(ref _enabled, value);
    }

    /// <summary>
    /// User-assigned group, null = ungrouped.
    /// </summary>
    public string? Folder
    {
        get => _folder;
        // Whitespace-only and empty names both become null, and other names are trimmed. For
        // example, "  Intro " is stored as "Intro", while "" and "   " both mean ungrouped.
        set => SetProperty(ref _folder, string.IsNullOrWhiteSpace(value) ? null : value.Trim());
    }
}

/// <summary>One optional <c>if/else if</c> arm of a <see cref="Trigger"/> chain.</summary>
public sealed record ElseIfBranch
{
    public IReadOnlyList<TriggerCondition> Conditions { get; init; } = [];
    /// <summary>
    /// Both lists are init-only and default to empty. To change a branch, you create a new one, for
    /// example through Map.
    /// </summary>
    public IReadOnlyList<TriggerAction> Actions { get; init; } = [];

    /// <summary>
    /// Builds a new branch. The actions are always projected into a fresh list. The conditions are
    /// projected only when mapCondition is given; otherwise the new branch reuses the same
    /// Conditions list instance. For example, Map(a =&gt; a) copies the action list but shares the
    /// conditions.
    /// </summary>
    public ElseIfBranch Map(Func<TriggerAction, TriggerAction> map,
        Func<TriggerCondition, TriggerCondition>? mapCondition = null) =>
        new()
        {
            Conditions = mapCondition is null ? Conditions : Conditions.Select(mapCondition).ToList(),
            Actions = Actions.Select(map).ToList(),
        };
}

/// <summary>
/// Base of every trigger action, serialized polymorphically by its <c>$type</c> discriminator.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "$type")]
[JsonDerivedType(typeof(JumpToSlideAction), "jumpToSlide")]
[JsonDerivedType(typeof(JumpToSceneAction), "jumpToScene")]
[JsonDerivedType(typeof(NextSlideAction), "nextSlide")]
[JsonDerivedType(typeof(PreviousSlideAction), "previousSlide")]
[JsonDerivedType(typeof(ShowLayerAction), "showLayer")]
[JsonDerivedType(typeof(HideLayerAction), "hideLayer")]
[JsonDerivedType(typeof(ChangeStateAction), "changeState")]
[JsonDerivedType(typeof(AdjustVariableAction), "adjustVariable")]
[JsonDerivedType(typeof(ResetVariablesAction), "resetVariables")]
[JsonDerivedType(typeof(PlayMediaAction), "playMedia")]
[JsonDerivedType(typeof(PauseMediaAction), "pauseMedia")]
[JsonDerivedType(typeof(PlayAnimationAction), "playAnimation")]
[JsonDerivedType(typeof(MoveAlongPathAction), "moveAlongPath")]
[JsonDerivedType(typeof(LightboxSlideAction), "lightboxSlide")]
[JsonDerivedType(typeof(CloseLightboxAction), "closeLightbox")]
[JsonDerivedType(typeof(SubmitInteractionAction), "submitInteraction")]
[JsonDerivedType(typeof(JumpToUrlAction), "jumpToUrl")]
[JsonDerivedType(typeof(ExecuteJavaScriptAction), "executeJavaScript")]
[JsonDerivedType(typeof(PauseTimelineAction), "pauseTimeline")]
[JsonDerivedType(typeof(ResumeTimelineAction), "resumeTimeline")]
[JsonDerivedType(typeof(SeekTimelineAction), "seekTimeline")]
[JsonDerivedType(typeof(SeekMediaAction), "seekMedia")]
[JsonDerivedType(typeof(SetFocusAction), "setFocus")]
[JsonDerivedType(typeof(RetryQuizAction), "retryQuiz")]
[JsonDerivedType(typeof(ReviewQuizAction), "reviewQuiz")]
[JsonDerivedType(typeof(RestartCourseAction), "restartCourse")]
[JsonDerivedType(typeof(ExitCourseAction), "exitCourse")]
[JsonDerivedType(typeof(CompleteCourseAction), "completeCourse")]
[JsonDerivedType(typeof(SendEmailAction), "sendEmail")]
[JsonDerivedType(typeof(ShowTooltipAction), "showTooltip")]
[JsonDerivedType(typeof(HighlightObjectAction), "highlightObject")]
[JsonDerivedType(typeof(PrintResultsAction), "printResults")]
[JsonDerivedType(typeof(BackgroundAudioAction), "backgroundAudio")]
[JsonDerivedType(typeof(RotateModelAction), "rotateModel")]
[JsonDerivedType(typeof(SetPanoramaViewAction), "setPanoramaView")]
[JsonDerivedType(typeof(PlayerButtonAction), "playerButton")]
[JsonDerivedType(typeof(PlayerPanelAction), "playerPanel")]
[JsonDerivedType(typeof(AdjustMediaAction), "adjustMedia")]
[JsonDerivedType(typeof(ToggleTriggerAction), "toggleTrigger")]
[JsonDerivedType(typeof(CopyToClipboardAction), "copyToClipboard")]
[JsonDerivedType(typeof(DownloadFileAction), "downloadFile")]
[JsonDerivedType(typeof(XapiStatementAction), "xapiStatement")]
[JsonDerivedType(typeof(GradeQuestionAction), "gradeQuestion")]
[JsonDerivedType(typeof(ResetQuestionAction), "resetQuestion")]
[JsonDerivedType(typeof(PrintCertificateAction), "printCertificate")]
[JsonDerivedType(typeof(ControlTimerAction), "controlTimer")]
[JsonDerivedType(typeof(ScrollToObjectAction), "scrollToObject")]
[JsonDerivedType(typeof(LmsSetValueAction), "lmsSetValue")]
[JsonDerivedType(typeof(CancelJumpAction), "cancelJump")]
[JsonDerivedType(typeof(StopMediaAction), "stopMedia")]
[JsonDerivedType(typeof(SubmitResultsAction), "submitResults")]
[JsonDerivedType(typeof(PrintSlideAction), "printSlide")]
[JsonDerivedType(typeof(WaitAction), "wait")]
[JsonDerivedType(typeof(SetLanguageAction), "setLanguage")]
public abstract record TriggerAction;

/// <summary>
/// Serialized with "$type": "jumpToSlide" through the attribute list on TriggerAction.
/// </summary>
public sealed record JumpToSlideAction : TriggerAction
{
    /// <summary>
    /// Defaults to an empty string rather than null, so a freshly created action has a non-null id
    /// before a slide is chosen.
    /// </summary>
    public string SlideId { get; set; } = string.Empty;
}
