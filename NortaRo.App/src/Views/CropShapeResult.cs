using System.Collections.Generic;
using NortaRo.Core.Model;

namespace NortaRo.App.Views;

/// <summary>Result of the non-rect shape picker.</summary>
public sealed record CropShapeResult(
    ShapeKind? Shape,
    IReadOnlyList<double>? Adjust,
    string? Outline);
