using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace NortaRo.Core.Media.Recording;

/// <summary>
/// What to draw, and where, for showing the viewer where the mouse went.
///
/// Kept apart from <see cref="VideoProducer"/> because deciding what to show is arithmetic over
/// the clicks, and that is the part worth being able to test without an encoder on the machine.
/// </summary>
public static class ClickHighlights
{
    /// <summary>
    /// How long a highlight stays on screen.
    ///
    /// Slower than the cursor halo, which tracks the cursor: this shows where the action was, not
    /// where the cursor is, and a ring that has gone by half a second earlier reads as a bug.
    /// </summary>
    public const double ShowSeconds = 0.6;

    /// <summary>
    /// How close together, and how far apart, two clicks have to be for the second to extend the
    /// first rather than to start one of its own.
    /// </summary>
    public const double MergeSeconds = 0.5;

    /// <summary>
    /// Screen pixels. Small against any screen the recording is made at, so a deliberate pair of
    /// clicks in different places still gets one ring each while a hand that wanders while
    /// dithering does not.
    /// </summary>
    public const double MergeDistance = 12;

    /// <summary>
    /// Enough for any actual course, and a bound in a loop that builds a filter command: a
    /// recording of a person clicking all day must not build one as well.
    /// </summary>
    public const int MaxHighlights = 200;

    /// <summary>The colour of the ring, as red, green and blue.</summary>
    public static readonly (int, int, int) Colour = (249, 115, 22);

    /// <summary>
    /// Turns the clicks into highlights, merging a click into the one before when it is close in
    /// time and place, and dropping clicks outside the picture or after its end.
    /// </summary>
    public static IReadOnlyList<ClickHighlight> Build(IEnumerable<RecordedClick> clicks, int width, int height, double duration = 0)
    {
        var highlights = new List<ClickHighlight>();
        // Sorting matters because merging only ever looks at the last highlight; unsorted clicks
        // would compare against the wrong neighbour. NaN and infinite values are dropped first so
        // they never reach the sort or the bounds checks.
        foreach (var click in clicks
            .Where(c => double.IsFinite(c.Seconds) && double.IsFinite(c.X) && double.IsFinite(c.Y))
            .OrderBy(c => c.Seconds))
        {
            // Width and height are exclusive bounds, so a click at X equal to the width is outside
            // the picture.
            if (click.Seconds < 0 || click.X < 0 || click.Y < 0 || click.X >= width || click.Y >= height)
                continue;
            // A duration of zero or less means the length is unknown and no click is dropped for
            // lateness.
            if (duration > 0 && click.Seconds >= duration)
                continue;

            if (highlights.Count > 0)
            {
                var last = highlights[^1];
                // End is always the latest merged click plus ShowSeconds, so this recovers that
                // click's time: a ring ending at 2.1 was last clicked at 1.5.
                var lastClick = last.End - ShowSeconds;
                // Each merge is measured from the latest click, not the first, so a steady run of
                // clicks 0.4 seconds apart keeps extending one ring indefinitely. Position is
                // compared with the ring's first click, so drift cannot carry it away.
                if (click.Seconds - lastClick <= MergeSeconds
                    && Math.Abs(click.X - last.X) <= MergeDistance
                    && Math.Abs(click.Y - last.Y) <= MergeDistance)
                {
                    // Start and position stay at the first click; only the end moves.
                    highlights[^1] = last with { End = click.Seconds + ShowSeconds, Clicks = last.Clicks + 1 };
                    continue;
                }
            }

            // The cap is checked only before adding, so clicks that merge into the last ring are
            // still counted after the limit is reached; later separate clicks are discarded.
            if (highlights.Count == MaxHighlights)
                break;
            highlights.Add(new ClickHighlight(click.Seconds, click.Seconds + ShowSeconds, click.X, click.Y, 1));
        }

        // Ends are trimmed after merging so the merge arithmetic above still sees untrimmed ends.
        if (duration > 0)
        {
            for (var index = 0; index < highlights.Count; index++)
                highlights[index] = highlights[index] with { End = Math.Min(highlights[index].End, duration) };
        }
        return highlights;
    }

    /// <summary>A highlight is this many times the recording's height across, kept even.</summary>
    public static int RingSize(int height)
        => Math.Clamp((int)Math.Round(height * 0.045), 28, 96) & ~1;

    /// <summary>The alpha expression for a ring of the given size, as the encoder's geq filter reads it.</summary>
    public static string RingAlpha(int size)
    {
        // Centre uses size minus one because pixel indices run from 0 to size-1.
        var centre = (size - 1) / 2.0;
        var radius = size * 0.4;
        var thickness = Math.Max(1.5, size / 12.0);
        // Sharp ring of full alpha at the radius fading over the thickness, plus a faint fill of
        // 70 inside it; the sum can exceed 255, and geq is left to limit it.
        return $"255*clip(1-abs(hypot(X-{F(centre)},Y-{F(centre)})-{F(radius)})/{F(thickness)},0,1)+70*lt(hypot(X-{F(centre)},Y-{F(centre)}),{F(radius - thickness)})";
    }

    /// <summary>The value <see cref="RingAlpha"/> works out to at one pixel.</summary>
    public static double RingAlphaAt(int size, double x, double y)
    {
        var centre = (size - 1) / 2.0;
        var radius = size * 0.4;
        var thickness = Math.Max(1.5, size / 12.0);
        var distance = Math.Sqrt((x - centre) * (x - centre) + (y - centre) * (y - centre));
        // Must stay in step with RingAlpha; the Min mirrors the 255 ceiling of an 8-bit alpha.
        return Math.Min(255, 255 * Math.Clamp(1 - Math.Abs(distance - radius) / thickness, 0, 1) + (distance < radius - thickness ? 70 : 0));
    }

    /// <summary>
    /// The filter graph that draws the highlights over <paramref name="input"/> into
    /// <paramref name="output"/>, or <see langword="null"/> when there is nothing to draw.
    /// </summary>
    public static string? Graph(IReadOnlyList<ClickHighlight> highlights, int height, string output = "[v]", string input = "[0:v]")
    {
        if (highlights.Count == 0)
            return null;

        var size = RingSize(height);
        var half = size / 2;
        var filters = new List<string>
        {
            $"color=c=black@0:s={size}x{size}:d=0.1,format=rgba,geq=r={Colour.Item1}:g={Colour.Item2}:b={Colour.Item3}:a='{RingAlpha(size)}'"
                + (highlights.Count <= 1
                    ? "[r0]"
                    : $",split={highlights.Count}" + string.Concat(Enumerable.Range(0, highlights.Count).Select(i => $"[r{i}]"))),
        };

        for (var index = 0; index < highlights.Count; index++)
        {
            var highlight = highlights[index];
            // Overlays chain: each one reads the previous result, and only the last writes to the
            // output pad.
            var pad = index == highlights.Count - 1 ? output : $"[h{index}]";
            // The overlay position is the rounded click minus half the ring, so the ring centres
            // on the click and may sit partly off the picture near an edge.
            filters.Add($"{input}[r{index}]overlay=x={(int)Math.Round(highlight.X) - half}:y={(int)Math.Round(highlight.Y) - half}:enable='between(t,{F(highlight.Start)},{F(highlight.End)})'{pad}");
            input = $"[h{index}]";
        }
        return string.Join(";", filters);
    }

    /// <summary>
    /// The encoder arguments that draw the highlights over a recording, or <see langword="null"/>
    /// when there is nothing to draw.
    /// </summary>
    public static List<string>? Apply(string input, string output, IReadOnlyList<ClickHighlight> highlights, int height)
    {
        var graph = Graph(highlights, height);
        if (graph is null)
            return null;
        return ApplyGraph(input, output, graph);
    }

    public static List<string> ApplyGraph(string input, string output, string? graph)
        => ApplyGraph(input, output, graph, null);

    public static List<string> ApplyGraph(string input, string output, string? graph, string? audioGraph)
        => ApplyGraph(input, output, graph, audioGraph, Array.Empty<string>());

    /// <summary>
    /// The encoder arguments that run a video graph, an audio graph, or both over
    /// <paramref name="input"/>. Whichever is missing is copied through.
    /// </summary>
    public static List<string> ApplyGraph(string input, string output, string? graph, string? audioGraph, IReadOnlyList<string> extraInputs)
    {
        if (graph is null && audioGraph is null)
            throw new ArgumentException("Nothing to apply.");

        var arguments = new List<string> { "-hide_banner", "-y", "-loglevel", "error", "-nostdin", "-i", Path.GetFullPath(input) };
        foreach (var extra in extraInputs)
            arguments.AddRange(new[] { "-i", Path.GetFullPath(extra) });
        // Both graphs share one filter_complex, joined by a semicolon.
        arguments.AddRange(new[] { "-filter_complex", graph is null ? audioGraph! : audioGraph is null ? graph : graph + ";" + audioGraph });
        // The mapped labels [v] and [a] must match the output pads of the graphs; Graph defaults
        // its output to [v].
        arguments.AddRange(graph is not null ? new[] { "-map", "[v]" } : new[] { "-map", "0:v" });
        // The question mark makes the audio optional, so a silent recording does not fail.
        arguments.AddRange(audioGraph is not null ? new[] { "-map", "[a]" } : new[] { "-map", "0:a?" });
        // Video must be re-encoded whenever it is filtered; copy is only possible when it is
        // untouched.
        arguments.AddRange(graph is not null
            ? new[] { "-c:v", "libx264", "-preset", "veryfast", "-crf", "23", "-pix_fmt", "yuv420p" }
            : new[] { "-c:v", "copy" });
        arguments.AddRange(audioGraph is not null
            ? new[] { "-c:a", "aac", "-b:a", "160k" }
            : new[] { "-c:a", "copy" });
        // faststart moves the index to the front so the file can play before it has fully
        // downloaded.
        arguments.AddRange(new[] { "-movflags", "+faststart", Path.GetFullPath(output) });
        return arguments;
    }

    /// <summary>
    /// The size of the picture a recording will have, in even pixels, or <see langword="null"/>
    /// when it cannot be known before recording.
    /// </summary>
    public static (int, int)? PictureSize(RecordingRequest request)
    {
        switch (request.Target)
        {
            case RecordingTarget.Window:
                // Dimensions are rounded down to even because yuv420p needs even width and height.
                return request.WindowPictureSize is { } size && size.Item1 > 0 && size.Item2 > 0
                    ? (size.Item1 & ~1, size.Item2 & ~1)
                    : null;
            case RecordingTarget.Camera:
                // A camera's picture size is only known once it starts.
                return null;
            default:
                return request.Region is { } region && region.IsValid
                    ? (region.Even().Width, region.Even().Height)
                    : null;
        }
    }

    private static string F(double v)
        => v.ToString("0.###", CultureInfo.InvariantCulture);
}
