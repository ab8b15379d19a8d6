using System.Text.Json.Serialization;

namespace NortaRo.Core.Model;

/// <summary>
/// Jump to the target scene (the focus target; alias for "showScene"). Backed by
/// the handler's ExecuteJumpToScene dispatcher. Missing target surfaces as
/// <see cref="DiagnosticRules.E0220"/>.
/// </summary>
public sealed record JumpToSceneAction : TriggerAction
{
    /// <summary>Scene ID being jumped to. Empty signals E0220.</summary>
    public string SceneId { get; set; } = string.Empty;
}

/// <summary>Advance to the next scene in the configured focus order.</summary>
public sealed record NextSlideAction : TriggerAction;

/// <summary>Move back to the previous scene in the configured focus order.</summary>
public sealed record PreviousSlideAction : TriggerAction;

/// <summary>Show a layer instance.</summary>
public sealed record ShowLayerAction : TriggerAction
{
    /// <summary>The layer instance ID to make visible.</summary>
    public string LayerId { get; set; } = string.Empty;
}

/// <summary>Hide a layer instance.</summary>
public sealed record HideLayerAction : TriggerAction
{
    /// <summary>The layer instance ID to hide.</summary>
    public string LayerId { get; set; } = null!;
}

/// <summary>Transition an interactive object into one of its named states.</summary>
public sealed record ChangeStateAction : TriggerAction
{
    /// <summary>The interactive object ID.</summary>
    public string ObjectId { get; set; } = string.Empty;

    /// <summary>The MC choice/option/tab ID (empty string for non-choice interactions).</summary>
    public string ChoiceId { get; set; } = string.Empty;

    /// <summary>The state name (<see cref="NortaRo.Core.Model.StateNames"/>.*).</summary>
    public string StateName { get; set; } = "Normal";
}

/// <summary>Perform a numeric operation on a Variable slot or named var.</summary>
public sealed record AdjustVariableAction : TriggerAction
{
    /// <summary>The variable name (named-var path) or slot ID (slot path).</summary>
    public string VariableName { get; set; } = string.Empty;

    /// <summary>The operation kind.</summary>
    public VariableOperation Operation { get; set; } = VariableOperation.Assign;

    /// <summary>
    /// For arrayAppend/arrayRemove: optional index operand. Null = End (arrayAppend
    /// default) / no-op (arrayRemove without index). Ignored for other operations.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ValueOperand? Index { get; set; }

    /// <summary>The source operand for set/arrayAppend.</summary>
    public ValueOperand Value { get; set; } = ValueOperand.Literal(VarValue.Empty);
}

/// <summary>
/// Reset all variables with the given name to their declared default. Phase 3
/// internally lowers this to a series of ShowLayerAction / HideLayerAction /
/// AdjustVariableAction primitives; phase 4 never sees
/// this action kind.
/// </summary>
public sealed record ResetVariablesAction : TriggerAction
{
    /// <summary>The variable name to reset every instance of.</summary>
    public string VariableName { get; set; } = null!;
}

/// <summary>Start / resume an authored media object.</summary>
public sealed record PlayMediaAction : TriggerAction
{
    /// <summary>The media object ID.</summary>
    public string ObjectId { get; set; } = string.Empty;
}

/// <summary>Pause an authored media object.</summary>
public sealed record PauseMediaAction : TriggerAction
{
    /// <summary>The media object ID.</summary>
    public string ObjectId { get; set; } = string.Empty;
}

/// <summary>Stop an authored media object.</summary>
public sealed record StopMediaAction : TriggerAction
{
    /// <summary>The media object ID.</summary>
    public string ObjectId { get; set; } = string.Empty;
}

/// <summary>Start a named animation on an authored InteractiveObject.</summary>
public sealed record PlayAnimationAction : TriggerAction
{
    /// <summary>The InteractionObject source ID owning the animation.</summary>
    public string ObjectId { get; set; } = string.Empty;

    /// <summary>The AnimationDefinition source ID to start.</summary>
    public string AnimationId { get; set; } = string.Empty;
}
