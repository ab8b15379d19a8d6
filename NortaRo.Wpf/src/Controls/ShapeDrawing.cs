using System.Windows;

namespace NortaRo.Wpf.Controls;

/// <summary>One shape tool drag's outcome: which tool it was for, where the drag
/// went in overlay coordinates, and whether it was a plain click with no drag.</summary>
public sealed record ShapeDrawing(
    string Key,
    Rect Box,
    Point Start,
    Point End,
    bool Clicked);
