namespace NortaRo.Core.Model;

/// <summary>phpMaker <c>SCL_CASE_04</c>: an object is hovered.</summary>
public sealed record HoverEvent : TriggerEvent
{
    /// <summary>The hovered object id.</summary>
    public string ObjectId { get; set; } = string.Empty;

    /// <summary><c>true</c> undoes the hover state when the object is left.</summary>
    public bool RestoreOnLeave { get; set; } = true;

    /// <summary>
    /// The default is an empty string, so an unconfigured hover routes under an empty source id
    /// instead of failing.
    /// </summary>
    public override string GetSourceObjectId() => ObjectId;
}

/// <summary>phpMaker <c>SCL_CASE_10</c>: a state's selection becomes (or stops being) active.</summary>
public sealed record StateChangeEvent : TriggerEvent
{
    /// <summary>The first state object id.</summary>
    public string ObjectId { get; set; } = string.Empty;

    /// <summary>Additional state object ids joined by the match mode (phpMaker <c>txt_other_items</c>).</summary>
    public IReadOnlyList<string> OtherObjectIds { get; set; } = [];

    /// <summary>All-vs-any match across the state objects (<see cref="StateMatch"/>).</summary>
    public StateMatch Match { get; set; }

    /// <summary><c>Selected</c> or <c>Completed</c> (the state-mask name checked).</summary>
    public string StateName { get; set; } = "Selected";

    /// <summary><c>true</c> fires when it becomes active; <c>false</c> when it stops being active.</summary>
    public bool Becomes { get; set; } = true;

    /// <summary>Every object id this event references (the source plus the others).</summary>
    public IEnumerable<string> AllObjectIds() => new[] { ObjectId }.Concat(OtherObjectIds);

    /// <summary>
    /// Only the first state object is reported as the source, so routing by source alone misses
    /// changes on OtherObjectIds. Use AllObjectIds when every referenced object must be watched,
    /// for example ObjectId "a" with others ["b","c"] yields "a", "b", "c".
    /// </summary>
    public override string GetSourceObjectId() => ObjectId;
}

/// <summary>phpMaker <c>SCL_CASE_27</c>: a variable's value changed.</summary>
public sealed record VariableChangeEvent : TriggerEvent
{
    /// <summary>The watched variable name.</summary>
    public string VariableName { get; set; } = string.Empty;
}

/// <summary>Media event — playback reached the end of the media item (phpMaker <c>media_clip</c> Complete).</summary>
public sealed record MediaCompletesEvent : TriggerEvent
{
    /// <summary>The media object id.</summary>
    public string ObjectId { get; set; } = string.Empty;

    /// <summary>
    /// Completion is routed by the media object alone, and no extra field narrows it.
    /// </summary>
    public override string GetSourceObjectId() => ObjectId;
}

/// <summary>Media event — playback reached a named cue point (phpMaker <c>media_clip</c> CuePointReached).</summary>
/// <remarks>The runtime fires this when the bound media's playback position passes the cue point that has the
/// named <see cref="CuePointId"/>; phpMaker matched on the playback <c>position</c>, which is equivalent given
/// NortaRo's presentation seeks to cue points.</remarks>
public sealed record MediaCuePointReachedEvent : TriggerEvent
{
    /// <summary>The media object id.</summary>
    public string ObjectId { get; set; } = string.Empty;

    /// <summary>The cue point that was crossed.</summary>
    public string CuePointId { get; set; } = string.Empty;

    /// <summary>
    /// The media object, not the cue point, is the source. Every cue crossing on that media routes
    /// here, and CuePointId must be compared separately.
    /// </summary>
    public override string GetSourceObjectId() => ObjectId;
}

/// <summary>phpMaker <c>SCL_CASE_12</c>: a slider reached a new value.</summary>
public sealed record SliderChangedEvent : TriggerEvent
{
    /// <summary>The slider object id.</summary>
    public string ObjectId { get; set; } = string.Empty;

    /// <summary>
    /// Any new slider value routes by the slider id. No value filter is carried on this record.
    /// </summary>
    public override string GetSourceObjectId() => ObjectId;
}

/// <summary>phpMaker <c>SCL_CASE_13</c> (clientdropbox <c>itemSelected</c> ax): a choice item's selection state changed.</summary>
/// <remarks><para>The interaction's <see cref="TriggerEvent.ConditionExpression"/>
/// optionally narrows this to a <c>SELECTED_CHOICES</c> comparison, exactly as the source's
/// <c>if (this.SELECTED_CHOICES == value[2])</c> guard — the bit that lets a gallery condition virtual
/// file's only question fire <c>check_submit</c> once, to a Correct or Incorrect verdict per the
/// number of selections.</para>
/// <para>Two extensions beyond the source, both carried on the same record (lossless — a reader
/// pointed at the source <c>.typ</c> ignores them):</para>
/// <list type="bullet">
/// <item><description><see cref="Selected"/> narrows to one item-selection direction (Item[2] <c>=1</c>
/// or <c>=0</c>), so a Choice CL's per-item rules are each one event — a stored selection replay then
/// visibly re-selects each persisted item through the ordinary interaction path.</description></item>
/// <item><description><see cref="ChoiceId"/> (nullable, <c>null</c> = any sibling choice of this CL)
/// narrows to one <c>Choice</c> CL under a <c>ChoiceSet</c> CL yoked to this CL (phpMaker's
/// <c>ClassificationChoice</c>) — the way a multiple choice item's CL binds its per-choice answer
/// CLs to its gallery and eventually to a score-bearing interaction's <c>OnCorrect</c> /
/// <c>OnIncorrect</c> lists.</description></item>
/// </list></remarks>
public sealed record ChoiceSelectionEvent : TriggerEvent
{
    /// <summary>The classification-container (gallery) object id whose selection changed.</summary>
    public string ObjectId { get; set; } = string.Empty;

    /// <summary>
    /// The yoked <c>Choice</c> CL that this event narrows to, or <c>null</c> when it matches any
    /// sibling choice of this <c>ChoiceSet</c> CL.
    /// </summary>
    /// <remarks>Honoured only when set <i>and</i> the <see cref="TriggerEvent.ConditionExpression"/> is
    /// left at its default — an authored condition's own <c>this.SELECTED_CHOICES == value[2]</c> filter
    /// already names the choice, and stacking a redundant <see cref="ChoiceId"/> on top would just restrict
    /// every selection to the same one CL the condition checks (almost always a no-op).</remarks>
    public string? ChoiceId { get; set; }

    /// <summary>The transition to match: <c>true</c> (default) = 0→1 (selected), <c>false</c> = 1→0 (deselected).</summary>
    public bool Selected { get; set; } = true;

    /// <summary>
    /// The source is the gallery, not the narrowed choice, so every selection change in that
    /// gallery reaches this event. ChoiceId, Selected and the condition must then filter the match,
    /// and a null ChoiceId lets any sibling choice through.
    /// </summary>
    public override string GetSourceObjectId() => ObjectId;
}

/// <summary>phpMaker trigger <c>35</c> (condition virtual file gallery): the interaction's own <c>check_submit</c> packet ran.</summary>
public sealed record InteractionSubmittedEvent : TriggerEvent
{
    /// <summary>The interaction CL's own id (the CL that owns this trigger row — also the event's <c>SourceCtrlId</c>).</summary>
    public string ObjectId { get; set; } = null!;

    /// <summary>
    /// ObjectId starts as null! and has no fallback, so this returns null until the owning
    /// interaction's id is assigned. Set it before the event is routed.
    /// </summary>
    public override string GetSourceObjectId() => ObjectId;
}

/// <summary>phpMaker <c>SCL_CASE_20</c>: a key was pressed (optionally narrowed to a key, modifiers and an object).</summary>
public sealed record KeyPressEvent : TriggerEvent
{
    /// <summary>The required key name (a <c>KeyCode</c>), or <see cref="AnyKey"/> for any key (phpMaker <c>params[3] == "Any"</c>).</summary>
    public string Key { get; set; } = "Enter";

    /// <summary>Sentinel <see cref="Key"/> value matching any key — phpMaker <c>RESPONSE_KEY_ANY</c>.</summary>
    public const string AnyKey = "Any";

    /// <summary>Requires Shift (phpMaker's key index 5, <c>subkey=shift</c>).</summary>
    public bool Shift { get; set; }

    /// <summary>Requires Ctrl (phpMaker's key index 6, <c>subkey=ctrl</c>).</summary>
    public bool Ctrl { get; set; }

    /// <summary>Requires Alt (phpMaker's key index 7, <c>subkey=alt</c>).</summary>
    public bool Alt { get; set; }

    /// <summary>Only fires when the key event targets this object id (phpMaker <c>RESPONSE_KEY_SPECIFIC_OBJ</c>), or any object when unset.</summary>
    public string ObjectId { get; set; } = null!;

    /// <summary>
    /// ObjectId defaults to null! rather than an empty string, so an event with no specific target
    /// returns null here despite the non-nullable type. Routing code must treat null as "any
    /// object" and must not dereference it.
    /// </summary>
    public override string GetSourceObjectId() => ObjectId;
}

/// <summary>phpMaker <c>SCL_CASE_26</c>: an object was dropped onto or moved within another.</summary>
public sealed record DropEvent : TriggerEvent
{
    /// <summary>The dragged/dropped object id.</summary>
    public string ObjectId { get; set; } = string.Empty;

    /// <summary>The drop targets (phpMaker <c>alt_objects</c>).</summary>
    public IReadOnlyList<string> TargetIds { get; set; } = [];

    /// <summary>Drop, move, or either (phpMaker's <c>status</c> flags <c>1</c>/<c>2</c>/<c>3</c>).</summary>
    public DropKind Kind { get; set; }

    /// <summary>
    /// The dragged object is the source, never one of TargetIds. A drop is routed by what moved,
    /// and the targets and Kind are checked afterwards.
    /// </summary>
    public override string GetSourceObjectId() => ObjectId;
}
