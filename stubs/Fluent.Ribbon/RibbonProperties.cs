// Stand-in for Fluent.Ribbon: control sizes, icon sizes and the shared interfaces of ribbon controls.
using System.ComponentModel;
using System.Globalization;
using System.Windows;

namespace Fluent;

/// <summary>Stand-in: the size a ribbon control shows in.</summary>
public enum RibbonControlSize
{
    Large,
    Middle,
    Small,
}

/// <summary>Stand-in: how big a group's icon is drawn.</summary>
public enum IconSize
{
    Small,
    Medium,
    Large,
    Custom,
}

/// <summary>Stand-in: the sizes a control takes in a group's large, middle and small state.
/// A string gives them by name: "Middle" for all three, or "Large Middle Small".</summary>
[TypeConverter(typeof(RibbonControlSizeDefinitionConverter))]
public readonly record struct RibbonControlSizeDefinition(RibbonControlSize Large, RibbonControlSize Middle, RibbonControlSize Small)
{
    public static implicit operator RibbonControlSizeDefinition(string text) => Parse(text);

    public static RibbonControlSizeDefinition Parse(string text)
    {
        var parts = text.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(p => Enum.Parse<RibbonControlSize>(p, ignoreCase: true)).ToArray();
        return parts.Length switch
        {
            0 => new(RibbonControlSize.Large, RibbonControlSize.Large, RibbonControlSize.Large),
            1 => new(parts[0], parts[0], parts[0]),
            2 => new(parts[0], parts[1], parts[1]),
            _ => new(parts[0], parts[1], parts[2]),
        };
    }
}

/// <summary>Stand-in: reads a size definition written in XAML.</summary>
public sealed class RibbonControlSizeDefinitionConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext? context, Type sourceType) => sourceType == typeof(string);

    public override object? ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object value)
        => RibbonControlSizeDefinition.Parse((string)value);
}

/// <summary>Stand-in: the attached sizing properties of ribbon controls.</summary>
public static class RibbonProperties
{
    public static readonly DependencyProperty SizeDefinitionProperty = DependencyProperty.RegisterAttached(
        "SizeDefinition", typeof(RibbonControlSizeDefinition), typeof(RibbonProperties),
        new FrameworkPropertyMetadata(new RibbonControlSizeDefinition(RibbonControlSize.Large, RibbonControlSize.Large, RibbonControlSize.Large),
            FrameworkPropertyMetadataOptions.AffectsMeasure, (d, _) => (d as IRibbonControl)?.UpdateLayoutForSize()));

    public static readonly DependencyProperty IconSizeProperty = DependencyProperty.RegisterAttached(
        "IconSize", typeof(IconSize), typeof(RibbonProperties), new FrameworkPropertyMetadata(IconSize.Small));

    public static readonly DependencyProperty CustomIconSizeProperty = DependencyProperty.RegisterAttached(
        "CustomIconSize", typeof(Size), typeof(RibbonProperties), new FrameworkPropertyMetadata(new Size(16, 16)));

    public static RibbonControlSizeDefinition GetSizeDefinition(DependencyObject d) => (RibbonControlSizeDefinition)d.GetValue(SizeDefinitionProperty);
    public static void SetSizeDefinition(DependencyObject d, RibbonControlSizeDefinition value) => d.SetValue(SizeDefinitionProperty, value);
    public static RibbonControlSizeDefinition GetSizeDefinition(IRibbonControl control) => GetSizeDefinition((DependencyObject)control);
    public static void SetSizeDefinition(IRibbonControl control, RibbonControlSizeDefinition value) => SetSizeDefinition((DependencyObject)control, value);
    public static IconSize GetIconSize(DependencyObject d) => (IconSize)d.GetValue(IconSizeProperty);
    public static void SetIconSize(DependencyObject d, IconSize value) => d.SetValue(IconSizeProperty, value);
    public static Size GetCustomIconSize(DependencyObject d) => (Size)d.GetValue(CustomIconSizeProperty);
    public static void SetCustomIconSize(DependencyObject d, Size value) => d.SetValue(CustomIconSizeProperty, value);
}

/// <summary>Stand-in: a control with a header (its label on the ribbon).</summary>
public interface IHeaderedControl
{
    object? Header { get; set; }
}

/// <summary>Stand-in: a control reached by a key tip.</summary>
public interface IKeyTipedControl
{
    string? KeyTip { get; set; }
}

/// <summary>Stand-in: a sized ribbon control with a header and icons.</summary>
public interface IRibbonControl : IHeaderedControl, IKeyTipedControl
{
    object? Icon { get; set; }
    RibbonControlSizeDefinition SizeDefinition { get; set; }
    internal void UpdateLayoutForSize();
}

/// <summary>Stand-in: the key tips of menu items and other elements.</summary>
public static class KeyTip
{
    public static readonly DependencyProperty KeysProperty = DependencyProperty.RegisterAttached(
        "Keys", typeof(string), typeof(KeyTip), new FrameworkPropertyMetadata(null));

    public static string? GetKeys(DependencyObject d) => (string?)d.GetValue(KeysProperty);
    public static void SetKeys(DependencyObject d, string? value) => d.SetValue(KeysProperty, value);
}
