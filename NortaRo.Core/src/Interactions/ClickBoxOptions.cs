namespace NortaRo.Core.Interactions;

/// <summary>
/// Tunable behavior knobs for the ClickBox interaction.
/// </summary>
public sealed class ClickBoxOptions
{
    public int Attempts { get; set; } = 3;
    public string SuccessText { get; set; } = "Correct!";
    public string FailureText { get; set; } = "Not quite. Try again.";
    public bool SuccessGoesNext { get; set; }
    public string? LastTrySlideId { get; set; }
    public ClickBoxAfterLastTry AfterLastTry { get; set; } = ClickBoxAfterLastTry.NextSlide;

    /// <summary>
    /// Boolean view of <see cref="AfterLastTry"/>: true when the last try goes to the next slide.
    /// </summary>
    public bool LastAttemptGoesNext
    {
        get => AfterLastTry == ClickBoxAfterLastTry.NextSlide;
        // Setting false maps to StayOnSlide, so any other AfterLastTry value is lost.
        set => AfterLastTry = value ? ClickBoxAfterLastTry.NextSlide : ClickBoxAfterLastTry.StayOnSlide;
    }

    /// <summary>
    /// MemberwiseClone copies fields shallowly; every field here is a value type or an immutable
    /// string, so the copy shares no mutable state.
    /// </summary>
    public ClickBoxOptions Clone() => (ClickBoxOptions)MemberwiseClone();
}

/// <summary>Where a click box sends the learner after the last failed try.</summary>
public enum ClickBoxAfterLastTry { StayOnSlide, NextSlide, JumpToSlide }
