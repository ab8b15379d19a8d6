using System.Globalization;

namespace NortaRo.Core.Model;

/// <summary>Object logic file: top/right/bottom/left offsets in pixels between a container and its content</summary>
public readonly record struct Insets(double Left, double Top, double Right, double Bottom)
{
    public static Insets Zero { get; } = new(0, 0, 0, 0);
    public static Insets Uniform(double v) => new(v, v, v, v);
    public static Insets Symmetric(double horizontal, double vertical) => new(horizontal, vertical, horizontal, vertical);

    public double Horizontal => Left + Right;
    public double Vertical => Top + Bottom;

    /// <summary>CSS 4-value padding shorthand, e.g. "12px 24px 12px 24px"; zeros are written without a unit</summary>
    public string ToCss() =>
        $"{Fmt(Top)} {Fmt(Right)} {Fmt(Bottom)} {Fmt(Left)}";

    /// <summary>
    /// Up to three decimals are kept, so 12.3456 renders as "12.346px".
    /// </summary>
    private static string Fmt(double v) =>
        v == 0 ? "0" : v.ToString("0.###", CultureInfo.InvariantCulture) + "px";
}
