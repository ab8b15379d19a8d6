using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace NortaRo.App.Views;

/// <summary>Resolves a button's icon key to its application resource, so a command button names
/// the icon it draws without the view model deciding its shape.</summary>
public sealed class IconKeyConverter : IValueConverter
{
    /// <summary>The resource behind an "Icon.*" key, or null for any other value.</summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is string key && key.StartsWith("Icon.", StringComparison.Ordinal)
            ? Application.Current?.TryFindResource(key)
            : null;

    /// <summary>Not used; icon keys are never written back.</summary>
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
