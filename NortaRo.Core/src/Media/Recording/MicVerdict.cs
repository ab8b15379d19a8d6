namespace NortaRo.Core.Media.Recording;

/// <summary>
/// What the meter is saying about the microphone right now.
/// </summary>
public enum MicVerdict { Listening, Silent, Quiet, Good, Loud }
