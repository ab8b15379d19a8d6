namespace NortaRo.App.ViewModels.Recording;

/// <summary>The stages of a screen recording, from setup to saving.</summary>
public enum RecordingPhase
{
    Setup,
    Countdown,
    Starting,
    Recording,
    Paused,
    Saving,
}

/// <summary>What a finished recording becomes in the project: a video, or step-by-step slides in one
/// or all of the Show me / Try me / Test me modes.</summary>
public enum RecordingInsertMode
{
    Video,
    ShowMe,
    TryMe,
    TestMe,
    AllModes,
}
