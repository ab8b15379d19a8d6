using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Model;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App.ViewModels.Content;

/// <summary>
/// Shared base of the character pickers' items (tiles and editor pages):
/// Giving the thumbnail's crop in one place keeps the two galleries' look identical.
/// </summary>
public abstract class CharacterThumbnailItem(CharacterThumbnailCrop crop) : ObservableObject {
  private readonly CharacterThumbnailCrop _crop = crop;
  private CharacterLook? _look;
  private CharacterLook? _shown;
  private ImageSource? _image;
  private bool _queued;

  /// <summary>The look shown by the thumbnail.</summary>
  public CharacterLook? Look {
    get => _look;
    set {
      if (SetProperty(ref _look, value)) OnPropertyChanged(nameof(Thumbnail));
    }
  }

  /// <summary>
  /// The thumbnail for the current look: a cached image is returned at once; otherwise
  /// a draw is queued at background priority and the last image is shown until it is ready.
  /// </summary>
  public ImageSource? Thumbnail {
    get {
      // A null look keeps whatever image was last shown instead of clearing it.
      if (_look is null || _look == _shown) return _image;
      if (CharacterThumbnails.TryGet(_look, _crop) is { } now) {
        _image = now;
        _shown = _look;
        return now;
      }
      // The flag allows only one pending draw however often bindings read Thumbnail before it
      // runs.
      if (!_queued) {
        _queued = true;
        Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(Draw));
      }
      return _image;
    }
  }

  private void Draw() {
    _queued = false;
    // The look may have changed or been drawn since queuing; the draw renders whatever look is
    // current at run time.
    if (_look is null || _look == _shown) return;
    _image = CharacterThumbnails.Get(_look, _crop);
    _shown = _look;
    // Raised after _shown is set, so the re-read hits the early return instead of queuing again.
    OnPropertyChanged(nameof(Thumbnail));
  }
}
