using System.Globalization;
using NortaRo.Core.Media.Ffmpeg;

namespace NortaRo.Core.Media.Recording;

/// <summary>
/// Turns the captured session into walkthrough steps, one per plausible action, each with
/// the time of the frame it is shown over.
///
/// Clicks are folded first: a fast run at roughly one spot is one step, and a second click there
/// turns its caption into a double-click. Typed text then becomes a step of its own, placed where
/// the last click before it landed. Every step's frame is taken a beat before the action, so it
/// shows the view the action happened on.
/// </summary>
public static class RecordingSteps
{
    /// <summary>
    /// Most steps one recording yields. Generous for a walkthrough, finite for a pathological one.
    /// Clicks within half a second and 12 pixels count as one action.
    /// </summary>
    public const int MaxSteps = 100;

    /// <summary>How far before a click its step frame is taken.</summary>
    public const double BeforePress = 0.15;

    /// <summary>The caption a click gets when it carries none.</summary>
    public const string DefaultCaption = "Click here";

    /// <summary>
    /// Two clicks merge when the later one comes at most half a second after the one before it and
    /// lies within 12 pixels on each axis; the test is a square, not a circle.
    /// </summary>
    private const double MergeWindow = 0.5;
    private const double MergeRadius = 12;

    /// <summary>
    /// The steps a clip yields, in the order they happen on it. Keystrokes join the clicks by time.
    /// </summary>
    /// <param name="duration">
    /// The full clip length. A click at or past it could only sit on the last frame, so it is cut.
    /// Zero means unknown, and then only clicks whose time or position is not a finite, non-negative
    /// number are refused.
    /// </param>
    /// <param name="keys">
    /// The session's key stream. Optional: without it every kept click is a step, so typing only
    /// ever adds steps.
    /// </param>
    public static IReadOnlyList<RecordedStep> Build(
        IEnumerable<RecordedClick> clicks, double duration = 0, IEnumerable<RecordedKey>? keys = null)
    {
        // Each step is paired with the time of its action, not its frame time, so clicks and
        // typing sort by when they happened even after the frame offset is clamped at zero.
        var timed = new List<(double At, RecordedStep Step)>();
        RecordedClick? previous = null;

        // Only clicks that pass the filters are kept here, including merged repeats, so typed text
        // can land on a click that added no step of its own.
        var kept = new List<RecordedClick>();
        foreach (var click in clicks
                     .Where(c => double.IsFinite(c.Seconds) && double.IsFinite(c.X) && double.IsFinite(c.Y))
                     .OrderBy(c => c.Seconds))
        {
            // NaN and infinities are already dropped by the Where above; this drops negative times
            // and off-screen negative coordinates.
            if (click.Seconds < 0 || click.X < 0 || click.Y < 0)
            {
                continue;
            }
            // A time at or past the clip's end could only land on its last frame.
            if (duration > 0 && click.Seconds >= duration)
            {
                continue;
            }

            kept.Add(click);

            // Each click is compared with the one just before it, not with the first of its run,
            // so a steady stream of clicks 0.4 s apart at one spot folds into a single step
            // however long it lasts.
            var repeat = previous is not null
                && click.Seconds - previous.Seconds <= MergeWindow
                // Same spot only: two quick clicks on different places are two actions.
                && Math.Abs(click.X - previous.X) <= MergeRadius
                && Math.Abs(click.Y - previous.Y) <= MergeRadius;
            // A click cut by the filters above never becomes previous, so it cannot break or start
            // a run.
            previous = click;

            if (repeat)
            {
                var (last, step) = timed[^1];
                // A third or later click in a run leaves the caption as it is, so it never becomes
                // "Double-click Double-click".
                if (!step.Caption.StartsWith("Double-click", StringComparison.Ordinal))
                {
                    // Only a caption starting "Click " is rewritten; a custom caption such as
                    // "Open the menu" stays unchanged while the repeat is still folded away.
                    timed[^1] = (last, step with
                    {
                        Caption = step.Caption.StartsWith("Click ", StringComparison.Ordinal)
                            ? "Double-click " + step.Caption["Click ".Length..] : step.Caption,
                    });
                }
                continue;
            }

            var caption = string.IsNullOrWhiteSpace(click.Caption) ? DefaultCaption : click.Caption.Trim();
            timed.Add((click.Seconds, new RecordedStep(
                Math.Max(0, click.Seconds - BeforePress), click.X, click.Y, caption)));
        }

        if (keys is not null)
        {
            // Shortcut bursts yield no step; only typed text does.
            foreach (var burst in KeystrokeCaptions.Group(keys, duration).Where(g => !g.IsShortcut))
            {
                // Typed text is shown where the last click before it landed.
                var target = kept.LastOrDefault(c => c.Seconds <= burst.Start);
                // Typing before any kept click has no spot to point at, so it is dropped.
                if (target is null)
                {
                    continue;
                }
                var text = burst.Text.Trim();
                timed.Add((burst.Start, new RecordedStep(
                    Math.Max(0, burst.Start - BeforePress), target.X, target.Y,
                    TypeCaption(text), text)));
            }
        }

        // The cap applies after sorting, so the first 100 steps in time are kept and later ones
        // are dropped. OrderBy is stable, so a click and a burst at the same time keep the click
        // first.
        return timed.OrderBy(s => s.At).Take(MaxSteps).Select(s => s.Step).ToList();
    }

    /// <summary>The caption for typed text, cut to sixty characters.</summary>
    public static string TypeCaption(string text)
    {
        text = text.Trim();
        if (text.Length > 60)
        {
            // Cut at 60 characters, then trailing spaces are trimmed before the ellipsis; a
            // 70-character string shows 60 characters or fewer plus "...".
            text = text[..60].TrimEnd() + "...";
        }
        return "Type \"" + text + "\"";
    }

    /// <summary>
    /// The ffmpeg arguments that lift one frame for a step.
    ///
    /// <c>-ss</c> before <c>-i</c> seeks fast instead of decoding the whole file; the decoder then
    /// walks forward the last second (<c>-t</c>) so the image lands on the requested time. With
    /// nothing to walk, the first frame is taken.
    /// </summary>
    public static List<string> FrameArgs(string video, double seconds, string png)
    {
        // NaN, infinite or negative times fall back to the clip's start.
        seconds = double.IsFinite(seconds) ? Math.Max(0, seconds) : 0;
        // One second of walk turns a keyframe seek landing into the frame at the requested time.
        var fastSeek = Math.Max(0, seconds - 1);
        // For 5.0 s this seeks to 4 and walks 1; for 0.4 s it seeks to 0 and walks 0.4; at 0 the
        // walk is 0 and a single frame is taken instead.
        var walk = seconds - fastSeek;
        return new List<string>
        {
            "-hide_banner", "-y", "-loglevel", "error", "-nostdin",
            "-ss", F(fastSeek), "-i", Path.GetFullPath(video), "-an",
            walk >= 0.001 ? "-t" : "-frames:v", walk >= 0.001 ? F(walk) : "1",
        }.Concat(new[] { "-update", "1", Path.GetFullPath(png) }).ToList();
    }

    /// <summary>Seconds at millisecond resolution, in the invariant culture.</summary>
    private static string F(double v) => v.ToString("0.###", CultureInfo.InvariantCulture);

    /// <summary>
    /// One frame from the video for each step, written as numbered PNG files into the folder.
    /// A step whose frame cannot be read is left out of the result.
    /// </summary>
    public static async Task<IReadOnlyList<(string Png, RecordedStep Step)>> ExtractAsync(
        IFfmpegRunner runner, string video, IReadOnlyList<RecordedStep> steps, string folder,
        CancellationToken ct = default)
    {
        Directory.CreateDirectory(folder);
        var made = new List<(string, RecordedStep)>();

        var options = new FfmpegRunOptions { Timeout = TimeSpan.FromMinutes(1) };
        for (var i = 0; i < steps.Count; i++)
        {
            // Files are numbered from the step's index in the input, so a skipped step leaves a
            // gap in the numbering rather than shifting later files.
            var png = Path.Combine(folder, $"step-{i + 1:000}.png");
            var ran = await runner.RunAsync(FrameArgs(video, steps[i].FrameSeconds, png), options, ct)
                .ConfigureAwait(false);
            // A zero exit alone is not trusted; an empty or missing file also drops the step.
            if (ran.Success && File.Exists(png) && new FileInfo(png).Length > 0)
            {
                made.Add((png, steps[i]));
            }
        }
        return made;
    }
}
