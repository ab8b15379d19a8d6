using System.Text;
using NortaRo.Core.Model;

namespace NortaRo.Core.Media.Captions;

/// <summary>
/// SubViewer (<c>.sub</c>) writer – the format carries no style information.
/// </summary>
public sealed class SubViewerWriter : ICaptionWriter
{
    /// <summary>The format this writer produces.</summary>
    public CaptionFormat Format => CaptionFormat.SubViewer;

    /// <summary>The preferred file extension (with the leading dot).</summary>
    public string Extension => ".sub";

    /// <summary>Renders the cues as SubViewer text.</summary>
    public string Write(IEnumerable<CaptionCueData> cues)
    {
        // The three section markers are written even when there are no cues, so an empty track
        // still yields a file with the SubViewer skeleton.
        var sb = new StringBuilder("[INFORMATION]\n[END INFORMATION]\n[SUBTITLE]\n");
        // Cues are sorted by start here, so callers may pass them in any order; cues with equal
        // starts keep their input order.
        foreach (var c in cues.OrderBy(static c => c.Start))
        {
            sb.Append(CommaTimedCaptions.Time(c.Start, true)).Append(',')
                .Append(CommaTimedCaptions.Time(c.End, true)).Append('\n')
                .Append(CommaTimedCaptions.Body(c).Replace("\n", "[br]")).Append("\n\n");
        }
        return sb.ToString();
    }
}

/// <summary>
/// YouTube <c>.sbv</c> writer – two timecodes and a comma, no header.
/// Style is not expressible, so it is simply dropped.
/// </summary>
public sealed class SbvWriter : ICaptionWriter
{
    /// <summary>The format this writer produces.</summary>
    public CaptionFormat Format => CaptionFormat.Sbv;

    /// <summary>The preferred file extension (with the leading dot).</summary>
    public string Extension => ".sbv";

    /// <summary>Renders the cues as YouTube SBV text.</summary>
    public string Write(IEnumerable<CaptionCueData> cues)
    {
        // SBV has no header; no cues give an empty string.
        var sb = new StringBuilder();
        foreach (var c in cues.OrderBy(static c => c.Start))
        {
            // The false flag asks for the SBV timecode shape, unlike the SubViewer writer, which
            // passes true; both use comma-separated start and end.
            sb.Append(CommaTimedCaptions.Time(c.Start, false)).Append(',')
                .Append(CommaTimedCaptions.Time(c.End, false)).Append('\n')
                .Append(CommaTimedCaptions.Body(c)).Append("\n\n");
        }
        return sb.ToString();
    }
}
