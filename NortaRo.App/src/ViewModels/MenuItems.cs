using System.Windows.Input;
using System.Windows.Media;

namespace NortaRo.App.ViewModels;

/// <summary>A menu entry bound to a command with its parameter.</summary>
public sealed record MenuCommandItem(string Header, ICommand Command, object? Parameter);

/// <summary>A tile of the button icon gallery: the icon's key and name, its outline, and the command
/// that applies it (with the key as parameter).</summary>
public sealed record ButtonIconItem(string Key, string Name, Geometry Glyph, ICommand Command);

/// <summary>A named set of theme colors: background, text and six accents (hex).</summary>
public sealed record ThemePalette(string Name, string Background, string Text,
    string Accent1, string Accent2, string Accent3, string Accent4, string Accent5, string Accent6);

/// <summary>A device width for the responsive preview.</summary>
public sealed record DevicePreset(string Name, int Width);

/// <summary>
/// Passes a command on through a weak reference, so a menu item built from it does not keep the
/// command's owner alive. Once the command is gone it can no longer execute.
/// </summary>
public sealed class WeakCommand : ICommand
{
    private readonly WeakReference<ICommand> _inner;

    public WeakCommand(ICommand inner) => _inner = new WeakReference<ICommand>(inner);

    public event EventHandler? CanExecuteChanged
    {
        add { if (_inner.TryGetTarget(out var c)) c.CanExecuteChanged += value; }
        remove { if (_inner.TryGetTarget(out var c)) c.CanExecuteChanged -= value; }
    }

    public bool CanExecute(object? parameter) => _inner.TryGetTarget(out var c) && c.CanExecute(parameter);

    public void Execute(object? parameter)
    {
        if (_inner.TryGetTarget(out var c)) c.Execute(parameter);
    }
}

/// <summary>A shape of the insert-shape gallery: its key and name, its outline glyph and whether it
/// is a closed (fillable) shape.</summary>
public sealed record ShapeGalleryItem(string Key, string Name, Geometry Glyph, bool Filled);

/// <summary>A titled group of the shape gallery.</summary>
public sealed record ShapeGalleryGroup(string Name, IReadOnlyList<ShapeGalleryItem> Items);
