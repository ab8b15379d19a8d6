using System.Windows;
using System.Windows.Controls;

namespace NortaRo.App.Views;

/// <summary>Attached settings of the ribbon's combo boxes.</summary>
public static class Combo
{
    /// <summary>The text a combo shows while nothing is chosen (see <see cref="RibbonComboDisplay"/>).</summary>
    public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.RegisterAttached(
        "Placeholder", typeof(string), typeof(Combo), new PropertyMetadata(string.Empty));

    public static string GetPlaceholder(DependencyObject d) => (string?)d.GetValue(PlaceholderProperty) ?? string.Empty;
    public static void SetPlaceholder(DependencyObject d, string? value) => d.SetValue(PlaceholderProperty, value ?? string.Empty);
}

/// <summary>Measures a combo box's items.</summary>
public static class ComboFit
{
    /// <summary>The width of the widest item's text in the box's font; null while it has no items.</summary>
    public static double? WidestItem(ComboBox cb)
    {
        if (cb.Items.Count == 0) return null;
        double widest = 0;
        foreach (var item in cb.Items)
        {
            var text = new TextBlock { Text = ComboSearch.TextOf(cb, item), FontFamily = cb.FontFamily, FontSize = cb.FontSize, FontWeight = cb.FontWeight };
            text.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            widest = Math.Max(widest, text.DesiredSize.Width);
        }
        return widest;
    }
}

/// <summary>The width of an input control's field, which the combo fit sets.</summary>
public static class InputControlProperties
{
    public static readonly DependencyProperty InputWidthProperty = DependencyProperty.RegisterAttached(
        "InputWidth", typeof(double), typeof(InputControlProperties),
        new PropertyMetadata(0.0, (d, e) => { if (d is FrameworkElement element) element.Width = (double)e.NewValue; }));

    public static double GetInputWidth(DependencyObject d) => (double)d.GetValue(InputWidthProperty);
    public static void SetInputWidth(DependencyObject d, double value) => d.SetValue(InputWidthProperty, value);
}
