using NortaRo.Core.Model;

namespace NortaRo.Core.Runtime;

/// <summary>
/// One outcome's score, ready for a results slide.
///
/// <para>A single shape of field names for both the result itself and every
/// breakdown row.</para>
/// </summary>
public sealed record RowScore(
    double ScorePoints,
    double ScoreMax,
    double ScorePercent,
    bool Passed,
    int Questions,
    int QuestionsAnswered,
    int QuestionsCorrect,
    string Status);
