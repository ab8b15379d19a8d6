using System.Text.Json.Serialization;

namespace NortaRo.Core.Model;

/// <summary>
/// A predicate evaluated against the current trigger event. A trigger carries
/// an ordered list of these.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "$type")]
[JsonDerivedType(typeof(VariableCondition),       "variable")]
[JsonDerivedType(typeof(ObjectStateCondition),    "objectState")]
[JsonDerivedType(typeof(SlideVisitedCondition),   "slideVisited")]
[JsonDerivedType(typeof(SceneVisitedCondition),   "sceneVisited")]
[JsonDerivedType(typeof(AttemptsCondition),       "attempts")]
[JsonDerivedType(typeof(BreakpointCondition),     "breakpoint")]
[JsonDerivedType(typeof(TimeOnSlideCondition),    "timeOnSlide")]
public abstract record TriggerCondition {
    /// <summary>
    /// How this condition combines with the conditions that precede it.
    ///
    /// <para>To nest a sub-expression inside a parenthesised group, mark the
    /// first condition of the sub-expression with <see cref="OpenGroups"/>
    /// and the last with <see cref="CloseGroups"/>.</para>
    /// </summary>
    public ConditionLogic Logic { get; set; }

    /// <summary>
    /// Number of <c>(</c> to emit immediately before this condition's
    /// predicate.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public int OpenGroups { get; set; }

    /// <summary>
    /// Number of <c>)</c> to emit immediately after this condition's
    /// predicate. Pair 1:1 with preceding <see cref="OpenGroups"/> counts.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public int CloseGroups { get; set; }
}

/// <summary>
/// Compares a project variable — or a single LIST item from one — against a
/// value.
/// </summary>
public sealed record VariableCondition : TriggerCondition {
    /// <summary>
    /// Name of the project variable to read; empty until a variable is chosen.
    /// </summary>
    public string VariableName { get; set; } = string.Empty;

    /// <summary>Whole value, or a single item of a List variable.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public ListPart Part { get; set; }

    /// <summary>
    /// Index or target value used when <see cref="Part"/> is not the whole value.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ValueOperand? Index { get; set; }

    /// <summary>
    /// Comparison applied between the variable and <see cref="Value"/>
    /// (and <see cref="Value2"/> for range operators).
    /// </summary>
    public CompareOperator Operator { get; set; }

    /// <summary>
    /// Starts as a literal empty value so a new condition never holds a null operand.
    /// </summary>
    public ValueOperand Value { get; set; } = ValueOperand.Literal(VarValue.Empty);

    /// <summary>
    /// Upper inclusive bound for <see cref="CompareOperator.Between"/> /
    /// <see cref="CompareOperator.NotBetween"/>.
    /// </summary>
    public ValueOperand Value2 { get; set; }

    /// <summary>
    /// Case-sensitive string comparison.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool MatchCase { get; set; }
}

/// <summary>
/// Tests whether an interactive is in the given state
/// (or, with <see cref="Negate"/>, is not).
/// </summary>
public sealed record ObjectStateCondition : TriggerCondition {
    /// <summary>
    /// Id of the interactive whose current state is tested.
    /// </summary>
    public string ObjectId { get; set; } = string.Empty;
    /// <summary>
    /// New conditions test the "Normal" state until another state name is set.
    /// </summary>
    public string StateName { get; set; } = "Normal";
    /// <summary>
    /// When true the test passes only if the object is not in StateName.
    /// </summary>
    public bool Negate { get; set; }
}

/// <summary>
/// Tests whether the given slide was visited (or, with <see cref="Negate"/>,
/// was not).
/// </summary>
public sealed record SlideVisitedCondition : TriggerCondition {
    /// <summary>
    /// Id of the slide checked against the visited record.
    /// </summary>
    public string SlideId { get; set; } = string.Empty;
    public bool Negate { get; set; }
}

/// <summary>
/// Tests whether the given scene was visited (or, with <see cref="Negate"/>,
/// was not).
/// </summary>
public sealed record SceneVisitedCondition : TriggerCondition {
    /// <summary>
    /// Id of the scene checked against the visited record.
    /// </summary>
    public string SceneId { get; set; } = string.Empty;
    public bool Negate { get; set; }
}

/// <summary>
/// Compares an interactive's attempt counter against a numeric threshold.
/// </summary>
public sealed record AttemptsCondition : TriggerCondition {
    /// <summary>
    /// Id of the interactive whose attempt counter is compared.
    /// </summary>
    public string ObjectId { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to greater-or-equal, so with Count 1 a new condition holds after the first attempt.
    /// </summary>
    public CompareOperator Operator { get; set; } = CompareOperator.GreaterOrEqual;
    /// <summary>
    /// Stored as a double although attempts are counted in whole numbers; 1 means one attempt.
    /// </summary>
    public double Count { get; set; } = 1;
}
