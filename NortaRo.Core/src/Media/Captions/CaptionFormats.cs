/*
 * Chooses a caption parser by asking each parser in turn whether it claims the text, and chooses a
 * writer by format or by a save path's extension. ImportAsync checks that the file exists and is
 * within the size limit, decodes the bytes through Decode and parses them with ParseAny.
 * ExportAsync writes the writer's output as UTF-8 without a byte order mark.
 */
using NortaRo.Core.Model;

namespace NortaRo.Core.Media.Captions;

/// <summary>Caption formats, sniffing and files.</summary>
public static class CaptionFormats
{
    /// <summary>
    /// Compared with the file length before reading, so an oversized file is never loaded.
    /// </summary>
    public const long MaxFileBytes = 8_000_000;

    public static IReadOnlyList<ICaptionParser> Parsers { get; } =
        [new WebVttParser(), new SubRipParser(), new SubViewerParser(), new SbvParser()];

    public static IReadOnlyList<ICaptionWriter> Writers { get; } =
        [new WebVttWriter(), new SubRipWriter(), new SbvWriter(), new SubViewerWriter()];

    /// <summary>
    /// Throws when no writer has the format.
    /// </summary>
    public static ICaptionWriter WriterFor(CaptionFormat format) =>
        Writers.First(w => w.Format == format);

    /// <summary>
    /// The match is case-insensitive, so "a.SRT" gets the SubRip writer; any other extension falls
    /// back to Writers[0], the WebVTT writer.
    /// </summary>
    public static ICaptionWriter WriterForPath(string path) =>
        Writers.FirstOrDefault(w => string.Equals(Path.GetExtension(path), w.Extension, StringComparison.OrdinalIgnoreCase)) ?? Writers[0];

    /// <summary>The parser that claims the text, or null if none does.</summary>
    public static ICaptionParser? Detect(string text) =>
        Parsers.FirstOrDefault(p => p.CanParse(text));

    /// <summary>
    /// Text that no parser claims yields no cues and one warning instead of an exception.
    /// </summary>
    public static CaptionParseResult ParseAny(string text) =>
        Detect(text)?.Parse(text)
        ?? new CaptionParseResult([], ["The file is not a WebVTT, SubRip, SBV or SubViewer caption file."]);

    public static async Task<CaptionParseResult> ImportAsync(string path, CancellationToken ct = default)
    {
        var info = new FileInfo(path);
        if (!info.Exists)
            throw new FileNotFoundException("The caption file does not exist.", path);
        if (info.Length > MaxFileBytes)
            throw new IOException("The caption file is too large.");
        return ParseAny(Decode(await File.ReadAllBytesAsync(path, ct).ConfigureAwait(false)));
    }

    public static async Task ExportAsync(string path, IEnumerable<CaptionCueData> cues, CancellationToken ct = default)
    {
        var writer = WriterForPath(path);
        await File.WriteAllTextAsync(path, writer.Write(cues), new System.Text.UTF8Encoding(false), ct).ConfigureAwait(false);
    }

    public static string Decode(byte[] bytes)
    {
        // A UTF-16 byte order mark selects that encoding and is skipped. Otherwise strict UTF-8 is
        // tried, and on invalid bytes Latin-1, which accepts any byte, decodes instead.
        if (bytes.Length >= 2 && bytes[0] == 0xFF && bytes[1] == 0xFE)
            return System.Text.Encoding.Unicode.GetString(bytes, 2, bytes.Length - 2);
        if (bytes.Length >= 2 && bytes[0] == 0xFE && bytes[1] == 0xFF)
            return System.Text.Encoding.BigEndianUnicode.GetString(bytes, 2, bytes.Length - 2);
        try { return new System.Text.UTF8Encoding(false, true).GetString(bytes); }
        catch (System.Text.DecoderFallbackException) { return System.Text.Encoding.Latin1.GetString(bytes); }
    }
}
