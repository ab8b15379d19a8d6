using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Model;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App.ViewModels.Content;

/// <summary>
/// One clickable look in the picker: its caption, group, the change it applies to a look
/// and its thumbnail.
/// </summary>
public sealed class CharacterPickerTile : CharacterThumbnailItem {
  private bool _isSelected;

  /// <summary>
  /// The command passes the tile itself, so the owner's pick handler knows which choice was
  /// clicked.
  /// </summary>
  internal CharacterPickerTile(string id, string caption, string group, CharacterThumbnailCrop crop, Func<CharacterLook, CharacterLook> apply, Action<CharacterPickerTile> pick) : base(crop) {
    Id = id;
    Caption = caption;
    Group = group;
    Apply = apply;
    // The lambda captures this tile, so one owner callback can serve every tile.
    PickCommand = new RelayCommand(() => pick(this));
  }

  /// <summary>The key of the choice this tile stands for.</summary>
  public string? Id { get; }

  public string Caption { get; }

  /// <summary>The group heading the tile belongs to ("Headwear", ...).</summary>
  public string? Group { get; }

  /// <summary>The curated look this choice applies, given the character being authored.</summary>
  internal Func<CharacterLook, CharacterLook> Apply { get; }

  public ICommand PickCommand { get; }

  /// <summary>Whether the current look already includes this tile.</summary>
  public bool IsSelected {
    get => _isSelected;
    // Set by the owner; SetProperty raises a change only when the value actually differs.
    set => SetProperty(ref _isSelected, value);
  }
}
