namespace NortaRo.Core.Model
{
    /// <summary>What the seek action moves: the visual timeline or a specific media element.</summary>
    public sealed record SeekTimelineAction : TriggerAction
    {
        /// <summary>Optional target selector (cue point name / label).</summary>
        public string TargetId { get; set; } = null!;

        /// <summary>
        /// Selects which of Time, VariableName or CuePointId describes the target. The fields that
        /// Mode does not use still take part in record equality, so two actions that seek to the
        /// same place compare unequal if a leftover value differs in one of them.
        /// </summary>
        public SeekMode Mode { get; set; }

        /// <summary>Target time in seconds when <see cref="Mode"/> uses an explicit time.</summary>
        public double Time { get; set; }

        /// <summary>Variable name when <see cref="Mode"/> is <see cref="SeekMode.UsingVariable"/>.</summary>
        public string VariableName { get; set; } = null!;

        /// <summary>Cue point id when <see cref="Mode"/> is <see cref="SeekMode.ToCuePoint"/>.</summary>
        public string CuePointId { get; set; } = null!;

        /// <summary>Playback state applied after the seek on the targeted timeline/media.</summary>
        public SeekPlayback Then { get; set; }
    }

    /// <summary>Seeks an audio or video element by its media id.</summary>
    public sealed record SeekMediaAction : TriggerAction
    {
        /// <summary>
        /// Field initializers run before the constructor body, so ObjectId starts as an empty
        /// string rather than null despite the null! initializer. An instance built this way
        /// therefore never equals one whose ObjectId was explicitly set to null.
        /// </summary>
        public SeekMediaAction() : base() { ObjectId = string.Empty; }

        /// <summary>Media element id (slide.Media[].Id).</summary>
        public string ObjectId { get; set; } = null!;

        /// <summary>
        /// This record has no VariableName property, so a Mode of SeekMode.UsingVariable has no
        /// variable name to read here; only Time and CuePointId can carry a target.
        /// </summary>
        public SeekMode Mode { get; set; }

        /// <summary>Target time in seconds when <see cref="Mode"/> uses an explicit time.</summary>
        public double Time { get; set; }

        /// <summary>Cue point id when <see cref="Mode"/> is <see cref="SeekMode.ToCuePoint"/>.</summary>
        public string CuePointId { get; set; } = null!;

        /// <summary>Playback state applied after the seek on the targeted media.</summary>
        public SeekPlayback Then { get; set; }
    }

    /// <summary>Moves keyboard focus to the object that carries <see cref="ObjectId"/>'s bookmark scope.</summary>
    public sealed record SetFocusAction : TriggerAction
    {
        /// <summary>
        /// As with SeekMediaAction, the constructor body runs after the property initializer and
        /// leaves ObjectId empty rather than null. Equality treats an empty id and a null id as
        /// different values.
        /// </summary>
        public SetFocusAction() : base() { ObjectId = string.Empty; }

        /// <summary>Bookmark-carrying object id; its slide is shown and the object is focused.</summary>
        public string ObjectId { get; set; } = null!;
    }

    /// <summary>Returns the learner to an assessment to try again (skipping correctly answered questions).</summary>
    public sealed record RetryQuizAction : TriggerAction
    {
        /// <summary>The authored result slide to return to after grading.</summary>
        public string ResultSlideId { get; set; } = null!;

        /// <summary>Only this QuestionBank question set, or all banks when omitted (tag-only selection still applies).</summary>
        public string BankId { get; set; } = null!;

        /// <summary>Only questions carrying this category tag, or all tags when omitted.</summary>
        public string Tag { get; set; } = null!;

        /// <summary>When true, only questions the learner answered incorrectly are shown again.</summary>
        public bool? IncorrectOnly { get; set; }
    }

    /// <summary>Starts a review attempt of a QuestionBank regardless of whether the learner already passed.</summary>
    public sealed record ReviewQuizAction : TriggerAction
    {
        /// <summary>The authored result slide to open for the review.</summary>
        public string ResultSlideId { get; set; } = null!;

        /// <summary>Only this QuestionBank question set, or all banks when omitted (tag-only selection still applies).</summary>
        public string BankId { get; set; } = null!;

        /// <summary>Only questions carrying this category tag, or all tags when omitted.</summary>
        public string Tag { get; set; } = null!;
    }

    /// <summary>Submits results to the LMS as though the learner had reached the named results slide.</summary>
    public sealed record SubmitResultsAction : TriggerAction
    {
        /// <summary>Results slide whose recorded result will be submitted.</summary>
        public string ResultSlideId { get; set; } = null!;
    }

    /// <summary>Shows the player's print view of the current slide. <see cref="TriggerAction.Target"/> must be <see cref="ActionTarget.Player"/>.</summary>
    public sealed record PrintSlideAction : TriggerAction
    {
    }

    /// <summary>Waits for a number of seconds. <see cref="TriggerAction.Target"/> must be <see cref="ActionTarget.Player"/>.</summary>
    public sealed record WaitAction : TriggerAction
    {
        /// <summary>Seconds to wait.</summary>
        public double Seconds { get; set; } = 1;
    }

    /// <summary>Shows tracks matching a language and schedules local narration for that language. <see cref="TriggerAction.Target"/> must be <see cref="ActionTarget.Player"/>.</summary>
    public sealed record SetLanguageAction : TriggerAction
    {
        /// <summary>Primary language code; regional track choice may fall back to siblings or neutral tracks.</summary>
        public string Language { get; set; } = string.Empty;
    }

    /// <summary>Discards setup/session state and returns to Continue or Resume. <see cref="TriggerAction.Target"/> must be <see cref="ActionTarget.Player"/>.</summary>
    public sealed record RestartCourseAction : TriggerAction
    {
    }

    /// <summary>Closes the course runtime shell after applying the competing Exit policy. <see cref="TriggerAction.Target"/> must be <see cref="ActionTarget.Player"/>.</summary>
    public sealed record ExitCourseAction : TriggerAction
    {
    }

    /// <summary>Cancels a pending Jump to Slide or Jump to Section action. <see cref="TriggerAction.Target"/> must be <see cref="ActionTarget.Player"/>.</summary>
    public sealed record CancelJumpAction : TriggerAction
    {
    }
}
