using System.Windows;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Layout;

namespace NortaRo.Wpf.Rendering;

/// <summary>
/// Measures content-sized leaves the way the slide renderer draws them: text wrapped at the
/// given width, a picture at its own aspect ratio, a question as its drawn form.
/// </summary>
public sealed class WpfContentMeasurer : IContentMeasurer
{
    private readonly Theme _theme;
    private readonly Func<string, (int Width, int Height)?>? _pictureSize;

    /// <param name="theme">The theme text is measured in.</param>
    /// <param name="pictureSize">A picture asset's pixel size by asset id; null when unknown.</param>
    public WpfContentMeasurer(Theme theme, Func<string, (int Width, int Height)?>? pictureSize = null)
    {
        _theme = theme;
        _pictureSize = pictureSize;
    }

    public double? MeasureHeight(SlideObject node, ResolvedProps props, double width)
    {
        if (width <= 0) return null;
        switch (node)
        {
            case ImageObject { AssetId: { } id } when _pictureSize?.Invoke(id) is { Width: > 0, Height: > 0 } size:
                return width * size.Height / size.Width;
            case QuizQuestionObject q:
                var form = QuizVisuals.Create(q, _theme);
                form.Measure(new Size(width, double.PositiveInfinity));
                return form.DesiredSize.Height;
        }
        return node.Text is { } text ? SlideRenderer.MeasureTextHeight(text, props with { Width = width }, _theme, width) : null;
    }
}
