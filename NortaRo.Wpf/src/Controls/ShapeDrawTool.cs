using NortaRo.Core.Model;

namespace NortaRo.Wpf.Controls;

/// <summary>One shape/connector/line click-tool on the ribbon's Shapes tab.
/// A line tool has no <see cref="Kind"/> (it draws a line, not a shape).
/// A locked tool stays armed after a draw.</summary>
public sealed record ShapeDrawTool(string Key, ShapeKind? Kind, bool Line, bool Locked = false);
