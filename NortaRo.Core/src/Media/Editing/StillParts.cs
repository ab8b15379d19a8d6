using System.Globalization;
using System.Text.RegularExpressions;

namespace NortaRo.Core.Media.Editing;

/// <summary>
/// Shorten the still parts: find where the picture holds to the frame —
/// the pauses, and just as often the moments while not talking to the
/// camera but watching something, where there is no silence at all, so
/// the pauses pass removed nothing — and play those faster while leaving
/// the talking parts at 1x, so the edit drops time.
///
/// <para>Running on the picture is what makes it work for the clips nobody got
/// to mark by hand.</para>
/// </summary>
public static partial class StillParts
{
    /// <summary>
    /// How long every frame must stay within tolerance of the one before
    /// it for the run to count as a still part.
    /// </summary>
    public const double MinSeconds = 2.0;

    /// <summary>
    /// The seconds at each end of a still part left at normal speed, so
    /// the speech on either side joins at its own pace.
    /// </summary>
    public const double KeepSeconds = 0.5;

    /// <summary>
    /// Range the still length is clamped to before it reaches the detector.
    /// </summary>
    public const double MinSecondsLow = 1.5;
    public const double MinSecondsHigh = 60.0;

    /// <summary>
    /// The default allowed difference of one frame from the next. Zero
    /// would mean no two frames may differ at all, including caret and
    /// pointer, which this must allow.
    /// </summary>
    public const double Noise = 0.003;

    /// <summary>The index of <see cref="Noise"/> in <see cref="Tolerances"/>.</summary>
    public const int DefaultTolerance = 1;

    /// <summary>The three choices, strictest first: what counts as "the same frame".</summary>
    public static IReadOnlyList<(string Label, double Value)> Tolerances { get; } =
    [
        ("Strict: nothing changes", 0.001),
        ("Normal: a caret or the pointer may move", Noise),
        ("Loose: a small part may change", 0.020),
    ];

    public static List<string> DetectArgs(
        string input, double minSeconds = MinSeconds, double noise = Noise)
    {
        // A non-finite length falls back to the default before clamping; the tolerance is likewise
        // clamped to between 0.0001 and 0.1.
        var seconds = Math.Clamp(double.IsFinite(minSeconds) ? minSeconds : MinSeconds,
            MinSecondsLow, MinSecondsHigh);
        var tolerance = Math.Clamp(double.IsFinite(noise) ? noise : Noise, 0.0001, 0.1);
        // The picture is scaled to 320 wide before detection; -2 keeps the aspect with an even
        // height.
        return
        [
            "-hide_banner", "-nostdin", "-nostats",
            "-i", Path.GetFullPath(input),
            "-map", "0:v:0", "-an", "-sn", "-dn",
            "-vf", string.Create(CultureInfo.InvariantCulture,
                $"scale=320:-2,freezedetect=n={tolerance:0.#####}:d={seconds:0.###}"),
            "-f", "null", "-",
        ];
    }

    /// <summary>
    /// Accepts only plain decimals without sign or exponent, matching the form these values are
    /// logged in.
    /// </summary>
    [GeneratedRegex(@"freeze_start:\s*(?<v>\d+(?:\.\d+)?)", RegexOptions.CultureInvariant)]
    private static partial Regex StartPattern();

    [GeneratedRegex(@"freeze_end:\s*(?<v>\d+(?:\.\d+)?)", RegexOptions.CultureInvariant)]
    private static partial Regex EndPattern();

    public static IReadOnlyList<(double Start, double End)> Parse(string log, double duration)
    {
        var result = new List<(double Start, double End)>();
        if (string.IsNullOrEmpty(log)) { return result; }
        // Holds the start of a still part until its end line arrives; a second start replaces an
        // unclosed one.
        double? open = null;
        foreach (var line in log.Split('\n'))
        {
            var start = StartPattern().Match(line);
            if (start is { Success: true })
            {
                open = double.Parse(start.Groups["v"].Value, NumberStyles.Float,
                    CultureInfo.InvariantCulture);
                continue;
            }
            var end = EndPattern().Match(line);
            // An end with no open start is ignored.
            if (end is { Success: true } && open is { } from)
            {
                var to = double.Parse(end.Groups["v"].Value, NumberStyles.Float,
                    CultureInfo.InvariantCulture);
                // A zero or backwards span is dropped.
                if (to > from) { result.Add((from, to)); }
                open = null;
            }
        }
        // A part still frozen at the end closes where the source does.
        if (open is { } tail && duration > tail) { result.Add((tail, duration)); }
        return result;
    }

    /// <summary>
    /// Every still part, less <paramref name="keep"/> at each end, set to
    /// <paramref name="speed"/> on the pieces still playing at normal speed.
    /// A part whose middle is shorter than a quarter second is left alone,
    /// and a piece already sped up is skipped, so the pass can be run again.
    /// </summary>
    public static (MediaEditList Cuts, int Count) SpeedUp(
        MediaEditList cuts, IReadOnlyList<(double Start, double End)> stills,
        double speed, double keep = KeepSeconds)
    {
        // Speed is clamped to 0.25 to 4; a non-finite value becomes 1 and so returns unchanged.
        var pace = Math.Clamp(double.IsFinite(speed) ? speed : 1.0, 0.25, 4.0);
        // At normal speed or slower there is nothing to shorten; the margin absorbs floating point.
        if (pace <= 1.000000001) { return (cuts, 0); }
        var parts = new List<(double Start, double End)>();
        foreach (var part in stills)
        {
            var from = part.Start + keep;
            var to = part.End - keep;
            // A still part whose middle, after the kept ends, is under a quarter second is not
            // sped up.
            if (to - from < 0.25) { continue; }
            double placed = 0;
            foreach (var piece in cuts.Pieces)
            {
                // Pieces already sped up are skipped, which makes a second run add nothing over
                // the same parts.
                if (piece.HasSource && !piece.HasSpeed)
                {
                    var a = Math.Max(from, piece.SourceStart);
                    var b = Math.Min(to, piece.SourceEnd);
                    if (b - a >= 0.25)
                    {
                        // No rate division here: only pieces without speed are used, so source and
                        // output seconds match one to one.
                        parts.Add((placed + (a - piece.SourceStart),
                            placed + (b - piece.SourceStart)));
                    }
                }
                placed += piece.Length;
            }
        }
        // Later pieces first, as Shorten does: each operation's own positions
        // are its own, and a later caller's are not earlier ones'.
        foreach (var (from, to) in parts.OrderByDescending((r) => r.Start))
        {
            cuts = cuts.SetSpeed(from, to, pace);
        }
        return (cuts, parts.Count);
    }

    /// <summary>
    /// Source-time ranges SpeedUp would change, sorted by start, with the same quarter-second floor
    /// and skip of sped-up pieces.
    /// </summary>
    public static IReadOnlyList<(double Start, double End)> Marked(
        MediaEditList cuts, IReadOnlyList<(double Start, double End)> stills, double keep = KeepSeconds)
    {
        var result = new List<(double Start, double End)>();
        foreach (var part in stills)
        {
            var from = part.Start + keep;
            var to = part.End - keep;
            if (to - from < 0.25) { continue; }
            foreach (var piece in cuts.Pieces)
            {
                if (piece.HasSource && !piece.HasSpeed)
                {
                    var a = Math.Max(from, piece.SourceStart);
                    var b = Math.Min(to, piece.SourceEnd);
                    if (b - a >= 0.25) { result.Add((a, b)); }
                }
            }
        }
        var ordered = new List<(double Start, double End)>();
        ordered.AddRange(result.OrderBy((r) => r.Start));
        return ordered.AsReadOnly();
    }
}
