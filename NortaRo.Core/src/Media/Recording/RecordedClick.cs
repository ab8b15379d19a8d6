namespace NortaRo.Core.Media.Recording;

/// <summary>A mouse click captured during a recording, in seconds from the start and screen pixels.</summary>
public sealed record RecordedClick(double Seconds, double X, double Y, string? Caption = null);
