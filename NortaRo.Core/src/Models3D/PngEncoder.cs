/*
 * Builds a PNG file in memory from a top-down RGBA buffer. Each row gets a leading zero filter
 * byte, and all rows go through one zlib stream whose output becomes the single IDAT chunk,
 * written after the signature and IHDR and before IEND. Chunk frames every payload with a
 * big-endian length and a CRC from a table built once when the type initializes.
 */
using System.IO.Compression;

namespace NortaRo.Core.Models3D;

/// <summary>Writes an RGBA8888 PNG with no dependencies — used for synthesized textures (the globe)
/// embedded into a GLB. Filters are all "None"; zlib does the compression.</summary>
public static class PngEncoder
{
    public static byte[] Encode(int width, int height, byte[] rgba)
    {
        // Only the first width*height*4 bytes of rgba are read, so a longer buffer is accepted and
        // its extra bytes are ignored.
        if (width <= 0 || height <= 0 || rgba.Length < width * height * 4)
        {
            throw new ArgumentException("Bad image size.");
        }

        using var raw = new MemoryStream();
        // leaveOpen keeps raw usable after zlib is disposed, and closing this block flushes the
        // last compressed bytes, so raw.ToArray() further down must run after it.
        using (var zlib = new ZLibStream(raw, CompressionLevel.Optimal, leaveOpen: true))
        {
            // One reused row buffer holds a filter byte and then 4 bytes per pixel; for example,
            // width 512 gives 2049 bytes.
            var row = new byte[width * 4 + 1];
            for (int y = 0; y < height; y++)
            {
                row[0] = 0;                                   // filter: None
                Buffer.BlockCopy(rgba, y * width * 4, row, 1, width * 4);
                zlib.Write(row, 0, row.Length);
            }
        }

        using var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        var ihdr = new byte[13];
        WriteBE(ihdr, 0, (uint)width);
        WriteBE(ihdr, 4, (uint)height);
        ihdr[8] = 8;      // bit depth
        ihdr[9] = 6;      // color type: RGBA
        Chunk(png, "IHDR", ihdr);
        Chunk(png, "IDAT", raw.ToArray());
        Chunk(png, "IEND", Array.Empty<byte>());
        return png.ToArray();
    }

    private static void Chunk(Stream s, string type, byte[] data)
    {
        var len = new byte[4];
        WriteBE(len, 0, (uint)data.Length);
        s.Write(len);
        var typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
        s.Write(typeBytes);
        s.Write(data);
        // The CRC covers the type and data bytes but not the length field.
        uint crc = 0xFFFFFFFF;
        foreach (byte b in typeBytes)
        {
            crc = s_crc[(crc ^ b) & 0xFF] ^ (crc >> 8);
        }

        foreach (byte b in data)
        {
            crc = s_crc[(crc ^ b) & 0xFF] ^ (crc >> 8);
        }

        var crcBytes = new byte[4];
        WriteBE(crcBytes, 0, crc ^ 0xFFFFFFFF);
        s.Write(crcBytes);
    }

    private static void WriteBE(byte[] b, int o, uint v)
    {
        b[o] = (byte)(v >> 24);
        b[o + 1] = (byte)(v >> 16);
        b[o + 2] = (byte)(v >> 8);
        b[o + 3] = (byte)v;
    }

    private static readonly uint[] s_crc = MakeCrc();

    private static uint[] MakeCrc()
    {
        var table = new uint[256];
        for (uint n = 0; n < 256; n++)
        {
            uint c = n;
            for (int k = 0; k < 8; k++)
            {
                c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }

            table[n] = c;
        }

        return table;
    }
}
