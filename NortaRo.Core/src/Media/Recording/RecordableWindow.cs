namespace NortaRo.Core.Media.Recording;

/// <summary>
/// A top-level window that can be recorded: its title, its desktop bounds and its handle.
/// </summary>
public sealed record RecordableWindow(string Title, ScreenRegion Bounds, nint Handle = default);
