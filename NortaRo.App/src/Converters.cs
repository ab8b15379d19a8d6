using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace NortaRo.App;

/// <summary>
/// Resolves a string resource key to the application resource of the same name, so an icon
/// can be named by key.
/// </summary>
public sealed class ResourceKeyToImageConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is string key ? Application.Current?.TryFindResource(key) : null;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        Binding.DoNothing;
}

/// <summary>
/// Collapsed when the value is null, an empty string, false or zero, otherwise visible;
/// the parameter <c>invert</c> flips the result.
/// </summary>
public sealed class NullToCollapsedConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Zero matches only a boxed int; zero of any other numeric type counts as visible.
        var isNull = value is null || value is string s && s.Length == 0 || value is false or 0;
        if (parameter is string s2 && s2 == "invert")
        {
            isNull = !isNull;
        }
        return isNull ? Visibility.Collapsed : Visibility.Visible;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        Binding.DoNothing;
}

/// <summary>
/// True when the value's text equals the parameter's, ignoring case; converts back to the
/// parameter, parsed as an enum where the target type is one.
/// </summary>
public sealed class EqualsConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is not null && parameter is not null && string.Equals(value.ToString(), parameter.ToString(), StringComparison.OrdinalIgnoreCase);

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Unchecking converts back to nothing, which suits radio-button groups where only the
        // checked button writes its value.
        if (value is not true || parameter is null)
        {
            return Binding.DoNothing;
        }

        // Enum.Parse throws when the parameter's text does not name a member of the target enum.
        return targetType.IsEnum ? Enum.Parse(targetType, parameter.ToString()!) : parameter;
    }
}
