namespace NortaRo.Core.Media.Captions;

/// <summary>
/// SubRip (<c>.srt</c>) parser: sequential numeric index blocks of
/// <c>hh:mm:ss,mmm --> hh:mm:ss,mmm</c> followed by text.
/// </summary>
public sealed class SubRipParser : ICaptionParser
{
    /// <summary>Leading lines inspected by <see cref="CanParse"/>.</summary>
    private const int SniffLines = 12;

    /// <summary>The format this parser handles.</summary>
    public CaptionFormat Format => CaptionFormat.SubRip;

    /// <summary>True when an early line looks like a comma-millisecond timecode line.</summary>
    public bool CanParse(string text) =>
        BlockCaptionReader.SplitLines(text).Take(SniffLines)
            .Any(BlockCaptionReader.LooksLikeTiming);

    /// <summary>Parses SubRip text, skipping malformed blocks with a warning.</summary>
    public CaptionParseResult Parse(string text)
        => BlockCaptionReader.Read(BlockCaptionReader.SplitLines(text), 0, static _ => false);
}
