namespace NortaRo.Core.Media.Recording;

/// <summary>
/// A single keystroke captured during recording, timestamped in seconds
/// since the clip began.
/// </summary>
public sealed record RecordedKey(double Seconds, string Text, bool IsChar);

/// <summary>
/// One group of keystrokes shown together from Start to End, with the text
/// at each snapshot time.
/// </summary>
public sealed record KeyGroup(double Start, double End, string Text, bool IsShortcut,
    IReadOnlyList<(double At, string Text)> Snapshots);
