namespace NortaRo.Core.Model;

/// <summary>
/// ホットスポット (Hype の Shape hotspot 相当)。ラベルを持たない透明な当たり判定。
/// </summary>
public sealed class HotspotObject : SlideObject
{
    private ShapeKind _shape;
    /// <summary>
    /// A null value means the hotspot has no polygon.
    /// </summary>
    private IReadOnlyList<HotspotPoint> _polygon;

    protected override string KindCore => "hotspot";

    /// <summary>当たり判定の形。</summary>
    public ShapeKind Shape { get => _shape; set => SetProperty(ref _shape, value); }

    /// <summary>多角形の頂点の 0‐1 座標列。3 点未満は null。</summary>
    public IReadOnlyList<HotspotPoint> Polygon { get => _polygon; set => SetProperty(ref _polygon, value is { Count: >= 3 } ? value : null); }
}

/// <summary>ホットスポット多角形の 1 点 (0‐1 座標)。</summary>
public readonly record struct HotspotPoint(double X, double Y);
