/*
 * Catalogs the built-in variable names, their value types and which of them may be written, and
 * answers lookups against that catalog. Fixed names sit in All and are indexed by s_names for
 * ordinal, case-sensitive membership tests. Bank.<key>.<part> and Results.<key>.<part> names are
 * not listed; they are recognized by their shape, and result row names are handed to
 * ResultBreakdowns. BankVariables and ResultVariables list the pattern names a given project
 * actually produces, so callers can show them beside the fixed ones. TypeOf tries the pattern
 * families first and falls back to the fixed table.
 */
using NortaRo.Core.Runtime;

namespace NortaRo.Core.Model;

/// <summary>
/// The built-in variables and their types.
/// </summary>
public static class BuiltInVariables
{
    /// <summary>
    /// These strings are exact keys: every lookup in this class compares ordinally, so
    /// "project.title" is not recognized as Project.Title.
    /// </summary>
    public const string ProjectSlideNumber = "Project.SlideNumber";
    public const string ProjectTotalSlides = "Project.TotalSlides";
    public const string ProjectProgress = "Project.Progress";
    public const string SceneSlideNumber = "Scene.SlideNumber";
    public const string SlideTitle = "Slide.Title";
    public const string SlideElapsed = "Slide.Elapsed";
    public const string QuizScorePoints = "Quiz.ScorePoints";
    public const string QuizScorePercent = "Quiz.ScorePercent";
    public const string QuizPassed = "Quiz.Passed";
    public const string ProjectTitle = "Project.Title";
    public const string ProjectSlidesVisited = "Project.SlidesVisited";
    public const string ProjectElapsedTime = "Project.ElapsedTime";
    public const string SceneTitle = "Scene.Title";
    public const string SceneTotalSlides = "Scene.TotalSlides";
    public const string SceneSlidesVisited = "Scene.SlidesVisited";
    public const string SceneProgress = "Scene.Progress";
    public const string MenuSlideNumber = "Menu.SlideNumber";
    public const string MenuTotalSlides = "Menu.TotalSlides";
    public const string PlayerDisplayCaptions = "Player.DisplayCaptions";
    public const string SceneElapsedTime = "Scene.ElapsedTime";
    public const string PlayerFullScreen = "Player.FullScreen";
    public const string PlayerBackgroundAudioVolume = "Player.BackgroundAudioVolume";
    public const string PlayerLanguageCode = "Player.LanguageCode";
    public const string PlayerLanguageIsRtl = "Player.LanguageIsRTL";
    public const string PlayerHighContrast = "Player.HighContrast";
    public const string PlayerTextSize = "Player.TextSize";
    public const string PlayerTextSpacing = "Player.TextSpacing";
    public const string PlayerStopAnimations = "Player.StopAnimations";
    public const string PlayerJumpTarget = "Player.JumpTarget";
    public const string PlayerZoomToFit = "Player.ZoomToFit";
    public const string PlayerPlaybackSpeed = "Player.PlaybackSpeed";
    public const string PlayerVolume = "Player.Volume";
    public const string PlayerMuted = "Player.Muted";
    public const string QuizScoreMax = "Quiz.ScoreMax";
    public const string QuizPassPercent = "Quiz.PassPercent";
    public const string QuizAttempts = "Quiz.Attempts";
    public const string QuizQuestionsAnswered = "Quiz.QuestionsAnswered";
    public const string QuizQuestionsCorrect = "Quiz.QuestionsCorrect";
    public const string QuizTimeUsed = "Quiz.TimeUsed";
    public const string QuizTimeLeft = "Quiz.TimeLeft";
    public const string QuizTimedOut = "Quiz.TimedOut";
    public const string LearnerName = "Learner.Name";
    public const string LearnerId = "Learner.Id";
    public const string LearnerScore = "Learner.Score";
    public const string LearnerStatus = "Learner.Status";
    public const string DateTimeDate = "DateTime.Date";
    public const string DateTimeTime = "DateTime.Time";
    public const string DateTimeYear = "DateTime.Year";
    public const string DateTimeMonth = "DateTime.Month";
    public const string DateTimeDay = "DateTime.Day";
    public const string DateTimeHour = "DateTime.Hour";
    public const string DateTimeMinute = "DateTime.Minute";
    public const string DateTimeWeekday = "DateTime.Weekday";
    public const string DateTimeMonthName = "DateTime.MonthName";
    public const string DateTimeDayName = "DateTime.DayName";

    /// <summary>The built-ins that may be written.</summary>
    public static IReadOnlyList<string> Writable { get; } = new[]
    {
        PlayerDisplayCaptions, PlayerFullScreen, PlayerBackgroundAudioVolume, PlayerHighContrast,
        PlayerTextSize, PlayerZoomToFit, PlayerPlaybackSpeed, PlayerTextSpacing,
        PlayerStopAnimations, PlayerVolume, PlayerMuted,
    };

    /// <summary>The parts of a question bank's Bank.&lt;key&gt;.* variables.</summary>
    public static IReadOnlyList<string> BankParts { get; } = new[]
    {
        "ScorePoints", "ScoreMax", "ScorePercent", "QuestionsAnswered", "QuestionsCorrect",
    };

    /// <summary>The parts of a result slide's Results.&lt;key&gt;.* variables.</summary>
    public static IReadOnlyList<string> ResultParts { get; } = new[]
    {
        "ScorePoints", "ScoreMax", "ScorePercent", "PassPercent", "Passed", "QuestionsAnswered",
        "QuestionsCorrect", "Attempts", "TimeUsed", "TimedOut",
    };

    /// <summary>Every fixed built-in name with its type. The per-bank Bank.&lt;key&gt;.* and per-slide
    /// Results.&lt;key&gt;.* variables are recognized separately.</summary>
    public static IReadOnlyList<(string Name, VariableType Type)> All { get; } = new[]
    {
        (ProjectSlideNumber, VariableType.Number), (ProjectTotalSlides, VariableType.Number),
        (ProjectProgress, VariableType.Number), (SceneSlideNumber, VariableType.Number),
        (SlideTitle, VariableType.Text), (SlideElapsed, VariableType.Number),
        (QuizScorePoints, VariableType.Number), (QuizScorePercent, VariableType.Number), (QuizPassed, VariableType.TrueFalse),
        (ProjectTitle, VariableType.Text), (ProjectSlidesVisited, VariableType.Number), (ProjectElapsedTime, VariableType.Number),
        (SceneTitle, VariableType.Text), (SceneTotalSlides, VariableType.Number), (SceneSlidesVisited, VariableType.Number),
        (SceneProgress, VariableType.Number), (MenuSlideNumber, VariableType.Number), (MenuTotalSlides, VariableType.Number),
        (PlayerDisplayCaptions, VariableType.TrueFalse), (SceneElapsedTime, VariableType.Number), (PlayerFullScreen, VariableType.TrueFalse),
        (PlayerBackgroundAudioVolume, VariableType.Number), (PlayerLanguageCode, VariableType.Text), (PlayerLanguageIsRtl, VariableType.TrueFalse),
        (PlayerHighContrast, VariableType.TrueFalse), (PlayerTextSize, VariableType.Number), (PlayerJumpTarget, VariableType.Text),
        (PlayerZoomToFit, VariableType.TrueFalse), (PlayerPlaybackSpeed, VariableType.Number), (PlayerTextSpacing, VariableType.TrueFalse),
        (PlayerStopAnimations, VariableType.TrueFalse), (PlayerVolume, VariableType.Number), (PlayerMuted, VariableType.TrueFalse),
        (QuizScoreMax, VariableType.Number), (QuizPassPercent, VariableType.Number), (QuizAttempts, VariableType.Number),
        (QuizQuestionsAnswered, VariableType.Number), (QuizQuestionsCorrect, VariableType.Number), (QuizTimeUsed, VariableType.Number),
        (QuizTimeLeft, VariableType.Number), (QuizTimedOut, VariableType.TrueFalse), (LearnerName, VariableType.Text),
        (LearnerId, VariableType.Text), (LearnerScore, VariableType.Number), (LearnerStatus, VariableType.Text),
        (DateTimeDate, VariableType.Text), (DateTimeTime, VariableType.Text), (DateTimeYear, VariableType.Number),
        (DateTimeMonth, VariableType.Number), (DateTimeDay, VariableType.Number), (DateTimeHour, VariableType.Number),
        (DateTimeMinute, VariableType.Number), (DateTimeWeekday, VariableType.Number), (DateTimeMonthName, VariableType.Text),
        (DateTimeDayName, VariableType.Text),
    };

    /// <summary>
    /// Built from All while the type initializes. Static initializers run in textual order, so this
    /// field must stay below All; moved above it, All would still be null here and the type
    /// initializer would fail.
    /// </summary>
    private static readonly HashSet<string> s_names = All.Select(v => v.Name).ToHashSet(StringComparer.Ordinal);

    /// <summary>
    /// Only the eleven Player.* names in Writable pass, and the comparison is ordinal. Every
    /// Bank.*, Results.* and other fixed name is read-only, and a null name returns false instead
    /// of throwing.
    /// </summary>
    public static bool IsWritable(string name) => name != null && Writable.Contains(name, StringComparer.Ordinal);

    /// <summary>
    /// A name counts as built-in if it is a fixed name or matches one of the three pattern
    /// families. A null name is rejected before any of those checks run.
    /// </summary>
    public static bool IsBuiltIn(string name) =>
        name != null && (s_names.Contains(name) || IsBankVariable(name) || IsResultVariable(name)
                         || ResultBreakdowns.IsRowVariable(name));

    /// <summary>
    /// Returns null for names that are not built-in, which lets callers tell built-ins apart from
    /// user variables.
    /// </summary>
    public static VariableType? TypeOf(string name)
    {
        // Every bank part is numeric, so any Bank.<key>.<part> match is a Number.
        if (IsBankVariable(name)) return VariableType.Number;
        // Row variables are tested before the Results parts, so a name that matches both takes the
        // row type.
        if (ResultBreakdowns.IsRowVariable(name)) return ResultBreakdowns.RowVariableType(name);
        // Of the result parts only Passed and TimedOut are TrueFalse: Results.End.Passed gives
        // TrueFalse, while Results.End.TimeUsed gives Number.
        if (IsResultVariable(name)) return name.EndsWith(".Passed", StringComparison.Ordinal)
                                         || name.EndsWith(".TimedOut", StringComparison.Ordinal)
            ? VariableType.TrueFalse : VariableType.Number;
        // By this point the pattern families have already returned, so any name that passes
        // IsBuiltIn must be in s_names and therefore in All. That is what keeps First below from
        // throwing.
        if (!IsBuiltIn(name)) return null;
        // Finds the type with a linear, ordinal scan of All on each call.
        return All.First(v => v.Name == name).Type;
    }

    /// <summary>The part of a bank's name that goes into Bank.&lt;key&gt;.*: letters, digits and
    /// underscores.</summary>
    public static string BankKey(string bankName)
    {
        // Keeps only underscores and characters for which char.IsLetterOrDigit holds, which
        // includes any Unicode letter or digit; "Quiz 1 (Final)" becomes "Quiz1Final", and a null
        // name is treated as empty.
        var key = new string((bankName ?? string.Empty).Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
        // A name with nothing usable, such as "!!!" or an empty one, falls back to "Bank", giving
        // Bank.Bank.ScorePoints. Different banks can end up with one key, as "Quiz 1" and "Quiz-1"
        // both do. BankVariables deduplicates keys, so such banks yield a single set of five
        // variables.
        return key.Length > 0 ? key : "Bank";
    }

    /// <summary>
    /// The part is inserted as given and is not checked against BankParts, so an unknown part
    /// produces a name that IsBuiltIn rejects.
    /// </summary>
    public static string BankVariable(string bankName, string part) => $"Bank.{BankKey(bankName)}.{part}";

    /// <summary>Every Bank.&lt;key&gt;.* variable for the banks in a project.</summary>
    public static IEnumerable<string> BankVariables(Project project) =>
        project.Banks.Select(b => BankKey(b.Name)).Distinct(StringComparer.Ordinal)
            .SelectMany(k => BankParts.Select(part => $"Bank.{k}.{part}"));

    /// <summary>
    /// The key goes through ResultSlideScope.CleanKey, whereas bank keys go through BankKey. The
    /// part is not checked against ResultParts.
    /// </summary>
    public static string ResultVariable(string key, string part) => $"Results.{ResultSlideScope.CleanKey(key)}.{part}";

    /// <summary>Every Results.&lt;key&gt;.* variable for the result slides in a project, followed by the
    /// result row variables.</summary>
    public static IEnumerable<string> ResultVariables(Project project) =>
        project.AllSlides().Select(s => s.ResultScope).OfType<ResultSlideScope>()
            .Select(r => ResultSlideScope.CleanKey(r.Key)).Distinct(StringComparer.Ordinal)
            .SelectMany(k => ResultParts.Select(part => $"Results.{k}.{part}"))
            .Concat(ResultBreakdowns.RowVariables(project));

    private static bool IsResultVariable(string name)
    {
        // A Results name is recognized by its shape alone; the key does not have to belong to any
        // result slide in a project.
        if (name == null || !name.StartsWith("Results.", StringComparison.Ordinal)) return false;
        // Splitting on every dot means a key that contains a dot yields more than three parts and
        // is rejected.
        var parts = name.Split('.');
        // The key must be non-empty and made only of letters, digits or underscores, and the part
        // must equal one of ResultParts ordinally. Results.Final_2.Passed matches, but
        // Results..Passed and Results.Final.passed do not.
        return parts.Length == 3 && parts[1].Length > 0 && parts[1].All(c => char.IsLetterOrDigit(c) || c == '_')
            && ResultParts.Contains(parts[2]);
    }

    /// <summary>
    /// This is the same shape test as IsResultVariable, run against BankParts.
    /// </summary>
    private static bool IsBankVariable(string name)
    {
        if (name == null || !name.StartsWith("Bank.", StringComparison.Ordinal)) return false;
        var parts = name.Split('.');
        // Bank.Quiz1.ScorePercent matches, but Bank.Quiz1.Passed does not, because Passed is a
        // result part and not a bank part.
        return parts.Length == 3 && parts[1].Length > 0 && parts[1].All(c => char.IsLetterOrDigit(c) || c == '_')
            && BankParts.Contains(parts[2]);
    }
}
