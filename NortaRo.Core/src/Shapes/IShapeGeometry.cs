/*
 * Describes a shape kind with its adjusts and handles, builds its path at a given size from adjust
 * values, and resolves those values.
 */
using NortaRo.Core.Model;

namespace NortaRo.Core.Shapes;

public interface IShapeGeometry
{
    ShapeKind Kind { get; }
    string DisplayName { get; }
    ShapeCategory Category { get; }
    bool IsClosed { get; }
    IReadOnlyList<AdjustDef> Adjusts { get; }
    IReadOnlyList<HandleDef> Handles { get; }

    ShapePath Build(double width, double height, IReadOnlyList<double> adjust);

    double[] Resolve(IReadOnlyList<double> adjust);
}
