/*
 * Holds a quiz's settings as observable properties, several of which clamp the incoming value
 * before SetProperty stores it, so a binding can never leave an out-of-range number behind. The
 * static QuestionSlideModeFor picks the layout mode for a new question slide in a fixed order: the
 * quiz's explicit choice first, then the mode most of the project's slides use, then the default
 * layout's mode, then Fixed.
 */
using System.Text.Json.Serialization;

using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Scoring;

namespace NortaRo.Core.Model;

/// <summary>Quiz behaviour: the passing mark, where results go, attempt limit, timer, and question navigation.</summary>
public sealed class QuizSettings : ObservableObject
{
    private double _passingPercent = 80;
    private string? _resultSlideId;
    private bool _roundUp;
    private bool _reviewShowsAttempts = true;
    private bool _onlyScoreViewed;
    private bool _timerEnabled;
    private double _timeLimitSeconds = 600;
    private QuizReviewMode _reviewMode;
    private bool _reviewShowsCorrectAnswers = true;
    private QuizResetMode _resetMode;
    private int _attempts;
    private QuizTimerStart _timerStart;
    private QuizTimerFormat _timerFormat;

    /// <summary>
    /// Clamped before comparison, so 120 is stored as 100 and -5 as 0; setting 120 when the value
    /// is already 100 raises no change notification.
    /// </summary>
    public double PassingPercent           { get => _passingPercent; set => SetProperty(ref _passingPercent, Math.Clamp(value, 0, 100)); }
    /// <summary>The mode a new question slide is created in. Null = follow the slide count, then the default layout, falling back to Fixed.</summary>
    [JsonPropertyName("questionSlideMode")]
    public SlideLayoutMode? NewQuestionSlideMode { get => _newQuestionSlideMode; set => SetProperty(ref _newQuestionSlideMode, value); }
    private SlideLayoutMode? _newQuestionSlideMode;

    /// <summary>The mode a new question slide starts in, under this quiz's convention.</summary>
    public static SlideLayoutMode QuestionSlideModeFor(Project project)
    {
        // A null project has nothing to count or consult, so it falls straight to Fixed.
        if (project is null) return SlideLayoutMode.Fixed;
        if (project.Quiz.NewQuestionSlideMode is { } choice) return choice;

        // Every slide whose mode is not Responsive counts as fixed, so any other mode adds to the
        // fixed tally.
        var responsive = 0; var fixeds = 0;
        foreach (var slide in project.AllSlides())
        {
            if (slide.Mode == SlideLayoutMode.Responsive) responsive++; else fixeds++;
        }
        // Only a strict majority decides here: 3 responsive against 2 fixed gives Responsive,
        // while 2 against 2, or a project with no slides (0 against 0), goes on to the default
        // layout.
        if (responsive != fixeds) return responsive > fixeds ? SlideLayoutMode.Responsive : SlideLayoutMode.Fixed;
        // A missing default layout id or a lookup that finds nothing makes FindLayout return null,
        // which lands on Fixed.
        return project.FindLayout(project.DefaultLayoutId)?.Mode ?? SlideLayoutMode.Fixed;
    }
    /// <summary>The results slide; null means the last slide.</summary>
    public string? ResultSlideId           { get => _resultSlideId; set => SetProperty(ref _resultSlideId, value); }
    public bool RoundUp                    { get => _roundUp; set => SetProperty(ref _roundUp, value); }
    public bool ReviewShowsAttempts        { get => _reviewShowsAttempts; set => SetProperty(ref _reviewShowsAttempts, value); }
    // False lets an assessment quiz review their result without being handed the answer key.
    public bool ReviewShowsCorrectAnswers  { get => _reviewShowsCorrectAnswers; set => SetProperty(ref _reviewShowsCorrectAnswers, value); }
    public QuizReviewMode ReviewMode       { get => _reviewMode; set => SetProperty(ref _reviewMode, value); }
    public QuizResetMode ResetMode         { get => _resetMode; set => SetProperty(ref _resetMode, value); }
    public bool OnlyScoreViewed            { get => _onlyScoreViewed; set => SetProperty(ref _onlyScoreViewed, value); }
    /// <summary>
    /// Negative counts are raised to 0, so -3 is stored as 0.
    /// </summary>
    public int Attempts                    { get => _attempts; set => SetProperty(ref _attempts, Math.Max(0, value)); }
    public bool TimerEnabled               { get => _timerEnabled; set => SetProperty(ref _timerEnabled, value); }
    /// <summary>
    /// Has a floor of 60 seconds: a limit of 30 is stored as 60, and the default of 600 is ten
    /// minutes.
    /// </summary>
    public double TimeLimitSeconds         { get => _timeLimitSeconds; set => SetProperty(ref _timeLimitSeconds, Math.Max(60, value)); }
    public QuizTimerStart TimerStart       { get => _timerStart; set => SetProperty(ref _timerStart, value); }
    public QuizTimerFormat TimerFormat     { get => _timerFormat; set => SetProperty(ref _timerFormat, value); }
    /// <summary>
    /// Left out of the written JSON while it holds the enum's default value.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public QuestionTimeoutAction TimeUpAction { get => _timeUpAction; set => SetProperty(ref _timeUpAction, value); }
    private QuestionTimeoutAction _timeUpAction;

    public bool ExtendTimeAllowed { get => _extendTimeAllowed; set => SetProperty(ref _extendTimeAllowed, value); }
    /// <summary>
    /// These three setters route through the TimeExtension clamp helpers, so the stored value is
    /// the helper's result rather than the raw input.
    /// </summary>
    public double ExtendTimeSeconds { get => _extendTimeSeconds; set => SetProperty(ref _extendTimeSeconds, TimeExtension.ClampSeconds(value)); }
    public int MaxTimeExtensions { get => _maxTimeExtensions; set => SetProperty(ref _maxTimeExtensions, TimeExtension.ClampMax(value)); }
    public double TimeWarningSeconds { get => _timeWarningSeconds; set => SetProperty(ref _timeWarningSeconds, TimeExtension.ClampWarning(value)); }
    public bool LearnerCanAdjustTime { get => _learnerCanAdjustTime; set => SetProperty(ref _learnerCanAdjustTime, value); }
    private bool _extendTimeAllowed;
    private double _extendTimeSeconds = 60;
    private int _maxTimeExtensions = 10;
    private double _timeWarningSeconds = 20;
    private bool _learnerCanAdjustTime;
}
