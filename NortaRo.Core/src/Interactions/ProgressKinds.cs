namespace NortaRo.Core.Interactions;

/// <summary>How a progress meter is drawn.</summary>
public enum ProgressShape { Bar, Ring }

/// <summary>What a progress meter writes beside its fill: a whole percentage, the value over the maximum, or nothing.</summary>
public enum ProgressLabel { None, Percent, Value }

/// <summary>How a timer shows its clock: as a dial, as a progress bar, or as its text alone.</summary>
public enum TimerDisplay { Dial, ProgressBar, Text }
