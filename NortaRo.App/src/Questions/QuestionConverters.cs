#pragma warning disable CS1591 // no XML docs required
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace NortaRo.App.Questions;

/// <summary>
/// A grid-column width flag to a <see cref="GridLength"/>: chosen -> a star share
/// (default 1, or the parameter; a "px" parameter gives pixels), none -> zero
/// (the column closes).
/// </summary>
public sealed class BoolToStarConverter : IValueConverter
{
    private const string PixelSuffix = "px";

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // False, null or a non-bool closes the column.
        if (value is not bool b || !b) return new GridLength(0);
        string spec = parameter as string ?? "1";
        bool isPixel = spec.EndsWith(PixelSuffix, StringComparison.Ordinal);
        // "40px" gives a 40-pixel column; "2" gives a two-star share.
        string number = isPixel ? spec[..^PixelSuffix.Length] : spec;
        // An unreadable number falls back to 1 in the chosen unit, so "xpx" gives one pixel.
        return new GridLength(double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out double pixel)
            ? pixel : 1, isPixel ? GridUnitType.Pixel : GridUnitType.Star);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

/// <summary>Inverts a bool for visibility (hide while another property is chosen).</summary>
public sealed class InverseBoolToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is bool b && b ? Visibility.Collapsed : Visibility.Visible;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
#pragma warning restore CS1591
