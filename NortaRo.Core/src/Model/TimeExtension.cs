using NortaRo.Core.Interactions;

namespace NortaRo.Core.Model;

/// <summary>
/// Shared helpers for the quiz time-extension settings: extension seconds,
/// extensions-per-attempt ceiling and warning threshold, each clamped to
/// safe bounds.
/// </summary>
public static class TimeExtension
{
  /// <summary>
  /// Warning thresholds are held between 20 and 300 seconds.
  /// </summary>
  public const double MinWarningSeconds = 20;
  public const double MaxWarningSeconds = 300;
  public const double DefaultSeconds = 60;
  public const int DefaultMaxExtensions = 10;
  /// <summary>The "Longer" button's multiplier over the base extension.</summary>
  public const int LongerFactor = 10;

  /// <summary>
  /// The value is rounded to whole seconds, then held between 10 and 3600; NaN or infinity falls
  /// back to 60. For example, 7.6 gives 10 and 5000 gives 3600.
  /// </summary>
  public static double ClampSeconds(double v) =>
    double.IsFinite(v) ? Math.Clamp(Math.Round(v), 10, 3600) : DefaultSeconds;

  /// <summary>
  /// At least one extension per attempt is always allowed, and at most 99.
  /// </summary>
  public static int ClampMax(int v) => Math.Clamp(v, 1, 99);

  /// <summary>
  /// A non-finite warning falls back to the 20 s floor, not to a middle value.
  /// </summary>
  public static double ClampWarning(double v) =>
    double.IsFinite(v) ? Math.Clamp(Math.Round(v), MinWarningSeconds, MaxWarningSeconds) : MinWarningSeconds;

  /// <summary>True when Extend Time shows at all (quiz-wide or learner-adjust).</summary>
  public static bool Adjustable(QuizSettings q) => q.ExtendTimeAllowed || q.LearnerCanAdjustTime;

  /// <summary>True when any time limit is in play (quiz timer, slide limits or a local result limit).</summary>
  public static bool HasTimeLimits(Project p) =>
    p.Quiz.TimerEnabled || HasSlideLimits(p)
    || p.AllSlides().Any(s => s.ResultScope is { TimeLimitSeconds: > 0 });

  /// <summary>True when any question slide carries its own countdown.</summary>
  public static bool HasSlideLimits(Project p) =>
    p.AllSlides().SelectMany(s => s.AllObjects()).Any(o =>
      o is QuizQuestionObject { TimeLimitSeconds: > 0 }
      || o is TimerObject { Mode: TimerMode.Countdown, Duration: > 0 });

  /// <summary>
  /// The time-extension dictionary for the exported story, or null when
  /// no extension setting is on.
  /// </summary>
  public static Dictionary<string, object>? ToStory(Project p)
  {
    QuizSettings q = p.Quiz;
    // With both switches off, nothing is exported, so the story carries no extension block.
    if (!Adjustable(q)) return null;
    return new Dictionary<string, object>
    {
      ["extend"] = q.ExtendTimeAllowed,
      ["seconds"] = q.ExtendTimeSeconds,
      ["max"] = q.MaxTimeExtensions,
      ["warn"] = q.TimeWarningSeconds,
      ["learner"] = q.LearnerCanAdjustTime,
      ["limits"] = HasSlideLimits(p),
    };
  }
}
