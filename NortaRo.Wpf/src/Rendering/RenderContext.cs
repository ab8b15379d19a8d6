using NortaRo.Core.Localization;
using NortaRo.Core.Model;

namespace NortaRo.Wpf.Rendering;

/// <summary>
/// What the renderer needs beyond the slide itself.
/// </summary>
public sealed class RenderContext
{
    public required Project Project { get; init; }

    /// <summary>
    /// Maps an asset to the path it is loaded from; not marked required, so it may be left unset.
    /// </summary>
    public Func<Asset, string> AssetPath { get; init; }

    /// <summary>Breakpoint to render at.</summary>
    public Breakpoint? Breakpoint { get; init; }

    /// <summary>
    /// The authoring canvas's current width/height at the breakpoint.
    /// </summary>
    public double? ResponsiveWidth { get; init; }
    public double? ResponsiveHeight { get; init; }

    public bool ShowContainerOutlines { get; init; } = true;

    /// <summary>Draw hidden objects as visual-only "ghosts".</summary>
    public bool GhostHiddenObjects { get; init; } = true;

    /// <summary>
    /// Whether text is measured while rendering.
    /// </summary>
    public bool MeasureText { get; init; } = true;

    /// <summary>
    /// Which layers are drawn.
    /// </summary>
    public Func<Layer, bool>? LayerFilter { get; init; }

    /// <summary>
    /// The theme the slide's colours resolve through.
    /// </summary>
    public Theme Theme { get; set; }

    /// <summary>The text view the renderer reads object text through.</summary>
    public IObjectTextView? TextView { get; init; }

    public RenderContext WithTheme(Theme theme)
    {
        // A shallow copy: the copy shares the project, delegates and text view and differs only in
        // its theme.
        var copy = (RenderContext)MemberwiseClone();
        copy.Theme = theme;
        return copy;
    }
}
