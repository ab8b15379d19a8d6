namespace NortaRo.App.Services;

/// <summary>
/// One recoverable course — projected from <see cref="AutoSaveService.ListRecoverable"/> for
/// display.
/// </summary>
/// <param name="ProjectPath">What Recover opens (the autosaved .cfproj).</param>
/// <param name="OriginalPath">The file the project was opened from; null when it never had one.</param>
/// <param name="Title">The project's display name, as the title bar shows it.</param>
/// <param name="SavedAt">When the autosave was last written.</param>
public sealed record RecoveryItem(string ProjectPath, string? OriginalPath, string Title, DateTime SavedAt);
