/*
 * Pairs each built-in shape with its adjustable parameters and a delegate that draws it as a
 * PathBuilder for a given size. Build first resolves the parameters, then runs the delegate and
 * finishes the path with the shape's closed flag. ShapeLibrary gathers the defined shapes plus an
 * icon and a freeform geometry into one lookup keyed by kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NortaRo.Core.Model;

namespace NortaRo.Core.Shapes;

internal sealed class ParametricShape : IShapeGeometry
{
    private readonly Func<double, double, double[], PathBuilder> _build;
    private readonly AdjustDef[] _adjusts;
    private readonly bool _closed;
    private readonly HandleDef[]? _handles;

    /// <summary>
    /// Passing handles as an explicit null is allowed, and Handles then reports an empty list.
    /// </summary>
    public ParametricShape(ShapeKind kind, string name, ShapeCategory category, bool closed, AdjustDef[] adjusts,
        Func<double, double, double[], PathBuilder> build, params HandleDef[]? handles)
    {
        Kind = kind;
        DisplayName = name;
        Category = category;
        _closed = closed;
        _adjusts = adjusts;
        _build = build;
        _handles = handles;
    }

    public ShapeKind Kind { get; }
    public string DisplayName { get; }
    public ShapeCategory Category { get; }
    public bool IsClosed => _closed;
    public IReadOnlyList<AdjustDef> Adjusts => _adjusts;
    public IReadOnlyList<HandleDef> Handles => _handles ?? System.Array.Empty<HandleDef>();

    public double[] Resolve(IReadOnlyList<double>? adjust)
    {
        if (_adjusts.Length == 0) return None;
        var v = new double[_adjusts.Length];
        for (var i = 0; i < v.Length; i++)
            v[i] = _adjusts[i].Clamp(adjust != null && i < adjust.Count && !double.IsNaN(adjust[i]) ? adjust[i] : _adjusts[i].Default);
        return v;
    }

    public ShapePath Build(double width, double height, IReadOnlyList<double>? adjust)
        => _build(Math.Max(0, width), Math.Max(0, height), Resolve(adjust)).Build(_closed);

    private static readonly double[] None = System.Array.Empty<double>();
}

/// <summary>The ready-made shape gallery — static registry of the built-in geometries.</summary>
public static class ShapeLibrary
{
    /// <summary>
    /// ToDictionary throws at type initialisation if two geometries share a Kind.
    /// </summary>
    private static readonly Dictionary<ShapeKind, IShapeGeometry> Map =
        ShapeDefinitions.CreateAll().Append(new NortaRo.Core.Shapes.Icons.IconShapeGeometry())
            .Append(new FreeformShapeGeometry())
            .ToDictionary(g => g.Kind);

    public static IReadOnlyCollection<IShapeGeometry> All => Map.Values;
    /// <summary>
    /// An unregistered kind throws KeyNotFoundException from the dictionary indexer.
    /// </summary>
    public static IShapeGeometry Get(ShapeKind kind) => Map[kind];
    public static IEnumerable<IShapeGeometry> InCategory(ShapeCategory category) => Map.Values.Where(g => g.Category == category);

    /// <summary>False for the old path/outline foundation picks; true for every other shape, which has its own kind.</summary>
    public static bool IsPathShape(ShapeKind kind) => kind is not (ShapeKind.Rectangle or ShapeKind.Ellipse or ShapeKind.Line);

    public static bool IsConnector(ShapeKind kind) => kind is ShapeKind.StraightConnector or ShapeKind.ElbowConnector or ShapeKind.CurvedConnector;
}
