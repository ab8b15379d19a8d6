using NortaRo.Core.Model;

namespace NortaRo.Core.Runtime;

/// <summary>
/// An answered question: what it scored and the metadata the results page
/// needs to break the result down by bank and by tag.
///
/// <para><paramref name="IsSurvey"/> marks a response that was never scored.</para>
/// </summary>
public sealed record ScoredQuestion(
    QuestionResult Result,
    string BankId,
    IReadOnlyList<string> Tags,
    bool IsSurvey = false);
