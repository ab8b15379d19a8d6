using CommunityToolkit.Mvvm.Input;

namespace NortaRo.App.ViewModels.Triggers;

/// <summary>One "copy these triggers to ..." target:
/// display Name plus the relay command that performs the copy.</summary>
public sealed record TriggerCopyTarget(string Name, RelayCommand Command);
