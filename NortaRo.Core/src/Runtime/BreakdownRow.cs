using NortaRo.Core.Model;

namespace NortaRo.Core.Runtime;

/// <summary>
/// One results-breakdown group -- a question bank or a tag -- keyed under
/// `Results.{resultKey}` as `.Bank.{key}` / `.Tag.{key}`.
/// </summary>
public sealed record BreakdownRow(ResultBreakdown Kind, string Id, string Key, string Label)
{
    /// <summary>The context path of this row under a result.</summary>
    public string Prefix(string resultKey) =>
        $"Results.{ResultSlideScope.CleanKey(resultKey)}.{(Kind == ResultBreakdown.ByBank ? "Bank" : "Tag")}.{Key}.";
}
