/*
 * Holds a slide diagram's layout type, outline text, style, rounding and font size, each stored
 * through SetProperty, with the outline and font size normalised on the way in.
 */
using NortaRo.Core.Diagrams;

namespace NortaRo.Core.Model;

/// <summary>A native outline-driven diagram.</summary>
public sealed class DiagramObject : SlideObject
{
    protected override string KindCore => "diagram";

    private DiagramType _type;
    /// <summary>The layout used to view the outline.</summary>
    public DiagramType Type
    {
        get => _type;
        set => SetProperty(ref _type, value);
    }

    private string _outline = "Plan\nBuild\nTest\nRelease";
    /// <summary>The diagram's outline text.</summary>
    public string Outline
    {
        get => _outline;
        // Null is stored as an empty string, so Outline never returns null.
        set => SetProperty(ref _outline, value ?? string.Empty);
    }

    private DiagramStyle _style;
    public DiagramStyle Style
    {
        get => _style;
        set => SetProperty(ref _style, value);
    }

    private bool _rounded = true;
    public bool Rounded
    {
        get => _rounded;
        set => SetProperty(ref _rounded, value);
    }

    private double _fontSize = 20;
    public double FontSize
    {
        get => _fontSize;
        // Sizes outside 8–96 are clamped: 4 is stored as 8, 120 as 96.
        set => SetProperty(ref _fontSize, Math.Clamp(value, 8, 96));
    }
}
