using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NortaRo.Core.Model;

namespace NortaRo.Wpf.Rendering;

/// <summary>
/// The model's colour and fill text (hex, <c>@theme</c> references, gradients, patterns, picture
/// and texture fills) as WPF colours and brushes. Every brush returned is frozen.
/// </summary>
public static class WpfColors
{
    /// <summary>The colour <paramref name="value"/> names, theme references resolved through
    /// <paramref name="theme"/>; null when it names none.</summary>
    public static Color? ToColor(string? value, Theme? theme = null)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        var resolved = theme is not null ? theme.ResolveColor(value) : value;
        return ColorValue.TryParse(resolved, out var r, out var g, out var b, out var a)
            ? Color.FromArgb(a, r, g, b)
            : null;
    }

    /// <summary>The colour as the model writes it.</summary>
    public static string FromColor(Color color) => ColorValue.Format(color.R, color.G, color.B, color.A);

    /// <summary>A solid (or gradient) brush for <paramref name="value"/>; null when it names no colour.</summary>
    public static Brush? ToBrush(string? value, Theme? theme = null)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        if (GradientPaint.IsGradient(value)) return Gradient(value, theme);
        return ToColor(value, theme) is { } color ? Freeze(new SolidColorBrush(color)) : null;
    }

    /// <summary>
    /// A brush for any fill: a colour, a gradient, a pattern, a picture (its asset id turned into
    /// a file through <paramref name="picturePath"/>) or a texture. Null when nothing can be drawn.
    /// </summary>
    public static Brush? ToFillBrush(this string? fill, Theme? theme, Func<string, string?>? picturePath)
    {
        if (string.IsNullOrWhiteSpace(fill)) return null;
        if (GradientPaint.IsGradient(fill)) return Gradient(fill, theme);
        if (PatternPaint.TryParse(fill, out var pattern) && pattern is not null)
        {
            var png = pattern.Png(c => theme?.ResolveColor(c) ?? c);
            return png is null ? null : Freeze(Tile(Decode(png), PatternPaint.Cell * PatternPaint.PngScale, 1));
        }
        if (PicturePaint.TryParse(fill, out var picture))
        {
            if (picture.IsTexture)
                return TextureLibrary.Png(picture.Source) is { } texture
                    ? Freeze(Tile(Decode(texture), TextureLibrary.Size, picture.Scale / 100))
                    : null;
            if (picturePath?.Invoke(picture.Source) is not { } path || PictureFile(path) is not { } source) return null;
            if (!picture.Tile)
                return Freeze(new ImageBrush(source) { Stretch = Stretch.Fill });
            var brush = Tile(source, source.PixelWidth, picture.Scale / 100);
            if (brush.Viewport is var v)
                brush.Viewport = new Rect(picture.OffsetX, picture.OffsetY, v.Width, v.Height);
            return Freeze(brush);
        }
        return ToBrush(fill, theme);
    }

    /// <summary>The picture file at <paramref name="path"/>, decoded and frozen; null when it cannot be read.</summary>
    public static BitmapSource? PictureFile(string path) => SlideRenderer.LoadImage(path);

    private static Brush? Gradient(string value, Theme? theme)
    {
        if (!GradientPaint.TryParse(value, out var g) || g is null || g.Stops.Count == 0) return null;
        var stops = new GradientStopCollection(g.Stops.Select(s =>
        {
            var c = ToColor(s.Color, theme) ?? Colors.Transparent;
            return new GradientStop(Color.FromArgb((byte)Math.Round(c.A * s.Opacity), c.R, c.G, c.B), Math.Clamp(s.Offset, 0, 1));
        }));
        if (g.Radial)
            return Freeze(new RadialGradientBrush(stops));
        // The angle turns clockwise from left-to-right, as on the slide.
        var rad = g.Angle * Math.PI / 180;
        var (dx, dy) = (Math.Cos(rad) / 2, Math.Sin(rad) / 2);
        return Freeze(new LinearGradientBrush(stops, new Point(0.5 - dx, 0.5 - dy), new Point(0.5 + dx, 0.5 + dy)));
    }

    private static ImageBrush Tile(BitmapSource source, double size, double scale)
    {
        var side = Math.Max(1, size * scale);
        return new ImageBrush(source)
        {
            TileMode = TileMode.Tile,
            Stretch = Stretch.Fill,
            ViewportUnits = BrushMappingMode.Absolute,
            Viewport = new Rect(0, 0, side, side * source.PixelHeight / Math.Max(1, source.PixelWidth)),
        };
    }

    private static BitmapSource Decode(byte[] png)
    {
        using var stream = new System.IO.MemoryStream(png);
        var frame = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
        frame.Freeze();
        return frame;
    }

    private static T Freeze<T>(T f) where T : Freezable
    {
        f.Freeze();
        return f;
    }
}
