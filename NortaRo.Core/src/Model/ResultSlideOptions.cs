namespace NortaRo.Core.Model;

/// <summary>
/// The settings of a results slide: its name, its buttons, its pass mark and its messages.
/// </summary>
public sealed record ResultSlideOptions
{
    /// <summary>The name of the results slide.</summary>
    public string Name { get; init; } = "Quiz Results";

    /// <summary>Whether the learner is offered a review of their attempt's answers.</summary>
    public bool ReviewButton { get; init; } = true;

    /// <summary>Whether the learner is offered a retry.</summary>
    public bool RetryButton { get; init; } = true;

    /// <summary>Whether a Print button is shown.</summary>
    public bool PrintButton { get; init; }

    /// <summary>Whether a Download Certificate button is shown.</summary>
    public bool CertificateButton { get; init; }

    /// <summary>The percentage the learner needs to pass.</summary>
    public double PassingPercent { get; init; } = 80;

    /// <summary>The message shown when the learner passed.</summary>
    public string PassedText { get; init; } = "Congratulations, you passed!";

    /// <summary>Whether the results slide's layout is responsive.</summary>
    public bool Responsive { get; init; } = true;

    /// <summary>The message shown when the learner did not pass.</summary>
    public string FailedText { get; init; } = "You did not pass. Review the questions and try again.";

    /// <summary>Which kind of results slide this is.</summary>
    public ResultSlideKind Kind { get; init; } = ResultSlideKind.Graded;

    /// <summary>The message shown on a survey results slide.</summary>
    public string SurveyText { get; init; } = "Thank you for completing the survey.";
}
