using System.Globalization;
using System.Windows;
using System.Windows.Media;
using NortaRo.Core.Model;
using NortaRo.Layout;

namespace NortaRo.Wpf.Rendering;

/// <summary>Quiz text measured with WPF's own text layout, in the theme's body font.</summary>
public sealed class WpfQuizTextMetrics : IQuizTextMetrics
{
    private readonly FontFamily _family;

    public WpfQuizTextMetrics(Theme theme) => _family = new FontFamily(theme.BodyFont);

    /// <summary>
    /// Trailing spaces count toward the width.
    /// </summary>
    public double MeasureWidth(string text, double fontSize, bool bold) =>
        Format(text, fontSize, bold).WidthIncludingTrailingWhitespace;

    public double MeasureHeight(string text, double fontSize, double lineHeight, bool bold, double width)
    {
        var formatted = Format(text, fontSize, bold);
        // Width and line height are kept at least 1, so an empty or collapsed box still measures.
        formatted.MaxTextWidth = Math.Max(1, width);
        formatted.LineHeight = Math.Max(1, lineHeight);
        return formatted.Height;
    }

    /// <summary>
    /// Measured at 1 pixel per dip, so results are in device-independent units on any monitor. A
    /// null text measures as empty.
    /// </summary>
    private FormattedText Format(string text, double fontSize, bool bold) =>
        new(text ?? string.Empty, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
            new Typeface(_family, FontStyles.Normal, bold ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal),
            Math.Max(1, fontSize), Brushes.Black, 1.0);
}
