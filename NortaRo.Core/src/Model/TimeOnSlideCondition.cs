namespace NortaRo.Core.Model;

/// <summary>Condition: time spent on the current slide compared to a threshold.</summary>
public sealed record TimeOnSlideCondition : TriggerCondition
{
    /// <summary>Comparison operator.</summary>
    public CompareOperator Operator { get; set; } = CompareOperator.GreaterOrEqual;

    /// <summary>Threshold in seconds to compare against.</summary>
    public double Seconds { get; set; } = 10.0;
}
