/*
 * Records of one question's outcome and a quiz's totals, which ResultBreakdowns.Score reads to
 * score rows.
 */
using NortaRo.Core.Model;

namespace NortaRo.Core.Runtime;

/// <summary>
/// Score grades only viewed results when OnlyScoreViewed is set.
/// </summary>
public sealed record QuestionResult(string QuestionId, bool Viewed, bool Answered, bool Correct, double Points, double MaxPoints);

public sealed record QuizResult(double ScorePoints, double MaxPoints, double ScorePercent, bool Passed);
