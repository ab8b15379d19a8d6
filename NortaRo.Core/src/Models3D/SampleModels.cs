/*
 * Builds a fixed catalogue of sample meshes in code and turns them into GLB bytes. Create runs
 * Build for a key and passes the result to GlbWriter with the catalogue name, caching the bytes
 * per key without regard to case. Build maps the key to one of the geometry builders, which fill
 * position, normal and index lists. The sphere, arrow and ring builders finish with FixWinding,
 * which orders each triangle to face the way its normals point. The globe also generates its own
 * texture from seamless 3D fractal noise and encodes it with PngEncoder.
 */
using System.Collections.Concurrent;
using System.Numerics;

namespace NortaRo.Core.Models3D;

/// <summary>
/// Key is the value Create and Build accept, and Name is passed to GlbWriter.
/// </summary>
public sealed record SampleModel(string Key, string Name, string Description);

public static class SampleModels
{
    public static IReadOnlyList<SampleModel> All { get; } =
    [
        new("cube", "Cube", "A cube with a different color on every face"),
        new("sphere", "Sphere", "A smooth, glossy sphere"),
        new("globe", "Globe", "A sphere with a generated world map texture"),
        new("arrow", "Arrow", "A 3D arrow pointing right"),
        new("torus", "Ring", "A ring (torus)"),
        new("animatedCube", "Animated Cube", "A cube with two animation scenes: Spin and Bounce"),
    ];

    /// <summary>
    /// Keys ignore case, so "Cube" and "cube" share one entry; a key for which Build throws is
    /// never stored.
    /// </summary>
    private static readonly ConcurrentDictionary<string, byte[]> s_cache = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>GLB bytes for a sample (cached).</summary>
    public static byte[] Create(string key) => s_cache.GetOrAdd(key, k =>
        GlbWriter.Write(Build(k), All.FirstOrDefault(s => s.Key.Equals(k, StringComparison.OrdinalIgnoreCase))?.Name ?? "Sample"));

    /// <summary>
    /// Lower-casing makes "animatedCube" match "animatedcube" here, and any key outside the six
    /// cases throws ArgumentException.
    /// </summary>
    public static ModelData Build(string key) => key.ToLowerInvariant() switch
    {
        "cube" => Cube(false),
        "sphere" => Sphere(false),
        "globe" => Sphere(true),
        "arrow" => Arrow(),
        "torus" => Torus(),
        "animatedcube" => Cube(true),
        _ => throw new ArgumentException($"Unknown sample model '{key}'.", nameof(key)),
    };

    /// <summary>
    /// The hex colour goes through ModelColor.FromHex and then ModelColor.ToLinear before it is
    /// stored as BaseColor.
    /// </summary>
    private static ModelMaterialData Mat(string name, string hex, float roughness = 0.5f, float metallic = 0f) => new()
    {
        Name = name,
        BaseColor = ModelColor.ToLinear(ModelColor.FromHex(hex)),
        Roughness = roughness,
        Metallic = metallic,
    };

    /// <summary>
    /// Builds a cube centred on the origin with half-extent 0.5, made of six separate four-vertex
    /// quads so each face keeps its own flat normal and colour: 24 vertices and 36 indices.
    /// </summary>
    private static ModelData Cube(bool animated)
    {
        var data = new ModelData();
        // White base so the per-face vertex colors show unchanged.
        data.Materials.Add(new ModelMaterialData { Name = "Faces", BaseColor = Vector4.One, Roughness = 0.45f });
        string[] colors = ["#3B82F6", "#F97316", "#22C55E", "#EAB308", "#A855F7", "#EF4444"];
        Vector3[] normals =
        [
            Vector3.UnitX, -Vector3.UnitX, Vector3.UnitY, -Vector3.UnitY, Vector3.UnitZ, -Vector3.UnitZ,
        ];

        var pos = new List<Vector3>();
        var nor = new List<Vector3>();
        var col = new List<Vector4>();
        var uv = new List<Vector2>();
        var idx = new List<int>();

        for (int f = 0; f < 6; f++)
        {
            Vector3 n = normals[f];
            // For the ±Y faces, Cross(UnitY, n) would be zero, so UnitX is used instead; for
            // example, n = +X gives u = -Z and then v = Cross(+X, -Z) = +Y.
            Vector3 u = MathF.Abs(n.Y) > 0.5f ? Vector3.UnitX : Vector3.Cross(Vector3.UnitY, n);
            Vector3 v = Vector3.Cross(n, u);
            Vector4 color = ModelColor.ToLinear(ModelColor.FromHex(colors[f]));
            int start = pos.Count;
            foreach ((int su, int sv) in new[] { (-1, -1), (1, -1), (1, 1), (-1, 1) })
            {
                // Each corner is the face centre n plus ±u and ±v, halved; on +X, (su, sv) = (1,
                // 1) gives (0.5, 0.5, -0.5).
                pos.Add((n + u * su + v * sv) * 0.5f);
                nor.Add(n);
                col.Add(color);
                // Maps su and sv from -1..1 to UV 0..1 with V flipped, so sv = 1 gives V = 0.
                uv.Add(new Vector2((su + 1) / 2f, (1 - sv) / 2f));
            }

            // The corners run counter-clockwise in the (u, v) plane, and u × v equals n, so both
            // triangles wind outward without FixWinding.
            idx.AddRange(new[] { start, start + 1, start + 2, start, start + 2, start + 3 });
        }

        var part = new ModelPartData
        {
            Name = animated ? "Animated Cube" : "Cube",
            Positions = pos.ToArray(),
            Normals = nor.ToArray(),
            Colors = col.ToArray(),
            Uvs = uv.ToArray(),
            Indices = idx.ToArray(),
        };

        if (animated)
        {
            // "Spin" turns the cube a full circle about Y; "Bounce" lifts it and lands. Keys are in seconds.
            var spin = new SortedDictionary<float, Quaternion>();
            // Nine keys spaced 0.25 s apart cover 0 to 2 s, and each step adds π/4, so key 8
            // reaches 2π, one full turn.
            for (int i = 0; i <= 8; i++)
            {
                spin[i * 0.25f] = Quaternion.CreateFromAxisAngle(Vector3.UnitY, i * MathF.PI / 4f);
            }

            part.Tracks["Spin"] = new ModelTrackData { Rotation = spin };
            var bounce = new SortedDictionary<float, Vector3>();
            for (int i = 0; i <= 10; i++)
            {
                float t = i / 10f;
                // The height 2.4·t·(1−t) is 0 at t = 0 and t = 1 and peaks at 0.6 when t = 0.5;
                // eleven keys span one second.
                bounce[t] = new Vector3(0, 2.4f * t * (1 - t), 0);     // parabolic hop
            }

            part.Tracks["Bounce"] = new ModelTrackData { Translation = bounce };
        }

        data.Parts.Add(part);
        return data;
    }

    private static ModelData Sphere(bool textured)
    {
        var data = new ModelData();
        if (textured)
        {
            // White base so the globe texture shows through unmodulated.
            data.Materials.Add(new ModelMaterialData
            {
                Name = "Globe",
                BaseColor = Vector4.One,
                Roughness = 0.6f,
                BaseColorImage = GlobeTexture(512, 256),
            });
        }
        else
        {
            data.Materials.Add(Mat("Glossy", "#2563EB", 0.25f));
        }

        var pos = new List<Vector3>();
        var nor = new List<Vector3>();
        var uvs = new List<Vector2>();
        var idx = new List<int>();
        // The grid has (stacks+1)×(slices+1) = 33×65 vertices; the extra column repeats theta 0 at
        // theta 2π, so the seam gets its own U = 1 vertices.
        const int stacks = 32, slices = 64;
        for (int i = 0; i <= stacks; i++)
        {
            float phi = MathF.PI * i / stacks;
            for (int j = 0; j <= slices; j++)
            {
                float theta = MathF.PI * 2f * j / slices;
                // phi = 0 is the +Y pole, and phi = π/2 with theta = 0 gives (0, 0, -1); every
                // vertex of row 0 shares one position.
                var n = new Vector3(-MathF.Sin(phi) * MathF.Sin(theta), MathF.Cos(phi), -MathF.Sin(phi) * MathF.Cos(theta));
                pos.Add(n * 0.5f);
                nor.Add(n);
                // V = 0 at the +Y pole matches the globe texture, whose row 0 is the north.
                uvs.Add(new Vector2((float)j / slices, (float)i / stacks));
            }
        }

        for (int i = 0; i < stacks; i++)
        {
            for (int j = 0; j < slices; j++)
            {
                // a is row i, column j, and b is the same column one row down, because each row
                // holds slices+1 vertices.
                int a = i * (slices + 1) + j;
                int b = a + slices + 1;
                idx.AddRange(new[] { a, b, a + 1, a + 1, b, b + 1 });
            }
        }

        FixWinding(pos, nor, idx);
        data.Parts.Add(new ModelPartData
        {
            Name = textured ? "Globe" : "Sphere",
            Positions = pos.ToArray(),
            Normals = nor.ToArray(),
            Uvs = textured ? uvs.ToArray() : null,
            Indices = idx.ToArray(),
        });
        return data;
    }

    private static ModelData Arrow()
    {
        // A stubby cylinder (pointing +X) capped with a cone.
        var data = new ModelData { Materials = { Mat("Arrow", "#F97316", 0.4f) } };
        var pos = new List<Vector3>();
        var nor = new List<Vector3>();
        var idx = new List<int>();
        const int seg = 40;

        // Cylinder wall
        int baseIdx = pos.Count;
        // Two rims of the same radius with radial normals form the shaft wall, and WireStrip joins
        // them.
        AddRim(-1f, 0.18f, n => new Vector3(0, MathF.Cos(n), MathF.Sin(n)));
        AddRim(0.3f, 0.18f, n => new Vector3(0, MathF.Cos(n), MathF.Sin(n)));
        WireStrip(baseIdx);
        // Caps
        AddCap(-1f, 0.18f, -Vector3.UnitX);
        // This larger cap ends the shaft and also closes the base of the cone; both caps face −X.
        AddCap(0.3f, 0.42f, -Vector3.UnitX);
        // Cone (slanted normals from the apex)
        var slope = Vector3.Normalize(new Vector3(0.42f, 0.7f, 0));   // cone surface direction
        baseIdx = pos.Count;
        AddRim(0.3f, 0.42f, n => Vector3.Normalize(new Vector3(slope.X, MathF.Cos(n) * slope.Y, MathF.Sin(n) * slope.Y)));
        // At the tip all 41 rim vertices sit at about (1, 0, 0), each keeping its own slanted
        // normal.
        AddRim(1f, 0.0001f, n => Vector3.Normalize(new Vector3(slope.X, MathF.Cos(n) * slope.Y, MathF.Sin(n) * slope.Y)));
        WireStrip(baseIdx);

        FixWinding(pos, nor, idx);
        data.Parts.Add(new ModelPartData { Name = "Arrow", Positions = pos.ToArray(), Normals = nor.ToArray(), Indices = idx.ToArray() });
        return data;

        // A ring of seg + 1 vertices (the last repeats the first for the seam).
        void AddRim(float x, float radius, Func<float, Vector3> normal)
        {
            for (int i = 0; i <= seg; i++)
            {
                float a = MathF.PI * 2f * i / seg;
                pos.Add(new Vector3(x, MathF.Cos(a) * radius, MathF.Sin(a) * radius));
                // The normal callback receives the same angle a that placed the vertex.
                nor.Add(normal(a));
            }
        }

        void WireStrip(int first)
        {
            for (int i = 0; i < seg; i++)
            {
                // The second rim starts seg+1 after the first, so with first = 0 and i = 0 the
                // quad becomes (0, 1, 41) and (1, 42, 41).
                idx.AddRange(new[] { first + i, first + i + 1, first + seg + 1 + i, first + i + 1, first + seg + 2 + i, first + seg + 1 + i });
            }
        }

        void AddCap(float x, float radius, Vector3 n)
        {
            // c is the centre vertex; the rim AddRim appends follows at c+1 through c+1+seg, all
            // with the flat cap normal.
            int c = pos.Count;
            pos.Add(new Vector3(x, 0, 0));
            nor.Add(n);
            AddRim(x, radius, _ => n);
            for (int i = 0; i < seg; i++)
            {
                // Each triangle fans out from the centre, with the order chosen by the sign of the
                // normal's X; FixWinding checks it again later.
                idx.AddRange(n.X < 0 ? new[] { c, c + 1 + i, c + 2 + i } : new[] { c, c + 2 + i, c + 1 + i });
            }
        }
    }

    private static ModelData Torus()
    {
        var data = new ModelData();
        data.Materials.Add(Mat("Gold", "#E0A526", 0.3f, 0.6f));
        var pos = new List<Vector3>();
        var nor = new List<Vector3>();
        var idx = new List<int>();
        // The ring has a major radius of 0.7 in the XZ plane and a tube radius of 0.28, on a 65×25
        // vertex grid whose seam is duplicated in both directions.
        const int segs = 64, sides = 24;
        const float radius = 0.7f, tube = 0.28f;
        for (int i = 0; i <= segs; i++)
        {
            float a = MathF.PI * 2f * i / segs;
            for (int j = 0; j <= sides; j++)
            {
                float b = MathF.PI * 2f * j / sides;
                // n is a unit vector from the tube's centre circle at angle a out to tube angle b;
                // the position is that centre plus n·tube.
                var n = new Vector3(MathF.Cos(a) * MathF.Cos(b), MathF.Sin(b), MathF.Sin(a) * MathF.Cos(b));
                pos.Add(new Vector3(MathF.Cos(a) * radius, 0, MathF.Sin(a) * radius) + n * tube);
                nor.Add(n);
            }
        }

        for (int i = 0; i < segs; i++)
        {
            for (int j = 0; j < sides; j++)
            {
                int a = i * (sides + 1) + j, b = a + sides + 1;
                idx.AddRange(new[] { a, a + 1, b, a + 1, b + 1, b });
            }
        }

        FixWinding(pos, nor, idx);
        data.Parts.Add(new ModelPartData { Name = "Ring", Positions = pos.ToArray(), Normals = nor.ToArray(), Indices = idx.ToArray() });
        return data;
    }

    /// <summary>
    /// Compares each triangle's edge cross product with the sum of its three vertex normals and
    /// swaps two indices in place when they point apart. Degenerate triangles, such as those at the
    /// sphere poles, give a zero dot product and are left as they are; a trailing incomplete triple
    /// is skipped.
    /// </summary>
    private static void FixWinding(List<Vector3> pos, List<Vector3> nor, List<int> idx)
    {
        for (int t = 0; t + 2 < idx.Count; t += 3)
        {
            var geo = Vector3.Cross(pos[idx[t + 1]] - pos[idx[t]], pos[idx[t + 2]] - pos[idx[t]]);
            if (Vector3.Dot(geo, nor[idx[t]] + nor[idx[t + 1]] + nor[idx[t + 2]]) < 0)
            {
                (idx[t + 1], idx[t + 2]) = (idx[t + 2], idx[t + 1]);
            }
        }
    }

    /// <summary>Generates a world-map-style surface: land, sea and ice caps from fractal noise sampled
    /// on the sphere, so the texture has no seam. Equirectangular, v=0 at the north pole. Returns the
    /// image as PNG bytes.</summary>
    internal static byte[] GlobeTexture(int w, int h)
    {
        var rgba = new byte[w * h * 4];
        for (int y = 0; y < h; y++)
        {
            // Rows are sampled at pixel centres, so with h = 256, y = 0 gives a latitude just
            // under π/2.
            double lat = ((0.5 - (y + 0.5) / h) * Math.PI);          // +π/2 north → -π/2 south
            for (int x = 0; x < w; x++)
            {
                double lon = (x + 0.5) / w * Math.PI * 2;            // 0 … 2π, wraps seamlessly
                // Converting latitude and longitude to a unit-sphere point makes the noise
                // continuous across the wrap in longitude, so the left and right edges match.
                double px = Math.Cos(lat) * Math.Cos(lon), py = Math.Sin(lat), pz = Math.Cos(lat) * Math.Sin(lon);
                double n = Fbm(px * 1.8 + 3.1, py * 1.8 + 1.7, pz * 1.8 + 5.3);
                // clat is 0 at the equator and 1 at either pole.
                double clat = Math.Abs(lat) / (Math.PI / 2);
                byte r, g, b;
                // The ice edge starts at clat 0.86 and moves by 0.06·n; for example, n = 0.5 puts
                // it at 0.89.
                if (clat > 0.86 + 0.06 * n)
                {
                    (r, g, b) = (240, 246, 250);                     // ice caps
                }
                else if (n > 0.56)
                {
                    // t goes from 0 at n = 0.56 to 1 at n = 0.86, taking red from 70 to 180 and
                    // green from 140 to 120.
                    double t = Math.Clamp((n - 0.56) / 0.30, 0, 1);  // land
                    (r, g, b) = ((byte)(70 + 110 * t), (byte)(140 - 20 * t), (byte)(60 + 20 * t));
                }
                else
                {
                    // t rises from 0 at n = 0 to 1 at the shoreline n = 0.56, brightening every
                    // channel of the sea colour.
                    double t = Math.Clamp(n / 0.56, 0, 1);           // sea
                    (r, g, b) = ((byte)(20 + 30 * t), (byte)(60 + 70 * t), (byte)(140 + 70 * t));
                }

                // Pixels are stored row-major with row 0 at the top, the order PngEncoder writes.
                int o = (y * w + x) * 4;
                rgba[o] = r;
                rgba[o + 1] = g;
                rgba[o + 2] = b;
                rgba[o + 3] = 255;
            }
        }

        return PngEncoder.Encode(w, h, rgba);
    }

    private static double Fbm(double x, double y, double z)
    {
        // Five octaves have amplitudes from 0.5 down to 0.03125, summing to 0.96875, so dividing
        // by 0.97 keeps the result within 0..1 because ValueNoise stays in 0..1.
        double sum = 0, amp = 0.5, freq = 1;
        for (int o = 0; o < 5; o++)
        {
            sum += amp * ValueNoise(x * freq, y * freq, z * freq);
            amp *= 0.5;
            freq *= 2.03;
        }

        return Math.Clamp(sum / 0.97, 0, 1);
    }

    /// <summary>3D value noise: smooth interpolation of lattice hashes — continuous across and around
    /// the whole globe, so the fractal has no seam and no pole pinch.</summary>
    private static double ValueNoise(double x, double y, double z)
    {
        // Floor, unlike a cast, keeps negative coordinates in the right cell; x = -0.3 gives xi =
        // -1 and fx = 0.7.
        int xi = (int)Math.Floor(x), yi = (int)Math.Floor(y), zi = (int)Math.Floor(z);
        double fx = x - xi, fy = y - yi, fz = z - zi;
        // S is 3t² − 2t³, which has zero slope at 0 and 1, so neighbouring cells join without
        // creases.
        static double S(double t) => t * t * (3 - 2 * t);
        double u = S(fx), v = S(fy), w = S(fz);
        double Corner(int i, int j, int k) => Hash(xi + i, yi + j, zi + k);
        static double L(double a, double b, double t) => a + (b - a) * t;
        // Blends the eight lattice corners along x with u, then along y with v, then along z with
        // w.
        return L(
            L(L(Corner(0, 0, 0), Corner(1, 0, 0), u), L(Corner(0, 1, 0), Corner(1, 1, 0), u), v),
            L(L(Corner(0, 0, 1), Corner(1, 0, 1), u), L(Corner(0, 1, 1), Corner(1, 1, 1), u), v),
            w);
    }

    private static double Hash(int x, int y, int z)
    {
        // Mixes the three lattice coordinates into one int, so a given corner always yields the
        // same value.
        int h = x * 374761393 + y * 668265263 + z * 1274126177;
        h = (h ^ (h >>> 13)) * 1274126177;
        // Keeping the low 24 bits and dividing by 0xFFFFFF gives a value from 0 to 1 inclusive.
        return ((uint)(h ^ (h >>> 16)) & 0xFFFFFF) / (double)0xFFFFFF;
    }
}
