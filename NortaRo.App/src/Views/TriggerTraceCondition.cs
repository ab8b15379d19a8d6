namespace NortaRo.App.Views;

/// <summary>
/// One per-condition row of a trigger trace. Text is the readable condition
/// line, Ok is whether it passed, Now is its current value and Logic is how it
/// joins the other conditions.
/// </summary>
public sealed record TriggerTraceCondition(string Text, bool Ok, string Now, string Logic);
