using NortaRo.Core.Model;

namespace NortaRo.Core.Media.Captions;

/// <summary>
/// SBV, the shape YouTube captions come in: H:MM:SS.mmm,H:MM:SS.mmm on the timing line,
/// without the [INFORMATION] header or [br] line breaks that mark SubViewer.
/// </summary>
public sealed class SbvParser : ICaptionParser
{
    public CaptionFormat Format => CaptionFormat.Sbv;
    /// <summary>
    /// The SubViewer markers decide between the two formats; without them comma-timed text is SBV.
    /// </summary>
    public bool CanParse(string text) =>
        CommaTimedCaptions.LooksLike(text) && !CommaTimedCaptions.LooksLikeSubViewer(text);
    public CaptionParseResult Parse(string text) => CommaTimedCaptions.Parse(text);
}

/// <summary>SubViewer 1 and 2: a [INFORMATION] header, then comma-timed captions that may span lines joined by [br].</summary>
public sealed class SubViewerParser : ICaptionParser
{
    public CaptionFormat Format => CaptionFormat.SubViewer;
    public bool CanParse(string text) =>
        CommaTimedCaptions.LooksLike(text) && CommaTimedCaptions.LooksLikeSubViewer(text);
    public CaptionParseResult Parse(string text) => CommaTimedCaptions.Parse(text);
}
