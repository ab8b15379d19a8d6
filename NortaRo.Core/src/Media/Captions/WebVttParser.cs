namespace NortaRo.Core.Media.Captions;

/// <summary>
/// WebVTT (<c>.vtt</c>) parser: an optional <c>WEBVTT</c> signature, then blocks of an
/// optional identifier line, a dot-millisecond timings line (trailing settings ignored),
/// and text. <c>NOTE</c>/<c>STYLE</c>/<c>REGION</c> blocks are metadata, not cues.
/// </summary>
public sealed class WebVttParser : ICaptionParser
{
    private const string Signature = "WEBVTT";

    /// <summary>The format this parser handles.</summary>
    public CaptionFormat Format => CaptionFormat.WebVtt;

    /// <summary>True when the text starts with the <c>WEBVTT</c> signature.</summary>
    public bool CanParse(string text) =>
        text.TrimStart('\uFEFF', ' ', '\t', '\r', '\n').StartsWith(Signature, StringComparison.Ordinal);

    /// <summary>Parses WebVTT text, skipping header preamble and NOTE/STYLE/REGION blocks.</summary>
    public CaptionParseResult Parse(string text)
    {
        var lines = BlockCaptionReader.SplitLines(text);
        var headerless = false;

        // Skip leading blank lines, then the signature line itself.
        var i = 0;
        while (i < lines.Length && lines[i].Trim().Length == 0) i++;
        // The signature is matched only at line start, so "WEBVTT - title" also counts as a
        // header.
        if (i < lines.Length && lines[i].StartsWith(Signature, StringComparison.Ordinal))
        {
            i++;
            // The signature may carry a title or metadata, terminated by a blank line.
            while (i < lines.Length && lines[i].Trim().Length > 0 && !BlockCaptionReader.LooksLikeTiming(lines[i])) i++;
        }
        else
        {
            // A file without the signature is still parsed from its first non-blank line, with a
            // warning placed first.
            headerless = true;
        }

        // IsMeta lets the shared reader skip NOTE, STYLE and REGION blocks, which SubRip never
        // skips.
        var result = BlockCaptionReader.Read(lines, i, IsMeta);
        return headerless
            ? result with
            {
                Warnings = [ "The file has no WEBVTT header; it was read anyway.", .. result.Warnings ],
            }
            : result;
    }

    /// <summary>True for NOTE/STYLE/REGION metadata blocks.</summary>
    private static bool IsMeta(string line) =>
        line.StartsWith("NOTE", StringComparison.Ordinal)
        || line.StartsWith("STYLE", StringComparison.Ordinal)
        || line.StartsWith("REGION", StringComparison.Ordinal);
}
