using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace NortaRo.Core.Model;

/// <summary>
/// The built-in pattern fills — a <c>pattern(name, foreground, background)</c> string is a Fill.
/// Each design is an 8×8 mask; the PNG form paints it as one 16×16 tile, two pixels a mask cell.
/// Only the curated names here parse as patterns.
/// </summary>
public sealed record PatternPaint(string Name, string Foreground, string Background)
{
	/// <summary>Curated name, display name and 8×8 mask ('x' is set).</summary>
	private static readonly (string Name, string Display, string[] Mask)[] s_patterns =
	[
		("dots-5", "Dots 5%", ["x.......", "........", "........", "........", "....x...", "........", "........", "........"]),
		("dots-10", "Dots 10%", ["x...x...", "........", "........", "........", "x...x...", "........", "........", "........"]),
		("dots-25", "Dots 25%", ["x...x...", "........", "..x...x.", "........", "x...x...", "........", "..x...x.", "........"]),
		("dots-50", "Dots 50%", ["x.x.x.x.", ".x.x.x.x", "x.x.x.x.", ".x.x.x.x", "x.x.x.x.", ".x.x.x.x", "x.x.x.x.", ".x.x.x.x"]),
		("horizontal", "Horizontal", ["xxxxxxxx", "........", "........", "........", "xxxxxxxx", "........", "........", "........"]),
		("vertical", "Vertical", ["x...x...", "x...x...", "x...x...", "x...x...", "x...x...", "x...x...", "x...x...", "x...x..."]),
		("horizontal-wide", "Wide Horizontal", ["xxxxxxxx", "xxxxxxxx", "........", "........", "........", "........", "........", "........"]),
		("vertical-wide", "Wide Vertical", ["xx......", "xx......", "xx......", "xx......", "xx......", "xx......", "xx......", "xx......"]),
		("diagonal-down", "Diagonal Down", ["x.......", ".x......", "..x.....", "...x....", "....x...", ".....x..", "......x.", ".......x"]),
		("diagonal-up", "Diagonal Up", [".......x", "......x.", ".....x..", "....x...", "...x....", "..x.....", ".x......", "x......."]),
		("diagonal-wide", "Wide Diagonal", ["xx......", ".xx.....", "..xx....", "...xx...", "....xx..", ".....xx.", "......xx", "x......x"]),
		("grid", "Grid", ["xxxxxxxx", "x.......", "x.......", "x.......", "x.......", "x.......", "x.......", "x......."]),
		("grid-small", "Small Grid", ["xxxxxxxx", "x...x...", "x...x...", "x...x...", "xxxxxxxx", "x...x...", "x...x...", "x...x..."]),
		("diagonal-grid", "Diagonal Grid", ["x......x", ".x....x.", "..x..x..", "...xx...", "...xx...", "..x..x..", ".x....x.", "x......x"]),
		("checker", "Checkerboard", ["xxxx....", "xxxx....", "xxxx....", "xxxx....", "....xxxx", "....xxxx", "....xxxx", "....xxxx"]),
		("brick", "Brick", ["xxxxxxxx", "x.......", "x.......", "x.......", "xxxxxxxx", "....x...", "....x...", "....x..."]),
		("zigzag", "Zigzag", ["x.......", ".x.....x", "..x...x.", "...x.x..", "....x...", "........", "........", "........"]),
		("weave", "Weave", ["xxx.....", "...x...x", "...x...x", "...x...x", ".....xxx", ".x...x..", ".x...x..", ".x...x.."]),
		("plaid", "Plaid", ["xxxxxxxx", "x.x.x.x.", "xxxxxxxx", "x.x.x.x.", "x...x...", "x...x...", "x...x...", "x...x..."]),
		("circles", "Circles", ["..xxxx..", ".x....x.", "x......x", "x......x", "x......x", "x......x", ".x....x.", "..xxxx.."]),
	];

	public static IReadOnlyList<string> Names { get; } = s_patterns.Select(p => p.Name).ToArray();

	const string Prefix = "pattern(";
	const string DefaultForeground = "#000000";
	const string DefaultBackground = "#FFFFFF";

	/// <summary>The display name of a curated pattern; the raw name if it is not curated.</summary>
	public static string Display(string name) =>
		s_patterns.FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).Display ?? name;

	/// <summary>True when the 8×8 mask is set at (x, y) — the mask wraps at 8 in both axes,
	/// negatives too, so one tile covers any rectangle.</summary>
	public static bool IsOn(string name, int x, int y)
	{
		// An unknown name yields a default tuple whose Mask is null, so it reads as never set.
		var mask = s_patterns.FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).Mask;
		if (mask == null) return false;
		// C# % keeps the sign of x, so adding Cell and taking % again maps negatives into 0..7; x
		// = -1 gives ((-1 % 8) + 8) % 8 = 7.
		int col = ((x % Cell) + Cell) % Cell, row = ((y % Cell) + Cell) % Cell;
		return mask[row][col] == 'x';
	}

	public static bool IsPattern(string? value) =>
		value != null && value.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase);

	public static bool TryParse(string? value, out PatternPaint? paint)
	{
		paint = null;
		if (!IsPattern(value) || !value!.EndsWith(')')) return false;
		// Everything between the first '(' and the final ')' is split on commas; extra parts after
		// the third are ignored.
		var body = value[(value.IndexOf('(') + 1)..^1].Split(',', StringSplitOptions.TrimEntries);
		// Split never returns an empty array, so an empty body gives one empty entry, which fails
		// the name check.
		if (body.Length == 0 || !Names.Contains(body[0], StringComparer.OrdinalIgnoreCase)) return false;
		// A missing or blank colour takes the default, so "pattern(grid)" reads as black on white.
		string fg = body.Length > 1 && body[1].Length > 0 ? body[1] : DefaultForeground;
		string bg = body.Length > 2 && body[2].Length > 0 ? body[2] : DefaultBackground;
		// The name is lower-cased here so Format always writes the canonical form.
		paint = new(body[0].ToLowerInvariant(), fg, bg);
		return true;
	}

	//== Canonical form: lower-case name, both colours present. ===

	public string Format() => $"{Prefix}{Name}, {Foreground}, {Background})";

	/// <summary>The canonical string for a named pattern.</summary>
	public static string Of(string name, string foreground = DefaultForeground, string background = DefaultBackground) =>
		new PatternPaint(name, foreground, background).Format();

	/// <summary>Re-dress <paramref name="fill"/> with a new name and/or colours: null keeps the
	/// current value; a fill that is not a pattern is returned unchanged.</summary>
	public static string With(string fill, string? name = null, string? foreground = null, string? background = null)
	{
		// A fill that does not parse comes back unchanged, so plain colours pass through.
		if (!TryParse(fill, out var current)) return fill;
		return new PatternPaint(name ?? current!.Name, foreground ?? current!.Foreground,
			background ?? current!.Background).Format();
	}

	//================================ PNG tile ================================

	const int Mask = 16;        // pixels along each side of the PNG tile
	const int MaskStep = 2;     // pixels per mask cell
	public const int Cell = Mask / MaskStep; // the 8×8 mask the tile repeats
	public const int PngScale = MaskStep;    // pixels per mask cell in the PNG

	/// <summary>The tile as one 16×16 RGBA PNG, <see cref="PngScale"/> pixels a mask cell — ink
	/// over the background, each colour passed through <paramref name="resolve"/> first. An
	/// unreadable ink falls back to black, an unreadable background to transparent.</summary>
	public byte[]? Png(Func<string, string?>? resolve = null)
	{
		// A record built directly can hold any name; only curated names produce a tile.
		if (!Names.Contains(Name, StringComparer.OrdinalIgnoreCase)) return null;
		// The resolver may return null, in which case the raw colour string is parsed.
		var ink = Rgba(resolve?.Invoke(Foreground) ?? Foreground, (0, 0, 0, 255));
		var paper = Rgba(resolve?.Invoke(Background) ?? Background, (0, 0, 0, 0));
		var buffer = new byte[Mask * Mask * 4];
		for (int y = 0; y < Mask; y++)
			for (int x = 0; x < Mask; x++)
			{
				// Two pixels share each mask cell, so pixel x = 5 reads mask column 2.
				var c = IsOn(Name, x / MaskStep, y / MaskStep) ? ink : paper;
				int i = (y * Mask + x) * 4;
				buffer[i] = c.R; buffer[i + 1] = c.G; buffer[i + 2] = c.B; buffer[i + 3] = c.A;
			}

		return EncodeRgbaPng(buffer, Mask, Mask);
	}

	/// <summary>
	/// Empty, "none" and "transparent" map to all-zero RGBA before parsing, so they never take the
	/// fallback.
	/// </summary>
	static (byte R, byte G, byte B, byte A) Rgba(string color, (byte, byte, byte, byte) fallback) =>
		string.IsNullOrEmpty(color) || color.Equals("none", StringComparison.OrdinalIgnoreCase)
			|| color.Equals("transparent", StringComparison.OrdinalIgnoreCase)
			? default
			: ColorValue.TryParse(color, out var r, out var g, out var b, out var a) ? (r, g, b, a) : fallback;

	/// <summary>A compact RGBA PNG — unfiltered scanlines deflated in one IDAT chunk.</summary>
	internal static byte[] EncodeRgbaPng(byte[] rgba, int w, int h)
	{
		using var output = new MemoryStream();
		// The fixed eight-byte PNG signature must come first or readers reject the file.
		output.Write([137, 80, 78, 71, 13, 10, 26, 10]); // PNG signature
		var header = new byte[13];
		BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(0), (uint)w);
		BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(4), (uint)h);
		// Eight bits per channel with colour type 6 gives four bytes per pixel, matching the
		// buffer layout.
		header[8] = 8; // bit depth
		header[9] = 6; // RGBA
		Chunk(output, "IHDR", header);
		using (var raw = new MemoryStream())
		{
			// The stream must be disposed before raw is read, so the final deflate block and
			// checksum are flushed; leaveOpen keeps raw usable.
			using (var deflate = new ZLibStream(raw, CompressionLevel.Optimal, leaveOpen: true))
				for (int y = 0; y < h; y++)
				{
					// Each scanline starts with its filter byte, so a row takes w * 4 + 1 bytes in
					// the compressed stream.
					deflate.WriteByte(0); // filter: none
					deflate.Write(rgba, y * w * 4, w * 4);
				}

			// PNG requires zlib-wrapped data in IDAT, which ZLibStream provides rather than raw
			// deflate.
			Chunk(output, "IDAT", raw.ToArray());
		}

		Chunk(output, "IEND", []);
		return output.ToArray();
	}

	static void Chunk(Stream s, string type, byte[] data)
	{
		var length = new byte[4];
		// The length counts only the data, not the type or CRC.
		BinaryPrimitives.WriteUInt32BigEndian(length, (uint)data.Length);
		s.Write(length);
		var typeBytes = Encoding.ASCII.GetBytes(type);
		s.Write(typeBytes);
		s.Write(data);
		// The CRC covers the type bytes and the data, starting from all ones and inverted at the
		// end, as PNG requires.
		uint crc = Crc(typeBytes, 0xFFFFFFFF);
		crc = Crc(data, crc);
		// The length buffer is reused to write the CRC big-endian.
		BinaryPrimitives.WriteUInt32BigEndian(length, crc ^ 0xFFFFFFFF);
		s.Write(length);
	}

	static uint Crc(byte[] data, uint crc)
	{
		foreach (byte b in data)
		{
			crc ^= b;
			// One bit at a time with the reflected polynomial, which gives the standard CRC-32.
			for (int i = 0; i < 8; i++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
		}

		return crc;
	}
}
