namespace NortaRo.Core.Charts;

/// <summary>The chart types; <see cref="Column"/> is the default.</summary>
public enum ChartType { Column, Bar, StackedColumn, StackedBar, Line, Area, StackedArea, Pie, Doughnut, Scatter }

/// <summary>Where the legend sits; <see cref="Auto"/> leaves the placement to the renderer (below the plot).</summary>
public enum ChartLegendPosition { Auto, Top, Bottom, Right }

/// <summary>The kinds of <see cref="ChartMark"/>: which of its fields a renderer reads.</summary>
public enum ChartMarkKind { Rect, Line, Circle, Path, Text }
