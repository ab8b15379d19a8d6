/*
 * Immutable record pairing a keyed, named preview thumbnail with a current flag and command.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
namespace NortaRo.App.ViewModels
{
    public sealed record ArtisticPreviewItem(string Key, string Name, ImageSource Thumbnail, bool IsCurrent, ICommand Command);
}
