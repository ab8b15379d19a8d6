using NortaRo.Core.Model;
using NortaRo.Core.Responsive;

namespace NortaRo.Layout;

/// <summary>
/// Measures the natural height of a content-sized leaf (text, multiline entry, quiz question) for a
/// given width. The host that can draw text supplies it; without one the engine keeps declared heights.
/// </summary>
public interface IContentMeasurer
{
    /// <summary>The leaf's natural height at <paramref name="width"/>, or null when it cannot be measured.</summary>
    double? MeasureHeight(SlideObject node, ResolvedProps props, double width);
}
