using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Theming;

namespace NortaRo.App.ViewModels.Design;

/// <summary>
/// One editable palette slot in the Theme Colors dialog; a value change
/// notifies the owning dialog.
/// </summary>
public sealed partial class ThemeColorSlot : ObservableObject {
  private readonly Action _changed;

  /// <summary>
  /// The changed callback runs on every value change, including the ones Reset makes while the
  /// owner is suppressing rebuilds.
  /// </summary>
  public ThemeColorSlot(string key, string label, string value, Action changed) {
    Key = key;
    Label = label;
    _value = value;
    _changed = changed;
  }

  /// <summary>The slot's key in the color scheme.</summary>
  public string Key { get; }

  public string Label { get; }

  [ObservableProperty] private string _value;

  partial void OnValueChanged(string value) => _changed();
}

/// <summary>
/// The Theme Colors dialog's view model: the twelve palette slots and a live draft theme.
/// Creating starts from the given palette; editing starts from a custom set's own.
/// </summary>
public sealed partial class ThemeColorsDialogViewModel : ObservableObject {
  /// <summary>Slot keys of the color scheme with their display labels.</summary>
  private static readonly (string Key, string Label)[] s_slots = [("dark1", "Text/Background - Dark 1"), ("light1", "Text/Background - Light 1"), ("dark2", "Text/Background - Dark 2"), ("light2", "Text/Background - Light 2"), ("accent1", "Accent 1"), ("accent2", "Accent 2"), ("accent3", "Accent 3"), ("accent4", "Accent 4"), ("accent5", "Accent 5"), ("accent6", "Accent 6"), ("hyperlink", "Hyperlink"), ("followedhyperlink", "Followed Hyperlink")];

  private readonly CourseTheme _basis;
  private readonly ColorScheme _start;
  private bool _resetting;

  [ObservableProperty, NotifyPropertyChangedFor(nameof(CanSave))]
  private string _name;

  [ObservableProperty]
  private CourseTheme _draft;

  public ObservableCollection<ThemeColorSlot> Slots { get; } = [];

  /// <param name="basis">The theme the draft preview is built from.</param>
  public ThemeColorsDialogViewModel(CourseTheme basis, ColorScheme start, string name, bool editing) {
    _basis = basis;
    // Kept as the point Reset returns to.
    _start = start.Clone();
    _name = name;
    IsEditing = editing;
    foreach (var (key, label) in s_slots)
      Slots.Add(new(key, label, Hex(_start.GetSlot(key)), Touch));
    // The generated property is used here so bindings see the first draft; the slots already
    // exist, so Colors reads real values.
    Draft = MakeDraft();
  }

  public bool IsEditing { get; }

  public string Title => IsEditing ? "Edit Theme Colors" : "Create New Theme Colors";

  public bool CanSave => !string.IsNullOrWhiteSpace(Name);

  /// <summary>The finished set built from the trimmed name and the slots. Null while the dialog cannot save.</summary>
  public CustomColorSet? Result => CanSave ? new CustomColorSet(Name.Trim(), Colors) : null;

  /// <summary>The slot values as a color scheme; unparsable values keep the starting color.</summary>
  public ColorScheme Colors {
    get {
      var scheme = _start.Clone();
      // Only the palette is part of a set.
      scheme.SemanticOverrides.Clear();
      foreach (var slot in Slots)
        if (Rgba.TryParse(slot.Value, out _)) scheme.SetSlot(slot.Key, slot.Value);
      return scheme;
    }
  }

  /// <summary>Sets the value of the slot with the given key.</summary>
  public void Set(string key, string value) => Slots.First(s => s.Key == key).Value = value;

  /// <summary>Restores every slot to its starting color and rebuilds the draft once.</summary>
  public void Reset() {
    // Suppresses the twelve per-slot rebuilds; the finally clears the flag even if a setter
    // throws, and one Touch then rebuilds once.
    _resetting = true;
    try {
      foreach (var slot in Slots)
        slot.Value = Hex(_start.GetSlot(slot.Key));
    } finally {
      _resetting = false;
    }
    Touch();
  }

  private void Touch() {
    if (_resetting) return;
    Draft = MakeDraft();
  }

  private CourseTheme MakeDraft() {
    // The draft is a fresh clone each time, so the preview never mutates the basis theme.
    var doc = _basis.Clone(false);
    doc.Colors = Colors;
    // Color and font variants are dropped from the preview.
    doc.Variants.RemoveAll(v => v.Kind is VariantKind.Custom or VariantKind.Custom);
    return doc;
  }

  private static string Hex(string? v) => v is null || !Rgba.TryParse(v, out var rgba) ? "#000000" : rgba.ToHex();
}
