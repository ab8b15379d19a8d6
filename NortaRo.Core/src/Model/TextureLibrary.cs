/*
 * Generates a fixed set of 128×128 RGB textures from hash-based noise and serves them as PNG
 * bytes. Png checks the name against Names, then builds and caches the image under a lock. Pixels
 * fills a row-major buffer from Sample, and EncodePng wraps that buffer in IHDR, one
 * zlib-compressed IDAT and IEND chunks, each framed by Chunk with a CRC-32. Noise and Smooth wrap
 * coordinates into periods that divide Size, so opposite edges match when tiled.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace NortaRo.Core.Model;

/// <summary>
/// The built-in themable material textures. Procedurally generated
/// (no external assets), deterministic (seeded hash noise rather
/// than System.Random), and tiling.
/// </summary>
public static class TextureLibrary
{
    public const int Size = 128;

    private static readonly Dictionary<string, byte[]> s_cache = new(StringComparer.OrdinalIgnoreCase);
    private static readonly uint[] s_crc = BuildCrc();

    public static IReadOnlyList<string> Names { get; } =
        new[] { "paper", "canvas", "denim", "granite", "wood", "cork", "carbon", "sand" };

    public static string Display(string name) => char.ToUpperInvariant(name[0]) + name[1..];

    /// <summary>The PNG bytes for a built-in name, or null.</summary>
    public static byte[]? Png(string name)
    {
        // Unknown names return null before the cache is touched, so the cache holds at most the
        // eight built-ins.
        if (!Names.Contains(name, StringComparer.OrdinalIgnoreCase))
        {
            return null;
        }
        lock (s_cache)
        {
            if (!s_cache.TryGetValue(name, out var png))
            {
                // Pixels receives the lower-cased name because Sample matches exact lower-case
                // cases. Without this, "Wood" would fall through to the sand default.
                s_cache[name] = png = EncodePng(Pixels(name.ToLowerInvariant()));
            }

            return png;
        }
    }

    /// <summary>
    /// RGB rows for a built-in. Seeded and tiling, so repeated runs
    /// produce identical bytes.
    /// </summary>
    public static byte[] Pixels(string name)
    {
        // The buffer uses three bytes per pixel in row-major order, so Size*Size*3 = 49,152 bytes.
        // Pixel (x, y) starts at (y*Size + x)*3; for example, (1, 2) starts at 771.
        var data = new byte[Size * Size * 3];
        for (var y = 0; y < Size; y++)
        {
            for (var x = 0; x < Size; x++)
            {
                var (r, g, b) = Sample(name, x, y);
                var at = (y * Size + x) * 3;
                data[at] = Clamp(r);
                data[at + 1] = Clamp(g);
                data[at + 2] = Clamp(b);
            }
        }
        return data;
    }

    private static byte Clamp(double v) => (byte)Math.Clamp((int)Math.Round(v), 0, 255);

    // Hash noise (no Random/static state) and smoothed value noise.

    private static double Noise(int x, int y, int seed, int period = Size)
    {
        // The double modulo maps negative values into 0..period-1, which is what makes the noise
        // tile. For example, x = -1 with period 128 gives 127.
        x = ((x % period) + period) % period;
        y = ((y % period) + period) % period;
        // The products exceed the int range and wrap under unchecked arithmetic. The >>> operator
        // is an unsigned shift, so the sign bit is not smeared into the mix.
        var n = (x * 374761393) + (y * 668265263) + (seed * -2048144777);
        var h = (n ^ (n >>> 13)) * 1274126177;
        // Keeps the low 16 bits (0..65535) and maps them linearly to -1..1: 0 gives -1, and 65535
        // gives exactly 1.
        return ((uint)((h ^ (h >>> 16)) & 0xFFFF) / 32767.5) - 1;
    }

    private static double Smooth(double x, double y, int cell, int seed)
    {
        // The lattice has Size/cell points per axis; for example, cell 32 gives 4. V wraps lattice
        // indices by that period, so the last cell interpolates back toward lattice point 0.
        var period = Size / cell;
        double V(int k, int j) => Noise(((k % period) + period) % period, ((j % period) + period) % period, seed, period);
        var fx = x / cell;
        var fy = y / cell;
        var ix = (int)Math.Floor(fx);
        var jy = (int)Math.Floor(fy);
        var tx = fx - ix;
        var ty = fy - jy;
        // Smoothstep weight t²(3−2t): t = 0.5 stays 0.5, but t = 0.25 becomes 0.15625. For x = 48
        // and cell 32, this gives ix = 1 and tx = 0.5.
        tx = tx * tx * (3 - (2 * tx));
        ty = ty * ty * (3 - (2 * ty));
        var a = V(ix, jy) + ((V(ix + 1, jy) - V(ix, jy)) * tx);
        var c = V(ix, jy + 1) + ((V(ix + 1, jy + 1) - V(ix, jy + 1)) * tx);
        return a + ((c - a) * ty);
    }

    private static (double R, double G, double B) Sample(string name, int x, int y)
    {
        var noise = Noise(x, y, 1);
        switch (name)
        {
            case "paper":
            {
                // warm off-white paper with soft fibre
                var n = (noise * 4) + (Smooth(x, y, 32, 2) * 4);
                return (240 + n, 236 + n, 222 + n);
            }
            case "canvas":
            {
                // woven cross-hatch
                var n = (Math.Sin(x * Math.PI / 2) * 6) + (Math.Sin(y * Math.PI / 2) * 6) + (noise * 5);
                return (214 + n, 203 + n, 178 + n);
            }
            case "denim":
            {
                // diagonal twill
                var n = (Math.Sin((x + y) * Math.PI / 4) * 12) + (noise * 8) + (Smooth(x, y, 16, 3) * 6);
                return (58 + n, 88 + n, 138 + n);
            }
            case "granite":
            {
                // stone mottle with occasional dark/light flecks
                var fleck = Noise(x, y, 4) > 0.82 ? 60 : Noise(x, y, 5) < -0.82 ? -60 : 0;
                var n = (Smooth(x, y, 8, 6) * 14) + (noise * 10) + fleck;
                return (140 + n, 138 + n, 140 + n);
            }
            case "wood":
            {
                // wood grain, warm and grooved
                var grain = Math.Sin(((y + (Smooth(x, y, 32, 7) * 10)) * 2 * Math.PI) / 16) * 14 + (Smooth(x, y, 16, 8) * 8) + (noise * 4);
                return (150 + grain, 105 + grain * 0.8, 62 + grain * 0.5);
            }
            case "cork":
            {
                // pinky cork with speckle
                var speck = Smooth(x, y, 8, 9);
                var dip = speck > 0.35 ? -38 : 0;
                var n = (speck * 18) + dip + (noise * 8);
                return (196 + n, 150 + n, 100 + n * 0.8);
            }
            case "carbon":
            {
                // carbon weave, very dark
                var weave = ((x / 4 + y / 4) % 2 == 0 ? Math.Sin(x * Math.PI / 4) * 10 : Math.Sin(y * Math.PI / 4) * 10) + (noise * 4);
                return (38 + weave, 38 + weave, 42 + weave);
            }
            // The default case catches "sand" and any other name, so Pixels called directly with
            // an unknown name still returns a sand texture.
            default:
            {
                // 'sand': soft dunes
                var dunes = Math.Sin(((x * 0.5) + y) * 2 * Math.PI / 32) * 6 + (noise * 10) + (Smooth(x, y, 16, 10) * 6);
                return (222 + dunes, 200 + dunes, 150 + dunes);
            }
        }
    }

    #region PNG (minimal, valid, dependency-free)

    private static uint[] BuildCrc()
    {
        var table = new uint[256];
        for (uint n = 0; n < 256; n++)
        {
            var c = n;
            for (var k = 0; k < 8; k++)
            {
                // Builds the standard reflected CRC-32 lookup table with polynomial 0xEDB88320,
                // which is the checksum PNG requires on every chunk.
                c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            table[n] = c;
        }

        return table;
    }

    private static void Chunk(Stream s, string type, byte[] data)
    {
        Span<byte> len = stackalloc byte[4];
        BinaryPrimitives.WriteUInt32BigEndian(len, (uint)data.Length);
        s.Write(len);

        var typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
        s.Write(typeBytes);
        s.Write(data);
        // The CRC covers the type and data but not the length field. It starts from all ones and
        // is inverted at the end, as PNG specifies.
        var crc = 0xFFFFFFFFu;
        foreach (var b in typeBytes)
        {
            crc = s_crc[(int)(crc ^ b) & 255] ^ (crc >> 8);
        }

        foreach (var b in data)
        {
            crc = s_crc[(int)(crc ^ b) & 255] ^ (crc >> 8);
        }

        BinaryPrimitives.WriteUInt32BigEndian(len, crc ^ 0xFFFFFFFFu);
        s.Write(len);
    }

    /// <summary>
    /// 8-bit truecolour PNG, filter 0.
    /// </summary>
    private static byte[] EncodePng(byte[] rgb)
    {
        using var file = new MemoryStream();
        file.Write([137, 80, 78, 71, 13, 10, 26, 10]); // signature

        var ihdr = new byte[13];
        BinaryPrimitives.WriteUInt32BigEndian(ihdr.AsSpan(0), Size);
        BinaryPrimitives.WriteUInt32BigEndian(ihdr.AsSpan(4), Size);
        ihdr[8] = 8;                                    // bit depth
        ihdr[9] = 2;                                    // colour type: RGB
        Chunk(file, "IHDR", ihdr);

        using var raw = new MemoryStream();
        // The zlib stream must be disposed before raw.ToArray so its final block and checksum are
        // flushed. leaveOpen keeps raw usable after that disposal.
        using (var z = new ZLibStream(raw, CompressionLevel.Optimal, leaveOpen: true))
        {
            for (var y = 0; y < Size; y++)
            {
                // Each scanline is one filter-type byte followed by Size*3 = 384 RGB bytes.
                z.WriteByte(0);                         // filter: none
                z.Write(rgb, y * Size * 3, Size * 3);
            }
        }

        Chunk(file, "IDAT", raw.ToArray());
        Chunk(file, "IEND", []);
        return file.ToArray();
    }

    #endregion
}
