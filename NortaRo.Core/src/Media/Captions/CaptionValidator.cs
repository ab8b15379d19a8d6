/*
 * Checks a caption list in start order and reports each problem as an issue tied to its cue. Bad
 * ranges, empty text and overlaps are flagged as errors; reading speed and starting past the media
 * are warnings. Reading speed is characters per second, with line breaks excluded.
 */
using NortaRo.Core.Model;

namespace NortaRo.Core.Media.Captions;

public enum CaptionIssueKind { InvalidRange, EmptyText, Overlap, ReadingSpeed, BeyondMedia }

public sealed record CaptionIssue(CaptionIssueKind Kind, bool Error, CaptionCue Cue, string Message);

/// <summary>
/// Timing and presentation checks beyond range order. Reading speed over the limit recommends
/// lengthening the cue or shortening the text, never splitting it: splitting a sentence
/// mid-thought ruins the caption more than the speed it fixes.
/// </summary>
public static class CaptionValidator
{
    public const double MaxReadingSpeed = 20;

    public static double ReadingSpeed(string text, double duration)
    {
        var characters = text.Count(c => c != '\n' && c != '\r');
        // Example: 42 characters over 2 seconds reads at 21, above the limit of 20. A zero or
        // negative duration gives 0 for no text and infinity otherwise.
        return duration > 0 ? characters / duration : (characters == 0 ? 0 : double.PositiveInfinity);
    }

    public static IReadOnlyList<CaptionIssue> Validate(IReadOnlyList<CaptionCue> cues, double? mediaDuration = null)
    {
        var issues = new List<CaptionIssue>();
        var ordered = cues.OrderBy(c => c.Start).ToList();
        for (var i = 0; i < ordered.Count; i++)
        {
            var cue = ordered[i];
            if (cue.End <= cue.Start)
                issues.Add(new CaptionIssue(CaptionIssueKind.InvalidRange, true, cue, "Ends before it starts."));
            if (string.IsNullOrWhiteSpace(cue.Text))
                issues.Add(new CaptionIssue(CaptionIssueKind.EmptyText, true, cue, "Has no text."));
            else if (cue.End > cue.Start)
            {
                var speed = ReadingSpeed(cue.Text, cue.Duration);
                if (speed > MaxReadingSpeed)
                    issues.Add(new CaptionIssue(CaptionIssueKind.ReadingSpeed, false, cue,
                        $"Reads at {speed:0} characters per second (limit {MaxReadingSpeed:0}); lengthen it or shorten the text."));
            }
            // Checking only the next cue is enough: in start order, if that cue starts at or after
            // this one's end, every later cue does too. The overlap is reported on the earlier
            // cue.
            if (i + 1 < ordered.Count && ordered[i + 1].Start < cue.End)
                issues.Add(new CaptionIssue(CaptionIssueKind.Overlap, true, cue, "Overlaps the next cue."));
            // A null or non-positive media duration skips this check.
            if (mediaDuration is > 0 && cue.Start >= mediaDuration.Value)
                issues.Add(new CaptionIssue(CaptionIssueKind.BeyondMedia, false, cue, "Starts after the media ends."));
        }
        return issues;
    }
}
