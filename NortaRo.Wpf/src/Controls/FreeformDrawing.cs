using System.Collections.Generic;
using System.Windows;

namespace NortaRo.Wpf.Controls;

/// <summary>One freeform (Line tool) drawing: the clicked points and which of
/// them are corners rather than curve points. It is handed fully formed to the
/// editor host, which commits it.</summary>
/// <param name="Tool">The click-tool form the line was drawn as.</param>
/// <param name="Points">The clicked points in overlay coordinates.</param>
/// <param name="Corners">Indexes into <paramref name="Points"/> of the corner vertices.
/// A point that is neither a corner nor the start/end is a curve point.</param>
/// <param name="Closed">If true, the last point closes back to the first.</param>
public sealed record FreeformDrawing(FreeformTool Tool, IReadOnlyList<Point> Points, IReadOnlyList<int> Corners, bool Closed);
