using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App.ViewModels;

// Gallery item types backing the ribbon. ShapeStyleItem precomputes WPF brushes for a theme
// swatch once (fill, stroke, text, dash list, drop-shadow) so the gallery templates can bind
// plain, frozen values.

/// <summary>One WordArt preset tile: a stable key, a display name, a preview bitmap and the command that applies it.</summary>
public sealed record WordArtItem(string Key, string Name, ImageSource Preview, ICommand Command);

/// <summary>One picture colour-style tile: the value it applies, its tooltip, three representative colours and its command.</summary>
public sealed record PictureCorrectionStep(string Value, string Tooltip, Color Dark, Color Mid, Color Light, ICommand Command);

/// <summary>One shape tile: a command key, a display name, a glyph, a Filled flag and its group.</summary>
public sealed record ShapeCommandItem(string Key, string Name, Geometry Glyph, bool Filled, string Group, ICommand Command)
    : System.ComponentModel.INotifyPropertyChanged
{
    // The item never changes after construction, so the event is never raised.
    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged
    {
        // Empty accessors drop subscriptions, so no handler is ever kept alive by the item.
        add { }
        remove { }
    }
}

/// <summary>
/// One shape-style tile: the swatch plus pre-resolved brushes and the command that applies it.
/// </summary>
public sealed class ShapeStyleItem : System.ComponentModel.INotifyPropertyChanged
{
    // The item never changes after construction, so the event is never raised.
    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged
    {
        add { }
        remove { }
    }
    internal ShapeStyleItem(ShapeStyleSwatch swatch, ICommand apply, Action<ShapeStyleItem>? preview = null)
    {
        Swatch = swatch;
        Apply = apply;
        Preview = preview;
        // A missing colour falls back to transparent fill and stroke but black text, keeping the
        // label readable.
        FillBrush = WpfColors.ToBrush(swatch.PreviewFill, null) ?? Brushes.Transparent;
        StrokeBrush = WpfColors.ToBrush(swatch.PreviewStroke, null) ?? Brushes.Transparent;
        TextBrush = WpfColors.ToBrush(swatch.PreviewText, null) ?? Brushes.Black;
        // Outline width is held to 1 to 3 so every tile draws a visible but equal-weight border;
        // with no outline it is 0, e.g. a width of 5 shows as 3.
        StrokeThickness = swatch.HasOutline ? Math.Clamp(swatch.StrokeWidth, 1.0, 3.0) : 0;
        // Dash lengths are in multiples of StrokeThickness, so a 3-wide stroke with Dash draws
        // 9-unit dashes and 6-unit gaps; unknown or solid styles get an empty list, which draws a
        // solid line.
        DashArray = swatch.Dash switch
        {
            StrokeDash.Dash => new DoubleCollection { 3.0, 2.0 },
            StrokeDash.DashDot => new DoubleCollection { 1.0, 1.5 },
            StrokeDash.LongDash => new DoubleCollection { 6.0, 2.0 },
            _ => new DoubleCollection(),
        };
        // Frozen so the shared collection can be bound from templates without change tracking and
        // used across threads.
        DashArray.Freeze();
        if (swatch.HasShadow)
        {
            var shadow = new DropShadowEffect
            {
                Color = Colors.Black,
                Direction = 270,
                ShadowDepth = Math.Min(4.0, Math.Max(1.0, swatch.ShadowDistance * 0.6)),
                BlurRadius = Math.Min(10.0, Math.Max(2.0, swatch.ShadowBlur * 0.6)),
                Opacity = Math.Clamp(swatch.ShadowOpacity * 1.6, 0.25, 0.7),
            };
            shadow.Freeze();
            Shadow = shadow;
        }
    }

    public ShapeStyleSwatch Swatch { get; }
    public string Name => Swatch.Name;
    public string Group => Swatch.Group;
    public Brush FillBrush { get; }
    public Brush StrokeBrush { get; }
    public double StrokeThickness { get; }
    public DoubleCollection DashArray { get; }
    public Brush TextBrush { get; }
    public Effect? Shadow { get; }
    public ICommand Apply { get; }
    public Action<ShapeStyleItem>? Preview { get; }
}
