using System.Windows.Input;

namespace NortaRo.App.ViewModels.Recording;

/// <summary>What the small bar shown while recording displays and offers: a value (time or step
/// count), a status, and pause, stop and (where there is one) discard.</summary>
public interface IRecordingBarModel
{
    string BarValue { get; }

    string BarStatus { get; }

    ICommand BarPauseCommand { get; }

    ICommand BarStopCommand { get; }

    /// <summary>Null where the recording cannot be thrown away from the bar.</summary>
    ICommand? BarDiscardCommand { get; }
}
