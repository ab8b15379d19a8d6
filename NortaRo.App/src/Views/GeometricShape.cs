using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using NortaRo.Core.Shapes.Icons;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App.Views;

/// <summary>Draws an icon of the shared catalog by its key, for the icon gallery's tiles: the
/// glyph stroked on its 24-unit grid, and the bounds it is shown at.</summary>
public static class GeometricShape
{
    /// <summary>An icon key to the glyph's drawing.</summary>
    public static IValueConverter DrawingConverter { get; } = new Converter(key => Drawing(key));

    /// <summary>An icon key to the area of the glyph's drawing, for a viewbox.</summary>
    public static IValueConverter BoundsConverter { get; } = new Converter(key =>
        Drawing(key) is { Bounds: { IsEmpty: false } bounds } ? bounds : new Rect(0, 0, 24, 24));

    private static Drawing Drawing(string? key)
    {
        var pen = new Pen(Brushes.Black, 2) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round };
        var drawing = new GeometryDrawing(null, pen, IconOutline.Native(IconOutline.Resolve(key)).ToGeometry());
        drawing.Freeze();
        return drawing;
    }

    private sealed class Converter(Func<string?, object> convert) : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => convert(value as string);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }
}
