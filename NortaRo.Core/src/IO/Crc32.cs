namespace NortaRo.Core.IO;

/// <summary>The zip format's CRC-32, computed in pieces: start from <see cref="uint.MaxValue"/>,
/// <see cref="Append"/> each block, then <see cref="Finish"/>.</summary>
internal static class Crc32
{
    private static readonly uint[] s_table = BuildTable();

    public static uint Append(uint crc, ReadOnlySpan<byte> data)
    {
        foreach (var b in data) crc = s_table[(crc ^ b) & 0xFF] ^ (crc >> 8);
        return crc;
    }

    public static uint Finish(uint crc) => crc ^ uint.MaxValue;

    /// <summary>The CRC-32 of one whole block.</summary>
    public static uint Compute(ReadOnlySpan<byte> data) => Finish(Append(uint.MaxValue, data));

    private static uint[] BuildTable()
    {
        var table = new uint[256];
        for (uint n = 0; n < 256; n++)
        {
            var c = n;
            for (var k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            table[n] = c;
        }
        return table;
    }
}
