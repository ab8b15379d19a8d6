using NortaRo.Core.Media.Editing;
using System.IO;
using System.Text;

namespace NortaRo.Core.Media.Recording;

/// <summary>
/// A pointer's position <c>Seconds</c> into the take, or <see cref="Hidden"/>
/// where it is not to be drawn.
/// </summary>
public sealed record RecordedPointer(double Seconds, double X, double Y, bool Hidden = false);

/// <summary>How the pointer is drawn: smoothed or not, its scale, and whether a
/// highlight ring goes with it.</summary>
public sealed record PointerEffects(bool Smooth = true, double Scale = 1, bool Highlight = false)
{
    /// <summary>The scales offered for the arrow.</summary>
    public static IReadOnlyList<double> Scales { get; } = [1.0, 1.5, 2.0];
}

/// <summary>
/// A de-jittered pointer path, and the command lines that draw it — the path's
/// math, which knows nothing about what the arrow looks like. Command time is
/// the frame's timestamp.
/// </summary>
public static class PointerTrack
{
    /// <summary>Gaussian time constant of the smoothing window, in seconds.</summary>
    public const double SmoothSigma = 0.07;

    /// <summary>The arrow's height as a share of the video's.</summary>
    public const double SizeFraction = 0.022;

    /// <summary>The most frames one reading builds; far beyond any real take,
    /// and keeps a bad duration from allocating without limit.</summary>
    public const int MaxFrames = 216_000;

    /// <summary>The off-screen position a hidden or unknown reading gives.</summary>
    public const int Offscreen = -10_000;

    /// <summary>The arrow's drawn height: the fraction of the video, widened or
    /// narrowed by the chosen scale.</summary>
    public static int Size(int height, double scale)
        => Math.Max(12, (int)Math.Round(height * SizeFraction
            * Math.Clamp(double.IsFinite(scale) ? scale : 1, 0.5, 3.0)));

    /// <summary>
    /// Centres the arrow on every frame: a normalised Gaussian average of the
    /// un-hidden reports within three sigma of it. A frame before the first
    /// report, or whose latest report is hidden, is <c>null</c>; one no
    /// un-hidden report reaches holds at its latest report. With smoothing off
    /// a frame draws its latest report.
    /// </summary>
    public static IReadOnlyList<(double X, double Y)?> Path(
        IReadOnlyList<RecordedPointer> samples, double fps, double duration, bool smooth)
    {
        // Hidden reports are kept, because they end a visible stretch. Reports with non-finite
        // values are dropped.
        var track = samples.Where(s => double.IsFinite(s.Seconds)
            && double.IsFinite(s.X) && double.IsFinite(s.Y)).OrderBy(s => s.Seconds).ToList();
        double rate = double.IsFinite(fps) && fps > 0 ? fps : 30;
        // 10.02 s at 30 fps gives ceil(300.6) = 301 frames. A negative or NaN duration gives none.
        int n = (int)Math.Min(MaxFrames, Math.Max(0, Math.Ceiling(duration * rate)));
        var path = new (double X, double Y)?[n];
        if (track.Count == 0) return path;

        const double horizon = SmoothSigma * 3;
        int latest = -1;   // the last report at or before the frame
        for (int f = 0; f < n; f++)
        {
            double t = f / rate;
            while (latest + 1 < track.Count && track[latest + 1].Seconds <= t + 1e-9) latest++;
            var at = latest >= 0 ? track[latest] : null;
            if (at is null || at.Hidden) continue;   // nothing shows
            if (!smooth) { path[f] = (at.X, at.Y); continue; }
            // Beyond three sigma the weight is small enough to leave out, so the
            // average stops there. Only un-hidden reports count.
            double sx = 0, sy = 0, sw = 0;
            void Add(RecordedPointer s)
            {
                if (s.Hidden) return;
                double z = (s.Seconds - t) / SmoothSigma;
                // A report 0.07 s away weighs exp(-0.5) ≈ 0.61, and one 0.21 s away about 0.011.
                double w = Math.Exp(-0.5 * z * z);
                sx += w * s.X;
                sy += w * s.Y;
                sw += w;
            }
            for (int i = latest; i >= 0 && t - track[i].Seconds <= horizon; i--) Add(track[i]);
            // Later reports count too, so the average also takes in up to 0.21 s of movement still
            // to come.
            for (int i = latest + 1; i < track.Count && track[i].Seconds - t <= horizon; i++) Add(track[i]);
            // After a pause longer than the horizon, even the latest report is out of reach, so
            // the arrow holds there.
            path[f] = sw > 0 ? (sx / sw, sy / sw) : (at.X, at.Y);   // pause: hold
        }
        return path;
    }

    /// <summary>
    /// Command lines moving the arrow — and the highlight with it — to each
    /// path position, one line each time a position changes, terminated with
    /// ';' as the parser requires.
    /// </summary>
    public static string Commands(
        IReadOnlyList<(double X, double Y)?> path, double fps, int size, bool highlight)
    {
        double rate = double.IsFinite(fps) && fps > 0 ? fps : 30;
        int half = HighlightSize(size) / 2;
        var text = new StringBuilder();
        (int X, int Y)? last = null;
        for (int f = 0; f < path.Count; f++)
        {
            var at = path[f];
            (int x, int y) = at is { } p ? ((int)Math.Round(p.X), (int)Math.Round(p.Y))
                : (Offscreen, Offscreen);
            // Only changes are written. The first frame is always written, because last starts
            // null.
            if (last == (x, y)) continue;
            last = (x, y);
            string when = (f / rate).ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
            text.Append(when).Append(" overlay@ptr x ").Append(x)
                .Append(", overlay@ptr y ").Append(y);
            // The ring follows too: left in place it would mark the place the
            // view last was when the arrow moved on.
            if (highlight)
            {
                // A hidden arrow hides the ring too.
                bool hidden = x == Offscreen;
                // Offsetting by half a ring centres the ring on (x, y), the arrow's tip at its
                // image corner.
                text.Append(", overlay@phl x ")
                    .Append(hidden ? Offscreen : x - half)
                    .Append(", overlay@phl y ")
                    .Append(hidden ? Offscreen : y - half);
            }
            text.Append(";\n");
        }
        return text.ToString();
    }

    /// <summary>The highlight ring's diameter: 2.2 times the arrow's size,
    /// made even.</summary>
    public static int HighlightSize(int size) => (int)Math.Round(size * 2.2) & ~1;

    /// <summary>
    /// An arrow pointing up-left from the image's corner: opaque over the outer
    /// triangle and white over an inset copy of it, so a black outline surrounds
    /// the white fill.
    /// </summary>
    public static string ArrowSource(int size)
    {
        string Tri(double inset) => FormattableString.Invariant(
            $"gte(X,{inset:0.##})*gte(Y*0.5-X*0.7,{inset * 0.86:0.##})*gte({size * 0.45:0.##}-Y*0.5-X*0.2,{inset * 0.539:0.##})");
        string s = size.ToString(System.Globalization.CultureInfo.InvariantCulture);
        // The inset is at least 1.2 px, so small arrows still get an outline. Size 28 gives an
        // inset of 2.
        string outer = Tri(0), inner = Tri(Math.Max(1.2, size / 14.0));
        return $"color=c=black@0:s={s}x{s}:d=0.1,format=rgba" +
            $",geq=r='255*{inner}':g='255*{inner}':b='255*{inner}':a='255*{outer}'";
    }

    /// <summary>
    /// A pointer-highlight circle: a translucent yellow disc with a soft edge,
    /// drawn under the arrow.
    /// </summary>
    public static string HighlightSource(int diameter)
    {
        string s = diameter.ToString(System.Globalization.CultureInfo.InvariantCulture);
        string r = (diameter / 2.0).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        return $"color=c=black@0:s={s}x{s}:d=0.1,format=rgba" +
            $",geq=r=255:g=214:b=10:a='110*clip(({r}-hypot(X-{r},Y-{r}))/3,0,1)'";
    }

    /// <summary>
    /// The filtergraph drawing the arrow over <paramref name="input"/> and
    /// leaving it at <paramref name="output"/>: the commands in
    /// <paramref name="commandFile"/> move an <c>overlay</c> of the arrow image,
    /// which starts off screen. With <paramref name="highlight"/> a ring sits
    /// under the arrow and follows with its own overlay.
    /// </summary>
    public static string Graph(string commandFile, int size, bool highlight,
        string input = "[0:v]", string output = "[v]")
    {
        var parts = new List<string>
        {
            ArrowSource(size) + "[ptrimg]",
            input + "sendcmd=f='" + VideoEditArgs.Quote(System.IO.Path.GetFullPath(commandFile)) + "'[ptrin]",
        };
        string video = "[ptrin]";
        if (highlight)
        {
            int d = HighlightSize(size);
            // The ring goes in before the arrow, so the arrow is drawn over it.
            parts.Add(HighlightSource(d) + "[phlimg]");
            // Both overlays start at Offscreen, so nothing shows before the first command arrives.
            // The names phl and ptr must match those in Commands.
            parts.Add($"[ptrin][phlimg]overlay@phl=x={Offscreen}:y={Offscreen}:eval=frame[ptrhl]");
            video = "[ptrhl]";
        }
        parts.Add($"{video}[ptrimg]overlay@ptr=x={Offscreen}:y={Offscreen}:eval=frame{output}");
        return string.Join(";", parts);
    }
}
