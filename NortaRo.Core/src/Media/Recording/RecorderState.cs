/*
 * Recorder stages; Saving shares the value 5 with Stopping, so Finished is 6.
 */
namespace NortaRo.Core.Media.Recording;

public enum RecorderState
{
    Idle,
    Countdown,
    Starting,
    Recording,
    Paused,
    Stopping,
    Saving = Stopping,
    Finished,
    Cancelled,
    Failed,
}
