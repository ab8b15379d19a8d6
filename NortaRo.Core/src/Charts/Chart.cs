using System.Collections.Generic;

namespace NortaRo.Core.Charts;

/// <summary>
/// One chart: type, data, titles, legend, gridlines, axis range and value format.
/// </summary>
public sealed record ChartSpec(
    ChartType Type,
    ChartData Data,
    string Title,
    string CategoryAxisTitle,
    string ValueAxisTitle,
    bool ShowLegend,
    bool ShowValues,
    bool ShowGridlines,
    double FontSize,
    ChartLegendPosition LegendPosition = ChartLegendPosition.Bottom,
    double? AxisMin = null,
    double? AxisMax = null,
    ChartValueFormat? Format = null)
{
    /// <summary>How a tick/point value is written (null ⇒ readable number).</summary>
    public ChartValueFormat? Format { get; init; } = Format;

    /// <summary>Numeric value → label via this chart's <see cref="ChartValueFormat"/>.</summary>
    public string Value(double v) => Format?.Format(v) ?? ChartFormat.Number(v);
}

/// <summary>
/// One vector shape of the uniform chart scene.
/// </summary>
public sealed record ChartMark
{
    /// <summary>
    /// Kind decides which fields a renderer reads. A field that a given kind does not use stays at
    /// its default.
    /// </summary>
    public ChartMarkKind Kind { get; init; }
    public double X { get; init; }
    public double Y { get; init; }
    public double W { get; init; }
    public double H { get; init; }
    public double X2 { get; init; }
    public double Y2 { get; init; }
    public double R { get; init; }
    /// <summary>Path data for shapes drawn as a path.</summary>
    public string? D { get; init; }
    public string? Fill { get; init; }
    public string? Stroke { get; init; }
    public double StrokeWidth { get; init; }
    /// <summary>
    /// Opacity defaults to 1, so a mark built without it draws fully opaque.
    /// </summary>
    public double Opacity { get; init; } = 1;
    public string? Text { get; init; }
    public double Size { get; init; }
    /// <summary>
    /// Anchor defaults to "middle", so text is centred on X unless a mark sets another anchor.
    /// </summary>
    public string Anchor { get; init; } = "middle";
    public bool Bold { get; init; }
    public double Rotate { get; init; }
    /// <summary>The series index; -1 = not part of a series.</summary>
    public int Series { get; init; } = -1;
    /// <summary>The category index; -1 = none.</summary>
    public int Category { get; init; } = -1;
}

/// <summary>
/// Width and Height bound the coordinate space the marks are placed in, so every renderer draws the
/// same list of marks at the same positions.
/// </summary>
public sealed record ChartScene(double Width, double Height, IReadOnlyList<ChartMark> Marks);
