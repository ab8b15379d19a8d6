/*
 * Immutable record joining a keyed pattern fill's name, swatch brush and command.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
namespace NortaRo.App.ViewModels
{
    public sealed record PatternFillItem(string Key, string Name, Brush Swatch, ICommand Command);
}
