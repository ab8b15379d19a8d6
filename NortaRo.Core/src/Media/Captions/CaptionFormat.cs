namespace NortaRo.Core.Media.Captions;

/// <summary>The caption file formats NortaRo reads and writes.</summary>
public enum CaptionFormat
{
    WebVtt,
    SubRip,
    Sbv,
    SubViewer,
}

/// <summary>Reads one caption format.</summary>
public interface ICaptionParser
{
    CaptionFormat Format { get; }

    /// <summary>True when the text looks like this format.</summary>
    bool CanParse(string text);

    CaptionParseResult Parse(string text);
}

/// <summary>Writes one caption format.</summary>
public interface ICaptionWriter
{
    CaptionFormat Format { get; }

    /// <summary>The file extension, with its dot.</summary>
    string Extension { get; }

    string Write(IEnumerable<CaptionCueData> cues);
}
