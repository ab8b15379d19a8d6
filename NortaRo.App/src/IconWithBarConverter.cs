using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using NortaRo.Core.Model;
using NortaRo.App.ViewModels;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App;

public sealed class IconWithBarConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        var theme = (System.Windows.Application.Current?.MainWindow?.DataContext as MainViewModel)
            ?.Document
            ?.Project
            .Theme;
        // The first bound value is the bar colour as a string; a non-string value, no values, or a
        // null brush from the lookup all give a transparent bar.
        var bar = WpfColors.ToBrush(values.FirstOrDefault() as string, theme) ?? Brushes.Transparent;
        var group = new DrawingGroup();
        // The converter parameter names an application resource; if it is missing or not an
        // ImageSource, only the bar is drawn.
        if (parameter is string key && System.Windows.Application.Current?.TryFindResource(key) is ImageSource icon)
        {
            // The icon fills x 1–15, y 0–12, leaving the bar at y 13–16 beneath it.
            group.Children.Add(new ImageDrawing(icon, new Rect(1, 0, 14, 12)));
        }

        group.Children.Add(new GeometryDrawing(bar, null, new RectangleGeometry(new Rect(0, 13, 16, 3))));
        var image = new DrawingImage(group);
        // A frozen DrawingImage cannot be changed, so WPF skips change tracking for it.
        image.Freeze();
        return image;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        => Array.Empty<object>();
}
