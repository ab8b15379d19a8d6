using System.Globalization;
using NortaRo.Core.Media.Captions;

namespace NortaRo.Core.Media.Editing;

/// <summary>
/// Shorten silences: find pauses longer than a chosen value, keep that
/// much of each, cut the rest.
/// </summary>
public static class Pauses
{
    /// <summary>What counts as a pause: one second.</summary>
    public const double DefaultLongest = 1.0;

    /// <summary>
    /// The three loudness levels, darkest first. Speech is never
    /// complete digital silence: a quiet room sits below -30 dB while a
    /// breath or a fan does not, so one level cannot serve every
    /// recording and the user must be able to see what the tool hears.
    /// </summary>
    public static IReadOnlyList<(string Label, double Db)> Levels { get; } =
    [
        ("Quiet room (-50 dB)", -50),
        ("Normal (-40 dB)", -40),
        ("Noisy room (-30 dB)", -30),
    ];

    /// <summary>
    /// The range the longest is clamped to; the low end keeps the detector from matching every
    /// breath.
    /// </summary>
    public const double LongestLow = 0.2;
    public const double LongestHigh = 10.0;

    /// <summary>The default "Normal" level, for callers without the selector.</summary>
    public const double ThresholdDb = -40.0;

    /// <summary>The index of <see cref="ThresholdDb"/> in <see cref="Levels"/>.</summary>
    public const int DefaultLevel = 1;

    /// <summary>
    /// Deliberately shorter than any plausible longest: the pause found
    /// is only where its margin is cut away, so the length floor the
    /// user chose above is what decides what is kept — this only stops
    /// a zero-length sliver at a threshold crossing.
    /// </summary>
    public const double MinCut = 0.10;

    /// <summary>The dB for level <paramref name="index"/>, the default when out of range.</summary>
    public static double LevelDb(int index)
        => index >= 0 && index < Levels.Count ? Levels[index].Db : ThresholdDb;

    /// <summary>
    /// The shortest gap worth acting on, from the number the user typed.
    /// Clamped because the detector filter cannot be handed zero (it
    /// would match everything, breath included) — the hold kept is half
    /// of this value at each end of a gap, so the rhythm the user asked
    /// for is what remains.
    /// </summary>
    public static double ClampLongest(double seconds) =>
        Math.Clamp(double.IsFinite(seconds) ? seconds : DefaultLongest,
            LongestLow, LongestHigh);

    /// <summary>
    /// The detector pass's command line. We detect on the source and
    /// carry the result onto the timeline. The gap filter is the longest
    /// plus <see cref="MinCut"/>, so anything passed in leaves a real cut.
    /// </summary>
    public static List<string> DetectArgs(string input, double longest, double thresholdDb = ThresholdDb) =>
    [
        "-hide_banner", "-nostdin", "-nostats",
        "-i", Path.GetFullPath(input),
        "-map", "0:a:0", "-vn", "-sn", "-dn",
        "-af", string.Create(CultureInfo.InvariantCulture,
            $"silencedetect=noise={thresholdDb:0.#}dB:d={ClampLongest(longest) + MinCut:0.###}"),
        "-f", "null", "-",
    ];

    /// <summary>
    /// Each gap longer than the shortest length the user asked for is
    /// kept down to that length — half at each end — and the rest is
    /// deleted from every piece of the edit that shows it, with one
    /// <see cref="MediaEditList.Delete"/> per piece. Returns the new
    /// edit, how many gaps were shortened and the source seconds removed.
    /// </summary>
    public static (MediaEditList Cuts, int Count, double Seconds) Shorten(
        MediaEditList cuts, IReadOnlyList<SilenceRange> silences,
        double duration, double longest)
    {
        // Half of the longest is kept at each end, so a gap of 3 s with longest 1 s keeps 0.5 s
        // either side and cuts 2 s.
        var keep = ClampLongest(longest) / 2;
        var lengths = new List<(double Start, double End)>();
        var count = 0;
        var seconds = 0.0;
        foreach (var gap in silences)
        {
            var from = gap.Start + keep;
            // An open gap, with no end reported, runs to the source duration.
            var to = (gap.End ?? duration) - keep;
            // Gaps whose middle is shorter than MinCut after the holds are taken off leave nothing
            // worth cutting.
            if (to - from < MinCut) { continue; }
            var cut = false;
            double placed = 0;
            foreach (var piece in cuts.Pieces)
            {
                // A piece with no source still takes up output time, so it advances the position
                // without being cut.
                if (!piece.HasSource)
                {
                    placed += piece.Length;
                    continue;
                }
                // The gap is intersected with each piece's source span, so a gap shown by two
                // pieces yields two cuts.
                var a = Math.Max(from, piece.SourceStart);
                var b = Math.Min(to, piece.SourceEnd);
                if (b - a >= MinCut)
                {
                    // Source offsets are divided by the piece's rate to get output seconds: 2 s of
                    // source in a piece at rate 2 is 1 s on the timeline.
                    lengths.Add((placed + (a - piece.SourceStart) / piece.Rate,
                        placed + (b - piece.SourceStart) / piece.Rate));
                    // Seconds removed are counted in source time, not output time.
                    seconds += b - a;
                    cut = true;
                }
                placed += piece.Length;
            }
            // A gap counts once however many pieces it was cut from.
            if (cut) { count++; }
        }
        // Deleting from the latest start backwards leaves the earlier positions, worked out on the
        // unedited timeline, still valid.
        foreach (var (start, end) in lengths.OrderByDescending((r) => r.Start))
        {
            cuts = cuts.Delete(start, end);
        }
        return (cuts, count, seconds);
    }

    /// <summary>
    /// Where <see cref="Shorten"/> would cut, and only where: the same
    /// gaps, in source time, with nothing removed.
    /// </summary>
    public static IReadOnlyList<(double Start, double End)> Marked(
        MediaEditList cuts, IReadOnlyList<SilenceRange> silences,
        double duration, double longest)
    {
        var keep = ClampLongest(longest) / 2;
        var lengths = new List<(double Start, double End)>();
        foreach (var gap in silences)
        {
            var from = gap.Start + keep;
            var to = (gap.End ?? duration) - keep;
            if (to - from < MinCut) { continue; }
            foreach (var piece in cuts.Pieces)
            {
                // Unlike the timeline variants, source positions need no running offset, so pieces
                // without source are simply skipped.
                if (!piece.HasSource) { continue; }
                var a = Math.Max(from, piece.SourceStart);
                var b = Math.Min(to, piece.SourceEnd);
                if (b - a >= MinCut)
                {
                    lengths.Add((a, b));
                }
            }
        }
        return new List<(double Start, double End)>(
            lengths.OrderBy((r) => r.Start)).AsReadOnly();
    }

    /// <summary>
    /// The same gaps as <see cref="Marked"/>, measured on the output the
    /// editor is showing rather than the source the detector heard — so a
    /// range drawn here lands between two cut edges instead of across a
    /// boundary the timeline has already moved.
    /// </summary>
    public static IReadOnlyList<(double Start, double End)> MarkedOnTimeLine(
        MediaEditList cuts, IReadOnlyList<SilenceRange> silences,
        double duration, double longest)
    {
        var keep = ClampLongest(longest) / 2;
        var lengths = new List<(double Start, double End)>();
        foreach (var gap in silences)
        {
            var from = gap.Start + keep;
            var to = (gap.End ?? duration) - keep;
            if (to - from < MinCut) { continue; }
            // Output position of the current piece, rebuilt for each gap from the start of the
            // edit.
            double placed = 0;
            foreach (var piece in cuts.Pieces)
            {
                if (piece.HasSource)
                {
                    var a = Math.Max(from, piece.SourceStart);
                    var b = Math.Min(to, piece.SourceEnd);
                    if (b - a >= MinCut)
                    {
                        lengths.Add((placed + (a - piece.SourceStart) / piece.Rate,
                            placed + (b - piece.SourceStart) / piece.Rate));
                    }
                }
                // Every piece advances the position, with or without source, so later ranges line
                // up with the timeline.
                placed += piece.Length;
            }
        }
        return new List<(double Start, double End)>(
            lengths.OrderBy((r) => r.Start)).AsReadOnly();
    }
}
