using System.Numerics;

namespace NortaRo.Core.Models3D;

/// <summary>
/// Reduces a model's triangle count by vertex clustering (Rossignac &amp; Borrel style): space is
/// cut into a grid and every vertex snaps into its cell, merging everything that lands together.
/// UVs and vertex colours are kept per cell too.
/// </summary>
public static class ModelDecimator
{
    /// <summary>Models above this triangle count get a proxy.</summary>
    public const int ProxyThreshold = 60_000;

    /// <summary>The proxy's target triangle count.</summary>
    public const int ProxyTriangles = 40_000;

    /// <summary>
    /// A reduced copy of <paramref name="data"/> aiming at <paramref name="targetTriangles"/> (the
    /// result may land somewhat above or below, as clustering is not exact). Parts are pooled with
    /// their world transform baked in, because geometry that collapses into one cell must all share
    /// one space. Returns the model unchanged when it already fits the target.
    /// </summary>
    public static ModelData Decimate(ModelData data, int targetTriangles = ProxyTriangles)
    {
        ArgumentNullException.ThrowIfNull(data);
        // A model already at or under the target comes back as the same instance, not a copy, so
        // callers must not expect a new object.
        if (data.TriangleCount <= targetTriangles) return data;

        var parts = data.Parts.Select(ToWorld).ToList();
        // The bounds come from the original parts with their transforms applied, which matches the
        // world-space positions that ToWorld produces.
        ModelBounds b = data.ComputeBounds();
        var min = new Vector3((float)b.Min.X, (float)b.Min.Y, (float)b.Min.Z);
        var size = new Vector3((float)(b.Max.X - b.Min.X), (float)(b.Max.Y - b.Min.Y), (float)(b.Max.Z - b.Min.Z));
        // The 1e-6 floor keeps the cell size above zero for flat or single-point models, so inv in
        // Cluster stays finite.
        float extent = MathF.Max(1e-6f, MathF.Max(size.X, MathF.Max(size.Y, size.Z)));

        // Binary search on the grid resolution: clustering merges more as resolution drops, so the
        // triangle count is monotone enough for a few iterations to land near (at or under) target.
        int lo = 2, hi = 2048;
        List<ModelPartData>? best = null;
        // Nine halvings of the 2..2048 range are enough to narrow it to a single resolution.
        for (int iter = 0; iter < 9 && lo <= hi; iter++)
        {
            int mid = (lo + hi) / 2;
            var clustered = parts.Select(p => Cluster(p, min, extent / mid)).Where(p => p.Indices.Length >= 3).ToList();
            int t = clustered.Sum(p => p.Indices.Length / 3);
            if (t <= targetTriangles)
            {
                best = clustered;
                // Only a resolution that fits the target replaces best, so best never holds a
                // result above the target.
                lo = mid + 1; // can we afford more detail?
            }
            else
            {
                hi = mid - 1;
            }
        }
        // If no tried resolution fits, the coarsest grid (two cells per longest side) is used, and
        // the result may still exceed the target.
        best ??= parts.Select(p => Cluster(p, min, extent / 2)).Where(p => p.Indices.Length >= 3).ToList();

        var result = new ModelData();
        result.Materials.AddRange(data.Materials);
        // The clustered parts have their transforms baked in and keep their material indices, so
        // they stay valid against the copied material list.
        result.Parts.AddRange(best);
        result.Clips.AddRange(data.Clips);
        return result;
    }

    private static ModelPartData ToWorld(ModelPartData p)
    {
        if (p.Transform.IsIdentity) return p;
        // The return value of Invert is ignored. A singular transform leaves inv filled with NaN,
        // which then carries into the normals.
        Matrix4x4.Invert(p.Transform, out Matrix4x4 inv);
        // Normals are transformed by the inverse-transpose so they stay perpendicular under
        // non-uniform scale.
        Matrix4x4 normalM = Matrix4x4.Transpose(inv);
        return new ModelPartData
        {
            Name = p.Name,
            Material = p.Material,
            Indices = p.Indices,
            Uvs = p.Uvs,
            Colors = p.Colors,
            Positions = p.Positions.Select(v => Vector3.Transform(v, p.Transform)).ToArray(),
            Normals = p.Normals?.Select(n => Vector3.Normalize(Vector3.TransformNormal(n, normalM))).ToArray(),
        };
    }

    private static ModelPartData Cluster(ModelPartData p, Vector3 min, float cell)
    {
        float inv = 1f / cell;
        // key = ix | iy << 21 | iz << 42 (cells within ±2^20 of the model's corner suffice).
        var cells = new Dictionary<long, int>();
        // Each entry maps an original vertex to its cell index. Cell indices are handed out in the
        // order vertices are first seen.
        var remap = new int[p.Positions.Length];
        var posSum = new List<Vector3>();
        var nrmSum = new List<Vector3>();
        var count = new List<int>();
        var firstVertex = new List<int>();
        for (int i = 0; i < p.Positions.Length; i++)
        {
            // Cell coordinates are measured from the model's min corner, so in-range vertices give
            // non-negative values from 0 up to the grid resolution.
            Vector3 d = (p.Positions[i] - min) * inv;
            // Each axis is masked to 21 bits. Coordinates outside ±2^20 would wrap and could merge
            // far-apart cells under one key.
            long key = (long)Math.Floor(d.X) & 0x1FFFFF | ((long)Math.Floor(d.Y) & 0x1FFFFF) << 21 | ((long)Math.Floor(d.Z) & 0x1FFFFF) << 42;
            if (!cells.TryGetValue(key, out int ci))
            {
                ci = posSum.Count;
                cells[key] = ci;
                posSum.Add(Vector3.Zero);
                nrmSum.Add(Vector3.Zero);
                count.Add(0);
                // The first vertex that lands in a cell supplies that cell's UV, colour and
                // fallback normal.
                firstVertex.Add(i);
            }
            remap[i] = ci;
            posSum[ci] += p.Positions[i];
            if (p.Normals is not null && i < p.Normals.Length) nrmSum[ci] += p.Normals[i];
            count[ci]++;
        }

        // Re-index faces, dropping any that collapsed onto a point or an edge.
        var newIndices = new List<int>(p.Indices.Length / 4);
        // The t + 2 bound drops a trailing partial triangle if the index count is not a multiple
        // of three.
        for (int t = 0; t + 2 < p.Indices.Length; t += 3)
        {
            int a = remap[p.Indices[t]], b = remap[p.Indices[t + 1]], c = remap[p.Indices[t + 2]];
            // A face whose corners fall into two or fewer distinct cells has no area after
            // merging, so it is removed.
            if (a != b && b != c && a != c) { newIndices.Add(a); newIndices.Add(b); newIndices.Add(c); }
        }

        int n = posSum.Count;
        var pos = new Vector3[n];
        // count[i] is at least 1 for every cell, so this averaging never divides by zero.
        for (int i = 0; i < n; i++) pos[i] = posSum[i] / count[i];
        Vector3[]? nrm = null;
        // Normals are kept only if there is one per vertex, even though the loop above already
        // summed a partial array.
        if (p.Normals is not null && p.Normals.Length == p.Positions.Length)
        {
            nrm = new Vector3[n];
            for (int i = 0; i < n; i++)
                nrm[i] = nrmSum[i].LengthSquared() > 1e-12f ? Vector3.Normalize(nrmSum[i]) : p.Normals[firstVertex[i]];
        }
        Vector2[]? uvs = p.Uvs is not null && p.Uvs.Length == p.Positions.Length
            ? firstVertex.Select(i => p.Uvs[i]).ToArray() : null;
        Vector4[]? colors = p.Colors is not null && p.Colors.Length == p.Positions.Length
            ? firstVertex.Select(i => p.Colors[i]).ToArray() : null;

        return new ModelPartData
        {
            Name = p.Name,
            Material = p.Material,
            Positions = pos,
            Normals = nrm,
            Uvs = uvs,
            Colors = colors,
            Indices = newIndices.ToArray(),
        };
    }
}
