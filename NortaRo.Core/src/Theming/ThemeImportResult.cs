namespace NortaRo.Core.Theming;

/// <summary>
/// The result of importing a theme: the theme itself, warnings about what was dropped or reset,
/// and the EMBEDDED ASSETS keyed by their name. The caller decides where to store the assets;
/// the core layer does not touch disk.
/// </summary>
public sealed record ThemeImportResult(
    CourseTheme Theme, IReadOnlyList<string> Warnings, IReadOnlyDictionary<string, byte[]> Assets);
