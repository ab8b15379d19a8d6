using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Theming;

namespace NortaRo.App.ViewModels.Design;

/// <summary>
/// View model for the Theme Fonts dialog: a named heading/body font pair.
/// Creating starts from the given fonts; editing starts from a set's own.
/// </summary>
public sealed partial class ThemeFontsDialogViewModel : ObservableObject {
  /// <summary>The installed font family names, loaded once and sorted.</summary>
  private static IReadOnlyList<string>? s_fonts;

  /// <summary>
  /// Fields are set directly, not through the generated properties, so no change notifications fire
  /// before the dialog is bound.
  /// </summary>
  public ThemeFontsDialogViewModel(CourseTheme basis, string heading, string body, string name, bool editing) {
    Basis = basis;
    _heading = heading;
    _body = body;
    _name = name;
    IsEditing = editing;
  }

  /// <summary>The theme the dialog's font set is authored against.</summary>
  public CourseTheme Basis { get; }

  public bool IsEditing { get; }

  public string Title => IsEditing ? "Edit Theme Fonts" : "Create New Theme Fonts";

  /// <summary>
  /// All three fields must hold more than whitespace; a blank heading or body font blocks saving
  /// just like a blank name.
  /// </summary>
  public bool CanSave => !string.IsNullOrWhiteSpace(Name) && !string.IsNullOrWhiteSpace(Heading) && !string.IsNullOrWhiteSpace(Body);

  /// <summary>
  /// The finished set built from the trimmed fields. Null while the dialog cannot save.
  /// </summary>
  public CustomFontSet? Result => CanSave ? new CustomFontSet(Name.Trim(), Heading.Trim(), Body.Trim()) : null;

  /// <summary>
  /// Each edit re-raises CanSave so the Save button's enabled state follows the text as it is
  /// typed.
  /// </summary>
  [ObservableProperty, NotifyPropertyChangedFor(nameof(CanSave))]
  private string _heading;

  [ObservableProperty, NotifyPropertyChangedFor(nameof(CanSave))]
  private string _body;

  [ObservableProperty, NotifyPropertyChangedFor(nameof(CanSave))]
  private string _name;

  /// <summary>
  /// The installed system font families, distinct and sorted; a failure to enumerate
  /// them falls back to a few common fonts, so the dialog still opens.
  /// </summary>
  public static IReadOnlyList<string> InstalledFonts => s_fonts ??= LoadFonts();

  /// <summary>
  /// Names are de-duplicated ignoring case, then sorted by the current culture, so "arial" and
  /// "Arial" appear once.
  /// </summary>
  private static IReadOnlyList<string> LoadFonts() {
    try {
      return System.Windows.Media.Fonts.SystemFontFamilies.Select(f => f.Source).Where(n => !string.IsNullOrWhiteSpace(n)).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase).ToList();
    } catch (Exception error) when (error is InvalidOperationException or IOException or UriFormatException) {
      // Only these three exception kinds fall back; any other failure still propagates out of
      // InstalledFonts.
      return ["Segoe UI", "Arial", "Georgia"];
    }
  }
}
