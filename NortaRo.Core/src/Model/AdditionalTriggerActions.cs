using CommunityToolkit.Mvvm.ComponentModel;

namespace NortaRo.Core.Model;

/// <summary>
/// A trigger action that adjusts an embedded media object (video or audio) while the course plays.
/// </summary>
public sealed record AdjustMediaAction : TriggerAction
{
    /// <summary>The id of the embedded media object to adjust.</summary>
    public string ObjectId { get; set; } = string.Empty;

    /// <summary>Which behaviour to invoke on the media object.</summary>
    public MediaAdjustment Adjustment { get; set; }

    /// <summary>The volume to apply. Used only by <see cref="MediaAdjustment.Volume" />.</summary>
    public double Volume { get; set; } = 100d;

    /// <summary>The playback speed to apply. Used only by <see cref="MediaAdjustment.Speed" />.</summary>
    public double Speed { get; set; } = 1d;
}

/// <summary>
/// A trigger action that switches another trigger on or off.
/// </summary>
public sealed record ToggleTriggerAction : TriggerAction
{
    /// <summary>The id of the trigger to act on.</summary>
    public string TriggerId { get; set; } = string.Empty;

    /// <summary>Whether to switch the trigger off, back on, or the other way round.</summary>
    public TriggerToggle Operation { get; set; } = TriggerToggle.Disable;
}

/// <summary>
/// The trigger action that places text on the learner's clipboard.
/// </summary>
public sealed record CopyToClipboardAction : TriggerAction
{
    /// <summary>The text to place on the clipboard.</summary>
    public string Text { get; set; } = string.Empty;
}

/// <summary>
/// The trigger action that starts a download.
/// </summary>
public sealed record DownloadFileAction : TriggerAction
{
    /// <summary>
    /// The id of the resource to download.
    /// </summary>
    public string ResourceId { get; set; } = string.Empty;
}

/// <summary>
/// The trigger action that records one xAPI statement.
/// </summary>
public sealed record XapiStatementAction : TriggerAction
{
    /// <summary>
    /// The verb id.
    /// </summary>
    public string Verb { get; set; } = "experienced";

    /// <summary>
    /// The verb's display text.
    /// </summary>
    public string VerbDisplay { get; set; } = string.Empty;

    /// <summary>
    /// The activity id being reported on.
    /// </summary>
    public string ActivityId { get; set; } = string.Empty;

    /// <summary>
    /// The activity's display name.
    /// </summary>
    public string ActivityName { get; set; } = string.Empty;

    /// <summary>
    /// The raw score text.
    /// </summary>
    public string Score { get; set; } = string.Empty;

    /// <summary>
    /// What the result reports for success.
    /// </summary>
    public XapiSuccess Success { get; set; }

    /// <summary>
    /// Whether the result reports completion.
    /// </summary>
    public bool Completion { get; set; }

    /// <summary>
    /// The learner's response.
    /// </summary>
    public string Response { get; set; } = string.Empty;

    /// <summary>
    /// The raw extensions text.
    /// </summary>
    public string Extensions { get; set; } = string.Empty;
}

/// <summary>
/// The trigger action that grades a question.
/// </summary>
public sealed record GradeQuestionAction : TriggerAction
{
    /// <summary>
    /// The question to grade.
    /// </summary>
    public string ObjectId { get; set; }

    /// <summary>
    /// Whether to show the question's own feedback once graded.
    /// </summary>
    public bool ShowFeedback { get; set; }
}

/// <summary>
/// The trigger action that resets a question.
/// </summary>
public sealed record ResetQuestionAction : TriggerAction
{
    /// <summary>
    /// The question to reset.
    /// </summary>
    public string ObjectId { get; set; }
}

/// <summary>
/// The trigger action that prints a certificate of completion.
/// </summary>
public sealed record PrintCertificateAction : TriggerAction
{
    /// <summary>
    /// The certificate's title, e.g. "Certificate of Achievement".
    /// </summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// The name the certificate is awarded to.
    /// </summary>
    public string LearnerName { get; set; } = string.Empty;

    /// <summary>
    /// The message shown on the certificate.
    /// </summary>
    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// Whether the score is shown on the certificate.
    /// </summary>
    public bool IncludeScore { get; set; } = true;

    /// <summary>
    /// Whether the certificate is printed only when the learner has passed.
    /// </summary>
    public bool OnlyWhenPassed { get; set; } = false;
}

/// <summary>
/// The trigger action that controls a timer.
/// </summary>
public sealed record ControlTimerAction : TriggerAction
{
    /// <summary>
    /// The id of the timer to operate on.
    /// </summary>
    public string ObjectId { get; set; } = string.Empty;

    /// <summary>
    /// What to do to the timer.
    /// </summary>
    public TimerOperation Operation { get; set; }
}

