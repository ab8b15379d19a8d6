using NortaRo.Wpf.Rendering;

namespace NortaRo.App.ViewModels.Content;

/// <summary>
/// One page of the character editor: its kind, caption and editable value, with a thumbnail.
/// </summary>
public sealed class CharacterEditorPageItem(CharacterEditorPage page, string caption, CharacterThumbnailCrop crop) : CharacterThumbnailItem(crop) {
  /// <summary>
  /// Starts empty rather than null, so bindings always have text to show.
  /// </summary>
  private string _value = string.Empty;

  public CharacterEditorPage Page { get; } = page;

  public string Caption { get; } = caption;

  public string Value {
    get => _value;
    set => SetProperty(ref _value, value);
  }
}
